/*
 * Modal dialog for typing a manual key, with a caller-set message line below the box. ShowForm
 * clears the GO flag and selects any earlier text so typing replaces it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmManualKey : Form {

		private bool _go;

		internal void SetMsg(string msg) {
			lblMsg.Text = msg;
		}

		internal void ShowForm() {
			_go = false;
			txtKey.SelectAll();
			this.ShowDialog();
		}

		internal bool IsCancel() {
			return (!_go);
		}

		internal bool IsGo() {
			return (_go);
		}

		internal string ManualKey() {
			// Dashes and spaces are stripped, so "ABC123-DEF456" becomes "ABC123DEF456". The box's
			// 13-character limit leaves room for one separator.
			return (txtKey.Text.Replace("-", "").Replace(" ", ""));
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			_go = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_go = false;
			this.Hide();
		}

		public FrmManualKey() : base() {
			InitializeComponent();
		}

		public Label lblPrompt;
		public Label lblMsg;
		public TextBox txtKey;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblPrompt = new Label();
			lblMsg = new Label();
			txtKey = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblPrompt.Location = new Point(16, 12);
			lblPrompt.Size = new Size(328, 20);
			lblPrompt.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblPrompt.Text = "Enter the 12-character manual key (6-6):";
			txtKey.Location = new Point(16, 36);
			txtKey.Size = new Size(328, 20);
			txtKey.MaxLength = 13;
			txtKey.TabIndex = 0;
			lblMsg.Location = new Point(16, 62);
			lblMsg.Size = new Size(328, 20);
			lblMsg.ForeColor = Color.DarkRed;
			butGO.Location = new Point(96, 90);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 90);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 130);
			this.Controls.Add(lblPrompt);
			this.Controls.Add(txtKey);
			this.Controls.Add(lblMsg);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Manual Key";
			this.ResumeLayout(false);
		}
	}
}
