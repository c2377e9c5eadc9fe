/*
 * Modal dialog that shows a caller-set message and asks for an override password. ShowForm clears
 * both the GO flag and the password box before blocking in ShowDialog, so no earlier entry carries
 * over. After GO, IsCancel is false and OverridePwd returns the trimmed text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmClockOverride : Form {

		private bool _go;

		internal string Msg {
			set { lblMsg.Text = value; }
		}

		internal void ShowForm() {
			_go = false;
			txtPwd.Text = "";
			this.ShowDialog();
		}

		internal bool IsCancel() {
			return (!_go);
		}

		internal string OverridePwd() {
			return (txtPwd.Text.Trim());
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			_go = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_go = false;
			this.Hide();
		}

		public FrmClockOverride() : base() {
			InitializeComponent();
		}

		public Label lblMsg;
		public Label lblPwd;
		public TextBox txtPwd;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblMsg = new Label();
			lblPwd = new Label();
			txtPwd = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblMsg.Location = new Point(16, 12);
			lblMsg.Size = new Size(408, 128);
			lblMsg.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblPwd.Location = new Point(16, 150);
			lblPwd.Size = new Size(120, 20);
			lblPwd.Text = "Override password:";
			txtPwd.Location = new Point(140, 148);
			txtPwd.Size = new Size(284, 20);
			txtPwd.TabIndex = 0;
			butGO.Location = new Point(136, 184);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(232, 184);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(440, 224);
			this.Controls.Add(lblMsg);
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
			this.Text = "WELRERIO Future Perfect Clock Override";
			this.ResumeLayout(false);
		}
	}
}
