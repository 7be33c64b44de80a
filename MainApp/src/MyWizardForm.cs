/*
 * Holds the four pages in a fixed order and shows one at a time. current is the index of the
 * visible page. Each page reaches wData and the buttons through its Wizard reference, and can
 * refuse to be shown by returning false from OnSetActive. Next moves on only when the active
 * page's OnWizardNext returns non-null. Finish saves a LinkData built from wData as a new link
 * file and closes with OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MainApp
{
	/// <summary>
	/// The link wizard: its pages in order, with Back, Next, Finish and Cancel. Finish saves the
	/// link as the next link file.
	/// </summary>
	public class MyWizardForm : Form
	{
		/// <summary>
		/// Shared by every page: each one stores its controls here on its first visit, and
		/// finishClick builds the link from it.
		/// </summary>
		public wizardData wData = new wizardData();
		private ArrayList pages = new ArrayList();
		/// <summary>
		/// Stays -1 until the first page is shown. ActivePage on -1 would throw.
		/// </summary>
		private int current = -1;
		private UILogger logger;
		private Button backButton = new Button();
		private Button nextButton = new Button();
		private Button finishButton = new Button();
		private Button cancelButton = new Button();

		public MyWizardForm(UILogger logger)
		{
			this.logger = logger;
			Text = "New Link";
			ClientSize = new Size(646, 360);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			pages.Add(new SettingsPage(logger));
			pages.Add(new AttributeMapPage(logger));
			pages.Add(new SyncStatePage());
			pages.Add(new LifecyclePage(logger));
			foreach (SmartWizPage page in pages)
			{
				// Wizard must be set before SetActivePage, because each page's OnSetActive reads
				// it.
				page.Wizard = this;
				page.Visible = false;
				Controls.Add(page);
			}
			addButton(backButton, "< Back", 316, new EventHandler(backClick));
			addButton(nextButton, "Next >", 398, new EventHandler(nextClick));
			addButton(finishButton, "Finish", 480, new EventHandler(finishClick));
			addButton(cancelButton, "Cancel", 562, new EventHandler(cancelClick));
			// Escape presses Cancel.
			CancelButton = cancelButton;
			SetActivePage(0);
		}

		private void addButton(Button button, string text, int left, EventHandler click)
		{
			button.Text = text;
			button.SetBounds(left, 324, 76, 26);
			button.Click += click;
			Controls.Add(button);
		}

		public void SetWizardButtons(WizardButton buttons)
		{
			backButton.Enabled = (buttons & WizardButton.Back) != 0;
			nextButton.Enabled = (buttons & WizardButton.Next) != 0;
			finishButton.Enabled = (buttons & WizardButton.Finish) != 0;
		}

		/// <summary>
		/// Shows the page with that index, if it agrees to be shown.
		/// </summary>
		public void SetActivePage(int index)
		{
			// The index is not checked here. Going back past the first page or on past the last is
			// prevented only by the buttons each page enables.
			SmartWizPage page = (SmartWizPage)pages[index];
			if (!page.OnSetActive())
			{
				return;
			}
			// This is set only after OnSetActive has run, so during a page's first activation it
			// is still false. The pages rely on that to hand over their controls exactly once.
			page.beenHereBefore = true;
			if (current >= 0)
			{
				((SmartWizPage)pages[current]).Visible = false;
			}
			current = index;
			page.Visible = true;
		}

		public SmartWizPage ActivePage
		{
			get { return (SmartWizPage)pages[current]; }
		}

		private void backClick(object sender, EventArgs e)
		{
			SetActivePage(current - 1);
		}

		private void nextClick(object sender, EventArgs e)
		{
			// A page returns null to stay where it is, as SettingsPage does when a fetch fails.
			if (ActivePage.OnWizardNext() != null)
			{
				SetActivePage(current + 1);
			}
		}

		/// <summary>
		/// Saves the link as the next link file in LinkFiles.
		/// </summary>
		private void finishClick(object sender, EventArgs e)
		{
			LinkData link = new LinkData(wData, logger);
			string file = new LinkFiles().getNextLinkFileFullPath();
			link.save(file);
			logger.info("Link " + link.link_name + " saved to " + file);
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancelClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
