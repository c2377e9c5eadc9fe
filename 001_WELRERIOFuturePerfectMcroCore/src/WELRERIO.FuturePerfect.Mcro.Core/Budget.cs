/*
 * Manages the variance area of the worksheet flagged B. The constructor locates that sheet and the
 * row-1 column marked v, and fixes the three columns to its right as the variance area.
 * ToggleVarianceView and InitBudget both depend on those fields, and each returns early unless
 * Common.FpcColumnMap succeeds, because that call supplies the Globals column positions they use.
 * ToggleVarianceView switches between showing the variance columns and showing the columns that
 * follow them, and InitBudget fills the variance columns for rows marked x.
 */
using System;
using System.Linq;
using WELRERIO.FuturePerfect.Mcro.Interfaces;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Microsoft.Office.Interop;
using System.Reflection;
using Office = Microsoft.Office.Core;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Budget
    {
        private const string Classname = "Budget";
        private Excel.Application App;
        private Excel.Worksheet shBudget;
        private int varianceCol;
        private int firstVarCol;
        private int lastVarCol;

        internal Budget(Excel.Application a)
        {
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
            else
            {
                shBudget = Common.FpcFindSheet(App, "B");
                if (shBudget == null)
                {
                    Common.FpcErrMsg(Classname, "Could not locate Budget Worksheet", -1);
                }
                else
                {
                    int lastColumn = shBudget.UsedRange.Columns.Count;
                    varianceCol = 0;
                    // Scans row 1 from column 2 without breaking, so if several cells hold v the
                    // rightmost wins; the match is exact and case-sensitive.
                    for (int i = 2; i <= lastColumn; i++)
                    {
                        string cellTxt = Convert.ToString((object)((Excel.Range) shBudget.Cells[1, i]).Value);
                        if (String.IsNullOrEmpty(cellTxt)) continue;
                        if (cellTxt.Equals("v")) varianceCol = i;
                    }
                    if (varianceCol == 0)
                    {
                        Common.FpcErrMsg(Classname, "No row 1 v flag found to identify variance area", -1);
                    }
                    else
                    {
                        // The variance area is the three columns after the v column, e.g. v in
                        // column 10 gives columns 11 to 13.
                        firstVarCol = varianceCol + 1;
                        lastVarCol = varianceCol + 3;
                    }
                }
            }
        }
        internal void ToggleVarianceView()
        {
            if (!Common.FpcColumnMap(App)) return;
            // The hidden state of the first variance column alone decides which way to toggle.
            if (shBudget.Columns[firstVarCol, Type.Missing].Hidden)
            {
                shBudget.Range[shBudget.Columns[firstVarCol, Type.Missing], 
                    shBudget.Columns[lastVarCol, Type.Missing]].Hidden = false;
                // Showing the variance area hides everything from just after it up to one past the
                // last future column; the other branch reverses both ranges.
                shBudget.Range[shBudget.Columns[lastVarCol + 1, Type.Missing], 
                    shBudget.Columns[Globals.GLastFutureColumn + 1, Type.Missing]].Hidden = true;
                App.ActiveWindow.ScrollColumn = firstVarCol;
            }
            else
            {
                shBudget.Range[shBudget.Columns[firstVarCol, Type.Missing],
                    shBudget.Columns[lastVarCol, Type.Missing]].Hidden = true;
                shBudget.Range[shBudget.Columns[lastVarCol + 1, Type.Missing],
                    shBudget.Columns[Globals.GLastFutureColumn + 1, Type.Missing]].Hidden = false;
                // By default the view scrolls to two columns left of the current year column; a
                // sheet flagged C overrides this with Common.FpcGetSheetFlagValue, given the
                // upper-left and current-year columns.
                int scrollCol = Globals.GCurrentYearColumn - 2;
                if (Common.FpcIsSheetFlagged(shBudget, "C")) 
                    scrollCol = Common.FpcGetSheetFlagValue(shBudget, "C",
                         Globals.GUpperLeftColumn, Globals.GCurrentYearColumn);
                App.ActiveWindow.ScrollColumn = scrollCol;
            }
        }
        internal void InitBudget()
        {
            if (!Common.FpcColumnMap(App)) return;
            const string tq = "This will replace your current budget values with those from the current year column.";
            if (Common.FpcPrompt(tq) == DialogResult.Cancel) return;
            string baseCol = Common.FpcColumnString(firstVarCol);
            string baseOlderCol = Common.FpcColumnString(firstVarCol + 1);
            string yearCol = Common.FpcColumnString(Globals.GCurrentYearColumn);
            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;
            // The last row is the UsedRange start plus its row count minus one, because the used
            // range need not start at row 1.
            for (int i = 2; i <= shBudget.UsedRange.Row + shBudget.UsedRange.Rows.Count - 1; i++)
            {
                // Convert.ToString turns an empty cell into an empty string, so ToLower still
                // works on it and blank rows are skipped below.
                var vval = Convert.ToString((object)((Excel.Range)shBudget.Cells[i, varianceCol]).Value).ToLower().Trim();
                if (String.IsNullOrEmpty(vval)) continue;
                if (!vval.Equals("x", StringComparison.OrdinalIgnoreCase)) continue;
                    ((Excel.Range)shBudget.
                    Cells[i, Globals.GCurrentYearColumn]).Copy(Type.Missing);
                    ((Excel.Range)shBudget.Cells[i, firstVarCol]).
                        PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone, 
                        Type.Missing, Type.Missing);
                    // For row 7 with the current year in column E and the area in K to M, K7 gets
                    // E7's value, L7 gets =E7 and M7 gets =K7-L7, the frozen value minus the live
                    // one.
                    var ss = "=" + yearCol + Convert.ToString(i);
                    ((Excel.Range)shBudget.Cells[i, firstVarCol + 1]).Formula = ss;
                    ss = "=" + baseCol + Convert.ToString(i) + "-" + baseOlderCol + Convert.ToString(i);
                    ((Excel.Range)shBudget.Cells[i, lastVarCol]).Formula = ss;
            }
            App.ScreenUpdating = true;
            // Switching back to automatic lets Excel calculate the formulas written above.
            App.Calculation = XlCalculation.xlCalculationAutomatic;
        }

        internal bool IsBudgetActiveSheet()
        {
            return Common.FpcIsSheetFlagged((Excel.Worksheet)App.ActiveSheet, "B");
        }
    }
}
