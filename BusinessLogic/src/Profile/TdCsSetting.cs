using System.Configuration;

namespace Caltavio.Profile
{
	/// <summary>
	/// Time patterns of the two servers' queries, from the appSettings of BusinessLogic.dll.config
	/// when present, else the defaults.
	/// </summary>
	public class TdCsSetting
	{
		private KeyValueConfigurationCollection settings;

		public TdCsSetting()
		{
			settings = ConfigurationManager.OpenExeConfiguration(typeof(TdCsSetting).Assembly.Location).AppSettings.Settings;
		}

		/// <summary>
		/// The text form of BG_VTS on the test-management server.
		/// </summary>
		public string getTDQueryTimePattern()
		{
			return getSetting("TDQueryTimePattern", "yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The form the change server reads inside time('...') of a query.
		/// </summary>
		public string getCSQueryTimePattern()
		{
			return getSetting("CSQueryTimePattern", "yyyy/MM/dd HH:mm:ss");
		}

		private string getSetting(string key, string defaultValue)
		{
			KeyValueConfigurationElement element = settings[key];
			if (element != null && element.Value.Length > 0)
			{
				return element.Value;
			}
			return defaultValue;
		}
	}
}
