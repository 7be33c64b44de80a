/*
 * Runs one sync cycle of a link between the TD defect server and the CS change server.
 * ProcessMessage connects to both servers and picks the defects to visit: all of them, or the rows
 * of the sync query. Each defect gets a new CR, a pair sync through syncPair, or is skipped by
 * isNotSynced. CRs changed since the last sync whose defect was not visited are then synced from
 * the CR side, and when the custom query is on, new CRs become defects through importCR. The
 * sessions live on the shared WorkerInfo, every exit path clears them through disconnect, and the
 * finish time is saved only when the second try block reaches its end.
 */
namespace Caltavio.Service
{
    using System;
    using System.Collections;
    using System.IO;
    using Caltavio.BusinessLogic;
    using Caltavio.Profile;
    using CSLIBLib;
    using TDAPIOLELib;

    partial class WorkerThreadDisperse
    {
        /// <summary>
        /// One sync cycle of the link, freshly read into WorkerInfo: connect to both servers,
        /// create CRs for new defects, sync the linked pairs that changed on either side, import
        /// the new CRs of the link's CS custom query, then save the times and disconnect. A
        /// failed connection ends the cycle; the next one tries again.
        /// </summary>
        protected override void ProcessMessage(Logger log)
        {
            // info is the worker's shared object, not a copy: td, csapi and theUser are stored on
            // it, and info is what every Sync call receives.
            WorkerFormatter info = this.workerInstance.WorkerInfo;
            Sync sync = new Sync();
            try
            {
                // The TD steps must run in this order: open the connection to the server, log in,
                // then connect to the domain and project. A throw at any step goes to the catch
                // below.
                info.td = new TDConnection();
                info.td.InitConnectionEx(info.TDservername);
                info.td.Login(info.TDuser, info.TDpassword);
                info.td.Connect(info.TDdomain, info.TDprojectname);
                info.csapi = new csApiLib();
                // A null user is turned into an exception, so a failed CS login and a thrown error
                // both end in the same catch and cleanup.
                info.theUser = info.csapi.Login(info.CSServername, info.CSuser, info.CSpassword, "Admin", info.CSdbname);
                if (info.theUser == null)
                {
                    throw new ApplicationException("Unable to log in to the change server " + info.CSServername + " as " + info.CSuser);
                }
            }
            catch (Exception e)
            {
                log.error("Connection failed, this sync cycle ends: " + e.Message);
                // disconnect tests td, csapi and theUser for null, so it releases whatever was set
                // before the failure and leaves all three null.
                disconnect(info);
                return;
            }

            try
            {
                sync.LoadXmlForDisabledSyncItem(info, log);
                // Two levels up from the link file, for example C:\App\Links\link1.xml gives
                // C:\App\Links and then C:\App.
                string appPath = Path.GetDirectoryName(Path.GetDirectoryName(info.linkFilePath));
                string lastSyncTime = sync.getLastSyncFinishTime(appPath, info, log);
                // thisSyncTime is taken before any work, saved as the start time and, at the end,
                // as the finish time. Changes made while the cycle runs are therefore later than
                // the saved time.
                string thisSyncTime = sync.convertDateTimeToString(DateTime.Now, log);
                sync.setLastSyncStartTime(appPath, info, thisSyncTime, log);
                string tdLastSyncTime = "";
                string csLastSyncTime = "";
                // On the first run no finish time exists, so both converted times stay empty and
                // are passed as empty strings to the query and change checks below.
                if (lastSyncTime.Length > 0)
                {
                    DateTime lastSyncDateTime = sync.GetLastSyncDateTime(lastSyncTime, thisSyncTime, log);
                    // One moment is converted into each server's own time zone, because the TD and
                    // CS sides may keep their times in different zones.
                    tdLastSyncTime = sync.GetConvertedLastSyncTime(lastSyncDateTime, info.TDTimezoneId, log);
                    csLastSyncTime = sync.GetConvertedLastSyncTime(lastSyncDateTime, info.CSTimezoneId, log);
                }

                Hashtable modifiedCRs = sync.getModifiedCRsAfterLastSyncTime(csLastSyncTime, info, log);
                BugFactory bugFactory = info.td.BugFactory;
                ArrayList bugs = new ArrayList();
                string query = sync.getSyncQuery(tdLastSyncTime, info, log);
                // An empty query reads every defect of the project through NewList(""). Otherwise
                // each row of the command gives a BG_BUG_ID, which is fetched as a Bug.
                if (query.Length == 0)
                {
                    foreach (Bug bug in bugFactory.NewList(""))
                    {
                        bugs.Add(bug);
                    }
                }
                else
                {
                    Command cmd = info.td.Command;
                    cmd.CommandText = query;
                    Recordset rows = cmd.Execute();
                    // The recordset is walked from First while Position is below RecordCount, so a
                    // query with no rows adds nothing.
                    for (rows.First(); rows.Position < rows.RecordCount; rows.Next())
                    {
                        bugs.Add(bugFactory.get_Item(rows.get_FieldValue("BG_BUG_ID")));
                    }
                }

                string crField = sync.GetCRFieldName(info);
                // seenBugs holds every bug ID the first pass visits, including the ones skipped
                // for their state, so the CR pass below never handles those defects again.
                ArrayList seenBugs = new ArrayList();
                foreach (Bug bug in bugs)
                {
                    // After a quit, the CR loop skips every entry and the import loop breaks at
                    // once, but ResetIsFixedForProblemList and setLastSyncFinishTime still run.
                    if (sync.isQuit)
                    {
                        break;
                    }
                    seenBugs.Add(bug.ID);
                    if (isNotSynced(bug, info, log))
                    {
                        continue;
                    }
                    // Convert.ToString gives "" for a null or DBNull field, so a defect with no CR
                    // link takes the CreateCR branch.
                    string cr = Convert.ToString(bug.get_Field(crField));
                    if (cr.Length == 0)
                    {
                        sync.CreateCR(bug, info, log);
                    }
                    else if (sync.CheckForDCMDatabase(cr, info, log)
                        && !sync.noChangeOnBothDefectAndCR(tdLastSyncTime, modifiedCRs, bug, cr, log))
                    {
                        // This is reached only when CheckForDCMDatabase accepts the CR and
                        // noChangeOnBothDefectAndCR reports a change on at least one side.
                        syncPair(sync, bug, cr, info, log);
                    }
                }

                // CRs changed since the last sync whose defects did not change.
                string prefix = sync.get_td_problem_prefix(info) + ".";
                foreach (DictionaryEntry de in modifiedCRs)
                {
                    string tdProblem = (string)de.Value;
                    int bugId;
                    // The CR's td_problem value must be the prefix, a dot and a whole bug ID. With
                    // prefix "X", "X.42" gives bug 42, while "X.abc", "Y.42" or an ID already in
                    // seenBugs are skipped.
                    if (sync.isQuit || !tdProblem.StartsWith(prefix)
                        || !int.TryParse(tdProblem.Substring(prefix.Length), out bugId) || seenBugs.Contains(bugId))
                    {
                        continue;
                    }
                    // The defect is fetched by its ID here, because it was not among the bugs read
                    // above.
                    Bug bug = bugFactory.get_Item(bugId);
                    if (!isNotSynced(bug, info, log))
                    {
                        // The key of the modifiedCRs entry is the CR name, and its value is the
                        // td_problem text parsed above.
                        syncPair(sync, bug, (string)de.Key, info, log);
                    }
                }

                if (info.CSCustomQueryState)
                {
                    // Only the keys of the returned table are used, as the CR names to import.
                    foreach (string cr in sync.getNewCRs(csLastSyncTime, info, log).Keys)
                    {
                        if (sync.isQuit)
                        {
                            break;
                        }
                        importCR(sync, bugFactory, cr, crField, info, log);
                    }
                }

                sync.ResetIsFixedForProblemList();
                // This runs only when nothing above threw, so a failed cycle keeps the previous
                // finish time.
                sync.setLastSyncFinishTime(appPath, info, thisSyncTime, log);
            }
            catch (Exception e)
            {
                log.error("Sync cycle failed: " + e.ToString());
            }
            finally
            {
                // disconnect runs whether the cycle succeeded or failed.
                disconnect(info);
            }
        }

        /// <summary>
        /// True when the defect's status is in notSyncTdStates. Both passes use it, and it logs
        /// each skip.
        /// </summary>
        private static bool isNotSynced(Bug bug, WorkerFormatter info, Logger log)
        {
            if (info.notSyncTdStates.Contains(bug.Status))
            {
                log.info("Bug " + bug.ID + " is in state " + bug.Status + ", which is not synced.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both passes use this: attachments are copied only when SyncDefect returns true.
        /// </summary>
        private static void syncPair(Sync sync, Bug bug, string cr, WorkerFormatter info, Logger log)
        {
            if (sync.SyncDefect(bug, cr, info, log))
            {
                sync.CreateAttachments(bug, cr, info, log);
            }
        }

        /// <summary>
        /// The reverse of CreateCR: a new defect linked to the CR, with its fields from the
        /// mapped CR attributes, and the CR's attachments.
        /// </summary>
        private static void importCR(Sync sync, BugFactory bugFactory, string cr, string crField, WorkerFormatter info, Logger log)
        {
            // The new defect gets the CR link field and is posted before bug.ID is read for the
            // log and the td_problem value.
            Bug bug = bugFactory.AddItem(DBNull.Value);
            bug.set_Field(crField, cr);
            bug.Post();
            log.info("Bug " + bug.ID + " created for CR " + cr);
            // td_problem is written back onto the CR, so the CR pass of later cycles can find this
            // defect through it.
            sync.updateCRAttribute(cr, "td_problem", sync.get_td_problem_value(bug, info), info, log);
            // The CR's data is loaded into info before the mapped fields are copied one by one.
            sync.getModifyCRDataForWorkerInfo(info, cr, log);
            foreach (DictionaryEntry de in info.attributemap)
            {
                // Attributes mapped to "None" are skipped, and so is the CR link field, which was
                // already set above.
                if ((string)de.Value != "None" && (string)de.Key != crField)
                {
                    sync.SyncCCM2TD(bug, (string)de.Key, cr, info, log);
                }
            }
            sync.CreateAttachments(bug, cr, info, log);
        }

        /// <summary>
        /// Ends the TD session in the reverse of the connect steps, then logs out of CS. The fields
        /// are always set to null, so the next cycle starts clean and a repeated call does nothing.
        /// </summary>
        private static void disconnect(WorkerFormatter info)
        {
            if (info.td != null)
            {
                info.td.Disconnect();
                info.td.Logout();
                info.td.ReleaseConnection();
            }
            if (info.csapi != null && info.theUser != null)
            {
                info.csapi.Logout(info.theUser);
            }
            info.td = null;
            info.csapi = null;
            info.theUser = null;
        }
    }
}
