/*
 * Small topmost wait window with a saving message; OuterWindow centres it over a rectangle given
 * in points, and ShowForm shows it and pumps pending messages so it paints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmSaveMsg : Form {

		internal void OuterWindow(double top, double width, double left, double height) {
			float k;
			using (Graphics g = this.CreateGraphics()) {
				k = g.DpiX / 72f;
			}
			this.StartPosition = FormStartPosition.Manual;
			// Points become pixels through k: at 96 DPI a centre 150 points right lands at 200
			// pixels.
			this.Location = new Point(Math.Max(0, (int)((left + width / 2) * k) - this.Width / 2),
				Math.Max(0, (int)((top + height / 2) * k) - this.Height / 2));
		}

		internal void ShowForm() {
			this.Show();
			Application.DoEvents();
		}

		public FrmSaveMsg() : base() {
			InitializeComponent();
		}

		public Label lblMsg;

		private void InitializeComponent() {
			lblMsg = new Label();
			this.SuspendLayout();
			lblMsg.Location = new Point(16, 24);
			lblMsg.Size = new Size(288, 24);
			lblMsg.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblMsg.TextAlign = ContentAlignment.MiddleCenter;
			lblMsg.Text = "Saving the workbook, please wait...";
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(320, 72);
			this.Controls.Add(lblMsg);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Text = "WELRERIO Future Perfect";
			this.ResumeLayout(false);
		}
	}
}
