using System;
using System.Windows.Forms;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using Interfaces = WELRERIO.FuturePerfect.Mcro.Interfaces;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// Switches the active workbook between a single window and a split of two windows on the same
    /// workbook, and toggles full-screen presentation display.
    /// </summary>
    public class DisplayModes
    {
        const string Classname = "DisplayModes";

        Excel.Application App;

        /// <summary>
        /// A null application is reported through FpcErrMsg but still stored, so every later call
        /// on this instance dereferences it.
        /// </summary>
        internal DisplayModes(Excel.Application a)
        {
            this.App = a;
            if (App == null)
            { Common.FpcErrMsg(Classname, "", 1); }
        }

        /// <summary>
        /// Works as a toggle. With more than one window open, every window except number 1 is
        /// closed and that one is maximised. With a single window, the screen is split top and
        /// bottom.
        /// </summary>
        internal void MultiWindowUD()
        {
            //
            // We assume the user has re-sized the currente window to be the top part of the screen.
            // Draws a new window ADJACENT to the current one,
            // showing the same sheet, and aligns them vertically.
            //  

            bool isFirstWindow = false;
            Excel.Window lNewWindow = null, firstWindow = null;
            Excel.Worksheet lActiveSheet = (Excel.Worksheet)App.ActiveSheet, permSheet = null;
            Excel.Worksheet tSheet = null;
            bool multipleWindows = false;

            if (App.ActiveWorkbook.Windows.Count > 1)
                multipleWindows = true;

            // Screen updating, events and animations stay off while windows are rearranged and are
            // switched back on at the end of the method.
            App.ScreenUpdating = false;
            App.EnableEvents = false;
            App.EnableAnimations = false;

            if (multipleWindows == true) // multiple windows open, so we close one down 
            {
                // Before we close one down, we must ensure it neither of them is maximised
                foreach (Excel.Window win in App.ActiveWorkbook.Windows.Cast<Excel.Window>().ToList())
                {
                    win.WindowState = Excel.XlWindowState.xlNormal;
                    isFirstWindow = win.WindowNumber == 1;
                    // Only the first window numbered 1 is kept. Every other window is closed, and
                    // the sheet it showed is remembered.
                    if ((firstWindow is null) == true && isFirstWindow == true)
                        firstWindow = win;
                    else
                    {
                        // When several windows are closed, permSheet ends up holding the sheet of
                        // the last one closed.
                        permSheet = win.ActiveSheet as Excel.Worksheet; // second window may not be synced with first
                        win.Close();
                    }
                }
                // We have our A and B Windows back again
                if (firstWindow != null)
                {

                    // The sheet is selected by name in the surviving window so that it keeps
                    // showing what the closed window showed.
                    if (permSheet != null)
                        ((Excel.Worksheet)App.ActiveWorkbook.Worksheets[permSheet.Name]).Select();

                    firstWindow.WindowState = Excel.XlWindowState.xlMaximized;
                }
            }
            else
            {
                // Retrieve the maximum usable height and width of the screen
                var wn = App.ActiveWindow;
                // RetrieveWindowHeight maximises the window on newer Excel versions, so it must
                // run before the window is set back to normal below.
                var h = RetrieveWindowHeight(wn);
                var w = App.UsableWidth;
                lActiveSheet = (Excel.Worksheet)App.ActiveSheet;
                wn.WindowState = Excel.XlWindowState.xlNormal;
                wn.Top = 0.0d;
                wn.Left = 0.0d;
                // The top window is fixed at 195 points, and the new window starts at Top 195 so
                // the two touch. Example: a usable height of 700 gives a lower window 505 tall.
                wn.Height = 195;
                wn.Width = w;
                foreach (Excel.Worksheet wsheet in App.ActiveWorkbook.Worksheets)
                {
                    // The first worksheet flagged "D" is remembered so it can be selected in the
                    // original window once the split is built.
                    if (Common.FpcIsSheetFlagged(wsheet, "D"))
                    {
                        tSheet = wsheet;
                        break;
                    }
                }
                try
                {
                    lNewWindow = App.ActiveWorkbook.NewWindow();
                    // The new window is maximised while AlignSheets runs, then restored so it can
                    // be positioned.
                    lNewWindow.WindowState = Excel.XlWindowState.xlMaximized;
                    DevelopmentMode mDispMode = new DevelopmentMode(App);
                    mDispMode.AlignSheets(false, false);
                    lNewWindow.WindowState = Excel.XlWindowState.xlNormal;
                    lNewWindow.Left = 0.0d;
                    lNewWindow.Top = 195;
                    lNewWindow.Height = h - 195;
                    if (App.DisplayFullScreen == true)
                        lNewWindow.Height = lNewWindow.Height - 28; // not 20
                    lNewWindow.Width = w;
                    lNewWindow.Activate();
                    if (lActiveSheet != null)
                        lActiveSheet.Select();
                    // The new window scrolls to the same top-left cell and selects the same active
                    // cell as the original.
                    lNewWindow.ScrollRow = wn.VisibleRange.Row;
                    lNewWindow.ScrollColumn = wn.VisibleRange.Column;
                    ((Excel.Range)(lNewWindow.ActiveSheet).Cells[wn.ActiveCell.Row, (wn).ActiveCell.Column]).Select();
                    // Focus goes back to the original window once the new one is set up.
                    wn.Activate();
                    if (tSheet != null)
                        tSheet.Select();
                }
                catch { }
            }
            App.ScreenUpdating = true;
            App.EnableEvents = true;
            App.EnableAnimations = true;
        }

        /// <summary>
        /// Same toggle as MultiWindowUD, but the single-window case splits left and right.
        /// </summary>
        internal void MultiWindowLR()
        {
            //
            // We assume the user has re-sized the currente window to be the right-most part of the screen.
            // Draws a new window ADJACENT to the current one,
            // showing the same sheet, and aligns them horizontally.
            //

            Excel.Worksheet lActiveSheet = null;
            Excel.Window lNewWindow = null, firstWindow = null;
            double h, w;
            Excel.Worksheet tSheet = null;
            Excel.Worksheet permSheet = null;
            bool multipleWindows = false;
            bool isFirstWindow = false;

            if (App.ActiveWorkbook.Windows.Count > 1)
                multipleWindows = true;

            lActiveSheet = (Excel.Worksheet)App.ActiveSheet;
            App.ScreenUpdating = false;
            App.EnableEvents = false;
            App.EnableAnimations = false;

            if (multipleWindows == true) // multiple windows open, so we close one down 
            {

                foreach (Excel.Window win in App.ActiveWorkbook.Windows.Cast<Excel.Window>().ToList())
                {
                    // Before we close one down, we must ensure it neither of them is maximised

                    win.WindowState = Excel.XlWindowState.xlNormal;
                    isFirstWindow = win.WindowNumber == 1;
                    if ((firstWindow is null) == true && isFirstWindow == true)
                        firstWindow = win;
                    else
                    {
                        permSheet = win.ActiveSheet as Excel.Worksheet; // second window may not be sycned with first
                        win.Close();
                    }
                }

                // We have our A and B Windows back again
                // We reset both to be maximised
                if (firstWindow != null)
                {
                    if (permSheet != null)
                        ((Excel.Worksheet)App.ActiveWorkbook.Worksheets[permSheet.Name]).Select();

                    firstWindow.WindowState = Excel.XlWindowState.xlMaximized;
                }
            }
            else
            {
                // Retrieve the maximum usable height and width of the screen
                var wn = App.ActiveWindow;

                lActiveSheet = (Excel.Worksheet)wn.ActiveSheet;

                h = RetrieveWindowHeight(wn);
                w = App.UsableWidth;
                wn.WindowState = Excel.XlWindowState.xlNormal;

                wn.Top = 0.0d;
                wn.Left = 0.0d;
                wn.Height = h;
                // The left window is fixed at 393 points wide, and the new window starts at Left
                // 393. Example: a usable width of 1400 gives a right window 1007 wide.
                wn.Width = 393;

                foreach (Excel.Worksheet wsheet in App.ActiveWorkbook.Worksheets)
                {
                    if (Common.FpcIsSheetFlagged(wsheet, "D"))
                    {
                        tSheet = wsheet;
                        break;

                    }
                }
                try
                {
                    lNewWindow = App.ActiveWorkbook.NewWindow();
                    lNewWindow.WindowState = Excel.XlWindowState.xlMaximized;
                    DevelopmentMode mDispMode = new DevelopmentMode(App);
                    mDispMode.AlignSheets(false, false);

                    lNewWindow.WindowState = Excel.XlWindowState.xlNormal;
                    lNewWindow.Left = 393;
                    lNewWindow.Top = 0.0d;
                    lNewWindow.Height = h;
                    if (App.DisplayFullScreen == true)
                        lNewWindow.Height = lNewWindow.Height - 28; // not 20
                    lNewWindow.Width = w - 393;
                    lNewWindow.Activate();
                    if (lActiveSheet != null)
                        lActiveSheet.Select();
                    lNewWindow.ScrollRow = wn.VisibleRange.Row;
                    lNewWindow.ScrollColumn = wn.VisibleRange.Column;
                    ((Excel.Range)(lNewWindow.ActiveSheet).Cells[wn.ActiveCell.Row, (wn).ActiveCell.Column]).Select();
                    wn.Activate();
                    if (tSheet != null)
                        tSheet.Select();
                }
                catch { }

            }
            App.EnableEvents = true;
            App.EnableAnimations = true;
            App.ScreenUpdating = true;
        }

        /// <summary>
        /// Returns App.UsableHeight. On Excel 2013 and later it maximises the window and returns
        /// App.ActiveWindow.Height, so callers must pass the active window and expect it to be left
        /// maximised.
        /// </summary>
        private double RetrieveWindowHeight(Excel.Window window)
        {
            // This is because App.ActiveWindow.Height doesn't return the real height, for DPI screens
            // Even worse, App.Usableheight works for restored screens at 125% but not 150% DPI, even
            // though it gets maximised also

            var usableHeight = App.UsableHeight;
            var usableWidth = App.UsableWidth;

            if (Convert.ToDouble(Globals.GMicrosoftProductVersion) >= 15) // 15 is Excel versions's "Excel2013+"
            {
                // v2.15.0.0

                if (window.WindowState != Excel.XlWindowState.xlMaximized)
                    window.WindowState = Excel.XlWindowState.xlMaximized;

                var retrievedHeight = App.ActiveWindow.Height;
                // This works out to retrievedHeight. Example: usable 650 and retrieved 720 gives
                // 650 + 70 = 720.
                usableHeight = usableHeight + (retrievedHeight - usableHeight);
            }
            return usableHeight;
        }

        /// <summary>
        /// Static, so the stored mode is shared by every DisplayModes instance.
        /// </summary>
        private static bool presentationMode;

        /// <summary>
        /// flip toggles the stored mode. wantedMode overrides it for this call only, without
        /// storing it. force writes DisplayFullScreen even when it already matches.
        /// </summary>
        internal void SetPresentationDisplay(object wantedMode = null, bool flip = false, bool force = false)
        {
            if (flip)
                presentationMode = !presentationMode;
            bool mode = wantedMode == null ? presentationMode : Convert.ToBoolean(wantedMode);
            if (force || App.DisplayFullScreen != mode)
                App.DisplayFullScreen = mode;
        }
    }
}
