/*
 * Modal dialog asking for a chart series name under a message the caller sets. ShowForm clears the
 * GO flag, selects any earlier text so typing replaces it, and blocks until GO or Cancel hides the
 * form. The caller then reads IsGo or IsCancel and SeriesName, which trims the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmChartSeriesName : Form {

		private bool _go;

		internal string Message {
			set { lblMessage.Text = value; }
		}

		internal void ShowForm() {
			_go = false;
			txtName.SelectAll();
			this.ShowDialog();
		}

		internal bool IsCancel() {
			return (!_go);
		}

		internal bool IsGo() {
			return (_go);
		}

		internal string SeriesName() {
			return (txtName.Text.Trim());
		}

		private void butGO_Click(Object eventSender, EventArgs eventArgs) {
			_go = true;
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_go = false;
			this.Hide();
		}

		public FrmChartSeriesName() : base() {
			InitializeComponent();
		}

		public Label lblMessage;
		public TextBox txtName;
		public Button butGO;
		public Button butCancel;

		private void InitializeComponent() {
			lblMessage = new Label();
			txtName = new TextBox();
			butGO = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblMessage.Location = new Point(16, 12);
			lblMessage.Size = new Size(328, 48);
			lblMessage.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			txtName.Location = new Point(16, 64);
			txtName.Size = new Size(328, 20);
			txtName.TabIndex = 0;
			butGO.Location = new Point(96, 100);
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "GO";
			butGO.Click += butGO_Click;
			butCancel.Location = new Point(192, 100);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 140);
			this.Controls.Add(lblMessage);
			this.Controls.Add(txtName);
			this.Controls.Add(butGO);
			this.Controls.Add(butCancel);
			this.AcceptButton = butGO;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Chart Series Name";
			this.ResumeLayout(false);
		}
	}
}
