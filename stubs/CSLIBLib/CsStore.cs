// Stand-in for the change server's database (CSLIBLib stand-in): one XML file with the
// attribute types, states, submit forms, CRs and attachment objects; read and written on each
// call.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;

namespace CSLIBLib
{
	internal class CsStore
	{
		/// <summary>
		/// One reader or writer of a database file at a time in this process.
		/// </summary>
		private static readonly object fileLock = new object();
		internal XmlDocument doc = new XmlDocument();
		private csUser user;

		internal CsStore(csUser user)
		{
			if (user == null || user.dataFile == null)
			{
				throw new COMException("Not logged in");
			}
			this.user = user;
			lock (fileLock)
			{
				doc.Load(user.dataFile);
			}
		}

		/// <summary>
		/// A new database: the CR attributes with their types, the CR states and one submit form
		/// whose transition goes to "entered".
		/// </summary>
		internal static void CreateDefault(string file)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("database");
			root.SetAttribute("next", "1");
			doc.AppendChild(root);
			string[] attributes = {
				"crstatus", "CCM_STRING", "problem_synopsis", "CCM_STRING", "problem_description", "CCM_TEXT",
				"severity", "CCM_STRING", "priority", "CCM_STRING", "request_type", "CCM_STRING",
				"td_problem", "CCM_STRING", "transition_log", "CCM_TEXT", "problem_number", "CCM_INTEGER",
				"modify_time", "CCM_TIME", "resolve_by_date", "CCM_DATE" };
			for (int i = 0; i < attributes.Length; i += 2)
			{
				XmlElement attribute = doc.CreateElement("attribute");
				attribute.SetAttribute("name", attributes[i]);
				attribute.SetAttribute("type", attributes[i + 1]);
				root.AppendChild(attribute);
			}
			foreach (string state in new string[] { "entered", "in_review", "assigned", "resolved", "concluded",
				"deferred", "duplicate", "obsolete", "probreject" })
			{
				XmlElement element = doc.CreateElement("state");
				element.SetAttribute("name", state);
				root.AppendChild(element);
			}
			XmlElement form = doc.CreateElement("form");
			form.SetAttribute("name", "problem_submit");
			form.SetAttribute("to", "entered");
			string[] fields = { "problem_synopsis", "", "problem_description", "", "severity", "Medium",
				"priority", "Normal", "request_type", "", "crstatus", "", "td_problem", "", "resolve_by_date", "" };
			for (int i = 0; i < fields.Length; i += 2)
			{
				XmlElement field = doc.CreateElement("field");
				field.SetAttribute("name", fields[i]);
				field.SetAttribute("default", fields[i + 1]);
				field.SetAttribute("required", fields[i] == "request_type" ? "1" : "0");
				form.AppendChild(field);
			}
			root.AppendChild(form);
			doc.Save(file);
		}

		internal void Save()
		{
			lock (fileLock)
			{
				doc.Save(user.dataFile);
			}
		}

		internal static string Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
		}

		internal static string FullName(csUser user, string crNumber)
		{
			return user.database + "#" + crNumber;
		}

		internal string[] Names(string kind)
		{
			ArrayList names = new ArrayList();
			foreach (XmlElement element in doc.DocumentElement.SelectNodes(kind))
			{
				names.Add(element.GetAttribute("name"));
			}
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>
		/// The element of that kind whose key (number of a CR, cvid of an attachment, else name)
		/// is the given one.
		/// </summary>
		internal XmlElement Find(string kind, string key)
		{
			string keyName = kind == "cr" ? "number" : kind == "attachment" ? "cvid" : "name";
			foreach (XmlElement element in doc.DocumentElement.SelectNodes(kind))
			{
				if (element.GetAttribute(keyName) == key)
				{
					return element;
				}
			}
			return null;
		}

		internal XmlElement NewCr()
		{
			XmlElement cr = doc.CreateElement("cr");
			cr.SetAttribute("number", NewCvid());
			cr.SetAttribute("modify", Now());
			doc.DocumentElement.AppendChild(cr);
			return cr;
		}

		internal string NewCvid()
		{
			string next = doc.DocumentElement.GetAttribute("next");
			doc.DocumentElement.SetAttribute("next", (long.Parse(next) + 1).ToString());
			return next;
		}

		private XmlElement attributeElement(XmlElement cr, string name)
		{
			foreach (XmlElement attr in cr.SelectNodes("attr"))
			{
				if (attr.GetAttribute("name") == name)
				{
					return attr;
				}
			}
			return null;
		}

		/// <summary>
		/// The CR's value of the attribute; null when it has none.
		/// </summary>
		internal string Value(XmlElement cr, string name)
		{
			if (name == "problem_number")
			{
				return cr.GetAttribute("number");
			}
			if (name == "modify_time")
			{
				return cr.GetAttribute("modify");
			}
			XmlElement attr = attributeElement(cr, name);
			return attr == null ? null : attr.InnerText;
		}

		/// <summary>
		/// Stores the XML-decoded value; a changed value gets now as its own modify time and the
		/// CR's. An empty value removes the attribute from the CR.
		/// </summary>
		internal void SetAttribute(XmlElement cr, string name, string value)
		{
			if (name == "problem_number")
			{
				return;
			}
			if (name == "modify_time")
			{
				cr.SetAttribute("modify", value);
				return;
			}
			value = decode(value);
			XmlElement attr = attributeElement(cr, name);
			if ((attr == null ? "" : attr.InnerText) == value)
			{
				return;
			}
			string now = Now();
			if (value.Length == 0)
			{
				cr.RemoveChild(attr);
			}
			else
			{
				if (attr == null)
				{
					attr = doc.CreateElement("attr");
					attr.SetAttribute("name", name);
					cr.AppendChild(attr);
				}
				attr.SetAttribute("modify", now);
				attr.InnerText = value;
			}
			cr.SetAttribute("modify", now);
		}

		private static string decode(string value)
		{
			if (value == null)
			{
				return "";
			}
			return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
		}

		/// <summary>
		/// The CR's attributes of those names that the database knows, with value, type and own
		/// modify time; null when there is no such CR.
		/// </summary>
		internal csObjectVector CrVector(string crNumber, string[] names)
		{
			XmlElement cr = Find("cr", crNumber);
			if (cr == null)
			{
				return null;
			}
			csObjectVector vector = new csObjectVector();
			vector.crNumber = crNumber;
			foreach (string name in names)
			{
				XmlElement definition = Find("attribute", name);
				if (definition == null)
				{
					continue;
				}
				XmlElement attr = attributeElement(cr, name);
				csObjectData item = new csObjectData();
				item.Name = name;
				item.Type = definition.GetAttribute("type");
				item.Value = Value(cr, name) ?? "";
				item.originalValue = item.Value;
				item.ModifyTime = name == "modify_time" ? cr.GetAttribute("modify") : attr == null ? "" : attr.GetAttribute("modify");
				vector.items.Add(item);
			}
			return vector;
		}

		/// <summary>
		/// Every CR and attachment object as attribute name to value, for the query language.
		/// </summary>
		internal ArrayList Objects()
		{
			ArrayList objects = new ArrayList();
			foreach (XmlElement cr in doc.DocumentElement.SelectNodes("cr"))
			{
				Hashtable obj = new Hashtable();
				obj["cvtype"] = "problem";
				obj["problem_number"] = Value(cr, "problem_number");
				obj["modify_time"] = Value(cr, "modify_time");
				foreach (XmlElement attr in cr.SelectNodes("attr"))
				{
					obj[attr.GetAttribute("name")] = attr.InnerText;
				}
				objects.Add(obj);
			}
			foreach (XmlElement att in doc.DocumentElement.SelectNodes("attachment"))
			{
				Hashtable obj = new Hashtable();
				obj["cvtype"] = "attachment";
				obj["cvid"] = att.GetAttribute("cvid");
				obj["attachment_name"] = att.GetAttribute("name");
				if (att.HasAttribute("cr"))
				{
					obj[CsQuery.AttachmentOf] = FullName(user, att.GetAttribute("cr"));
				}
				objects.Add(obj);
			}
			return objects;
		}
	}
}
