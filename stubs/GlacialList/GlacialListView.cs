// Stand-in for the third-party GlacialList list control (not served): the members the link
// wizard uses, built on a WinForms ListView with a ComboBox shown over a cell to edit it.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GlacialComponents.Controls.GLVCommon;

namespace GlacialComponents.Controls.GLVCommon
{
	public enum GEmbeddedControlTypes
	{
		None,
		Custom
	}

	public enum GEmbeddedDisplayConditions
	{
		OnMouseover
	}
}

namespace GlacialComponents.Controls.GlacialListView
{
	public enum GLVControlStyles
	{
		XP,
		Flat
	}

	public delegate void GLVBeforeEditEventHandlerDelegate(object source, GLVBeforeEditEventArgs args);

	public class GLVBeforeEditEventArgs : EventArgs
	{
		internal GLVBeforeEditEventArgs(int column, GLVItem item, Control control)
		{
			Column = column;
			Item = item;
			Control = control;
		}

		public int Column { get; private set; }
		public GLVItem Item { get; private set; }
		public Control Control { get; private set; }
	}

	public class GLVColumn
	{
		public string Name { get; set; }
		public string Text { get; set; }
		public int Width { get; set; }
		public int ImageIndex { get; set; }
		public bool CheckBoxes { get; set; }
		public GEmbeddedControlTypes EmbeddedControlType { get; set; }
		public GEmbeddedDisplayConditions EmbeddedDisplayConditions { get; set; }
	}

	public class GLVColumnCollection
	{
		private GlacialListView owner;
		private ArrayList columns = new ArrayList();

		internal GLVColumnCollection(GlacialListView owner)
		{
			this.owner = owner;
		}

		public GLVColumn this[int index] { get { return (GLVColumn)columns[index]; } }
		public int Count { get { return columns.Count; } }

		public void AddRange(GLVColumn[] newColumns)
		{
			columns.AddRange(newColumns);
			owner.Rebuild();
		}
	}

	/// <summary>
	/// A cell; the first cell of a row is the row's own text and check box.
	/// </summary>
	public class GLVSubItem
	{
		private GlacialListView owner;
		private string text;
		private bool isChecked;

		internal GLVSubItem(GlacialListView owner, string text)
		{
			this.owner = owner;
			this.text = text;
		}

		public string Text
		{
			get { return text; }
			set { text = value; owner.Rebuild(); }
		}

		public bool Checked
		{
			get { return isChecked; }
			set { isChecked = value; owner.Rebuild(); }
		}

		/// <summary>
		/// True keeps the cell from being edited.
		/// </summary>
		public bool DisableEmbeddedControl { get; set; }
	}

	public class GLVSubItemCollection : IEnumerable
	{
		private GlacialListView owner;
		private ArrayList cells = new ArrayList();

		internal GLVSubItemCollection(GlacialListView owner)
		{
			this.owner = owner;
		}

		public GLVSubItem this[int index] { get { return (GLVSubItem)cells[index]; } }
		public int Count { get { return cells.Count; } }

		public GLVSubItem Add(string text)
		{
			GLVSubItem cell = new GLVSubItem(owner, text);
			cells.Add(cell);
			owner.Rebuild();
			return cell;
		}

		public IEnumerator GetEnumerator()
		{
			return cells.GetEnumerator();
		}
	}

	public class GLVItem
	{
		internal GLVItem(GlacialListView owner, string text)
		{
			SubItems = new GLVSubItemCollection(owner);
			SubItems.Add(text);
		}

		public GLVSubItemCollection SubItems { get; private set; }

		public string Text
		{
			get { return SubItems[0].Text; }
			set { SubItems[0].Text = value; }
		}
	}

	public class GLVItemCollection : IEnumerable
	{
		private GlacialListView owner;
		private ArrayList items = new ArrayList();

		internal GLVItemCollection(GlacialListView owner)
		{
			this.owner = owner;
		}

		public GLVItem this[int index] { get { return (GLVItem)items[index]; } }
		public int Count { get { return items.Count; } }

		public GLVItem Add(string text)
		{
			GLVItem item = new GLVItem(owner, text);
			items.Add(item);
			owner.Rebuild();
			return item;
		}

		internal int IndexOf(GLVItem item)
		{
			return items.IndexOf(item);
		}

		public void Remove(GLVItem item)
		{
			items.Remove(item);
			owner.Rebuild();
		}

		public void Clear()
		{
			items.Clear();
			owner.Rebuild();
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class GlacialListView : UserControl
	{
		private string licenseKey;
		private ListView view = new ListView();
		private bool rebuilding;

		/// <summary>
		/// Keeps the key the pages pass; the stand-in has no licensing of its own.
		/// </summary>
		public GlacialListView(string licenseKey)
		{
			this.licenseKey = licenseKey;
			Columns = new GLVColumnCollection(this);
			Items = new GLVItemCollection(this);
			view.Dock = DockStyle.Fill;
			view.View = View.Details;
			view.FullRowSelect = true;
			view.GridLines = true;
			view.HideSelection = false;
			view.MouseUp += new MouseEventHandler(viewMouseUp);
			view.ItemChecked += new ItemCheckedEventHandler(viewItemChecked);
			Controls.Add(view);
		}

		public event GLVBeforeEditEventHandlerDelegate BeforeCellEdit;

		public GLVColumnCollection Columns { get; private set; }
		public GLVItemCollection Items { get; private set; }
		/// <summary>
		/// These appearance settings are only stored in this stub: Rebuild and the inner ListView
		/// never read them, so setting them changes nothing on screen. The GlacialList control,
		/// unlike this stub, draws its header and rows with them.
		/// </summary>
		public bool AutoHeight { get; set; }
		public int HeaderHeight { get; set; }
		public int ItemHeight { get; set; }
		public bool ShowFocusRect { get; set; }
		public GLVControlStyles ControlStyle { get; set; }
		public Color HotTrackingColor { get; set; }
		public Color SelectedTextColor { get; set; }
		public Color SelectionColor { get; set; }
		public Color UnfocusedSelectionColor { get; set; }

		protected override void OnBackColorChanged(EventArgs e)
		{
			view.BackColor = BackColor;
			base.OnBackColorChanged(e);
		}

		public void SetAllSelect(bool select)
		{
			foreach (ListViewItem row in view.Items)
			{
				row.Selected = select;
			}
		}

		/// <summary>
		/// Shows the columns and rows of the model again.
		/// </summary>
		internal void Rebuild()
		{
			rebuilding = true;
			view.BeginUpdate();
			view.Columns.Clear();
			for (int i = 0; i < Columns.Count; i++)
			{
				view.Columns.Add(Columns[i].Text, Columns[i].Width);
			}
			view.CheckBoxes = Columns.Count > 0 && Columns[0].CheckBoxes;
			view.Items.Clear();
			foreach (GLVItem item in Items)
			{
				ListViewItem row = new ListViewItem(item.Text);
				for (int i = 1; i < item.SubItems.Count; i++)
				{
					row.SubItems.Add(item.SubItems[i].Text);
				}
				row.Checked = item.SubItems[0].Checked;
				row.Tag = item;
				view.Items.Add(row);
			}
			view.EndUpdate();
			rebuilding = false;
		}

		private void viewItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (!rebuilding)
			{
				GLVItem item = (GLVItem)e.Item.Tag;
				item.SubItems[0].Checked = e.Item.Checked;
			}
		}

		private void viewMouseUp(object sender, MouseEventArgs e)
		{
			ListViewItem row = view.GetItemAt(e.X, e.Y);
			int left = row == null ? 0 : row.Bounds.Left;
			for (int column = 0; row != null && column < Columns.Count; column++)
			{
				int right = left + view.Columns[column].Width;
				if (e.X >= left && e.X < right)
				{
					BeginCellEdit((GLVItem)row.Tag, column);
					return;
				}
				left = right;
			}
		}

		/// <summary>
		/// For a Custom column's cell that is not disabled: raises BeforeCellEdit with a new
		/// ComboBox, then shows it over the cell; the chosen text becomes the cell's text.
		/// </summary>
		internal ComboBox BeginCellEdit(GLVItem item, int column)
		{
			GLVSubItem cell = item.SubItems[column];
			if (Columns[column].EmbeddedControlType != GEmbeddedControlTypes.Custom || cell.DisableEmbeddedControl)
			{
				return null;
			}
			ComboBox editor = new ComboBox();
			if (BeforeCellEdit != null)
			{
				BeforeCellEdit(this, new GLVBeforeEditEventArgs(column, item, editor));
			}
			editor.SelectedItem = cell.Text;
			editor.SelectionChangeCommitted += delegate(object sender, EventArgs e)
			{
				cell.Text = editor.Text;
				editor.Parent = null;
			};
			editor.LostFocus += delegate(object sender, EventArgs e) { editor.Parent = null; };
			ListViewItem row = view.Items[Items.IndexOf(item)];
			Rectangle bounds = row.SubItems[column].Bounds;
			editor.SetBounds(bounds.Left, bounds.Top, view.Columns[column].Width, bounds.Height);
			view.Controls.Add(editor);
			editor.Focus();
			return editor;
		}
	}
}
