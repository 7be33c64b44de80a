using System;
using System.Text;

namespace Caltavio.Profile
{
	/// <summary>
	/// The link file's password form: Base64 of the UTF-8 bytes, so no password is stored as plain
	/// text. Null or "" gives "".
	/// </summary>
	public class pwUtil
	{
		public static string hidePassword(string password)
		{
			if (password == null || password.Length == 0)
			{
				return "";
			}
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
		}

		public static string recoverPassword(string hidden)
		{
			if (hidden == null || hidden.Length == 0)
			{
				return "";
			}
			return Encoding.UTF8.GetString(Convert.FromBase64String(hidden));
		}
	}
}
