/*
 * Routes service log messages through one shared IntegrationLog, built once from TdCsSetting
 * values and rooted in a "logs" folder beside the executable. Each level method first points that
 * log at a per-link file, or at SyncServiceLog.txt when the link name is empty, and then writes.
 * The active file is state kept on the shared instance, so every write must follow its own switch.
 */
using System.Windows.Forms;
using Caltavio.Profile;

namespace Caltavio.Service
{
    public class MyServiceLog
    {
        /// <summary>
        /// Assigned once by the static constructor, which runs before any level method first uses
        /// it.
        /// </summary>
        public static IntegrationLog myLog = null;
        static MyServiceLog() {
            TdCsSetting tdcssetting = new TdCsSetting();
            // The default file name here matches the fallback each level method selects for an
            // empty link name.
            myLog = new IntegrationLog(tdcssetting.getLogLevel(), Application.StartupPath, "logs", "SyncServiceLog.txt", true, false, null, 0, tdcssetting.getLogFileSizeCap(), tdcssetting.isKeepOldLogFile());
        }
        public static void error(string msg, string linkname)
        {
            // linkname must not be null, because Length is read directly; "Orders" goes to
            // Orders.txt and "" goes to SyncServiceLog.txt.
            if (linkname.Length > 0)
            {
                myLog.SetActiveLogFile(linkname + ".txt");
            }
            else
            {
                myLog.SetActiveLogFile("SyncServiceLog.txt");
            }
            myLog.error(msg);
        }

        public static void warning(string msg, string linkname)
        {
            // Same file routing as error, repeated so each level selects its file independently.
            if (linkname.Length > 0)
            {
                myLog.SetActiveLogFile(linkname + ".txt");
            }
            else
            {
                myLog.SetActiveLogFile("SyncServiceLog.txt");
            }
            myLog.warning(msg);
        }

        public static void info(string msg, string linkname)
        {
            if (linkname.Length > 0)
            {
                myLog.SetActiveLogFile(linkname + ".txt");
            }
            else
            {
                myLog.SetActiveLogFile("SyncServiceLog.txt");
            }
            myLog.info(msg);
        }

        public static void debug(string msg, string linkname)
        {
            if (linkname.Length > 0)
            {
                myLog.SetActiveLogFile(linkname + ".txt");
            }
            else
            {
                myLog.SetActiveLogFile("SyncServiceLog.txt");
            }
            myLog.debug(msg);
        }

        public static void dev_only(string msg, string linkname)
        {
            if (linkname.Length > 0)
            {
                myLog.SetActiveLogFile(linkname + ".txt");
            }
            else
            {
                myLog.SetActiveLogFile("SyncServiceLog.txt");
            }
            myLog.dev_only(msg);
        }

    }
}
