/*
 * Dialog offering two choices with captions set by the caller, a text box prefilled through
 * NameText, and a remember check box. The caller sets the message and captions and shows the form.
 * After GO or Cancel hides it, the caller reads ContinueOn, Choice and RememberChoice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmNaming01 : Form {

		private bool ContinueVar;

		internal bool RememberChoice {
			get { return (chkRemember.Checked); }
		}

		internal string MessageText {
			set { lblMessage.Text = value; }
		}

		internal string NameText {
			set { txtNewName.Text = value; }
		}

		internal string Choice1Caption {
			set { _optChoice_1.Text = value; }
		}

		internal string Choice2Caption {
			set { _optChoice_2.Text = value; }
		}

		internal bool ContinueOn {
			get { return (ContinueVar); }
		}

		internal int Choice {
			// Returns 2 only when the second option is ticked. Otherwise it returns 1, the option
			// ticked at start.
			get { return (_optChoice_2.Checked ? 2 : 1); }
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			ContinueVar = false;
			this.Hide();
		}

		private void FrmNaming01_VisibleChanged(Object eventSender, EventArgs eventArgs) {
			// Cleared on each showing, so a window closed without a button reads as not
			// continuing.
			if (this.Visible) ContinueVar = false;
		}

		public FrmNaming01() : base() {
			VisibleChanged += FrmNaming01_VisibleChanged;
			InitializeComponent();
		}

		public Label lblMessage;
		public RadioButton _optChoice_1;
		public RadioButton _optChoice_2;
		public TextBox txtNewName;
		public CheckBox chkRemember;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblMessage = new Label();
			_optChoice_1 = new RadioButton();
			_optChoice_2 = new RadioButton();
			txtNewName = new TextBox();
			chkRemember = new CheckBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblMessage.Location = new Point(16, 12);
			lblMessage.Size = new Size(408, 96);
			lblMessage.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optChoice_1.Location = new Point(16, 112);
			_optChoice_1.Size = new Size(408, 32);
			_optChoice_1.Checked = true;
			_optChoice_1.TabIndex = 0;
			_optChoice_2.Location = new Point(16, 146);
			_optChoice_2.Size = new Size(408, 32);
			_optChoice_2.TabIndex = 1;
			txtNewName.Location = new Point(36, 180);
			txtNewName.Size = new Size(388, 20);
			txtNewName.TabIndex = 2;
			chkRemember.Location = new Point(16, 210);
			chkRemember.Size = new Size(408, 20);
			chkRemember.TabIndex = 3;
			chkRemember.Text = "Remember my choice for the rest of this run";
			butGO.Location = new Point(136, 240);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 4;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(232, 240);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 5;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ClientSize = new Size(440, 280);
			this.Controls.Add(lblMessage);
			this.Controls.Add(_optChoice_1);
			this.Controls.Add(_optChoice_2);
			this.Controls.Add(txtNewName);
			this.Controls.Add(chkRemember);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Name Definition";
			this.ResumeLayout(false);
		}
	}
}
