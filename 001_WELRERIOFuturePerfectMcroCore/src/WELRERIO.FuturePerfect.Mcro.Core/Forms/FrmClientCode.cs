/*
 * Modal dialog asking for the client code of a model. ShowForm resets the GO flag and blocks in
 * ShowDialog until GO or Cancel hides the form. Closing the window any other way leaves the flag
 * false, so IsCancel is true. ClientCode returns the trimmed text, which may be empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmClientCode : Form {

		private bool _go;

		internal void ShowForm() {
			_go = false;
			this.ShowDialog();
		}

		internal void HideForm() {
			this.Hide();
		}

		internal bool IsCancel() {
			return (!_go);
		}

		internal bool IsGo() {
			return (_go);
		}

		internal string ClientCode() {
			return (txtClientCode.Text.Trim());
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			_go = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_go = false;
			this.Hide();
		}

		public FrmClientCode() : base() {
			InitializeComponent();
		}

		public Label lblClientCode;
		public TextBox txtClientCode;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblClientCode = new Label();
			txtClientCode = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblClientCode.Location = new Point(16, 12);
			lblClientCode.Size = new Size(328, 20);
			lblClientCode.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblClientCode.Text = "Enter the client code for this model:";
			txtClientCode.Location = new Point(16, 36);
			txtClientCode.Size = new Size(328, 20);
			txtClientCode.TabIndex = 0;
			butGO.Location = new Point(96, 72);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 72);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 112);
			this.Controls.Add(lblClientCode);
			this.Controls.Add(txtClientCode);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Client Code";
			this.ResumeLayout(false);
		}
	}
}
