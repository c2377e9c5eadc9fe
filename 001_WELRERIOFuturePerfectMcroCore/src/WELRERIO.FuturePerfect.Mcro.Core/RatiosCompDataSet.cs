/*
 * Copies ratio comparison rows onto master rows in each worksheet flagged "G".
 * RatiosComparisonDataSet first resolves four column settings. Then, for each flagged sheet, one
 * pass over the flag column records the row of each master index number and the start and end rows
 * of each numbered comparison area. A second pass walks each area and copies its
 * history-to-current-year values onto a row found through the comparison index. Sheet protection,
 * screen updating and the user's sheet and selection are restored at the end and on cancel.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class RatiosCompDataSet
    {
        /// <summary>
        /// Passed to Common.FpcErrMsg as the class label when reporting errors.
        /// </summary>
        private const string Classname = "clsRatiosCompDataSet";

        private Application App;

        internal RatiosCompDataSet(Application a)
        {
            App = a;
            // A null application is reported through Common.FpcErrMsg with code 1, but
            // construction still completes.
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        } /* New */

        internal void RatiosComparisonDataSet()
        {
            // All four mappings must succeed before any sheet is touched; screen updating is
            // switched off only after they pass, so an early return leaves it unchanged.
            if (!Common.FpcColumnMap(App)) return;
            if (!Common.FpcSingleColumnMap(App, ref Globals.GRatiosFlagColumn, Globals.GRatiosFlagColumnDflt, "PrototypeRatiosFlagColumn", true)) return;
            if (!Common.FpcSingleColumnMap(App, ref Globals.GRatiosIndexColumn, Globals.GRatiosIndexColumnDflt, "PrototypeRatiosIndexColumn", true)) return;
            if (!Common.FpcSingleColumnMap(App, ref Globals.GRatiosCompIndexColumn, Globals.GRatiosCompIndexColumnDflt, "PrototypeRatiosCompIndexColumn", true)) return;

            App.ScreenUpdating = false;
            // Captured so the original sheet and selection can be reselected when the run finishes
            // or is cancelled.
            Worksheet pSheet = (Worksheet)App.ActiveSheet;
            Range pRange = (Range)App.Selection;
            FrmProgressBar pBar;
            int L;
            int r, c;
            int cc;
            int index;
            // Hold the first and last data row of each comparison area, indexed by area number
            // minus one; they grow when a flag names an area above 3.
            int[] start = new int[3];
            int[] end = new int[3];
            // Maps an index number minus one to the row that holds it; zero means no row was
            // recorded for that number.
            int[] RDBMaster = new int[150];
            bool incomp;
            int i;
            bool inIndexBlock = false;
            int sheetArea;
            bool wasProtected;
            Worksheet pWS;
            object[,] cellArray;
            string s;
            object val, lastVal;

            foreach (Worksheet pWS2 in ((_Workbook)App.ActiveWorkbook).Worksheets)
            {
                pWS = pWS2;
                if (Common.FpcIsSheetFlagged(pWS, "G"))
                {
                    wasProtected = Common.FpcUnprotectSheet(pWS, false);
                    pBar = new FrmProgressBar();
                    pBar.Title = "Copy Ratios Comparison Data for sheet " + pWS.Name;
                    pBar.ShowForm();
                    inIndexBlock = false;
                    sheetArea = 0;
                    pBar.MsgText = "Indexing sheet";
                    pBar.Min = 1;
                    pBar.Max = pWS.UsedRange.Rows.Count;
                    // The first pass only indexes: flag 1 opens the master index block, flag 99
                    // closes it, and flags above 99 mark area boundaries.
                    for (r = 1; r <= pWS.UsedRange.Rows.Count; r++)
                    {
                        pBar.Progress = r;
                        s = Convert.ToString((object)((Range)pWS.Cells[r, Globals.GRatiosFlagColumn]).get_Value(Missing.Value));
                        if (!int.TryParse(s, out L))
                            L = 0;
                        if (L == 1)
                            inIndexBlock = true;
                        if (L == 99)
                            inIndexBlock = false;
                        // Flags above 99 encode area times 100 plus a marker: 201 sets start[1] to
                        // the next row, 295 sets end[1] to the previous row, and 203 only raises
                        // sheetArea to 2.
                        if (L > 99)
                        {
                            index = L / 100;
                            i = L % 100;
                            if (index > sheetArea)
                                sheetArea = index;
                            if (sheetArea > start.GetUpperBound(0))
                            {
                                Array.Resize(ref start, sheetArea + 1);
                                Array.Resize(ref end, sheetArea + 1);
                            }
                            if (i < 2)
                                start[index - 1] = r + 1;
                            if (i > 90)
                                end[index - 1] = r - 1;
                        }
                        if (inIndexBlock)
                        {
                            s = Convert.ToString((object)((Range)pWS.Cells[r, Globals.GRatiosIndexColumn]).get_Value(Missing.Value));
                            if (!int.TryParse(s, out L))
                                L = 0;
                            // Only index values 1 to 999 are recorded, and a later row with the
                            // same number overwrites an earlier one; value 160 becomes slot 159,
                            // which is past 149, so the array is resized to 170 entries.
                            if ((L < 1000) && (L > 0))
                            {
                                L--;
                                if (L > RDBMaster.GetUpperBound(0))
                                    Array.Resize(ref RDBMaster, L + 10 + 1);
                                RDBMaster[L] = r;
                            }
                        }
                    }
                    // A one-row buffer shaped like the target range. It is reused for every copied
                    // row because each copy overwrites every entry.
                    cellArray = new object[1, Globals.GCurrentYearColumn - Globals.GFirstHistoryColumn + 1];
                    for (index = 0; index < sheetArea; index++)
                    {
                        pBar.MsgText = "Copying comparison data area " + (index + 1);
                        pBar.Min = start[index];
                        pBar.Max = end[index];
                        for (r = start[index]; r <= end[index]; r++)
                        {
                            pBar.Progress = r;
                            // Cancelling ends the whole run, leaving the remaining rows and sheets
                            // unprocessed, after restoring protection, the selection and screen
                            // updating.
                            if (pBar.Cancelled)
                            {
                                Common.FpcProtectSheet(pWS, wasProtected);
                                pBar.Close();
                                pSheet.Activate();
                                pRange.Select();
                                App.ScreenUpdating = true;
                                System.Windows.Forms.MessageBox.Show("Operation cancelled, comparison data is only partially updated", "WELRERIO Future Perfect", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                return;
                            }
                            s = Convert.ToString((object)((Range)pWS.Cells[r, Globals.GRatiosCompIndexColumn]).get_Value(Missing.Value));
                            if (!int.TryParse(s, out L))
                                L = 0;
                            L--;
                            // Rows whose comparison index is blank, non-numeric, out of range or
                            // absent from the master index are skipped.
                            if ((L >= 0) && (L <= RDBMaster.GetUpperBound(0)) && (RDBMaster[L] > 0))
                            {
                                // The target row is the master row offset by the area number. Area
                                // 1 (index 0) writes one row below the master row, and area 2
                                // writes two rows below.
                                c = RDBMaster[L] + index + 1;
                                lastVal = "";
                                // Blank cells take the last non-blank value to their left in the
                                // same row, and leading blanks become empty strings.
                                for (cc = Globals.GFirstHistoryColumn; cc <= Globals.GCurrentYearColumn; cc++)
                                {
                                    val = ((Range)pWS.Cells[r, cc]).get_Value(Missing.Value);
                                    if (String.IsNullOrEmpty(Convert.ToString(val)))
                                        cellArray[0, cc - Globals.GFirstHistoryColumn] = lastVal;
                                    else
                                    {
                                        cellArray[0, cc - Globals.GFirstHistoryColumn] = val;
                                        lastVal = val;
                                    }
                                }
                                // The whole row is written in a single call instead of cell by
                                // cell.
                                pWS.get_Range(pWS.Cells[c, Globals.GFirstHistoryColumn], pWS.Cells[c, Globals.GCurrentYearColumn]).set_Value(Missing.Value, cellArray);
                            }
                        }
                    }
                    Common.FpcProtectSheet(pWS, wasProtected);
                    pBar.Close();
                    // sheetArea is the highest area number seen in the flags, not a count of the
                    // areas that actually had rows copied.
                    System.Windows.Forms.MessageBox.Show(pWS.Name + " Sheet has been updated with " + sheetArea + " comparison data ranges.", "WELRERIO Future Perfect", System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
            pSheet.Activate();
            pRange.Select();
            App.ScreenUpdating = true;
        } /* RatiosComparisonDataSet */
    }
}
