/*
 * Modeless progress window that a long-running caller updates as it works. ShowForm and each
 * MsgText or Progress set pump pending messages, so the window repaints and Cancel clicks are
 * handled. The caller polls Cancelled, which becomes true on Cancel or when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmProgressBar : Form {

		private int _min;
		private int _max = 100;
		private bool _cancelled;

		internal string Title {
			set { this.Text = value; }
		}

		internal string MsgText {
			set {
				lblMsg.Text = value;
				Application.DoEvents();
			}
		}

		internal int Min {
			set { _min = value; }
		}

		internal int Max {
			set { _max = value; }
		}

		internal int Progress {
			set {
				if (IsDisposed) return;
				// Clamp to the range, then scale to 0-100. With Min 10 and Max 60, a value of 35
				// gives 100*25/50 = 50. An empty range shows 0, and the long product prevents int
				// overflow.
				int n = value < _min ? _min : (value > _max ? _max : value);
				pbProgress.Value = _max > _min ? (int)(100L * (n - _min) / (_max - _min)) : 0;
				Application.DoEvents();
			}
		}

		internal bool Cancelled {
			get { return (_cancelled); }
		}

		internal void ShowForm() {
			if (IsDisposed) return;
			this.Show();
			Application.DoEvents();
		}

		private void butCancel_Click(Object eventSender, EventArgs eventArgs) {
			_cancelled = true;
		}

		private void FrmProgressBar_FormClosed(Object eventSender, FormClosedEventArgs eventArgs) {
			_cancelled = true;
		}

		public FrmProgressBar() : base() {
			FormClosed += FrmProgressBar_FormClosed;
			InitializeComponent();
		}

		public Label lblMsg;
		public ProgressBar pbProgress;
		public Button butCancel;

		private void InitializeComponent() {
			lblMsg = new Label();
			pbProgress = new ProgressBar();
			butCancel = new Button();
			this.SuspendLayout();
			lblMsg.Location = new Point(16, 12);
			lblMsg.Size = new Size(368, 36);
			lblMsg.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			pbProgress.Location = new Point(16, 52);
			pbProgress.Size = new Size(368, 20);
			pbProgress.Minimum = 0;
			pbProgress.Maximum = 100;
			butCancel.Location = new Point(160, 84);
			butCancel.Size = new Size(80, 25);
			butCancel.Text = "Cancel";
			butCancel.Click += butCancel_Click;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.Controls.Add(lblMsg);
			this.Controls.Add(pbProgress);
			this.Controls.Add(butCancel);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect";
			this.ClientSize = new Size(400, 120);
			this.ResumeLayout(false);
		}
	}
}
