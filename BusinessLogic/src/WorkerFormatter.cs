/*
 * Holds the settings of one link, read from an XML link file: TD and CS connection data, attribute
 * and status mappings, custom queries and the sync interval. The constructor only sets defaults
 * and empty collections, and readLinkInformation fills them from the file. The lookup methods then
 * work on attributemap: getNeededCRAttributeList and the reverse lookups such as GetCRFieldName.
 * The COM handles csapi, theUser and td are assigned from outside, and modifyCr,
 * getAttrModifyCrData and getCrAttrValue need csapi and theUser set first. Dispose releases those
 * handles and empties the collections once, guarded by isDesposed.
 */
using System;
using System.Collections;
using System.IO;
using Caltavio.Profile;
using CSLIBLib;
using TDAPIOLELib;
using System.Runtime.InteropServices;

namespace Caltavio.BusinessLogic
{
	public class WorkerFormatter : IDisposable
	{
		public enum SFProcessType
		{
			ProcessRoundRobin,
			ProcessAppSpecific,
			ProcessDisperse,
			ProcessAssembly
		}

		/// <summary>
		/// ProcessStatus is never assigned here, so it keeps the enum default, StatusInitialized,
		/// which is the member with value 0.
		/// </summary>
		public enum SFProcessStatus
		{
			StatusInitialized,
			StatusStarted,
			StatusPaused,
			StatusStopped,
			StatusStopping,
			StatusUnknown
		}

		public enum SFTransactions
		{
			NotRequired,
			Required
		}

		private Logger myLog = null;

		/// <summary>
		/// Set once by Dispose(bool). After that, readLinkInformation returns false, and later
		/// Dispose calls do nothing.
		/// </summary>
		private bool isDesposed = false;

		public bool isAlive;

		public string linkFilePath;

		/// <summary>
		/// Keys are the entry names of the "Attributes" section and values are the mapped attribute
		/// names. syncMethodMap holds the sync type under the same key.
		/// </summary>
		public Hashtable attributemap = null;
		public Hashtable syncMethodMap = null;

		/// <summary>
		/// Filled from the "Lifecycle CCM2TD" and "Lifecycle TD2CCM" sections. Each value is stored
		/// as read, without checks.
		/// </summary>
		public Hashtable csstatusmap = null;
		public Hashtable tdstatusmap = null;

		public Hashtable CSModifiedTable = null;

		public Hashtable CsCrAttrTypeTable = null;
		public Hashtable CsCrAttrModifyTimeTable = null;

		/// <summary>
		/// Both lists hold entry names of their sections, not the entry values.
		/// </summary>
		public ArrayList notSyncTdStates = null;
		public ArrayList tdStates = null;

		public string TDservername;
		public string TDprojectname;
		public string TDuser;
		public string TDpassword;
		public string TDdomain;
		public string TDTimezone;
		public string TDTimezoneId;
		public string TDcustomQuery;

		public string CSCustomQuery;
		public bool   CSCustomQueryState;

		public string CSServername;
		public string CSdbname;
		public string CSuser;
		public string CSpassword;
		public string CSTimezone;
		public string CSTimezoneId;
		public string CSportno;
		public string CSSubmitform;

		public string ProcessName;
		public string LinkName;
		public string ProcessDesc;
		/// <summary>
		/// These defaults only last until readLinkInformation, which overwrites both without
		/// checking what it read.
		/// </summary>
		public string synctime = "0";
		public string synctimeunit = "Minutes";
		public SFProcessType ProcessType;

		public Xml doc = null;

		public csApiLib csapi = null;
		public csUser theUser = null;
		
		public TDConnection td = null;

		public int NumberThreads;

		public SFProcessStatus ProcessStatus;

		public string currentVersion = LinkDefinition.Version_current;

		/// <summary>
		/// ProcessName is only the file-name part of the path, e.g. "dir\\x.xml" gives "x.xml". The
		/// link file itself is not opened here.
		/// </summary>
		public WorkerFormatter(string path, Logger inLog)
		{
			myLog = inLog;
			isAlive = true;
			linkFilePath = path;
			ProcessName = Path.GetFileName(linkFilePath);
			LinkName = "";
			ProcessType = SFProcessType.ProcessDisperse;
			NumberThreads = 1;
			attributemap = new Hashtable();
			syncMethodMap = new Hashtable();
			csstatusmap = new Hashtable();
			tdstatusmap = new Hashtable();
			CSModifiedTable = new Hashtable();
			CsCrAttrTypeTable = new Hashtable();
			CsCrAttrModifyTimeTable = new Hashtable();
			notSyncTdStates = new ArrayList();
			tdStates = new ArrayList();
		}

		/// <summary>
		/// Called by Dispose(bool) after td and theUser have already been released and nulled
		/// there, so the null checks turn the repeated release into a no-op. csapi is not touched
		/// here.
		/// </summary>
		private void CleanUP()
		{
			if (attributemap != null)
			{
				attributemap.Clear();
			}
			attributemap = null;

			if (syncMethodMap != null)
			{
				syncMethodMap.Clear();
			}
			syncMethodMap = null;

			if (csstatusmap != null)
			{
				csstatusmap.Clear();
			}
			csstatusmap = null;

			if (tdstatusmap != null)
			{
				tdstatusmap.Clear();
			}
			tdstatusmap = null;

			if (CSModifiedTable != null)
			{
				CSModifiedTable.Clear();
			}
			CSModifiedTable = null;

			if (CsCrAttrTypeTable != null)
			{
				CsCrAttrTypeTable.Clear();
			}
			CsCrAttrTypeTable = null;

			if (CsCrAttrModifyTimeTable != null)
			{
				CsCrAttrModifyTimeTable.Clear();
			}
			CsCrAttrModifyTimeTable = null;

			if (notSyncTdStates != null)
			{
				notSyncTdStates.Clear();
			}
			notSyncTdStates = null;

			if (tdStates != null)
			{
				tdStates.Clear();
			}
			tdStates = null;

			if (theUser != null)
			{
				Marshal.ReleaseComObject(theUser);
				theUser = null;
			}

			if (td != null)
			{
				Marshal.ReleaseComObject(td);
				td = null;
			}

			doc = null;

			myLog = null;
		}

		/// <summary>
		/// The disposing flag is not read, so the finalizer runs the same steps as an explicit
		/// Dispose. The COM objects are released before CleanUP empties the collections.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			if (!isDesposed)
			{
				if (td != null)
				{
					Marshal.ReleaseComObject(td);
					td = null;
				}

				if (theUser != null)
				{
					Marshal.ReleaseComObject(theUser);
					theUser = null;
				}

				if (csapi != null)
				{
					Marshal.ReleaseComObject(csapi);
					csapi = null;
				}

				doc = null;
				CleanUP();
				isDesposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);

			// Keeps the finalizer from running Dispose(false) again after an explicit dispose.
			GC.SuppressFinalize(this);
		}

		~WorkerFormatter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Builds a '|'-separated list with "problem_number" always first, followed by each
		/// distinct mapped value except "None", plus "td_problem". For example, values
		/// {"problem_number","crstatus","None","crstatus"} give
		/// "problem_number|crstatus|td_problem". Hashtable order decides the order of the middle
		/// entries.
		/// </summary>
		public string getNeededCRAttributeList()
		{
			ArrayList attrList = new ArrayList();

			foreach (string val in attributemap.Values)
			{
				if (val != "None" && !attrList.Contains(val))
				{
					attrList.Add(val);
				}
			}

			if (!attrList.Contains("td_problem"))
			{
				attrList.Add("td_problem");
			}

			// Removed here so that "problem_number" appears only once, as the fixed first item.
			attrList.Remove("problem_number");

			string retval = "problem_number";
			foreach (string s in attrList)
			{
				retval += "|" + s;
			}

			attrList.Clear();
			attrList = null;

			return retval;
		}

		/// <summary>
		/// Returns false only when the object is disposed or the file does not exist; otherwise it
		/// loads every section and returns true. Maps are written by key, so a repeated call
		/// overwrites their entries, while the two state lists are appended to again.
		/// </summary>
		public bool readLinkInformation()
		{
			if (isDesposed)
			{
				return false;
			}

			if (File.Exists(linkFilePath))
			{
				myLog.detail("Link File exists : " + linkFilePath);
			}
			else
			{
				myLog.warning("Link File NOT exists : " + linkFilePath);
				return false;
			}

			doc = null;
			// Any document loaded by an earlier call is replaced.
			doc = new Xml(linkFilePath);

			ProcessDesc = doc.GetValue("Profile", "Profile");
			currentVersion = doc.GetValue("Profile", "current Version");
			myLog.debug(currentVersion);
			myLog.debug(ProcessDesc);

			// A missing or empty profile description leaves LinkName as "".
			if (ProcessDesc != null && ProcessDesc.Length > 0)
			{
				LinkName = ProcessDesc;
			}
			else
			{
				LinkName = "";
			}

			TDservername = doc.GetValue("TestDirector", "Server Name");
			myLog.debug(TDservername);

			TDdomain = doc.GetValue("TestDirector", "Domain");
			myLog.debug(TDdomain);

			TDprojectname = doc.GetValue("TestDirector", "Project Name");
			myLog.debug(TDprojectname);

			TDuser = doc.GetValue("TestDirector", "userID");
			myLog.debug(TDuser);

			// The stored value is what pwUtil.recoverPassword returns, and unlike the other
			// settings it is not written to the log.
			TDpassword = pwUtil.recoverPassword(doc.GetValue("TestDirector","password"));

			TDTimezoneId = doc.GetValue("TestDirector", "TimezoneId");
			myLog.debug(TDTimezoneId);

			TDTimezone = doc.GetValue("TestDirector", "Timezone");
			myLog.debug(TDTimezone);

			TDcustomQuery = doc.GetValue("Custom Queries", "TD Custom Query");
			// Custom queries are logged only at the dev_only level.
			myLog.dev_only(TDcustomQuery);

			CSCustomQuery = doc.GetValue("Custom Queries", "CS Custom Query Value");
			// A missing query becomes "" and leaves CSCustomQueryState unchanged. With a query,
			// state "0" gives false, any other present string (e.g. "1") gives true, and a missing
			// state gives false.
			if (CSCustomQuery != null)
			{
				myLog.dev_only(CSCustomQuery);
				string state = doc.GetValue("Custom Queries", "CS Custom Query State");
				if (state != null)
				{
					if (state.CompareTo("0") == 0)
					{
						CSCustomQueryState = false;
					}
					else
					{
						CSCustomQueryState = true;
					}
				}
				else
				{
					CSCustomQueryState = false;
				}
			}
			else
			{
				CSCustomQuery = "";
			}

			CSServername = doc.GetValue("ChangeSynergy", "Server Name");
			myLog.debug(CSServername);

			CSuser = doc.GetValue("ChangeSynergy", "userID");
			myLog.debug(CSuser);

			CSpassword = pwUtil.recoverPassword(doc.GetValue("ChangeSynergy", "password"));

			CSTimezoneId = doc.GetValue("ChangeSynergy", "TimezoneId");
			myLog.debug(CSTimezoneId);

			CSTimezone = doc.GetValue("ChangeSynergy", "Timezone");
			myLog.debug(CSTimezone);

			CSdbname = doc.GetValue("ChangeSynergy", "Database Name");
			myLog.debug(CSdbname);

			CSSubmitform = doc.GetValue("ChangeSynergy", "Synergy Form");
			myLog.debug("cs submit form: " + CSSubmitform);

			// Reading Attribute Mapping
			myLog.debug("Start reading Attributes");
			string [] keylist = doc.GetEntryNames("Attributes");
			for (int i = 0; i < keylist.Length; i++)
			{
				string attvalue = doc.GetValue("Attributes",keylist[i]);
				myLog.debug("   attvalue="+attvalue);
				// Entries with an empty or missing value are skipped.
				if (attvalue != null && attvalue.Length > 0)
				{
					// An entry lands in the maps only if its sync type is also non-empty, so both
					// maps get the same keys here. The indexer overwrites a repeated key where Add
					// would throw.
					string syncvalue = doc.GetValueSyncType("Attributes",keylist[i]);
					myLog.debug("   syncvalue="+syncvalue);
					if (syncvalue != null && syncvalue.Length > 0)
					{
						myLog.debug("Adding hash key-value pair " + keylist[i] + " " + attvalue + " " +syncvalue);
						attributemap[keylist[i]] = attvalue;
						myLog.debug("-->Add succesful attributemap " + keylist[i] + " " + attvalue);
						syncMethodMap[keylist[i]] = syncvalue;
						myLog.debug("-->Add succesful syncMethodMap " + keylist[i] + " " + syncvalue);
					}
				}
			}

			// Read Cs 2 TD status mapping
			string [] cs2tdkeylist = doc.GetEntryNames("Lifecycle CCM2TD");
			for (int i = 0; i < cs2tdkeylist.Length; i++)
			{
				string val = doc.GetValue("Lifecycle CCM2TD",cs2tdkeylist[i]);
				csstatusmap[cs2tdkeylist[i]] = val;
			}

			// Read TD 2 Cs status mapping
			string [] td2Cskeylist = doc.GetEntryNames("Lifecycle TD2CCM");
			for (int i = 0; i < td2Cskeylist.Length; i++)
			{
				string val = doc.GetValue("Lifecycle TD2CCM",td2Cskeylist[i]);
				tdstatusmap[td2Cskeylist[i]] = val;
			}

			// read synctime;
			synctime = doc.GetValue("Options", "Sync Time");
			synctimeunit = doc.GetValue("Options", "Sync Time Unit");
			myLog.debug("sync time: " + synctime + " " + synctimeunit);

			// Read TD status Not Sync
			string [] nosyncstates = doc.GetEntryNames("NotSyncStates");
			for (int i = 0; i < nosyncstates.Length; i++)
			{
				// The entry name is the state itself; the entry value is ignored.
				notSyncTdStates.Add(nosyncstates[i]);
				myLog.debug("Add TD state " + nosyncstates[i] + " to No Sync ArrayList");
			}

			// Read TD status for field Status
			string [] alltdstates = doc.GetEntryNames("TestDirector Status ListBox");
			for (int i = 0; i < alltdstates.Length; i++)
			{
				tdStates.Add(alltdstates[i]);
				myLog.debug("Add TD state " + alltdstates[i] + " to tdSates ArrayList");
			}

			return true;
		}

		/// <summary>
		/// Reverse lookup: returns the first key whose value is "cmdb_name", or "" if there is
		/// none. If several keys map to it, Hashtable order decides which one is returned. The
		/// three methods below work the same way for their own value.
		/// </summary>
		public string GetDBName()
		{
			string retVal = "";
			foreach (DictionaryEntry de in attributemap)
			{
				if (((string)de.Value) != "cmdb_name")
				{
					continue;
				}
				else
				{
					retVal = (string) de.Key;
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns "" when no key maps to "problem_number".
		/// </summary>
		public string GetCRFieldName()
		{
			string retVal = "";
			foreach (DictionaryEntry de in attributemap)
			{
				if (((string)de.Value) != "problem_number")
				{
					continue;
				}
				else
				{
					retVal = (string) de.Key;
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns "" when no key maps to "last_sync_Date_td".
		/// </summary>
		public string GetLastSyncDateFieldName()
		{
			string retVal = "";
			foreach (DictionaryEntry de in attributemap)
			{
				if (((string)de.Value) != "last_sync_Date_td")
				{
					continue;
				}
				else
				{
					retVal = (string) de.Key;
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns "" when no key maps to "last_sync_time_td".
		/// </summary>
		public string GetLastSyncTimeFieldName()
		{
			string retVal = "";
			foreach (DictionaryEntry de in attributemap)
			{
				if (((string)de.Value) != "last_sync_time_td")
				{
					continue;
				}
				else
				{
					retVal = (string) de.Key;
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Passes the vector and theUser straight to csapi and returns its string result unchanged.
		/// </summary>
		public string modifyCr(csObjectVector ov)
		{
			string retVal = csapi.get_ModifyCR(theUser, ov);
			return retVal;
		}

		/// <summary>
		/// The returned vector is not released here, so the caller holds the COM reference.
		/// </summary>
		public csObjectVector getAttrModifyCrData(string crNumber)
		{
			return csapi.get_AttributeModifyCRData(theUser, crNumber);
		}

		/// <summary>
		/// Requests the CR data for the single attribute and returns that attribute's Value. It
		/// returns "" if the vector or the named data object is missing. The data object and then
		/// the vector are released before returning.
		/// </summary>
		public string getCrAttrValue(string crNumber, string attrName)
		{
			string retVal = "";
			csObjectVector ov = null;
			csObjectData od = null;
			ov = csapi.get_CRData(theUser, crNumber, attrName);
			if (ov != null)
			{
				od = ov.get_DataObjectbyName(attrName);
				if (od != null)
				{
					retVal = od.Value;
					Marshal.ReleaseComObject(od);
					od = null;
				}
			}

			if (ov != null)
			{
				// Reading ov.CleanUp runs its getter; the discard only drops the returned value
				// before the vector is released.
				_ = ov.CleanUp;
				Marshal.ReleaseComObject(ov);
				ov = null;
			}
			return retVal;
		}
	}
}
