using System;
using System.Collections;
using System.IO;

namespace Caltavio.Profile
{
	/// <summary>
	/// Writes one timestamped line with its level word per message to one file in the logs
	/// folder beside the program.
	/// </summary>
	public class Logger
	{
		private static readonly object fileLock = new object();
		private string logFile;

		protected Logger(string fileName)
		{
			string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
			Directory.CreateDirectory(logDir);
			logFile = Path.Combine(logDir, fileName);
		}

		public void debug(string msg) { write("DEBUG", msg); }
		public void info(string msg) { write("INFO", msg); }
		public void warning(string msg) { write("WARNING", msg); }
		public void error(string msg) { write("ERROR", msg); }
		public void detail(string msg) { write("DETAIL", msg); }
		public void dev_only(string msg) { write("DEV", msg); }

		private void write(string level, string msg)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + msg + Environment.NewLine;
			lock (fileLock)
			{
				// Shared for reading and writing: under Mono a reader of the log in the same
				// process would otherwise make the append fail.
				using (StreamWriter writer = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
				{
					writer.Write(line);
				}
			}
		}
	}

	/// <summary>
	/// One logger per name, shared by the whole program: "SyncService" writes logs/SyncServiceLog.txt.
	/// </summary>
	public class CommonLogger : Logger
	{
		private static Hashtable instances = new Hashtable();

		private CommonLogger(string name) : base(name + "Log.txt")
		{
		}

		public static CommonLogger Instance(string name)
		{
			lock (instances)
			{
				if (!instances.ContainsKey(name))
				{
					instances[name] = new CommonLogger(name);
				}
				return (CommonLogger)instances[name];
			}
		}
	}

	/// <summary>
	/// The log of one link: logs/&lt;linkName&gt;.txt.
	/// </summary>
	public class ThreadLogger : Logger
	{
		public ThreadLogger(string linkName) : base(linkName + ".txt")
		{
		}
	}
}
