/*
 * Blanks user-entered data on each worksheet flagged Z in the active workbook, after two
 * confirmations. Sheets are cleared row by row under a progress form that can be cancelled, with
 * calculation set to manual and screen updating off until the work finishes or is cancelled. The
 * method relies on Common.FpcColumnMap to fill the Globals column positions. It refreshes the
 * planning key column before the loop, because L-flagged sheets use that column to find their
 * first data row.
 */
using System;
using System.Windows.Forms;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;
using WELRERIO.FuturePerfect.Mcro.Interfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class ClearAllTestData
    {
        private const string Classname = "ClearAllTestData";
        private Excel.Application App;

        internal ClearAllTestData(Excel.Application a)
        {
            App = a;
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }
        internal void ClearAllData()
        {
            if (!Common.FpcColumnMap(App)) return;
            foreach (Excel.Worksheet w in App.ActiveWorkbook.Worksheets)
            {
                // Runs Common.FpcUnprotectSheet on each sheet first; a true result from any sheet
                // stops the whole operation before any prompt.
                if (Common.FpcUnprotectSheet(w, true))
                    return;
            }
            DialogResult ret = System.Windows.Forms.MessageBox.Show("This macro will clear out all entered data in your model!!!\r\nPlease make sure you've saved the model first\r\nThen if you really want to continue, hit OK, else Cancel",
                "WELRERIO Future Perfect", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (ret == DialogResult.Cancel) return;
            // The second prompt defaults to Cancel, so pressing Enter does not clear anything.
            ret = System.Windows.Forms.MessageBox.Show("Last chance: Are you sure you want to clear all entered data?",
                "WELRERIO Future Perfect", MessageBoxButtons.OKCancel, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button2);
            if (ret == DialogResult.Cancel) return;
            bool isMultiCheck = false;
            // Multi-input clearing is on only when a first input column is mapped, that is,
            // greater than zero.
            if (Globals.GFirstInputColumn > 0) isMultiCheck = true;
            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;
            Common.FpcSingleColumnMap(App, ref Globals.GPlanningSheetKeyColumn, Globals.GPlanningSheetKeyColumnDflt, "PrototypePlanningKey", false); // after row 5 usedrange gets confused
            FrmProgressBar fprogress = new FrmProgressBar { Title = "Clear All Data in Workbook" };
            fprogress.ShowForm();
            int start;
            foreach (Excel.Worksheet w in App.ActiveWorkbook.Worksheets)
            {
                if (!Common.FpcIsSheetFlagged(w, "Z")) continue;
                int lastRow = w.UsedRange.Row + w.UsedRange.Rows.Count - 1;
                // On L-flagged sheets, data starts at the first non-empty key cell from row 2 that
                // is not the Planning key header; e.g. header in row 2, blank row 3 and key in row
                // 4 give start 4. If no such cell exists, start passes lastRow and nothing on that
                // sheet is cleared.
                if (Common.FpcIsSheetFlagged(w, "L"))
                {
                    for (start = 2; start <= lastRow; start++)
                    {
                        string kholder = Convert.ToString((object)((Excel.Range)w.Cells[start, Globals.GPlanningSheetKeyColumn]).Value);
                        if (String.IsNullOrEmpty(kholder)) continue;
                        if (!kholder.Equals("Planning key"))
                            break;
                    }
                }
                else
                    start = 2;
                int firstColumn = Globals.GNameStartColumn;
                int lastColumn = Globals.GLastFutureColumn;
                fprogress.MsgText = "clearing cells in " + w.Name;
                fprogress.Min = start;
                fprogress.Max = lastRow;
                for (int i = start; i <= lastRow; i++)
                {
                    // Cancel is checked once per row; rows already processed stay cleared, and
                    // calculation and screen updating are restored before leaving.
                    if (fprogress.Cancelled)
                    {
                        System.Windows.Forms.MessageBox.Show("You canceled this operation, and the model is only partially cleared. \r\nYou can always run the process again to clear all data.",
                            "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        fprogress.Close();
                        App.Calculate();
                        App.Calculation = XlCalculation.xlCalculationAutomatic;
                        App.ScreenUpdating = true;
                        return;
                    }
                    for (int j = firstColumn; j <= lastColumn; j++)
                    {
                        var targetCell = (Excel.Range)w.Cells[i, j];
                        // Only cells with no fill are blanked; any coloured cell keeps its
                        // content.
                        if(Convert.ToInt32(targetCell.Interior.ColorIndex)==
                            Convert.ToInt32(Excel.XlConstants.xlNone))
                            targetCell.Value = "";
                        // When the current-year cell has the multi-current colour, the row's input
                        // columns from the first to the last input column are also blanked.
                        if (j != Globals.GCurrentYearColumn || !isMultiCheck) continue;
                        if (Convert.ToInt32(targetCell.Interior.Color) != Globals.GMultiCurrentColor) continue;
                        for (int k = Globals.GFirstInputColumn; k <= Globals.GLastInputColumn; k++)
                        {
                            ((Excel.Range)w.Cells[i, k]).Value = "";
                        }
                    }
                    fprogress.Progress = i;
                }
            }
            fprogress.Close();
            // Recalculates once after all clearing, before switching back to automatic.
            App.Calculate();
            App.Calculation = XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
        }
    }
}
