/*
 * Drives the main window and the link wizard as real Windows Forms against a StubWorld, from
 * creating and deleting link files to writing a new one on Finish. Each test gets its own
 * instance, so its world, and the current directory set to that world's root, last for one test
 * only; Dispose closes every form and restores both. Message boxes would block a test, so
 * messages() closes them from a timer and returns their texts. wizardOnPage runs the settings
 * page's fetches directly, because its Next stops at the licence check, and then steps through the
 * pages. choose() raises the combo box's commit event that a user's pick would raise.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Caltavio.BusinessLogic;
using GlacialComponents.Controls.GlacialListView;
using MainApp;
using Xunit;

namespace Caltavio.Tests
{
	/// <summary>
	/// The link wizard's screens, shown as the program shows them, in a folder of their own with
	/// both stand-ins behind it.
	/// </summary>
	public class WizardTests : IDisposable
	{
		private StubWorld world = new StubWorld();
		private string startDir = Environment.CurrentDirectory;
		private UILogger logger = new UILogger();

		public WizardTests()
		{
			// The forms resolve link files against the current directory, so pointing it at
			// world.Root keeps their reads and writes, such as LinkFiles/tdcsLinks_002.xml, inside
			// this test's world.
			Environment.CurrentDirectory = world.Root;
		}

		public void Dispose()
		{
			// Copied first, because disposing a form removes it from Application.OpenForms during
			// the loop. The forms go before the world they read from is disposed.
			foreach (Form form in new ArrayList(Application.OpenForms))
				form.Dispose();
			Environment.CurrentDirectory = startDir;
			world.Dispose();
		}

		/// <summary>
		/// Runs the action, closing each message box it shows; returns their texts.
		/// </summary>
		private static ArrayList messages(Action action)
		{
			// The timer is a Forms timer, so it ticks on the UI thread while a modal box runs its
			// own message loop. Each tick reads one box's text through the private MessageBoxForm
			// type and msgbox_text field, then closes it so action() can go on. If no box appears,
			// the list comes back empty.
			ArrayList texts = new ArrayList();
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.GetType().Name == "MessageBoxForm")
					{
						texts.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
						form.Close();
						break;
					}
				}
			};
			timer.Start();
			action();
			timer.Dispose();
			return texts;
		}

		/// <summary>
		/// Looks only at direct children and matches the caption exactly. It returns null when
		/// nothing matches, so a later PerformClick would throw.
		/// </summary>
		private static Button button(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
				if (control is Button && control.Text == text)
					return (Button)control;
			return null;
		}

		private MyWizardForm newWizard(bool withServers)
		{
			MyWizardForm wizard = new MyWizardForm(logger);
			// Showing the form and pumping events creates the controls before the test fills them
			// in.
			wizard.Show();
			Application.DoEvents();
			wizardData data = wizard.wData;
			data.linkName_ctrl.Text = "Wizard link";
			// Without server details, Next fails at the connection step; the settings test relies
			// on that.
			if (withServers)
			{
				data.td_server_ctrl.Text = "tdserver"; data.td_domain_ctrl.Text = "DEFAULT"; data.td_project_ctrl.Text = "Demo";
				data.td_user_ctrl.Text = "alice"; data.td_password_ctrl.Text = "td-secret";
				data.cs_server_ctrl.Text = "csserver"; data.cs_user_ctrl.Text = "bob"; data.cs_password_ctrl.Text = "cs-secret";
				data.cs_database_ctrl.Text = "maindb";
			}
			return wizard;
		}

		/// <summary>
		/// A wizard on the page with that index, its data filled by the same fetches as the
		/// settings page's Next, started behind the licence check that stops Next.
		/// </summary>
		private MyWizardForm wizardOnPage(int page)
		{
			MyWizardForm wizard = newWizard(true);
			LinkData fetch = new LinkData(logger);
			// reloadTDInfo has to succeed before any page can be filled. reloadCSInfo runs inside
			// messages() because it shows the licence box, which would otherwise block.
			Assert.True(fetch.reloadTDInfo(wizard.wData, 0));
			messages(delegate { fetch.reloadCSInfo(wizard.wData, 0); });
			// Steps through every page up to the target in order, and does not jump straight to
			// it.
			for (int i = 1; i <= page; i++)
				wizard.SetActivePage(i);
			return wizard;
		}

		private static GLVItem row(GlacialListView list, string text)
		{
			foreach (GLVItem item in list.Items)
				if (item.Text == text)
					return item;
			return null;
		}

		/// <summary>
		/// Setting SelectedItem in code does not raise SelectionChangeCommitted, so the protected
		/// raiser is called through reflection to run the wizard's handler as a user's pick would.
		/// </summary>
		private static void choose(ComboBox comboBox, string text)
		{
			comboBox.SelectedItem = text;
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(comboBox, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void MainWindowListsDeletesAndOpensTheWizard()
		{
			Form1 main = new Form1();
			main.Show();
			Application.DoEvents();
			ListView links = null;
			foreach (Control control in main.Controls)
				if (control is ListView)
					links = (ListView)control;
			Assert.Equal(new[] { "Demo link", "tdcsLinks_001.xml" },
				new[] { links.Items[0].SubItems[0].Text, links.Items[0].SubItems[1].Text });

			bool wizardOpened = false;
			Timer timer = new Timer();
			timer.Interval = 100;
			// "New..." opens the wizard modally, so PerformClick only returns after this tick
			// records whether the wizard was visible and closes it.
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is MyWizardForm)
					{
						wizardOpened = form.Visible;
						form.Close();
						break;
					}
				}
			};
			timer.Start();
			button(main, "New...").PerformClick();
			timer.Dispose();
			Assert.True(wizardOpened);

			links.Items[0].Selected = true;
			button(main, "Delete").PerformClick();
			// Delete must remove both the link file from disk and its row from the list.
			Assert.False(File.Exists(world.LinkFile));
			Assert.Empty(links.Items);
		}

		[Fact]
		public void SettingsPageStaysWithoutAConnectionAndWithoutALicence()
		{
			MyWizardForm wizard = newWizard(false);
			ArrayList shown = messages(delegate { button(wizard, "Next >").PerformClick(); });
			// With empty server fields, the first and only message is the connection failure, and
			// the wizard stays on the settings page.
			Assert.StartsWith("Can not connect to Quality Center Server", (string)Assert.Single(shown));
			Assert.IsType<SettingsPage>(wizard.ActivePage);

			wizard.Dispose();
			wizard = newWizard(true);
			// With the servers filled in, the connection succeeds but the licence check shows one
			// box, and the page still does not change.
			shown = messages(delegate { button(wizard, "Next >").PerformClick(); });
			Assert.Equal(new object[] { "The specified Northwind Change server is not licensed for this integration." }, shown.ToArray());
			Assert.IsType<SettingsPage>(wizard.ActivePage);
		}

		[Fact]
		public void AttributePageListsEveryFieldWithTheDefaultsAndLocksTheCRNumberField()
		{
			MyWizardForm wizard = wizardOnPage(1);
			GlacialListView list = wizard.wData.attrMapping_ctrl;
			Assert.Equal(wizard.wData.tdAttrs.Count, list.Items.Count);
			Assert.Equal(new[] { "crstatus", "SYNC_ON" }, new[] { row(list, "BG_STATUS").SubItems[1].Text, row(list, "BG_STATUS").SubItems[2].Text });
			Assert.Equal("problem_description", row(list, "BG_DESCRIPTION").SubItems[1].Text);
			Assert.Equal(new[] { "None", "SYNC_OFF" }, new[] { row(list, "BG_SEVERITY").SubItems[1].Text, row(list, "BG_SEVERITY").SubItems[2].Text });
			GLVItem crField = row(list, "BG_USER_01");
			Assert.Equal(new[] { "problem_number", "SYNC_CCM2TD" }, new[] { crField.SubItems[1].Text, crField.SubItems[2].Text });
			// The CR number row is locked: BeginCellEdit returns no editor for its attribute or
			// sync column.
			Assert.Null(list.BeginCellEdit(crField, 1));
			Assert.Null(list.BeginCellEdit(crField, 2));

			ComboBox attributes = list.BeginCellEdit(row(list, "BG_SEVERITY"), 1);
			Assert.Equal("None", attributes.Items[0]);
			// The attribute editor lists "None" first and then every CR attribute in the order
			// csAttrs holds them.
			Assert.Equal(wizard.wData.csAttrs.ToArray(), new ArrayList(attributes.Items).GetRange(1, attributes.Items.Count - 1).ToArray());
			ComboBox syncTypes = list.BeginCellEdit(row(list, "BG_SEVERITY"), 2);
			Assert.Equal(new object[] { "SYNC_ON", "SYNC_OFF", "SYNC_TD2CCM", "SYNC_CCM2TD" }, new ArrayList(syncTypes.Items).ToArray());
		}

		[Fact]
		public void RefreshingTheAttributeTabShowsTheAttributesTheServersStillHave()
		{
			MyWizardForm wizard = wizardOnPage(1);
			GlacialListView list = wizard.wData.attrMapping_ctrl;
			// After a refresh, a mapping to an attribute the server lacks falls back to "None".
			// The CR number row gets problem_number back, and a valid mapping such as crstatus
			// stays.
			row(list, "BG_SEVERITY").SubItems[1].Text = "no_longer_there";
			row(list, "BG_USER_01").SubItems[1].Text = "None";
			LinkData data = new LinkData(wizard.wData, logger);
			Assert.True(data.reGetTDInfo(1) && data.reGetCSInfo(1));
			data.refreshAttributeTab(list, data);
			Assert.Equal("None", row(list, "BG_SEVERITY").SubItems[1].Text);
			Assert.Equal("problem_number", row(list, "BG_USER_01").SubItems[1].Text);
			Assert.Equal("crstatus", row(list, "BG_STATUS").SubItems[1].Text);
		}

		[Fact]
		public void ChoosingAnAttributeThatAnotherFieldMapsWarnsAndResetsToNone()
		{
			MyWizardForm wizard = wizardOnPage(1);
			GlacialListView list = wizard.wData.attrMapping_ctrl;
			ComboBox comboBox = list.BeginCellEdit(row(list, "BG_SEVERITY"), 1);
			// crstatus is already mapped by BG_STATUS, so choosing it again shows one warning and
			// resets the row to "None". The second choice, severity, is free and shows nothing.
			ArrayList shown = messages(delegate { choose(comboBox, "crstatus"); });
			Assert.StartsWith("This CR attribute is already mapped.", (string)Assert.Single(shown));
			Assert.Equal("None", row(list, "BG_SEVERITY").SubItems[1].Text);

			comboBox = list.BeginCellEdit(row(list, "BG_SEVERITY"), 1);
			Assert.Empty(messages(delegate { choose(comboBox, "severity"); }));
			Assert.Equal("severity", row(list, "BG_SEVERITY").SubItems[1].Text);
		}

		[Fact]
		public void SyncStatePageChecksTheCommonDefectStates()
		{
			// An extra defect state is added to the list, so it shows up as the only unchecked row
			// after the common six.
			world.Td("INSERT INTO LISTS (LS_LIST_NAME, LS_VALUE) VALUES ('BG_STATUS', 'Deferred')");
			MyWizardForm wizard = wizardOnPage(2);
			ArrayList checkedStates = new ArrayList(), uncheckedStates = new ArrayList();
			foreach (GLVItem item in wizard.wData.syncState_ctrl.Items)
				(item.SubItems[0].Checked ? checkedStates : uncheckedStates).Add(item.Text);
			Assert.Equal(new object[] { "New", "Open", "Fixed", "Closed", "Rejected", "Reopen" }, checkedStates.ToArray());
			Assert.Equal(new object[] { "Deferred" }, uncheckedStates.ToArray());
		}

		[Fact]
		public void LifecyclePagePairsTheStatesAndOffersTheSubmitForms()
		{
			MyWizardForm wizard = wizardOnPage(3);
			GlacialListView ccm2td = wizard.wData.statusMapping_CCM2TD_ctrl, td2ccm = wizard.wData.statusMapping_TD2CCM_ctrl;
			// One row for each of the nine CR states. The editor for a CR state offers defect
			// states, Reopen among them.
			Assert.Equal(9, ccm2td.Items.Count);
			Assert.Equal("New", row(ccm2td, "entered").SubItems[1].Text);
			Assert.Equal("Fixed", row(ccm2td, "resolved").SubItems[1].Text);
			Assert.Equal("Rejected", row(ccm2td, "duplicate").SubItems[1].Text);
			Assert.Equal("concluded", row(td2ccm, "Closed").SubItems[1].Text);
			Assert.Equal("assigned", row(td2ccm, "Reopen").SubItems[1].Text);
			Assert.Equal("problem_submit", wizard.wData.sForm_ctrl.Text);
			ComboBox states = ccm2td.BeginCellEdit(row(ccm2td, "deferred"), 1);
			Assert.Contains("Reopen", new ArrayList(states.Items).ToArray());
		}

		[Fact]
		public void FinishWritesTheNextLinkFileThatTheServiceReads()
		{
			MyWizardForm wizard = wizardOnPage(1);
			GlacialListView list = wizard.wData.attrMapping_ctrl;
			choose(list.BeginCellEdit(row(list, "BG_SEVERITY"), 1), "severity");
			// Changes the severity mapping and its direction, the sync time and the excluded
			// states, so the file read back below can show each one kept.
			choose(list.BeginCellEdit(row(list, "BG_SEVERITY"), 2), "SYNC_CCM2TD");
			wizard.wData.syncTime_ctrl.Text = "5";
			wizard.SetActivePage(2);
			row(wizard.wData.syncState_ctrl, "Rejected").SubItems[0].Checked = false;
			wizard.SetActivePage(3);
			button(wizard, "Finish").PerformClick();

			// tdcsLinks_001.xml already exists, as the main window test lists it, so Finish must
			// write the next number, 002.
			WorkerFormatter info = new WorkerFormatter(Path.Combine(world.Root, "LinkFiles", "tdcsLinks_002.xml"), world.Log);
			Assert.True(info.readLinkInformation());
			Assert.Equal("Wizard link", info.LinkName);
			Assert.Equal("td-secret", info.TDpassword);
			Assert.Equal("severity", info.attributemap["BG_SEVERITY"]);
			Assert.Equal("SYNC_CCM2TD", info.syncMethodMap["BG_SEVERITY"]);
			Assert.Equal("problem_number", info.attributemap["BG_USER_01"]);
			Assert.Equal("Fixed", info.csstatusmap["resolved"]);
			Assert.Equal(new object[] { "Rejected" }, info.notSyncTdStates.ToArray());
			Assert.Equal("problem_submit", info.CSSubmitform);
			Assert.Equal("5", info.synctime);
			// FindSystemTimeZoneById throws for an unknown ID, so this passes only if the saved
			// time zone ID exists on this machine.
			Assert.NotNull(TimeZoneInfo.FindSystemTimeZoneById(info.TDTimezoneId));
		}
	}
}
