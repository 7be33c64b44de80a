/*
 * The last wizard page: two lists map states between the two servers, one for each direction, and
 * a box picks the form used to submit new CRs. On its first activation the page hands these
 * controls to the shared wizardData, and the link is read from them later.
 * LinkData.updateStatusMappingControl refills the lists and the box only when
 * need_reload_StatusPage is set. The second column of each list is edited through a drop-down that
 * beforeCellEdit fills with the other server's states, taken from the wizard data.
 */
using System.Drawing;
using System.Windows.Forms;
using GlacialComponents.Controls.GlacialListView;
using GlacialComponents.Controls.GLVCommon;

namespace MainApp
{
	/// <summary>
	/// Last wizard page: which defect state each CR state gives and the reverse, and the form new
	/// CRs are submitted with.
	/// </summary>
	public class LifecyclePage : SmartWizPage
	{
		private UILogger logger;
		private GlacialListView ccm2td = new GlacialListView("");
		private GlacialListView td2ccm = new GlacialListView("");
		private ComboBox submitForm = new ComboBox();

		public LifecyclePage(UILogger inLogger)
		{
			logger = inLogger;
			Size = new Size(646, 313);
			m_titleLabel.Size = new Size(410, 20);
			m_titleLabel.Text = "Lifecycles";
			m_subtitleLabel.SetBounds(32, 32, 500, 20);
			m_subtitleLabel.Text = "The state each side takes when the other side changes state";
			// The lists are each 312 wide, placed at left 8 and 326, so they sit side by side.
			addList(ccm2td, "Change CR State", "Quality Center Defect State", 8);
			addList(td2ccm, "Quality Center Defect State", "Change CR State", 326);
			Label formLabel = new Label();
			formLabel.Text = "Submit new CRs with form:";
			formLabel.SetBounds(8, 287, 170, 20);
			submitForm.DropDownStyle = ComboBoxStyle.DropDownList;
			submitForm.SetBounds(180, 284, 200, 22);
			Controls.Add(formLabel);
			Controls.Add(submitForm);
		}

		private void addList(GlacialListView list, string from, string to, int left)
		{
			GLVColumn fromColumn = new GLVColumn();
			fromColumn.Text = from;
			fromColumn.Width = 150;
			GLVColumn toColumn = new GLVColumn();
			toColumn.Text = to;
			toColumn.Width = 150;
			// Only the second column is marked Custom, so only the target state is edited and the
			// source state stays fixed.
			toColumn.EmbeddedControlType = GEmbeddedControlTypes.Custom;
			list.Columns.AddRange(new GLVColumn[] { fromColumn, toColumn });
			list.SetBounds(left, 68, 312, 208);
			list.BeforeCellEdit += new GLVBeforeEditEventHandlerDelegate(beforeCellEdit);
			Controls.Add(list);
		}

		public override bool OnSetActive()
		{
			if (!base.OnSetActive())
				return false;
			// As the last page, it enables Back and Finish but not Next.
			Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Finish);
			wizardData data = Wizard.wData;
			if (!beenHereBefore)
			{
				data.statusMapping_CCM2TD_ctrl = ccm2td;
				data.statusMapping_TD2CCM_ctrl = td2ccm;
				data.sForm_ctrl = submitForm;
			}
			if (data.need_reload_StatusPage)
			{
				new LinkData(logger).updateStatusMappingControl(ccm2td, td2ccm, submitForm, data);
				// After a refill with no form selected, the first form is picked, so Finish never
				// meets an empty choice while forms exist.
				if (submitForm.SelectedIndex < 0 && submitForm.Items.Count > 0)
				{
					submitForm.SelectedIndex = 0;
				}
				// Clearing the flag keeps the user's choices when the page is shown again, unless
				// the settings page sets the flag once more.
				data.need_reload_StatusPage = false;
			}
			return true;
		}

		/// <summary>
		/// The second column offers the other side's states.
		/// </summary>
		private void beforeCellEdit(object source, GLVBeforeEditEventArgs args)
		{
			wizardData data = Wizard.wData;
			ComboBox comboBox = (ComboBox)args.Control;
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// The empty first entry lets a state map to no state at all.
			comboBox.Items.Add("");
			// The ccm2td list's second column is a defect state, so it offers tdStatus; td2ccm
			// offers csStatus.
			comboBox.Items.AddRange((source == ccm2td ? data.tdStatus : data.csStatus).ToArray());
		}
	}
}
