/*
 * Confirmation dialog for rolling a model to a new year. The caller fills the two warning labels
 * through write-only properties and shows the form, then reads the proceed flag and the two chosen
 * options. The Shown handler resets every choice before the user acts. The radio handlers set the
 * options, and the two buttons set the flag. Both buttons only hide the form, so the results can
 * still be read afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
	internal class FrmYearEnd : Form {

		#region Properties

		internal string CurrentYearWarning {
			set {
				// Empty text hides the label. Otherwise @@col@@ is replaced in the label's current
				// text, so after the first non-empty value later values find no placeholder. A
				// null value throws.
				if (value.Length <= 0) {
					lblWarning.Visible = false;
				} else {
					var txt = lblWarning.Text;
					txt = txt.Replace("@@col@@", value);
					lblWarning.Text = txt;
					lblWarning.Visible = true;
				}
			}
		}

		internal string SheetReferenceWarning {
			set {
				if (value.Length <= 0) {
					lblSheetReferenceWarning.Visible = false;
					return;
				}

				// Same placeholder rule as CurrentYearWarning: only the first non-empty value is
				// inserted.
				lblSheetReferenceWarning.Text = lblSheetReferenceWarning.Text.Replace("@@sheets@@", value);
				lblSheetReferenceWarning.Visible = true;
			}
		}

		internal bool ShowSpinnerChoices {
			set {
				// Hiding the group does not change SpinnerOption, which stays at the value the
				// Shown handler set, 2.
				frmSpinners.Visible = value;
			}
		}

		internal bool ContinueOn {
			get {
				return (ContinueVar);
			}
		}

		internal int CurrentYearOption {
			get {
				return (CYoption);
			}
		}

		internal int SpinnerOption {
			get {
				return (SPoption);
			}
		}

		#endregion

		#region Form b/ws

		private bool ContinueVar;
		private int CYoption = 0;
		private int SPoption = 0;

		#endregion

		#region Form Events

		private void butCancel_Click(System.Object eventSender, System.EventArgs eventArgs) {
			ContinueVar = false;
			this.Hide();
		}

		private void butGO_Click(System.Object eventSender, System.EventArgs eventArgs) {
			ContinueVar = true;
			this.Hide();
		}

		private void optCurYear_CheckedChanged(System.Object eventSender, System.EventArgs eventArgs) {
			if (((RadioButton)eventSender).Checked) {
				try {
					// The option is the button name's last digit: "_optCurYear_3" gives 3. A
					// non-digit last character makes Convert throw, and the option falls back to
					// 1.
					CYoption = Convert.ToInt32(((RadioButton)eventSender).Name.Substring(((RadioButton)eventSender).Name.Length - 1));
				} catch {
					CYoption = 1;
				}
			}
		}

		private void optSpinner_CheckedChanged(System.Object eventSender, System.EventArgs eventArgs) {
			if (((RadioButton)eventSender).Checked) {
				try {
					// Same rule as the current-year handler: "_optSpinner_1" gives 1.
					SPoption = Convert.ToInt32(((RadioButton)eventSender).Name.Substring(((RadioButton)eventSender).Name.Length - 1));
				} catch {
					SPoption = 1;
				}
			}
		}

		private void frmYearEnd_Activated(System.Object eventSender, System.EventArgs eventArgs) {
			// Closing the form other than through the buttons leaves ContinueVar false, which
			// reads as cancel. Setting Checked below raises CheckedChanged, which recomputes the
			// same value 2. This overrides the designer's default check on _optSpinner_1.
			ContinueVar = false;
			CYoption = 2;
			SPoption = 2;
			_optCurYear_2.Checked = true;
			_optSpinner_2.Checked = true;
			this.Text = "WELRERIO Future Perfect Year End Roll";
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			SizeGripStyle = SizeGripStyle.Hide;
			this.BringToFront();
		}

		#endregion

		public FrmYearEnd() : base() {
			Shown += frmYearEnd_Activated;
			InitializeComponent();
		}

		#region Form controls.

		//Form overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool Disposing) {
			// components owns ToolTip1, so disposing it releases the tooltip too.
			if (Disposing) {
				if ((components != null)) {
					components.Dispose();
				}
			}
			base.Dispose(Disposing);
		}

		//Required by the Windows Form Designer
		private IContainer components = null;
		public ToolTip ToolTip1;
		public RadioButton _optCurYear_3;
		public RadioButton _optCurYear_1;
		public RadioButton _optCurYear_2;
		public Label lblSelCurYear;
		public GroupBox frmCurYear;
		public RadioButton _optSpinner_1;
		public RadioButton _optSpinner_2;
		public Label lblSelSpinnerShift;
		public GroupBox frmSpinners;
		public Button butCancel;
		public Button butGO;
		public Label lblProceed;
		public Label lblWarning;
		public Label lblIntro2;
		public Label lblIntro1;
		public Label lblSheetReferenceWarning;
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[DebuggerStepThrough()]
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			ToolTip1 = new ToolTip(components);
			frmCurYear = new GroupBox();
			_optCurYear_3 = new RadioButton();
			_optCurYear_1 = new RadioButton();
			_optCurYear_2 = new RadioButton();
			lblSelCurYear = new Label();
			frmSpinners = new GroupBox();
			_optSpinner_1 = new RadioButton();
			_optSpinner_2 = new RadioButton();
			lblSelSpinnerShift = new Label();
			butCancel = new Button();
			butGO = new Button();
			lblProceed = new Label();
			lblWarning = new Label();
			lblIntro2 = new Label();
			lblIntro1 = new Label();
			lblSheetReferenceWarning = new Label();
			frmCurYear.SuspendLayout();
			frmSpinners.SuspendLayout();
			this.SuspendLayout();
			//frmCurYear
			frmCurYear.BackColor = Color.FromArgb(241, 239, 215);
			frmCurYear.Controls.Add(_optCurYear_3);
			frmCurYear.Controls.Add(_optCurYear_1);
			frmCurYear.Controls.Add(_optCurYear_2);
			frmCurYear.Controls.Add(lblSelCurYear);
			frmCurYear.Font = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			frmCurYear.ForeColor = SystemColors.ControlText;
			frmCurYear.Location = new Point(16, 96);
			frmCurYear.Name = "frmCurYear";
			frmCurYear.Padding = new Padding(0);
			frmCurYear.RightToLeft = RightToLeft.No;
			frmCurYear.Size = new Size(361, 145);
			frmCurYear.TabIndex = 9;
			frmCurYear.TabStop = false;
			frmCurYear.Text = "Current-year";
			//_optCurYear_3
			_optCurYear_3.BackColor = Color.FromArgb(241, 239, 215);
			_optCurYear_3.Cursor = Cursors.Default;
			_optCurYear_3.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optCurYear_3.ForeColor = SystemColors.ControlText;
			_optCurYear_3.Location = new Point(29, 112);
			_optCurYear_3.Name = "_optCurYear_3";
			_optCurYear_3.RightToLeft = RightToLeft.No;
			_optCurYear_3.Size = new Size(320, 17);
			_optCurYear_3.TabIndex = 13;
			_optCurYear_3.TabStop = true;
			_optCurYear_3.Text = "Set them to the pre-roll projections for the first future year";
			_optCurYear_3.UseVisualStyleBackColor = false;
			_optCurYear_3.CheckedChanged += optCurYear_CheckedChanged;
			//_optCurYear_1
			_optCurYear_1.BackColor = Color.FromArgb(241, 239, 215);
			_optCurYear_1.Cursor = Cursors.Default;
			_optCurYear_1.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optCurYear_1.ForeColor = SystemColors.ControlText;
			_optCurYear_1.Location = new Point(29, 64);
			_optCurYear_1.Name = "_optCurYear_1";
			_optCurYear_1.RightToLeft = RightToLeft.No;
			_optCurYear_1.Size = new Size(281, 17);
			_optCurYear_1.TabIndex = 11;
			_optCurYear_1.TabStop = true;
			_optCurYear_1.Text = "Clear (zero) those values";
			_optCurYear_1.UseVisualStyleBackColor = false;
			_optCurYear_1.CheckedChanged += optCurYear_CheckedChanged;
			//_optCurYear_2
			_optCurYear_2.BackColor = Color.FromArgb(241, 239, 215);
			_optCurYear_2.Checked = true;
			_optCurYear_2.Cursor = Cursors.Default;
			_optCurYear_2.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optCurYear_2.ForeColor = SystemColors.ControlText;
			_optCurYear_2.Location = new Point(29, 88);
			_optCurYear_2.Name = "_optCurYear_2";
			_optCurYear_2.RightToLeft = RightToLeft.No;
			_optCurYear_2.Size = new Size(281, 17);
			_optCurYear_2.TabIndex = 10;
			_optCurYear_2.TabStop = true;
			_optCurYear_2.Text = "Leave them with the pre-roll current year values";
			_optCurYear_2.UseVisualStyleBackColor = false;
			_optCurYear_2.CheckedChanged += optCurYear_CheckedChanged;
			//lblSelCurYear
			lblSelCurYear.BackColor = Color.FromArgb(241, 239, 215);
			lblSelCurYear.Cursor = Cursors.Default;
			lblSelCurYear.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblSelCurYear.ForeColor = SystemColors.ControlText;
			lblSelCurYear.Location = new Point(16, 24);
			lblSelCurYear.Name = "lblSelCurYear";
			lblSelCurYear.RightToLeft = RightToLeft.No;
			lblSelCurYear.Size = new Size(305, 33);
			lblSelCurYear.TabIndex = 12;
			lblSelCurYear.Text = "Select how you want the new current-year values to be set:";
			//frmSpinners
			frmSpinners.BackColor = Color.FromArgb(241, 239, 215);
			frmSpinners.Controls.Add(_optSpinner_1);
			frmSpinners.Controls.Add(_optSpinner_2);
			frmSpinners.Controls.Add(lblSelSpinnerShift);
			frmSpinners.Font = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			frmSpinners.ForeColor = SystemColors.ControlText;
			frmSpinners.Location = new Point(16, 248);
			frmSpinners.Name = "frmSpinners";
			frmSpinners.Padding = new Padding(0);
			frmSpinners.RightToLeft = RightToLeft.No;
			frmSpinners.Size = new Size(361, 113);
			frmSpinners.TabIndex = 5;
			frmSpinners.TabStop = false;
			frmSpinners.Text = "Spinners";
			//_optSpinner_1
			_optSpinner_1.BackColor = Color.FromArgb(241, 239, 215);
			_optSpinner_1.Checked = true;
			_optSpinner_1.Cursor = Cursors.Default;
			_optSpinner_1.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optSpinner_1.ForeColor = SystemColors.ControlText;
			_optSpinner_1.Location = new Point(29, 56);
			_optSpinner_1.Name = "_optSpinner_1";
			_optSpinner_1.RightToLeft = RightToLeft.No;
			_optSpinner_1.Size = new Size(281, 17);
			_optSpinner_1.TabIndex = 7;
			_optSpinner_1.TabStop = true;
			_optSpinner_1.Text = "Shift spinner settings";
			_optSpinner_1.UseVisualStyleBackColor = false;
			_optSpinner_1.CheckedChanged += optSpinner_CheckedChanged;
			//_optSpinner_2
			_optSpinner_2.BackColor = Color.FromArgb(241, 239, 215);
			_optSpinner_2.Cursor = Cursors.Default;
			_optSpinner_2.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			_optSpinner_2.ForeColor = SystemColors.ControlText;
			_optSpinner_2.Location = new Point(29, 80);
			_optSpinner_2.Name = "_optSpinner_2";
			_optSpinner_2.RightToLeft = RightToLeft.No;
			_optSpinner_2.Size = new Size(281, 17);
			_optSpinner_2.TabIndex = 6;
			_optSpinner_2.TabStop = true;
			_optSpinner_2.Text = "Leave spinners unchanged";
			_optSpinner_2.UseVisualStyleBackColor = false;
			_optSpinner_2.CheckedChanged += optSpinner_CheckedChanged;
			//lblSelSpinnerShift
			lblSelSpinnerShift.BackColor = Color.FromArgb(241, 239, 215);
			lblSelSpinnerShift.Cursor = Cursors.Default;
			lblSelSpinnerShift.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblSelSpinnerShift.ForeColor = SystemColors.ControlText;
			lblSelSpinnerShift.Location = new Point(16, 16);
			lblSelSpinnerShift.Name = "lblSelSpinnerShift";
			lblSelSpinnerShift.RightToLeft = RightToLeft.No;
			lblSelSpinnerShift.Size = new Size(305, 33);
			lblSelSpinnerShift.TabIndex = 8;
			lblSelSpinnerShift.Text = "Do you want settings of spinners shifted one year to the left?";
			//butCancel
			butCancel.BackColor = SystemColors.Control;
			butCancel.Cursor = Cursors.Default;
			butCancel.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			butCancel.ForeColor = SystemColors.ControlText;
			butCancel.Location = new Point(144, 508);
			butCancel.Name = "butCancel";
			butCancel.RightToLeft = RightToLeft.No;
			butCancel.Size = new Size(49, 25);
			butCancel.TabIndex = 2;
			butCancel.Text = "Cancel";
			butCancel.UseVisualStyleBackColor = false;
			butCancel.Click += butCancel_Click;
			//butGO
			butGO.BackColor = SystemColors.Control;
			butGO.Cursor = Cursors.Default;
			butGO.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			butGO.ForeColor = SystemColors.ControlText;
			butGO.Location = new Point(24, 508);
			butGO.Name = "butGO";
			butGO.RightToLeft = RightToLeft.No;
			butGO.Size = new Size(73, 25);
			butGO.TabIndex = 1;
			butGO.Text = "Proceed";
			butGO.UseVisualStyleBackColor = false;
			butGO.Click += butGO_Click;
			//lblProceed
			lblProceed.BackColor = Color.FromArgb(241, 239, 215);
			lblProceed.Cursor = Cursors.Default;
			lblProceed.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblProceed.ForeColor = SystemColors.ControlText;
			lblProceed.Location = new Point(24, 446);
			lblProceed.Name = "lblProceed";
			lblProceed.RightToLeft = RightToLeft.No;
			lblProceed.Size = new Size(353, 17);
			lblProceed.TabIndex = 14;
			lblProceed.Text = "If you\'re happy with your selections above, click \'Proceed\'.";
			//lblWarning
			lblWarning.BackColor = Color.FromArgb(241, 239, 215);
			lblWarning.Cursor = Cursors.Default;
			lblWarning.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblWarning.ForeColor = SystemColors.ControlText;
			lblWarning.Location = new Point(24, 368);
			lblWarning.Name = "lblWarning";
			lblWarning.RightToLeft = RightToLeft.No;
			lblWarning.Size = new Size(305, 65);
			lblWarning.TabIndex = 4;
			lblWarning.Text = "The model is presently using the column labeled \'@@col@@\' as the current year.  If " + "this is not what you intend, click \'Cancel\' below and set the proper current yea" + "r using the spinner on the dashboard.";
			lblWarning.Visible = false;
			//lblIntro2
			lblIntro2.BackColor = Color.FromArgb(241, 239, 215);
			lblIntro2.Cursor = Cursors.Default;
			lblIntro2.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblIntro2.ForeColor = SystemColors.ControlText;
			lblIntro2.Location = new Point(24, 40);
			lblIntro2.Name = "lblIntro2";
			lblIntro2.RightToLeft = RightToLeft.No;
			lblIntro2.Size = new Size(305, 49);
			lblIntro2.TabIndex = 3;
			lblIntro2.Text = "Once started, it is not undo-able, so click \'Cancel\' below and save your model w" + "ith a new name if you haven\'t already done that.";
			//lblIntro1
			lblIntro1.BackColor = Color.FromArgb(241, 239, 215);
			lblIntro1.Cursor = Cursors.Default;
			lblIntro1.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblIntro1.ForeColor = SystemColors.ControlText;
			lblIntro1.Location = new Point(24, 16);
			lblIntro1.Name = "lblIntro1";
			lblIntro1.RightToLeft = RightToLeft.No;
			lblIntro1.Size = new Size(305, 17);
			lblIntro1.TabIndex = 0;
			lblIntro1.Text = "This will roll your model to a new year.";
			//lblSheetReferenceWarning
			lblSheetReferenceWarning.BackColor = Color.FromArgb(241, 239, 215);
			lblSheetReferenceWarning.Cursor = Cursors.Default;
			lblSheetReferenceWarning.Font = new Font("Tahoma", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			lblSheetReferenceWarning.ForeColor = Color.DarkRed;
			lblSheetReferenceWarning.Location = new Point(24, 467);
			lblSheetReferenceWarning.Name = "lblSheetReferenceWarning";
			lblSheetReferenceWarning.RightToLeft = RightToLeft.No;
			lblSheetReferenceWarning.Size = new Size(353, 41);
			lblSheetReferenceWarning.TabIndex = 15;
			lblSheetReferenceWarning.Text = "Please note, a reference to the following sheet(s) could not be found: @@sheets@@" + "";
			//FrmYearEnd
			this.AutoScaleDimensions = new SizeF(6f, 14f);
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(241, 239, 215);
			this.ClientSize = new Size(395, 544);
			this.Controls.Add(lblSheetReferenceWarning);
			this.Controls.Add(frmCurYear);
			this.Controls.Add(frmSpinners);
			this.Controls.Add(butCancel);
			this.Controls.Add(butGO);
			this.Controls.Add(lblProceed);
			this.Controls.Add(lblWarning);
			this.Controls.Add(lblIntro2);
			this.Controls.Add(lblIntro1);
			this.Cursor = Cursors.Default;
			this.Font = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Location = new Point(4, 23);
			this.Name = "FrmYearEnd";
			this.RightToLeft = RightToLeft.No;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "WELRERIO Future Perfect";
			frmCurYear.ResumeLayout(false);
			frmSpinners.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
