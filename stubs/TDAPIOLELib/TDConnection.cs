// Stand-in for the test-management server and its COM client library (TDAPIOLELib): the
// connection, SQL commands and record sets, on one SQLite database per server/domain/project
// under STUB_DATA (else ./stubdata).
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace TDAPIOLELib
{
	public class TDConnection
	{
		internal const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
		internal SqliteConnection db;
		private string serverName;
		internal string userName;

		public void InitConnectionEx(string serverName)
		{
			if (serverName == null || serverName.Trim().Length == 0)
			{
				throw new COMException("Server not found: '" + serverName + "'");
			}
			this.serverName = serverName;
		}

		public void Login(string userName, string password)
		{
			if (serverName == null || userName == null || userName.Length == 0)
			{
				throw new COMException("Login failed for user '" + userName + "'");
			}
			this.userName = userName;
		}

		/// <summary>
		/// Opens the project's database, made with the defaults of a new project on first connect.
		/// </summary>
		public void Connect(string domainName, string projectName)
		{
			if (userName == null)
			{
				throw new COMException("Not logged in");
			}
			string dataDir = Environment.GetEnvironmentVariable("STUB_DATA");
			if (dataDir == null || dataDir.Length == 0)
			{
				dataDir = "stubdata";
			}
			Directory.CreateDirectory(dataDir);
			string file = Path.Combine(dataDir, "td_" + serverName + "_" + domainName + "_" + projectName + ".db");
			bool isNew = !File.Exists(file);
			db = new SqliteConnection("Data Source=" + file + ";Version=3");
			db.Open();
			if (isNew)
			{
				Execute("CREATE TABLE BUG (BG_BUG_ID INTEGER PRIMARY KEY AUTOINCREMENT, BG_STATUS TEXT, BG_SUMMARY TEXT, " +
					"BG_DESCRIPTION TEXT, BG_DEV_COMMENTS TEXT, BG_SEVERITY TEXT, BG_PRIORITY TEXT, BG_DETECTED_BY TEXT, " +
					"BG_DETECTION_DATE TEXT, BG_DETECTED_IN_REL TEXT, BG_TARGET_REL TEXT, BG_SUBJECT TEXT, BG_VTS TEXT)");
				Execute("CREATE TABLE AUDIT_LOG (AU_ACTION_ID INTEGER PRIMARY KEY AUTOINCREMENT, AU_ENTITY_TYPE TEXT, " +
					"AU_ENTITY_ID TEXT, AU_ACTION TEXT, AU_USER TEXT, AU_TIME TEXT)");
				Execute("CREATE TABLE AUDIT_PROPERTIES (AP_PROPERTY_ID INTEGER PRIMARY KEY AUTOINCREMENT, AP_ACTION_ID INTEGER, " +
					"AP_FIELD_NAME TEXT, AP_OLD_VALUE TEXT, AP_NEW_VALUE TEXT)");
				Execute("CREATE TABLE RELEASES (REL_ID INTEGER PRIMARY KEY AUTOINCREMENT, REL_NAME TEXT)");
				Execute("CREATE TABLE ATTACHMENTS (AT_ID INTEGER PRIMARY KEY AUTOINCREMENT, AT_BUG_ID INTEGER, AT_TYPE INTEGER, " +
					"AT_NAME TEXT, AT_DATA BLOB)");
				Execute("CREATE TABLE LOCKS (LK_OBJECT_TYPE TEXT, LK_OBJECT_KEY TEXT, LK_USER TEXT)");
				Execute("CREATE TABLE LISTS (LS_LIST_NAME TEXT, LS_VALUE TEXT)");
				Execute("CREATE TABLE SYSTEM_FIELD (SF_COLUMN_NAME TEXT, SF_USER_LABEL TEXT)");
				foreach (string status in new string[] { "New", "Open", "Fixed", "Closed", "Rejected", "Reopen" })
				{
					Execute("INSERT INTO LISTS (LS_LIST_NAME, LS_VALUE) VALUES ('BG_STATUS', @p0)", status);
				}
			}
		}

		public void Disconnect()
		{
			if (db != null)
			{
				db.Close();
				db = null;
			}
		}

		public void Logout()
		{
			userName = null;
		}

		public void ReleaseConnection()
		{
			serverName = null;
		}

		/// <summary>
		/// A version outside the old 7/8/8.5/9 forms: history is kept in AUDIT_LOG.
		/// </summary>
		public void GetTDVersion(out string productVersion, out string buildNumber)
		{
			productVersion = "12";
			buildNumber = "1";
		}

		public Command Command { get { return new Command(this); } }
		public BugFactory BugFactory { get { return new BugFactory(this); } }
		public ReleaseFactory ReleaseFactory { get { return new ReleaseFactory(this); } }

		/// <summary>
		/// Runs one statement whose values are @p0, @p1, ... and returns its rows, each a
		/// Hashtable of column name to value (null for NULL).
		/// </summary>
		internal ArrayList Execute(string sql, params object[] values)
		{
			if (db == null)
			{
				throw new COMException("Not connected");
			}
			ArrayList rows = new ArrayList();
			using (SqliteCommand cmd = new SqliteCommand(sql, db))
			{
				for (int i = 0; i < values.Length; i++)
				{
					cmd.Parameters.AddWithValue("@p" + i, values[i] == null ? DBNull.Value : values[i]);
				}
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						Hashtable row = new Hashtable();
						for (int c = 0; c < reader.FieldCount; c++)
						{
							row[reader.GetName(c)] = reader.IsDBNull(c) ? null : reader.GetValue(c);
						}
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		internal object Scalar(string sql, params object[] values)
		{
			ArrayList rows = Execute(sql, values);
			if (rows.Count == 0)
			{
				return null;
			}
			foreach (object value in ((Hashtable)rows[0]).Values)
			{
				return value;
			}
			return null;
		}

		internal bool IsLocked(string objectType, int key)
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM LOCKS WHERE LK_OBJECT_TYPE = @p0 AND LK_OBJECT_KEY = @p1",
				objectType, key.ToString())) > 0;
		}
	}

	public class Command
	{
		private TDConnection connection;

		internal Command(TDConnection connection)
		{
			this.connection = connection;
		}

		public string CommandText { get; set; }

		/// <summary>
		/// Runs CommandText as it is and returns its rows as a Recordset.
		/// </summary>
		public Recordset Execute()
		{
			return new Recordset(connection.Execute(CommandText));
		}
	}

	public class Recordset
	{
		private ArrayList rows;

		internal Recordset(ArrayList rows)
		{
			this.rows = rows;
		}

		public int RecordCount { get { return rows.Count; } }
		public int Position { get; private set; }

		public void First()
		{
			Position = 0;
		}

		public void Next()
		{
			Position++;
		}

		/// <summary>
		/// The current row's value of the column as text; null for NULL or a column the row lacks.
		/// </summary>
		public object get_FieldValue(object fieldName)
		{
			object value = ((Hashtable)rows[Position])[(string)fieldName];
			if (value == null)
			{
				return null;
			}
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
