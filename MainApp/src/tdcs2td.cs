using System.Collections;
using TDAPIOLELib;

namespace MainApp
{
	/// <summary>
	/// What the wizard reads from the test-management server: the defect fields, the user field
	/// that holds the linked CR number, and the defect states.
	/// </summary>
	public class tdcs2td
	{
		public const string CRNumberLabel = "CR Number";
		private TDConnection td = new TDConnection();

		public tdcs2td(string server, string user, string password)
		{
			td.InitConnectionEx(server);
		}

		public void connect(string domain, string project, string user, string password)
		{
			td.Login(user, password);
			td.Connect(domain, project);
		}

		/// <summary>
		/// Makes sure the defect has the user field that holds the linked CR number.
		/// </summary>
		public void createUserFields()
		{
			if (crNumberField() == null)
			{
				td.BugFactory.AddUserField(CRNumberLabel);
			}
		}

		/// <summary>
		/// The CR-number field maps to problem_number, synced from the change server only.
		/// </summary>
		public SyncMapping getUserFieldsMapping()
		{
			SyncMapping mapping = new SyncMapping();
			string field = crNumberField();
			if (field != null)
			{
				mapping.setMapping(field, "problem_number", wizardData.SYNC_CCM2TD);
			}
			return mapping;
		}

		public ArrayList getFields()
		{
			ArrayList names = new ArrayList();
			foreach (TDField field in td.BugFactory.Fields)
			{
				names.Add(field.Name);
			}
			return names;
		}

		public ArrayList getBugStatus()
		{
			ArrayList states = new ArrayList();
			foreach (string state in td.BugFactory.get_FieldListValues("BG_STATUS"))
			{
				states.Add(state);
			}
			return states;
		}

		public void disconnect()
		{
			td.Disconnect();
			td.Logout();
		}

		public void release()
		{
			td.ReleaseConnection();
		}

		private string crNumberField()
		{
			foreach (TDField field in td.BugFactory.Fields)
			{
				if (field.Label == CRNumberLabel)
				{
					return field.Name;
				}
			}
			return null;
		}
	}
}
