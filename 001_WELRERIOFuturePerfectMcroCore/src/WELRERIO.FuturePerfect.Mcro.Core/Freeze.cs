/*
 * Saves, restores or clears numbered base cases held in rows beneath flagged rows on the active
 * workbook's freeze and controls sheets. Each public method first checks the column map and that
 * the case number lies within 1 to Globals.GNumBaseCases. Freezing and clearing also ask for
 * confirmation, and then each method hands an action code to ProcessBaseRows. ProcessBaseRows
 * unprotects each qualifying sheet, applies the action row by row, then restores protection and
 * recalculation.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Freeze
    {
        private const string Classname = "Freeze";
        /// <summary>
        /// Action codes passed to ProcessBaseRows to pick its switch branch.
        /// </summary>
        private const int ActionFreeze = 1;
        private const int ActionReset = 2;
        private const int ActionClear = 3;
        private Excel.Application App;

        internal Freeze(Excel.Application a)
        {
            App = a;
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }

        internal void FreezeCurrentResults(int baseCase)
        {
            if (!Common.FpcColumnMap(App)) return;
            if (!IsBaseCase(baseCase)) return;
            var rs = new RefSheet(App);
            string tq = "This will replace the values saved in " + rs.CaseNameGet(baseCase) + " with the current results.";
            if (Common.FpcPrompt(tq) == DialogResult.Cancel) return;
            ProcessBaseRows(baseCase, ActionFreeze);
        }

        /// <summary>
        /// Asks for no confirmation and changes only spinner blocks.
        /// </summary>
        internal void SetSpinnerstoBase(int baseCase)
        {
            if (!Common.FpcColumnMap(App)) return;
            if (!IsBaseCase(baseCase)) return;
            ProcessBaseRows(baseCase, ActionReset);
        }

        internal void ClearBase(int baseCase)
        {
            if (!Common.FpcColumnMap(App)) return;
            if (!IsBaseCase(baseCase)) return;
            var rs = new RefSheet(App);
            string tq = "This will clear the values saved in " + rs.CaseNameGet(baseCase) + ".";
            if (Common.FpcPrompt(tq) == DialogResult.Cancel) return;
            ProcessBaseRows(baseCase, ActionClear);
        }

        private bool IsBaseCase(int baseCase)
        {
            // Any number outside 1..GNumBaseCases, including 0 or a negative number, is refused
            // with a message, and the caller stops.
            if (baseCase >= 1 && baseCase <= Globals.GNumBaseCases) return true;
            MessageBox.Show("There is no base case " + Convert.ToString(baseCase) + ". This model holds base cases 1 to " +
                Convert.ToString(Globals.GNumBaseCases) + ".", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        private void ProcessBaseRows(int baseCase, int action)
        {
            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;
            foreach (Excel.Worksheet w in App.ActiveWorkbook.Worksheets)
            {
                // Only sheets carrying the freeze or controls flag are touched; wasProtected lets
                // FpcProtectSheet restore the sheet's earlier protection.
                if (!Common.FpcIsSheetFlagged(w, Globals.FlagA1Freeze) && !Common.FpcIsSheetFlagged(w, Globals.FlagA1ControlsSheet)) continue;
                bool wasProtected = Common.FpcUnprotectSheet(w);
                int lastRow = w.UsedRange.Row + w.UsedRange.Rows.Count - 1;
                // Starts at row 2 because the live row sits just above each flag row.
                for (int i = 2; i <= lastRow; i++)
                {
                    string flag = Convert.ToString((object)((Excel.Range)w.Cells[i, Globals.GFreezeFlagColumn]).Value);
                    if (String.IsNullOrEmpty(flag)) continue;
                    bool isSpinnerBlock = flag.IndexOf(Globals.GFreezeSpinnerValue, StringComparison.OrdinalIgnoreCase) >= 0;
                    // A row counts when its flag cell contains the spinner or freeze marker,
                    // matched case-insensitively; spinner rows are the only ones that a reset
                    // changes.
                    if (!isSpinnerBlock && flag.IndexOf(Globals.GFreezeFlagValue, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    int liveRow = i - 1;
                    // The flag row holds base case 1 and later cases follow below it. For example,
                    // a flag in row 10 has live row 9, case 1 in row 10 and case 3 in row 12.
                    int baseRow = i + baseCase - 1;
                    Excel.Range baseRange = w.get_Range(w.Cells[baseRow, Globals.GFreezeStartColumn], w.Cells[baseRow, Globals.GFreezeEndColumn]);
                    switch (action)
                    {
                        case ActionFreeze:
                            // Only values are pasted, so formulas in the live row are saved as
                            // their current results.
                            w.get_Range(w.Cells[liveRow, Globals.GFreezeStartColumn], w.Cells[liveRow, Globals.GFreezeEndColumn]).Copy(Type.Missing);
                            baseRange.PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                                Type.Missing, Type.Missing);
                            break;
                        case ActionReset:
                            if (!isSpinnerBlock) break;
                            for (int j = Globals.GFreezeStartColumn; j <= Globals.GFreezeEndColumn; j++)
                            {
                                var liveCell = (Excel.Range)w.Cells[liveRow, j];
                                // Cells holding formulas are skipped, so a reset overwrites only
                                // input values.
                                if (Convert.ToBoolean(liveCell.HasFormula)) continue;
                                liveCell.Value = ((Excel.Range)w.Cells[baseRow, j]).Value;
                            }
                            break;
                        case ActionClear:
                            baseRange.ClearContents();
                            break;
                    }
                }
                Common.FpcProtectSheet(w, wasProtected);
            }
            // Ends the copy mode left by the freeze pastes, then recalculates once before
            // automatic calculation returns.
            App.CutCopyMode = 0;
            App.Calculate();
            App.Calculation = XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
        }
    }
}
