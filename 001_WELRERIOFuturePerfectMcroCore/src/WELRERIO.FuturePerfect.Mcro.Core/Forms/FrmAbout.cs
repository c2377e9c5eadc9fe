using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Font = System.Drawing.Font;
using Label = System.Windows.Forms.Label;
using Size = System.Drawing.Size;

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms {
    internal partial class FrmAbout : Form
    {
        private Microsoft.Office.Interop.Excel.Application App;
        public FrmAbout(Microsoft.Office.Interop.Excel.Application a)
        {
            App = a;
            InitializeComponent();
        }

        internal void ShowForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            SizeGripStyle = SizeGripStyle.Hide;
            BringToFront();
            this.Text = "About WELRERIO Future Perfect";
            lblCopyright.Text = "Copyright " + Globals.GCopyrightStartYear + " - " + DateTime.Now.Year;
            this.ShowDialog();
        }

        private void butOK_Click(Object eventSender, EventArgs eventArgs)
        {
            // Hides instead of disposing, which ends the modal ShowDialog call.
            this.Hide();
        }

        private void butUnhide_Click(Object eventSender, EventArgs eventArgs)
        {
            // Uses the same Excel application that was passed to the constructor.
            var h = new Hider(App);
            h.UnhideAll();
        }
    }
}
