using System;
using System.Drawing;
using System.Windows.Forms;
using Button = System.Windows.Forms.Button;
using GroupBox = System.Windows.Forms.GroupBox;
using Label = System.Windows.Forms.Label;
using System.ComponentModel;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
    internal partial class FrmAbout : Form
    {

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool Disposing)
        {
            if (Disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(Disposing);
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        public ToolTip ToolTip1;
        public Button butUnhide;
        public Button butOK;
        public Label lblEmaildata;
        public Label lblEmail;
        public Label lblHelpDeskdata;
        public Label lblHelpDesk;
        public GroupBox frmSupport;
        public Label lblManualKey;
        public Label lblManualKeydata;
        public Label lblDLL;
        public Label lblDLLdata;
        public Label Label7;
        public Label lblLocalKeydata;
        public Label lblLocalKey;
        public Label lblModelKeydata;
        public Label lblModelKey;
        public Label lblCCdata;
        public Label lblCC;
        public GroupBox frmLicense;
        public Label lblCopyright;
        public Label lblVersion;
        public Label lblPFMFP;
        public Label lblDLLBuild;
        public Label lblDLLBuildData;
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ToolTip1 = new ToolTip(components);
            butUnhide = new System.Windows.Forms.Button();
            butOK = new System.Windows.Forms.Button();
            frmSupport = new System.Windows.Forms.GroupBox();
            lblDLLBuild = new System.Windows.Forms.Label();
            lblEmaildata = new System.Windows.Forms.Label();
            lblDLLBuildData = new System.Windows.Forms.Label();
            lblEmail = new System.Windows.Forms.Label();
            lblHelpDeskdata = new System.Windows.Forms.Label();
            lblHelpDesk = new System.Windows.Forms.Label();
            lblDLL = new System.Windows.Forms.Label();
            lblDLLdata = new System.Windows.Forms.Label();
            frmLicense = new System.Windows.Forms.GroupBox();
            lblManualKey = new System.Windows.Forms.Label();
            lblManualKeydata = new System.Windows.Forms.Label();
            Label7 = new System.Windows.Forms.Label();
            lblLocalKeydata = new System.Windows.Forms.Label();
            lblLocalKey = new System.Windows.Forms.Label();
            lblModelKeydata = new System.Windows.Forms.Label();
            lblModelKey = new System.Windows.Forms.Label();
            lblCCdata = new System.Windows.Forms.Label();
            lblCC = new System.Windows.Forms.Label();
            lblCopyright = new System.Windows.Forms.Label();
            lblVersion = new System.Windows.Forms.Label();
            lblPFMFP = new System.Windows.Forms.Label();
            frmSupport.SuspendLayout();
            frmLicense.SuspendLayout();
            SuspendLayout();
            //
            //butUnhide
            //
            butUnhide.BackColor = System.Drawing.SystemColors.Control;
            butUnhide.Cursor = System.Windows.Forms.Cursors.Default;
            butUnhide.Font = new System.Drawing.Font("Tahoma", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butUnhide.ForeColor = System.Drawing.SystemColors.ControlText;
            butUnhide.Location = new System.Drawing.Point(320, 408);
            butUnhide.Name = "butUnhide";
            butUnhide.RightToLeft = System.Windows.Forms.RightToLeft.No;
            butUnhide.Size = new System.Drawing.Size(129, 25);
            butUnhide.TabIndex = 2;
            butUnhide.Text = "Unhide All Sheets";
            butUnhide.UseVisualStyleBackColor = false;
            butUnhide.Visible = false;
            butUnhide.Click += new System.EventHandler(butUnhide_Click);
            //
            //butOK
            //
            butOK.BackColor = System.Drawing.SystemColors.Control;
            butOK.Cursor = System.Windows.Forms.Cursors.Default;
            butOK.Font = new System.Drawing.Font("Tahoma", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butOK.ForeColor = System.Drawing.SystemColors.ControlText;
            butOK.Location = new System.Drawing.Point(192, 408);
            butOK.Name = "butOK";
            butOK.RightToLeft = System.Windows.Forms.RightToLeft.No;
            butOK.Size = new System.Drawing.Size(65, 25);
            butOK.TabIndex = 1;
            butOK.TabStop = false;
            butOK.Text = "OK";
            butOK.UseVisualStyleBackColor = false;
            butOK.Click += new System.EventHandler(butOK_Click);
            //
            //frmSupport
            //
            frmSupport.BackColor = System.Drawing.Color.FromArgb(222, 217, 200);
            frmSupport.Controls.Add(lblDLLBuild);
            frmSupport.Controls.Add(lblEmaildata);
            frmSupport.Controls.Add(lblDLLBuildData);
            frmSupport.Controls.Add(lblEmail);
            frmSupport.Controls.Add(lblHelpDeskdata);
            frmSupport.Controls.Add(lblHelpDesk);
            frmSupport.Controls.Add(lblDLL);
            frmSupport.Controls.Add(lblDLLdata);
            frmSupport.Font = new System.Drawing.Font("Arial", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            frmSupport.ForeColor = System.Drawing.SystemColors.ControlText;
            frmSupport.Location = new System.Drawing.Point(8, 267);
            frmSupport.Name = "frmSupport";
            frmSupport.Padding = new System.Windows.Forms.Padding(0);
            frmSupport.RightToLeft = System.Windows.Forms.RightToLeft.No;
            frmSupport.Size = new System.Drawing.Size(441, 134);
            frmSupport.TabIndex = 6;
            frmSupport.TabStop = false;
            frmSupport.Text = "Support Information";
            //
            //lblDLLBuild
            //
            lblDLLBuild.BackColor = System.Drawing.Color.Transparent;
            lblDLLBuild.Cursor = System.Windows.Forms.Cursors.Default;
            lblDLLBuild.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblDLLBuild.ForeColor = System.Drawing.SystemColors.ControlText;
            lblDLLBuild.Location = new System.Drawing.Point(32, 104);
            lblDLLBuild.Name = "lblDLLBuild";
            lblDLLBuild.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblDLLBuild.Size = new System.Drawing.Size(105, 17);
            lblDLLBuild.TabIndex = 23;
            lblDLLBuild.Text = "DLL build date:";
            lblDLLBuild.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblEmaildata
            //
            lblEmaildata.BackColor = System.Drawing.Color.Transparent;
            lblEmaildata.Cursor = System.Windows.Forms.Cursors.Default;
            lblEmaildata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblEmaildata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblEmaildata.Location = new System.Drawing.Point(160, 56);
            lblEmaildata.Name = "lblEmaildata";
            lblEmaildata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblEmaildata.Size = new System.Drawing.Size(241, 17);
            lblEmaildata.TabIndex = 10;
            lblEmaildata.Text = "futureperfect@support.example";
            //
            //lblDLLBuildData
            //
            lblDLLBuildData.BackColor = System.Drawing.Color.Transparent;
            lblDLLBuildData.Cursor = System.Windows.Forms.Cursors.Default;
            lblDLLBuildData.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblDLLBuildData.ForeColor = System.Drawing.SystemColors.ControlText;
            lblDLLBuildData.Location = new System.Drawing.Point(160, 104);
            lblDLLBuildData.Name = "lblDLLBuildData";
            lblDLLBuildData.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblDLLBuildData.Size = new System.Drawing.Size(241, 17);
            lblDLLBuildData.TabIndex = 22;
            //
            //lblEmail
            //
            lblEmail.BackColor = System.Drawing.Color.Transparent;
            lblEmail.Cursor = System.Windows.Forms.Cursors.Default;
            lblEmail.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblEmail.ForeColor = System.Drawing.SystemColors.ControlText;
            lblEmail.Location = new System.Drawing.Point(32, 56);
            lblEmail.Name = "lblEmail";
            lblEmail.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblEmail.Size = new System.Drawing.Size(105, 17);
            lblEmail.TabIndex = 9;
            lblEmail.Text = "E-mail support:";
            lblEmail.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblHelpDeskdata
            //
            lblHelpDeskdata.BackColor = System.Drawing.Color.Transparent;
            lblHelpDeskdata.Cursor = System.Windows.Forms.Cursors.Default;
            lblHelpDeskdata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblHelpDeskdata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblHelpDeskdata.Location = new System.Drawing.Point(160, 32);
            lblHelpDeskdata.Name = "lblHelpDeskdata";
            lblHelpDeskdata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblHelpDeskdata.Size = new System.Drawing.Size(105, 17);
            lblHelpDeskdata.TabIndex = 8;
            lblHelpDeskdata.Text = "555-555-0100";
            //
            //lblHelpDesk
            //
            lblHelpDesk.BackColor = System.Drawing.Color.Transparent;
            lblHelpDesk.Cursor = System.Windows.Forms.Cursors.Default;
            lblHelpDesk.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblHelpDesk.ForeColor = System.Drawing.SystemColors.ControlText;
            lblHelpDesk.Location = new System.Drawing.Point(32, 32);
            lblHelpDesk.Name = "lblHelpDesk";
            lblHelpDesk.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblHelpDesk.Size = new System.Drawing.Size(105, 17);
            lblHelpDesk.TabIndex = 7;
            lblHelpDesk.Text = "WELRERIO Help Desk:";
            lblHelpDesk.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblDLL
            //
            lblDLL.BackColor = System.Drawing.Color.Transparent;
            lblDLL.Cursor = System.Windows.Forms.Cursors.Default;
            lblDLL.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblDLL.ForeColor = System.Drawing.SystemColors.ControlText;
            lblDLL.Location = new System.Drawing.Point(32, 80);
            lblDLL.Name = "lblDLL";
            lblDLL.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblDLL.Size = new System.Drawing.Size(105, 17);
            lblDLL.TabIndex = 19;
            lblDLL.Text = "DLL file version:";
            lblDLL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblDLLdata
            //
            lblDLLdata.BackColor = System.Drawing.Color.Transparent;
            lblDLLdata.Cursor = System.Windows.Forms.Cursors.Default;
            lblDLLdata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblDLLdata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblDLLdata.Location = new System.Drawing.Point(160, 80);
            lblDLLdata.Name = "lblDLLdata";
            lblDLLdata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblDLLdata.Size = new System.Drawing.Size(241, 17);
            lblDLLdata.TabIndex = 18;
            //
            //frmLicense
            //
            frmLicense.BackColor = System.Drawing.Color.FromArgb(222, 217, 200);
            frmLicense.Controls.Add(lblManualKey);
            frmLicense.Controls.Add(lblManualKeydata);
            frmLicense.Controls.Add(Label7);
            frmLicense.Controls.Add(lblLocalKeydata);
            frmLicense.Controls.Add(lblLocalKey);
            frmLicense.Controls.Add(lblModelKeydata);
            frmLicense.Controls.Add(lblModelKey);
            frmLicense.Controls.Add(lblCCdata);
            frmLicense.Controls.Add(lblCC);
            frmLicense.Font = new System.Drawing.Font("Arial", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            frmLicense.ForeColor = System.Drawing.SystemColors.ControlText;
            frmLicense.Location = new System.Drawing.Point(8, 100);
            frmLicense.Name = "frmLicense";
            frmLicense.Padding = new System.Windows.Forms.Padding(0);
            frmLicense.RightToLeft = System.Windows.Forms.RightToLeft.No;
            frmLicense.Size = new System.Drawing.Size(441, 161);
            frmLicense.TabIndex = 5;
            frmLicense.TabStop = false;
            frmLicense.Text = "License Information";
            //
            //lblManualKey
            //
            lblManualKey.BackColor = System.Drawing.Color.Transparent;
            lblManualKey.Cursor = System.Windows.Forms.Cursors.Default;
            lblManualKey.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblManualKey.ForeColor = System.Drawing.SystemColors.ControlText;
            lblManualKey.Location = new System.Drawing.Point(40, 96);
            lblManualKey.Name = "lblManualKey";
            lblManualKey.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblManualKey.Size = new System.Drawing.Size(105, 17);
            lblManualKey.TabIndex = 21;
            lblManualKey.Text = "Manual key expires:";
            lblManualKey.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblManualKeydata
            //
            lblManualKeydata.BackColor = System.Drawing.Color.Transparent;
            lblManualKeydata.Cursor = System.Windows.Forms.Cursors.Default;
            lblManualKeydata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblManualKeydata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblManualKeydata.Location = new System.Drawing.Point(168, 96);
            lblManualKeydata.Name = "lblManualKeydata";
            lblManualKeydata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblManualKeydata.Size = new System.Drawing.Size(249, 17);
            lblManualKeydata.TabIndex = 20;
            //
            //Label7
            //
            Label7.BackColor = System.Drawing.Color.Transparent;
            Label7.Cursor = System.Windows.Forms.Cursors.Default;
            Label7.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Label7.ForeColor = System.Drawing.SystemColors.ControlText;
            Label7.Location = new System.Drawing.Point(11, 117);
            Label7.Name = "Label7";
            Label7.RightToLeft = System.Windows.Forms.RightToLeft.No;
            Label7.Size = new System.Drawing.Size(417, 33);
            Label7.TabIndex = 17;
            Label7.Text = "If this model file is opened after the later of the above dates, access to the Internet will be needed in order that the model be able to update its license information.";
            //
            //lblLocalKeydata
            //
            lblLocalKeydata.BackColor = System.Drawing.Color.Transparent;
            lblLocalKeydata.Cursor = System.Windows.Forms.Cursors.Default;
            lblLocalKeydata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblLocalKeydata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblLocalKeydata.Location = new System.Drawing.Point(168, 72);
            lblLocalKeydata.Name = "lblLocalKeydata";
            lblLocalKeydata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblLocalKeydata.Size = new System.Drawing.Size(249, 17);
            lblLocalKeydata.TabIndex = 16;
            //
            //lblLocalKey
            //
            lblLocalKey.BackColor = System.Drawing.Color.Transparent;
            lblLocalKey.Cursor = System.Windows.Forms.Cursors.Default;
            lblLocalKey.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblLocalKey.ForeColor = System.Drawing.SystemColors.ControlText;
            lblLocalKey.Location = new System.Drawing.Point(11, 72);
            lblLocalKey.Name = "lblLocalKey";
            lblLocalKey.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblLocalKey.Size = new System.Drawing.Size(134, 17);
            lblLocalKey.TabIndex = 15;
            lblLocalKey.Text = "Machine key expires:";
            lblLocalKey.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblModelKeydata
            //
            lblModelKeydata.BackColor = System.Drawing.Color.Transparent;
            lblModelKeydata.Cursor = System.Windows.Forms.Cursors.Default;
            lblModelKeydata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblModelKeydata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblModelKeydata.Location = new System.Drawing.Point(168, 48);
            lblModelKeydata.Name = "lblModelKeydata";
            lblModelKeydata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblModelKeydata.Size = new System.Drawing.Size(249, 17);
            lblModelKeydata.TabIndex = 14;
            //
            //lblModelKey
            //
            lblModelKey.BackColor = System.Drawing.Color.Transparent;
            lblModelKey.Cursor = System.Windows.Forms.Cursors.Default;
            lblModelKey.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblModelKey.ForeColor = System.Drawing.SystemColors.ControlText;
            lblModelKey.Location = new System.Drawing.Point(14, 48);
            lblModelKey.Name = "lblModelKey";
            lblModelKey.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblModelKey.Size = new System.Drawing.Size(131, 17);
            lblModelKey.TabIndex = 13;
            lblModelKey.Text = "Model file key expires:";
            lblModelKey.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblCCdata
            //
            lblCCdata.BackColor = System.Drawing.Color.Transparent;
            lblCCdata.Cursor = System.Windows.Forms.Cursors.Default;
            lblCCdata.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblCCdata.ForeColor = System.Drawing.SystemColors.ControlText;
            lblCCdata.Location = new System.Drawing.Point(168, 24);
            lblCCdata.Name = "lblCCdata";
            lblCCdata.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblCCdata.Size = new System.Drawing.Size(105, 17);
            lblCCdata.TabIndex = 12;
            //
            //lblCC
            //
            lblCC.BackColor = System.Drawing.Color.Transparent;
            lblCC.Cursor = System.Windows.Forms.Cursors.Default;
            lblCC.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblCC.ForeColor = System.Drawing.SystemColors.ControlText;
            lblCC.Location = new System.Drawing.Point(40, 24);
            lblCC.Name = "lblCC";
            lblCC.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblCC.Size = new System.Drawing.Size(105, 17);
            lblCC.TabIndex = 11;
            lblCC.Text = "Client code:";
            lblCC.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            //lblCopyright
            //
            lblCopyright.BackColor = System.Drawing.Color.Transparent;
            lblCopyright.Cursor = System.Windows.Forms.Cursors.Default;
            lblCopyright.Font = new System.Drawing.Font("Arial", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblCopyright.ForeColor = System.Drawing.SystemColors.ControlText;
            lblCopyright.Location = new System.Drawing.Point(8, 80);
            lblCopyright.Name = "lblCopyright";
            lblCopyright.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblCopyright.Size = new System.Drawing.Size(441, 25);
            lblCopyright.TabIndex = 4;
            lblCopyright.Text = "Copyright 2008 Example Advisors Group";
            lblCopyright.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            //lblVersion
            //
            lblVersion.BackColor = System.Drawing.Color.Transparent;
            lblVersion.Cursor = System.Windows.Forms.Cursors.Default;
            lblVersion.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblVersion.ForeColor = System.Drawing.SystemColors.ControlText;
            lblVersion.Location = new System.Drawing.Point(8, 48);
            lblVersion.Name = "lblVersion";
            lblVersion.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblVersion.Size = new System.Drawing.Size(441, 25);
            lblVersion.TabIndex = 3;
            lblVersion.Text = "Version 7.0.1";
            lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            //lblPFMFP
            //
            lblPFMFP.BackColor = System.Drawing.Color.Transparent;
            lblPFMFP.Cursor = System.Windows.Forms.Cursors.Default;
            lblPFMFP.Font = new System.Drawing.Font("Arial", 18f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblPFMFP.ForeColor = System.Drawing.SystemColors.ControlText;
            lblPFMFP.Location = new System.Drawing.Point(8, 8);
            lblPFMFP.Name = "lblPFMFP";
            lblPFMFP.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblPFMFP.Size = new System.Drawing.Size(441, 33);
            lblPFMFP.TabIndex = 0;
            lblPFMFP.Text = "WELRERIO Future Perfect";
            lblPFMFP.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            //FrmAbout
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 14f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(241, 239, 215);
            ClientSize = new System.Drawing.Size(460, 441);
            Controls.Add(butUnhide);
            Controls.Add(butOK);
            Controls.Add(frmSupport);
            Controls.Add(frmLicense);
            Controls.Add(lblCopyright);
            Controls.Add(lblVersion);
            Controls.Add(lblPFMFP);
            Cursor = System.Windows.Forms.Cursors.Default;
            Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            Location = new System.Drawing.Point(4, 23);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmAbout";
            RightToLeft = System.Windows.Forms.RightToLeft.No;
            Text = "About WELRERIO Future Perfect";
            frmSupport.ResumeLayout(false);
            frmLicense.ResumeLayout(false);
            ResumeLayout(false);

        }
    }
}
