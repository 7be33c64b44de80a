// Stand-in for the change server and its COM client library (CSLIBLib): CRs, their attributes
// with modify times, states, the submit form, attachments and the query language, kept in one
// XML file per server/database under STUB_DATA (else ./stubdata). The server's answer to the
// licence question for this integration is always no.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace CSLIBLib
{
	public class csApiLib
	{
		/// <summary>
		/// Logs in; null when the server or user is empty. The database file is made on the first
		/// login with the defaults of a new database.
		/// </summary>
		public csUser Login(string server, string user, string password, string role, string database)
		{
			if (server == null || server.Trim().Length == 0 || user == null || user.Length == 0)
			{
				return null;
			}
			string dataDir = Environment.GetEnvironmentVariable("STUB_DATA");
			if (dataDir == null || dataDir.Length == 0)
			{
				dataDir = "stubdata";
			}
			Directory.CreateDirectory(dataDir);
			csUser theUser = new csUser();
			theUser.dataFile = Path.Combine(dataDir, "cs_" + server + "_" + database + ".xml");
			theUser.database = database;
			if (!File.Exists(theUser.dataFile))
			{
				CsStore.CreateDefault(theUser.dataFile);
			}
			return theUser;
		}

		public void Logout(csUser user)
		{
			user.dataFile = null;
		}

		public bool get_IsLicensed(csUser user)
		{
			return false;
		}

		public string[] get_AttributeNames(csUser user)
		{
			return new CsStore(user).Names("attribute");
		}

		public string[] get_StateNames(csUser user)
		{
			return new CsStore(user).Names("state");
		}

		public string[] get_SubmitFormNames(csUser user)
		{
			return new CsStore(user).Names("form");
		}

		public string get_GetXmlEncodedString(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}

		public string get_FullNameOfChangeRequest(csUser user, string crNumber)
		{
			return CsStore.FullName(user, crNumber);
		}

		/// <summary>
		/// One vector per object that matches the query, with the asked attributes in the asked
		/// order.
		/// </summary>
		public csQueryData get_QueryStringData(csUser user, string reportName, string query, string attributes)
		{
			CsStore store = new CsStore(user);
			CsQuery.Condition condition = new CsQuery(query).Parse();
			csQueryData result = new csQueryData();
			foreach (Hashtable obj in store.Objects())
			{
				if (condition(obj))
				{
					csObjectVector vector = new csObjectVector();
					foreach (string name in attributes.Split('|'))
					{
						csObjectData item = new csObjectData();
						item.Name = name;
						item.Value = obj.ContainsKey(name) ? (string)obj[name] : "";
						vector.items.Add(item);
					}
					result.vectors.Add(vector);
				}
			}
			return result;
		}

		public csObjectVector get_CRData(csUser user, string crNumber, string attributes)
		{
			return new CsStore(user).CrVector(crNumber, attributes.Split('|'));
		}

		public csObjectVector get_CRDataWithAttrTimeStamps(csUser user, string crNumber, string attributes)
		{
			return new CsStore(user).CrVector(crNumber, attributes.Split('|'));
		}

		/// <summary>
		/// Every attribute of the CR, to change and hand to get_ModifyCR or get_TransitionCR.
		/// </summary>
		public csObjectVector get_AttributeModifyCRData(csUser user, string crNumber)
		{
			CsStore store = new CsStore(user);
			return store.CrVector(crNumber, store.Names("attribute"));
		}

		/// <summary>
		/// The form's attributes with their defaults, and its transitions; null for an unknown
		/// form.
		/// </summary>
		public csObjectVector get_SubmitCRData(csUser user, string formName)
		{
			CsStore store = new CsStore(user);
			XmlElement form = store.Find("form", formName);
			if (form == null)
			{
				return null;
			}
			csObjectVector vector = new csObjectVector();
			foreach (XmlElement field in form.SelectNodes("field"))
			{
				csObjectData item = new csObjectData();
				item.Name = field.GetAttribute("name");
				item.Type = store.Find("attribute", item.Name).GetAttribute("type");
				item.Default = field.GetAttribute("default");
				item.isRequired = field.GetAttribute("required") == "1" ? 1 : 0;
				item.Value = "";
				vector.items.Add(item);
			}
			csTransition transition = new csTransition();
			transition.ToState = form.GetAttribute("to");
			vector.transitions.Add(transition);
			return vector;
		}

		/// <summary>
		/// Creates a CR from a submit-form vector and returns its number; null when a required
		/// attribute is empty.
		/// </summary>
		public string get_SubmitCR(csUser user, csObjectVector vector)
		{
			foreach (csObjectData item in vector.items)
			{
				if (item.isRequired > 0 && (item.Value == null || item.Value.Length == 0))
				{
					return null;
				}
			}
			CsStore store = new CsStore(user);
			XmlElement cr = store.NewCr();
			foreach (csObjectData item in vector.items)
			{
				store.SetAttribute(cr, item.Name, item.Value);
			}
			if (store.Value(cr, "crstatus") == null)
			{
				store.SetAttribute(cr, "crstatus", ((csTransition)vector.transitions[0]).ToState);
			}
			store.Save();
			return cr.GetAttribute("number");
		}

		/// <summary>
		/// Writes the vector's changed values (XML-encoded on the way in) to its CR.
		/// </summary>
		public string get_ModifyCR(csUser user, csObjectVector vector)
		{
			CsStore store = new CsStore(user);
			XmlElement cr = store.Find("cr", vector.crNumber);
			if (cr == null)
			{
				throw new COMException("CR " + vector.crNumber + " does not exist");
			}
			int count = 0;
			foreach (csObjectData item in vector.items)
			{
				if (item.Value != item.originalValue)
				{
					store.SetAttribute(cr, item.Name, item.Value);
					count++;
				}
			}
			store.Save();
			return "CR " + vector.crNumber + ": " + count + " attribute(s) modified";
		}

		/// <summary>
		/// Like get_ModifyCR; the new crstatus must be one of the server's states.
		/// </summary>
		public string get_TransitionCR(csUser user, csObjectVector vector)
		{
			csObjectData status = vector.get_DataObjectbyName("crstatus");
			if (new CsStore(user).Find("state", status.Value) == null)
			{
				throw new COMException("Unknown state '" + status.Value + "'");
			}
			return get_ModifyCR(user, vector);
		}

		/// <summary>
		/// Stores the file's bytes as a new attachment object of the CR; returns a message with
		/// its cvid.
		/// </summary>
		public string get_CreateAttachmentObjectFromFileName(csUser user, string crNumber, string relation, string name,
			string fileType, string description, string comment, int isBinary, string path, int length)
		{
			CsStore store = new CsStore(user);
			if (store.Find("cr", crNumber) == null)
			{
				throw new COMException("CR " + crNumber + " does not exist");
			}
			string cvid = store.NewCvid();
			XmlElement att = store.doc.CreateElement("attachment");
			att.SetAttribute("cvid", cvid);
			att.SetAttribute("cr", crNumber);
			att.SetAttribute("name", name);
			att.InnerText = Convert.ToBase64String(File.ReadAllBytes(path));
			store.doc.DocumentElement.AppendChild(att);
			store.Save();
			return "Attachment " + name + " created with cvid " + cvid;
		}

		public void GetDatabaseObject(csUser user, string cvid, ref Array data, ref int size)
		{
			XmlElement att = new CsStore(user).Find("attachment", cvid);
			if (att == null)
			{
				throw new COMException("Object " + cvid + " does not exist");
			}
			byte[] bytes = Convert.FromBase64String(att.InnerText);
			data = bytes;
			size = bytes.Length;
		}

		public string get_DeleteRelation(csUser user, int flags, string fromObject, string toObject, string relation, string relationType)
		{
			CsStore store = new CsStore(user);
			XmlElement att = store.Find("attachment", toObject);
			if (att == null || att.GetAttribute("cr") != fromObject)
			{
				return "No relation " + relation + " from " + fromObject + " to " + toObject;
			}
			att.RemoveAttribute("cr");
			store.Save();
			return "Relation " + relation + " deleted";
		}

		public string GetDeleteCV(csUser user, string cvid)
		{
			CsStore store = new CsStore(user);
			XmlElement att = store.Find("attachment", cvid);
			if (att == null)
			{
				return "Object " + cvid + " does not exist";
			}
			att.ParentNode.RemoveChild(att);
			store.Save();
			return "Object " + cvid + " deleted";
		}
	}
}
