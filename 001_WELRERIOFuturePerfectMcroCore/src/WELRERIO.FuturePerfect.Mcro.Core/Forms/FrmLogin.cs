/*
 * Modal login dialog that collects a user id and a masked password. If the caller prefills UID
 * before ShowForm, focus starts on the password box. GO or Cancel hides the form and sets the flag
 * that IsGo and IsCancel read. UID comes back trimmed, while Pwd comes back exactly as typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmLogin : Form {

		private bool _go;

		internal string Msg {
			set { lblMsg.Text = value; }
		}

		internal string UID {
			get { return (txtUID.Text.Trim()); }
			set { txtUID.Text = value; }
		}

		internal string Pwd {
			get { return (txtPwd.Text); }
		}

		internal void ShowForm() {
			_go = false;
			if (txtUID.Text.Length > 0) this.ActiveControl = txtPwd;
			this.ShowDialog();
		}

		internal bool IsCancel() {
			return (!_go);
		}

		internal bool IsGo() {
			return (_go);
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			_go = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_go = false;
			this.Hide();
		}

		public FrmLogin() : base() {
			InitializeComponent();
		}

		public Label lblMsg;
		public Label lblUID;
		public TextBox txtUID;
		public Label lblPwd;
		public TextBox txtPwd;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblMsg = new Label();
			lblUID = new Label();
			txtUID = new TextBox();
			lblPwd = new Label();
			txtPwd = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblMsg.Location = new Point(16, 12);
			lblMsg.Size = new Size(328, 48);
			lblMsg.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblMsg.Text = "Enter your WELRERIO user id and password.";
			lblUID.Location = new Point(16, 68);
			lblUID.Size = new Size(80, 20);
			lblUID.Text = "User id:";
			txtUID.Location = new Point(100, 66);
			txtUID.Size = new Size(244, 20);
			txtUID.TabIndex = 0;
			lblPwd.Location = new Point(16, 96);
			lblPwd.Size = new Size(80, 20);
			lblPwd.Text = "Password:";
			txtPwd.Location = new Point(100, 94);
			txtPwd.Size = new Size(244, 20);
			txtPwd.PasswordChar = '*';
			txtPwd.TabIndex = 1;
			butGO.Location = new Point(96, 130);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 2;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 130);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 3;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 170);
			this.Controls.Add(lblMsg);
			this.Controls.Add(lblUID);
			this.Controls.Add(txtUID);
			this.Controls.Add(lblPwd);
			this.Controls.Add(txtPwd);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Login";
			this.ResumeLayout(false);
		}
	}
}
