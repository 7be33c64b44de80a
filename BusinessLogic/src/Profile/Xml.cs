using System.Collections;
using System.Xml;

namespace Caltavio.Profile
{
	/// <summary>
	/// Reads a link file: sections of entries, as LinkDefinition.save writes them.
	/// </summary>
	public class Xml
	{
		private XmlDocument doc = new XmlDocument();

		public Xml(string path)
		{
			doc.XmlResolver = null;
			doc.Load(path);
		}

		/// <summary>
		/// Text of the entry whose name= is entry; null when absent.
		/// </summary>
		public string GetValue(string section, string entry)
		{
			return getEntryText(section, "name", entry);
		}

		/// <summary>
		/// Text of the entry whose synctype= is entry; null when absent.
		/// </summary>
		public string GetValueSyncType(string section, string entry)
		{
			return getEntryText(section, "synctype", entry);
		}

		/// <summary>
		/// The name= values of the section's entries in order; empty for a missing section.
		/// </summary>
		public string[] GetEntryNames(string section)
		{
			ArrayList names = new ArrayList();
			foreach (XmlElement entry in getEntries(section))
			{
				if (entry.HasAttribute("name"))
				{
					names.Add(entry.GetAttribute("name"));
				}
			}
			return (string[])names.ToArray(typeof(string));
		}

		private string getEntryText(string section, string attribute, string entry)
		{
			foreach (XmlElement element in getEntries(section))
			{
				if (element.HasAttribute(attribute) && element.GetAttribute(attribute) == entry)
				{
					return element.InnerText;
				}
			}
			return null;
		}

		private ArrayList getEntries(string section)
		{
			ArrayList entries = new ArrayList();
			foreach (XmlNode sectionNode in doc.DocumentElement.ChildNodes)
			{
				XmlElement sectionElement = sectionNode as XmlElement;
				if (sectionElement != null && sectionElement.GetAttribute("name") == section)
				{
					foreach (XmlNode entryNode in sectionElement.ChildNodes)
					{
						if (entryNode is XmlElement)
						{
							entries.Add(entryNode);
						}
					}
				}
			}
			return entries;
		}
	}
}
