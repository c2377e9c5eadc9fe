/*
 * Copies a chosen worksheet from the active workbook into a new sheet at the end of an open
 * workbook picked on FrmCopyWorksheet, or only the part of the sheet inside the current selection.
 * CopySpecifiedWorksheet drives the copy. Prompt fills the form's lists along with the
 * _sourceWorksheets and _targetWorkbooks arrays, and SourceRange, SourceWorksheet and
 * TargetWorkbook then map the form's choices back to those arrays, so Prompt must run first. The
 * copy lays down row heights, outline levels and column widths, then pastes comments, formats and
 * validation. It then adds placeholder sheets for other sheets that formulas name and sets
 * formulas cell by cell. Response shows the outcome on the same form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class CopyWorksheet
    {
        private const string Classname = "CopyWorksheet";

        #region Variables
        private Microsoft.Office.Interop.Excel.Application App;
        private FrmCopyWorksheet _form;
        /// <summary>
        /// Every open workbook, in the same order as the FullName list given to the form, so
        /// TargetWorkbook can map the chosen name back to its object.
        /// </summary>
        private Workbook[] _targetWorkbooks;
        /// <summary>
        /// Sheets of the active workbook gathered by Prompt; SourceWorksheet searches this array by
        /// name.
        /// </summary>
        private Worksheet[] _sourceWorksheets;
        #endregion

        /// <summary>
        /// A null Application is reported through FpcErrMsg with code 1, but the object is still
        /// built.
        /// </summary>
        internal CopyWorksheet(Microsoft.Office.Interop.Excel.Application a)
        {
            this.App = a;
            if (App == null)
                Common.FpcErrMsg(Classname, "", 1);
        }
        /// <summary>
        /// Screen updating and automatic calculation are switched off for the whole run. Both are
        /// restored, with one full recalculation, on the copy path and on the cancel path alike.
        /// </summary>
        internal void CopySpecifiedWorksheet()
        {
            // Opens a special one time only version of the PP window which has a "copy" instead of "done" style button
            // Operator picks a source worksheet (from current workbook) and an existing target workbook

            string[] extraSheetNames = new string[51];
            // extraSheetNames holds each distinct sheet name found before a "!" in the source
            // formulas; numExtraSheetNames counts the filled slots.
            int numExtraSheetNames = 0;
            Range targetRng;
            int n;
            int i;

            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;

            // Form always on top (basically modal since it is on top of PP which is modal)
            _form = new FrmCopyWorksheet();
            _form.ControlBox = false;
            
            // Load up the form and let operator choose source and target and hit copy
            Worksheet prevSheet = (Worksheet)App.ActiveSheet;
            // If the active sheet is flagged "X", the form's SourceRangeName is set to the sheet
            // FpcFindSheet returns for "T" instead, because sheets flagged "X" are left out of the
            // source list.
            if (Common.FpcIsSheetFlagged(prevSheet, "X"))
                this._form.SourceRangeName = Common.FpcFindSheet(App, "T").Name;
            else
                this._form.SourceRangeName = prevSheet.Name;

            // Prompt returns false when the form was cancelled; then nothing is copied and only
            // the cleanup at the end runs.
            if (this.Prompt("Choose source and target, then hit copy button"))
            {
                // Prepare source and target for copy
                Range sourceRng = this.SourceRange();
                Workbook toWb = this.TargetWorkbook();

                toWb.Worksheets.Add(Type.Missing, toWb.Worksheets[toWb.Worksheets.Count], Type.Missing, Type.Missing);
                Worksheet tosheet = (Worksheet)toWb.Worksheets[toWb.Worksheets.Count];

                // Give target worksheet a name
                string newName = "Copy of " + sourceRng.Worksheet.Name;
                if (newName.Length > 31) newName = newName.Substring(0, 31);     // Excel's limit for a sheet name
                string initialNewName = newName;
                int num_try = 1;
                // Each clash tries the next number, cutting the base so that name plus suffix
                // stays within 31 characters. For example, "Copy of Sales" in use becomes "Copy of
                // Sales_1", then "Copy of Sales_2"; a 31-character base with "_1" keeps its first
                // 29 characters.
                while (this.IsSheetNameInUse(newName, toWb))
                {
                    string suffix = "_" + Convert.ToString(num_try);
                    newName = initialNewName.Substring(0, Math.Min(initialNewName.Length, 31 - suffix.Length)) + suffix;
                    num_try += 1;
                }

                tosheet.Name = newName;

                // First thing to do is copy over row and column widths
                n = 1;
                // Source row i maps to target row n counting from 1, so a source block that starts
                // at row 5 lands from row 1 onward; the column loop below does the same.
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    tosheet.Rows[n, Type.Missing].RowHeight = sourceRng.Rows[i, Type.Missing].RowHeight;
                    tosheet.Rows[n, Type.Missing].OutlineLevel = sourceRng.Rows[i, Type.Missing].OutlineLevel;
                    n += 1;
                }
                tosheet.Outline.SummaryRow = XlSummaryRow.xlSummaryAbove;

                n = 1;
                for (i = 1; i <= sourceRng.Columns.Count; i++)
                {
                    tosheet.Columns[n, Type.Missing].ColumnWidth = sourceRng.Columns[i, Type.Missing].ColumnWidth;
                    n += 1;
                }

                // Now define the target range and copy stuff over
                targetRng = App.get_Range(tosheet.Cells[1, 1], tosheet.Cells[sourceRng.Rows.Count, sourceRng.Columns.Count]);
                // One copy feeds three pastes: comments, formats and validation. Values and
                // formulas are set later, cell by cell, and setting CutCopyMode to 0 ends copy
                // mode.
                sourceRng.Copy();
                targetRng.PasteSpecial(XlPasteType.xlPasteComments, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                targetRng.PasteSpecial(XlPasteType.xlPasteFormats, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                targetRng.PasteSpecial(XlPasteType.xlPasteValidation, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                App.CutCopyMode = 0;

                // Only when the form's option is ticked is the target workbook's colour palette
                // replaced with that of the source's workbook.
                if (this._form.CopyColors)
                    toWb.set_Colors(Type.Missing, ((Workbook)sourceRng.Worksheet.Parent).get_Colors(Type.Missing));

                // Start the special copy process
                numExtraSheetNames = 0;

                // Check formula to find explicit (i.e., non relative) references to other sheets
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    for (n = 1; n <= sourceRng.Columns.Count; n++)
                    {
                        // Catch any string containing an !
                        string sFormula = Convert.ToString((object)sourceRng.Cells[i, n].Formula);
                        // Only formulas containing "!" are scanned. The scan collects the
                        // characters before each "!" as a sheet name, ignoring a "!" inside
                        // double-quoted text and any name equal to #REF.
                        if (sFormula.IndexOf("!", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Catch the worksheet name preceding the !
                            var sName = "";
                            // Outside quotes, these characters end a name in progress. A space is
                            // not among them, so quoted names such as 'My Sheet' survive whole,
                            // and the apostrophes themselves are kept in the name.
                            var stopCharacters = "[,.<>?/\\:;$%^&*()+-=]";
                            bool inQuotes = false, inSheetQuotes = false;
                            // Example: for =Data!A1+'My Sheet'!B2, the "=" clears the name, "Data"
                            // builds up and is listed at the first "!", and "A1" is then cleared
                            // by "+". Next, 'My Sheet', apostrophes included, is listed at the
                            // second "!", and the trailing B2 is never listed.
                            for (int k = 0; k < sFormula.Length; k++)
                            {
                                string s;
                                try
                                {
                                    s = sFormula.Substring(k, 1);
                                }
                                catch{
                                    s = " ";
                                }

                                // Convert.ToChar(34) is the double quote, which toggles
                                // string-literal mode. Characters inside the literal are still
                                // appended, but a "!" there is not taken as a reference.
                                if (s == Convert.ToString(Convert.ToChar(34)))
                                    inQuotes = !inQuotes;
                                else
                                {
                                    if (!inQuotes && s == "'")
                                        inSheetQuotes = !inSheetQuotes;
                                    if (!inQuotes && s == "!" && (sName.Length > 0) && (!sName.Equals("#REF", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bool alreadyListed = false;
                                        for (int j = 0; j < numExtraSheetNames; j++)
                                        {
                                            if (sName.Equals(extraSheetNames[j], StringComparison.OrdinalIgnoreCase))
                                            {
                                                alreadyListed = true;
                                                break;
                                            }
                                        }
                                        if (!alreadyListed)
                                        {
                                            // Names are compared case-insensitively, so Data and
                                            // DATA are listed once; the 51 starting slots double
                                            // when full, so the 52nd name grows the array to 102.
                                            if (numExtraSheetNames == extraSheetNames.Length) Array.Resize(ref extraSheetNames, numExtraSheetNames * 2);
                                            extraSheetNames[numExtraSheetNames] = sName;
                                            numExtraSheetNames += 1;
                                        }

                                        sName = "";
                                    }
                                    else if (!inQuotes && !inSheetQuotes && stopCharacters.Contains(s))
                                        sName = "";
                                    else
                                        sName += s;
                                }
                            }
                        }
                    }
                }

                // Making sure any references to other sheets actually exist in toWB
                string sMessage = "";
                if (numExtraSheetNames > 0)
                {
                    sMessage = "There were explicit references to the following other worksheets: ";
                    for (int k = 0; k < numExtraSheetNames; k++)
                    {
                        if (k > 0)
                            sMessage += ", ";
                        sMessage += extraSheetNames[k];
                    }
                    sMessage += "\r\n\r\n";
                }
                // Apostrophes are stripped before checking and naming, so 'My Sheet' is matched
                // and created as My Sheet. Placeholders are added only for names the target
                // workbook lacks, so that the formulas set below name sheets that exist there.
                for (int k = 0; k < numExtraSheetNames; k++)
                {
                    // Search the sheets to see if there is a worksheet not represented in our workbook
                    if (!IsSheetNameInUse(extraSheetNames[k].Replace("'", ""), toWb))
                    {
                        // add placeholder worksheet under its name
                        toWb.Worksheets.Add(Type.Missing, toWb.Worksheets[toWb.Worksheets.Count], Type.Missing, Type.Missing);
                        Worksheet newsheet = (Worksheet)toWb.Worksheets[toWb.Worksheets.Count];
                        newsheet.Name = extraSheetNames[k].Replace("'", "");
                        sMessage = sMessage + "Added dummy worksheet placeholder for " + extraSheetNames[k] + ".\r\n\r\n";
                    }
                }

                // one cell at a time to get the insides right
                FrmProgressBar frmProgress = new FrmProgressBar();
                frmProgress.Title = "Worksheet Copy";
                frmProgress.MsgText = "copying individual cells, please be patient";
                frmProgress.Min = 1;
                frmProgress.Max = sourceRng.Rows.Count;
                frmProgress.ShowForm();

                sMessage = sMessage + "Copy is complete.  Hit Cancel/Done button to move on.";
                n = 1;
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    int n2 = 1;
                    for (int j = 1; j <= sourceRng.Columns.Count; j++)
                    {
                        Range fromRng = (Range)sourceRng.Cells[i, j];
                        Range toRng = (Range)tosheet.Cells[n, n2];
                        n2 += 1;
                        // The formula text is assigned as it stands, so references keep their
                        // addresses instead of shifting to the new position. A cell whose formula
                        // Excel rejects falls back to a values-only paste of that cell.
                        try
                        {
                            toRng.Formula = fromRng.Formula;
                        }
                        catch
                        {
                            fromRng.Copy();
                            toRng.PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                        }
                    }
                    // Cancel is checked after each full row, so a cancelled copy stops at a row
                    // boundary, and its message replaces the summary.
                    if (frmProgress.Cancelled)
                    {
                        sMessage = "Operation cancelled, worksheet partially copied";
                        break;
                    }
                    frmProgress.Progress = n;
                    n += 1;
                }
                frmProgress.Close();
                // The same form is shown again, with copy disabled, to report the outcome.
                this.Response(sMessage);
            }

            // release the form (since it is dialog box, closing it stops execution of the above)
            _form.Dispose();
            _form = null;
            App.Calculate();
            App.Calculation = XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
        }
        /// <summary>
        /// Names are compared case-insensitively, as Excel treats sheet names, so Sheet1 and SHEET1
        /// clash.
        /// </summary>
        private bool IsSheetNameInUse(string name, Workbook wb)
        {
            // Determine whether the given sheet name is in use in given workbook
            foreach (Worksheet sheet in wb.Worksheets)
            {
                if (string.Equals(name, sheet.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Fills both of the form's lists, shows the form as a dialog and returns true unless it
        /// was cancelled. It sets _targetWorkbooks and _sourceWorksheets, which the lookups below
        /// need.
        /// </summary>
        private bool Prompt(string customString = "")
        {
            // Populate selection form

            int tgt_cnt = 0;
            // Every open workbook is offered by FullName, and the first becomes the default target
            // if the form has none.
            string[] targetList = new string[App.Workbooks.Count];
            _targetWorkbooks = new Workbook[App.Workbooks.Count];
            foreach (Workbook wb in App.Workbooks)
            {
                _targetWorkbooks[tgt_cnt] = wb;
                targetList[tgt_cnt] = wb.FullName;
                tgt_cnt += 1;
            }
            this._form.SetTargetNames(ref targetList);
            if (this._form.IsEmptyTargetName)
                _form.TargetWorkbookName = targetList[0];

            int src_cnt = 0;
            foreach (Worksheet ws in App.ActiveWorkbook.Worksheets)
            {
                // targetList is reused here for source names. Sheets flagged "X" are left out of
                // the names, and the next sheet takes over their _sourceWorksheets slot, since
                // src_cnt only advances for listed sheets.
                Array.Resize<string>(ref targetList, src_cnt + 1);
                Array.Resize<Worksheet>(ref _sourceWorksheets, src_cnt + 1);
                _sourceWorksheets[src_cnt] = ws;
                if (!Common.FpcIsSheetFlagged(ws, "X"))
                {
                    targetList[src_cnt] = ws.Name;
                    src_cnt += 1;
                }
            }
            Array.Resize<string>(ref targetList, src_cnt);
            this._form.SetSourceNames(ref targetList);
            if (this._form.IsEmptySourceName)
                _form.SourceWorksheetName = targetList[0];

            if (customString != null)
                _form.Message = customString;
            _form.EnableCopy = true;

            // launch the form on top of PP window, which is already running on top
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.ShowDialog();

            return !_form.IsCancelled;
        }
        private Range SourceRange()
        {
            // Which source range to copy
            Worksheet ts = this.SourceWorksheet();

            // Expand everything from toworksheet
            if (!this._form.IsSourceSelectionARange)
                ts.Outline.ShowLevels(5);

            // Identify rows/columns
            int tsColFrom = ts.UsedRange.Column;
            int tsColUpto = tsColFrom + ts.UsedRange.Columns.Count - 1;
            int tsRowFrom = ts.UsedRange.Row;
            int tsRowUpto = tsRowFrom + ts.UsedRange.Rows.Count - 1;
            // When the source is a selection, the used range is clipped to App.Selection. For
            // example, used range B2:F20 and selection D5:H8 give columns 4 to 6 and rows 5 to 8,
            // which is D5:F8.
            if (this._form.IsSourceSelectionARange)
            {
                int tmpColFrom = App.Selection.Column;
                int tmpColUpto = tmpColFrom + App.Selection.Columns.Count - 1;
                int tmpRowFrom = App.Selection.Row;
                int tmpRowUpto = tmpRowFrom + App.Selection.Rows.Count - 1;
                if (tsColFrom < tmpColFrom) tsColFrom = tmpColFrom;
                if (tsRowFrom < tmpRowFrom) tsRowFrom = tmpRowFrom;
                if (tsColUpto > tmpColUpto) tsColUpto = tmpColUpto;
                if (tsRowUpto > tmpRowUpto) tsRowUpto = tmpRowUpto;
            }
            return ts.get_Range(ts.Cells[tsRowFrom, tsColFrom], ts.Cells[tsRowUpto, tsColUpto]);     
        }
        /// <summary>
        /// Linear, case-sensitive match on sheet name; returns null when no sheet has the name
        /// chosen on the form.
        /// </summary>
        private Worksheet SourceWorksheet()
        {
            Worksheet w = null;
            int lb = this._sourceWorksheets.GetLowerBound(0);
            int ub = this._sourceWorksheets.GetUpperBound(0);
            string name = this._form.SourceWorksheetName;
            for (int a = lb; a <= ub; a++)
            {
                if (name == this._sourceWorksheets[a].Name)
                    return this._sourceWorksheets[a];
            }

            return w;
        }
        /// <summary>
        /// The same lookup against the FullName of each open workbook; returns null when none
        /// matches.
        /// </summary>
        private Workbook TargetWorkbook()
        {
            Workbook w = null;
            string name = this._form.TargetWorkbookName;
            int lb = this._targetWorkbooks.GetLowerBound(0);
            int ub = this._targetWorkbooks.GetUpperBound(0);
            for (int a = lb; a <= ub; a++)
            {
                if (name == this._targetWorkbooks[a].FullName)
                    return this._targetWorkbooks[a];
            }

            return w;
        }
        private void Response(string respString)
        {
            this._form.Message = respString;
            this._form.EnableCopy = false;
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.ShowDialog();
        }
    }
}
