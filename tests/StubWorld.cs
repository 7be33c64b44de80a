using System;
using System.IO;
using Caltavio.BusinessLogic;
using Caltavio.Profile;
using CSLIBLib;
using TDAPIOLELib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caltavio.Tests
{
	/// <summary>
	/// A link file in a fresh folder, with both stand-in servers' data under it (STUB_DATA), and
	/// WorkerInfo read from the link and connected as the sync run connects.
	/// </summary>
	public class StubWorld : IDisposable
	{
		public readonly string Root;
		public readonly string LinkFile;
		public readonly Logger Log = CommonLogger.Instance("Tests");
		public readonly WorkerFormatter Info;

		public class Link : LinkDefinition
		{
		}

		public static Link NewLink()
		{
			Link link = new Link();
			link.link_name = "Demo link";
			link.td_server = "tdserver"; link.td_domain = "DEFAULT"; link.td_project = "Demo";
			link.td_user = "alice"; link.td_password = "td-secret"; link.td_timezoneId = TimeZoneInfo.Local.Id;
			link.cs_server = "csserver"; link.cs_user = "bob"; link.cs_password = "cs-secret";
			link.cs_database = "maindb"; link.cs_form = "problem_submit"; link.cs_timezoneId = TimeZoneInfo.Local.Id;
			link.attrMapping.Add(new string[] { "BG_STATUS", "crstatus", "SYNC_ON" });
			link.attrMapping.Add(new string[] { "BG_SUMMARY", "problem_synopsis", "SYNC_ON" });
			link.attrMapping.Add(new string[] { "BG_DESCRIPTION", "problem_description", "SYNC_TD2CCM" });
			link.attrMapping.Add(new string[] { "BG_SEVERITY", "severity", "SYNC_CCM2TD" });
			link.attrMapping.Add(new string[] { "BG_PRIORITY", "None", "SYNC_OFF" });
			link.attrMapping.Add(new string[] { "BG_USER_01", "problem_number", "SYNC_CCM2TD" });
			foreach (string[] pair in new string[][] { new[] { "entered", "New" }, new[] { "assigned", "Open" },
				new[] { "resolved", "Fixed" }, new[] { "concluded", "Closed" } })
			{
				link.statusMapping_CCM2TD.Add(pair);
				link.statusMapping_TD2CCM.Add(new string[] { pair[1], pair[0] });
			}
			link.notSyncStates.Add("Rejected");
			link.op_syncTime = "1";
			link.op_syncTimeUnit = "Minutes";
			link.syncTypes = new string[] { "SYNC_ON", "SYNC_OFF", "SYNC_TD2CCM", "SYNC_CCM2TD" };
			return link;
		}

		public StubWorld() : this(NewLink())
		{
		}

		public StubWorld(LinkDefinition link)
		{
			Root = Path.Combine(Path.GetTempPath(), "caltavio-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Root, "LinkFiles"));
			Environment.SetEnvironmentVariable("STUB_DATA", Path.Combine(Root, "stubdata"));
			LinkFile = Path.Combine(Root, "LinkFiles", "tdcsLinks_001.xml");
			link.save(LinkFile);
			Info = new WorkerFormatter(LinkFile, Log);
			Assert.True(Info.readLinkInformation());
			Info.td = new TDConnection();
			Info.td.InitConnectionEx(Info.TDservername);
			Info.td.Login(Info.TDuser, Info.TDpassword);
			Info.td.Connect(Info.TDdomain, Info.TDprojectname);
			Info.td.BugFactory.AddUserField("CR Number");
			Info.csapi = new csApiLib();
			Info.theUser = Info.csapi.Login(Info.CSServername, Info.CSuser, Info.CSpassword, "Admin", Info.CSdbname);
		}

		/// <summary>
		/// Runs SQL on the test-management stand-in as its administrator would.
		/// </summary>
		public Recordset Td(string sql)
		{
			Command cmd = Info.td.Command;
			cmd.CommandText = sql;
			return cmd.Execute();
		}

		public Bug NewBug(string summary, string status)
		{
			Bug bug = Info.td.BugFactory.AddItem(DBNull.Value);
			bug.set_Field("BG_SUMMARY", summary);
			bug.set_Field("BG_DESCRIPTION", "Steps: <open> & \"save\"");
			bug.set_Field("BG_STATUS", status);
			bug.Post();
			return bug;
		}

		public string File(string name, string content)
		{
			string path = Path.Combine(Root, name);
			System.IO.File.WriteAllText(path, content);
			return path;
		}

		public void AttachToBug(Bug bug, string nameOrAddress, int type)
		{
			TDAPIOLELib.Attachment att = bug.Attachments.AddItem(DBNull.Value);
			att.FileName = nameOrAddress;
			att.Type = type;
			att.Post();
		}

		/// <summary>
		/// The number of the defect's CR, from its CR-number field.
		/// </summary>
		public string CrOf(Bug bug)
		{
			bug.Refresh();
			return (string)bug.get_Field("BG_USER_01");
		}

		/// <summary>
		/// Links the defect to a new CR as the sync run does, and returns its number.
		/// </summary>
		public string LinkedCr(Bug bug)
		{
			Assert.True(new Sync().CreateCR(bug, Info, Log));
			return CrOf(bug);
		}

		public string CrValue(string cr, string attribute)
		{
			return Info.csapi.get_CRData(Info.theUser, cr, attribute).get_DataObjectbyName(attribute).Value;
		}

		/// <summary>
		/// Changes CR attributes as a change-server user does; a crstatus change is a transition.
		/// </summary>
		public void SetCr(string cr, string attribute, string value)
		{
			csObjectVector vector = Info.csapi.get_AttributeModifyCRData(Info.theUser, cr);
			vector.get_DataObjectbyName(attribute).Value = value;
			if (attribute == "crstatus")
				Info.csapi.get_TransitionCR(Info.theUser, vector);
			else
				Info.csapi.get_ModifyCR(Info.theUser, vector);
		}

		/// <summary>
		/// Moves the defect's audit trail in time, so that one side's change is the newer one.
		/// </summary>
		public void SetAuditTime(string time)
		{
			Td("UPDATE AUDIT_LOG SET AU_TIME = '" + time + "'");
		}

		public System.Collections.ArrayList CrAttachments(string cr)
		{
			Sync sync = new Sync();
			return sync.getArrayListFromCRAttachments(sync.getCRAttachments(cr, Info, Log), Log);
		}

		public void Dispose()
		{
			Info.td.Disconnect();
		}
	}
}
