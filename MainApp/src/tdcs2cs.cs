using System.Collections;
using CSLIBLib;

namespace MainApp
{
	/// <summary>
	/// What the wizard reads from the change server: the CR attributes, states and submit forms,
	/// and whether the server is licensed for this integration.
	/// </summary>
	public class tdcs2cs
	{
		/// <summary>
		/// Null when the login fails.
		/// </summary>
		public csUser loginUser;
		private csApiLib csapi = new csApiLib();

		public tdcs2cs(string server, string user, string password, string role, string database)
		{
			loginUser = csapi.Login(server, user, password, role, database);
		}

		public bool isLicensed()
		{
			return csapi.get_IsLicensed(loginUser);
		}

		public ArrayList getCrAttributes()
		{
			return new ArrayList(csapi.get_AttributeNames(loginUser));
		}

		public ArrayList getCrStatusValues()
		{
			return new ArrayList(csapi.get_StateNames(loginUser));
		}

		public ArrayList getSubmitForms()
		{
			return new ArrayList(csapi.get_SubmitFormNames(loginUser));
		}
	}
}
