// Stand-in for the test-management server's defects and releases (TDAPIOLELib): rows of the
// SQLite tables BUG and RELEASES; every posted change writes the audit trail.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace TDAPIOLELib
{
	public interface IBug
	{
		void Post();
		void Refresh();
	}

	public interface IList : IEnumerable
	{
	}

	public class List : IList
	{
		private ArrayList items;

		internal List(ArrayList items)
		{
			this.items = items;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class BugFactory
	{
		private TDConnection connection;

		internal BugFactory(TDConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// All defects, in ID order.
		/// </summary>
		public List NewList(string filter)
		{
			// This stub ignores the filter and always lists every defect in the table. The
			// library's NewList returns only the defects that match the filter.
			ArrayList bugs = new ArrayList();
			foreach (Hashtable row in connection.Execute("SELECT BG_BUG_ID FROM BUG ORDER BY BG_BUG_ID"))
			{
				bugs.Add(new Bug(connection, Convert.ToInt32(row["BG_BUG_ID"])));
			}
			return new List(bugs);
		}

		public Bug get_Item(object id)
		{
			return new Bug(connection, Convert.ToInt32(id));
		}

		/// <summary>
		/// The defect's fields, with the labels of the user fields.
		/// </summary>
		public List Fields
		{
			get
			{
				ArrayList fields = new ArrayList();
				foreach (Hashtable row in connection.Execute("SELECT name, SF_USER_LABEL FROM pragma_table_info('BUG') " +
					"LEFT JOIN SYSTEM_FIELD ON SF_COLUMN_NAME = name ORDER BY cid"))
				{
					fields.Add(new TDField((string)row["name"], (string)row["SF_USER_LABEL"]));
				}
				return new List(fields);
			}
		}

		/// <summary>
		/// Adds the next free user field BG_USER_nn with that label.
		/// </summary>
		public TDField AddUserField(string label)
		{
			int number = 1;
			while (connection.Scalar("SELECT name FROM pragma_table_info('BUG') WHERE name = @p0", "BG_USER_" + number.ToString("00")) != null)
			{
				number++;
			}
			string name = "BG_USER_" + number.ToString("00");
			connection.Execute("ALTER TABLE BUG ADD COLUMN " + name + " TEXT");
			connection.Execute("INSERT INTO SYSTEM_FIELD (SF_COLUMN_NAME, SF_USER_LABEL) VALUES (@p0, @p1)", name, label);
			return new TDField(name, label);
		}

		/// <summary>
		/// The values a field's list allows, such as the defect states of BG_STATUS.
		/// </summary>
		public List get_FieldListValues(string fieldName)
		{
			ArrayList values = new ArrayList();
			foreach (Hashtable row in connection.Execute("SELECT LS_VALUE FROM LISTS WHERE LS_LIST_NAME = @p0 ORDER BY rowid", fieldName))
			{
				values.Add(row["LS_VALUE"]);
			}
			return new List(values);
		}

		/// <summary>
		/// A new defect; it is stored, and has its ID, at its first Post.
		/// </summary>
		public Bug AddItem(object data)
		{
			return new Bug(connection, 0);
		}
	}

	public class TDField
	{
		internal TDField(string name, string label)
		{
			Name = name;
			Label = label;
		}

		public string Name { get; private set; }
		public string Label { get; private set; }
	}

	public class Bug : IBug
	{
		/// <summary>
		/// HRESULT of a value that is not in the field's list.
		/// </summary>
		public const int InvalidListValue = -2147220481;
		private static readonly string[] DateFields = { "BG_DETECTION_DATE", "BG_VTS" };
		private static readonly string[] ReleaseFields = { "BG_DETECTED_IN_REL", "BG_TARGET_REL" };
		private TDConnection connection;
		private int id;
		private Hashtable stored = new Hashtable();
		private Hashtable changed = new Hashtable();

		internal Bug(TDConnection connection, int id)
		{
			this.connection = connection;
			this.id = id;
			foreach (Hashtable row in connection.Execute("SELECT name FROM pragma_table_info('BUG')"))
			{
				stored[(string)row["name"]] = null;
			}
			if (id != 0)
			{
				Refresh();
			}
		}

		public int ID { get { return id; } }

		public string Status
		{
			get { return (string)get_Field("BG_STATUS"); }
			set { set_Field("BG_STATUS", value); }
		}

		/// <summary>
		/// DateTime for a date field, a Release for a release field, else the stored text.
		/// </summary>
		public object get_Field(string name)
		{
			checkField(name);
			if (name == "BG_BUG_ID")
			{
				return id;
			}
			string value = changed.ContainsKey(name) ? (string)changed[name] : (string)stored[name];
			if (value == null || value.Length == 0)
			{
				return Array.IndexOf(DateFields, name) >= 0 || Array.IndexOf(ReleaseFields, name) >= 0 ? null : value;
			}
			if (Array.IndexOf(DateFields, name) >= 0)
			{
				return DateTime.ParseExact(value, TDConnection.TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (Array.IndexOf(ReleaseFields, name) >= 0)
			{
				return new ReleaseFactory(connection).get_Item(value);
			}
			return value;
		}

		/// <summary>
		/// Keeps the value until Post. A status outside the defect status list is refused.
		/// </summary>
		public void set_Field(string name, object value)
		{
			checkField(name);
			string text;
			if (value is DateTime)
			{
				text = ((DateTime)value).ToString(TDConnection.TimeFormat);
			}
			else
			{
				text = Convert.ToString(value);
			}
			if (name == "BG_STATUS" && connection.Scalar("SELECT LS_VALUE FROM LISTS WHERE LS_LIST_NAME = 'BG_STATUS' AND LS_VALUE = @p0", text) == null)
			{
				throw new COMException("The value '" + text + "' is not in the list of field " + name, InvalidListValue);
			}
			changed[name] = text;
		}

		/// <summary>
		/// Writes the changed fields, sets BG_VTS to now and records one audit action with a
		/// property row per changed field.
		/// </summary>
		public void Post()
		{
			ArrayList fields = new ArrayList();
			foreach (DictionaryEntry de in changed)
			{
				if ((string)de.Value != ((string)stored[de.Key] ?? ""))
				{
					fields.Add(de.Key);
				}
			}
			if (fields.Count == 0 && id != 0)
			{
				changed.Clear();
				return;
			}
			string now = DateTime.Now.ToString(TDConnection.TimeFormat);
			string action = "UPDATE";
			if (id == 0)
			{
				connection.Execute("INSERT INTO BUG (BG_VTS) VALUES (@p0)", now);
				id = Convert.ToInt32(connection.Scalar("SELECT last_insert_rowid()"));
				action = "INSERT";
			}
			connection.Execute("INSERT INTO AUDIT_LOG (AU_ENTITY_TYPE, AU_ENTITY_ID, AU_ACTION, AU_USER, AU_TIME) VALUES ('BUG', @p0, @p1, @p2, @p3)",
				id.ToString(), action, connection.userName, now);
			object actionId = connection.Scalar("SELECT last_insert_rowid()");
			foreach (string field in fields)
			{
				connection.Execute("UPDATE BUG SET " + field + " = @p0 WHERE BG_BUG_ID = @p1", changed[field], id);
				connection.Execute("INSERT INTO AUDIT_PROPERTIES (AP_ACTION_ID, AP_FIELD_NAME, AP_OLD_VALUE, AP_NEW_VALUE) VALUES (@p0, @p1, @p2, @p3)",
					actionId, field, stored[field], changed[field]);
			}
			connection.Execute("UPDATE BUG SET BG_VTS = @p0 WHERE BG_BUG_ID = @p1", now, id);
			Refresh();
		}

		public void Refresh()
		{
			changed.Clear();
			ArrayList rows = connection.Execute("SELECT * FROM BUG WHERE BG_BUG_ID = @p0", id);
			if (rows.Count == 0)
			{
				throw new COMException("Defect " + id + " does not exist");
			}
			foreach (DictionaryEntry de in (Hashtable)rows[0])
			{
				stored[de.Key] = de.Value == null ? null : Convert.ToString(de.Value);
			}
		}

		public bool IsLocked { get { return connection.IsLocked("BUG", id); } }

		public bool HasAttachment
		{
			get { return Convert.ToInt64(connection.Scalar("SELECT COUNT(*) FROM ATTACHMENTS WHERE AT_BUG_ID = @p0", id)) > 0; }
		}

		public AttachmentFactory Attachments { get { return new AttachmentFactory(connection, this); } }

		private void checkField(string name)
		{
			if (name == null || !stored.ContainsKey(name))
			{
				throw new COMException("Invalid field name '" + name + "'");
			}
		}
	}

	public class Release
	{
		private TDConnection connection;

		internal Release(TDConnection connection, int id, string name)
		{
			this.connection = connection;
			ID = id;
			Name = name;
		}

		public int ID { get; private set; }
		public string Name { get; private set; }
		public bool IsLocked { get { return connection.IsLocked("RELEASES", ID); } }
	}

	public class ReleaseFactory
	{
		private TDConnection connection;

		internal ReleaseFactory(TDConnection connection)
		{
			this.connection = connection;
		}

		public List NewList(string filter)
		{
			// This stub ignores the filter and always lists every release. The library's NewList
			// returns only the releases that match the filter.
			ArrayList releases = new ArrayList();
			foreach (Hashtable row in connection.Execute("SELECT REL_ID, REL_NAME FROM RELEASES ORDER BY REL_ID"))
			{
				releases.Add(new Release(connection, Convert.ToInt32(row["REL_ID"]), (string)row["REL_NAME"]));
			}
			return new List(releases);
		}

		public Release get_Item(object id)
		{
			object name = connection.Scalar("SELECT REL_NAME FROM RELEASES WHERE REL_ID = @p0", Convert.ToInt32(id));
			if (name == null)
			{
				throw new COMException("Release " + id + " does not exist");
			}
			return new Release(connection, Convert.ToInt32(id), (string)name);
		}
	}
}
