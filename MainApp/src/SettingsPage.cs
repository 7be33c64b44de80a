/*
 * The first wizard page: labelled inputs for the link name, both servers' connections and time
 * zones, the queries and the sync interval. On its first activation each control is handed to
 * wizardData, so later pages and LinkData read the values straight from the controls. Both
 * time-zone boxes list the zones of LinkData.SetTimeZoneList and start on the local zone. Next
 * fetches the fields, states and forms of both servers, and only after both succeed marks the
 * three later pages for a refill.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MainApp
{
	/// <summary>
	/// First wizard page: the link's name, both servers' connection settings and time zones, the
	/// custom queries and the sync time. Next fetches the fields, states and forms of both
	/// servers and goes on only when both fetches succeed.
	/// </summary>
	public class SettingsPage : SmartWizPage
	{
		private UILogger logger;
		private TextBox linkName = new TextBox();
		private TextBox tdServer = new TextBox();
		private TextBox tdDomain = new TextBox();
		private TextBox tdProject = new TextBox();
		private TextBox tdUser = new TextBox();
		private TextBox tdPassword = new TextBox();
		private ComboBox tdTimezone = new ComboBox();
		private TextBox csServer = new TextBox();
		private TextBox csUser = new TextBox();
		private TextBox csPassword = new TextBox();
		private TextBox csDatabase = new TextBox();
		private ComboBox csTimezone = new ComboBox();
		private TextBox tdQuery = new TextBox();
		private TextBox csQuery = new TextBox();
		private CheckBox importCR = new CheckBox();
		private TextBox syncTime = new TextBox();
		private ComboBox syncTimeUnit = new ComboBox();

		public SettingsPage(UILogger inLogger)
		{
			logger = inLogger;
			Size = new Size(646, 313);
			m_titleLabel.Size = new Size(410, 20);
			m_titleLabel.Text = "Link Settings";
			m_subtitleLabel.SetBounds(32, 32, 500, 20);
			m_subtitleLabel.Text = "The servers to keep in sync, and how often";
			// The arguments are the parent, label, field, left, top and field width. Every field
			// sits 100 pixels right of its label's left edge.
			addField(this, "Link name:", linkName, 8, 68, 200);

			GroupBox td = new GroupBox();
			td.Text = "Quality Center";
			td.SetBounds(8, 92, 312, 164);
			addField(td, "Server:", tdServer, 8, 18, 180);
			addField(td, "Domain:", tdDomain, 8, 42, 180);
			addField(td, "Project:", tdProject, 8, 66, 180);
			addField(td, "User:", tdUser, 8, 90, 180);
			addField(td, "Password:", tdPassword, 8, 114, 180);
			addField(td, "Time zone:", tdTimezone, 8, 138, 180);

			GroupBox cs = new GroupBox();
			cs.Text = "Change";
			cs.SetBounds(326, 92, 312, 164);
			addField(cs, "Server:", csServer, 8, 18, 180);
			addField(cs, "User:", csUser, 8, 42, 180);
			addField(cs, "Password:", csPassword, 8, 66, 180);
			addField(cs, "Database:", csDatabase, 8, 90, 180);
			addField(cs, "Time zone:", csTimezone, 8, 114, 180);
			Controls.Add(td);
			Controls.Add(cs);

			addField(this, "TD query:", tdQuery, 8, 262, 200);
			addField(this, "CS query:", csQuery, 326, 262, 200);
			// The CS query starts out as a query for problem objects.
			csQuery.Text = "(cvtype='problem')";
			importCR.Text = "Import new CRs of the CS query";
			importCR.SetBounds(8, 288, 300, 22);
			Controls.Add(importCR);
			addField(this, "Sync every:", syncTime, 326, 288, 50);
			// The default interval is 1 Minute, because the unit box starts on its first entry.
			syncTime.Text = "1";
			syncTimeUnit.DropDownStyle = ComboBoxStyle.DropDownList;
			syncTimeUnit.Items.AddRange(new object[] { "Minutes", "Hours", "Days" });
			syncTimeUnit.SelectedIndex = 0;
			syncTimeUnit.SetBounds(510, 288, 90, 22);
			Controls.Add(syncTimeUnit);
			tdPassword.PasswordChar = '*';
			csPassword.PasswordChar = '*';

			// LinkData is used here only for its time zones. timeZoneList holds the names shown,
			// and timeZoneHash maps each name to a system time zone ID.
			LinkData zones = new LinkData(logger);
			zones.SetTimeZoneList();
			foreach (ComboBox zone in new ComboBox[] { tdTimezone, csTimezone })
			{
				zone.DropDownStyle = ComboBoxStyle.DropDownList;
				zone.Items.AddRange(zones.timeZoneList.ToArray());
				// localZone can return null, and then the box starts with no zone selected.
				zone.SelectedItem = localZone(zones);
			}
		}

		private static void addField(Control parent, string label, Control field, int left, int top, int width)
		{
			Label text = new Label();
			text.Text = label;
			// The label sits 3 pixels lower than its 22-high field, which lines up their text.
			text.SetBounds(left, top + 3, 96, 20);
			field.SetBounds(left + 100, top, width, 22);
			parent.Controls.Add(text);
			parent.Controls.Add(field);
		}

		/// <summary>
		/// The local time zone's name in the list; else the first zone with the local offset now.
		/// </summary>
		private static string localZone(LinkData zones)
		{
			// An exact match on the local zone's display name wins first.
			string local = TimeZoneInfo.Local.DisplayName;
			if (zones.timeZoneList.Contains(local))
			{
				return local;
			}
			// The offset is taken at this moment, so daylight saving counts. At +01:00 now, the
			// first listed zone that is also at +01:00 now is chosen.
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
			foreach (string name in zones.timeZoneList)
			{
				// FindSystemTimeZoneById throws if the ID in timeZoneHash is not a zone of this
				// system.
				if (TimeZoneInfo.FindSystemTimeZoneById((string)zones.timeZoneHash[name]).GetUtcOffset(DateTime.Now) == offset)
				{
					return name;
				}
			}
			// Null when no listed zone has the local offset now.
			return null;
		}

		public override bool OnSetActive()
		{
			if (!base.OnSetActive())
				return false;
			// The first page enables only Next.
			Wizard.SetWizardButtons(WizardButton.Next);
			wizardData data = Wizard.wData;
			// The controls are handed to the shared wizard data on the first visit.
			if (!beenHereBefore)
			{
				data.linkName_ctrl = linkName;
				data.td_server_ctrl = tdServer;
				data.td_domain_ctrl = tdDomain;
				data.td_project_ctrl = tdProject;
				data.td_user_ctrl = tdUser;
				data.td_password_ctrl = tdPassword;
				data.td_timezone_ctrl = tdTimezone;
				data.cs_server_ctrl = csServer;
				data.cs_user_ctrl = csUser;
				data.cs_password_ctrl = csPassword;
				data.cs_database_ctrl = csDatabase;
				data.cs_timezone_ctrl = csTimezone;
				data.td_query_ctrl = tdQuery;
				data.cs_query_ctrl = csQuery;
				data.cs_importcr_ctrl = importCR;
				data.syncTime_ctrl = syncTime;
				data.syncTimeUnit_ctrl = syncTimeUnit;
			}
			return true;
		}

		/// <summary>
		/// Fetches from both servers; stays on the page unless both fetches succeed.
		/// </summary>
		public override string OnWizardNext()
		{
			wizardData data = Wizard.wData;
			// The fetches block the UI thread, so the wait cursor shows until they return.
			Wizard.Cursor = Cursors.WaitCursor;
			LinkData ld = new LinkData(logger);
			// The && stops early, so the CS fetch is not tried when the TD fetch fails.
			bool fetched = ld.reloadTDInfo(data, 0) && ld.reloadCSInfo(data, 0);
			Wizard.Cursor = Cursors.Default;
			if (!fetched)
			{
				return null;
			}
			// The reload flags are set only after both fetches succeed, so a failed Next leaves
			// the later pages as they were.
			data.need_reload_AttributeMapPage = true;
			data.need_reload_SyncStatePage = true;
			data.need_reload_StatusPage = true;
			// Any non-null value, here "", tells nextClick to move to the next page.
			return "";
		}
	}
}
