/*
 * Loads and stores one link configuration kept as an XML file: a root element whose children are
 * named sections, each holding named entries. The constructor calls read, which takes a mutex
 * through MutexHelper for the file and then runs local_read to reset every list and most fields
 * and refill them from the file. save writes the same fields back in a fixed section order, so a
 * later read restores what was saved. Passwords pass through pwUtil.recoverPassword when read and
 * pwUtil.hidePassword when written. SetTimeZoneList fills a display-name list and a name-to-Id
 * table from the system time zones once per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using Caltavio.BusinessLogic;
using Caltavio.Profile;
namespace Caltavio.BusinessLogic
{
    /// <summary>
    /// Settings live in public fields that callers edit directly. The TAG_ constants are the exact
    /// section and entry name strings matched by local_read and written by save, so changing one
    /// makes existing files stop matching that section or entry.
    /// </summary>
    public class LinkDefinition
    {
        // Version Definition
        public const string Version_tdcs32 = "tdcs3.2";
        public const string Version_tdcs33 = "tdcs3.3";
        public const string Version_tdcs34 = "tdcs3.4";
        public const string Version_tdcs37 = "tdcs3.7";
        /// <summary>
        /// Written as the root version attribute by every save, whatever the currentVersion field
        /// holds.
        /// </summary>
        public const string Version_current = Version_tdcs37;

        // Tag name definition
        public const string TAG_link = "TDCSLink";
        public const string TAG_section = "section";
        public const string TAG_entry = "entry";

        /// <summary>
        /// Sections and entries are both keyed by a "name" attribute; local_read looks up the
        /// literal "name" rather than these constants, so the two must stay equal.
        /// </summary>
        public const string TAG_link_version = "version";
        public const string TAG_section_name = "name";
        public const string TAG_entry_name = "name";
        /// <summary>
        /// Attribute used in place of name on the second entry of each attribute-mapping pair;
        /// local_read treats any entry in the Attributes section that lacks a name attribute as
        /// that second half.
        /// </summary>
        public const string TAG_entry_synctype = "synctype";

        // section name definition, start with lower-case "tag_section_name_" for section XML tag name
        public const string TAG_section_name_profile = "Profile";
        public const string TAG_section_name_td = "TestDirector";
        public const string TAG_section_name_cs = "ChangeSynergy";
        public const string TAG_section_name_attrs = "Attributes";
        public const string TAG_section_name_lifecycle_CCM2TD = "Lifecycle CCM2TD";
        public const string TAG_section_name_lifecycle_TD2CCM = "Lifecycle TD2CCM";
        public const string TAG_section_name_notsyncstate = "NotSyncStates";
        public const string TAG_section_name_queries = "Custom Queries";
        public const string TAG_section_name_options = "Options";

        // entry definition
        public const string TAG_entry_name_profile = "Profile";
        public const string TAG_entry_name_currentVersion = "current Version";
        public const string TAG_entry_name_td_server = "Server Name";
        public const string TAG_entry_name_td_domain = "Domain";
        public const string TAG_entry_name_td_project = "Project Name";
        public const string TAG_entry_name_td_user = "userID";
        public const string TAG_entry_name_td_password = "password";
        public const string TAG_entry_name_td_timezone = "Timezone";
        public const string TAG_entry_name_td_timezoneId = "TimezoneId";
        /// <summary>
        /// Several entry names repeat across sections (Server Name, userID, password, Timezone);
        /// they are told apart only by which section's switch is matching them.
        /// </summary>
        public const string TAG_entry_name_cs_server = "Server Name";
        public const string TAG_entry_name_cs_port = "Port No";
        public const string TAG_entry_name_cs_user = "userID";
        public const string TAG_entry_name_cs_password = "password";
        public const string TAG_entry_name_cs_database = "Database Name";
        public const string TAG_entry_name_cs_form = "Synergy Form";
        public const string TAG_entry_name_cs_timezone = "Timezone";
        public const string TAG_entry_name_cs_timezoneId = "TimezoneId";
        /// <summary>
        /// The custom query entries are accepted both in the TestDirector section and in the Custom
        /// Queries section; whichever section comes later in the file sets the final value.
        /// </summary>
        public const string TAG_entry_name_td_customquery = "TD Custom Query";
        public const string TAG_entry_name_cs_customquerystate = "CS Custom Query State";
        public const string TAG_entry_name_cs_customqueryvalue = "CS Custom Query Value";
        /// <summary>
        /// Option values are kept as raw strings; nothing here parses or checks the sync time or
        /// its unit.
        /// </summary>
        public const string TAG_entry_name_op_synctime = "Sync Time";
        public const string TAG_entry_name_op_synctimeunit = "Sync Time Unit";
        public const string TAG_entry_name_op_eventlog = "EventLog";
        public const string TAG_entry_name_op_tdlastsyncdatetime = "TD Last Sync DateTime";

        // listBox names 
        public const string TAG_section_name_list_cs_attr = "ChangeSynergy Attribute Listbox";
        public const string TAG_section_name_list_sync_type = "Sync Type Listbox";
        public const string TAG_section_name_list_cs_form = "ChangeSynergy Form Listbox";
        public const string TAG_section_name_list_td_status = "TestDirector Status ListBox";
        public const string TAG_section_name_list_cs_status = "ChangeSynergy Status ListBox";

        /// <summary>
        /// Can be null (the protected constructor leaves it unset), so every use below is guarded
        /// by a null check.
        /// </summary>
        private Logger myLog;

        // Data
        private string file_name = "";
        public string link_name = "";
        /// <summary>
        /// Starts as Version_current and is not reset by local_read, so it only changes when a file
        /// supplies the current Version entry.
        /// </summary>
        public string currentVersion = Version_current;
        public string td_server = "";
        public string td_domain = "";
        public string td_project = "";
        public string td_user = "";
        public string td_password = "";
        public string td_timezone = "";
        public string td_timezoneId = "";
        public string td_query = "";
        /// <summary>
        /// Default custom query, restored by every local_read before parsing, so it stays in effect
        /// when no query section supplies a value.
        /// </summary>
        public string cs_queryvalue = "(cvtype='problem')";
        public bool cs_querystate = false;
        public string cs_server = "";
        public string cs_port = "";
        public string cs_user = "";
        public string cs_password = "";
        public string cs_database = "";
        public string cs_form = "";
        public string cs_timezone = "";
        public string cs_timezoneId = "";
        /// <summary>
        /// Each item is a string[3]: [0] the entry's name attribute, [1] the text of that name
        /// entry or "None" when it is empty, [2] the text of the synctype entry that follows it.
        /// </summary>
        public ArrayList attrMapping = new ArrayList();
        /// <summary>
        /// Items are string[2]: [0] the entry's name attribute, [1] its text. Duplicate names are
        /// kept as separate rows in file order.
        /// </summary>
        public ArrayList statusMapping_CCM2TD = new ArrayList();
        public ArrayList statusMapping_TD2CCM = new ArrayList();
        /// <summary>
        /// Plain strings taken from entry name attributes; the entries themselves carry no text.
        /// </summary>
        public ArrayList notSyncStates = new ArrayList();
        /// <summary>
        /// Null until an Options section supplies them; save then writes an entry with no text for
        /// each null, which reads back as an empty string.
        /// </summary>
        public string op_syncTime;
        public string op_syncTimeUnit;
        public string op_eventLog;
        public string op_tdLastSyncDateTime = "";


        // listBox store
        public ArrayList csAttrs = new ArrayList();
        public ArrayList tdAttrs = new ArrayList();
        public ArrayList csStatus = new ArrayList();
        public ArrayList tdStatus = new ArrayList();
        public ArrayList sForms = new ArrayList();
        /// <summary>
        /// Stays null until a Sync Type Listbox section is read; save enumerates it with foreach,
        /// so it must be set before save is called.
        /// </summary>
        public string[] syncTypes;
		/// <summary>
		/// Built once by SetTimeZoneList: the list holds distinct display names, and the table maps
		/// each display name to its TimeZoneInfo Id.
		/// </summary>
		public ArrayList timeZoneList=new ArrayList();
		public Hashtable timeZoneHash=new Hashtable();
		/// <summary>
		/// Filled with the local zone's display name by the public constructor when still empty.
		/// </summary>
		public string defaultTimezone="";
		
        // Constructor
        protected LinkDefinition() { }

        // Constructor
        public LinkDefinition(String fname,Logger inLog)
        {
            // The logger and path must be set before read, which locks on the file name and logs
            // through myLog. Any exception from loading the XML propagates out of the constructor.
            this.myLog = inLog;
            this.file_name = fname;

            // parse contents
            this.read();
            SetTimeZoneList();
            // local_read never sets defaultTimezone, so after construction it holds the local
            // zone's display name.
            if(this.defaultTimezone=="")
            {
            	this.defaultTimezone=TimeZoneInfo.Local.DisplayName;
            }	
        }

        // parse XML file --> Process under Mutex lock
        public void read()
        {
			// The mutex helper logs to the shared SyncService logger, not to myLog.
			Caltavio.Profile.CommonLogger syncServicelogger = Caltavio.Profile.CommonLogger.Instance("SyncService");
           	MutexHelper mh = new MutexHelper(syncServicelogger);
           	// The helper receives only the file name without its directory.
           	System.Threading.Mutex mu = mh.acquireLinkFileMutex(Path.GetFileName(this.file_name));
            // When no mutex is returned nothing is read, every field keeps its current value, and
            // the caller is not told.
            if(mu!=null)
			{
                // The lock is freed even when the file cannot be parsed.
                try
                {
                    this.local_read();
                }
                finally
                {
                    mh.freeLinkFileMutex(mu, Path.GetFileName(this.file_name));
                }
			}
        }

        // parse XML file
        private void local_read()
        {
            // refresh contents
            this.link_name = "";
            this.td_server = "";
            this.td_domain = "";
            this.td_project = "";
            this.td_user = "";
            this.td_password = "";
            this.td_timezone = "";
            this.td_timezoneId = "";
            this.td_query = "";
            this.cs_queryvalue = "(cvtype='problem')";
            this.cs_querystate = false;
            this.cs_server = "";
            this.cs_port = "";
            this.cs_user = "";
            this.cs_password = "";
            this.cs_database = "";
            this.cs_form = "";
            this.cs_timezone = "";
            this.cs_timezoneId = "";
            this.attrMapping.Clear();
            this.statusMapping_CCM2TD.Clear();
            this.statusMapping_TD2CCM.Clear();
            this.notSyncStates.Clear();
            this.op_tdLastSyncDateTime = "";

            // refresh list box
            this.csAttrs.Clear();
            this.tdAttrs.Clear();
            this.csStatus.Clear();
            this.tdStatus.Clear();
            this.sForms.Clear();

            // Scratch rows. Each is replaced with a fresh array right after being added, because
            // the ArrayLists store the reference and reusing one array would make every stored row
            // identical.
            string[] attrMapping_items = new string[3];
            string[] statusMapping_items = new string[2];
            // Collected across the Sync Type section, then copied into the syncTypes array.
            ArrayList arrSyncTypes = new ArrayList();
            
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            // Throws on a missing or malformed file; the exception passes up through read, whose
            // finally still frees the mutex.
            xmlDoc.Load(this.file_name);
            // Each child of the root must be an element with a name attribute: a comment node or a
            // nameless element makes the Attributes lookup throw. Unknown section names fall
            // through the switch and are ignored.
            foreach (XmlNode sectionNode in xmlDoc.DocumentElement.ChildNodes)
            {
                string sectionName = sectionNode.Attributes["name"].Value;
                switch (sectionName)
                {
                    case TAG_section_name_profile:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            // Any entry name other than these two is skipped.
                            string entryName = entryNode.Attributes["name"].Value;
                            if (entryName == TAG_entry_name_profile)
                                this.link_name = this.getNodeData(entryNode);
                            else if (entryName == TAG_entry_name_currentVersion)
                                this.currentVersion = this.getNodeData(entryNode);
                        }
                        break;
                    case TAG_section_name_td:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            string entryName = entryNode.Attributes["name"].Value;
                            switch (entryName)
                            {
                                case TAG_entry_name_td_server:
                                    this.td_server = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_domain:
                                    this.td_domain = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_project:
                                    this.td_project = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_user:
                                    this.td_user = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_password:
                                    // The stored text is passed to pwUtil.recoverPassword; save
                                    // writes this field through pwUtil.hidePassword, so the two
                                    // calls must stay paired.
                                    this.td_password = pwUtil.recoverPassword(this.getNodeData(entryNode));
                                    break;
                                case TAG_entry_name_td_timezone:
                                    this.td_timezone = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_timezoneId:
                                    this.td_timezoneId = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_td_customquery:
                                    this.td_query = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_customqueryvalue:
                                    this.cs_queryvalue = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_customquerystate:
                                    // Only the exact text "0" gives false; "1", an empty entry or
                                    // any other text gives true. Example: an entry with no content
                                    // reads as "", CompareTo("0") is nonzero, so cs_querystate
                                    // becomes true.
                                    string state = this.getNodeData(entryNode);
                                    if (state.CompareTo("0") == 0)
                                        this.cs_querystate = false;
                                    else
                                        this.cs_querystate = true;
                                    break;
                            }
                        }
                        break;
                    case TAG_section_name_cs:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            string entryName = entryNode.Attributes["name"].Value;
                            switch (entryName)
                            {
                                case TAG_entry_name_cs_server:
                                    this.cs_server = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_port:
                                    break;
                                case TAG_entry_name_cs_user:
                                    this.cs_user = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_password:
                                    this.cs_password = pwUtil.recoverPassword(this.getNodeData(entryNode));
                                    break;
                                case TAG_entry_name_cs_database:
                                    this.cs_database = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_form:
                                    this.cs_form = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_timezone:
                                    this.cs_timezone = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_timezoneId:
                                    this.cs_timezoneId = this.getNodeData(entryNode);
                                    break;
                            }
                        }
                        break;
                    case TAG_section_name_attrs:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            // for old data migration
                            if (entryNode.Attributes["name"] != null)
                            {
                                if (myLog != null)
                                    myLog.debug(entryNode.Attributes["name"].Value);
                                attrMapping_items[0] = entryNode.Attributes["name"].Value;
                                if (entryNode.ChildNodes.Count > 0)
                                    attrMapping_items[1] = entryNode.ChildNodes[0].Value;
                                else
                                    attrMapping_items[1] = "None";    // No mapping
                            }
                            // for new data migration
                            else
                            {
                                if (myLog != null)
                                    myLog.debug(entryNode.Attributes[TAG_entry_synctype].Value);
                                attrMapping_items[2] = this.getNodeData(entryNode);
                                attrMapping.Add(attrMapping_items);
                                // tdAttrs takes its names from this mapping, one per stored row.
                                tdAttrs.Add(attrMapping_items[0]);  // Add item into listBox store
                                attrMapping_items = new string[3];
                            }
                        }
                        break;
                    case TAG_section_name_lifecycle_CCM2TD:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            // A fresh row is made after each add, for the same reason as in the
                            // Attributes section.
                            statusMapping_items[0] = entryNode.Attributes["name"].Value;
                            statusMapping_items[1] = this.getNodeData(entryNode);
                            statusMapping_CCM2TD.Add(statusMapping_items);
                            statusMapping_items = new string[2];
                        }
                        break;
                    case TAG_section_name_lifecycle_TD2CCM:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            statusMapping_items[0] = entryNode.Attributes["name"].Value;
                            statusMapping_items[1] = this.getNodeData(entryNode);
                            statusMapping_TD2CCM.Add(statusMapping_items);
                            statusMapping_items = new string[2];
                        }
                        break;
                    case TAG_section_name_notsyncstate:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            // Only the name attribute is used; any text inside the entry is
                            // ignored.
                            this.notSyncStates.Add(entryNode.Attributes["name"].Value);
                        }
                        break;
                    case TAG_section_name_options:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            string entryName = entryNode.Attributes["name"].Value;
                            switch (entryName)
                            {
                                case TAG_entry_name_op_synctime:
                                    this.op_syncTime = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_op_synctimeunit:
                                    this.op_syncTimeUnit = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_op_eventlog:
                                    this.op_eventLog = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_op_tdlastsyncdatetime:
                                    this.op_tdLastSyncDateTime = this.getNodeData(entryNode);
                                    break;
                            }
                        }
                        break;
                    // List Box names
                    case TAG_section_name_list_cs_attr:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            this.csAttrs.Add(entryNode.Attributes["name"].Value);
                        }
                        break;
                    case TAG_section_name_list_sync_type:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            arrSyncTypes.Add(entryNode.Attributes["name"].Value);
                        }
                        // Copied into a new array sized to the collected count; an empty section
                        // gives a zero-length array, not null.
                        syncTypes = new string[arrSyncTypes.Count];
                        for (int i = 0; i < arrSyncTypes.Count; i++)
                            syncTypes[i] = (string)arrSyncTypes[i];
                        break;
                    case TAG_section_name_list_cs_form:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            this.sForms.Add(entryNode.Attributes["name"].Value);
                        }
                        break;
                    case TAG_section_name_list_td_status:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            this.tdStatus.Add(entryNode.Attributes["name"].Value);
                        }
                        break;
                    case TAG_section_name_list_cs_status:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            this.csStatus.Add(entryNode.Attributes["name"].Value);
                        }
                        break;
                    // Same entries as in the TestDirector section. save writes this section after
                    // TestDirector and writes the queries nowhere else, so a saved file always
                    // resolves them from here.
                    case TAG_section_name_queries:
                        foreach (XmlNode entryNode in sectionNode.ChildNodes)
                        {
                            string entryName = entryNode.Attributes["name"].Value;
                            switch (entryName)
                            {
                                case TAG_entry_name_td_customquery:
                                    this.td_query = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_customqueryvalue:
                                    this.cs_queryvalue = this.getNodeData(entryNode);
                                    break;
                                case TAG_entry_name_cs_customquerystate:
                                    string state = this.getNodeData(entryNode);
                                    // Same rule as in the TestDirector section: only "0" gives
                                    // false.
                                    if (state.CompareTo("0") == 0)
                                        this.cs_querystate = false;
                                    else
                                        this.cs_querystate = true;
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        // function to read Xml node data
        private string getNodeData(XmlNode entryNode)
        {
            // Returns the value of the first child node, which for a text-only entry is its text;
            // an entry with no children gives an empty string.
            string result = "";
            if (entryNode.ChildNodes.Count > 0)
                result = entryNode.ChildNodes[0].Value;
            return result;
        }

        // function to append a node into XmlWriter
        public void addEntry(XmlTextWriter myWriter, String attrName, String attrValue, String entryData)
        {
            // attrName is a parameter so the same helper writes both "name" and "synctype"
            // entries. A null entryData writes no text, which getNodeData later reads back as an
            // empty string.
            myWriter.WriteStartElement(TAG_entry);
            myWriter.WriteAttributeString(attrName, attrValue);
            myWriter.WriteString(entryData);
            myWriter.WriteEndElement();
        }

        // function to delete the file 
        public void deleteFile()
        {
            // Deletes only when the file exists, so a missing file is ignored without error; the
            // second Exists check only decides whether the success message is logged. Errors from
            // File.Delete reach the caller.
            if(myLog!=null)
                myLog.debug(file_name);
            if (File.Exists(file_name))
            {
                if(myLog!=null)
                    myLog.debug("file exist");
                File.Delete(file_name);
                if (!File.Exists(file_name))
                {
                    if(myLog!=null)
                        myLog.debug("delete succeed: " + file_name);
                }
            }
        }
        public String getFullPath()
        {
            // A relative file_name is resolved against the current working directory.
            return Path.GetFullPath(this.file_name);
        }

        // function to save current object into XML file
        public void save()
        {
            // Overwrites the file this object was loaded from.
            this.save(this.file_name);
        }

        /// <summary>
        /// Writes every section to fileName without changing file_name, so it can produce a copy
        /// while later save() calls still target the original path. This method takes no mutex
        /// itself.
        /// </summary>
        public void save(String fileName)
        {
            // A UTF8Encoding made with no arguments writes no byte order mark.
            XmlTextWriter xmlWriter = new XmlTextWriter(fileName, new System.Text.UTF8Encoding());
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            xmlWriter.WriteStartDocument();
            // The root carries Version_current as its version attribute; local_read never reads it
            // back.
            xmlWriter.WriteStartElement(TAG_link);
            // xml version guide
            xmlWriter.WriteAttributeString(TAG_link_version, Version_current);

            // Profile
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_profile);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_profile, this.link_name);
            // The currentVersion field is stored as its own entry, and this entry is what
            // local_read restores.
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_currentVersion, this.currentVersion);
            xmlWriter.WriteEndElement();

            // TestDirector
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_td);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_server, this.td_server);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_domain, this.td_domain);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_project, this.td_project);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_user, this.td_user);
            // Paired with recoverPassword in local_read.
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_password, pwUtil.hidePassword(this.td_password));
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_timezone, this.td_timezone);
		    addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_timezoneId, this.td_timezoneId);
            xmlWriter.WriteEndElement();

            // ChangeSynergy
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_cs);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_server, this.cs_server);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_user, this.cs_user);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_password, pwUtil.hidePassword(this.cs_password));
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_database, this.cs_database);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_form, this.cs_form);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_timezone, this.cs_timezone);
		    addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_timezoneId, this.cs_timezoneId);
            xmlWriter.WriteEndElement();

            // Attribute Mapping
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_attrs);
            // Each row yields two entries, a name entry and a synctype entry keyed by the same [0]
            // value; local_read rebuilds a row only from that pairing in that order.
            IEnumerator attr_iter = this.attrMapping.GetEnumerator();
            while (attr_iter.MoveNext())
            {
                // Each row must be a string[] with at least three elements; a shorter array throws
                // here.
                string[] entryData = (string[])attr_iter.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData[0], entryData[1]);
                addEntry(xmlWriter, TAG_entry_synctype, entryData[0], entryData[2]);
            }
            xmlWriter.WriteEndElement();

            // CCM --> TD Lifecycle map
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_lifecycle_CCM2TD);
            attr_iter = this.statusMapping_CCM2TD.GetEnumerator();
            while (attr_iter.MoveNext())
            {
                string[] entryData = (string[])attr_iter.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData[0], entryData[1]);
            }
            xmlWriter.WriteEndElement();

            // TD --> CCM Lifecycle map
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_lifecycle_TD2CCM);
            attr_iter = this.statusMapping_TD2CCM.GetEnumerator();
            while (attr_iter.MoveNext())
            {
                string[] entryData = (string[])attr_iter.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData[0], entryData[1]);
            }
            xmlWriter.WriteEndElement();

            // Not sync States
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_notsyncstate);
            IEnumerator ic = this.notSyncStates.GetEnumerator();
            while (ic.MoveNext())
            {
                string entryData = (string)ic.Current;
                // Written with only a name attribute, matching local_read, which takes back just
                // that attribute.
                addEntry(xmlWriter, TAG_entry_name, entryData,null);
            }
            xmlWriter.WriteEndElement();

            // Custom Queries
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_queries);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_td_customquery, this.td_query);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_customqueryvalue, this.cs_queryvalue);
            // Stored as "1" or "0"; local_read treats anything but "0" as true.
            if (cs_querystate == true)
                addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_customquerystate, "1");
            else
                addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_cs_customquerystate, "0");
            xmlWriter.WriteEndElement();

            // Options
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_options);
            // Null option values produce entries with no text, which read back as empty strings
            // rather than null.
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_op_synctime, this.op_syncTime);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_op_synctimeunit, this.op_syncTimeUnit);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_op_eventlog, this.op_eventLog);
            addEntry(xmlWriter, TAG_entry_name, TAG_entry_name_op_tdlastsyncdatetime, this.op_tdLastSyncDateTime);
            xmlWriter.WriteEndElement();


            // List Box names
            // Store CM Attributes
            xmlWriter.WriteStartElement(TAG_section);
            // Pick-list sections are written as name-only entries; tdAttrs has no section because
            // local_read rebuilds it from the attribute mapping.
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_list_cs_attr);
            IEnumerator ia = this.csAttrs.GetEnumerator();
            while (ia.MoveNext())
            {
                string entryData = (string)ia.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData, null);
            }
            xmlWriter.WriteEndElement();

            // Sync Types
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_list_sync_type);
            // Requires syncTypes to be non-null; a zero-length array writes an empty section.
            foreach (string type in this.syncTypes)
                addEntry(xmlWriter, TAG_entry_name, type, null);
            xmlWriter.WriteEndElement();

            // CCM forms
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_list_cs_form);
            ia = this.sForms.GetEnumerator();
            while (ia.MoveNext())
            {
                string entryData = (string)ia.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData, null);
            }
            xmlWriter.WriteEndElement();

            // TD status
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_list_td_status);
            ia = this.tdStatus.GetEnumerator();
            while (ia.MoveNext())
            {
                string entryData = (string)ia.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData, null);
            }
            xmlWriter.WriteEndElement();

            // CCM status
            xmlWriter.WriteStartElement(TAG_section);
            xmlWriter.WriteAttributeString(TAG_section_name, TAG_section_name_list_cs_status);
            ia = this.csStatus.GetEnumerator();
            while (ia.MoveNext())
            {
                string entryData = (string)ia.Current;
                addEntry(xmlWriter, TAG_entry_name, entryData, null);
            }
            xmlWriter.WriteEndElement();

            // complete
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            // Close flushes the buffered output, so the file is complete only after this call.
            xmlWriter.Close();
        }
		
		/// <summary>
		/// Builds the time zone data only while the list is empty, so repeated calls keep the first
		/// result. Display names go into the list once, but the table is written for every zone, so
		/// when two zones share a display name the table keeps the later Id. Example: zones A and B
		/// both shown as "N" give one list entry "N" and timeZoneHash["N"] holding B's Id.
		/// </summary>
		public void SetTimeZoneList()
		{
			if(timeZoneList.Count==0)
			{
				// Cleared so that the table is rebuilt together with the list.
				this.timeZoneHash.Clear();
				ReadOnlyCollection<TimeZoneInfo> timeZones = TimeZoneInfo.GetSystemTimeZones();
     			foreach (TimeZoneInfo tzInfo in timeZones)
     			{
	
			      	string name=tzInfo.DisplayName;
			     	if(!this.timeZoneList.Contains(name))
			           this.timeZoneList.Add(name);
					this.timeZoneHash[name]=tzInfo.Id;
			    } 
			}
		}
    }
}
