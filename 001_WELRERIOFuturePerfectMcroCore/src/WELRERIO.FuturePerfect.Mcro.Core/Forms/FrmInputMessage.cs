/*
 * Input dialog with a prompt, a text box and a check box whose visibility and caption are fixed by
 * the constructor. OK and Cancel carry DialogResult values, so either button ends ShowDialog with
 * that result. The caller then reads the trimmed text and the check state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmInputMessage : Form {

		internal string GetUserInput {
			get { return (txtInput.Text.Trim()); }
		}

		internal string SetUserInput {
			set { txtInput.Text = value; }
		}

		internal bool IsCheckBoxChecked {
			get { return (chkBox.Checked); }
		}

		internal void PromptMessage(string msg) {
			lblPrompt.Text = msg;
		}

		public FrmInputMessage(bool showCheckBox, string checkBoxCaption) : base() {
			InitializeComponent();
			chkBox.Visible = showCheckBox;
			chkBox.Text = checkBoxCaption;
		}

		public Label lblPrompt;
		public TextBox txtInput;
		public CheckBox chkBox;
		public Button butOK;
		public Button butCancel;

		private void InitializeComponent() {
			lblPrompt = new Label();
			txtInput = new TextBox();
			chkBox = new CheckBox();
			butOK = new Button();
			butCancel = new Button();
			this.SuspendLayout();
			lblPrompt.Location = new Point(16, 12);
			lblPrompt.Size = new Size(328, 72);
			lblPrompt.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			txtInput.Location = new Point(16, 88);
			txtInput.Size = new Size(328, 20);
			txtInput.TabIndex = 0;
			chkBox.Location = new Point(16, 114);
			chkBox.Size = new Size(328, 20);
			chkBox.TabIndex = 1;
			butOK.Location = new Point(96, 144);
			butOK.Size = new Size(73, 25);
			butOK.TabIndex = 2;
			butOK.Text = "OK";
			butOK.DialogResult = DialogResult.OK;
			butCancel.Location = new Point(192, 144);
			butCancel.Size = new Size(73, 25);
			butCancel.TabIndex = 3;
			butCancel.Text = "Cancel";
			butCancel.DialogResult = DialogResult.Cancel;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(360, 184);
			this.Controls.Add(lblPrompt);
			this.Controls.Add(txtInput);
			this.Controls.Add(chkBox);
			this.Controls.Add(butOK);
			this.Controls.Add(butCancel);
			this.AcceptButton = butOK;
			this.CancelButton = butCancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect";
			this.ResumeLayout(false);
		}
	}
}
