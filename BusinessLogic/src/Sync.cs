/*
 * Synchronizes defects read through TDAPIOLELib with change requests (CRs) read through CSLIBLib,
 * field by field and attachment by attachment. For one linked pair, SyncDefect checks the
 * disabled-items XML, waits out a defect lock, and confirms that the CR's td_problem points back
 * at this defect. It then loads the CR's values, types and modify times into WorkerInfo tables
 * through getModifyCRDataForWorkerInfo, and calls SyncTD2CM or SyncCCM2TD for each mapped field,
 * as the sync method or the later change time decides. CreateCR builds a new CR from an unlinked
 * defect and pushes its fields and attachments. Helpers read and write the LastSyncTimes text
 * file, build the defect and CR queries, and convert between the date text forms. The instance
 * carries shared state across calls: hasError, errCount and isQuit report failures, xmlDoc and
 * xmlFilePath hold the disabled sync items, and existedCr, qCount and problemList track CRs that
 * could not be found.
 */
namespace Caltavio.BusinessLogic
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using TDAPIOLELib;
	using Caltavio.Profile;
	using CSLIBLib;
	using System.Xml;
	using System.Configuration;

	public partial class Sync
	{
		public const String LogIndentShort = "      ";
		public const String LogIndentLong = "                  ";
		/// <summary>
		/// Report name passed to get_QueryStringData by getNewCRs and
		/// getModifiedCRsAfterLastSyncTime.
		/// </summary>
		public const String changeReportName = "Data_Report_CR";
		/// <summary>
		/// Layout for CR attribute modify times that are not plain numbers; CheckForLatest falls
		/// back to it with the current culture when long.Parse fails, and 'GMT' is matched as
		/// literal text.
		/// </summary>
		public const String attrModifyTimeFormat = "ddd MMM dd HH:mm:ss 'GMT'zzzz yyyy";
		/// <summary>
		/// Attribute name used for disabled-sync Error entries that are not tied to one defect
		/// field, such as a locked defect or an unknown CR; RemoveErrorAttributeFromXml falls back
		/// to it when no entry for the field exists.
		/// </summary>
		public const String No_Attribute = "C05FC1CE-70B3-423e-9661-F7181D9F3AFE";
		/// <summary>
		/// Set by failed field updates, unknown CRs, locked defects and disabled pairs; while true,
		/// setLastSyncFinishTime leaves the stored finish time unchanged, so the next run looks
		/// back to the older time.
		/// </summary>
		public bool hasError = false;
		/// <summary>
		/// Disabled sync items, one Problem element per pair with ID "&lt;CR&gt;_&lt;bug&gt;"; null
		/// until LoadXmlForDisabledSyncItem loads the file or WriteToDisabledSyncItemXml starts a
		/// new document.
		/// </summary>
		public XmlDocument xmlDoc=null;
		/// <summary>
		/// Counts errors in the run; raised together with hasError and by the server-unreachable
		/// checks in SyncDefect.
		/// </summary>
		public int errCount = 0;
        /// <summary>
        /// Raised where an error also writes its own disabled-sync message: a locked defect, an
        /// unknown release name, or the COM error tested in SyncCCM2TD.
        /// </summary>
        public int specialErrCount = 0;
		/// <summary>
		/// Set when the CR server seems not to answer; SyncDefect sets it, and callers can read it
		/// to stop the run.
		/// </summary>
		public bool isQuit = false;
		/// <summary>
		/// Counts CRs not found while no CR has been found yet; SyncDefect sets isQuit when it
		/// reaches 3, and each found CR lowers it by one.
		/// </summary>
		public int qCount = 0;

		/// <summary>
		/// Returns false when the CR can't be modified in this database or an exception occurs, and
		/// true otherwise. It first queries the admin 'dcm' object; if that is absent or has an
		/// empty db_id, the database is taken as an ordinary one and true is returned. Otherwise
		/// the problem number is the text after the delimiter, e.g. "dbA#123" with delimiter "#"
		/// gives "123", and a second query must find that problem with modifiable_in equal to the
		/// db_id.
		/// </summary>
		public bool CheckForDCMDatabase(string csproblem, WorkerFormatter WorkerInfo, Logger myLog)
		{
			bool returnCode = true;
			CSLIBLib.csQueryData thequery_object = null;
			CSLIBLib.csObjectVector thevector_object = null;
			CSLIBLib.csObjectData theitem_object = null;
			
			try
			{
				// Check to see if this is DCM Database or regular change database
				string szFirstParam = "(version='1') and (cvtype='admin') and (name='dcm') and (instance='dcm')";
				thequery_object = WorkerInfo.csapi.get_QueryStringData(
					WorkerInfo.theUser,
					"Data_Report_Object",
					szFirstParam,
					"db_id|delimiter");
				
				if((thequery_object != null) && (thequery_object.DataSize > 0))
				{
					// Get the db_id and use it to validate it is in the users
					// modifiable_in list	
					thevector_object = thequery_object.get_DataObject(0);
					theitem_object = thevector_object.get_DataObjectbyName("db_id");
					string szvalue = theitem_object.Value;
					if(szvalue.Length > 0)
					{
						// Get the delimiter
						theitem_object = thevector_object.get_DataObjectbyName("delimiter");
						string szdelimiter = theitem_object.Value;
						if(szdelimiter.Length == 0)
							szdelimiter = "#";
						string szproblemnumber = "";
						int iindex = csproblem.IndexOf(szdelimiter);
						// The first query is freed here because the variable is reused for the
						// second query; CleanUp is read before the COM release, as for the other
						// query objects.
						_ = thequery_object.CleanUp;
						Marshal.ReleaseComObject(thequery_object);
						thequery_object = null;
						Marshal.ReleaseComObject(theitem_object);
						theitem_object = null;
						// Without the delimiter in csproblem no problem number can be derived;
						// only a warning is logged, and the method still returns true.
						if(iindex != -1)
						{
							szproblemnumber = csproblem.Substring(iindex+1);
							string szquery_string;
							szquery_string = "(cvtype='problem') and (problem_number= '"+szproblemnumber+"') and modifiable_in='"+szvalue+"'";
							thequery_object = WorkerInfo.csapi.get_QueryStringData(
								WorkerInfo.theUser,
								"Data_Report_Object",
								szquery_string,
								"problem_number");
							// A null or empty query result means the CR is not modifiable here.
							if(thequery_object == null || thequery_object.DataSize == 0)
							{
								myLog.info("    "+csproblem+ "can't be modified in this Data base");
								returnCode = false;
							}
							else
							{
								_ = thequery_object.CleanUp;
								Marshal.ReleaseComObject(thequery_object);
								thequery_object = null;
							}
						}
						else
						{
							myLog.warning(" Could Not determine if this Database is DCM initialized.");	
						}
					}
				}

				// Frees the second query when it returned rows; the finally block covers the
				// exception path, and setting the variable to null keeps the two releases from
				// both running.
				if(thequery_object != null)
				{
					_ = thequery_object.CleanUp;
					Marshal.ReleaseComObject(thequery_object);
					thequery_object = null;
				}
			}
			catch(Exception ex)
			{
				myLog.error(ex.Message);
				returnCode = false;
			}
			finally
			{
				if(thequery_object != null)
				{
					_ = thequery_object.CleanUp;
					Marshal.ReleaseComObject(thequery_object);
					thequery_object = null;
				}
			}
			return returnCode;
		}

		/// <summary>
		/// Builds the value stored in a CR's td_problem attribute: the prefix, a dot and the defect
		/// ID. For example, server "qc1", domain "D", project "P" and bug 42 give "qc1.D.P.42".
		/// SyncDefect compares td_problem with this exact string, so changing the layout stops
		/// existing pairs from syncing.
		/// </summary>
		public string get_td_problem_value(TDAPIOLELib.Bug mybug, WorkerFormatter WorkerInfo)
		{
			string returnstring;
            returnstring = get_td_problem_prefix(WorkerInfo) + "." + mybug.ID.ToString();
			return returnstring;
		}

		/// <summary>
		/// Joins server, domain and project with dots, so every defect of one project shares the
		/// same prefix.
		/// </summary>
		public string get_td_problem_prefix(WorkerFormatter WorkerInfo)
		{
			string returnstring;
            returnstring = WorkerInfo.TDservername;
            returnstring = returnstring + ".";
			returnstring = returnstring + WorkerInfo.TDdomain;
			returnstring = returnstring + ".";
			returnstring = returnstring + WorkerInfo.TDprojectname;
			return returnstring;
		}

		/// <summary>
		/// Creates a CR from a defect, links the two, and returns false when submission or data
		/// retrieval fails. In order, it fetches the submit form's field vector, applies defaults,
		/// fills mapped fields from the defect and submits. It then writes td_problem into the new
		/// CR, stores the CR number in the defect field mapped to problem_number, and reloads the
		/// CR's attribute tables. Finally it pushes each field whose sync method allows
		/// defect-to-CR flow and copies attachments. Every step after submission needs the CR
		/// number that get_SubmitCR returns.
		/// </summary>
		public bool CreateCR(TDAPIOLELib.Bug mybug,WorkerFormatter WorkerInfo, Logger myLog)
		{
			
			string prefix = "Bug " + mybug.ID.ToString() + ": ";
			myLog.debug("CreateCR():");
            CSLIBLib.csObjectVector thevector_object = null;
            CSLIBLib.csObjectData  theitem_object = null;
			bool returncode = true;
			string crcreated = "";
			string CR = "";
            
			try
			{
				if(WorkerInfo.CSSubmitform.Length >= 0)
				{
				    myLog.debug("      cs submitform is="+WorkerInfo.CSSubmitform);
				    if(WorkerInfo.theUser == null)
				        myLog.debug("      csuser is null");
				    else
				        myLog.debug("      csuser is not null");
				    thevector_object = WorkerInfo.csapi.get_SubmitCRData(WorkerInfo.theUser, WorkerInfo.CSSubmitform);
					
				    if (thevector_object == null) 
					{
					    myLog.error(prefix+"Couldn't get CR data structure.  Please make sure the submit form is currect.");
						return false;
					}
					short ii;
					
				    // Each field with a non-empty default gets it as its starting value; fields in
				    // the attribute map overwrite these below.
				    for (ii=0;ii<thevector_object.DataSize;ii++) 
				    {
						theitem_object = thevector_object.get_DataObject(ii);
						//change the default value for fields only if they are not null
						if(theitem_object.Default != null && theitem_object.Default != "" )
							theitem_object.XMLEncodedValue = theitem_object.Default;
				    }

					// Now we must check for 'request_type' CS attribute which is required, but might
					// be removed from the submit form.
					// In this case it defaults to 'Defect'.

					if(!WorkerInfo.attributemap.ContainsValue("request_type"))
					{
						try
						{
							theitem_object = thevector_object.get_DataObjectbyName("request_type");
							if(theitem_object != null)
							{
								if(theitem_object.isRequired >0)// is required
								{
									myLog.debug("The 'request_type' attribute is required but not mapped. It is set as 'Defect'");
									theitem_object.Value = "Defect";
								}
							}
						}
						catch(Exception ex)
						{
							myLog.debug(ex.ToString());//if data object is null exception will be seen.
						}
					}

				    // attributemap maps defect field names (keys) to CR attribute names (values),
				    // and "None" marks an unmapped field. A failure on one field is logged, and
				    // the loop goes on with the next.
				    foreach (DictionaryEntry de in WorkerInfo.attributemap) 
					{
                        myLog.debug(LogIndentShort + de.Key.ToString() + " -> " + de.Value.ToString());

						//pass if the attribute has none as the value
						if(de.Value.ToString()=="None")
							continue; 
	                   
						try
						{
							string szvalue= "";
							theitem_object = thevector_object.get_DataObjectbyName(de.Value.ToString());
							if(theitem_object != null)
							{
								//handle special cases
								if(de.Key.ToString().CompareTo("BG_STATUS")== 0)
								{
									// The status is not copied from the defect: the CR starts in
									// the target state of the form's first transition link.
									theitem_object.Value = ((IcsTransitions)(thevector_object.get_TransitionLink(0))).ToState;	
								}

								else
								{
									// get_Field is cast to string, so a field holding a non-string
									// value throws here, and the catch below skips it.
									szvalue = (string)(mybug.get_Field((string)de.Key));

									if(szvalue != null)
									{
										// Values are XML-encoded through the CS API before they
										// are set on the submit vector.
										string sztemp = WorkerInfo.csapi.get_GetXmlEncodedString(szvalue);
										theitem_object.Value = sztemp;
										myLog.debug("                  with value="+theitem_object.Value.ToString());
									}
									else
									{
										myLog.debug("                  sztdData is null");
									}
								}
							}
							else
							{
								myLog.debug("                  CSLIBLib.csObjectData is null");
							}
						}
						catch(Exception ex)
						{
							myLog.debug("When creating vector: " + ex.ToString());
						}
				    }

					for (ii=0;ii<thevector_object.DataSize;ii++) 
					{
						myLog.debug(thevector_object.get_DataObject(ii).Name+"-->"+thevector_object.get_DataObject(ii).Value);
					}

				    try 
					{	
						// A null result means no CR was created; otherwise it is the new CR number
						// used by every later step.
						crcreated = WorkerInfo.csapi.get_SubmitCR(WorkerInfo.theUser,thevector_object);

						_ = thevector_object.CleanUp;
						Marshal.ReleaseComObject(thevector_object);
						thevector_object = null;
						if(theitem_object != null)
						{
							Marshal.ReleaseComObject(theitem_object);
							theitem_object = null;
						}

						if (crcreated != null) 
						{
						    myLog.debug("      Result of create CR:"+crcreated);
						    CR = crcreated;
						    myLog.info(prefix+"Create CR "+CR);
						    //update td_problem
						    
						    thevector_object = WorkerInfo.csapi.get_AttributeModifyCRData(WorkerInfo.theUser, CR);
						    
						    // td_problem is set by a second modify call after submission, which
						    // links the CR back to this defect. If the modify data lacks that
						    // attribute, no link is written, and SyncDefect will not sync the pair
						    // later.
						    theitem_object = thevector_object.get_DataObjectbyName("td_problem");
						    
						    if (theitem_object != null) 
						    {
						        string tempstring = get_td_problem_value(mybug, WorkerInfo);
						        theitem_object.Value = tempstring;
						        WorkerInfo.csapi.get_ModifyCR(WorkerInfo.theUser, thevector_object);

								_ = thevector_object.CleanUp;
								Marshal.ReleaseComObject(thevector_object);
								thevector_object = null;
								Marshal.ReleaseComObject(theitem_object);
								theitem_object = null;
						    }

						    //set bug status
						    if(CR.Length > 0 && GetCRFieldName(WorkerInfo).Length > 0)
						    {
								// Stores the new CR number in the defect field mapped to
								// problem_number, when a field is mapped to it.
								mybug.set_Field(GetCRFieldName(WorkerInfo),CR);
								// Post saves the CR number into the defect, and Refresh reloads
								// the defect before its fields are read again below.
								mybug.Post();
								mybug.Refresh();
						    }

						    // Loads the new CR's values, types and modify times into the
						    // WorkerInfo tables that SyncTD2CM compares against.
						    getModifyCRDataForWorkerInfo(WorkerInfo, CR, myLog);

						    foreach (DictionaryEntry de in WorkerInfo.attributemap) 
							{
                                myLog.info(LogIndentShort+de.Key.ToString() + " --> " + de.Value.ToString());

								//pass if the attribute has none as the value
								if(de.Value.ToString()=="None")
									continue; 
						
								string sztdField = de.Key.ToString();
						
								if(WorkerInfo.syncMethodMap.ContainsKey(sztdField))
								{
									string szMethod = (string)WorkerInfo.syncMethodMap[sztdField];

									// After creation, only SYNC_OFF and SYNC_CCM2TD fields are
									// skipped; fields without an entry, or with any other method,
									// are sent to the CR.
									if(szMethod.CompareTo("SYNC_OFF") == 0 || szMethod.CompareTo("SYNC_CCM2TD") == 0)
									{
										continue;
									}
								}

								//sync td to cs
								try
								{
									SyncTD2CM(mybug, de.Key.ToString(), CR, WorkerInfo, myLog);
								}
								catch(Exception ex)
								{
									myLog.debug("Exception in the method SyncTD2CM: "+ ex.Message);
								}
						    }//end of for loop each mapped attribute

						    // Attachments are copied last, once the CR number and the link exist.
						    CreateAttachments(mybug, CR, WorkerInfo, myLog);
						}
						else 
						{
						    myLog.error(prefix+"Can not create CR.");
						    returncode = false;
						}
				    } 
					catch (Exception ex) 
					{
						myLog.error(prefix+"Error While submitting CR: "+ex.ToString());
						returncode = false;
				    }
				}
				else 
				{
					myLog.error(prefix+"Could not find the Submit Form");
				}
			}
			catch(Exception e)
			{
				myLog.error(prefix+e.ToString());
				returncode = false;
			}
			finally
			{
				// Frees the vector when an exception or an early return left it set; successful
				// paths set it to null after their own release.
				if(thevector_object != null)
				{
					_ = thevector_object.CleanUp;
					Marshal.ReleaseComObject(thevector_object);
					thevector_object = null;
				}
			}

			return returncode;
		}

		/// <summary>
		/// Writes the attachment's properties to the debug log, including get_Name(0) and
		/// get_Name(1). This file uses the first as the file name on disk and the second as the
		/// name compared with CR attachment names.
		/// </summary>
		void printTdAttachmentInfo(TDAPIOLELib.Attachment attachment, Logger myLog)
        {
            myLog.debug("Attachment info begin:");
			myLog.debug("FileName="+attachment.FileName);
			myLog.debug("Type="+attachment.Type);
			myLog.debug("Description="+attachment.Description);
			myLog.debug("DirectLink="+attachment.DirectLink);
			myLog.debug("get_Name(0)="+attachment.get_Name(0));
			myLog.debug("get_Name(1)="+attachment.get_Name(1));
			myLog.debug("ServerFileName="+attachment.ServerFileName);
			myLog.debug("Attachment info end.");
        }

		/// <summary>
		/// Returns the per-CR folder under the system temp path and creates it when missing;
		/// Path.GetTempPath ends with a separator, so temp "C:\Temp\" and CR "123" give
		/// "C:\Temp\123".
		/// </summary>
		public string getAttachmentTempDir(string szCR)
		{
			string myTempDir = Path.GetTempPath();
			string resultTempDir = myTempDir + szCR;
			if (!Directory.Exists(resultTempDir))
			{
				Directory.CreateDirectory(resultTempDir);
			}

			return resultTempDir;
		}

		/// <summary>
		/// Resolves attachmentName inside the CR's temp folder and throws ArgumentException when
		/// the full path lands outside it; for example, "..\x.txt" resolves to the parent folder
		/// and is rejected. The base gets exactly one trailing separator, so a sibling folder such
		/// as "1234" does not pass the prefix check for "123".
		/// </summary>
		public string getAttachmentDownloadPath(string szCR, string attachmentName)
		{
			string myTempDir = getAttachmentTempDir(szCR);
			string baseDir = Path.GetFullPath(myTempDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, attachmentName));
			if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Attachment name does not resolve to a file in the attachment folder: " + attachmentName);
			}
			return fullPath;
		}

		/// <summary>
		/// Queries the objects attached to the CR for cvid and attachment_name. The query string
		/// embeds the full name returned by get_FullNameOfChangeRequest, and the caller owns the
		/// returned query and must release it.
		/// </summary>
		public CSLIBLib.csQueryData getCRAttachments(string szCR,WorkerFormatter WorkerInfo, Logger myLog)
		{
			string crFullName = WorkerInfo.csapi.get_FullNameOfChangeRequest(WorkerInfo.theUser,szCR);
			string q = "is_attachment_of('";
			q += crFullName;
			q += "')";
			return WorkerInfo.csapi.get_QueryStringData(WorkerInfo.theUser, "objectdetail", q, "cvid|attachment_name");
		}

		/// <summary>
		/// Turns the attachment query into a list of attachment names, keeping only rows where both
		/// cvid and attachment_name are non-empty; a null query gives an empty list. An exception
		/// stops the scan but keeps the names collected so far.
		/// </summary>
		public System.Collections.ArrayList getArrayListFromCRAttachments(CSLIBLib.csQueryData qd, Logger myLog)
		{
			System.Collections.ArrayList retval = new System.Collections.ArrayList();
			if(qd != null)
			{
				CSLIBLib.csObjectVector v = null;
				CSLIBLib.csObjectData item = null;

                try
                {
					short ndv = qd.DataSize;
					for(short qdv = 0; qdv < ndv; qdv++)
					{
						v = qd.get_DataObject(qdv);
						short nd = v.DataSize;

						string cvid = "";
						string name = "";
						for(short i = 0; i < nd; i++)
						{
							item = v.get_DataObject(i);
							myLog.debug("   "+i+" "+item.Name+"->"+item.Value);
							if(item.Name.CompareTo("cvid") == 0)
							{
								cvid = item.Value;
							}
							else if(item.Name.CompareTo("attachment_name") == 0)
							{
								name = item.Value;
							}
						}
						if(cvid.Length > 0 && name.Length > 0)
						{
							retval.Add(name);
						}
					}
                }
                catch (Exception ex)
                {
                    myLog.debug("Exception in getArrayListFromCRAttachments: " + ex.ToString());
                }
				// The last row vector and item read are released after the loop.
				if(v != null)
				{
					Marshal.ReleaseComObject(v);
					v = null;
				}
				if(item != null)
				{
					Marshal.ReleaseComObject(item);
					item = null;
				}
			}

			return retval;
		}

		/// <summary>
		/// Returns all attachments of the defect, or null when it has none or the lookup throws, so
		/// callers must handle null.
		/// </summary>
		public TDAPIOLELib.IList getBugAttachments(TDAPIOLELib.Bug mybug, WorkerFormatter WorkerInfo, Logger myLog)
		{
            TDAPIOLELib.IList retval = null;
			try
			{
				if(mybug.HasAttachment)
				{
					TDAPIOLELib.AttachmentFactory af = (TDAPIOLELib.AttachmentFactory)mybug.Attachments;
					retval = af.NewList("");
					if(af != null)
					{
						Marshal.ReleaseComObject(af);
						af = null;
					}
				}
			}
			catch (Exception ex)
			{
				myLog.error("Error : getBugAttachments = " + ex.ToString());
			}
			return retval;
		}

		/// <summary>
		/// Returns get_Name(1) of each attachment whose Type equals attachType; CreateAttachments
		/// passes 1 for files and 2 for web links. A null list gives an empty result.
		/// </summary>
		public System.Collections.ArrayList getArrayListFromBugAttachments(TDAPIOLELib.IList list, int attachType, Logger myLog)
		{
			System.Collections.ArrayList retval = new System.Collections.ArrayList();
			try
			{
				if(list != null)
				{
					foreach (TDAPIOLELib.Attachment att in list)
					{
						if(att.Type == attachType)
						{
							retval.Add(att.get_Name(1));
						}
					}
				}
			}
			catch (Exception ex)
			{
				myLog.error("Error : getArrayListFromBugAttachments = " + ex.ToString());
			}
			return retval;
		}

		/// <summary>
		/// Reconciles attachments in both directions for one defect/CR pair, in three passes.
		/// First, each defect file attachment whose name is not yet a CR attachment is downloaded
		/// to the CR's temp folder and uploaded to the CR. Second, each CR attachment not among the
		/// defect's file attachments is copied to the defect, except weblink.txt, whose cvid is
		/// kept. Third, the defect's web links are joined into text, and the CR's weblink.txt is
		/// replaced if its content differs. Errors are logged, and the method returns true on every
		/// path.
		/// </summary>
		public bool CreateAttachments(TDAPIOLELib.Bug mybug, string szCR, WorkerFormatter WorkerInfo, Logger myLog)
		{
			bool returnCode = true;
            CSLIBLib.csQueryData thequery_object = null;
			CSLIBLib.csObjectVector thevector_object = null;
			CSLIBLib.csObjectData  theitem_object = null;

			try
			{
				myLog.debug("Syncing attachments for Bug:"+mybug.ID+" and CR:"+szCR);

				TDAPIOLELib.IList myTDAttchments = getBugAttachments(mybug, WorkerInfo, myLog);

				thequery_object  = getCRAttachments(szCR, WorkerInfo, myLog);

				System.Collections.ArrayList tdFileAttachmentsArrayList = getArrayListFromBugAttachments(myTDAttchments, 1, myLog);
				System.Collections.ArrayList tdWebAttachmentsArrayList = getArrayListFromBugAttachments(myTDAttchments,2, myLog);

				System.Collections.ArrayList csAttachmentsArrayList = getArrayListFromCRAttachments(thequery_object, myLog);

				if(tdFileAttachmentsArrayList.Count > 0)
				{
					foreach (TDAPIOLELib.Attachment att in myTDAttchments)
					{
						if(att.Type == 1)
						{
							printTdAttachmentInfo(att,myLog);
							TDAPIOLELib.ExtendedStorage myStorage = (TDAPIOLELib.ExtendedStorage)att.AttachmentStorage;
							string myTempDir = getAttachmentTempDir(szCR);
							myStorage.ClientPath = myTempDir;

							// Names are compared by get_Name(1) against CR attachment_name values,
							// so an attachment the CR already has is not uploaded again on each
							// run.
							if(csAttachmentsArrayList.Contains(att.get_Name(1)))
							{
								myLog.debug("NOT creating this Bug attachment "+att.get_Name(1)+" because CR already has it.");
							}
							else
							{
								// The presence check only feeds the log. getAttachmentDownloadPath
								// throws when the name would resolve outside the temp folder, and
								// that ends the whole method through the outer catch, web links
								// included.
								string fileName = getAttachmentDownloadPath(szCR,att.get_Name(0));
								if (File.Exists(fileName))
								{
									myLog.debug(LogIndentLong+fileName+" File exists in TempDir");
								}
								else
								{
									myLog.debug(LogIndentLong+fileName+" File NOT exists in TempDir");
								}
								// The path Load returns is used as a folder:
								// CreateAttachmentInSynergy looks for get_Name(0) inside it, and
								// the folder is then deleted with its contents.
								string szpath = myStorage.Load(att.get_Name(0),true);// default filename
								string szname = att.get_Name(0);
								myLog.debug(LogIndentLong + szpath + " --> " + szname + " --> store.Load method Success");
								CreateAttachmentInSynergy(szCR,mybug,att.Type ,att.get_Name(0),att.get_Name(1),szpath, WorkerInfo, myLog);
								Directory.Delete(szpath,true);//delete the file to save space
								Marshal.ReleaseComObject(myStorage);
							}
						}
					}
				}

				string weblinkstring;
				weblinkstring = "";
				if(csAttachmentsArrayList.Count > 0)
				{
					try
					{
						// The query rows are walked again, instead of the name list, because each
						// attachment's cvid is needed to download it.
						short nAttachments = thequery_object.DataSize;
                        short ii,jj;
						for(ii = 0; ii < nAttachments; ii++)
						{
							thevector_object = thequery_object.get_DataObject(ii);
							short nItems = thevector_object.DataSize;
							string szcvid = "";
							string szaname = "";
							for(jj = 0; jj < nItems; jj++)
							{
								theitem_object = thevector_object.get_DataObject(jj);
								if(theitem_object.Name.CompareTo("cvid") == 0)
								{
									szcvid = theitem_object.Value;
								}
								else if(theitem_object.Name.CompareTo("attachment_name") == 0)
								{
									szaname = theitem_object.Value;
									myLog.debug("      Attachment object : "+szaname);
								}
							}
							
							// If we have both the cvid and the attachment name we can create the attachment
							if(szcvid.Length > 0 && szaname.Length > 0)
							{
								// weblink.txt is never copied to the defect; its cvid is kept so
								// that the web link pass can read it and, if needed, replace it.
								if(szaname == "weblink.txt")
								{//not modifying it here
									myLog.debug("Not create this attachment: " + szaname + " in Quality Center.");
									weblinkstring = szcvid;
								}
								else if(tdFileAttachmentsArrayList.Contains(szaname))
								{
									myLog.debug("Not create this attachment: " + szaname + " in Quality Center because it already exists.");	
								}
								else
								{
									CreateAttachmentInTestDirector(mybug,szCR,szcvid,szaname, WorkerInfo, myLog);
								}
							}
						}
					}
                    catch (Exception ex)
                    {
                        myLog.error(ex.ToString());
                    }
				}//count of csattachments
				
				//write 'Web Address' to weblink.txt
				if(tdWebAttachmentsArrayList.Count > 0)
				{
					try
					{
                        // The web link text is each type 2 attachment's get_Name(0) followed by
                        // CRLF; for example, links A and B give "A", CRLF, "B", CRLF.
                        string wa = "";// the weblink string in Quality Center
						foreach (TDAPIOLELib.Attachment att in myTDAttchments)
						{
							if(att.Type == 2)
							{
								printTdAttachmentInfo(att,myLog);
								string temp = att.get_Name(0);
								wa = wa + temp;
								wa = wa + "\r\n";
							}
						}
						myLog.debug("The string of cs weblink.txt from TD is "+wa);
						string webAddressFileName = getAttachmentDownloadPath(szCR,"weblink.txt");
						if (File.Exists(webAddressFileName))
						{
							myLog.debug(LogIndentLong+webAddressFileName+" File exists in TempDir");
						}
						else
						{
							myLog.debug(LogIndentLong+webAddressFileName+" File NOT exists in TempDir");
						}

						bool needToCreateWebLink = true;
						// An existing weblink.txt is replaced only when its content differs; if
						// the CR has no weblink.txt, a new one is always created.
						if(csAttachmentsArrayList.Contains("weblink.txt")&&weblinkstring.Length > 0) //already has weblinks
						{
							byte[] buff = readCRAttachmentIntoBuffer(weblinkstring, WorkerInfo);
							string weblinkstringcs = "";
							// Bytes become chars one to one, with no text decoder, before the
							// exact comparison with wa.
							foreach (byte o in buff) 
							{
								weblinkstringcs = weblinkstringcs+System.Convert.ToChar(o);
							}
							myLog.debug("The string of cs weblink.txt in CR is "+weblinkstringcs);
							if(weblinkstringcs.CompareTo(wa) == 0)
							{
								myLog.debug("Yes..... they are the same");
								needToCreateWebLink = false;
							}
							else//delete this exist and create with these weblinks
							{
								myLog.info("      Need to replace weblink.txt in CR "+szCR);
								// The old weblink.txt is removed, relation first and then the
								// object, before the new one is uploaded below.
								string szreturn = removeAttachmentFromCR(weblinkstring, szCR, WorkerInfo);
								myLog.info("      Deleted the current weblink.txt in CR "+szCR+": "+szreturn);
							}
						}
						if(needToCreateWebLink)
						{
							// Create truncates a file left from an earlier run.
							System.IO.FileStream fileStream  = new System.IO.FileStream(webAddressFileName,System.IO.FileMode.Create,System.IO.FileAccess.ReadWrite);
							StreamWriter streamWriter = new StreamWriter(fileStream);
							streamWriter.Write(wa);
							streamWriter.Close();
							fileStream.Close();
							myLog.debug(wa + webAddressFileName + " WebAddress is written");
							// Type 2 makes CreateAttachmentInSynergy take the path as the file
							// itself and upload it as CRLF text.
							CreateAttachmentInSynergy(szCR,mybug,2 ,"weblink.txt","weblink.txt",webAddressFileName, WorkerInfo, myLog);
						}
					}
					catch(Exception)
					{
						myLog.error("Web Address are not migrated due to error while Sync operation");
					}
				}

				if(thequery_object != null)
				{
					_ = thequery_object.CleanUp;
					Marshal.ReleaseComObject(thequery_object);
					thequery_object = null;
				}
				// The defect attachment list is released only on this normal path; the finally
				// block covers only the CR query.
				if(myTDAttchments != null)
				{
					Marshal.ReleaseComObject(myTDAttchments);
				}
			}
			catch(Exception)
			{
				myLog.error("CreateAttachments ....");
			}
			finally
			{
				if(thequery_object != null)
				{
					_ = thequery_object.CleanUp;
					Marshal.ReleaseComObject(thequery_object);
					thequery_object = null;
				}
			}
			return returnCode;
		}

		/// <summary>
		/// GetDatabaseObject fills the array and its size by reference; the initial 128-byte array
		/// is only a starting value. The result is a new array of array_size bytes copied from what
		/// the call returned.
		/// </summary>
		public byte[] readCRAttachmentIntoBuffer(string szcvid,WorkerFormatter Linkinfo)
		{
			Array al = new byte[128];
			int array_size = 0;		
			Linkinfo.csapi.GetDatabaseObject(Linkinfo.theUser,szcvid,ref al,ref array_size);
			byte[] byBuffer = new byte[array_size];
			
			//al to byte[]
			al.CopyTo(byBuffer,0);
			
			return byBuffer;
		}
		/// <summary>
		/// Unlinks the attachment object from the CR, then deletes the object, and returns both
		/// call results joined by a space. An exception is appended to the returned text as "Error:
		/// ..." instead of being thrown, so callers see it only in the log.
		/// </summary>
		public string removeAttachmentFromCR(string szcvid, string szCR, WorkerFormatter Linkinfo)
		{
			string szreturn = "";
			try
			{
				szreturn += Linkinfo.csapi.get_DeleteRelation(Linkinfo.theUser,0,szCR,szcvid,"attachment","problem_object");
				szreturn += " ";
				szreturn += Linkinfo.csapi.GetDeleteCV(Linkinfo.theUser,szcvid);
			}
			catch (Exception e)
			{
				szreturn = szreturn + "Error: " + e.ToString();
			}
			return szreturn;
		}

		/// <summary>
		/// Copies one CR attachment to the defect. Its bytes are written to a file named after the
		/// attachment in the CR's temp folder, the file is added to the defect as a type 1 (file)
		/// attachment and posted, and the temp file is deleted. Any failure is logged and the
		/// method returns normally, so CreateAttachments moves on to the next attachment.
		/// </summary>
		public void CreateAttachmentInTestDirector(TDAPIOLELib.Bug mybug, string crnumber, string szcvid,string name, WorkerFormatter Linkinfo, Logger myLog)
		{
			myLog.info("      Creating attachment "+name+ " --> Quality Center Bug "+mybug.ID+ " from CR "+crnumber);
            byte[] byBuffer;
            string fileName;//CR downloaded file will be put here
            System.IO.FileStream fs;
			TDAPIOLELib.AttachmentFactory af;
			TDAPIOLELib.Attachment myAttachedAttachment;

            try
            {
                byBuffer = readCRAttachmentIntoBuffer(szcvid, Linkinfo);
				//change to CR temp directory and download the attachment file
				getAttachmentTempDir(crnumber);
				fileName = getAttachmentDownloadPath(crnumber,name);
                myLog.debug("The temp path to download CR attachment : " + fileName);
                // File.Create overwrites a file of the same name left in the temp folder.
                fs = File.Create(fileName);
                fs.Write(byBuffer, 0, byBuffer.Length);
                fs.Close();

	            af = (TDAPIOLELib.AttachmentFactory)mybug.Attachments;
	            // The new attachment is set up here and saved by Post below; the file name must
	            // point at the temp file written above.
	            myAttachedAttachment = (TDAPIOLELib.Attachment)af.AddItem(System.DBNull.Value);
				myAttachedAttachment.FileName = fileName;
				myAttachedAttachment.Type = 1;
		  
				myAttachedAttachment.Post();
				myLog.info("      Create attachment Done.");
				File.Delete(fileName);
				byBuffer = null;//release memory
				if(myAttachedAttachment != null)
				{
					Marshal.ReleaseComObject(myAttachedAttachment);
				}
            }
            catch (Exception e)
            {
               myLog.error(e.ToString());
            }

		}

		/// <summary>
		/// Uploads a local file to the CR as an attachment named crAttachName. For Type 2,
		/// szrootpath is the file itself. Otherwise the file is attachname inside the szrootpath
		/// folder, and its lower-cased extension picks BINARY for the listed types and CRLF text
		/// for the rest; for example, "Shot.PNG" is sent as BINARY. Missing files, and files of 0
		/// or 1 byte, are not uploaded, and upload errors are only logged.
		/// </summary>
		public bool CreateAttachmentInSynergy(string szCR, TDAPIOLELib.Bug mybug,long Type ,string attachname,string crAttachName,string szrootpath, WorkerFormatter WorkerInfo, Logger myLog)
			//called if there is attachements
		{
			myLog.debug("CreateAttachmentInSynergy("+szCR+", "+mybug.ID+", "+Type+", "+attachname+", "+ crAttachName+", "+szrootpath+")");
			bool returnCode;
			returnCode = false;
			string szFileType = "CRLF";
			int isBinary = 0;

			//if bugAttachment.Type==1 means that is attachment
			//if bugAttachment.Type==2 means that is weblink
			string szFileDirectory;
			int iIndex;
			iIndex = -1;
			// These extensions are uploaded as BINARY, whatever their case; all others as CRLF
			// text.
			string[] patterns = {".bmp",".jpg",".gif",".png"
                                ,".dib",".tiff",".ico",".exe"
                                ,".dll",".zip"
			                    };
			if(Type == 2)// web attachment. No detection needed
			{
				szFileType = "CRLF";
				szFileDirectory = szrootpath;
				if(!System.IO.File.Exists(szrootpath))
					return returnCode;//no need to search. not exists
			}
			else
			{
				szFileDirectory = szrootpath;
				szFileDirectory = szFileDirectory + "\\";
				szFileDirectory = szFileDirectory + attachname;
				if(!System.IO.File.Exists(szFileDirectory))
					return returnCode;//no need to search. not exists
				System.IO.FileInfo myInfo = new System.IO.FileInfo(szFileDirectory);
				string myExtendsion = myInfo.Extension.ToLower();
				foreach(string pattern in patterns)
				{
					if(myExtendsion.CompareTo(pattern) == 0)
					{
						iIndex = 0;
						break;
					}
				}
				if(iIndex == 0)
				{
					szFileType = "BINARY";
					isBinary = 1;
				}
				else
				{
					szFileType = "CRLF";
				}
			}
			
			try
			{	
				System.IO.FileInfo myProps = new System.IO.FileInfo(szFileDirectory);
				//use fullname instead of fileName so to avoid errors
				if(myProps.Length > 1)
				{
				    myLog.debug("isBinary="+isBinary);
					myLog.debug("FileProps.Length="+myProps.Length);
					myLog.debug("szFileType" + szFileType);
					myLog.info("      Creating attachment "+crAttachName+ " --> Synergy CR "+szCR+" from Quality Center Bug "+mybug.ID);

				    string szresult = WorkerInfo.csapi.get_CreateAttachmentObjectFromFileName(WorkerInfo.theUser, szCR, "attachment", crAttachName, szFileType, "From Quality Center", "" , isBinary, myProps.FullName, (int) myProps.Length);
				    myLog.info(LogIndentShort+szresult);
				}
			}
			catch(Exception e)
			{
				myLog.error(e.ToString());
			}
			return returnCode;
		}

		/// <summary>
		/// Refreshes three WorkerInfo tables for one CR, all keyed by CR attribute name:
		/// CSModifiedTable holds values, CsCrAttrTypeTable holds types, and CsCrAttrModifyTimeTable
		/// holds per-attribute modify times. The tables are cleared first, so an attribute missing
		/// from the reply is absent afterwards instead of holding another CR's value. Only
		/// attributes that appear as values in attributemap are kept, and td_problem is always left
		/// out. Returns false on an exception.
		/// </summary>
		public bool getModifyCRDataForWorkerInfo(WorkerFormatter WorkerInfo, string crproblem, Logger myLog)
		{
			bool returncode = true;
			CSLIBLib.csObjectVector thevector_object = null;
			CSLIBLib.csObjectData theitem_object = null;
			try
			{
				WorkerInfo.CSModifiedTable.Clear();
				WorkerInfo.CsCrAttrTypeTable.Clear();
				WorkerInfo.CsCrAttrModifyTimeTable.Clear();
				string szlist = WorkerInfo.getNeededCRAttributeList();
				
	            myLog.debug("The attributes to get CR data = "+szlist);

				thevector_object = WorkerInfo.csapi.get_CRDataWithAttrTimeStamps(WorkerInfo.theUser,crproblem, szlist);
                myLog.debug("Thre return size from get CR data is "+thevector_object.DataSize);
				for (int ii=0;ii<thevector_object.DataSize;ii++) 
				{
					theitem_object = thevector_object.get_DataObject((short)ii);
					if(theitem_object != null)
					{
						//each item consists of 4 items - 
						//name,value,type,modify_time
						string szAttributename = theitem_object.Name;
						string szValue = theitem_object.Value;
						string szAttrType = theitem_object.Type;
						string szModifyTime = theitem_object.ModifyTime;
						Marshal.ReleaseComObject(theitem_object);
						theitem_object = null;
						myLog.debug("syncing cr attribute "+szAttributename+"(" + szAttrType + ") = "+szValue);
						if(szAttributename.CompareTo("td_problem")!=0 )//not td_problem
						{
							if(WorkerInfo.attributemap.ContainsValue(szAttributename))
							{
								WorkerInfo.CSModifiedTable[szAttributename]= szValue;
								WorkerInfo.CsCrAttrTypeTable[szAttributename]= szAttrType;
								WorkerInfo.CsCrAttrModifyTimeTable[szAttributename] = szModifyTime;
							}
						}
					}
				}

				if(thevector_object != null)
				{
					_ = thevector_object.CleanUp;
					Marshal.ReleaseComObject(thevector_object);
					thevector_object = null;
				}	
			}
			catch(Exception e)
			{
				myLog.error(e.Message);
				returncode = false;
				
			}
			finally
			{
				if(thevector_object != null)
				{
					_ = thevector_object.CleanUp;
					Marshal.ReleaseComObject(thevector_object);
					thevector_object = null;
				}
			}
			return returncode;
		}

		/// <summary>
		/// Syncs one linked defect/CR pair. Returns false when the pair is disabled, the defect
		/// stays locked, the CR can't be found, or td_problem names another defect. Returns true
		/// when the CR lacks td_problem, and after a sync pass even if some fields failed. The
		/// order matters: preferences, the disabled-items check, the lock wait, the CR checks, the
		/// table load, and only then the per-field loop.
		/// </summary>
		public bool SyncDefect(TDAPIOLELib.Bug mybug,string crproblem,WorkerFormatter WorkerInfo, Logger myLog)
		{
			myLog.debug("Start Sync TD bug " + mybug.ID.ToString() + " with CR " + crproblem);
            // determine the app path and read the preferences from the app config
            string SC_APP_PATH = WorkerInfo.linkFilePath;
            int strLength = SC_APP_PATH.Length;
            int separatorIndex = SC_APP_PATH.LastIndexOf(Path.DirectorySeparatorChar);
            // Trailing separators are removed one at a time, so the last separator found is a real
            // folder boundary.
            while (separatorIndex == strLength - 1)
            {
                SC_APP_PATH = SC_APP_PATH.Substring(0, strLength - 1);
                strLength = SC_APP_PATH.Length;
                separatorIndex = SC_APP_PATH.LastIndexOf(Path.DirectorySeparatorChar);
            }
            SC_APP_PATH = SC_APP_PATH.Substring(0, separatorIndex);
            separatorIndex = SC_APP_PATH.LastIndexOf(Path.DirectorySeparatorChar);
            SC_APP_PATH = SC_APP_PATH.Substring(0, separatorIndex);
            // This call also fills skipTimePartOfDateForFields, which compareFieldValues consults.
            useCRTimeForEmptyValues = GetSyncPreference(myLog, SC_APP_PATH);
            XmlNode errorItem = null;
            string itemKey = crproblem + "_" + mybug.ID.ToString();
            // The lock loop below checks up to five times, sleeping two seconds each, so it waits
            // about ten seconds at most.
            uint tryergain = 0;
            if (xmlDoc != null)
            {
                errorItem = GetDisabledSyncItem(crproblem, mybug.ID.ToString());
                // A Problem entry with IsFixed "False" disables the pair; with any other value the
                // sync runs, and the entry is tidied at the end of this method.
                if (errorItem != null && IsSkipped(errorItem))
                {
                    myLog.info("Sync item is disabled. Skipping sync for CR " + crproblem + " Bug " + mybug.ID.ToString() + ".");
                    return false;
                }
            }

			//wait for the lock to clear
			for(tryergain = 0; mybug.IsLocked && tryergain < 5; tryergain++)
			{
				myLog.info("Bug " + mybug.ID.ToString() + " is locked. Waiting for the lock to clear...");
				System.Threading.Thread.Sleep(2000);
			}

			if(mybug.IsLocked)//still locked, bug will not be synced
			{
				myLog.error("Bug " + mybug.ID.ToString() + " is locked. Unable to perform sync on the locked bug.");

				string err = "Error: Quality Center defect " + mybug.ID.ToString() + " is locked. Unable to perform " +
					"sync on locked defect. Sync will be disabled for CR " + crproblem + "-Bug " + mybug.ID.ToString() + ". " +
					"You must edit the link by checking the 'Is Fixed' checkbox to re-enable the sync after you fixed the problem.";
				// The entry is written with IsFixed "True", so IsSkipped does not skip the pair
				// next run and the lock is tried again; a later successful field sync can remove
				// its No_Attribute Error entry.
				WriteToDisabledSyncItemXml(crproblem, mybug.ID.ToString(), 
					err, No_Attribute, true);
                // hasError keeps the last sync finish time from moving forward for this run.
                hasError = true;
                errCount++;
                specialErrCount++;
                return false;
            }

            string csstampstring = "";
			CSLIBLib.csObjectVector thevector_object = null;
			CSLIBLib.csObjectData theitem_object = null;
			try
			{
				// BG_VTS is turned into "yyyy-MM-dd HH:mm:ss" text and parsed back, so every form
				// it arrives in ends up as a DateTime in whole seconds.
				object vts = mybug.get_Field("BG_VTS");
				//BG_VTS field could be Int32 (seconds since 1970 UTC), DateTime or string
				string defectVTSString;
				if(vts is System.Int32)
				{
					myLog.debug("BG_VTS field  is Int32 " + ((int)vts).ToString());
					// LocalDateTime moves the Unix seconds from UTC into the machine's zone before
					// formatting.
					defectVTSString = convertDateTimeToString(DateTimeOffset.FromUnixTimeSeconds((int)vts).LocalDateTime, myLog);
				}
				else if(vts is System.DateTime)
				{
					defectVTSString = convertDateTimeToString((System.DateTime)vts, myLog);
					myLog.debug("BG_VTS field is DateTime " + defectVTSString);
				}
				else
				{
					// A string value must already follow the layout that convertStringToDateTime
					// reads by fixed character offsets.
					defectVTSString = (string)vts;
					myLog.debug("BG_VTS field is string " + defectVTSString);
				}
				System.DateTime defectVTS = convertStringToDateTime(defectVTSString);
				// Only modify_time and td_problem are fetched here; the mapped attributes are
				// loaded later by getModifyCRDataForWorkerInfo.
				thevector_object = WorkerInfo.csapi.get_CRData(WorkerInfo.theUser,crproblem, "modify_time|td_problem");
				if(thevector_object == null||thevector_object.DataSize == 0)
                    // null or empty DataObject means no such CR exists 
                {
                    myLog.error("Unable to identify CR "+crproblem);

                    // A CR that was found earlier is queried again, to tell a missing CR from a
                    // server that does not answer. If that query also fails, isQuit is set; if it
                    // works, only this pair is disabled.
                    if (existedCr.Length > 0)
                    {
                        // test with a CR that was found before
                        CSLIBLib.csObjectVector testobj = null;

                        testobj = null;
                        testobj = WorkerInfo.csapi.get_CRData(WorkerInfo.theUser, existedCr, "modify_time|td_problem");
                        if (testobj == null || testobj.DataSize == 0)
                        {
                            myLog.error("Change Server is not responding. Cancel sync process.");
                            this.isQuit = true;
                            errCount++;
                        }
                        else
                        {
                            myLog.debug("Add to the disabled sync items file. CR = " + crproblem + " Bug = " + mybug.ID.ToString());
                            string err = "Error: Unable to identify CR " + crproblem + ". Sync will be disabled for CR " + crproblem
                                + "-Bug " + mybug.ID.ToString() + ". " +
                                "You must edit the link by checking the 'Is Fixed' checkbox to re-enable the sync after you fixed the problem.";
                            WriteToDisabledSyncItemXml(crproblem, mybug.ID.ToString(), 
                                err, No_Attribute);
                        }
                    }
                    else
                    {
                        // While no CR has been found, each failure is counted and the pair is kept
                        // in problemList, e.g. "123_45"; the third failure sets isQuit.
                        // ResetIsFixedForProblemList can later mark these pairs as disabled.
                        qCount++;
                        this.problemList.Add(crproblem + "_" + mybug.ID.ToString());
                        if (qCount == 3)
                        {
                            myLog.error("Change Server is not responding. Cancel sync process.");
                            this.isQuit = true;
                            errCount++;
                        }
                    }
                    this.hasError = true;
					return false;
				}
				else
				{
					// Once existedCr is set, the counting branch above is no longer reached, so
					// qCount matters only before the first CR is found.
					qCount--;
                    existedCr = crproblem;//save this one for later test
				}
				
				// The CR-wide modify_time is kept as a fallback timestamp for attributes whose own
				// modify time is empty.
				theitem_object = thevector_object.get_DataObjectbyName("modify_time");

				if(theitem_object != null)
				{
					csstampstring = theitem_object.Value;
					Marshal.ReleaseComObject(theitem_object);
					theitem_object = null;
				}
				else
				{
					myLog.warning("Could not access CR 'modify_time' attribute");
				}
					
				theitem_object = thevector_object.get_DataObjectbyName("td_problem");
				if (theitem_object != null)
				{
					// The link must point back at this exact defect; an empty or different
					// td_problem cancels the sync.
					if (get_td_problem_value(mybug, WorkerInfo) != theitem_object.Value)
					{
						myLog.error("Sync for defect "+mybug.ID.ToString()+" cancelled because the 'td_problem' attribute of the CR is empty or contains the ID of a different defect");
						Marshal.ReleaseComObject(theitem_object);
						theitem_object = null;
						_ = thevector_object.CleanUp;
						Marshal.ReleaseComObject(thevector_object);
						thevector_object = null;
						return false;
					}
					if (theitem_object != null)
					{
						Marshal.ReleaseComObject(theitem_object);
						theitem_object = null;
					}
				}
				else
				{
					// Without a td_problem attribute the pair is not synced, yet the method
					// returns true.
					myLog.error("Unable to sync this defect because the CR does not have attribute 'td_problem'");
					_ = thevector_object.CleanUp;
					Marshal.ReleaseComObject(thevector_object);
					thevector_object = null;
					return true;
				}
				if(thevector_object != null)
				{
					_ = thevector_object.CleanUp;
					Marshal.ReleaseComObject(thevector_object);
					thevector_object = null;
				}

                // Must run before the loop, because the per-field methods and the timestamp lookup
                // below read the tables it fills.
                getModifyCRDataForWorkerInfo(WorkerInfo, crproblem, myLog);

                myLog.debug("Start process sync");
                myLog.debug("The attributemap count is "  + WorkerInfo.attributemap.Count.ToString());

                System.Collections.IDictionaryEnumerator enumerator;
				enumerator = WorkerInfo.attributemap.GetEnumerator();
                while (enumerator.MoveNext())
                {
					// syncMethodMap holds one method per defect field: SYNC_OFF skips the field,
					// SYNC_TD2CCM and SYNC_CCM2TD force one direction, and any other value falls
					// through to the time comparison below.
					myLog.info(LogIndentShort+enumerator.Key.ToString() + " <-- "+(string)WorkerInfo.syncMethodMap[enumerator.Key.ToString()]+" --> " + enumerator.Value);

					if(enumerator.Value.ToString()=="None")
					{
						myLog.detail("Skip sync because no mapped CR attribute.");
						continue;
					}

					try
                    {
						
                    string sztdField = enumerator.Key.ToString();
                    myLog.debug("                  process "+sztdField+" is not None");

                    //only if it is enabled
					if(WorkerInfo.syncMethodMap.ContainsKey(sztdField))
					{
						string szMethod = (string)WorkerInfo.syncMethodMap[sztdField];

						if(szMethod.CompareTo("SYNC_OFF") == 0)
						{
							myLog.debug("                  SYNC_OFF");
							myLog.info("                  Skip sync because sync type is off.");
							continue;// skip
						}
						else if(szMethod.CompareTo("SYNC_TD2CCM") == 0)
						{
							myLog.debug("                  SYNC_TD2CCM   "+sztdField);
							SyncTD2CM(mybug, sztdField, crproblem ,WorkerInfo, myLog);
							continue;
						}
						else if(szMethod == "SYNC_CCM2TD")
						{
							myLog.debug("                  SYNC_CCM2TD");
							SyncCCM2TD(mybug, sztdField, crproblem ,WorkerInfo, myLog);
							continue;
						}
						
						myLog.debug("                  SYNC_ON");

						//BG_SUBJECT can not be set, a readonly field
						if (sztdField == "BG_SUBJECT")
						{
							myLog.info("                  Skip BG_SUBJECT");
							continue;
						}
						
							// syncresult follows CheckForLatest: 0 unknown, 1 same time, 2 defect
							// later, 3 CR later. It stays 0 when the CR-wide modify_time is empty,
							// and then neither direction is taken for this field.
							int syncresult = 0;
                            if (csstampstring.Length > 0)
                            {	// if CR TimeStamp is available
								// The attribute's own time is looked up by the CR attribute name
								// mapped from this field. An empty time uses the CR-wide time when
								// useCRTimeForEmptyValues is "true"; otherwise the defect counts
								// as later (2).
								string crTimeStampString = (string)(WorkerInfo.CsCrAttrModifyTimeTable[WorkerInfo.attributemap[sztdField]]);
								if(crTimeStampString == "")
								{
									//use the CR modify time for the attribute
									if((useCRTimeForEmptyValues!=null) && (useCRTimeForEmptyValues=="true"))
									{
										crTimeStampString = csstampstring;
										syncresult = CheckForLatest(mybug, sztdField, crTimeStampString, defectVTS, WorkerInfo, myLog);
									}
									else
									{
										syncresult = 2;
									}
								}
								else
								{
									syncresult = CheckForLatest(mybug, sztdField, crTimeStampString, defectVTS, WorkerInfo, myLog);
								}
							}
                            if (syncresult != 0) {
                                if (syncresult == 1)
                                {
									myLog.info("                  No Sync !! because modification times are the same.");
                                    continue;
                                }
                                if (syncresult == 3)
                                {// CM value is newer
                                    myLog.info("                  CR attribute value is newer.");
                                    SyncCCM2TD(mybug, sztdField, crproblem, WorkerInfo, myLog);
                                    continue;
                                }
                            }
                            if (syncresult == 2) // TD value is newer or timestamp is empty in CM
                            {
								myLog.info("                  TD Bug field value is newer.");
                                SyncTD2CM(mybug, sztdField, crproblem, WorkerInfo, myLog);
                                continue;
                            }
							
					}
					else
					{
						myLog.detail("Skip sync because no mapped CR attribute defined in link file.  link file may be corrupted.");
						continue;
					}
                    }
                    catch (Exception e)
                    {
                        // A failure on one field is logged, and the loop moves on to the next
                        // field.
                        myLog.error("Field sync exception: " + e.ToString());
                    }
				}
				myLog.debug("      finish while loop for each item in attributemap");
                //clear the issue if previous issue were resolved
                if (errorItem != null)
                {
                    // This uses the node found at the start. If the field syncs left no Error
                    // children, the whole Problem entry is removed; otherwise IsFixed goes back to
                    // "False", so the pair is skipped from the next run on.
                    if (!errorItem.HasChildNodes)
                    {
                        XmlElement root = xmlDoc.DocumentElement;
                        root.RemoveChild(errorItem);
                    }
                    else
                    {
                        //we are resuming the suspended link here
                        errorItem.Attributes["IsFixed"].Value = "False";
                    }
                    xmlDoc.Save(xmlFilePath);
                }
			}
			catch(Exception e)
			{
				myLog.error("Defect sync exception: " + e.ToString());
			}
			return true; 
		}

        /// <summary>
        /// Reads appSettings from the config of BusinessLogic.dll in curDir.
        /// useCRTimeForEmptyValues is returned. skipTimePartOfDateForFields is split on commas and
        /// each trimmed name is added to the field list, so "A, B" adds "A" and "B". A missing or
        /// empty useCRTimeForEmptyValues, or a read failure, gives "true". Each call appends to the
        /// list without clearing it.
        /// </summary>
        string GetSyncPreference(Logger myLog, string curDir)
        {
            string ret = "";
            try
            {
				curDir = curDir + Path.DirectorySeparatorChar + "BusinessLogic.dll";
				myLog.debug("Configuration file used - " + curDir);
				Configuration configFile = ConfigurationManager.OpenExeConfiguration(curDir);
				if( configFile != null)
				{
					string path = configFile.FilePath;
					myLog.info("Current configuration file  - " + path);
					KeyValueConfigurationCollection settings = configFile.AppSettings.Settings;
					if(settings != null)
					{
						if(settings["useCRTimeForEmptyValues"] != null)
						{
							ret = settings["useCRTimeForEmptyValues"].Value.ToString();
							myLog.info("Sync preference useCRTimeForEmptyValues is available. Value - " + ret);
						}

						if(settings["skipTimePartOfDateForFields"] != null)
						{
							string skipFieldsStr = settings["skipTimePartOfDateForFields"].Value.ToString();
							if(skipFieldsStr.Length > 0)
							{
								string[] fields = skipFieldsStr.Split(new char[] {','});
								foreach(string field in fields)
								{
									this.skipTimePartOfDateForFields.Add(field.Trim());
								}
								myLog.info("Sync preference skipTimePartOfDateForFields is available. Value - " + skipFieldsStr);
							}
							else
							{
								myLog.info("Sync preference skipTimePartOfDateForFields is empty.");
							}
						}
						else
						{
							myLog.info("Sync preference skipTimePartOfDateForFields is not available.");
						}
					}
				}
			}
			catch(Exception excep)
			{
				myLog.error(excep.ToString());
			}

			if(ret.Length == 0)
			{
				ret = "true";
				myLog.info("Sync preference useCRTimeForEmptyValues is not available. Using default value " + ret);
			}
				return ret;
        }

		/// <summary>
		/// Decides which side changed a field last. It takes the latest change time of the defect
		/// field from the defect history, moves it from the TD server's zone to local time, and
		/// compares it with the CR attribute time. Returns 2 if the defect is later, 3 if the CR is
		/// later, 1 if they are equal, 3 when the field has no history rows, and 0 when anything
		/// throws.
		/// </summary>
		public int CheckForLatest(TDAPIOLELib.Bug mybug, string szfield, string csattrmodifytime, System.DateTime defectVTS, WorkerFormatter WorkerInfo, Logger myLog)
		{
			int result = 0;
			myLog.info("Calling CheckForLatest()");
			myLog.info(
				"Bug Id = "+ mybug.ID.ToString()+
				", Field = "+ szfield+
				", csattrmodifytime = " + csattrmodifytime);

			try
			{
				TDAPIOLELib.Command cmd = (TDAPIOLELib.Command)WorkerInfo.td.Command;
				string szProductName;
				string szVersionNumber;
				WorkerInfo.td.GetTDVersion(out szProductName, out szVersionNumber);
				// A non-numeric version makes Int32.Parse throw, which ends in the catch with a 0
				// result.
				int iVersionNumber = Int32.Parse(szVersionNumber, NumberStyles.Integer);

				//bug id is got from mybug
				string value = mybug.ID.ToString();

				int ibugID = Int32.Parse(value, NumberStyles.Integer);
				// Single quotes in the field name are doubled so that the name stays inside its
				// SQL string literal.
				string safeField = szfield.Replace("'", "''");
				string q;
				// Product name "9" with version number 4353 or above, and any product name not
				// listed, read AUDIT_LOG joined to AUDIT_PROPERTIES. Names "9" below that version,
				// "8", "8.5" and "7" read the history table.
				if(szProductName=="9" && iVersionNumber >= 4353)
				{
					q = string.Format("SELECT * FROM AUDIT_LOG INNER JOIN AUDIT_PROPERTIES ON AUDIT_LOG.AU_ACTION_ID=AUDIT_PROPERTIES.AP_ACTION_ID " +
										"where AU_ENTITY_ID='" + ibugID + "' and AP_FIELD_NAME='" + safeField + "' and AU_ENTITY_TYPE='BUG'");
				}
				else if(szProductName=="9" || szProductName=="8" || szProductName=="8.5" || szProductName=="7")
				{
					q = string.Format("select * from history where HS_TABLE_NAME='BUG'" + "and HS_KEY='" + ibugID + "'" + 
										"and HS_COLUMN_NAME='" + safeField + "'");
				}
				else
				{
					q = string.Format("SELECT * FROM AUDIT_LOG INNER JOIN AUDIT_PROPERTIES ON AUDIT_LOG.AU_ACTION_ID=AUDIT_PROPERTIES.AP_ACTION_ID " +
										"where AU_ENTITY_ID='" + ibugID + "' and AP_FIELD_NAME='" + safeField + "' and AU_ENTITY_TYPE='BUG'");
				}
		
				cmd.CommandText = q;
				TDAPIOLELib.Recordset myrst = (TDAPIOLELib.Recordset)cmd.Execute();
				Marshal.ReleaseComObject(cmd);
				cmd = null;
				
                DateTime TDclock;
                DateTime CRclock;
                try
                {
                    // A value made only of digits is taken as milliseconds since 1970 and
                    // converted. Anything else throws FormatException and is parsed with
                    // attrModifyTimeFormat in the current culture as local time.
                    long tempValue = long.Parse(csattrmodifytime);
                    CRclock = converCrModifyTimeNumberToDateTime(csattrmodifytime);
                }
                catch (FormatException)
                {
                    CRclock = System.DateTime.ParseExact(
                        csattrmodifytime,
                        attrModifyTimeFormat,
                        System.Globalization.CultureInfo.CurrentCulture,
                        DateTimeStyles.AssumeLocal);
                }
				if(myrst.RecordCount >= 1)
				{
					// Starting at DateTime.MinValue makes the first row's time win; each later row
					// replaces it only if it is later.
					TDclock = System.DateTime.MinValue;
					myrst.First();
					while(myrst.Position < myrst.RecordCount)
					{
						if(szProductName=="9" && iVersionNumber >= 4353)
						{
							string szFillerLeft1 = "AU_TIME";
							string szValueLeft1 = (string)myrst.get_FieldValue(szfield);
							string szFillerRight1 = (string)myrst.get_FieldValue(szFillerLeft1);
							DateTime dt1 = System.DateTime.Parse(szFillerRight1);
							if(dt1 > TDclock)
								TDclock = dt1;
						}
						else if(szProductName=="9" || szProductName=="8" || szProductName=="8.5" || szProductName=="7")
						{
							//HS_CHANGE_DATE, HS_CHANGE_TIME- date and time
							string szFillerLeft1 = "HS_CHANGE_DATE";
							string szFillerLeft2 = "HS_CHANGE_TIME";
							string szValueLeft1 = (string)myrst.get_FieldValue(szfield);
							string szFillerRight1 = (string)myrst.get_FieldValue(szFillerLeft1);
							string szFillerRight2 = (string)myrst.get_FieldValue(szFillerLeft2);
							string tempFiller = szFillerRight1;
							tempFiller += " ";
							tempFiller += szFillerRight2;
							// The history table keeps date and time in two columns, which are
							// joined with a space before parsing.
							DateTime dt1 = System.DateTime.Parse(tempFiller);
							if(dt1 > TDclock)
								TDclock = dt1;
						}
						else
						{
							string szFillerLeft1 = "AU_TIME";
							string szValueLeft1 = (string)myrst.get_FieldValue(szfield);
							string szFillerRight1 = (string)myrst.get_FieldValue(szFillerLeft1);
							
							DateTime dt1 = System.DateTime.Parse(szFillerRight1);
							if(dt1 > TDclock)
								TDclock = dt1;
						}
						myrst.Next();
					}
					myLog.detail("CR modify time is " + CRclock.ToString());

					TimeZoneInfo tdTimeZone = TimeZoneInfo.FindSystemTimeZoneById(WorkerInfo.TDTimezoneId);
					// History times are taken to be in the zone named by WorkerInfo.TDTimezoneId
					// and moved to local time, the same zone CRclock is in.
					TDclock = TimeZoneInfo.ConvertTime(TDclock, tdTimeZone, TimeZoneInfo.Local);
					myLog.detail("Defect field modified time is " + TDclock.ToString());

					if(DateTime.Compare(TDclock,CRclock) > 0)
						result = 2;
					if(DateTime.Compare(TDclock,CRclock) < 0)
						result = 3;
					if(DateTime.Compare(TDclock,CRclock) == 0)
						result = 1;
				}
				else
				{
					myLog.debug("No history record found for this Defect field.");
					myLog.detail("CR modify time is " + CRclock.ToString());
                    // Both branches give 3, so a field without history is always treated as
                    // changed on the CR side.
                    if (useCRTimeForEmptyValues == "true")
                    {
                        result = 3;
                    }
                    else
                    {
                        result = 3;
                    }
				}
				
				if(myrst != null)
				{
					Marshal.ReleaseComObject(myrst);
					myrst = null;
				}
			}
			catch (Exception e)
			{
				myLog.error(e.ToString());
			}
			return result;
		}

        /// <summary>
        /// Removes '\r' characters in the string, if any.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns></returns>
        private string remove_BackSlash_r(String inputString)
        {
            // The result is built char by char; for example, "a", CR, LF, "b" becomes "a", LF,
            // "b", so values compare equal whichever line-ending form each side keeps.
            String outputString = "";
            for (int i = 0; i < inputString.Length; i++)
            {
                if (inputString[i] != '\r')
                {
                    outputString = outputString + inputString[i];
                }
            }
            return outputString;
        }
        /// <summary>
        /// Drops one leading char with code 28 when present, then trims; unlike remove_BackSlash_r,
        /// carriage returns inside the text are kept.
        /// </summary>
        private string fixTransitionLog(string inputString)
        {
            string retValue = "";
            if(inputString.Length > 0 && inputString[0] == 28) //This character comes up when using AutoVue with the CS client.
            {
                retValue = inputString.Substring(1);
            }
            else
            {
                retValue = inputString;
            }
            retValue = retValue.Trim();
            return retValue;
        }

        /// <summary>
        /// A null defect value is passed on as an empty string, so the CR attribute is cleared
        /// instead of skipped; mycsattr must hold a string.
        /// </summary>
        private void updateCRattrWithTDvalue(string crnumber, Object mycsattr, string szvalue, WorkerFormatter WorkerInfo, Logger myLog)
        {
            myLog.debug("updateCRattrWithTDvalue(" + crnumber + ", "+(string)mycsattr+", "+szvalue+")");
            string myValue = "";
            if(szvalue!=null)
                myValue = szvalue;
            updateCRAttribute(crnumber, (string)mycsattr, myValue, WorkerInfo, myLog);			
        }

		/// <summary>
		/// Returns the defect field as text: Int32 and DateTime through ToString in the current
		/// culture, a Release by its name, anything else cast to string. A failed read or cast
		/// gives an empty string, and a null string field gives null.
		/// </summary>
		public string getDefectFieldValueAsString(TDAPIOLELib.Bug mybug, string szfield,Logger myLog)
		{
			string returnString = "";
			try
			{
                // We can get either DateTime, Int32 or a Release returned here
                object vtsField = mybug.get_Field(szfield);
                if (vtsField is System.Int32)
                {
                    returnString = ((int)vtsField).ToString();
                    myLog.debug("TD field " + szfield + " is Int32 " + returnString);
                }
                else if (vtsField is System.DateTime)
                {
                    returnString = ((System.DateTime)vtsField).ToString();
                    myLog.debug("TD field " + szfield + " is DateTime " + returnString);
                }
                else if (vtsField is TDAPIOLELib.Release)
                {
                    Release myRelease = (Release)vtsField;
                    if (myRelease != null)
                    {
                        returnString = myRelease.Name.ToString();
                    }
                }
                else
                    returnString = (string)mybug.get_Field(szfield);
			}
			catch(Exception ex)
			{
				myLog.debug("Caught Exception for TD field  " + szfield+"   " + ex.Message);
			}
			return returnString;
		}

		/// <summary>
		/// Writes one CR attribute. Fresh data for that attribute is fetched; a CCM_DATE value is
		/// parsed and turned into milliseconds since 1970, and empty input clears it. The value is
		/// then XML-encoded and sent with get_ModifyCR. The type comes from CsCrAttrTypeTable, so
		/// getModifyCRDataForWorkerInfo must have loaded this CR first. Any failure sets hasError
		/// and raises errCount, which keeps the finish time from moving forward.
		/// </summary>
		public void updateCRAttribute(string crnumber, string mycsattr, string szvalue, WorkerFormatter WorkerInfo, Logger myLog)
		{
			CSLIBLib.csObjectVector thevector = null;
			CSLIBLib.csObjectData theitem = null;

			try
			{
				thevector = WorkerInfo.csapi.get_CRDataWithAttrTimeStamps(WorkerInfo.theUser,crnumber,mycsattr);
				theitem = thevector.get_DataObjectbyName(mycsattr);
				myLog.debug("CR attribute name = "+theitem.Name);
				myLog.debug("CR attribute value = "+theitem.Value);
				string crType = (string)WorkerInfo.CsCrAttrTypeTable[mycsattr];

				//CS dates can not be updated by using date strings
				string szconvertedvalue = szvalue;
				if(crType=="CCM_DATE")
				{
					if(szvalue!=null&&szvalue.Length > 0)
					{
						// DateTime.Parse reads the current-culture text, the same form
						// getDefectFieldValueAsString produces for DateTime fields.
						DateTime crDate = System.DateTime.Parse(szvalue);
                        szconvertedvalue = convertDateTimeToCrModifyTimeNumber(crDate);
					}
					else
					{
						szconvertedvalue = "";
					}
				}
                //make it cs encoded
                string szcsencoded = WorkerInfo.csapi.get_GetXmlEncodedString(szconvertedvalue);
                if(szcsencoded == null)
                {
                    szcsencoded = "";
                }
                theitem.Value = szcsencoded;
				string res = WorkerInfo.csapi.get_ModifyCR(WorkerInfo.theUser, thevector);
				myLog.debug(res);
				if(theitem != null)
				{
					Marshal.ReleaseComObject(theitem);
					theitem = null;
				}
				if(thevector != null)
				{
					_ = thevector.CleanUp;
					Marshal.ReleaseComObject(thevector);
					thevector = null;
				}
			}
			catch(Exception e)
            {
                myLog.error("updateCRAttribute(): " + e.ToString());
                hasError = true;
                errCount++;
			}
			finally
			{
				if(thevector != null)
				{
					_ = thevector.CleanUp;
					Marshal.ReleaseComObject(thevector);
					thevector = null;
				}
			}
		}
		
        /// <summary>
        /// Copies one defect field to its CR attribute when they differ, reading the CR side from
        /// the tables that getModifyCRDataForWorkerInfo loaded. BG_STATUS is mapped through
        /// tdstatusmap and applied as a CR transition; other fields go through updateCRAttribute.
        /// Returns true when the field was handled, and then removes this field's Error entry, or
        /// the No_Attribute one, from the disabled items.
        /// </summary>
        public bool SyncTD2CM(TDAPIOLELib.Bug mybug, string szfield, string crnumber, WorkerFormatter WorkerInfo, Logger myLog)
		{
			myLog.info("SyncTD2CM(): Bug - " + mybug.ID.ToString()
				+ ", Field - " + szfield+", CR number - "+ crnumber);
			CSLIBLib.csObjectVector thevector = null;
			CSLIBLib.csObjectData theitem = null;

			myLog.detail("SyncTD2CM("+mybug.ID+", "+szfield+", "+ crnumber+")");
			bool result = false;

			myLog.info("The QC Field is :"+szfield);
			string szbugvalue = getDefectFieldValueAsString(mybug, szfield,myLog);

			if(szfield.CompareTo("BG_STATUS") == 0)
			{
				Object szcsValue;
				string szcsRetValue;
				myLog.debug("SyncTD2CM(): QC Field '"+szfield+"' is mapped to RC attribute 'crstatus'");
				// A defect state missing from tdstatusmap, or mapped to an empty state, leaves the
				// CR state unchanged and returns false.
				if (szbugvalue != null && WorkerInfo.tdstatusmap.ContainsKey(szbugvalue))
				{
					szcsValue = WorkerInfo.CSModifiedTable["crstatus"];
					szcsRetValue = (string)WorkerInfo.tdstatusmap[szbugvalue];
					if(szcsRetValue==null || szcsRetValue.Length <= 0)
					{
						myLog.info("                  No update to CR state because there is no mapped state for Defect state " +szbugvalue);
						return false;
					}
					myLog.debug("SyncTD2CM(): Old Status - " + szcsValue.ToString() +", New Status - "+szcsRetValue);
					myLog.detail("Defect state "+szbugvalue+" is mapped to CR state "+szcsRetValue);
					if(szcsRetValue.CompareTo(szcsValue.ToString())!=0)
					{
						myLog.debug("SyncTD2CM(): Old and New values are not equal");
						try
						{
							// The state changes through get_TransitionCR on the attribute-modify
							// data, not through updateCRAttribute.
							thevector = WorkerInfo.csapi.get_AttributeModifyCRData(WorkerInfo.theUser,crnumber);
							if(thevector != null)
							{
								theitem = thevector.get_DataObjectbyName("crstatus");
								theitem.Value = szcsRetValue;//change state
								WorkerInfo.csapi.get_TransitionCR(WorkerInfo.theUser, thevector);
								if(thevector != null)
								{
									_ = thevector.CleanUp;
									Marshal.ReleaseComObject(thevector);
									thevector = null;
								}
								if(theitem != null)
								{
									Marshal.ReleaseComObject(theitem);
									theitem = null;
								}
								result = true;
							}
						}
						catch (Exception e)
						{
							myLog.info("Can't Transistion the CR " + e.ToString());
							result = false;
						}
						finally
						{
							if(thevector != null)
							{
								_ = thevector.CleanUp;
								Marshal.ReleaseComObject(thevector);
								thevector = null;
								if(theitem != null)
								{
									Marshal.ReleaseComObject(theitem);
									theitem = null;
								}
							}
						}
					}
					else
					{
						myLog.info("                  value is the same, no change");
					}
				
				}
				else
				{
					if (szbugvalue == null)
					{
						myLog.info("Can't Transistion the CR to state 'null'");
					}
					else
					{
						myLog.info("Can't Transistion the CR to state '" + szbugvalue + "'");
					}
					result = false;					
				}
			}
			else //sync general cs attributes here
			{
				//get attribute name
				Object szcsAttrName = WorkerInfo.attributemap[szfield];
                myLog.debug("The name of the cs attr we want to get is " + szcsAttrName.ToString());
				string szcsValue = (string)WorkerInfo.CSModifiedTable[szcsAttrName];
				//get type to determine date formatting
				string szcsType = (string)WorkerInfo.CsCrAttrTypeTable[szcsAttrName];
				
				if (szcsAttrName != null)
				{
					myLog.info("SyncTD2CM(): QC Field '"+szfield+"' is mapped to RC attribute '"
									+ (string)szcsAttrName+"'");
				}
				else
				{
					myLog.info("SyncTD2CM(): QC Field '"+szfield+"' is not mapped to a RC attribute.");
				}
				// CR dates are held as millisecond numbers; converting them to DateTime.ToString
				// text makes them comparable with the defect's date text.
				if (szcsType != null && szcsType == "CCM_DATE")
				{
					myLog.debug("SyncTD2CM(): Attribute type is date.");
					if (szcsValue != null && szcsValue.Length > 0)
					{
						DateTime szTime = converCrModifyTimeNumberToDateTime (szcsValue);
						szcsValue = szTime.ToString();
					}
				}
				
				if (szbugvalue != null)
				{
					myLog.debug("SyncTD2CM(): Bug Value = " + szbugvalue);
				}
				else
				{
					myLog.debug("SyncTD2CM(): Bug Value = null");
				}
				if (szcsValue != null)
				{
					myLog.debug("SyncTD2CM(): CR Value = " +szcsValue);
				}
				else
				{
					myLog.debug("SyncTD2CM(): CR Value = null");
				}
				
				myLog.debug(szcsValue == null? "szcsValue is null":"szcsValue is NOT null");
				// BG_DEV_COMMENTS is pushed only when the defect has text, so an empty defect
				// value never clears this CR attribute, unlike the general path.
				if (szfield.CompareTo("BG_DEV_COMMENTS") == 0)
				{
					if (szbugvalue == null || szbugvalue.Length <= 0)
					{
						myLog.debug("SyncTD2CM():  No Sync needed. TD Bug value is null");
					}
					else
					{
						string testTDString = szbugvalue.Trim();//trim the starting or ending empty strings
						if (szcsValue == null || szcsValue.Length <= 0)
						{
							myLog.info("                  Change value is null Copy TD field value to CR attribute...");
							myLog.debug("                  updateCRAttribute method is called ");
							updateCRAttribute(crnumber,(string)szcsAttrName,
								testTDString,WorkerInfo, myLog);
						}
						else
						{
							string testCSString = szcsValue.Trim();
							myLog.debug("SyncTD2CM():  CSValue  =  "+testCSString + " length "+testCSString.Length);
							myLog.debug("SyncTD2CM():  QCvalue  =  "+testTDString + " length "+testTDString.Length);
							// Values here are compared after trimming only, so carriage returns
							// still count, unlike the general path below.
							if(testCSString.Equals(testTDString))
							{
								myLog.debug("                  No update, because CR attribute value is already equal to Defect field value.");
							}
							else
							{
								myLog.debug("SyncTD2CM(): Old and New values are not equal");
								myLog.info("                  Change and TD value differ Copy  TD to CR attribute..." + szcsValue.Length);
								myLog.debug("                  updateCRAttribute method is called ");
								updateCRAttribute(crnumber,(string)szcsAttrName, testTDString,WorkerInfo, myLog);
							}
						}
						result = true;
					}
				}
				else if(szcsValue == null || szcsValue.Length <= 0)
				{
					if (szbugvalue ==null || szbugvalue.Length <= 0)
					{
						myLog.info("                  No update because both Defect field and CR attribute value are empty.");
					}
					else
					{
						myLog.info("                  Copy TD field value to CR attribute because CR attribute value is empty.");
						updateCRAttribute(crnumber, (string)szcsAttrName,
							szbugvalue, WorkerInfo, myLog);
					}
					result = true;
				}
				else
				{
					// A null defect value with a non-empty CR value clears the CR attribute
					// through updateCRattrWithTDvalue.
					if(szbugvalue == null)
					{
                        myLog.info("                  Defect field value is empty.");
                        updateCRattrWithTDvalue(crnumber, szcsAttrName, szbugvalue, WorkerInfo, myLog);
					}
					else
					{
                        string myTDString = szbugvalue;
                        // Both sides lose carriage returns and outer whitespace before the
                        // comparison, so "a", CR, LF, "b " and "a", LF, "b" count as equal; the
                        // unchanged defect value is what gets written.
                        string myCSString = szcsValue;

                        //remove "\r"
                        myTDString = remove_BackSlash_r(myTDString);
                        myTDString = myTDString.Trim();

                        myCSString = remove_BackSlash_r(myCSString);
                        myCSString = myCSString.Trim();
						myLog.debug("SyncTD2CM(): Compare CR value = " + myCSString);
						myLog.debug("SyncTD2CM(): Compare Bug value = " + myTDString);
						
                        if (compareFieldValues(myTDString, myCSString, szfield, myLog))
						{
							myLog.info("                  No update, because CR attribute value is already equal to Defect field value.");
						}
						else
						{
							myLog.debug("SyncTD2CM(): CR and Bug values are not equal");
							myLog.debug("                  Copy TD field value to CR attribute...");
							updateCRAttribute(crnumber, (string)szcsAttrName,
								szbugvalue, WorkerInfo, myLog);
						}
					}
					result = true;
				}//szcsValue
			}//if general none 'BG_STATUS'

			// Only handled fields clear their disabled-sync error; the "<CR>_<bug>" key matches
			// the Problem ID.
			if(result)
			{
                string myKey = crnumber + "_" + mybug.ID.ToString();
                XmlNode errorItem = GetDisabledSyncItem(crnumber, mybug.ID.ToString());
                if (errorItem != null)
                {
                    RemoveErrorAttributeFromXml(errorItem, szfield, myKey);
                }
			}
			return result;
		}

		/// <summary>
		/// Copies one CR attribute to its defect field when they differ. BG_STATUS is mapped
		/// through csstatusmap and set as the defect's Status; other fields are set by type, with
		/// dates and releases handled apart, and then the defect is posted and refreshed. A release
		/// name that matches no release, or a COM error with the HRESULT tested in the catch,
		/// disables the pair through WriteToDisabledSyncItemXml; other errors only set hasError and
		/// raise errCount.
		/// </summary>
		public void SyncCCM2TD(TDAPIOLELib.Bug mybug, string szfield, string crnumber, WorkerFormatter WorkerInfo, Logger myLog)
		{
            string myKey = crnumber + "_" + mybug.ID.ToString();

            myLog.detail("SyncCCM2TD("+mybug.ID+", "+szfield+", "+ crnumber+")");

			myLog.debug("SyncCCM2TD(): Bug - " + mybug.ID.ToString()
				+ ", Field - " + szfield + ", CR number - " + crnumber);
			try
			{
				string szbugvalue = getDefectFieldValueAsString(mybug, szfield,myLog);
				if (szfield.CompareTo("BG_STATUS") == 0)
				{
					myLog.debug("SyncCCM2TD(): QC Field '" + szfield+ "' is mapped to RC attribute 'crstatus'");
					Object szcsValue = WorkerInfo.CSModifiedTable["crstatus"];

					// A CR state without a mapping leaves the defect unchanged and is not reported
					// as an error.
					if (WorkerInfo.csstatusmap.ContainsKey(szcsValue))
					{
						string szcsRetValue = (string)WorkerInfo.csstatusmap[szcsValue];
						if(szcsRetValue==null || szcsRetValue.Length <= 0)
						{
							myLog.info("                  No update to TD BG_STATUS because there is no mapped Defect state for CR state "+szcsValue);
							return;
						}
						myLog.detail("CR status "+szcsValue+" is mapped to TD state "+szcsRetValue);
						IBug myIBug = mybug as IBug;
						string tempTDValue = szcsRetValue;
						if(tempTDValue == null) tempTDValue = "";
						else
							tempTDValue = tempTDValue.Trim();
						string tempValue = szbugvalue;
						if(tempValue == null) tempValue = "";
						else
							tempValue = tempValue.Trim();
						myLog.debug("SyncCCM2TD(): Old Status - " + tempValue +", New Status - "+tempTDValue);
						// The trimmed values are compared, but the mapped state is set as it
						// stands.
						if(tempTDValue.CompareTo(tempValue) != 0)
						{
							myLog.debug("SyncCCM2TD(): Old and New values are not equal");
							mybug.Status = szcsRetValue;
							myIBug.Post();
							myIBug.Refresh();
						}
						else
						{
							myLog.debug("                  No modification done because the TD Defect is already in " + szcsRetValue + " state.");
						}
					}
					else
					{
						myLog.debug("                  No modification done because there is no mapped TD Defect state for CR state " + szcsValue);
						// Since there is no mapping for the CR state, we will just
						// leave it alone and not cause the CR to remain unsynched forever.
					}
					return;
				}
				else //sync general cs attributes here
				{
					//get attribute name
					Object szcsAttrName = WorkerInfo.attributemap[szfield];
					//get value
					string szcsValue = (string)WorkerInfo.CSModifiedTable[szcsAttrName];
					string szcsType = (string)WorkerInfo.CsCrAttrTypeTable[szcsAttrName];
					if (szcsAttrName != null)
					{	
						myLog.info("SyncCCM2TD(): QC Field '" + szfield + "' is mapped to RC attribute '" 
							+ (string)szcsAttrName +"'");
					}
					else
					{
						myLog.info("SyncCCM2TD(): QC Field '" + szfield + "' is not mapped to a RC attribute.");
					}
					if (szcsType != null && szcsType == "CCM_DATE")
					{
						myLog.debug("SyncCCM2TD(): Attribute type is Date");
						if (szcsValue != null && szcsValue.Length > 0)
						{
							DateTime szTime = converCrModifyTimeNumberToDateTime (szcsValue);
							szcsValue = szTime.ToString();
						}
					}
					if (szbugvalue != null)
					{
						myLog.debug("SyncCCM2TD(): Bug Value = " + szbugvalue);
					}
					else
					{
						myLog.debug("SyncCCM2TD(): Bug Value = null");
					}
					if (szcsValue != null)
					{
						myLog.debug("SyncCCM2TD(): CR Value = "+ szcsValue);
					}
					else
					{
						myLog.debug("SyncCCM2TD(): CR Value = null");
					}

					// Two empty values count as equal, and an empty defect value beside a CR value
					// counts as different; otherwise the normalized, trimmed values go through
					// compareFieldValues.
					bool isValuesDiffer = false;
					if (szbugvalue == null || szbugvalue.Length <= 0)
					{
						if (szcsValue == null || szcsValue.Length <= 0)
						{
							myLog.info("                  No update because both Defect field and CR attribute value are empty.");
						}
						else
						{
							myLog.debug("SyncCCM2TD(): Bug value is null but CR value is not. Treat as not equal.");
							isValuesDiffer = true;
						}
					}
					else
					{
						string myCMString;
						// transition_log goes through fixTransitionLog; other attributes only lose
						// carriage returns.
						if((string)szcsAttrName == "transition_log")
							{
                                myCMString = fixTransitionLog(szcsValue);
                            myLog.debug("SyncCCM2TD(): back slash removed. Original value of CS attribute-");
                            myLog.debug(szcsValue);
                            myLog.debug("SyncCCM2TD(): End printing CS attribute value");
							}
							else
							{
								myCMString = remove_BackSlash_r(szcsValue);
							}
						string myTDString = szbugvalue;

						myTDString = myTDString.Trim();
						myCMString = myCMString.Trim();
						myLog.debug("SyncCCM2TD(): Compare CR value = " + myCMString);
						myLog.debug("SyncCCM2TD(): Compare Bug value = " + myTDString);

                        if (compareFieldValues(myTDString, myCMString, szfield, myLog))
							{
							myLog.debug("                  TD Bug field value is already the same as CR attribute value.");
						}
						else
						{
							myLog.debug("SyncCCM2TD(): CR and Bug values are not equal");
							isValuesDiffer = true;
						}
					}// end operation on differed values
					if (isValuesDiffer)
					{
						//update td
						myLog.debug("                  copying value from cr attr to td field");
						// For CCM_DATE, szcsValue already holds DateTime text from the conversion
						// above. It is written as a DateTime, or null, when the defect field
						// currently holds a DateTime; otherwise as "yyyy-MM-dd HH:mm:ss" text, or
						// as empty text when the CR has no date.
						if (szcsType != null && szcsType == "CCM_DATE")
						{
							System.Nullable<DateTime> CRdate;
							if(szcsValue != null && szcsValue.Length > 0)
							{
								CRdate = System.DateTime.Parse(szcsValue);
							}
							else
							{
								CRdate = null;
							}
							Object tempDate = mybug.get_Field(szfield);
							//the defect date field may be of DateTime or string type
							if (tempDate is System.DateTime)
							{
								mybug.set_Field(szfield, CRdate);
							}
							else if(CRdate.HasValue )
							{
								System.DateTime tempTime = System.DateTime.Parse(szcsValue);
								mybug.set_Field(szfield, convertDateTimeToString(tempTime, myLog));
							}
							else
							{
								mybug.set_Field(szfield, "");
							}
						}
						else
						{
                            //BG_DETECTED_IN_REL and BG_TARGET_REL can not be set using the release name. 
                            //Must use the release id.
                            Object tempOject = mybug.get_Field(szfield);
                            if (szfield.CompareTo("BG_DETECTED_IN_REL") == 0 ||  szfield.CompareTo("BG_TARGET_REL") == 0 )
                            {
                                string valBeforeChange="";
                                string szvalue="";
                                bool isLocked = false;
                                if (tempOject != null)
                                {
                                    Release myTDRelease = (Release)tempOject;
                                    valBeforeChange = myTDRelease.Name;
                                    isLocked = myTDRelease.IsLocked;
                                }
                                // A locked release on the defect is left alone with a warning.
                                // Otherwise the CR value is matched by exact release name and the
                                // release ID is written, and an empty CR value clears the field.
                                if (!isLocked)
                                {
                                    if (szcsValue!=null && szcsValue.Length>0)
                                    {
                                        string tmpCsVal = szcsValue;
                                        tmpCsVal = tmpCsVal.Trim();
                                        string tmpTdVal = valBeforeChange;
                                        tmpTdVal = tmpTdVal.Trim();
                                        if (tmpCsVal.CompareTo(tmpTdVal) != 0)
                                        {
                                            Release tempRel;
                                            //if the release can not be found, sync is disabled with an error message
                                            tempRel = getRelease(szcsValue, WorkerInfo, myLog);
                                            if (tempRel != null)
                                            {
                                                szvalue = tempRel.ID.ToString();
                                                mybug.set_Field(szfield, szvalue);
                                            }
                                            else
                                            {
                                                string myError="Can't set value of field '" + szfield + "' to '" + szcsValue + "' for bug " 
                                                                                + mybug.ID.ToString() + ". The field requires a matched value from "
                                                                                +  "the corresponding list. Sync will be disabled for CR " + crnumber + "-Bug " + mybug.ID.ToString()
                                                                                + ". You must fix this problem by ensuring the values for the field are identical in "
                                                                                + "Quality Center and Change, then edit the link by checking the 'Is Fixed' checkbox to "
                                                                                + "re-enable the sync.";
                                                WriteToDisabledSyncItemXml(crnumber, mybug.ID.ToString(),
                                                        myError, szfield);
                                                specialErrCount++;
                                                this.hasError = true;
                                                errCount++;
                                                myLog.error(myError);

                                                // Returning here skips Post, so nothing is saved for
                                                // this field.
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            myLog.info("Existing value of field " + szfield + " for bug " + mybug.ID.ToString() + " is same as old value "
                                                + szcsValue);
                                        }
                                    }
                                    else
                                    {
                                        myLog.info("Setting value of field " + szfield + " to null or empty for bug " + mybug.ID.ToString());
                                        mybug.set_Field(szfield, null );
                                    }

                                }
                                else
                                {
                                    myLog.warning("Can't set value of field " + szfield + " for bug " + mybug.ID.ToString()
                                                    + "The field " + szfield + " is currently locked. ");
                                }
                            }
                            else
                            {
                                mybug.set_Field(szfield,szcsValue);
                            }
						}
						// Post saves the changed field, and Refresh reloads the defect before the
						// next field is read from it.
						mybug.Post();
						mybug.Refresh();
						myLog.info("                  copy attribute value from CR to Defect succeed.");
					}

					//remove the error from xml
                    XmlNode errorItem = GetDisabledSyncItem(crnumber, mybug.ID.ToString());
                    // This runs whether or not a value was copied, so a field found equal also
                    // clears its Error entry.
                    if (errorItem != null)
                    {
                        RemoveErrorAttributeFromXml(errorItem, szfield, myKey);
                    }
				}
				
			}
			catch(Exception e)
			{
                /*
                 * If we reach this point it's very likely due to putting illegal values into certain fields
                 * so we need to disable sync on the problem, add the problem to the list of SYNC disabled issues
                 * and generate a special error msg.
                 * */
                int rObj = 0;
                // Only the HRESULT tested below also writes a disabled-sync entry and raises
                // specialErrCount; every exception here sets hasError and raises errCount.
                rObj = Marshal.GetHRForException(e);
                if (rObj.Equals(-2147220481))
                {
                    string errMsg = "Error: Unable to set value for the field " + szfield + ". The field requires a matched value from "
                                                    + "the corresponding list. Sync will be disabled for CR " + crnumber + "-Bug " + mybug.ID.ToString()
                                                    + ". You must fix this problem by ensuring the values for the field are identical in "
                                                    + "Quality Center and Change, then edit the link by checking the 'Is Fixed' checkbox to "
                                                    + "re-enable the sync.";
                    myLog.error(errMsg);
                    WriteToDisabledSyncItemXml(crnumber, mybug.ID.ToString(),
                        errMsg, szfield);
                    specialErrCount++;
                }
                myLog.error(e.ToString());
                this.hasError = true;
                errCount++;
			}
		}

        /// <summary>
        /// Reverse lookups in attributemap: each returns the first defect field whose mapped CR
        /// attribute has the given name, or an empty string. Hashtable order is not fixed, so when
        /// two fields map to one attribute, either may be returned.
        /// </summary>
        public string GetDBName(WorkerFormatter WorkerInfo)
        {
            string retValue = "";
            foreach (DictionaryEntry de in WorkerInfo.attributemap)
            {
                if (de.Value.ToString() == "cmdb_name")
                {
                    retValue = de.Key.ToString();
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// The field that receives the CR number in CreateCR; an empty result means the defect
        /// keeps no CR number.
        /// </summary>
        public string GetCRFieldName(WorkerFormatter WorkerInfo)
        {
            string retValue = "";
            foreach (DictionaryEntry de in WorkerInfo.attributemap)
            {
                if (de.Value.ToString() == "problem_number")
                {
                    retValue = de.Key.ToString();
                    break;
				}
            }
            return retValue;
        }

		public string GetLastSyncDateFieldName(WorkerFormatter WorkerInfo)
        {
            string retValue = "";
            foreach (DictionaryEntry de in WorkerInfo.attributemap)
            {
                if (de.Value.ToString() == "last_sync_Date_td")
                {
                    retValue = de.Key.ToString();
                    break;
                }
            }
            return retValue;
        }
		public string GetLastSyncTimeFieldName(WorkerFormatter WorkerInfo)
        {
            string retValue = "";
            foreach (DictionaryEntry de in WorkerInfo.attributemap)
            {
                if (de.Value.ToString() == "last_sync_time_td")
                {
                    retValue = de.Key.ToString();
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Lists CRs that match the custom CS query and have no td_problem, i.e. are not yet
        /// linked, as a table from problem number to modify_time. Returns an empty table when the
        /// custom query is off or the query fails.
        /// </summary>
        public System.Collections.Hashtable getNewCRs(string lastSyncTime1, WorkerFormatter Linkinfo, Logger myLog)
        {
            Hashtable retlist;
            retlist = new Hashtable();
            if (Linkinfo.CSCustomQueryState == false)
            {
				/* If the custom query is not enabled, an empty list is returned.
				 * This is used for reverse sync where 'NEW CR' creation does not exist.
				 */
                return retlist;
            }
            myLog.debug("getNewCRs:");
            // The not has_attr clause keeps CRs already linked to a defect out of the result.
            string szcustomquery = Linkinfo.CSCustomQuery + " and ( not has_attr('td_problem'))";
            myLog.info("CR query = "+szcustomquery);

            CSLIBLib.csQueryData thequery_object = null;
            CSLIBLib.csObjectVector thevector_object = null;

            try
            {
                thequery_object = Linkinfo.csapi.get_QueryStringData(
                    Linkinfo.theUser,
                    changeReportName,
                    szcustomquery,
                    "problem_number|modify_time");

                if (thequery_object != null)
                {
					int ndatasize = thequery_object.DataSize;
				
					myLog.info("cs query for new CRs size is "+ndatasize);
                    
                    for (short i = 0; i < ndatasize; i++)
                    {
                        thevector_object = thequery_object.get_DataObject(i);
                        short nattributes = thevector_object.DataSize;
						myLog.debug("The CR vector has " + nattributes + " attributes");

						string szcrvalue = ((IcsObjectData)
							thevector_object.get_DataObjectbyName("problem_number")
							).Value;
						myLog.debug(
							((IcsObjectData)
							thevector_object.get_DataObjectbyName("problem_number")
							).Value+
							"\t"+((IcsObjectData)
							thevector_object.get_DataObject(1)
							).Value);
						retlist[szcrvalue] = ((IcsObjectData)
							thevector_object.get_DataObjectbyName("modify_time")).Value;
						
						Marshal.ReleaseComObject(thevector_object);
						thevector_object = null;
                    }
					myLog.debug("end of new CR query result");

				}
                else
				{
					myLog.info("CR query return null");
				}
              				
				if (thequery_object != null)
				{

						_ = thequery_object.CleanUp;
						Marshal.ReleaseComObject(thequery_object);
						thequery_object = null;

				}
            }
            catch(Exception e)
            {
				myLog.error(e.ToString());
            }
            finally
			{
				if (thequery_object != null)
				{	

						_ = thequery_object.CleanUp;
						Marshal.ReleaseComObject(thequery_object);
						thequery_object = null;

				}
			}
			return retlist;
        }

        /// <summary>
        /// Returns linked CRs whose modify_time is at or after the last sync time, as
        /// problem_number mapped to td_problem. Values are read at positions 0 and 2, so they rely
        /// on the reply keeping the order problem_number|modify_time|td_problem. An empty last sync
        /// time gives an empty table without a query.
        /// </summary>
        public System.Collections.Hashtable getModifiedCRsAfterLastSyncTime(string lastSyncTime, WorkerFormatter Linkinfo, Logger myLog)
        {
            myLog.debug("getModifiedCRsAfterLastSyncTime:");
            Hashtable retlist;
            retlist = new Hashtable();
            if (lastSyncTime != null && lastSyncTime.Length > 0)
            {
                // The stored "yyyy-MM-dd HH:mm:ss" time is reformatted with the CS query pattern
                // before it goes into time('...').
                string strTime = convertTimeStringForCmQuery(lastSyncTime);
                string szcmquery = "cvtype='problem' and has_attr('td_problem') and modify_time >= time('" + strTime + "')";
                myLog.info("CR query = " + szcmquery);
                CSLIBLib.csQueryData thequery_object = null;
                CSLIBLib.csObjectVector thevector_object = null;

                try
                {
                    thequery_object = Linkinfo.csapi.get_QueryStringData(
                        Linkinfo.theUser,
                        changeReportName,
                        szcmquery,
                        "problem_number|modify_time|td_problem");
                    if (thequery_object != null)
                    {
                        int ndatasize = thequery_object.DataSize;

						myLog.info("cs query for sync result size is " + ndatasize);

                        for (short i = 0; i < ndatasize; i++)
                        {
                            thevector_object = thequery_object.get_DataObject(i);

                            short nattributes = thevector_object.DataSize;
							myLog.debug("The CR vector has " + nattributes + " attributes");
							string szcrvalue = ((IcsObjectData)	thevector_object.get_DataObject(0)).Value;
							myLog.debug(
								((IcsObjectData)	thevector_object.get_DataObject(0)).Value+
								"\t"+((IcsObjectData)	thevector_object.get_DataObject(1)).Value);
							retlist[szcrvalue]= ((IcsObjectData)
								thevector_object.get_DataObject(2)).Value;
							Marshal.ReleaseComObject(thevector_object);
							thevector_object = null;
                        }
						myLog.debug("end of sync CR query result");
                    }
                    else
					{
						myLog.info("CR query return null");
					}

					if (thequery_object != null)
					{
						_ = thequery_object.CleanUp;
						Marshal.ReleaseComObject(thequery_object);
						thequery_object = null;

					}
                }
                catch(Exception e)
                {
				    myLog.error(e.ToString());
                }
                finally
				{
					if (thequery_object != null)
					{
						
							_ = thequery_object.CleanUp;
							Marshal.ReleaseComObject(thequery_object);
							thequery_object = null;

					}
				}
            }
            else
			{
                myLog.info("No last sync time available");
				myLog.info("We will NOT query modified CRs for sync process.");
            }
			return retlist;
        }

        /// <summary>
        /// Looks up the RELEASES row whose REL_ID is the field's integer value and returns the
        /// column named after the defect field. With several rows the last one wins; with none, or
        /// on an error, null is returned.
        /// </summary>
        public string SpecialActionFor_Release_And_Target_Release(TDAPIOLELib.Bug mybug, string szfield,Logger myLog,WorkerFormatter WorkerInfo)
        {
	        string szReturnValue=null;

	        string szvalue="";
		    try
		    {
		        // The value is cast to int first, so the Int32 branch below is taken; a value that
		        // is not an int throws and is logged.
		        Object vts = (int)mybug.get_Field(szfield);

		        if (vts is System.Int32)
		        {
			        szvalue = ((int)vts).ToString();
			        myLog.debug("TD field  "+szfield+ " is Int32 " + szvalue);
		        }
		        else
		        {
		            szvalue = System.Convert.ToString(vts);
		            myLog.info("TD field " + szfield + szvalue);
		        }
		    }	
		    catch(Exception e)
		    {
			    myLog.info("Exception while getting   " +e.Message+ szfield);
		    }
		    string release = "SELECT * FROM RELEASES where REL_ID=" + szvalue;
		    myLog.info("Release Table Query   " + release);

		    TDAPIOLELib.Command cmd;
		    TDAPIOLELib.Recordset myrst;
		    try
		    {
			    cmd = (TDAPIOLELib.Command)(WorkerInfo.td).Command;
			    cmd.CommandText = release;
			    myrst = (TDAPIOLELib.Recordset)cmd.Execute();
				Marshal.ReleaseComObject(cmd);
				cmd = null;
			    if(myrst.RecordCount >= 1  )
		        {
		            myrst.First();
		            while(myrst.Position < myrst.RecordCount)
		            {
			            string szFillerLeft1 =szfield;

			            string szFillerRight1 = (string)myrst.get_FieldValue(szFillerLeft1);

			            szReturnValue=szFillerRight1;
			            myLog.info(LogIndentLong +szfield+szFillerRight1);

			            myrst.Next();
		            }
		        }
		    }
		    catch(Exception e)
		    {
			    myLog.error(e.ToString());
		    }
		    myLog.info("SpecialActionFor_Release_And_Target_Release  " + szReturnValue);
		    return szReturnValue;
        }

        /// <summary>
        /// The release with that name from the connection's release factory, or null.
        /// </summary>
        public Release getRelease(string name, WorkerFormatter WorkerInfo, Logger myLog)
        {
            // Scans every release (empty filter) and compares names exactly and case-sensitively;
            // the first match wins.
            TDAPIOLELib.ReleaseFactory releaseFactory = (TDAPIOLELib.ReleaseFactory)WorkerInfo.td.ReleaseFactory;
            foreach (Release release in releaseFactory.NewList(""))
            {
                if (release.Name == name)
                {
                    return release;
                }
            }
            myLog.debug("No release named " + name);
            return null;
        }

        /// <summary>
        /// crList is keyed by problem number, as getModifiedCRsAfterLastSyncTime returns it, so a
        /// CR found there is always synced. A defect changed exactly at the last sync time is not
        /// skipped, because the comparison is strict.
        /// </summary>
        public bool noChangeOnBothDefectAndCR(string lastSyncTime,Hashtable crList, TDAPIOLELib.Bug mybug,string csproblem, Logger myLog)
        {
			bool skiptSyncFor2ndTime = false;
			string bugAndCrInfo = mybug.ID.ToString();
			// Skips a pair only when a last sync time exists, the CR is not in the modified list,
			// and the defect's BG_VTS is earlier; BG_VTS is read in the forms SyncDefect reads.
			if (lastSyncTime != null && lastSyncTime.Length > 0
				&& !crList.ContainsKey(csproblem))
			{
                object vts = mybug.get_Field("BG_VTS");
                DateTime defectVTS = vts is System.DateTime ? (System.DateTime)vts : vts is System.Int32
                    ? DateTimeOffset.FromUnixTimeSeconds((int)vts).LocalDateTime : convertStringToDateTime((string)vts);
				myLog.debug("Bug " + bugAndCrInfo + " modify time = " 
					+ defectVTS.ToString());
                System.DateTime lastSyncTimeDT = convertStringToDateTime(lastSyncTime);
				myLog.debug("last modify time = " + lastSyncTimeDT.ToString());
				if (defectVTS < lastSyncTimeDT)
				{
					myLog.info("      No modification on Defect and CR after last sync time.  Skip sync...");
					skiptSyncFor2ndTime = true;
				}
			}
			return skiptSyncFor2ndTime;
		}

		/// <summary>
		/// Parses the stored time and formats it with the CS query pattern from TdCsSetting, using
		/// the invariant culture and falling back to the current culture if that throws.
		/// </summary>
		public string convertTimeStringForCmQuery(string tString)//convert time to strings for comparison
		{
			//for cs query time string
			System.DateTime odt = convertStringToDateTime(tString);

			TdCsSetting tdcsSetting = new TdCsSetting();
			string szoutput = "";
			string szpattern = tdcsSetting.getCSQueryTimePattern();
			bool bError = false;
			try
			{
				szoutput = odt.ToString(szpattern, CultureInfo.InvariantCulture);
			}
			catch(Exception)
			{
				bError = true;
			}
			
			if(bError)
			{
				szoutput = odt.ToString(szpattern);
			}
			
			return szoutput;
		
		}

		//result is like "2005-05-11 02:21:38"
		public string convertDateTimeToString(DateTime t, Logger myLog)
		{
			// Month, day, hour, minute and second are padded to two digits with a 24-hour clock;
			// for example, 9 h 5 min 3 s gives "09:05:03". This is the fixed layout
			// convertStringToDateTime reads back, so the two must change together.
			string szyear, szmon, szday, szhour, szmin, szsec;
			int theyear;
			int themonth;
			int theday;
			int thehour;
			int themin;
			int thesec;
			string szspace="-";
			string szcolon=":";
			string szResult;
			theyear = t.Year;
			themonth = t.Month;
			theday = t.Day;
			thehour = t.Hour;
			themin = t.Minute;
			thesec = t.Second;
			szyear = theyear.ToString();
			szmon = themonth.ToString();
			szday = theday.ToString();
			szhour = thehour.ToString();
			szmin = themin.ToString();
			szsec = thesec.ToString();
			if(szmon.Length == 1)
				szmon = "0"+szmon;
			if(szday.Length == 1)
				szday = "0"+szday;
			if(szhour.Length == 1)
				szhour = "0"+szhour;
			if(szmin.Length == 1)
				szmin = "0"+szmin;
			if(szsec.Length == 1)
				szsec = "0"+szsec;
			szResult = szyear+szspace+szmon+szspace+szday+" "+szhour+szcolon+szmin+szcolon+szsec;
			myLog.debug("convertDateTimeToString("+t.ToLongDateString()+" "+t.ToLongTimeString()+")="+szResult);
			return szResult;
		}

		/// <summary>
		/// Reads fields at fixed offsets: year 0-3, month 5-6, day 8-9, hour 11-12, minute 14-15,
		/// second 17-18. The separators are not checked, and a string shorter than 19 chars throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public DateTime convertStringToDateTime(string tString)
		{
			int TDyear = Int32.Parse(tString.Substring(0,4));
			int TDmonth = Int32.Parse(tString.Substring(5,2));
			int TDday = Int32.Parse(tString.Substring(8,2));
			int TDhour = Int32.Parse(tString.Substring(11,2));
			int TDmin = Int32.Parse(tString.Substring(14,2));
			int TDsec = Int32.Parse(tString.Substring(17,2));
			DateTime TDClock = new System.DateTime(TDyear,TDmonth,TDday,TDhour,TDmin,TDsec);
			return TDClock;
		}

		/// <summary>
		/// CR modify times are milliseconds since 1970, and the last three digits are dropped to
		/// get whole seconds; for example, "1000000000123" gives 1000000000 s. Seconds times
		/// 10,000,000 give 100-ns ticks, and 116444736000000000 is the tick count from the FILETIME
		/// epoch to 1970, so FromFileTime returns local time. A string of three chars or fewer
		/// throws.
		/// </summary>
		public DateTime converCrModifyTimeNumberToDateTime(string crModifyTimeString)
		{
		    int j = crModifyTimeString.Length;
			j -= 3;
			string crTimeStamp1 = crModifyTimeString.Substring(0,j);

			long seconds = long.Parse(crTimeStamp1, NumberStyles.Number);

			long cstime = (10000000 * seconds)+
				116444736000000000;

			DateTime result = DateTime.FromFileTime(cstime);
            return result;
		}

		/// <summary>
		/// Inverse of the method above: FILETIME ticks minus the same offset, divided by 10,000,
		/// give milliseconds since 1970; ToFileTime first moves a local time to UTC.
		/// </summary>
		public string convertDateTimeToCrModifyTimeNumber(System.DateTime t)
		{
			long result = t.ToFileTime();
			result = (result - 116444736000000000)/10000;
			return result.ToString();
		}

        /// <summary>
        /// Reads LastSyncTimes\&lt;linkName&gt;.txt under appPath, laid out as
        /// "StartTime:&lt;t&gt;", CRLF, "FinishTime:&lt;t&gt;", CRLF. The text after "FinishTime:"
        /// (11 chars) up to the next CRLF is returned, and a value with no CRLF after it gives "".
        /// A missing, unreadable, empty or one-byte file gives "". Without the marker, the file's
        /// first line is returned.
        /// </summary>
        public string getLastSyncFinishTime(string appPath, string linkName)
        {
            string filename = linkName;
            filename += ".txt";

            String fullpath = appPath + Path.DirectorySeparatorChar + "LastSyncTimes" + Path.DirectorySeparatorChar + filename;
            string szreturn = "";

            if (File.Exists(fullpath))
            {
                System.IO.FileInfo myInfo = new System.IO.FileInfo(fullpath);
                if (myInfo.Length > 1)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fullpath))
                        {
                            string s1 = sr.ReadToEnd();
                            if (s1 != null && s1.Length > 0)
                            {
                                szreturn = s1;
                            }
                            sr.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            int istart = szreturn.IndexOf("FinishTime:");
            int iendindex = -1;
            if (istart >= 0)
            {
                szreturn = szreturn.Substring(istart + 11);//the length
                iendindex = szreturn.IndexOf("\r\n");
                if (iendindex > 0)
                {
                    szreturn = szreturn.Substring(0, iendindex);
                }
                else
                {
                    szreturn = "";
                }
            }

            iendindex = szreturn.IndexOf("\r\n");
            if (iendindex > 0)
            {
                szreturn = szreturn.Substring(0, iendindex);
            }
            return szreturn;
        }
        /// <summary>
        /// Same parsing as the overload above, with the file named after WorkerInfo.ProcessName
        /// minus its extension, so "Link1.exe" reads Link1.txt; read errors are logged.
        /// </summary>
        public string getLastSyncFinishTime(string appPath, WorkerFormatter WorkerInfo, Logger myLog)
        {
            myLog.debug("getLastSyncFinishTime: WorkerInfo.ProcessName=" + WorkerInfo.ProcessName);
            string filename = Path.GetFileNameWithoutExtension(WorkerInfo.ProcessName);
            myLog.debug(filename);
            filename += ".txt";

            String fullpath = appPath + Path.DirectorySeparatorChar + "LastSyncTimes" + Path.DirectorySeparatorChar + filename;
            myLog.debug(fullpath);
            string szreturn = "";

            if (File.Exists(fullpath))
            {
                System.IO.FileInfo myInfo = new System.IO.FileInfo(fullpath);
                if (myInfo.Length > 1)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fullpath))
                        {
                            string s1 = sr.ReadToEnd();
                            if (s1 != null && s1.Length > 0)
                            {
                                szreturn = s1;
                            }
                            sr.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        myLog.error("getLastSyncFinishTime: " + e.ToString());
                    }
                }
            }
            int istart = szreturn.IndexOf("FinishTime:");
            int iendindex = -1;
            if (istart >= 0)
            {
                szreturn = szreturn.Substring(istart + 11);//the length
                iendindex = szreturn.IndexOf("\r\n");
                if (iendindex > 0)
                {
                    szreturn = szreturn.Substring(0,iendindex);
                }
                else
                {
                    szreturn = "";
                }
            }
            iendindex =szreturn.IndexOf("\r\n");
            if (iendindex > 0)
            {
                szreturn = szreturn.Substring(0, iendindex);
            }
            return szreturn;
        }
        /// <summary>
        /// Counterpart for the 10-char "StartTime:" marker, with the same rules.
        /// </summary>
        public string getLastSyncStartTime(string appPath, string linkName)
        {
            string filename = linkName;
            filename += ".txt";

            String fullpath = appPath + Path.DirectorySeparatorChar + "LastSyncTimes" + Path.DirectorySeparatorChar + filename;
            string szreturn = "";

            if (File.Exists(fullpath))
            {
                System.IO.FileInfo myInfo = new System.IO.FileInfo(fullpath);
                if (myInfo.Length > 1)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fullpath))
                        {
                            string s1 = sr.ReadToEnd();
                            if (s1 != null && s1.Length > 0)
                            {
                                szreturn = s1;
                            }
                            sr.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            int istart = szreturn.IndexOf("StartTime:");
            int iendindex = -1;
            if (istart >= 0)
            {
                szreturn = szreturn.Substring(istart + 10);//the length
                iendindex = szreturn.IndexOf("\r\n");
                if (iendindex > 0)
                {
                    szreturn = szreturn.Substring(0, iendindex);
                }
                else
                {
                    szreturn = "";
                }
            }

            iendindex = szreturn.IndexOf("\r\n");
            if (iendindex > 0)
            {
                szreturn = szreturn.Substring(0, iendindex);
            }
            return szreturn;
        }

        /// <summary>
        /// Counterpart of the ProcessName overload for the start time.
        /// </summary>
        public string getLastSyncStartTime(string appPath, WorkerFormatter WorkerInfo, Logger myLog)
        {
            myLog.debug("getLastSyncStartTime: WorkerInfo.ProcessName=" + WorkerInfo.ProcessName);

            string filename = Path.GetFileNameWithoutExtension(WorkerInfo.ProcessName);
            myLog.debug(filename);
            filename += ".txt";

            String fullpath = appPath + Path.DirectorySeparatorChar + "LastSyncTimes" + Path.DirectorySeparatorChar + filename;
            myLog.debug(fullpath);

            string szreturn = "";

            if (File.Exists(fullpath))
            {
                System.IO.FileInfo myInfo = new System.IO.FileInfo(fullpath);
                if (myInfo.Length > 1)
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(fullpath))
                        {
                            string s1 = sr.ReadToEnd();
                            if (s1 != null && s1.Length > 0)
                            {
                                szreturn = s1;
                            }
                            sr.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        myLog.error("getLastSyncStartTime: " + e.ToString());
                    }
                }
            }
            int istart = szreturn.IndexOf("StartTime:");
            int iendindex = -1;
            if (istart >= 0)
            {
                szreturn = szreturn.Substring(istart + 10);//the length
                iendindex = szreturn.IndexOf("\r\n");
                if (iendindex > 0)
                {
                    szreturn = szreturn.Substring(0, iendindex);
                }
                else
                {
                    szreturn = "";
                }
            }
            iendindex = szreturn.IndexOf("\r\n");
            if (iendindex > 0)
            {
                szreturn = szreturn.Substring(0, iendindex);
            }
            return szreturn;
        }

		/// <summary>
		/// Rewrites the whole file with the current start time kept and the new finish time added,
		/// so the start time must be read before the file is overwritten. Nothing is written while
		/// hasError is set, so the next run still looks back to the older finish time.
		/// </summary>
		public void setLastSyncFinishTime(string appPath, WorkerFormatter WorkerInfo ,string thisSyncTime, Logger myLog)
		{
			if (!hasError)
			{
				myLog.debug("setLastSyncFinishTime: WorkerInfo.ProcessName=" + WorkerInfo.ProcessName);

				string filename = Path.GetFileNameWithoutExtension(WorkerInfo.ProcessName);
				myLog.debug(filename);
				filename += ".txt";

				String dir = appPath + Path.DirectorySeparatorChar + "LastSyncTimes";
				String fullpath = dir + Path.DirectorySeparatorChar + filename;

				thisSyncTime = "FinishTime:" + thisSyncTime;

				string lastSyncStartTime = getLastSyncStartTime(appPath, WorkerInfo, myLog);
				lastSyncStartTime = "StartTime:" + lastSyncStartTime;

				try
				{
					if (!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					using (StreamWriter sw = new StreamWriter(fullpath, false))
					{
						sw.Write(lastSyncStartTime + "\r\n" + thisSyncTime + "\r\n");
						sw.Close();
					}
					myLog.info("Update the last sync finish time : " + thisSyncTime);
					myLog.info("");
				}
				catch (Exception e)
				{
					myLog.error("setLastSyncFinishTime: " + e.ToString());
				}
			}
			else
			{
				myLog.info("Last sync finish time is not updated.");
			}
		}

		/// <summary>
		/// Mirror of setLastSyncFinishTime that keeps the finish time and replaces the start time;
		/// it writes even when hasError is set.
		/// </summary>
		public void setLastSyncStartTime(string appPath, WorkerFormatter WorkerInfo, string thisSyncTime, Logger myLog)
		{
			myLog.debug("setLastSyncStartTime: WorkerInfo.ProcessName=" + WorkerInfo.ProcessName);

			string filename = Path.GetFileNameWithoutExtension(WorkerInfo.ProcessName);
			myLog.debug(filename);
			filename += ".txt";

			String dir = appPath + Path.DirectorySeparatorChar + "LastSyncTimes";
			String fullpath = dir + Path.DirectorySeparatorChar + filename;

			thisSyncTime = "StartTime:" + thisSyncTime;

			string lastSyncFinishTime = getLastSyncFinishTime(appPath, WorkerInfo, myLog);
			lastSyncFinishTime = "FinishTime:" + lastSyncFinishTime;

			try
			{
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				using (StreamWriter sw = new StreamWriter(fullpath, false))
				{
					sw.Write(thisSyncTime + "\r\n" + lastSyncFinishTime + "\r\n");
					sw.Close();
				}
				myLog.info("Update the last sync start time : " + thisSyncTime);
				myLog.info("");
			}
			catch (Exception e)
			{
				myLog.error("setLastSyncStartTime: " + e.ToString());
			}
		}

		/// <summary>
		/// Builds the defect SQL. With a last sync time, it selects BG_VTS at or after that time,
		/// formatted by the TdCsSetting TD pattern in the invariant culture, plus the custom
		/// condition when one is set. Without a last sync time, it uses only the custom condition,
		/// or returns an empty string when there is none.
		/// </summary>
		public string getSyncQuery(string lastSyncTime, WorkerFormatter Linkinfo, Logger myLog)
        {
            string q = "";
            if(lastSyncTime!=null && lastSyncTime.Length>0)
            {
                System.DateTime lastTime =convertStringToDateTime(lastSyncTime);
                TdCsSetting tdcsSetting = new TdCsSetting();
                myLog.debug(tdcsSetting.getTDQueryTimePattern());

                if (Linkinfo.TDcustomQuery != null && Linkinfo.TDcustomQuery != "")
                {
                    q = "SELECT * FROM BUG WHERE BG_VTS >= '" + lastTime.ToString(tdcsSetting.getTDQueryTimePattern(), CultureInfo.InvariantCulture) + "' AND " + Linkinfo.TDcustomQuery;
                }
                else
                {
                    q = "SELECT * FROM BUG WHERE BG_VTS >= '" + lastTime.ToString(tdcsSetting.getTDQueryTimePattern(), CultureInfo.InvariantCulture) + "'";
                }
                tdcsSetting = null;
                myLog.info("Query for Quality Center Defect = " + q);
            }
            else
            {
                if (Linkinfo.TDcustomQuery != null && Linkinfo.TDcustomQuery != "")
                {
                    q = "SELECT * FROM BUG WHERE " + Linkinfo.TDcustomQuery;
                    myLog.info("No last sync time available.");
                    myLog.info("Query for Quality Center Defect = " + q);
                }
                else
                {
                    myLog.info("Query all Quality Center Defects, because there is not last sync time available.");
                }
            }
            return q;
        }

        /// <summary>
        /// Returns the value as text when it parses as a positive Int16, and null otherwise: "15"
        /// gives "15", while "0", "-5", "abc" and "40000" (above 32767) give null.
        /// </summary>
        public string convertValidStringForSyncInterval(string szValue)
        {
            string returnValue=null;
            try
            {
                if (szValue != null && szValue.Length > 0)
                {
                    Int16 testvalue = System.Convert.ToInt16(szValue);
                    if (testvalue > 0)
                        returnValue = testvalue.ToString();
                }
            }
            catch
            {
            }
            return returnValue;
        }

		/// <summary>
		/// Sets the CR's modify_time to the current time in milliseconds since 1970, so a later
		/// query for CRs modified since the last sync finds this CR again.
		/// </summary>
		public void updateModifyTimeToForceResync(string crNumber, WorkerFormatter WorkerInfo, Logger myLog)
		{
			DateTime cstime = System.DateTime.Now;
			string cstimestr1 = convertDateTimeToCrModifyTimeNumber(cstime);
			updateCRAttribute(crNumber, "modify_time",
                cstimestr1, WorkerInfo, myLog);
		}

		public bool IsThisStringValidForSyncInterval(string szValue)
        {
            bool returnValue=false;
            if ( convertValidStringForSyncInterval(szValue) != null) 
                returnValue=true;
            return returnValue;
        }


		#region XML stuff
		
		
		/// <summary>
		/// Finds the Problem element whose ID is "&lt;CR&gt;_&lt;bug&gt;"; for example, CR "123"
		/// and bug "45" give "123_45". Returns null when there is none or no document is loaded.
		/// The IDs are placed in the XPath inside double quotes.
		/// </summary>
		private XmlNode GetDisabledSyncItem(string crId, string bugId)
		{
			if (xmlDoc != null)
			{
				string strKey = crId + "_" + bugId;
				string strXPath = "//Problem[@ID=\"" + strKey + "\"]";
				
				XmlNode errorItem = xmlDoc.SelectSingleNode(strXPath);
				if (errorItem != null)
				{
					return errorItem;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Finds the Error child with the given Attribute under the Problem with problemId; the
		/// path starts with //, so it is evaluated from the root of the tree that node belongs to.
		/// </summary>
		private XmlNode GetErrorAttributeNode(XmlNode node, string attrName, string problemId)
		{
			if (node != null)
			{
				string strXPath = "//Problem[@ID=\"" + problemId + 
					"\"]/Error[@Attribute=\"" + attrName + "\"]";
				XmlNode errorAttribute = node.SelectSingleNode(strXPath);
				if (errorAttribute != null)
				{
					return errorAttribute;
				}
			}
			return null;
		}

		private bool IsProblemAttribute(XmlNode node, string attrName, string problemId)
		{
			if (node != null)
			{
				XmlNode errorAttribute = GetErrorAttributeNode(node, attrName, problemId);
				if (errorAttribute != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A pair is skipped only when IsFixed is exactly "False", and "True" lets the sync run;
		/// the node must carry IsFixed, which WriteToDisabledSyncItemXml always sets.
		/// </summary>
		private bool IsSkipped(XmlNode node)
		{
			if (node != null)
			{
				string strIsFixed = node.Attributes["IsFixed"].Value;
				if (strIsFixed == "False")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Derives xmlFilePath from the link file; for example, "C:\App\Links\a.link" gives
		/// "C:\App\Links\DisabledSyncItems\a_disabled.xml". The file is loaded when present. A
		/// missing or malformed file leaves xmlDoc null, but xmlFilePath is still set, so
		/// WriteToDisabledSyncItemXml can create the file later.
		/// </summary>
		public void LoadXmlForDisabledSyncItem(WorkerFormatter WorkerInfo, Logger myLog)
		{
			xmlDoc=null;
			string fileName = WorkerInfo.linkFilePath;
			if (fileName.Length > 0)
			{
				myLog.debug("Loading disabled sync item xml file.");
				string xmlFileName = Path.GetFileNameWithoutExtension(fileName) + "_disabled.xml";
				string directory = Path.GetDirectoryName(fileName);
				if(!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
					directory += Path.DirectorySeparatorChar;
				xmlFilePath = directory + "DisabledSyncItems" + Path.DirectorySeparatorChar + xmlFileName;
				if (File.Exists(xmlFilePath))
				{
					xmlDoc = new XmlDocument();
					try
					{
						xmlDoc.Load(xmlFilePath);
						myLog.debug(xmlFilePath + " is loaded.");
					}
					catch (System.Xml.XmlException e)
					{
						myLog.error("Failed to load the disabled sync items xml file. " + e.ToString());
						xmlDoc = null;
					}
				}
			}
		}

        /// <summary>
        /// Set by LoadXmlForDisabledSyncItem; every Save of xmlDoc in this class writes to it.
        /// </summary>
        public string xmlFilePath = "";
        /// <summary>
        /// The last CR SyncDefect found, queried again to test whether the server still answers
        /// when another CR can't be found.
        /// </summary>
        public string existedCr = "";
        /// <summary>
        /// "&lt;CR&gt;_&lt;bug&gt;" keys of pairs whose CR was not found before any CR had been
        /// found; read by ResetIsFixedForProblemList.
        /// </summary>
        public ArrayList problemList = new ArrayList();
        /// <summary>
        /// "true" lets SyncDefect use the CR-wide modify_time for attributes without their own
        /// time; set by GetSyncPreference.
        /// </summary>
        private string useCRTimeForEmptyValues = "";
        /// <summary>
        /// Defect fields that compareFieldValues compares by date only.
        /// </summary>
        private ArrayList skipTimePartOfDateForFields = new ArrayList();

        /// <summary>
        /// Removes the Error entry for attrName, or the No_Attribute entry when there is none, and
        /// saves the file; one entry at most goes per call. The Problem element stays even when it
        /// becomes empty; SyncDefect removes empty ones at its end.
        /// </summary>
        private void RemoveErrorAttributeFromXml(XmlNode node, string attrName, string problemId)
		{
			if (node == null)
			{
				return;
			}
            XmlNode errorAttribute = GetErrorAttributeNode(node, attrName, problemId);
            //Since the attribute of Problem node may be changed, we should remove the existing item 
            // that contain the same problem ID
            if (errorAttribute == null)
            {
                errorAttribute = GetErrorAttributeNode(node, No_Attribute, problemId);
            }
            if (errorAttribute != null)
            {
                node.RemoveChild(errorAttribute);
                xmlDoc.Save(xmlFilePath);
            }
		}

		/// <summary>
		/// Creates or updates the pair's Problem entry, sets IsFixed from isFixed, adds an Error
		/// for attrName unless one exists (an existing message is kept), and saves. Without a
		/// loaded document, it starts one with a Problems root and creates the folder of
		/// xmlFilePath. AppendChild moves an existing Problem to the end of the root instead of
		/// adding a copy.
		/// </summary>
		public void WriteToDisabledSyncItemXml(string crId, string bugId, string errMsg, string attrName, bool isFixed)
        {
            if (xmlDoc == null)
            {
                string directory = Path.GetDirectoryName(xmlFilePath);
                System.IO.Directory.CreateDirectory(directory);
                xmlDoc = new XmlDocument();
                XmlElement elem = xmlDoc.CreateElement("Problems");
                xmlDoc.AppendChild(elem);
            }
            string myKey = crId + "_" + bugId;
            XmlElement errorItem = (XmlElement)GetDisabledSyncItem(crId, bugId);

            if (errorItem == null)
            {
                //create new node here
                errorItem = xmlDoc.CreateElement("Problem");
                errorItem.SetAttribute("ID", myKey);
                errorItem.SetAttribute("CrId", crId);
                errorItem.SetAttribute("BugId", bugId);
            }
			if (isFixed)
			{
				errorItem.SetAttribute("IsFixed", "True");
			}
			else
			{
				errorItem.SetAttribute("IsFixed", "False");
			}

            XmlNode childNode = GetErrorAttributeNode(errorItem, attrName, myKey);
            if (childNode == null)
            {
                //create child node here
                XmlElement err = xmlDoc.CreateElement("Error");
                err.SetAttribute("Attribute", attrName);
                err.InnerText = errMsg;
                errorItem.AppendChild(err);
            }
            xmlDoc.ChildNodes.Item(0).AppendChild(errorItem);
            xmlDoc.Save(xmlFilePath);
        }

        /// <summary>
        /// Writes with IsFixed "False", which makes SyncDefect skip the pair until that value
        /// changes.
        /// </summary>
        public void WriteToDisabledSyncItemXml(string crId, string bugId, string errMsg, string attrName)
        {
			WriteToDisabledSyncItemXml(crId, bugId, errMsg, attrName, false);
		}

		/// <summary>
		/// Splits each key at its first underscore, so "123_45" gives CR "123" and bug "45", and
		/// sets IsFixed "False" on an existing entry; pairs without an entry are left alone.
		/// </summary>
		public void ResetIsFixedForProblemList()
		{
			foreach(string strProbId in problemList)
			{
				int separatorIndex = strProbId.IndexOf("_");
				string crId = strProbId.Substring(0, separatorIndex);
				string bugId = strProbId.Substring(separatorIndex + 1);
				XmlNode errorItem = GetDisabledSyncItem(crId, bugId);
				if (errorItem != null)
				{
					errorItem.Attributes["IsFixed"].Value = "False";
					xmlDoc.Save(xmlFilePath);
				}
			}
		}

		#endregion
        /// <summary>
        /// This method brings the last sync time to the daylight mode if needed. This method works when
        /// the last sync done in standard time but the current sync to be done in daylight savings.
        /// </summary>
        /// <param name="lastSyncTime">The old sync time.</param>
        /// <param name="thisSyncStartTime">The current sync time.</param>
        /// <param name="myLog">For logging purpose.</param>
        /// <returns>Returns the adjusted last sync time.</returns>
        public DateTime GetLastSyncDateTime(string lastSyncTime, string thisSyncStartTime, Logger myLog)
        {
            // Parses with Convert.ToDateTime in the current culture. A last time in daylight
            // saving time is shifted back by that year's daylight delta, often one hour, only when
            // the current start time is in standard time. Empty input returns default(DateTime).
            if (lastSyncTime != "" && lastSyncTime.Length > 0)
            {
                DateTime lastDateTime = Convert.ToDateTime(lastSyncTime);
                bool isDayLight = lastDateTime.IsDaylightSavingTime();
                if (isDayLight)
                {
                    myLog.debug("The last sync time, " + lastSyncTime + ", is in Daylight Savings time.");
                    DateTime currentDateTime = Convert.ToDateTime(thisSyncStartTime);
                    bool isCurrentDayLight = currentDateTime.IsDaylightSavingTime();
                    if (!isCurrentDayLight)
                    {
                        myLog.debug("The current sync start time is in Standard time. Adjust the last sync time to the Standard time.");
                        int year = lastDateTime.Year;
                        TimeSpan ts = TimeZone.CurrentTimeZone.GetDaylightChanges(year).Delta;
                        lastDateTime = lastDateTime.Subtract(ts);
                        myLog.debug("The adjusted last sync time: " + lastDateTime.ToString());
                    }
                }
                return lastDateTime;
            }
            return new DateTime();
        }
        /// <summary>
        /// Moves a last sync time into the TD server zone, with an unspecified Kind taken as local,
        /// and formats it as "yyyy-MM-dd HH:mm:ss". Returns null when the value, read as a
        /// wall-clock time in that zone, is invalid there, so callers must handle null.
        /// </summary>
        public string GetConvertedLastSyncTime(DateTime lastSyncDateTime, string timezoneId, Logger myLog)
        {
            myLog.debug("Convert last sync time to the server time zone.");
            myLog.debug("Last sync time: " + lastSyncDateTime.ToString());
            myLog.debug("Server time zone ID: " + timezoneId);
            TimeZoneInfo tdTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezoneId);
            if (tdTimeZone.IsInvalidTime(lastSyncDateTime))
            {
                return null;
            }
            DateTime tdTimeForCR = TimeZoneInfo.ConvertTime(lastSyncDateTime, tdTimeZone);
            string retVal = convertDateTimeToString(tdTimeForCR, myLog);
            myLog.debug("Converted last sync time: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Uses a plain culture-sensitive string comparison unless the defect field is listed in
        /// skipTimePartOfDateForFields. For listed fields, both sides are parsed and only their
        /// short-date text is compared, so the same day at 10:00 and at 23:59 counts as equal. An
        /// empty side compares as "", and a parse failure counts as different.
        /// </summary>
        private bool compareFieldValues(string tdValue, string csValue, string tdField, Logger myLog)
        {
            if (this.skipTimePartOfDateForFields.Contains(tdField))
            {
                myLog.debug("Comparing values: QC field value '" + tdValue + "', CS attribute value '"+csValue+"'");
                string tdValueStr = "";
                string csValueStr = "";
                try
                {
                    if (tdValue.Length > 0)
                    {
                        DateTime dt1 = DateTime.Parse(tdValue);
                        System.DateTime tempTime1 = dt1.Date;
                        tdValueStr = tempTime1.ToString("d");
                    }
                    if (csValue.Length > 0)
                    {
                        DateTime dt2 = DateTime.Parse(csValue);
                        System.DateTime tempTime2 = dt2.Date;
                        csValueStr = tempTime2.ToString("d");
                    }
                    myLog.debug("Comparing only 'DATE part' for field '" + tdField + "'. Values are - " + tdValueStr + " and " + csValueStr);
                }
                catch (Exception ex)
                {
                    myLog.debug("Could not parse date value." + ex.Message);
                    return false;
                }
                return (tdValueStr.CompareTo(csValueStr) == 0) ? true : false;
            }
            else
            {
                return (tdValue.CompareTo(csValue) == 0) ? true : false;
            }
        }

    }
}
