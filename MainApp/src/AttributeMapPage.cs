/*
 * A wizard page shows a three-column grid that maps each defect field to a CR attribute and a sync
 * method. When the page becomes active with the shared wizard data's reload flag set, it
 * reconciles the grid rows against the current defect field list. The Refresh button first reloads
 * both attribute lists, then reconciles the grid and marks the status pages for reload. Each cell
 * edit fills its combo box from the shared data. Choosing a CR attribute that another row already
 * uses is rejected and reset to "None".
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using GlacialComponents.Controls;
using GlacialComponents.Controls.GlacialListView;
using GlacialComponents.Controls.GLVCommon;
namespace MainApp
{
	/// <summary>
	/// Summary description for AttributeMapPage.
	/// </summary>
	public class AttributeMapPage : SmartWizPage
	{
		#region declarations
		private GlacialListView glacialList1;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.IContainer components;
		private UILogger logger;
		#endregion

		#region constructor
		public AttributeMapPage(UILogger inLogger)
		{
			logger = inLogger;
			InitializeComponent();
		}// AttributeMapPage constructor

		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			GlacialComponents.Controls.GlacialListView.GLVColumn glvColumn1 = new GlacialComponents.Controls.GlacialListView.GLVColumn();
			GlacialComponents.Controls.GlacialListView.GLVColumn glvColumn2 = new GlacialComponents.Controls.GlacialListView.GLVColumn();
			GlacialComponents.Controls.GlacialListView.GLVColumn glvColumn3 = new GlacialComponents.Controls.GlacialListView.GLVColumn();
			this.glacialList1 = new GlacialComponents.Controls.GlacialListView.GlacialListView("18605EB34CE6E5D6EA36C62A1408BB78");
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_titleLabel
			// 
			this.m_titleLabel.Size = new System.Drawing.Size(410, 30);
			this.m_titleLabel.Text = "Defect Attribute Mapping";
			// 
			// m_subtitleLabel
			// 
			this.m_subtitleLabel.Location = new System.Drawing.Point(32, 32);
			this.m_subtitleLabel.Size = new System.Drawing.Size(77, 10);
			this.m_subtitleLabel.Text = null;
			// 
			// m_headerPanel
			// 
			this.m_headerPanel.Size = new System.Drawing.Size(647, 60);
			// 
			// m_headerSeparator
			// 
			this.m_headerSeparator.Size = new System.Drawing.Size(649, 2);
			// 
			// glacialList1
			// 
			this.glacialList1.AutoHeight = true;
			this.glacialList1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			glvColumn1.ImageIndex = -1;
			glvColumn1.Name = "Column1";
			glvColumn1.Text = "Quality Center Defect Field";
			glvColumn1.Width = 170;
			glvColumn2.EmbeddedControlType = GlacialComponents.Controls.GLVCommon.GEmbeddedControlTypes.Custom;
			glvColumn2.EmbeddedDisplayConditions = GlacialComponents.Controls.GLVCommon.GEmbeddedDisplayConditions.OnMouseover;
			glvColumn2.ImageIndex = -1;
			glvColumn2.Name = "Column2";
			glvColumn2.Text = "IBM Rational Change CR Attribute";
			glvColumn2.Width = 170;
			glvColumn3.EmbeddedControlType = GlacialComponents.Controls.GLVCommon.GEmbeddedControlTypes.Custom;
			glvColumn3.EmbeddedDisplayConditions = GlacialComponents.Controls.GLVCommon.GEmbeddedDisplayConditions.OnMouseover;
			glvColumn3.ImageIndex = -1;
			glvColumn3.Name = "Column3";
			glvColumn3.Text = "Sync Method";
			glvColumn3.Width = 160;
			this.glacialList1.Columns.AddRange(new GlacialComponents.Controls.GlacialListView.GLVColumn[] {
																											  glvColumn1,
																											  glvColumn2,
																											  glvColumn3});
			this.glacialList1.ControlStyle = GlacialComponents.Controls.GlacialListView.GLVControlStyles.XP;
			this.glacialList1.HeaderHeight = 22;
			this.glacialList1.HotTrackingColor = System.Drawing.Color.LightGray;
			this.glacialList1.ItemHeight = 17;
			this.glacialList1.Location = new System.Drawing.Point(23, 72);
			this.glacialList1.Name = "glacialList1";
			this.glacialList1.SelectedTextColor = System.Drawing.Color.White;
			this.glacialList1.SelectionColor = System.Drawing.Color.DarkBlue;
			this.glacialList1.ShowFocusRect = false;
			this.glacialList1.Size = new System.Drawing.Size(525, 224);
			this.glacialList1.TabIndex = 5;
			this.glacialList1.Text = "glacialList1";
			this.glacialList1.UnfocusedSelectionColor = System.Drawing.SystemColors.Control;
			this.glacialList1.BeforeCellEdit += new GlacialComponents.Controls.GlacialListView.GLVBeforeEditEventHandlerDelegate(this.glacialList1_BeforeCellEdit);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(554, 72);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(90, 24);
			this.button1.TabIndex = 6;
			this.button1.Text = "Refresh";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// AttributeMapPage
			// 
			this.Controls.Add(this.glacialList1);
			this.Controls.Add(this.button1);
			this.Name = "AttributeMapPage";
			this.Size = new System.Drawing.Size(647, 313);
			this.Controls.SetChildIndex(this.m_headerSeparator, 0);
			this.Controls.SetChildIndex(this.button1, 0);
			this.Controls.SetChildIndex(this.glacialList1, 0);
			this.Controls.SetChildIndex(this.m_headerPanel, 0);
			this.Controls.SetChildIndex(this.m_titleLabel, 0);
			this.Controls.SetChildIndex(this.m_subtitleLabel, 0);
			this.ResumeLayout(false);

		}

		#region UI methods

		public override bool OnSetActive()
		{
			if (!base.OnSetActive())
				return false;
			Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next);
			wizardData data = Wizard.wData;
			// Only the first activation hands the grid control to the shared data; later visits
			// keep using the same control.
			if (!beenHereBefore)
			{
				data.attrMapping_ctrl = this.glacialList1;
			}
			if(data.need_reload_AttributeMapPage)
			{
				logger.debug("Reload attribute map page");
				Wizard.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				this.updateAttributeMappingControl(this.glacialList1, data);
				// Clearing the flag makes later activations skip the rebuild until something sets
				// the flag again.
				data.need_reload_AttributeMapPage = false;
				Wizard.Cursor = System.Windows.Forms.Cursors.Default;
			}
			return true;
		}
		public override string OnWizardNext()
		{
			glacialList1.SetAllSelect(false);
			return "";
		}
		private void button1_Click(object sender, System.EventArgs e)
		{
			glacialList1.SetAllSelect(false);
			Wizard.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			wizardData data = Wizard.wData;

			//refresh data first in case something was updated required repeat data
			LinkData ld = new LinkData(logger);
			ld.reloadTDInfo(data, 1);
			// The grid is rebuilt only when the CR attribute reload returns true.
			bool retVal = ld.reloadCSInfo(data, 1);
			//then do the job
			if (retVal)
			{
				this.updateAttributeMappingControl(this.glacialList1, data);
				this.glacialList1.Refresh();

				//mark the status page for reload
				data.need_reload_StatusPage = true;
				// Pages that depend on the mapping rebuild themselves the next time they are
				// shown.
				data.need_reload_SyncStatePage = true;
			}
			Wizard.Cursor = System.Windows.Forms.Cursors.Default;
		}

		private void checkAttributeMapping(object sender, System.EventArgs e)
		{
			ComboBox selection = (ComboBox)sender;
			string sel = selection.Text;
			logger.info("selection change commited for " + selection.Name + " = " + sel);
			// "None" never counts as a conflict, so any number of rows can hold it.
			if (sel != "None")
			{
				logger.info("selection is not None");
				foreach (GLVItem item in glacialList1.Items)
				{
					string itemText = item.SubItems[0].Text;
					// The combo's Name is its row's field name, set in
					// glacialList1_BeforeCellEdit, so this skips the edited row. For example,
					// picking "Severity" on one row when another row's column 1 already shows
					// "Severity" resets the pick to "None".
					if (selection.Name != itemText)
					{
						if (sel == item.SubItems[1].Text)
						{
							MessageBox.Show("This CR attribute is already mapped. " +
								"Please unmap it first or select another CR attribute.",
								"IBM Rational Change Lifecycle Manager");
							selection.Text = "None";
						}
					}
				}
			}
		}

		/// <summary>
		/// Rows are reconciled in three steps: update rows still present, remove stale rows, then
		/// append missing fields. Removal waits until after the first loop so the item collection
		/// is not changed while it is being enumerated.
		/// </summary>
		private void updateAttributeMappingControl(GlacialListView glacialList1, wizardData data)
		{
			GLVItem newItem;
			ArrayList retList = new ArrayList();
			foreach (GLVItem item in glacialList1.Items)
			{
				string Col1Text = item.SubItems[0].Text;
				if (data.tdAttrs.Contains(Col1Text))
				{
					logger.debug("Updateing the cs attribute list.");

					// For user fields, a fixed user mapping overwrites column 1 and locks both
					// editable cells; without one, the cells are unlocked. Other existing rows
					// keep whatever the user chose.
					if (Col1Text.Length >= 8 && Col1Text.StartsWith("BG_USER_"))
					{
						string[] defaultMap = data.userMapping.getMapping(Col1Text);
						if (data.userMapping.hasMapping(Col1Text))
						{
							item.SubItems[1].Text = defaultMap[0];
							item.SubItems[1].DisableEmbeddedControl = true;
							item.SubItems[2].DisableEmbeddedControl = true;
						}
						else
						{
							item.SubItems[1].DisableEmbeddedControl = false;
							item.SubItems[2].DisableEmbeddedControl = false;
						}
						
					}
				}
				else
				{
					retList.Add(item);
				}
			}
			foreach (GLVItem item in retList)
			{
				logger.debug("Removing " + item.SubItems[0].Text + " from Glacial list.");
				glacialList1.Items.Remove(item);
			}
			{
				// The name snapshot grows as rows are added, so a field listed twice in tdAttrs
				// still gets only one row.
				ArrayList col1Text = new ArrayList();
				foreach (GLVItem item in glacialList1.Items)
				{
					col1Text.Add(item.SubItems[0].Text);
				}
				foreach (string attr in data.tdAttrs)
				{
					if (!col1Text.Contains(attr))
					{
						logger.debug("Adding " + attr + " to Glacial list.");
						col1Text.Add(attr);
						newItem = glacialList1.Items.Add(attr);
						if (attr.Length >= 8 && attr.StartsWith("BG_USER_"))
						{
							string[] defaultMapping = data.userMapping.getMapping(attr);
							GLVSubItem subItem1 = newItem.SubItems.Add(defaultMapping[0]);
							GLVSubItem subItem2 = newItem.SubItems.Add(defaultMapping[1]);
							if (data.userMapping.hasMapping(attr))
							{
								subItem1.DisableEmbeddedControl = true;
								subItem2.DisableEmbeddedControl = true;
							}
						}
						else
						{
							string[] defaultMapping = wizardData.defaultMapping.getMapping(attr);
							// A default CR attribute is kept only if it is "None" or exists in the
							// current CR list. For example, a default "Priority" that is missing
							// from csAttrs shows as "None".
							if (defaultMapping[0] == "None" ||
								data.csAttrs.Contains(defaultMapping[0]))
							{
								newItem.SubItems.Add(defaultMapping[0]);
							}
							else
							{
								newItem.SubItems.Add("None");
							}
							newItem.SubItems.Add(defaultMapping[1]);
						}
					}
				}
			}
		}


		/// <summary>
		/// Only columns 1 and 2 are customised: column 1 lists "None" plus the CR attributes and is
		/// wired to the duplicate check, and column 2 lists the sync types.
		/// </summary>
		private void glacialList1_BeforeCellEdit(object source, GLVBeforeEditEventArgs args)
		{
			wizardData data = Wizard.wData;
			if (args.Column == 1)
			{
				ComboBox comboBox = (ComboBox)args.Control;

				comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				comboBox.Items.Add("None");
				comboBox.Items.AddRange(data.csAttrs.ToArray());
				comboBox.Name = args.Item.Text;
				comboBox.SelectionChangeCommitted += new EventHandler(checkAttributeMapping);
			}
			if (args.Column == 2)
			{
				ComboBox comboBox = (ComboBox)args.Control;
				comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				comboBox.Items.AddRange(data.syncTypes);
			}
		}
		#endregion
	}// AttributeMappage class
}
