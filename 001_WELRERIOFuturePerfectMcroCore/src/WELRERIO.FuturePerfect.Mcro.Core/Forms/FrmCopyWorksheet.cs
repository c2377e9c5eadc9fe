/*
 * Dialog for choosing a source worksheet and a target workbook for a copy, with options to copy
 * only the selected range and to copy workbook colors. Set SourceRangeName before SetSourceNames,
 * because FillList preselects that name at fill time. The caller fills both lists, sets the
 * message and shows the form. Copy or Cancel hides it, and IsCancelled plus the getters give the
 * outcome.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmCopyWorksheet : Form {

		/// <summary>
		/// Stays true until Copy is clicked and is reset to true each time the form becomes
		/// visible, so closing the window any other way reads as cancelled.
		/// </summary>
		private bool _cancelled = true;
		private string _sourceRangeName = "";

		internal string SourceRangeName {
			set { _sourceRangeName = value; }
		}

		internal void SetTargetNames(ref string[] names) {
			FillList(cboTarget, names, null);
		}

		internal bool IsEmptyTargetName {
			get { return (cboTarget.SelectedIndex < 0); }
		}

		internal string TargetWorkbookName {
			get { return (Convert.ToString(cboTarget.SelectedItem)); }
			set { cboTarget.SelectedIndex = cboTarget.Items.IndexOf(value); }
		}

		internal void SetSourceNames(ref string[] names) {
			FillList(cboSource, names, _sourceRangeName);
		}

		internal bool IsEmptySourceName {
			get { return (cboSource.SelectedIndex < 0); }
		}

		internal string SourceWorksheetName {
			get { return (Convert.ToString(cboSource.SelectedItem)); }
			set { cboSource.SelectedIndex = cboSource.Items.IndexOf(value); }
		}

		internal string Message {
			set {
				lblMessage.Text = value;
				// the whole message shows: the label grows to its text, the controls below and the form with it
				int grow = Math.Max(0, lblMessage.GetPreferredSize(new Size(lblMessage.Width, 0)).Height - lblMessage.Height);
				foreach (Control c in this.Controls) if (c != lblMessage) c.Top += grow;
				lblMessage.Height += grow;
				this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + grow);
			}
		}

		internal bool EnableCopy {
			set {
				butCopy.Enabled = value;
				// With copying disabled, the other button reads Done and still reports cancelled.
				butCancel.Text = value ? "Cancel" : "Done";
			}
		}

		internal bool IsCancelled {
			get { return (_cancelled); }
		}

		internal bool IsSourceSelectionARange {
			get { return (chkSelection.Checked); }
		}

		internal bool CopyColors {
			get { return (chkColors.Checked); }
		}

		private static void FillList(ComboBox cbo, string[] names, string selected) {
			cbo.Items.Clear();
			foreach (string s in names) {
				if (s != null) cbo.Items.Add(s);
			}
			// Null names are skipped. A null selection, or a name not in the list, gives index -1,
			// so nothing is picked.
			cbo.SelectedIndex = selected == null ? -1 : cbo.Items.IndexOf(selected);
		}

		private void butCopy_Click(Object eventSender, EventArgs eventArgs) {
			_cancelled = false;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_cancelled = true;
			this.Hide();
		}

		private void FrmCopyWorksheet_VisibleChanged(Object eventSender, EventArgs eventArgs) {
			if (this.Visible) _cancelled = true;
		}

		public FrmCopyWorksheet() : base() {
			VisibleChanged += FrmCopyWorksheet_VisibleChanged;
			InitializeComponent();
		}

		public Label lblMessage;
		public Label lblSource;
		public ComboBox cboSource;
		public Label lblTarget;
		public ComboBox cboTarget;
		public CheckBox chkSelection;
		public CheckBox chkColors;
		public Button butCopy;
		public Button butCancel;

		private void InitializeComponent() {
			lblMessage = new Label();
			lblSource = new Label();
			cboSource = new ComboBox();
			lblTarget = new Label();
			cboTarget = new ComboBox();
			chkSelection = new CheckBox();
			chkColors = new CheckBox();
			butCopy = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblMessage.Location = new Point(16, 12);
			lblMessage.Size = new Size(408, 64);
			lblMessage.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblSource.Location = new Point(16, 84);
			lblSource.Size = new Size(120, 20);
			lblSource.Text = "Source worksheet:";
			cboSource.Location = new Point(140, 82);
			cboSource.Size = new Size(284, 21);
			cboSource.DropDownStyle = ComboBoxStyle.DropDownList;
			cboSource.TabIndex = 0;
			lblTarget.Location = new Point(16, 112);
			lblTarget.Size = new Size(120, 20);
			lblTarget.Text = "Target workbook:";
			cboTarget.Location = new Point(140, 110);
			cboTarget.Size = new Size(284, 21);
			cboTarget.DropDownStyle = ComboBoxStyle.DropDownList;
			cboTarget.TabIndex = 1;
			chkSelection.Location = new Point(16, 140);
			chkSelection.Size = new Size(408, 20);
			chkSelection.TabIndex = 2;
			chkSelection.Text = "Copy only the selected range of the source worksheet";
			chkColors.Location = new Point(16, 164);
			chkColors.Size = new Size(408, 20);
			chkColors.TabIndex = 3;
			chkColors.Text = "Copy the workbook colors";
			butCopy.Location = new Point(136, 196);
			butCopy.Size = new Size(73, 25);
			butCopy.TabIndex = 4;
			butCopy.Text = "Copy";
			butCopy.Click += butCopy_Click;
			butCancel.Location = new Point(232, 196);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 5;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(440, 236);
			this.Controls.Add(lblMessage);
			this.Controls.Add(lblSource);
			this.Controls.Add(cboSource);
			this.Controls.Add(lblTarget);
			this.Controls.Add(cboTarget);
			this.Controls.Add(chkSelection);
			this.Controls.Add(chkColors);
			this.Controls.Add(butCopy);
			this.Controls.Add(butCancel);
			this.AcceptButton = butCopy;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Copy Worksheet";
			this.ResumeLayout(false);
		}
	}
}
