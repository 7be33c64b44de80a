using System;
using System.Collections;
using System.Windows.Forms;
using GlacialComponents.Controls.GlacialListView;

namespace MainApp
{
	/// <summary>
	/// What the wizard pages share: the controls each page hands over on its first visit, the
	/// lists fetched from both servers, and which pages must rebuild their lists.
	/// </summary>
	public class wizardData
	{
		public const string SYNC_ON = "SYNC_ON";
		public const string SYNC_OFF = "SYNC_OFF";
		public const string SYNC_TD2CCM = "SYNC_TD2CCM";
		public const string SYNC_CCM2TD = "SYNC_CCM2TD";

		/// <summary>
		/// The standard defect fields' starting mapping on the attribute page.
		/// </summary>
		public static SyncMapping defaultMapping = new SyncMapping();

		static wizardData()
		{
			defaultMapping.setMapping("BG_STATUS", "crstatus", SYNC_ON);
			defaultMapping.setMapping("BG_SUMMARY", "problem_synopsis", SYNC_ON);
			defaultMapping.setMapping("BG_DESCRIPTION", "problem_description", SYNC_ON);
		}

		public string[] syncTypes = { SYNC_ON, SYNC_OFF, SYNC_TD2CCM, SYNC_CCM2TD };
		public string defaultTimezone = TimeZoneInfo.Local.DisplayName;

		// Settings page
		public TextBox linkName_ctrl;
		public TextBox td_server_ctrl;
		public TextBox td_domain_ctrl;
		public TextBox td_project_ctrl;
		public TextBox td_user_ctrl;
		public TextBox td_password_ctrl;
		public ComboBox td_timezone_ctrl;
		public TextBox cs_server_ctrl;
		public TextBox cs_user_ctrl;
		public TextBox cs_password_ctrl;
		public TextBox cs_database_ctrl;
		public ComboBox cs_timezone_ctrl;
		public TextBox td_query_ctrl;
		public TextBox cs_query_ctrl;
		public CheckBox cs_importcr_ctrl;
		public TextBox syncTime_ctrl;
		public ComboBox syncTimeUnit_ctrl;
		public Control eventLog_ctrl;

		// Attribute, sync state and lifecycle pages
		public GlacialListView attrMapping_ctrl;
		public GlacialListView syncState_ctrl;
		public GlacialListView statusMapping_CCM2TD_ctrl;
		public GlacialListView statusMapping_TD2CCM_ctrl;
		public ComboBox sForm_ctrl;

		// Fetched from the servers
		public ArrayList tdAttrs = new ArrayList();
		public ArrayList tdStatus = new ArrayList();
		public SyncMapping userMapping = new SyncMapping();
		public ArrayList csAttrs = new ArrayList();
		public ArrayList csStatus = new ArrayList();
		public ArrayList sForms = new ArrayList();

		public bool need_reload_AttributeMapPage = true;
		public bool need_reload_SyncStatePage = true;
		public bool need_reload_StatusPage = true;
	}
}
