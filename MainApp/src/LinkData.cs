/*
 * Holds one link's configuration between two systems, named td and cs in its fields, and keeps the
 * wizard's grid controls in step with what those systems currently offer. A LinkData is built from
 * a file name, built empty, or built from wizardData; in the last case each control's text is
 * copied into the inherited fields and the mapping grids become string arrays. reGetTDInfo and
 * reGetCSInfo refresh this instance's own attribute and status lists, while reloadTDInfo and
 * reloadCSInfo fill a wizardData instead. The refresh and update methods then drop grid rows whose
 * key is no longer offered and append rows with default mappings, so a fetch must run before them.
 */
namespace MainApp
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using GlacialComponents.Controls.GlacialListView;

    using Caltavio.Profile;
    using Caltavio.BusinessLogic;
    
    /// <summary>
    /// Extends LinkDefinition with conversion from wizard controls and with server refresh calls;
    /// the mapping lists, timezone table and string fields written here are inherited from it.
    /// </summary>
    public class LinkData : LinkDefinition
    {
        /// <summary>
        /// Mapping for BG_USER_ fields, set by reGetTDInfo when selection is 0 or 1.
        /// refreshAttributeTab reads it through its data argument and calls getMapping on it for
        /// each BG_USER_ attribute, so it must be set first whenever such attributes exist.
        /// </summary>
        public SyncMapping userMapping;
        /// <summary>
        /// Assigned by every constructor here and used for debug and info output by the refresh and
        /// reload methods.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// Passes the file name and logger to the LinkDefinition constructor, and also keeps the
        /// logger in this class's own field because the refresh methods write to it.
        /// </summary>
        public LinkData(string fname, Logger inLogger) : base(fname, inLogger) {
            logger = inLogger;
        }

        /// <summary>
        /// Runs the parameterless LinkDefinition constructor, so only this class holds the logger;
        /// the inherited fields keep their base defaults until something fills them.
        /// </summary>
        public LinkData(Logger inLogger)
        {
            logger = inLogger;
        }

        /// <summary>
        /// constructor to create the config data from the wizard data
        /// </summary>
        public LinkData(wizardData data, Logger inLogger)
        {
            // Every text field below starts as an empty string and is overwritten only when its
            // control exists, so none of them is null afterwards, even when the wizard did not
            // supply a control.
            logger = inLogger;
            //General Tab
            this.link_name         = ""; if (data.linkName_ctrl     != null) this.link_name     = data.linkName_ctrl.Text;
    
            //td specific stuffs
            this.td_server         = ""; if (data.td_server_ctrl    != null) this.td_server    = data.td_server_ctrl.Text;
            this.td_domain         = ""; if (data.td_domain_ctrl    != null) this.td_domain    = data.td_domain_ctrl.Text;
            this.td_project        = ""; if (data.td_project_ctrl   != null) this.td_project   = data.td_project_ctrl.Text;
            this.td_user           = ""; if (data.td_user_ctrl      != null) this.td_user      = data.td_user_ctrl.Text;
            // The password is stored exactly as typed, and reGetTDInfo later passes it to both the
            // tdcs2td constructor and connect.
            this.td_password       = ""; if (data.td_password_ctrl  != null) this.td_password  = data.td_password_ctrl.Text;
            this.td_timezone       = ""; if (data.td_timezone_ctrl  != null) this.td_timezone  = data.td_timezone_ctrl.Text;

            //cs specific stuffs
            this.cs_server         = ""; if (data.cs_server_ctrl    != null) this.cs_server    = data.cs_server_ctrl.Text;
            this.cs_user           = ""; if (data.cs_user_ctrl      != null) this.cs_user      = data.cs_user_ctrl.Text;
            this.cs_password       = ""; if (data.cs_password_ctrl  != null) this.cs_password  = data.cs_password_ctrl.Text;
            this.cs_database       = ""; if (data.cs_database_ctrl  != null) this.cs_database  = data.cs_database_ctrl.Text;
            this.cs_form           = ""; if (data.sForm_ctrl        != null) this.cs_form      = data.sForm_ctrl.Text;
            this.cs_timezone       = ""; if (data.cs_timezone_ctrl  != null) this.cs_timezone  = data.cs_timezone_ctrl.Text;

            this.defaultTimezone   = data.defaultTimezone;            
            // SetTimeZoneList must run before the two lookups below, because they read
            // timeZoneHash; defaultTimezone is assigned just before this call.
            base.SetTimeZoneList();

            // An empty timezone text skips the lookup and leaves td_timezoneId unchanged. A
            // non-empty text must be a key of timeZoneHash, since the looked-up value is
            // dereferenced with ToString.
            if (this.td_timezone.Length > 0)
            {
                this.td_timezoneId = timeZoneHash[this.td_timezone].ToString();
            }

            // The same rule applies on the cs side: cs_timezoneId is set only from a non-empty
            // timezone name that timeZoneHash contains.
            if (this.cs_timezone.Length > 0)
            {
                this.cs_timezoneId = timeZoneHash[this.cs_timezone].ToString();
            }

            //Attribute Tab
            for (int i=0; i<data.attrMapping_ctrl.Items.Count; i++)
            {
                // attrMapping_ctrl is read without the null check the other controls get, so the
                // wizard must supply it. Each row needs at least three sub-items, or the indexing
                // below throws.
                GLVItem item = (GLVItem)data.attrMapping_ctrl.Items[i];

                // Traces each row to tdcslog before it is stored; the dashed line marks where one
                // row's output begins.
                tdcslog.print("------------------------");
                tdcslog.print(item.Text);
                tdcslog.print(item.SubItems[0].Text);
                tdcslog.print(item.SubItems[1].Text);
                tdcslog.print(item.SubItems[2].Text);
                tdcslog.print(item.SubItems[1].Text); //for the compatibility to the initial version.
                tdcslog.print(item.SubItems[2].Text); //for the compatibility to the initial version.

                // Column 0 is the td attribute, column 1 the cs attribute and column 2 the sync
                // type, the same order refreshAttributeTab uses when it builds rows.
                string[] attrMappingPair = {item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text};
                attrMapping.Add(attrMappingPair);
            }

            //Lifecycles Tab
            if (data.statusMapping_CCM2TD_ctrl != null)
            {
                // Each row of this grid becomes a two-element array of cs status then td status,
                // in row order. When the control is missing, statusMapping_CCM2TD is not touched.
                for (int i=0; i<data.statusMapping_CCM2TD_ctrl.Items.Count; i++)
                {
                    GLVItem item = (GLVItem)data.statusMapping_CCM2TD_ctrl.Items[i];
                    string[] cmm2tdMappingPair = {item.SubItems[0].Text, item.SubItems[1].Text};
                    statusMapping_CCM2TD.Add(cmm2tdMappingPair);
                }
            }

            if (data.statusMapping_TD2CCM_ctrl != null)
            {
                // This is the reverse direction: each row becomes td status then cs status.
                for (int i=0; i<data.statusMapping_TD2CCM_ctrl.Items.Count; i++)
                {
                    GLVItem item = (GLVItem)data.statusMapping_TD2CCM_ctrl.Items[i];
                    string[] td2cmmMappingPair = {item.SubItems[0].Text, item.SubItems[1].Text};
                    statusMapping_TD2CCM.Add(td2cmmMappingPair);
                }
            }

            if (data.syncState_ctrl != null)
            {
                for (int i=0; i<data.syncState_ctrl.Items.Count; i++)
                {
                    GLVItem item = (GLVItem)data.syncState_ctrl.Items[i];  
                    // Only rows whose box is cleared are recorded. For example, rows entered
                    // (checked) and deferred (unchecked) put just deferred into notSyncStates.
                    if (item.SubItems[0].Checked == false)
                        notSyncStates.Add(item.SubItems[0].Text);
                }
            }

            //Query Tab
            this.td_query            = ""; if (data.td_query_ctrl     != null) this.td_query       = data.td_query_ctrl.Text;
            this.cs_queryvalue       = ""; if (data.cs_query_ctrl     != null) this.cs_queryvalue  = data.cs_query_ctrl.Text;

            //Synchronization Tab
            this.op_syncTime         = ""; if (data.syncTime_ctrl     != null) this.op_syncTime    = data.syncTime_ctrl.Text;
            this.op_syncTimeUnit     = ""; if (data.syncTimeUnit_ctrl != null) this.op_syncTimeUnit  = data.syncTimeUnit_ctrl.Text;
            this.op_eventLog         = ""; if (data.eventLog_ctrl     != null) this.op_eventLog    = data.eventLog_ctrl.Text;
            // cs_querystate takes the checked state of cs_importcr_ctrl and is false when that
            // control is missing.
            this.cs_querystate       = false; if (data.cs_importcr_ctrl   != null) this.cs_querystate  = data.cs_importcr_ctrl.Checked;

            // The last td sync time is reset to empty for a link built from wizard data.
            this.op_tdLastSyncDateTime = "";

            // The cs attribute, sync type, form and status lists are taken from the wizard.
            // tdAttrs and userMapping are not taken over here, so reGetTDInfo with selection 0 or
            // 1 must run before refreshAttributeTab uses this instance as data.
            this.csAttrs        = data.csAttrs;
            this.syncTypes      = data.syncTypes;
            this.sForms         = data.sForms;
            this.tdStatus       = data.tdStatus;
            this.csStatus       = data.csStatus;
        }
        
        /// <summary>
        /// Get the information from TD, it is used in the configuration.
        /// selection = 0 : get both of them
        /// selection = 1 : get attrs only
        /// selection = 2 : get states only
        /// </summary>
        public bool reGetTDInfo(int selection)
        {
            // Works in two phases, connect and then fetch. A failure in either phase shows a
            // message box and returns false. A successful run with a selection other than 0, 1 or
            // 2 connects, fetches nothing and returns true.
            bool returnVal = true;
            tdcs2td td2cs = null;
            try
            {
                // Both the constructor and connect sit inside the try. If the constructor itself
                // throws, td2cs stays null and there is nothing to release.
                td2cs   = new tdcs2td(td_server, td_user, td_password);
                td2cs.connect(td_domain, td_project, td_user, td_password);
            }
            catch (Exception ex)
            {
                tdcslog.print(ex.ToString()); //log to Javatlog file in CS Client
                MessageBox.Show("Can not connect to Quality Center Server.  Please check your settings.\n", 
                                "Northwind Change Lifecycle Manager");
                returnVal = false;
            }

            // After a connection failure the object is released without calling disconnect, and
            // the fetch phase is skipped.
            if (!returnVal)
            {
                if (td2cs != null)
                    td2cs.release();
                return returnVal;
            }
            
            returnVal = true;
            try
            {
                // For selection 0 or 1, createUserFields runs before the user-field mapping is
                // read, and then userMapping and tdAttrs on this instance are replaced.
                if (selection == 0 || selection == 1)
                {
                    td2cs.createUserFields();
                    userMapping     = td2cs.getUserFieldsMapping();
                    tdAttrs         = td2cs.getFields();
                }
                // Selection 0 or 2 replaces tdStatus; selection 2, for example, leaves tdAttrs and
                // userMapping as they were.
                if (selection == 0 || selection == 2)
                    tdStatus        = td2cs.getBugStatus();
                // disconnect is reached only when every fetch succeeded, while release in the
                // finally block runs on both success and failure.
                td2cs.disconnect();   
            }
            catch (Exception ex)
            {
                tdcslog.print(ex.ToString()); //log to Javatlog file in CS Client
                // Unlike the message for a failed connection, this one appends the full exception
                // text.
                MessageBox.Show("Can not connect to Quality Center Server.  Please check your settings.\n" + ex.ToString(), 
                                "Northwind Change Lifecycle Manager");
                returnVal = false;
            }
            finally
            {
                if (td2cs != null)
                    td2cs.release();
            }
            return returnVal;
        }
        
        /// <summary>
        /// Get the information from CS, it is used in the configuration.
        /// selection = 0 : get both of them
        /// selection = 1 : get attrs only
        /// selection = 2 : get states only
        /// </summary>
        public bool reGetCSInfo(int selection)
        {
            // Fetches the cs lists into this instance through a tdcs2cs built from the stored
            // server, user, password and database, plus the fixed argument "Admin".
            bool returnVal = true;
            tdcs2cs td2cs = null;
            try
            {
                    td2cs   = new tdcs2cs(cs_server, cs_user, cs_password, "Admin", cs_database);
                    // Selection 0 or 1 replaces csAttrs. Selection 0 or 2 replaces csStatus
                    // together with sForms, so the submit-form list is refreshed along with the
                    // statuses. Any other selection fetches nothing and returns true.
                    if (selection == 0 || selection == 1)
                        csAttrs    = td2cs.getCrAttributes();

                    if (selection == 0 || selection == 2)
                    {
                        csStatus   = td2cs.getCrStatusValues();
                        sForms     = td2cs.getSubmitForms();
                    }
            }
            catch (Exception ex)
            {
                // An exception from the constructor or from any fetch is logged and reported as a
                // connection failure. Fields assigned before the failing call keep their new
                // values: if getCrStatusValues throws, csAttrs is already new while csStatus is
                // still old.
                tdcslog.print(ex.ToString()); //log to Javatlog file in CS Client
                MessageBox.Show("Can not connect to Northwind Change Server.  Please check your settings.\n", 
                                "Northwind Change Lifecycle Manager");
                returnVal = false;
            }
            return returnVal;
        }
        
        /// <summary>
        /// According to the link configuration, 1) remove, 2) add the existing td or cs attributes.
        /// </summary>
        public void refreshAttributeTab(GlacialListView glacialList1, LinkData data)
        {
            
            //remove items
            ArrayList removeList = new ArrayList();
            // Phase one keeps rows whose column 0 is still in data.tdAttrs. Rows to drop are
            // collected in removeList and removed after the loop, so Items is not changed while it
            // is being enumerated.
            foreach (GLVItem itemGroup in glacialList1.Items)
            {
                string attr = itemGroup.SubItems[0].Text;

                if (data.tdAttrs.Contains(attr))  
                { 
                    logger.debug("Updateing the cs attribute list.");

                    //load cs attrs
                    string csAttr = itemGroup.SubItems[1].Text;

                    //set the items in the dropdown
                    ComboBox ctrl = new ComboBox();
                    // The ComboBox holds "None" followed by data.csAttrs, and its Text decides
                    // what is written back to column 1 at the end of this branch.
                    ctrl.DropDownStyle = ComboBoxStyle.DropDownList;
                    ctrl.Items.Add("None");
                    ctrl.Items.AddRange(data.csAttrs.ToArray());             
                    // For example, if csAttrs holds Owner and Severity and the row holds Priority,
                    // Contains fails, Text stays "None", and column 1 becomes "None".
                    ctrl.Text = "None";
                    //set the text to be displayed
                    if (ctrl.Items.Contains(csAttr))
                        ctrl.Text = csAttr;

                    //Only for the user defined field
                    if (attr.Length >= 8 && attr.StartsWith("BG_USER_"))
                    {    
                        // For BG_USER_ fields, getMapping is called before hasMapping, so
                        // data.userMapping must be non-null; csMapping[0] is used only when
                        // hasMapping is true.
                        string[] csMapping  = data.userMapping.getMapping(attr);
                        if (data.userMapping.hasMapping(attr))
                        {
                            // A mapped cs attribute not offered in csAttrs is added first, so the
                            // following Contains check succeeds and the mapped name replaces the
                            // saved one.
                            if (!ctrl.Items.Contains(csMapping[0]))
                                ctrl.Items.Add(csMapping[0]);
                            if (ctrl.Items.Contains(csMapping[0]))
                                ctrl.Text = csMapping[0];
                    
                            //can not change thoese settings
                            itemGroup.SubItems[1].DisableEmbeddedControl = true;
                            // Columns 1 and 2 of a mapped user field are locked so its mapping
                            // can't be edited in the grid. An unmapped user field is unlocked,
                            // which undoes an earlier lock on the same row.
                            itemGroup.SubItems[2].DisableEmbeddedControl = true;
                        }
                        else
                        {
                            itemGroup.SubItems[1].DisableEmbeddedControl = false;
                            itemGroup.SubItems[2].DisableEmbeddedControl = false;
                        }
                    }

                    // The row shows, and the link saves, the attribute chosen above.
                    itemGroup.SubItems[1].Text = ctrl.Text;
                } 
                else 
                {
                    // A row whose attribute the td side no longer reports is dropped together with
                    // its mapping.
                    removeList.Add(itemGroup);
                } 
            }

            foreach (GLVItem itemGroup in removeList)
            {
                logger.debug("Removing " + itemGroup.SubItems[0].Text + " from Glacial list.");
                glacialList1.Items.Remove(itemGroup);
            }


            //add items
            {
                // Phase two collects the names left in the grid, then appends a row for each
                // data.tdAttrs entry not among them. Each added name also goes into existingList,
                // so a name listed twice in tdAttrs yields one row.
                ArrayList existingList = new ArrayList();
                foreach (GLVItem itemGroup in glacialList1.Items)
                {
                    existingList.Add(itemGroup.SubItems[0].Text);
                }

                foreach (string attr in data.tdAttrs)
                {
                    if (!existingList.Contains(attr))
                    {
                        logger.debug("Adding " + attr + " to Glacial list.");
                        existingList.Add(attr);

                        //set the items in the dropdown
                        ComboBox ctrl = new ComboBox();
                        ctrl.DropDownStyle = ComboBoxStyle.DropDownList;
                        ctrl.Items.Add("None");
                        ctrl.Items.AddRange(data.csAttrs.ToArray());             
                        ctrl.Text = "None";

                        //set the items in the dropdown
                        ComboBox syncType = new ComboBox();
                        syncType.DropDownStyle = ComboBoxStyle.DropDownList;
                        // syncType starts at SYNC_OFF and is then overwritten with csMapping[1]
                        // below.
                        syncType.Items.AddRange(data.syncTypes);
                        syncType.Text = "SYNC_OFF";

                        string[] csMapping;
                        // BG_USER_ fields take their pair from data.userMapping, and other fields
                        // take it from the static wizardData.defaultMapping; both pairs are cs
                        // attribute then sync type. A mapped user field also gets its dropdown and
                        // sync type disabled.
                        if (attr.Length >= 8 && attr.StartsWith("BG_USER_"))
                         {
                            csMapping  = data.userMapping.getMapping(attr);
                            if (data.userMapping.hasMapping(attr))
                            {
                                if (!ctrl.Items.Contains(csMapping[0]))
                                    ctrl.Items.Add(csMapping[0]);
                                //disable, since cannot change anything on user defined field
                                ctrl.Enabled     = false;
                                syncType.Enabled = false;
                            }
                        }
                        else
                        {
                            // csMapping must have at least two elements, because [0] and [1] are
                            // read below for every new row, whichever branch produced it.
                            csMapping  = wizardData.defaultMapping.getMapping(attr);
                        }

                        // The dropdown selects csMapping[0] only when it is offered, but the new
                        // row's columns take csMapping[0] and csMapping[1] exactly as returned.
                        if (ctrl.Items.Contains(csMapping[0]))
                            ctrl.Text = csMapping[0];
                        
                        syncType.Text = csMapping[1];


                       // New rows are appended after the kept rows, in tdAttrs order.
                       GLVItem item = glacialList1.Items.Add(attr);
                       item.SubItems.Add(csMapping[0]);
                       item.SubItems.Add(csMapping[1]);
                    }
                }
            }
        }


        /// <summary>
        /// According to the link configuration, 1) remove 2) add the existing td or cs status
        /// </summary>
        public void refreshLifecycleTab(GlacialListView glacialList1, GlacialListView glacialList2, ComboBox comboBox1, LinkData data)
        {
            //refresh the submit to forms
            {
                // The submit-form selector is rebuilt from data.sForms and keeps the earlier
                // choice only if that form is still offered; Defect stays selected when sForms is
                // Defect and Task.
                string sForm = comboBox1.Text;
                comboBox1.Items.Clear();
                comboBox1.Items.AddRange(data.sForms.ToArray());
                if (comboBox1.Items.Contains(sForm))
                    comboBox1.Text = sForm;
            }

            // glacialList1 maps cs status in column 0 to td status in column 1. Rows whose cs
            // status is gone from data.csStatus are removed after the loop, as in
            // refreshAttributeTab.
            logger.debug("CCM2TD state mapping");
            {   //remove items
                ArrayList removeList = new ArrayList();
                foreach (GLVItem itemGroup in glacialList1.Items)
                {
                    string csItem = itemGroup.SubItems[0].Text;

                    if (data.csStatus.Contains(csItem))  
                    { 
                        logger.debug("Updateing the td status list.");

                        //load td stat
                        string tdItem = itemGroup.SubItems[1].Text;
                        // When column 1 is still a known td status, its text is appended as a
                        // further sub-item. Column 1 is left as it was when the status is gone.
                        if (data.tdStatus.Contains(tdItem))
                            itemGroup.SubItems.Add(tdItem);
                    } 
                    else 
                        removeList.Add(itemGroup);
                }

                foreach (GLVItem itemGroup in removeList)
                {
                    logger.debug("Removing " + itemGroup.SubItems[0].Text + " from Glacial list.");
                    glacialList1.Items.Remove(itemGroup);
                }

                //add items
                {
                    ArrayList existingList = new ArrayList();
                    foreach (GLVItem itemGroup in glacialList1.Items)
                    {
                        existingList.Add(itemGroup.SubItems[0].Text);
                    }

                    // Each cs status missing from the grid gets a new row. existingList is not
                    // updated inside this loop, so a status listed twice in data.csStatus gets two
                    // rows.
                    foreach (string csItem in data.csStatus)
                    {
                        if (!existingList.Contains(csItem))
                        {
                            GLVItem item = glacialList1.Items.Add(csItem);
                               //entered -> New
                            string tdItem = "";
                            // The default table is: entered to New; in_review, assigned and
                            // deferred to Open; resolved to Fixed; concluded to Closed; duplicate,
                            // obsolete and probreject to Rejected. Each target is used only if
                            // data.tdStatus contains it, and any other status gets an empty column
                            // 1.
                            switch(csItem)
                            {
                            case "entered":     
                                if (data.tdStatus.Contains("New"))
                                    item.SubItems.Add("New");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "in_review":     
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "assigned":    
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "resolved":  
                                if (data.tdStatus.Contains("Fixed"))
                                    item.SubItems.Add("Fixed");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "concluded":          
                                if (data.tdStatus.Contains("Closed"))
                                    item.SubItems.Add("Closed");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "deferred":           
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "duplicate":          
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "obsolete":           
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "probreject":           
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            default:
                                item.SubItems.Add(tdItem);
                                break;
                            
                            }
                        }
                    }
                }
            }


            // glacialList2 holds the reverse direction, td status in column 0 and cs status in
            // column 1, and is pruned and extended the same way.
            logger.debug("TD2CCM state mapping");
            {   //remove items
                ArrayList removeList = new ArrayList();
                foreach (GLVItem itemGroup in glacialList2.Items)
                {
                    string tdItem = itemGroup.SubItems[0].Text;
                    if (data.tdStatus.Contains(tdItem))  
                    { 
                        logger.debug("Updateing the cr status list.");

                        //load cs outputFormat
                        string csItem = itemGroup.SubItems[1].Text;
                        // The same appending rule applies: a cs status in column 1 that is still
                        // known is added as a further sub-item.
                        if (data.csStatus.Contains(csItem))
                            itemGroup.SubItems.Add(csItem);
                    } 
                    else 
                        removeList.Add(itemGroup);
                }

                foreach (GLVItem itemGroup in removeList)
                {
                    logger.debug("Removing " + itemGroup.SubItems[0].Text + " from Glacial list.");
                    glacialList2.Items.Remove(itemGroup);
                }

                //add items
                {
                    ArrayList existingList = new ArrayList();
                    foreach (GLVItem itemGroup in glacialList2.Items)
                    {
                        existingList.Add(itemGroup.SubItems[0].Text);
                    }

                    // Statuses already in the grid are skipped with a debug line, and the rest get
                    // a new row whose default comes from the table below.
                    foreach (string item in data.tdStatus)
                    {
                        if (existingList.Contains(item))
                        {
                            logger.debug("Skip this td status : " + item);
                            continue;
                        }
                        GLVItem _item = glacialList2.Items.Add(item);
                        //entered -> New
                        string csItem = "";
                        // Closed goes to concluded, Fixed to resolved, New to entered, Open and
                        // Reopen to assigned, and Rejected to probreject, each only if
                        // data.csStatus offers it; other td statuses get an empty column 1.
                        switch(item)
                        {
                        case "Closed":
                            if (data.csStatus.Contains("concluded"))
                                _item.SubItems.Add("concluded");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Fixed":
                            if (data.csStatus.Contains("resolved"))
                                _item.SubItems.Add("resolved");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "New":
                            if (data.csStatus.Contains("entered"))
                                _item.SubItems.Add("entered");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Open":
                            if (data.csStatus.Contains("assigned"))
                                _item.SubItems.Add("assigned");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Rejected":
                            if (data.csStatus.Contains("probreject"))
                                _item.SubItems.Add("probreject");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Reopen":
                            if (data.csStatus.Contains("assigned"))
                                _item.SubItems.Add("assigned");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        default:
                            _item.SubItems.Add(csItem);
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Does the same fetch as reGetTDInfo, but reads the credentials straight from the wizard
        /// controls and stores the results in data instead of this instance. Connect and fetch
        /// share one try, so any failure, including a null control, ends in the message box and
        /// false.
        /// </summary>
        public bool reloadTDInfo(wizardData data, int selection)
        {
            bool returnVal = true;
            tdcs2td td2cs = null;
            try
            {
                td2cs   = new tdcs2td(data.td_server_ctrl.Text, data.td_user_ctrl.Text, data.td_password_ctrl.Text);
                td2cs.connect(data.td_domain_ctrl.Text, data.td_project_ctrl.Text, data.td_user_ctrl.Text, data.td_password_ctrl.Text);
                if (selection == 0 || selection == 1)
                {
                    td2cs.createUserFields();
                    data.userMapping     = td2cs.getUserFieldsMapping();
                    data.tdAttrs         = td2cs.getFields();
                }
                if (selection == 0 || selection == 2)
                    data.tdStatus        = td2cs.getBugStatus();
                // disconnect runs only when every step succeeded, while release in the finally
                // block runs either way.
                td2cs.disconnect();   
            }
            catch (Exception ex)
            {
                // Errors go to logger.info here instead of tdcslog.
                logger.info(ex.ToString()); //log to Tlog file in Bridge

                MessageBox.Show("Can not connect to Quality Center Server.  Please check your settings.\n", 
                                "Northwind Change Lifecycle Manager");
                returnVal = false;
            }
            finally
            {
                if (td2cs != null)
                    td2cs.release();
            }
            return returnVal;
        }
        
        /// <summary>
        /// Fills data's cs lists using the wizard's cs controls; unlike reGetCSInfo, it first
        /// checks the login and the licence.
        /// </summary>
        public bool reloadCSInfo(wizardData data, int selection)
        {
            bool returnVal = true;
            tdcs2cs td2cs = null;
            try
            {
                td2cs   = new tdcs2cs(data.cs_server_ctrl.Text, data.cs_user_ctrl.Text, data.cs_password_ctrl.Text, 
                                      "Admin", data.cs_database_ctrl.Text);

                // A null loginUser is turned into an exception, so the catch shows the connection
                // message and returns false without fetching anything.
                if(td2cs.loginUser==null) {
                   throw new Exception("Unable to verify Northwind Change settings");
                }

                // An unlicensed server shows its own message and sets false, but the fetches still
                // run, so data's lists can change while the result is false. A later exception
                // adds the connection message as well.
                if(!td2cs.isLicensed()) {
                    tdcslog.print("The specified Northwind Change server is not licensed for this integration.");
                    MessageBox.Show("The specified Northwind Change server is not licensed for this integration.");
                    returnVal = false;
                }

                // The selection values work as in reGetCSInfo: 1 for attributes, 2 for statuses
                // and submit forms, 0 for both.
                if (selection == 0 || selection == 1)
                    data.csAttrs         = td2cs.getCrAttributes();

                if (selection == 0 || selection == 2)
                {
                    data.csStatus        = td2cs.getCrStatusValues();
                    data.sForms          = td2cs.getSubmitForms();
                }
            }
            catch (Exception ex)
            {
                tdcslog.print(ex.ToString()); //log to Javatlog file in CS Client
                MessageBox.Show("Can not connect to Northwind Change Server.  Please check your settings.\n", 
                                "Northwind Change Lifecycle Manager");
                returnVal = false;
            }
            return returnVal;
        }

        /// <summary>
        /// According to the link configuration, 1) remove 2) add the existing td or cs status
        /// </summary>
        public void updateStatusMappingControl(GlacialListView glacialList1, GlacialListView glacialList2, ComboBox comboBox1, wizardData data)
        {
            //refresh the submit to forms
            {
                // Follows the same steps as refreshLifecycleTab, but reads the lists from a
                // wizardData. The submit-form selector keeps its choice only when data.sForms
                // still offers it.
                string sForm = comboBox1.Text;
                comboBox1.Items.Clear();
                comboBox1.Items.AddRange(data.sForms.ToArray());
                if (comboBox1.Items.Contains(sForm))
                    comboBox1.Text = sForm;
            }

            // glacialList1 is keyed by cs status and glacialList2 by td status. reloadCSInfo and
            // reloadTDInfo with selection 0 or 2 fill the csStatus, tdStatus and sForms read here,
            // so they must run first.
            logger.debug("CCM2TD state mapping");
            {   //remove items
                ArrayList removeList = new ArrayList();
                foreach (GLVItem itemGroup in glacialList1.Items)
                {
                    string csItem = itemGroup.SubItems[0].Text;

                    if (data.csStatus.Contains(csItem))  
                    { 
                        logger.debug("Updating the td status list.");

                        //load td stat
                        string tdItem = itemGroup.SubItems[1].Text;
                        // A kept row whose td status is still valid gets that status appended as a
                        // further sub-item.
                        if (data.tdStatus.Contains(tdItem))
                            itemGroup.SubItems.Add(tdItem);
                    } 
                    else 
                        removeList.Add(itemGroup);
                }

                foreach (GLVItem itemGroup in removeList)
                {
                    logger.debug("Removing " + itemGroup.SubItems[0].Text + " from Glacial list.");
                    glacialList1.Items.Remove(itemGroup);
                }

                //add items
                {
                    ArrayList existingList = new ArrayList();
                    foreach (GLVItem itemGroup in glacialList1.Items)
                    {
                        existingList.Add(itemGroup.SubItems[0].Text);
                    }

                    // Missing cs statuses get rows from the same default table as
                    // refreshLifecycleTab, and a status listed twice gets two rows.
                    foreach (string csItem in data.csStatus)
                    {
                        if (!existingList.Contains(csItem))
                        {
                            GLVItem item = glacialList1.Items.Add(csItem);
                               //entered -> New
                            string tdItem = "";
                            // For example, with tdStatus New, Open and Closed: entered gets New,
                            // resolved gets an empty column because Fixed is absent, and concluded
                            // gets Closed.
                            switch(csItem)
                            {
                            case "entered":     
                                if (data.tdStatus.Contains("New"))
                                    item.SubItems.Add("New");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "in_review":     
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "assigned":    
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "resolved":  
                                if (data.tdStatus.Contains("Fixed"))
                                    item.SubItems.Add("Fixed");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "concluded":          
                                if (data.tdStatus.Contains("Closed"))
                                    item.SubItems.Add("Closed");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "deferred":           
                                if (data.tdStatus.Contains("Open"))
                                    item.SubItems.Add("Open");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "duplicate":          
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "obsolete":           
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            case "probreject":           
                                if (data.tdStatus.Contains("Rejected"))
                                    item.SubItems.Add("Rejected");
                                else
                                    item.SubItems.Add(tdItem);
                                break;
                            default:
                                item.SubItems.Add(tdItem);
                                break;
                            
                            }
                        }
                    }
                }
            }


            // In the reverse grid, rows whose td status is no longer in data.tdStatus are removed
            // after the loop, and then missing td statuses are added.
            logger.debug("TD2CCM state mapping");
            {   //remove items
                ArrayList removeList = new ArrayList();
                foreach (GLVItem itemGroup in glacialList2.Items)
                {
                    string tdItem = itemGroup.SubItems[0].Text;
                    if (data.tdStatus.Contains(tdItem))  
                    { 
                        logger.debug("Updateing the cr status list.");

                        //load cs outputFormat
                        string csItem = itemGroup.SubItems[1].Text;
                        if (data.csStatus.Contains(csItem))
                            itemGroup.SubItems.Add(csItem);
                    } 
                    else 
                        removeList.Add(itemGroup);
                }

                foreach (GLVItem itemGroup in removeList)
                {
                    logger.debug("Removing " + itemGroup.SubItems[0].Text + " from Glacial list.");
                    glacialList2.Items.Remove(itemGroup);
                }

                //add items
                {
                    ArrayList existingList = new ArrayList();
                    foreach (GLVItem itemGroup in glacialList2.Items)
                    {
                        existingList.Add(itemGroup.SubItems[0].Text);
                    }

                    foreach (string item in data.tdStatus)
                    {
                        if (existingList.Contains(item))
                        {
                            logger.debug("Skip this td status : " + item);
                            continue;
                        }
                        GLVItem _item = glacialList2.Items.Add(item);
                        //entered -> New
                        string csItem = "";
                        // For example, with csStatus entered and assigned: Open and Reopen both
                        // get assigned, and Rejected gets an empty column because probreject is
                        // absent.
                        switch(item)
                        {
                        case "Closed":
                            if (data.csStatus.Contains("concluded"))
                                _item.SubItems.Add("concluded");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Fixed":
                            if (data.csStatus.Contains("resolved"))
                                _item.SubItems.Add("resolved");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "New":
                            if (data.csStatus.Contains("entered"))
                                _item.SubItems.Add("entered");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Open":
                            if (data.csStatus.Contains("assigned"))
                                _item.SubItems.Add("assigned");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Rejected":
                            if (data.csStatus.Contains("probreject"))
                                _item.SubItems.Add("probreject");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        case "Reopen":
                            if (data.csStatus.Contains("assigned"))
                                _item.SubItems.Add("assigned");
                            else
                                _item.SubItems.Add(csItem);
                            break;
                        default:
                            _item.SubItems.Add(csItem);
                            break;
                        }
                    }
                }
            }

        }
        
    }
}
