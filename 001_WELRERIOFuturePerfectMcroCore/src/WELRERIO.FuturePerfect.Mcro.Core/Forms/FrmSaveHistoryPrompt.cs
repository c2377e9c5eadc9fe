/*
 * Prompt for picking one history year from a list the caller fills one caption at a time through
 * YearCaptionAdd. After GO or Cancel hides the form, the caller reads ContinueOn and Choice, the
 * zero-based index of the selected caption.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmSaveHistoryPrompt : Form {

		private bool ContinueVar;

		internal string YearCaptionAdd {
			set {
				lstYears.Items.Add(value);
				// The first caption added becomes the default selection, so Choice is 0 unless the
				// user picks another. With no captions added, Choice is -1.
				if (lstYears.SelectedIndex < 0) lstYears.SelectedIndex = 0;
			}
		}

		internal bool ContinueOn {
			get { return (ContinueVar); }
		}

		internal int Choice {
			get { return (lstYears.SelectedIndex); }
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = false;
			this.Hide();
		}

		private void FrmSaveHistoryPrompt_VisibleChanged(Object eventSender, EventArgs eventArgs) {
			if (this.Visible) ContinueVar = false;
		}

		public FrmSaveHistoryPrompt() : base() {
			VisibleChanged += FrmSaveHistoryPrompt_VisibleChanged;
			InitializeComponent();
		}

		public Label lblPrompt;
		public ListBox lstYears;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblPrompt = new Label();
			lstYears = new ListBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblPrompt.Location = new Point(16, 12);
			lblPrompt.Size = new Size(328, 20);
			lblPrompt.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblPrompt.Text = "Select the history year to save:";
			lstYears.Location = new Point(16, 36);
			lstYears.Size = new Size(328, 108);
			lstYears.TabIndex = 0;
			butGO.Location = new Point(96, 156);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 156);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 196);
			this.Controls.Add(lblPrompt);
			this.Controls.Add(lstYears);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Save History";
			this.ResumeLayout(false);
		}
	}
}
