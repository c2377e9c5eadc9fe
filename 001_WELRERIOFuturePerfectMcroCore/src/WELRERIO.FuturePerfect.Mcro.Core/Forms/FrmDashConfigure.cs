/*
 * Dialog where the user ticks which charts appear in each dashboard column. The caller calls
 * AddColumn once per column; each call loads that column's stored settings through Dashboard and
 * lays out a group of check boxes. OK saves every column's ticks, then rewrites the dashboard's
 * first row with the sheet unprotected and restores its earlier protection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmDashConfigure : Form {

		private Excel.Worksheet _shDash;
		private Dashboard _dash;
		private List<int> _columns = new List<int>();
		private List<CheckBox[]> _boxes = new List<CheckBox[]>();

		public FrmDashConfigure(Excel.Application a, Excel.Worksheet dashboard, int maxColumn) : base() {
			_shDash = dashboard;
			_dash = new Dashboard(a);
			InitializeComponent();
		}

		internal void AddColumn(ref int column, ref string[] chartTitles) {
			// Settings are 1-based: slot 0 is unused and slot i+1 belongs to chart title i, so
			// three titles give a four-slot array.
			bool[] config = new bool[chartTitles.Length + 1];
			_dash.RetrieveColumnConfig(column, ref config);
			GroupBox frame = new GroupBox();
			frame.Text = "Column " + Common.FpcColumnString(column);
			// Each group sits 216 pixels to the right of the previous one, so the third column
			// starts at x = 16 + 432 = 448. The panel scrolls when the groups overflow its width.
			frame.Location = new Point(16 + 216 * _columns.Count, 12);
			frame.Size = new Size(208, 28 + 22 * chartTitles.Length);
			CheckBox[] boxes = new CheckBox[chartTitles.Length];
			for (int i = 0; i < chartTitles.Length; i++) {
				boxes[i] = new CheckBox();
				boxes[i].Text = chartTitles[i];
				boxes[i].Checked = config[i + 1];
				boxes[i].Location = new Point(8, 20 + 22 * i);
				boxes[i].Size = new Size(192, 20);
				frame.Controls.Add(boxes[i]);
			}
			pnlColumns.Controls.Add(frame);
			_columns.Add(column);
			_boxes.Add(boxes);
		}

		private void butOK_Click(Object eventSender, EventArgs eventArgs) {
			for (int c = 0; c < _columns.Count; c++) {
				bool[] config = new bool[_boxes[c].Length + 1];
				for (int i = 0; i < _boxes[c].Length; i++) config[i + 1] = _boxes[c][i].Checked;
				_dash.SaveColumnConfig(_columns[c], config);
			}
			bool preProt = Common.FpcUnprotectSheet(_shDash, false);
			_dash.UpdateRowOne();
			Common.FpcProtectSheet(_shDash, preProt);
			this.Hide();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			this.Hide();
		}

		public Label lblIntro;
		public Panel pnlColumns;
		public Button butOK;
		public Button butCancel;

		private void InitializeComponent() {
			lblIntro = new Label();
			pnlColumns = new Panel();
			butOK = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblIntro.Location = new Point(16, 12);
			lblIntro.Size = new Size(568, 20);
			lblIntro.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblIntro.Text = "Tick the charts to show in each dashboard column, then click OK.";
			pnlColumns.Location = new Point(0, 36);
			pnlColumns.Size = new Size(600, 300);
			pnlColumns.AutoScroll = true;
			butOK.Location = new Point(216, 348);
			butOK.Size = new Size(73, 25);
			butOK.Text = "OK";
			butOK.Click += butOK_Click;
			butCancel.Location = new Point(312, 348);
			butCancel.Size = new Size(73, 25);
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(600, 388);
			this.Controls.Add(lblIntro);
			this.Controls.Add(pnlColumns);
			this.Controls.Add(butOK);
			this.Controls.Add(butCancel);
			this.AcceptButton = butOK;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect Dashboard Configuration";
			this.ResumeLayout(false);
		}
	}
}
