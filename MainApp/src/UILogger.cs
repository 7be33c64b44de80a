using Caltavio.Profile;

namespace MainApp
{
	/// <summary>
	/// The link wizard's log: logs/MainAppLog.txt beside the program.
	/// </summary>
	public class UILogger : Logger
	{
		public UILogger() : base("MainAppLog.txt")
		{
		}
	}

	/// <summary>
	/// Trace lines of the link files and server fetches, into the wizard's log.
	/// </summary>
	public class tdcslog
	{
		private static UILogger log = new UILogger();

		public static void print(string message)
		{
			log.debug(message);
		}
	}
}
