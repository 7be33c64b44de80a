using System.Drawing;
using System.Windows.Forms;

namespace MainApp
{
	/// <summary>
	/// A page of the link wizard: a white header with title and subtitle over a separator line.
	/// The wizard calls OnSetActive when it shows the page and OnWizardNext when Next is pressed.
	/// </summary>
	public class SmartWizPage : UserControl
	{
		protected Panel m_headerPanel = new Panel();
		protected Label m_titleLabel = new Label();
		protected Label m_subtitleLabel = new Label();
		protected Label m_headerSeparator = new Label();

		/// <summary>
		/// False until the page has been shown once.
		/// </summary>
		public bool beenHereBefore;

		public MyWizardForm Wizard;

		public SmartWizPage()
		{
			m_headerPanel.BackColor = Color.White;
			m_headerPanel.Location = new Point(0, 0);
			m_headerPanel.Size = new Size(646, 58);
			m_titleLabel.BackColor = Color.White;
			m_titleLabel.Font = new Font(Font, FontStyle.Bold);
			m_titleLabel.Location = new Point(16, 10);
			m_subtitleLabel.BackColor = Color.White;
			m_headerSeparator.BorderStyle = BorderStyle.Fixed3D;
			m_headerSeparator.Location = new Point(0, 58);
			m_headerSeparator.Size = new Size(646, 2);
			Controls.Add(m_titleLabel);
			Controls.Add(m_subtitleLabel);
			Controls.Add(m_headerPanel);
			Controls.Add(m_headerSeparator);
		}

		/// <summary>
		/// False keeps the page from being shown.
		/// </summary>
		public virtual bool OnSetActive()
		{
			return true;
		}

		/// <summary>
		/// "" goes on to the next page; null stays on this one.
		/// </summary>
		public virtual string OnWizardNext()
		{
			return "";
		}
	}
}
