/*
 * A wizard page shows a one-column checkbox list of defect states, and a small class stores
 * per-attribute mappings. When the page is activated and the shared wizard data asks for a reload,
 * the list is rebuilt from wData.tdStatus. Six known states start checked and every other state
 * starts unchecked. SyncMapping keeps two tables keyed by the same attribute name and returns
 * defaults for attributes that were never set.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using GlacialComponents.Controls.GlacialListView;

namespace MainApp
{
	public class SyncStatePage : SmartWizPage
	{
        private System.Windows.Forms.Label label3;

        private GlacialComponents.Controls.GlacialListView.GlacialListView glacialList1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public Form1 myParentForm = null;

        public SyncStatePage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            GlacialComponents.Controls.GlacialListView.GLVColumn glacialListColumn1 = new GlacialComponents.Controls.GlacialListView.GLVColumn();
            this.label3 = new System.Windows.Forms.Label();
            this.glacialList1 = new GlacialComponents.Controls.GlacialListView.GlacialListView("YOUR_GLACIALLISTVIEW_LICENSE_KEY");
            this.SuspendLayout();
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.Size = new System.Drawing.Size(410, 20);
            this.m_titleLabel.Text = " HP Quality Center Defect States Needed to be Syncronized";
            // 
            // m_subtitleLabel
            // 
            this.m_subtitleLabel.Location = new System.Drawing.Point(41, 35);
            this.m_subtitleLabel.Size = new System.Drawing.Size(389, 20);
            this.m_subtitleLabel.Text = "";
            // 
            // m_headerPanel
            // 
            this.m_headerPanel.Size = new System.Drawing.Size(646, 58);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(72, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(280, 16);
            this.label3.TabIndex = 10;
            this.label3.Text = "Please check the Defect states you want to sync :";
            // 
            // glacialList1
            // 
            this.glacialList1.AutoHeight = true;
            this.glacialList1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            glacialListColumn1.CheckBoxes = true;
            glacialListColumn1.ImageIndex = -1;
            glacialListColumn1.Name = "Column2";
            glacialListColumn1.Text = "Quality Center Defect State";
            glacialListColumn1.Width = 180;
            this.glacialList1.Columns.AddRange(new GlacialComponents.Controls.GlacialListView.GLVColumn[] {
            glacialListColumn1});
            this.glacialList1.ControlStyle = GlacialComponents.Controls.GlacialListView.GLVControlStyles.Flat;
            this.glacialList1.HeaderHeight = 22;
            this.glacialList1.HotTrackingColor = System.Drawing.Color.LightGray;
            this.glacialList1.ItemHeight = 17;
            this.glacialList1.Location = new System.Drawing.Point(73, 104);
            this.glacialList1.Name = "glacialList1";
            this.glacialList1.SelectedTextColor = System.Drawing.Color.White;
            this.glacialList1.SelectionColor = System.Drawing.Color.DarkBlue;
            this.glacialList1.ShowFocusRect = false;
            this.glacialList1.Size = new System.Drawing.Size(192, 191);
            this.glacialList1.TabIndex = 11;
            this.glacialList1.Text = "glacialList1";
            this.glacialList1.UnfocusedSelectionColor = System.Drawing.SystemColors.Control;
            // 
            // SyncStatePage
            // 
            this.Controls.Add(this.glacialList1);
            this.Controls.Add(this.label3);
            this.Name = "SyncStatePage";
            this.Size = new System.Drawing.Size(646, 313);
            this.Controls.SetChildIndex(this.m_headerPanel, 0);
            this.Controls.SetChildIndex(this.m_headerSeparator, 0);
            this.Controls.SetChildIndex(this.m_titleLabel, 0);
            this.Controls.SetChildIndex(this.m_subtitleLabel, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.glacialList1, 0);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// If the base refuses activation, this returns false and changes nothing; otherwise it
        /// enables only Back and Next.
        /// </summary>
        public override bool OnSetActive()
        {
            if (!base.OnSetActive())
            {
                return false;
            }

            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);

            wizardData wData = this.Wizard.wData;
            // On the first visit only, the page's list control is stored in the shared wizard
            // data.
            if (!beenHereBefore)
            {
                wData.syncState_ctrl = glacialList1;
            }

            // The list is rebuilt only while the reload flag is set, and the flag is then cleared.
            // Later visits keep the user's checks until something sets the flag again.
            if (wData.need_reload_SyncStatePage)
            {
                this.Wizard.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                glacialList1.Items.Clear();
                foreach (string s in wData.tdStatus)
                {
                    GLVItem myItem = glacialList1.Items.Add(s);
                    // The six listed states fall through to the check below. Any other state is
                    // unchecked, and continue skips that line, so "Fixed" is checked and
                    // "Deferred" is not.
                    switch (s)
                    {
                        case "Closed":
                        case "Fixed":
                        case "New":
                        case "Open":
                        case "Rejected":
                        case "Reopen":
                            break;
                        default:
                            myItem.SubItems[0].Checked = false;
                            continue;
                    }

                    myItem.SubItems[0].Checked = true;
                }

                wData.need_reload_SyncStatePage = false;

                this.Wizard.Cursor = System.Windows.Forms.Cursors.Default;
            }

            return true;
        }
	}

    public class SyncMapping
    {
        /// <summary>
        /// setMapping always writes both tables together under the same key.
        /// </summary>
        private Hashtable mappedCsAttr = new Hashtable();
        private Hashtable mappedSyncType = new Hashtable();

        public SyncMapping()
        {
        }

        /// <summary>
        /// Returns true once setMapping has stored tdAttr, whatever values were stored.
        /// </summary>
        public bool hasMapping(string tdAttr)
        {
            if (this.mappedCsAttr.ContainsKey(tdAttr))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A repeated tdAttr overwrites the earlier pair, and a null tdAttr makes the Hashtable
        /// indexer throw.
        /// </summary>
        public void setMapping(string tdAttr, string csAttr, string syncType)
        {
            this.mappedCsAttr[tdAttr] = csAttr;
            this.mappedSyncType[tdAttr] = syncType;
        }

        /// <summary>
        /// Returns a pair of {attribute, sync type}, looked up in each table separately. An
        /// unmapped tdAttr yields {"None", "SYNC_OFF"}.
        /// </summary>
        public string[] getMapping(string tdAttr)
        {
            string mCsAttr = "None";
            if (this.mappedCsAttr.ContainsKey(tdAttr))
            {
                mCsAttr = (string)this.mappedCsAttr[tdAttr];
            }

            string mSyncType = "SYNC_OFF";
            if (this.mappedSyncType.ContainsKey(tdAttr))
            {
                mSyncType = (string)this.mappedSyncType[tdAttr];
            }

            string[] result = { mCsAttr, mSyncType };

            return result;
        }

    }
}
