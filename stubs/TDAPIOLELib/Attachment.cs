// Stand-in for the test-management server's defect attachments (TDAPIOLELib): files (type 1)
// and web links (type 2) kept in the SQLite table ATTACHMENTS.
using System;
using System.Collections;
using System.IO;

namespace TDAPIOLELib
{
	public class AttachmentFactory
	{
		private TDConnection connection;
		private Bug bug;

		internal AttachmentFactory(TDConnection connection, Bug bug)
		{
			this.connection = connection;
			this.bug = bug;
		}

		public List NewList(string filter)
		{
			ArrayList attachments = new ArrayList();
			foreach (Hashtable row in connection.Execute("SELECT * FROM ATTACHMENTS WHERE AT_BUG_ID = @p0 ORDER BY AT_ID", bug.ID))
			{
				Attachment att = new Attachment(connection, bug);
				att.Type = Convert.ToInt32(row["AT_TYPE"]);
				att.FileName = (string)row["AT_NAME"];
				att.data = (byte[])row["AT_DATA"];
				attachments.Add(att);
			}
			return new List(attachments);
		}

		/// <summary>
		/// A new attachment; set FileName (a file's path or a web address) and Type, then Post.
		/// </summary>
		public Attachment AddItem(object data)
		{
			return new Attachment(connection, bug);
		}
	}

	public class Attachment
	{
		private TDConnection connection;
		private Bug bug;
		internal byte[] data;

		internal Attachment(TDConnection connection, Bug bug)
		{
			this.connection = connection;
			this.bug = bug;
		}

		public string FileName { get; set; }
		public int Type { get; set; }
		public string Description { get { return ""; } }
		public string DirectLink { get { return get_Name(0); } }
		public string ServerFileName { get { return get_Name(0); } }

		/// <summary>
		/// 1: the file's own name; 0: the name it is stored under. A web link's names are its
		/// address.
		/// </summary>
		public string get_Name(int viewFormat)
		{
			string ownName = Type == 1 ? Path.GetFileName(FileName) : FileName;
			if (viewFormat == 0 && Type == 1)
			{
				return "BUG_" + bug.ID + "_" + ownName;
			}
			return ownName;
		}

		public ExtendedStorage AttachmentStorage { get { return new ExtendedStorage(this); } }

		/// <summary>
		/// Stores a new attachment: a file's content is read from FileName.
		/// </summary>
		public void Post()
		{
			if (Type == 1)
			{
				data = File.ReadAllBytes(FileName);
			}
			connection.Execute("INSERT INTO ATTACHMENTS (AT_BUG_ID, AT_TYPE, AT_NAME, AT_DATA) VALUES (@p0, @p1, @p2, @p3)",
				bug.ID, Type, get_Name(1), data);
		}
	}

	public class ExtendedStorage
	{
		private Attachment attachment;

		internal ExtendedStorage(Attachment attachment)
		{
			this.attachment = attachment;
		}

		public string ClientPath { get; set; }

		/// <summary>
		/// Copies the attachment's file into ClientPath under the given name; returns ClientPath.
		/// </summary>
		public string Load(string name, bool synchronize)
		{
			Directory.CreateDirectory(ClientPath);
			File.WriteAllBytes(Path.Combine(ClientPath, name), attachment.data);
			return ClientPath;
		}
	}
}
