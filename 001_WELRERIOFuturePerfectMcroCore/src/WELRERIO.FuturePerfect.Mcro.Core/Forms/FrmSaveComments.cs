/*
 * Modal prompt for an optional comment to store with saved values. After GO or Cancel hides the
 * form, the caller reads ContinueOn and CommentText, the trimmed multiline text. ContinueOn resets
 * to false each time the form becomes visible, so closing the window any other way counts as
 * cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmSaveComments : Form {

		private bool ContinueVar;

		internal bool ContinueOn {
			get { return (ContinueVar); }
		}

		internal string CommentText {
			get { return (txtComment.Text.Trim()); }
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = false;
			this.Hide();
		}

		private void FrmSaveComments_VisibleChanged(Object eventSender, EventArgs eventArgs) {
			if (this.Visible) ContinueVar = false;
		}

		public FrmSaveComments() : base() {
			VisibleChanged += FrmSaveComments_VisibleChanged;
			InitializeComponent();
		}

		public Label lblPrompt;
		public TextBox txtComment;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblPrompt = new Label();
			txtComment = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblPrompt.Location = new Point(16, 12);
			lblPrompt.Size = new Size(328, 20);
			lblPrompt.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblPrompt.Text = "Enter a comment for the saved values (optional):";
			txtComment.Location = new Point(16, 36);
			txtComment.Size = new Size(328, 60);
			txtComment.Multiline = true;
			txtComment.TabIndex = 0;
			butGO.Location = new Point(96, 108);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 108);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 148);
			this.Controls.Add(lblPrompt);
			this.Controls.Add(txtComment);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Save Comments";
			this.ResumeLayout(false);
		}
	}
}
