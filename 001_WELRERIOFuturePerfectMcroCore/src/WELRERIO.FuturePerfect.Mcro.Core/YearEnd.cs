/*
 * Runs year-end maintenance on the active Excel workbook through interop. It can save one year's
 * column as static values at a marker, shift history columns left, copy current-year inputs into
 * the last history year, roll the whole model into a new year, insert a blank history column, or
 * add future-year columns. Each public operation first calls Common.FpcColumnMap and stops if it
 * returns false, then reads its column positions from Globals. It then walks every worksheet and
 * acts only on sheets that Common.FpcIsSheetFlagged reports for a given letter, calling
 * FpcUnprotectSheet before the edits and FpcProtectSheet after them. Screen updating, and
 * sometimes calculation, is switched off during the work and restored at the end, and the sheet
 * that was active at the start is selected again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// Holds one Excel application and two worksheet fields that every operation overwrites, so an
    /// instance keeps no state that matters from one call to the next.
    /// </summary>
    public class YearEnd
    {
        /// <summary>
        /// Passed as the source label in every FpcErrMsg call made by this class.
        /// </summary>
        private const string Classname = "YearEnd";
        /// <summary>
        /// The application all operations act on; it is set once by the constructor and never
        /// replaced.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application App;
        /// <summary>
        /// The sheet that was active when an operation started; each operation selects it again on
        /// normal completion and on its cancel paths.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet _curSheet;
        /// <summary>
        /// The sheet the current loop is processing; it is a field rather than a local, so each
        /// loop overwrites it.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet _sh;

        /************************************************************************************/
        internal YearEnd(Microsoft.Office.Interop.Excel.Application a)
        {
            // The reference is stored even when it is null.
            App = a;
            // A null application is reported through FpcErrMsg with code 1, and the constructor
            // does not throw.
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }

        /************************************************************************************/
        internal void SaveHistoryYear()
        {
            // Globals column numbers are only meaningful after this mapping call succeeds, so
            // nothing is read before it.
            if (!Common.FpcColumnMap(App)) return;

            Microsoft.Office.Interop.Excel.Range r_year;
            // The history span is inclusive, so first column 9 and last column 13 give five years.
            int numYears = Globals.GLastHistoryColumn - Globals.GFirstHistoryColumn + 1;
            int choice;
            int[] saveYear = new int[numYears];
            int yearCol, i;
            string[] tempYearLabel = new string[numYears];
            // Advances in step with the loop index, so saveYear[i] is always GFirstHistoryColumn +
            // i.
            int historyColumn = Globals.GFirstHistoryColumn;
            // The prompt form is created before the try block so that the finally block can
            // dispose it on every path.
            FrmSaveHistoryPrompt so = new FrmSaveHistoryPrompt();

            try
            {

                // Names.Item throws if the name planning_fiscal_year is missing; the catch below
                // reports that through FpcErrMsg instead of letting the exception escape.
                r_year = App.ActiveWorkbook.Names.Item("planning_fiscal_year", System.Reflection.Missing.Value, System.Reflection.Missing.Value).RefersToRange;

                // Offset from the named range's first column to the first history column, used as
                // a range-relative index. Example: the range starts at column 5 and history starts
                // at column 9, so yearCol is 4, and for i = 0 the code reads Cells[1, 5] of the
                // range, which is sheet column 9.
                yearCol = Globals.GFirstHistoryColumn - r_year.Column;

                //	where the utility saves the historical data
                for (i = 0; i < numYears; i++)
                {
                    // Maps each list position to a sheet column so that the form's Choice index
                    // can be turned back into a column number.
                    saveYear[i] = historyColumn;
                    // The column letter is formed by adding the column offset to 'A', so column 3
                    // gives "C".
                    String colText = Convert.ToString(Convert.ToChar(((int)'A') + historyColumn - 1));
                    // Builds captions such as "<year label> (column C)". Convert.ToString gives an
                    // empty year text if the cell is empty.
                    tempYearLabel[i] = Convert.ToString((object)r_year.Cells[1, yearCol + i + 1].Value) + " (column " + colText + ")";
                    // Captions are supplied in the same order as saveYear, so the Choice returned
                    // by the form indexes both arrays.
                    so.YearCaptionAdd = tempYearLabel[i];
                    historyColumn++;
                }

                //	on the form, allow User to select a year from the list
                so.ShowDialog();
                // Cancelling the form returns before any sheet is touched, and the finally block
                // still disposes the form.
                if (!so.ContinueOn) return;
                choice = so.Choice;

                // Passes the chosen column together with its caption, which SaveOneYear uses in
                // its prompt and progress title.
                SaveOneYear(saveYear[choice], tempYearLabel[choice]);
            }
            catch (Exception ex)
            {
                // Screen updating is turned back on here because the exception may have come from
                // inside SaveOneYear after it had switched updating off.
                App.ScreenUpdating = true;
                Common.FpcErrMsg(Classname, ex.Message);
                return;
            }
            finally
            {
                // Runs on the normal path, the cancel path and the error path alike.
                so.Dispose();
                so = null;
            }
            return;
        }

        /************************************************************************************/
        internal void SaveCurrentYear()
        {
            if (!Common.FpcColumnMap(App)) return;
            // Saves the fixed current-year column under the caption "Current Year".
            SaveOneYear(Globals.GCurrentYearColumn, "Current Year");
        }

        /************************************************************************************/
        internal void SaveLastYear()
        {
            if (!Common.FpcColumnMap(App)) return;
            // Saves the last history column under the caption "Last Year".
            SaveOneYear(Globals.GLastHistoryColumn, "Last Year");
        }

        /************************************************************************************/
        private void SaveOneYear(int saveColumn, string saveColumnTitle)
        {
            // SaveOneYear finds the column of the workbook's "marker" name, or on a sheet whose
            // row-1 heading reads "k" that column instead. On every "S" sheet it inserts a fresh
            // column at that position, pushing the old one right, and pastes the values and
            // formats of saveColumn into the new column. Formulas therefore become static numbers.
            // An optional user comment is attached, hidden, to row 2 of each inserted column.
            int dataColumn;
            string userComment = "";
            bool hasComment = false;

            //	ask User what he's up to
            string texty = "This will save the " + saveColumnTitle + " at the marker column to the right, and move the marker.";
            // Cancelling the confirmation returns before screen updating or the active sheet is
            // changed.
            if (Common.FpcPrompt(texty) == DialogResult.Cancel) return;

            // The start sheet is captured before App.Goto below changes the selection.
            _curSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;
            
            App.ScreenUpdating = false;

            //	give User a chance to enter a comment
            FrmSaveComments fsc = new FrmSaveComments();
            fsc.StartPosition = FormStartPosition.CenterScreen;
            fsc.ShowDialog();
            // Cancelling the comment form must turn screen updating back on, because it was
            // switched off just above.
            if (!fsc.ContinueOn)
            {
                fsc.Dispose();
                App.ScreenUpdating = true;
                return;
            }
            userComment = fsc.CommentText;
            fsc.Dispose();
            fsc = null;
            // An empty comment means that no cell comment is added on any sheet.
            if (userComment.Length > 0) hasComment = true;

            //	get the current marker cell
            App.Goto( "marker", System.Reflection.Missing.Value );
            // Read once and reused on every flagged sheet, so each sheet saves into the same
            // column number unless it has its own "k" heading.
            dataColumn = App.Selection.Column;
            bool passUnprotectRestore;
            FrmProgressBar ProgressBar = new FrmProgressBar();

            int hidHistYrCol;
            ProgressBar.Title = "Save " + saveColumnTitle + " at marker";
            ProgressBar.ShowForm();
            foreach (Excel.Worksheet s in App.ActiveWorkbook.Worksheets)
            {
                _sh = s;

                // Only sheets flagged "S" are changed; all others are skipped without being
                // activated.
                if ( Common.FpcIsSheetFlagged( _sh, "S" )){
                    // The returned flag is kept and handed back to FpcProtectSheet after the edits
                    // on this sheet.
                    passUnprotectRestore = Common.FpcUnprotectSheet(_sh, false);

                    //	activate the worksheet
                    _sh.Activate();

                    // The bar has only two steps per sheet: 1 before copying and 2 after.
                    ProgressBar.MsgText = "copying cells in " + _sh.Name;
                    ProgressBar.Min = 1;
                    ProgressBar.Max = 2;
                    ProgressBar.Progress = 1;

                    // Reset for each sheet so that a "k" column found on one sheet does not carry
                    // over to the next.
                    hidHistYrCol = 0;

                    //  if the worksheet has a hidden historical year column, insert the data there.
                    for (int c = 2; c <= _sh.UsedRange.Columns.Count; ++c)
                    {
                        string colHeading = Convert.ToString((object)((Excel.Range)_sh.Cells[1, c]).Value);
                        if (colHeading.Equals("k", StringComparison.OrdinalIgnoreCase))
                            hidHistYrCol = c;
                    }
                    // Without a "k" heading, the marker column is used.
                    if (hidHistYrCol == 0) hidHistYrCol = dataColumn;
                    // Selecting the whole column makes the Insert below shift complete columns
                    // rather than cells.
                    App.Columns[hidHistYrCol].Select();

                    //	move hidden historical column out of the way
                    App.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
                    // Inserting to the right moves the existing column one place right and leaves
                    // a new blank column at hidHistYrCol. ClearFormats removes the formats that
                    // the new column picks up from its neighbour.
                    App.Selection.Insert(Excel.XlDirection.xlToRight);
                    App.Selection.ClearFormats();

                    //	copy values from the modeling columns to the data columns
                    App.Columns[saveColumn].Select();
                    App.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
                    App.Selection.Copy();
                    App.Columns[hidHistYrCol].Select();
                    // Pastes values first and formats second, so the saved column keeps its look
                    // but holds no formulas.
                    App.Selection.PasteSpecial(Excel.XlPasteType.xlPasteValues, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                    App.Selection.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);

                    // Row 2 of the new column carries the comment, and it is hidden until hovered.
                    if (hasComment)
                        ((Excel.Range)_sh.Cells[2, hidHistYrCol]).AddComment(userComment).Visible = false;
                    ProgressBar.Progress = 2;
                    // Restores protection using the flag that FpcUnprotectSheet returned for this
                    // sheet.
                    Common.FpcProtectSheet(_sh, passUnprotectRestore);
                }
            }
            // The bar is closed only after every sheet has been processed.
            ProgressBar.Close();

            //	restore display
            App.ScreenUpdating = true;
            // Reselects the sheet that was active before App.Goto moved the selection.
            if (_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
        }

        /************************************************************************************/
        internal void ShiftHistory()
        {
            if (!Common.FpcColumnMap(App)) return;

            // ShiftHistory copies each history column onto the column to its left. This overwrites
            // the first history column and leaves the last history column as it was. Example: with
            // history in columns 9 to 13 it copies 10 to 9, 11 to 10, 12 to 11 and 13 to 12. It
            // then blanks any cell in the first history column whose value comes back as one
            // specific Int32 error value.
            int c, h;

            //	ask User what he's up to
            string texty = "This will shift all five history years.";
            // Cancelling the confirmation leaves the workbook unchanged.
            if (Common.FpcPrompt(texty) == DialogResult.Cancel) return;

            _curSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;

            App.ScreenUpdating = false;
            bool passwordRestore;
            FrmProgressBar ProgressBar = new FrmProgressBar();
            
            //	for each worksheet in the document
            ProgressBar.Title = "Shift History";
            ProgressBar.ShowForm();
            foreach (Excel.Worksheet s in App.ActiveWorkbook.Worksheets)
            {
                _sh = s;

                if ( Common.FpcIsSheetFlagged( _sh, "S" ) )
                {
                    // The returned flag is kept so that FpcProtectSheet can restore protection
                    // afterwards.
                    passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                    _sh.Activate();

                    ProgressBar.MsgText = "copying cells in " + _sh.Name;
                    ProgressBar.Min = 1;
                    // The maximum is the number of history columns, and the copy loop reports
                    // progress from 2 up to that count.
                    ProgressBar.Max = (Globals.GLastHistoryColumn - Globals.GFirstHistoryColumn + 1);

                    // Runs left to right, so each column is copied before the next step overwrites
                    // it.
                    for (c = (Globals.GFirstHistoryColumn + 1); c <= Globals.GLastHistoryColumn; c++)
                    {
                        // Copy followed by Paste carries formulas and formats, not just values.
                        App.Columns[c].Copy();
                        App.Columns[c - 1].Select();
                        ((Excel.Worksheet)(App.ActiveSheet)).Paste();
                        ProgressBar.Progress = (c - Globals.GFirstHistoryColumn + 1);
                    }

                    ProgressBar.Min = 1;
                    ProgressBar.Max = _sh.UsedRange.Rows.Count;

                    // Walks every used row in the first history column, counting from row 1.
                    for (c = 1; c <= _sh.UsedRange.Rows.Count; c++)
                    {
                        ProgressBar.Progress = c;
                        try
                        {
                            object cellValue = ((Excel.Range)_sh.Cells[c, Globals.GFirstHistoryColumn]).Value;

                            // Only a cell whose Value is boxed as exactly this Int32 is blanked;
                            // numbers that come back as doubles are never matched.
                            if (cellValue is Int32 && (Int32)cellValue == -2146826273)
                                ((Excel.Range)_sh.Cells[c, Globals.GFirstHistoryColumn]).Value = "";
                        }
                        catch { }
                    }

                    Common.FpcProtectSheet(_sh, passwordRestore);
                }
            }
            ProgressBar.Close();

            //	restore display
            App.ScreenUpdating = true;
            if (_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
        }

        /************************************************************************************/
        internal void CopyCurrentYear()
        {
            if (!Common.FpcColumnMap(App)) return;

            // The prompt names columns O and N, but the columns actually used come from Globals.
            if (Common.FpcPrompt("This will copy current year input cells (column O) to prior year (column N).") == DialogResult.Cancel) return;

            _curSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;

            // Calculation mode is not changed here, unlike in StartNewYear.
            App.ScreenUpdating = false;
 
            Excel.Range r_cell;
            Excel.Range r_other;
            FrmProgressBar ProgressBar = new FrmProgressBar();

            //	for each worksheet in the document
            int i;
            int firstRow;
            int lastRow;
            ProgressBar.Title = "Copy current year to prior year";
            ProgressBar.ShowForm();
            foreach (Excel.Worksheet s in App.ActiveWorkbook.Worksheets)
            {
                _sh = s;
                // Only "S" sheets are processed.
                if (Common.FpcIsSheetFlagged(_sh, "S")) {
                    bool passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                    // The absolute last row is the used range's first row plus its row count minus
                    // one. For example, a used range starting at row 3 with 10 rows ends at row
                    // 12.
                    lastRow = _sh.UsedRange.Row + _sh.UsedRange.Rows.Count - 1;
                    // Row 1 is skipped and treated as headings.
                    firstRow = 2;
                    ProgressBar.MsgText = "copying cells in " + _sh.Name;
                    ProgressBar.Min = firstRow;
                    ProgressBar.Max = lastRow;
                    for (i = firstRow; i <= lastRow; i++)
                    {
                        // The target cell is in the last history column.
                        r_cell = _sh.Cells[i, Globals.GLastHistoryColumn];
                        // Only target cells with no fill are overwritten, so any coloured cell in
                        // the last history column is left alone.
                        if (r_cell.Interior.ColorIndex == (int)Excel.XlColorIndex.xlColorIndexNone)
                        {
                            r_other = _sh.Cells[i, Globals.GCurrentYearColumn];
                            // Only the value is copied; a formula in the current-year cell is not
                            // carried across.
                            r_cell.Value = r_other.Value;
                        }
                        ProgressBar.Progress = i;
                    }
                    // Restores protection with the flag saved for this sheet.
                    Common.FpcProtectSheet(_sh, passwordRestore);
                }
            }
            ProgressBar.Close();
            App.ScreenUpdating = true;
            if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
        }

        /// <summary>
        /// Pairs a spinner shape with the value its linked cell held before the year roll, so
        /// StartNewYear can set it back after zeroing it.
        /// </summary>
        private struct PlanningSheetSpinners
        {
            public Excel.Shape preRollSpinner;
            public int preRollSpinnerValue;

            public PlanningSheetSpinners(Excel.Shape preRollSpinner, int preRollSpinnerValue)
            {
                this.preRollSpinner = preRollSpinner;
                this.preRollSpinnerValue = preRollSpinnerValue;
            }
        }

        /************************************************************************************/
        internal void StartNewYear()
        {
            // StartNewYear rolls the model forward one year. First the fiscal-year cell is
            // incremented. A first pass over all sheets zeroes spinners on "L" sheets and stores
            // the chosen current-year values in a temporary "sc" column on "S" sheets. A second
            // pass inserts a history column on "S" sheets, shifts the columns, writes the stored
            // values into the next-year column and shifts future rows on "E" and "L" sheets. It
            // then deletes the "sc" column and restores the spinners. "N" sheets can also have
            // their spinner rows shifted. Finally the year switch is set to 1 and the workbook is
            // recalculated.
            Excel.Range r = null;
            Excel._Worksheet planningSheet;

            Excel.Range r_save;
            Excel.Range r_cell;
            Excel.Range r_other;
            // Filled during the first pass from every "L" sheet and read back during the second
            // pass to restore spinner values.
            List<PlanningSheetSpinners> planningSheetSpinners = new List<PlanningSheetSpinners>();
            PlanningSpinners PS = new PlanningSpinners(App);
            int curYearOpt, spinnerOpt;
            int switchValue;
            int lastRow;
            int savedValuesColumn = 0;
            int historyYear, currentYear, nextYear;
            int numRows = 0, row, outlineColor;
            // Declared outside the row loop, so it keeps its value from one row to the next.
            object oTheValue = null;
            Excel.Range r_currentYearSwitch = null;
            string curYearOptLabel = "";

            if (!Common.FpcColumnMap(App)) return;

            numRows = Globals.GLastFutureColumn - Globals.GFirstFutureColumn + 1;

            // planningSheet is only used to decide whether the form offers spinner choices.
            planningSheet = (Excel._Worksheet)Common.FpcFindSheet(App, "N");

            bool rangeFound = true; 
            try
            {
                // The catch below turns a missing CurrentYearSwitch name into the "not found" case
                // instead of an error.
                r = ((Excel._Workbook)App.ActiveWorkbook).Names.Item("CurrentYearSwitch", System.Reflection.Missing.Value, System.Reflection.Missing.Value).RefersToRange;
            }
            catch
            {
                rangeFound = false;
            }
            if (rangeFound)
            {
                // Example: a switch value of 3 with GFirstInputColumn 10 gives currentYear 12 and
                // historyYear 10 below.
                switchValue = Convert.ToInt32(r.Value);
                r_currentYearSwitch = r;
            }
            else
            {
                switchValue = -1;
            }
            // A switch of 0 also takes this branch and gives currentYear one column left of the
            // first input column.
            if (switchValue >= 0 && Globals.GFirstInputColumn > 0)
            {
                currentYear = Globals.GFirstInputColumn + switchValue - 1;
                historyYear = Globals.GFirstInputColumn;
                // The column label is shown on the form as a warning about which column is treated
                // as the current year.
                curYearOptLabel = Common.FpcColumnLabel(App, currentYear);
            }
            else
            {
                // With no switch or no input columns, both values are the current-year column. If
                // option 2 is then chosen, planningOrDebtProcessed becomes false.
                currentYear = Globals.GCurrentYearColumn;
                historyYear = currentYear;
            }
            
            // Lists the missing sheet types for the form: "Debt" when no "E" sheet exists and
            // "Planning" when no "L" sheet exists. If both are missing it reads "Debt, Planning";
            // if both exist it stays empty.
            string PreRollWarning = string.Empty;
            if (Common.FpcFindSheet(App, "E") == null)
                PreRollWarning += "Debt";
            if (Common.FpcFindSheet(App, "L") == null)
                PreRollWarning += string.IsNullOrEmpty(PreRollWarning) ? "Planning" : ", " + "Planning";

            //  find out what the user wants to do in this case.
            FrmYearEnd Ye = new FrmYearEnd();
            Ye.CurrentYearWarning = curYearOptLabel;
            Ye.ShowSpinnerChoices = ( planningSheet != null );
            Ye.SheetReferenceWarning = PreRollWarning;
            Ye.StartPosition = FormStartPosition.CenterScreen;
            Ye.ShowDialog();

            // The options are read before the form is disposed, because the form cannot be queried
            // after Dispose.
            curYearOpt = Ye.CurrentYearOption;
            spinnerOpt = Ye.SpinnerOption;
            bool continueOn = Ye.ContinueOn;
            Ye.Dispose();
            Ye = null;
            // Cancelling returns before any workbook change.
            if (!continueOn) return;

            //  * * * * * * * * * * *
            //  let's get this party started
            _curSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;

            //  update the fiscal year range
            rangeFound = true;
            try
            {
                // If this name is missing, the catch marks it as not found and the operation stops
                // below.
                r = ((Excel._Workbook)App.ActiveWorkbook).Names.Item("current_fiscal_yr", System.Reflection.Missing.Value, System.Reflection.Missing.Value).RefersToRange;
            }
            catch
            {
                rangeFound = false;
            }
            if (rangeFound)
            {
                // The fiscal year is incremented before any sheet pass, so a later cancel or error
                // leaves it incremented.
                r.Value = Convert.ToInt32(r.Value) + 1;
            }
            else
            {
                // This exit happens before screen updating or calculation are changed, so there is
                // nothing to restore.
                MessageBox.Show("Your workbook has lost the definition of the range name current_fiscal_yr", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            App.ScreenUpdating = false;
            // Calculation stays manual for both passes; every exit below calls Calculate and sets
            // it back to automatic.
            App.Calculation = Excel.XlCalculation.xlCalculationManual;

            FrmProgressBar ProgressBar = new FrmProgressBar();
            ProgressBar.Title = "Start New Year";
            ProgressBar.ShowForm();
            // This is false only when option 2 is chosen and currentYear equals historyYear. In
            // that case the first pass handles only "E" and "L" sheets.
            bool planningOrDebtProcessed = (curYearOpt != 2 || currentYear != historyYear);

            foreach (Excel.Worksheet works in App.ActiveWorkbook.Worksheets)
            {
                _sh = works;
                // Sheets that are neither "E" nor "L" are skipped entirely in the first pass when
                // planningOrDebtProcessed is false.
                if (!planningOrDebtProcessed && !IsDebtOrPlanningSheet(_sh))
                {
                    // no-op
                }
                else {

                    //  process Planning sheet spinners before unprotecting the sheet            
                    if (Common.FpcIsSheetFlagged(_sh, "L"))
                    {
                        // Spinners are processed before the "S" block unprotects the same sheet.
                        List<Excel.Shape> spinners = Common.FpcRetrieveAllFormControlObjectsOfType(_sh, Excel.XlFormControl.xlSpinner);
                        
                        ProgressBar.MsgText = "Turning off all projects on the Planning Sheet. Please be patient, this may take some time.";
                        ProgressBar.Min = 1;
                        // Each spinner is one progress step.
                        ProgressBar.Max = spinners.Count;

                            for (Int32 i = 0; i < spinners.Count; i++)
                        {
                            ProgressBar.Progress = i + 1;
                            // A cancel returns without restoring the spinners zeroed so far, but
                            // it does restore calculation, screen updating and the start sheet.
                            if (ProgressBar.Cancelled)
                            {
                                MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); ;
                                ProgressBar.Close();
                                App.Calculate();
                                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                App.ScreenUpdating = true;
                                if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                                return;
                            }

                            // LinkedCell is an address string. An empty link, or one containing
                            // "#REF", means the spinner is neither recorded nor restored.
                            String spinnerLink = spinners[i].ControlFormat.LinkedCell;

                            if (String.IsNullOrEmpty(spinnerLink) || spinnerLink.Contains("#REF"))
                            {
                                continue;
                            }

                            // The address is resolved on this sheet to get the row and column of
                            // the linked cell.
                            Int32 row1 = _sh.get_Range(spinnerLink).Row;
                            Int32 col = _sh.get_Range(spinnerLink).Column;

                            // Convert.ToInt32 turns an empty cell into 0.
                            Int32 presetValue = Convert.ToInt32(((Excel.Range)_sh.Cells[row1, col]).Value);
                            // The original value is recorded first so that the second pass can
                            // restore it.
                            planningSheetSpinners.Add(new PlanningSheetSpinners(spinners[i], presetValue));
                            // Sets the spinner to 0 through PlanningSpinners. The false argument
                            // differs from the true used when the spinner is restored.
                            PS.SpinnerChange(_sh, spinners[i], 0, false);
                        }

                        // Calculation is manual, so recalculating here lets later reads see the
                        // results of the zeroed spinners.
                        App.Calculate();
                    }

                    //  if the worksheet has anything to do with the Roll Sheet
                    if (Common.FpcIsSheetFlagged(_sh, "S"))
                    {

                        // Used as the last row of this sheet's save loop, counted from row 1.
                        numRows = _sh.UsedRange.Rows.Count;

                        //	unlock the sheet
                        bool passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                        // 	activate the current worksheet
                        _sh.Activate();
                        
                        ProgressBar.MsgText = "saving new current-year values on " + _sh.Name;
                        ProgressBar.Min = 1;
                        ProgressBar.Max = numRows;

                        //	save the new current-year values in a column beyond the used range
                        savedValuesColumn = (_sh.UsedRange.Columns.Count + 1);
                        ((Excel.Range)_sh.Cells[1, savedValuesColumn]).Value = "sc";
                        // Row 1 holds the headings and is never saved.
                        for (row = 2; row <= numRows; row++)
                        {
                            ProgressBar.Progress = row;
                            // A cancel here leaves any partly filled "sc" column in place.
                            if (ProgressBar.Cancelled)
                            {
                                MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); ;
                                ProgressBar.Close();
                                App.Calculate();
                                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                App.ScreenUpdating = true;
                                if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                                return;
                            }
                            r = ((Excel.Range)_sh.Cells[row, Globals.GCurrentYearColumn]);
                            bool hasOutline = false;
                            // Only cells that FpcCellOutline reports as outlined are candidates
                            // for saving.
                            outlineColor = Common.FpcCellOutline(App, row, Globals.GCurrentYearColumn, ref hasOutline, _sh, true);
                            if (hasOutline)
                            {
                                // The cell qualifies if it has no formula, or no fill, or a fill
                                // equal to GMultiCurrentColor; an outlined, filled formula cell in
                                // another colour is skipped.
                                if (!(bool)r.HasFormula || (Convert.ToInt32(r.Interior.ColorIndex) == (int)Excel.XlColorIndex.xlColorIndexNone) || (Convert.ToInt32(r.Interior.Color) == Globals.GMultiCurrentColor))
                                {
                                    try
                                    {
                                        // If looking up the target cell fails, the whole operation
                                        // stops here with the workbook partly changed.
                                        r_save = _sh.Cells[row, savedValuesColumn];
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show("An error occurred when performing the 'Year End' operation on the '" + _sh.Name + "' sheet.\n\nThis operation has been canceled.");
                                        ProgressBar.Close();
                                        App.Calculate();
                                        App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                        App.ScreenUpdating = true;
                                        if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                                        return;
                                    }
                                    // Option 2 keeps the current-year value, option 3 takes the
                                    // first future column's value and option 1 stores 0.
                                    if (curYearOpt == 2)
                                        oTheValue = ((Excel.Range)_sh.Cells[row, Globals.GCurrentYearColumn]).Value;
                                    else if (curYearOpt == 3)
                                        oTheValue = ((Excel.Range)_sh.Cells[row, Globals.GFirstFutureColumn]).Value;
                                    else if (curYearOpt == 1)
                                        oTheValue = 0;
                                    Double roundValue;
                                    // Numeric values are rounded to 3 decimals, so 12.34567
                                    // becomes 12.346. Text is stored unchanged.
                                    if (Double.TryParse(Convert.ToString(oTheValue), out roundValue))
                                        oTheValue = Math.Round(roundValue, 3);
                                    r_save.Value = oTheValue;
                                }
                            }
                        }
                        
                        // Protection is restored before the second pass unprotects the sheet
                        // again.
                        Common.FpcProtectSheet(_sh, passwordRestore);
                    }
                }
            }

            foreach (Excel.Worksheet works in App.ActiveWorkbook.Worksheets)
            {
                _sh = works;
                if (Common.FpcIsSheetFlagged(_sh, "S"))
                {
                    // Computed once per sheet and used for several row-level decisions below.
                    bool isDebtOrPlanningSheet = IsDebtOrPlanningSheet( _sh );
                    bool passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                    _sh.Activate();

                    ProgressBar.MsgText = "shifting history in " + _sh.Name;
                    ProgressBar.Min = 1;
                    // Each copied column is one progress step.
                    ProgressBar.Max = Globals.GLastHistoryColumn - Globals.GFirstHistoryColumn + 1;

                    //	shift history
                    ((Excel.Range)_sh.Columns[Globals.GFirstHistoryColumn]).Select();
                    // Inserting at the first history column moves every column from there
                    // rightward by one. After this, the current year sits at GCurrentYearColumn +
                    // 1 and the future columns at their old index + 1.
                    App.Selection.Insert(Excel.XlDirection.xlToRight);
                    // Copies each column one place left, from first + 1 through last + 1. Columns
                    // first to last then hold the old history again, and last + 1 still holds a
                    // copy of the old last history year until the row loop overwrites it.
                    for (var c = (Globals.GFirstHistoryColumn + 1); c <= (Globals.GLastHistoryColumn + 1); c++)
                    {
                        ((Excel.Range)_sh.Columns[c]).Copy(System.Reflection.Missing.Value);
                        ((Excel.Range)_sh.Columns[c - 1]).Select();
                        // Columns more than four past the first history column are pasted as
                        // formulas only; closer ones are pasted in full. Example: with the first
                        // history column at 9, columns 10 to 13 are pasted in full and column 14
                        // onward as formulas.
                        Excel.XlPasteType pasteType = (c > Globals.GFirstHistoryColumn + 4) ? Excel.XlPasteType.xlPasteFormulas : Excel.XlPasteType.xlPasteAll;

                        App.Selection.PasteSpecial(pasteType, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                        ProgressBar.Progress = (c - Globals.GFirstHistoryColumn + 1);
                    }

                    // After the insert the used range is one column wider, so its column count now
                    // points at the "sc" column written in the first pass.
                    lastRow = _sh.UsedRange.Rows.Count;
                    savedValuesColumn = _sh.UsedRange.Columns.Count;
                    // The former current-year column after the shift, which receives the stored
                    // values.
                    nextYear = Globals.GCurrentYearColumn + 1;
                    if (Common.FpcIsSheetFlagged(_sh, "X"))
                    {
                        // Sheets flagged "X" are limited to rows 2 to 6 in the loop below.
                        lastRow = 6;
                    }

                    ProgressBar.Min = 2;
                    ProgressBar.Max = lastRow;
                    ProgressBar.MsgText = "adjusting formulas and values in " + _sh.Name;
                    for (row = 2; row <= lastRow; row++)
                    {
                        ProgressBar.Progress = row;
                        if (ProgressBar.Cancelled)
                        {
                            MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); ;
                            ProgressBar.Close();
                            App.Calculate();
                            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                            return;
                        }
                        try
                        {
                            // Checks the cell one column right of the first history column; on a
                            // match, the cell in the first history column itself is blanked. Any
                            // exception is ignored for that row.
                            object cellValue = ((Excel.Range)_sh.Cells[row, Globals.GFirstHistoryColumn + 1]).Value;
                            if (cellValue is Int32 && (Int32)cellValue == -2146826273)
                                ((Excel.Range)_sh.Cells[row, Globals.GFirstHistoryColumn]).Value = "";
                        }
                        catch { }
                       
                        r = ((Excel.Range)_sh.Cells[row, Globals.GLastHistoryColumn + 1]);
                        // The new newest history cell at last + 1 is overwritten when it has no
                        // fill, or on "L" sheets when its colour index is 52.
                        if (r.Interior.ColorIndex == (int)Excel.XlColorIndex.xlColorIndexNone || (Common.FpcIsSheetFlagged(_sh, "L") && r.Interior.ColorIndex == 52))
                        {
                            r_other = ((Excel.Range)_sh.Cells[row, Globals.GCurrentYearColumn + 1]);
                            Double out_val = -1;
                            bool isNumber = Double.TryParse(Convert.ToString((object)r_other.Value), out out_val);
                            if (Common.FpcIsSheetFlagged(_sh, "L"))
                            {
                                // On "L" sheets the formula is copied and pasted, so its
                                // references adjust to the new cell.
                                r_other.Copy( System.Reflection.Missing.Value );
                                r.PasteSpecial( Excel.XlPasteType.xlPasteFormulas, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, System.Reflection.Missing.Value, System.Reflection.Missing.Value );
                            }
                            else
                            {
                                // On other sheets the value is copied, and a numeric zero is
                                // written as blank: 0 and "0.0" both become "", while 5 stays 5.
                                r.Value = (isNumber && out_val == 0) ? "" : r_other.Value;
                            }
                        }

                        // This matches the rule used in the first pass, so only sheets that
                        // received stored values get them written back here.
                        if ((curYearOpt != 2 || currentYear != historyYear) && !isDebtOrPlanningSheet)
                        {
                            //	shift cells
                            r = _sh.Cells[row, nextYear];
                            bool hasOutline = false;
                            // The outline test and fill test repeat the first-pass rule, but for
                            // the shifted next-year column.
                            outlineColor = Common.FpcCellOutline(App, row, nextYear, ref hasOutline, _sh, true);
                            if (hasOutline)
                            {
                                if (!(bool)r.HasFormula || (Convert.ToInt32(r.Interior.ColorIndex) == (int)Excel.XlColorIndex.xlColorIndexNone) || (Convert.ToInt32(r.Interior.Color) == Globals.GMultiCurrentColor))
                                {
                                    r_cell = _sh.Cells[row, savedValuesColumn];
                                    r_other = _sh.Cells[row, nextYear];
                                    // A row whose next-year cell has the multi-current colour
                                    // instead writes its stored value into the historyYear column.
                                    // That row's input columns after the first input column have
                                    // their non-formula cells set to 0.
                                    if (Convert.ToInt32(r_other.Interior.Color) == Globals.GMultiCurrentColor)
                                    {
                                        r_other = _sh.Cells[row, historyYear];
                                        for (Int32 column = Globals.GFirstInputColumn + 1; column <= Globals.GLastInputColumn; column++)
                                        {
                                            if (!(bool)((Excel.Range)_sh.Cells[row, column]).HasFormula)
                                                ((Excel.Range)_sh.Cells[row, column]).Value = 0;
                                        }
                                    }
                                    // Copies the value stored in the first pass, which was rounded
                                    // to 3 decimals or set to 0 depending on the option.
                                    r_other.Value = r_cell.Value;
                                }
                            }
                        }

                        if ( isDebtOrPlanningSheet)
                        {
                            // A row is shifted only if every cell from the first future column + 1
                            // through the last future column + 1 has no fill. The second flag
                            // records whether any of those cells holds a formula.
                            bool hasMultiColumnFormulae = true;
                            bool columnsContainFormulae = false;
                            
                            for (int column = Globals.GFirstFutureColumn + 1; column <= Globals.GLastFutureColumn + 1; column++)
                            {
                                if ( ((Excel.Range)_sh.Cells[row, column]).Interior.ColorIndex != (int)Excel.XlColorIndex.xlColorIndexNone)
                                {
                                    hasMultiColumnFormulae = false;
                                    break;
                                }
                                if ((bool)((Excel.Range)_sh.Cells[row, column]).HasFormula)
                                    columnsContainFormulae = true;
                            }
                            
                            if(hasMultiColumnFormulae)
                            {
                                if(columnsContainFormulae)
                                {
                                    // The formulas in the shifted future block are pasted one
                                    // column left, so relative references move with them. The last
                                    // cell is then cleared.
                                    _sh.get_Range((Excel.Range)_sh.Cells[row, Globals.GFirstFutureColumn+1],(Excel.Range)_sh.Cells[row, Globals.GLastFutureColumn + 1]).Copy( System.Reflection.Missing.Value );
					                _sh.get_Range((Excel.Range)_sh.Cells[row, Globals.GFirstFutureColumn],(Excel.Range)_sh.Cells[row, Globals.GLastFutureColumn]).Select();
					                App.Selection.PasteSpecial( Excel.XlPasteType.xlPasteFormulas, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, System.Reflection.Missing.Value, System.Reflection.Missing.Value );
					                ((Excel.Range)_sh.Cells[row, Globals.GLastFutureColumn + 1]).Value = (String.Empty);
                                }
                                else
                                {
                                    // Without formulas, the values are moved left one cell at a
                                    // time and the last cell is emptied.
                                    for (int column = Globals.GFirstFutureColumn + 1; column <= Globals.GLastFutureColumn + 1; column++)
                                    {
                                        bool isLast = (column == Globals.GLastFutureColumn + 1);
                                        ((Excel.Range)_sh.Cells[row, column - 1]).Value = ((Excel.Range)_sh.Cells[row, column]).Value;
                                        if(isLast)
                                            ((Excel.Range)_sh.Cells[row, column]).Value = (String.Empty);
                                    }
                                }
                            }
                        }
                    }
                   
                    // Deletes the "sc" column exactly where the first pass created it: on every
                    // "S" sheet when planningOrDebtProcessed is true, and otherwise only on "E"
                    // and "L" sheets.
                    if (curYearOpt != 2 || currentYear != historyYear || (!planningOrDebtProcessed && isDebtOrPlanningSheet ))
                    {
                        ((Excel.Range)_sh.Columns[savedValuesColumn]).Delete( System.Reflection.Missing.Value );
                    }
                    ((Excel.Range)_sh.Columns[Globals.GCurrentYearColumn + 1]).Select();

                    //	unclick the spinners
                    if (Common.FpcIsSheetFlagged(_sh, "L"))
                    {
                        ProgressBar.MsgText = "Resetting all Planning Sheet projects to their pre-roll settings. Please be patient.";
                        ProgressBar.Min =  1;
                        // The list holds the spinners from all "L" sheets, and they are restored
                        // against the sheet being processed now.
                        ProgressBar.Max = planningSheetSpinners.Count;
                        for (Int32 i = 0; i < planningSheetSpinners.Count; i++)
                        {
                            ProgressBar.Progress = i + 1;
                            if (ProgressBar.Cancelled)
                            {
                                MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); ;
                                ProgressBar.Close();
                                App.Calculate();
                                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                App.ScreenUpdating = true;
                                if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                                return;
                            }
                            // The true argument differs from the false used when the spinners were
                            // zeroed.
                            PS.SpinnerChange(_sh, planningSheetSpinners[i].preRollSpinner, planningSheetSpinners[i].preRollSpinnerValue, true);
                        }
                    }

                    Common.FpcProtectSheet(_sh, passwordRestore);
                }

                //  copy formulas from new flags rows to future column
                if (Common.FpcIsSheetFlagged(_sh, "N") && spinnerOpt == 1)
                {
                    numRows = _sh.UsedRange.Rows.Count;

                    bool passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                    _sh.Activate();

                    ProgressBar.MsgText = "shifting spinner settings on " +  _sh.Name;
                    ProgressBar.Min = 1;
                    ProgressBar.Max = numRows;

                    string rowFlag;
                    for (row = 2; row <= numRows; row++)
                    {
                        ProgressBar.Progress = row;
                        if (ProgressBar.Cancelled)
                        {
                            MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            ProgressBar.Close();
                            App.Calculate();
                            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
                            return;
                        }

                        // A row is a start row when its flags cell contains "s" in any case. An
                        // empty flags cell converts to "" and never matches.
                        rowFlag = Convert.ToString((object)((Excel.Range)_sh.Cells[row, Globals.GFlagsColumn]).Value);
                        if (rowFlag.IndexOf("s", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            int startRow = row - 1;
                            // Example: GNumBaseCases 3 with a flag at row 10 gives startRow 9 and
                            // endRow 12, so rows 10 to 12 are shifted.
                            int endRow = row + Globals.GNumBaseCases - 1;

                            // Clears any pending copy mode before the next copy.
                            App.CutCopyMode = 0;
                            //	copy all three columns one column to left
                            if (startRow + 1 <= endRow)
                            {
                                // Copies columns first future + 2 through last future + 1 and
                                // pastes them one column left, over first future + 1 through last
                                // future.
                                _sh.get_Range((Excel.Range)_sh.Cells[startRow + 1, Globals.GFirstFutureColumn + 2], (Excel.Range)_sh.Cells[endRow, Globals.GLastFutureColumn + 1]).Copy( System.Reflection.Missing.Value );
                                _sh.get_Range((Excel.Range)_sh.Cells[startRow + 1, Globals.GFirstFutureColumn + 1],(Excel.Range)_sh.Cells[endRow, Globals.GLastFutureColumn]).Select();
						        _sh.PasteSpecial( 3, 1, false, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value );
                            }
							    
                            //	replace formula in Preliminary with value ==> makes formula change stick after value change in next column
                            for (var column = Globals.GFirstFutureColumn + 1; column <= Globals.GLastFutureColumn; column++)
                            {
                                // On the row above the block, each non-formula cell is overwritten
                                // with the contents of the cell to its right.
                                r = (Excel.Range)_sh.Cells[startRow, column];
                                if (!(bool)r.HasFormula)
                                {
                                    ((Excel.Range)_sh.Cells[startRow, column + 1]).Copy( System.Reflection.Missing.Value );
                                    r.Select();
                                    _sh.PasteSpecial( 3, 1, false, false, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value );
                                }
                            }						
						}
                    }
                    
                    Common.FpcProtectSheet(_sh, passwordRestore);
                }
            }

            // The switch is set to 1 only on normal completion; none of the cancel paths reach
            // this line.
            if (r_currentYearSwitch != null)
                r_currentYearSwitch.Value = 1;

            ProgressBar.Close();

            // Recalculates once before calculation is set back to automatic.
            App.Calculate();
            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true; 
            if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );

        }

        /************************************************************************************/
        internal void InsertBlankHistoryColumn()
        {
            // Inserts one blank column at the first history column on each "S" sheet. Globals is
            // not changed here.
            if (!Common.FpcColumnMap(App)) return;

            //	ask User what he's up to
            string texty = "This will add an extra column at the left end of the history area.";
            // Cancelling leaves the workbook unchanged.
            if (Common.FpcPrompt(texty) == DialogResult.Cancel) return;

            _curSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;

            App.ScreenUpdating = false;
            App.Calculation = Excel.XlCalculation.xlCalculationManual;

            //	for each worksheet in the document
            bool passwordRestore;
            foreach (Excel.Worksheet s in App.ActiveWorkbook.Worksheets)
            {
                _sh = s;

                if (Common.FpcIsSheetFlagged(_sh, "S") )
                {
                    // The returned flag is used to restore protection after the insert.
                    passwordRestore = Common.FpcUnprotectSheet(_sh, false);

                    _sh.Activate();

                    ((Excel.Range)_sh.Columns[Globals.GFirstHistoryColumn]).Select();
                    App.Selection.Insert( Excel.XlDirection.xlToRight );

                    Common.FpcProtectSheet(_sh, passwordRestore);
                }
            }
            App.Calculate();
            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
            if(_curSheet != null) _curSheet.Select( System.Reflection.Missing.Value );
        }

        /************************************************************************************/
        internal void ExtendFutureYears()
        {
            // ExtendFutureYears asks for a positive whole number n and, on every "S" or "X" sheet,
            // inserts n columns before the last future column, each filled with a copy of its left
            // neighbour. The old last future column ends up at GLastFutureColumn + n. Its cells in
            // rows 2 through the second-to-last used row are then given the R1C1 formula of the
            // column to their left, unless FpcCellOutline reports an outline there. Finally the
            // "SumYears" cell is increased by n.
            if (!Common.FpcColumnMap(App)) return;
            
            FrmInputMessage inputMessageForm = new FrmInputMessage(false, "");
            string defaultPrompt = "Enter the number of future years to add.";
            string msg;
            int extendedYears = 0;
            bool parsed = false;

            // Loops until a positive integer is entered; inputs such as "0", "-2" or "abc"
            // reprompt with a clearer message.
            while (!parsed)
            {
                inputMessageForm.PromptMessage(defaultPrompt);
                // Cancelling returns before any workbook change.
                if (DialogResult.Cancel == inputMessageForm.ShowDialog())
                {
                    inputMessageForm.Close();
                    inputMessageForm.Dispose();
                    return;
                }

                msg = inputMessageForm.GetUserInput;

                if (!string.IsNullOrEmpty(msg) && int.TryParse(msg, out extendedYears) && extendedYears > 0)
                    parsed = true;
                else
                {
                    defaultPrompt = "Please enter a valid integer for the number of years to extend, or choose 'Cancel' to exit.";
                    parsed = false;
                    // The rejected input is cleared before the next prompt.
                    inputMessageForm.SetUserInput = "";
                }
            }
            inputMessageForm.Dispose();

            Excel.Worksheet saveWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)App.ActiveSheet;

            App.ScreenUpdating = false;
            App.Calculation = Excel.XlCalculation.xlCalculationManual;

            FrmProgressBar extendFutureYears = new FrmProgressBar();

            extendFutureYears.Title = "Extending Future Years";
            extendFutureYears.ShowForm();

            int diff = Globals.GLastFutureColumn - Globals.GFirstFutureColumn;
            
            bool passwordRestore;
            foreach (Excel.Worksheet s in App.ActiveWorkbook.Worksheets)
            {
                Excel.Worksheet currentSheet = s;

                // Every sheet is activated, including sheets that are not processed.
                currentSheet.Activate();

                if (Common.FpcIsSheetFlagged(currentSheet, "S") || Common.FpcIsSheetFlagged(currentSheet, "X"))
                {

                    passwordRestore = Common.FpcUnprotectSheet(currentSheet, false);

                    extendFutureYears.Min = 0;
                    extendFutureYears.Max = extendedYears;
                    extendFutureYears.MsgText = "extending future years in " + currentSheet.Name;

                    // Trace with last future column 20 and n = 2: for i = 0 it inserts at 20 and
                    // copies column 19 into 20; for i = 1 it inserts at 21 and copies 20 into 21.
                    // The old last future column ends at 22.
                    for (int i = 0; i < extendedYears; i++)
                    {
                        extendFutureYears.Progress = i + 1;
                        // A cancel leaves the columns inserted so far in place.
                        if (extendFutureYears.Cancelled)
                        {
                            MessageBox.Show("You canceled this operation, and the model is only partially changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            extendFutureYears.Close();
                            App.Calculate();
                            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            if (saveWorkSheet != null) saveWorkSheet.Select(System.Reflection.Missing.Value);
                            return;
                        }
                        // Insert one future before the last future.
                        ((Excel.Range)currentSheet.Columns[Globals.GLastFutureColumn + i]).Select();
                        App.Selection.Insert(Excel.XlDirection.xlToRight);

                        // Then take the far right included data/future and copy forward to the far right one.
                        ((Excel.Range)currentSheet.Columns[Globals.GLastFutureColumn + i - 1]).Copy(System.Reflection.Missing.Value);
                        ((Excel.Range)currentSheet.Columns[Globals.GLastFutureColumn + i]).Select();
                        App.Selection.PasteSpecial(Excel.XlPasteType.xlPasteAll, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                    }
                    int lastRow = currentSheet.UsedRange.Rows.Count;

                    // The old last future column after all insertions.
                    int newLastColumn = Globals.GLastFutureColumn + extendedYears;

                    // Don't add on formulas on the top or bottom of the sheet.
                    for (int row = 2; row < lastRow; row++)
                    {
                        bool hasOutline = false;
                        // Unlike StartNewYear, the outline test is called here with a null sheet
                        // and false.
                        int outlineColor = Common.FpcCellOutline(App, row, newLastColumn, ref hasOutline, null, false);

                        if (!hasOutline)
                        {
                            // Array formulas are set through FormulaArray. The R1C1 form keeps
                            // references relative, so the copied formula points one column further
                            // right.
                            if ((bool)((Excel.Range)currentSheet.Cells[row, newLastColumn]).HasArray)
                                ((Excel.Range)currentSheet.Cells[row, newLastColumn]).FormulaArray = ((Excel.Range)currentSheet.Cells[row, newLastColumn - 1]).FormulaR1C1;
                            else
                                ((Excel.Range)currentSheet.Cells[row, newLastColumn]).FormulaR1C1 = ((Excel.Range)currentSheet.Cells[row, newLastColumn - 1]).FormulaR1C1;
                        }

                    }
                    Common.FpcProtectSheet(currentSheet, passwordRestore);
                }

            }

            // Unlike the other named-range lookups, this one has no try/catch.
            Excel.Range r = App.ActiveWorkbook.Names.Item("SumYears", System.Reflection.Missing.Value, System.Reflection.Missing.Value).RefersToRange;

            int yearsCurrently = 0;
            // SumYears is only updated when its value parses as an integer.
            if (Int32.TryParse(Convert.ToString((object)r.Value), out yearsCurrently))
                r.Value = yearsCurrently + extendedYears;

            extendFutureYears.Close();

            MessageBox.Show("All worksheets have had their Future Years extended.\n\nPlease remember to update the Assumptions sheet references where necessary.", "Extend Future Years", MessageBoxButtons.OK, MessageBoxIcon.Information);

            App.Calculate();
            App.ScreenUpdating = true;
            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;

            if (saveWorkSheet != null) saveWorkSheet.Select(System.Reflection.Missing.Value);
        }

        /// <summary>
        /// A sheet counts as "E" or "L" here when it carries either flag.
        /// </summary>
        internal bool IsDebtOrPlanningSheet(Excel.Worksheet sheet)
        {
            return ( Common.FpcIsSheetFlagged( sheet, "E" ) 
                         || Common.FpcIsSheetFlagged( sheet, "L" ) );
        }


    }
}
