/*
 * Hides and reveals workbook sheets around opening and saving so that only a title sheet is left
 * visible in the saved file. Before the save, BeforeSave unprotects every worksheet and makes
 * every sheet but the title sheet very hidden. It writes a macros message and the active sheet's
 * name onto the title sheet, saves, then restores the sheets through UnhideAllIfAuthorized. AtOpen
 * validates the licence, sets the shared Globals.GUnhideAllSheets flag that this restore step
 * checks, and then either reveals the sheets and reactivates the stored sheet or writes a licence
 * message. GetTitleSheetLocations must run before the message and save-row fields are used.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Hider
    {
        /// <summary>
        /// Passed to Common.FpcErrMsg as the label of the reporting class.
        /// </summary>
        const String Classname = "Hider";
        Microsoft.Office.Interop.Excel.Application App;
        /// <summary>
        /// Title sheet, found by the "T" flag during AtOpen or BeforeSave; GetTitleSheetLocations
        /// does nothing else but reset defaults while it is null.
        /// </summary>
        private Worksheet _shTitle;
        /// <summary>
        /// Cell coordinates on the title sheet, filled only by GetTitleSheetLocations, so each
        /// caller runs that method before reading or writing these cells.
        /// </summary>
        private int _titleSheetMessageRow, _titleSheetMessageCol, _titleSheetSaveRow;
        /// <summary>
        /// A null application is reported with error code 1, but the object is still built with App
        /// left null.
        /// </summary>
        internal Hider(Microsoft.Office.Interop.Excel.Application a)
        {
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
        }
        internal void AtOpen()
        {
            Validation vClass = new Validation(App);
            String saveAsName;
            Boolean sUpdating, protectSheet;

            // The user's ScreenUpdating setting is kept so it can be restored at the end whichever
            // branch runs.
            sUpdating = App.ScreenUpdating;
            App.ScreenUpdating = false;

            if (vClass.Validate())
            {
                // Read later by UnhideAllIfAuthorized, so a later BeforeSave reveals the sheets
                // again only after a successful validation here.
                Globals.GUnhideAllSheets = true;
                foreach (Worksheet sh in App.ActiveWorkbook.Worksheets)
                {
                    // The title sheet is found here and its visibility is left unchanged; sheets
                    // flagged "*" are also left as they are.
                    if (Common.FpcIsSheetFlagged(sh, "T"))
                    {
                        _shTitle = sh;
                    }
                    else
                    {
                        if (!Common.FpcIsSheetFlagged(sh, "*"))
                        {
                            sh.Visible = XlSheetVisibility.xlSheetVisible;
                        }
                    }
                    // A sheet is protected again only when it carries the "P" flag and its first
                    // row is hidden; otherwise its protection state is left untouched.
                    protectSheet = Common.FpcIsSheetFlagged(sh,"P");
                    if ((bool)((Range)sh.Cells[1,1]).Rows.Hidden == true && protectSheet == true)
                    {
                        Common.FpcProtectSheet(sh, true);
                    }
                }
                try
                {
                    // If no title sheet exists, the stored sheet name cannot be read, so the
                    // workbook stays on whatever sheet Excel opened.
                    if (_shTitle != null)
                    {
                        GetTitleSheetLocations();
                        // Reads the sheet name that BeforeSave wrote into column 1 of the save
                        // row, so the user returns to the sheet that was active when the file was
                        // saved.
                        saveAsName = Convert.ToString((object)((Range)_shTitle.Cells[_titleSheetSaveRow, 1]).Value);
                        // FpcUnprotectSheet returns the earlier protection state, which
                        // FpcProtectSheet reapplies after the message cell is cleared.
                        protectSheet = Common.FpcUnprotectSheet(_shTitle, false);
                        ((Range)_shTitle.Cells[_titleSheetMessageRow, _titleSheetMessageCol]).Value = "";
                        Common.FpcProtectSheet(_shTitle, protectSheet);
                        ((Worksheet)App.ActiveWorkbook.Sheets[saveAsName]).Activate();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            else
            {
                // With the flag false, UnhideAllIfAuthorized later does nothing, so sheets hidden
                // by a save stay hidden.
                try
                {
                    Globals.GUnhideAllSheets = false;
                    // A missing title sheet or any failed cell write falls into the catch, and the
                    // licence message is then silently not written.
                    _shTitle = Common.FpcFindSheet(App, "T");
                    GetTitleSheetLocations();
                    protectSheet = Common.FpcUnprotectSheet(_shTitle, false);
                    ((Range)_shTitle.Cells[_titleSheetMessageRow, _titleSheetMessageCol]).Value = "Your license to use WELRERIO Future Perfect is not valid";
                    Common.FpcProtectSheet(_shTitle, protectSheet);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            // Restored here and not in a finally block, so an uncaught exception from Validate or
            // the sheet loop leaves updating switched off.
            App.ScreenUpdating = sUpdating;
        }
        /// <summary>
        /// saveAs is true when the caller wants a Save As dialog; a pending FPSaveAsName document
        /// property forces a Save As to that name without a dialog.
        /// </summary>
        internal void BeforeSave(Boolean saveAs)
        {
            Worksheet aSheet = (Worksheet)App.ActiveSheet;
            String fName = "";
            Forms.FrmSaveMsg f = null;
            int tc = 0;
            bool sUpdating, sts, saved = false;
            String aName = aSheet.Name;
            Object fNameObj = null;
            int fileFormat = 0;

            sUpdating = App.ScreenUpdating;
            App.ScreenUpdating = false;
            try
            {
                // The property is read and then deleted so it drives one save only; if it is
                // absent, the exception is swallowed and fName stays empty.
                fName = Convert.ToString((object)((Microsoft.Office.Core.DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FPSaveAsName"].Value);
                ((Microsoft.Office.Core.DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FPSaveAsName"].Delete();
            }
            catch (Exception)
            {
                // ignored
            }
            // A stored name turns an ordinary save into a Save As to that name.
            if (fName.Length > 0) saveAs = true;
            bool[] protectSheetsList;
            if (saveAs)
            { // get the save as file name and extension
                if (fName.Length <= 0)
                {
                    String sFilter = "Excel 2003 (*.xls), *.xls";
                    // Excel versions above 11 also offer the macro-enabled xlsm type, listed
                    // first.
                    if (Convert.ToDouble(App.Version) > 11)
                    {
                        sFilter = "Excel 2007 (*.xlsm), *.xlsm, " + sFilter;
                    }
                    fName = App.ActiveWorkbook.Name;
                    // Cuts characters from the end up to and including the last dot. For example,
                    // "Plan.v2.xlsm" loses "xlsm" and then the dot, leaving "Plan.v2" as the
                    // suggested name; a name with no dot is left unchanged.
                    while (fName.Contains("."))
                    {
                        if (fName.Substring(fName.Length-1) == ".")
                        {
                            fName = fName.Substring(0,fName.Length-1);
                            break;
                        }
                        fName = fName.Substring(0, fName.Length - 1);
                    }
                    // GetSaveAsFilename returns the boolean false on cancel and a path string
                    // otherwise.
                    fNameObj = App.GetSaveAsFilename(fName, sFilter, Missing.Value, "WELRERIO Future Perfect SaveAs", Missing.Value);
                    try
                    {
                        // A returned path cannot be cast to bool, so the catch treats any
                        // non-boolean result as a chosen file.
                        sts = (bool)fNameObj;
                    }
                    catch (Exception)
                    {
                        sts = true;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(fNameObj)) || !sts) { App.ScreenUpdating = sUpdating; return; } // user cancelled save
                }
                else
                {
                    fNameObj = fName;
                }
                // fileFormat 0 means no explicit format, so SaveAs later passes Missing and Excel
                // picks the format.
                fileFormat = 0;

                var filename = Convert.ToString(fNameObj);
                if (filename.Length > 0)
                {
                    try
                    {
                        // "book.xlsm" matches the first test only; "book.xls" matches the second
                        // test, and the format then depends on the Excel version. A name shorter
                        // than four characters makes Substring throw, so the save is abandoned
                        // with the message.
                        if (filename.Substring(filename.Length - 4) == "xlsm")
                            fileFormat = (int)XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                        if (filename.Substring(filename.Length - 3) == "xls")
                        {
                            if (Convert.ToDouble(App.Version) > 11)
                                fileFormat = (int)XlFileFormat.xlExcel8;
                            else
                                fileFormat = (int)XlFileFormat.xlWorkbookNormal;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("An error occurred when trying to determine the file extension type. If this error persists, please contact WELRERIO for further support.");
                        App.ScreenUpdating = sUpdating;
                        return;
                    }
                }
            }
            // Sheet indexes are 1-based and cover every sheet type, so an array of Count + 1
            // entries can be indexed directly by any worksheet's Index.
            tc = App.ActiveWorkbook.Sheets.Count;
            protectSheetsList = new bool[tc + 1];
            foreach (Worksheet ws in App.ActiveWorkbook.Worksheets)
            {
                try
                {
                    // Every worksheet is unprotected so its visibility can change, and its earlier
                    // protection state is kept for the restore after the save.
                    protectSheetsList[ws.Index] = Common.FpcUnprotectSheet(ws, false);
                    if (Common.FpcIsSheetFlagged(ws, "T"))
                    {
                        _shTitle = ws;
                    }
                    else
                    {
                        // Very hidden sheets cannot be unhidden from Excel's own menu, so without
                        // macros only the title sheet shows in the saved file.
                        ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            // Without a title sheet, AtOpen is rerun to reveal the sheets that were just hidden,
            // and nothing is saved.
            if (_shTitle == null)
            {
                Common.FpcErrMsg(Classname,"No sheet flagged as Title Sheet",-1);
                AtOpen();
                App.ScreenUpdating = sUpdating;
                return;
            }
            // The macros message and the active sheet name are written after the hiding loop, so
            // they are part of the saved content that AtOpen reads back.
            GetTitleSheetLocations();
            ((Range)_shTitle.Cells[_titleSheetMessageRow, _titleSheetMessageCol]).Value = "You must enable Excel macros to run WELRERIO Future Perfect";
            ((Range)_shTitle.Cells[_titleSheetSaveRow, 1]).Value = aName;
            f = new Forms.FrmSaveMsg();
            try
            {
                // Positions the save message form against the current Excel window before showing
                // it.
                f.OuterWindow(App.ActiveWindow.Top, App.ActiveWindow.Width, App.ActiveWindow.Left, App.ActiveWindow.Height);
                f.BringToFront();
                f.ShowForm();
                if (saveAs && !string.IsNullOrEmpty(Convert.ToString(fNameObj)))
                {
                    // The save runs while the sheets are hidden; the hiding is undone only in the
                    // finally block.
                    App.ActiveWorkbook.SaveAs(fNameObj, fileFormat == 0 ? Missing.Value : (object)fileFormat, AddToMru: true);  // other extensions: Excel's own choice
                }
                else
                {
                    App.ActiveWorkbook.Save();
                }
                saved = true;
                f.Hide();
            }
            catch (Exception ex)
            {
                // A full disk is told apart from other failures by the text of the exception
                // message.
                if (ex.Message.Contains("disk is full"))
                    MessageBox.Show("The save could not be completed because the chosen save location is full.", "WELRERIO - Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("The save could not be completed: " + ex.Message, "WELRERIO - Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (f != null)
                    f.Hide();
            }
            finally
            {
                // Runs after success or failure: sheets are revealed and reprotected, the user's
                // sheet is reactivated, and the Saved flag is set from the outcome so the reveal
                // after a good save does not mark the workbook as changed.
                f.Close();
                App.ScreenUpdating = false;
                UnhideAllIfAuthorized(_shTitle, protectSheetsList);
                App.ScreenUpdating = sUpdating;
                aSheet.Activate();
                App.ActiveWorkbook.Saved = saved;
            }
        }
        /// <summary>
        /// Does nothing unless the last AtOpen validated. Clears the title message, shows each
        /// sheet not flagged "*", and restores protection from protectSheetsList by sheet Index
        /// when a list is given; a failure on one sheet skips only that sheet.
        /// </summary>
        internal void UnhideAllIfAuthorized(Worksheet titleSheet = null, bool[] protectSheetsList = null)
        {
            if (Globals.GUnhideAllSheets)
            {
                if (titleSheet != null) ((Range)titleSheet.Cells[_titleSheetMessageRow, _titleSheetMessageCol]).Value = "";
                foreach (Worksheet sh in App.ActiveWorkbook.Worksheets)
                {
                    try
                    {
                        if (!Common.FpcIsSheetFlagged(sh, "*"))
                        {
                            sh.Visible = XlSheetVisibility.xlSheetVisible;
                        }
                        if (protectSheetsList != null) Common.FpcProtectSheet(sh, protectSheetsList[sh.Index]); 
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Unlike UnhideAllIfAuthorized, ignores the global flag and the "*" flag and makes every
        /// worksheet visible.
        /// </summary>
        internal void UnhideAll()
        {
            foreach (Worksheet sh in App.ActiveWorkbook.Worksheets)
            {
                sh.Visible = XlSheetVisibility.xlSheetVisible;
            }
        }

        /// <summary>
        /// Starts from fixed default coordinates, then scans row 1 of the title sheet from column 2
        /// to the used column count for a cell containing an "L".
        /// </summary>
        private void GetTitleSheetLocations()
        {
            _titleSheetMessageRow = 34;
            _titleSheetMessageCol = 3;
            _titleSheetSaveRow = 40;
            if (_shTitle == null) return;
            int er;
            for (int ci = 2; ci <= _shTitle.UsedRange.Columns.Count; ci++)
            {
                // Convert.ToString of an empty cell gives an empty string, which the next line
                // skips.
                string v = Convert.ToString((object)((Range)_shTitle.Cells[1, ci]).Value).ToUpper();
                if (string.IsNullOrEmpty(v)) continue;
                // The text after the first "L" is read as the row number. For example, "L12" in
                // column 5 sets the message column to 5 and the row to 12.
                int n = v.IndexOf("L", StringComparison.OrdinalIgnoreCase);
                if (n < 0) continue;
                _titleSheetMessageCol = ci;
                try
                {
                    // Text that is not a number, such as "LABEL", gives 0, so the column is still
                    // taken but the row keeps its earlier value.
                    er = Convert.ToInt32(v.Substring(n + 1));
                }
                catch (Exception)
                {
                    er = 0;
                }
                // Only rows 1 to 5000 are accepted; because the loop keeps going, the last
                // matching column sets the coordinates.
                if (er > 0 && er <= 5000) _titleSheetMessageRow = er;
            }
        }
    }
}
