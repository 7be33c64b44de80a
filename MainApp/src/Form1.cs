/*
 * Lists every link that LinkFiles.getAllLinks returns, one row per link, with the row's Tag
 * holding its LinkData. New opens the link wizard and Delete removes the selected link's file.
 * After either one, the whole list is read again from LinkFiles, so the rows always follow the
 * files on disk.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MainApp
{
	/// <summary>
	/// The main window: the links in LinkFiles, with New... (the link wizard) and Delete.
	/// </summary>
	public class Form1 : Form
	{
		private UILogger logger = new UILogger();
		private ListView links = new ListView();
		private Button newButton = new Button();
		private Button deleteButton = new Button();

		public Form1()
		{
			Text = "Change Lifecycle Manager";
			ClientSize = new Size(560, 300);
			links.SetBounds(8, 8, 440, 284);
			links.View = View.Details;
			links.FullRowSelect = true;
			// Keeps the selected row visible while a button has the focus.
			links.HideSelection = false;
			// With one selection at most, SelectedItems[0] in deleteClick is the only selected
			// row.
			links.MultiSelect = false;
			links.Columns.Add("Link name", 200);
			links.Columns.Add("Link file", 230);
			newButton.Text = "New...";
			newButton.SetBounds(460, 8, 90, 26);
			newButton.Click += new EventHandler(newClick);
			deleteButton.Text = "Delete";
			deleteButton.SetBounds(460, 40, 90, 26);
			deleteButton.Click += new EventHandler(deleteClick);
			Controls.Add(links);
			Controls.Add(newButton);
			Controls.Add(deleteButton);
			refreshLinks();
		}

		/// <summary>
		/// WinForms dialogs and COM components need a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Form1());
		}

		private void refreshLinks()
		{
			links.Items.Clear();
			foreach (LinkData link in new LinkFiles().getAllLinks())
			{
				ListViewItem item = new ListViewItem(new string[] { link.link_name, System.IO.Path.GetFileName(link.getFullPath()) });
				item.Tag = link;
				links.Items.Add(item);
			}
		}

		private void newClick(object sender, EventArgs e)
		{
			using (MyWizardForm wizard = new MyWizardForm(logger))
			{
				// Only the wizard's Finish sets OK, so a cancelled wizard leaves the list as it
				// was.
				if (wizard.ShowDialog(this) == DialogResult.OK)
				{
					refreshLinks();
				}
			}
		}

		private void deleteClick(object sender, EventArgs e)
		{
			// Without a selected row, Delete does nothing.
			if (links.SelectedItems.Count > 0)
			{
				((LinkData)links.SelectedItems[0].Tag).deleteFile();
				refreshLinks();
			}
		}
	}
}
