/*
 * Implements formatting commands for a model sheet laid out in history, current-year, future and
 * input column blocks: stepping the selection through standard column ranges, stepping font size,
 * stepping fill, border and lock looks, pasting formulas only, resetting cell locks, and
 * converting legacy functions and spin buttons. Column positions live in Globals and are filled by
 * Common.FpcColumnMap, which the column-dependent commands call before using them. The look
 * commands share one pattern: find the last entry of a state table that the selection already
 * shows, apply the entry after it, and wrap to 0, so repeating a command cycles. SetFormat applies
 * each block, then SetRangePerimeterBorder judges the neighbouring block's current state to
 * recolor shared edges. Most commands switch ScreenUpdating off while working and back on at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.IO;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// The commands read and change the active workbook, sheet or selection of App instead of
    /// taking ranges as arguments; the nested structs and enums at the end describe the formats
    /// they cycle through.
    /// </summary>
    public class Formatting
    {
        /// <summary>
        /// Source name handed to Common.FpcErrMsg when construction receives no application.
        /// </summary>
        private const string Classname = "Formatting";

        /// <summary>
        /// Excel instance whose workbook, sheet, selection, ScreenUpdating and Calculation the
        /// commands work on.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application App;

        internal Formatting(Microsoft.Office.Interop.Excel.Application a)
        {
            // A null application is reported through Common.FpcErrMsg with code 1; the object is
            // still created and App stays null.
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
        }

        #region Edit
        /// <summary>
        /// Replaces the selection with one of the standard column ranges, on the same rows as each
        /// selected area. When force is null or unusable, the entry whose start column and width
        /// equal the current selection is located and the next one (direction true) or previous one
        /// (false) is taken, wrapping at both ends, so repeated calls step through the table.
        /// Otherwise every index listed in force is selected together.
        /// </summary>
        internal void RangeSelect(bool direction = true, int[] force = null)
        {
            int i, l, n, r, s, t, x;
            int w;
            // f collects the union of the new cells; e keeps the selection they are built from.
            Range f = null, e;
            List<Int32> sequence = new List<int>();
            bool first = true;
            // FpcColumnMap fills the Globals column positions that the range table below is built
            // from; without a map the command does nothing.
            if (!Common.FpcColumnMap(App))
                return;

            // must declare the 6 standard range selections for this to work
            selRange[] curSels = { new selRange(Globals.GFirstHistoryColumn, Globals.GLastFutureColumn - Globals.GFirstHistoryColumn + 1)
                                  ,new selRange(Globals.GFirstHistoryColumn, Globals.GLastHistoryColumn - Globals.GFirstHistoryColumn + 1)
                                  ,new selRange(Globals.GCurrentYearColumn, 1)
                                  ,new selRange(Globals.GFirstFutureColumn, Globals.GLastFutureColumn - Globals.GFirstFutureColumn + 1)
                                  ,new selRange(Globals.GFirstHistoryColumn, Globals.GCurrentYearColumn - Globals.GFirstHistoryColumn + 1)
                                  ,new selRange(Globals.GNameLabelColumn, 1) };
            // The cast throws when the selection is not a cell range, for example a chart or
            // shape; the user is told and nothing changes.
            try
            {
                e = (Microsoft.Office.Interop.Excel.Range) App.Selection;
            }
            catch (Exception)
            {
                MessageBox.Show("This command does not work on the chosen selection. Please make a valid selection.");
                return;
            }

            // Table order, which is also the stepping order: 0 first history through last future
            // column, 1 history columns, 2 current year column, 3 future columns, 4 first history
            // through current year, 5 name label column.
            int lbound = curSels.GetLowerBound(0);
            int ubound = curSels.GetUpperBound(0);
            // The horizontal scroll position is saved so that selecting distant columns does not
            // leave the window scrolled; it is put back after Select.
            w = App.ActiveWindow.ScrollColumn;
            // Column and Columns.Count of a multi-area range describe its first area, so only that
            // area decides which table entry is current.
            n = e.Column;
            r = e.Columns.Count;
            App.ScreenUpdating = false;
            // Cycling is used when force is null or empty, when its first index is below the
            // table's lower bound, or when it holds a single index above the upper bound; any
            // other force array is taken as a list of table indexes.
            if (force == null || force.Length == 0 || ((force.Length == 1 && force[0] > ubound) || force[0] < lbound))
            {
                // x starts at the last entry so that a selection matching none of the six behaves
                // as if it were the name label column: clockwise then gives entry 0,
                // counterclockwise entry 4.
                x = ubound;
                for (i = lbound; i <= ubound; i++)
                {
                    // Both start column and width must match. Example: a selection of exactly the
                    // current year column gives x = 2, so clockwise selects entry 3 (future
                    // columns) and counterclockwise entry 1 (history columns).
                    if (curSels[i].startCol == n && curSels[i].numCols == r)
                    {
                        x = i;
                        break;
                    }
                }

                if (direction)
                {
                    // clockwise
                    sequence.Add((x >= ubound ? lbound : x + 1));
                }
                else
                {
                    // counterclockwise
                    sequence.Add((x <= lbound ? ubound : x - 1));
                }
            }
            else
            {
                //override conditions with forced range
                for (i = 0; i < force.Length; i++)
                        sequence.Add(force[i]);
            }

            first = true;

            // Each chosen entry is crossed with each area's rows and everything is joined with
            // App.Union. Example: areas on rows 5 to 7 and row 12 with entry 2 give the current
            // year cells of rows 5 to 7 plus row 12, still one multi-area selection.
            foreach (int s1 in sequence)
            {
                s = curSels[s1].startCol;
                t = curSels[s1].numCols + s - 1;
                foreach (Range area in e.Areas)
                {
                    //Iterate through each area     
                    i = area.Row;
                    l = area.Rows.Count + i - 1;
                    // The first piece starts the union because App.Union needs an existing range
                    // to add the next piece to.
                    if (first)
                    {
                        f = App.get_Range(App.Cells[i, s], App.Cells[l, t]);
                        first = false;
                    }
                    else
                        f = App.Union(f, App.get_Range(App.Cells[i, s], App.Cells[l, t]));
                }
            }

            if (f != null)
                f.Select();
            // Restoring ScrollColumn after Select keeps the view where the user left it.
            App.ActiveWindow.ScrollColumn = w;
            App.ScreenUpdating = true;
        }

        #endregion

        #region font format

        /// <summary>
        /// Steps the font size of each selected area through 8, 9 and 10 points and back to 8, also
        /// resizing the input columns on sheets flagged "A".
        /// </summary>
        internal void AllFontFormat()
        {
            fmtFontBlock f8 = new fmtFontBlock(FPFontSize.FontSize8);
            fmtFontBlock f9 = new fmtFontBlock(FPFontSize.FontSize9);
            fmtFontBlock f10 = new fmtFontBlock(FPFontSize.FontSize10);

            // Each state is an array of blocks so the font path has the same shape as the fill
            // path; here every state holds one size.
            fmtFontBlock[][] allStates = new fmtFontBlock[][]
                {
                    new fmtFontBlock[]{f8}
                    ,new fmtFontBlock[]{f9}
                    ,new fmtFontBlock[]{f10}
                };

            FormatFont(allStates, true);
        }

        /// <summary>
        /// Font-size stepper: for each area it finds the states whose blocks all match the area's
        /// current font, applies the state after the last match, and wraps to state 0. The command
        /// stops at once if Common.FpcUnprotectSheet returns true for the active sheet.
        /// </summary>
        private void FormatFont(fmtFontBlock[][] states, bool formatInputColumns = false)
        {
            if (Common.FpcUnprotectSheet((Worksheet)App.ActiveSheet))
            {
                return;
            }
            Range r;
            // r1 is not used; the cast alone tests that the selection is a cell range, and the
            // failure message asks for one.
            try
            {
                Range r1 = (Microsoft.Office.Interop.Excel.Range)App.Selection;
            }
            catch
            {
                MessageBox.Show("Select the range to be formatted. A multiple selection is allowed.");
                return;
            }

            int n;
            try
            {
                n = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Count;
            }
            catch
            {
                MessageBox.Show("A problem occurred during formatting. Make sure you made a valid selection.");
                return;
            }
            // The areas are copied into an array before any cell changes; Areas.Item is 1-based,
            // hence a + 1.
            Range[] selected = new Range[n];
            for (int a = 0; a < n; a++)
            {
                selected[a] = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Item[a + 1];
            }

            App.ScreenUpdating = false;

            for (int sn = 0; sn < n; sn++)
            {
                r = selected[sn];

                int cols = r.Columns.Count;
                int startCol = r.Column;
                int endCol = startCol + cols - 1;
                int rows = r.Rows.Count;
                int startRow = r.Row;
                int endRow = startRow + rows - 1;

                // A width over 255 columns is taken as whole rows and a height over 5000 rows as
                // whole columns. Either stops the entire command with a message; areas already
                // handled keep their new size, and ScreenUpdating is restored before returning.
                if (cols > 255)
                {
                    MessageBox.Show("You must select a cell range, not whole rows.");
                    App.ScreenUpdating = true;
                    return;
                }
                else if (rows > 5000)
                {
                    MessageBox.Show("You must select a cell range, not whole columns.");
                    App.ScreenUpdating = true;
                    return;
                }

                // states_i ends as one past the last matching state. Example with sizes 8, 9, 10:
                // an area at 9 points matches state 1, so 10 is applied; at 10 it matches state 2,
                // 3 exceeds the upper bound and wraps to 0, so 8 is applied; at 11 points nothing
                // matches and 8 is applied.
                int states_i = 0;
                fmtFontBlock[] fmtFontBlocks;
                for (int v = states.GetLowerBound(0); v <= states.GetUpperBound(0); v++)
                {
                    fmtFontBlocks = states[v];
                    bool match = true;
                    for (int z = fmtFontBlocks.GetLowerBound(0); z <= fmtFontBlocks.GetUpperBound(0); z++)
                    {
                        fmtFontBlock fontBlk = fmtFontBlocks[z];
                        match = match && DoesFontFormatBlockMatch(fontBlk, r);
                    }
                    if (match)
                        states_i = v + 1;
                    // The wrap check runs after every state, so the value is already within bounds
                    // when the loop ends.
                    if (states_i > states.GetUpperBound(0))
                        states_i = 0;
                }
                fmtFontBlocks = states[states_i];
                for (int z = fmtFontBlocks.GetLowerBound(0); z <= fmtFontBlocks.GetUpperBound(0); z++)
                {
                    fmtFontBlock fontBlk = fmtFontBlocks[z];
                    SetFontFormat(fontBlk, startRow, endRow, startCol, endCol);
                }

                // On sheets flagged "A" the chosen size is applied again to the input columns,
                // from GFirstInputColumn to one past GLastInputColumn, on the same rows as the
                // area.
                if (formatInputColumns && Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "A"))
                {
                    for (int z = fmtFontBlocks.GetLowerBound(0); z <= fmtFontBlocks.GetUpperBound(0); z++)
                    {
                        fmtFontBlock fontBlk = fmtFontBlocks[z];
                        SetFontFormat(fontBlk, startRow, endRow, Globals.GFirstInputColumn, Globals.GLastInputColumn + 1);
                    }
                }
            }

            App.ScreenUpdating = true;
        }

        /// <summary>
        /// Reads the font size of the whole area; only a value that parses as a whole number can
        /// match, so a fractional size such as 9.5 or any non-numeric result counts as no match.
        /// </summary>
        private bool DoesFontFormatBlockMatch(fmtFontBlock formatBlock, Range currentSelection)
        {
            bool isMatch = false;
            int size;
            if (int.TryParse((currentSelection.Font.Size).ToString(), out size))
                isMatch = (Convert.ToInt32(currentSelection.Font.Size) == (int)formatBlock.fontSize);

            return isMatch;

        }

        /// <summary>
        /// Sets the point size of the rectangle between the two corner cells; the enum value is the
        /// size itself.
        /// </summary>
        private void SetFontFormat(fmtFontBlock fontFormatBlock, int firstRow, int lastRow, int fistColumn, int lastColumn)
        {
            Range r = App.get_Range(App.Cells[firstRow, fistColumn], App.Cells[lastRow, lastColumn]);
            r.Font.Size = (int)fontFormatBlock.fontSize;

        }

        #endregion

        #region block format

        /// <summary>
        /// Builds the future-years state table used by RightFormat. States 0 to 3 combine a pale or
        /// light yellow fill, without a border or with the BorderMinor or BorderSpinner border,
        /// with cust_BrdrLast, which fills the column just past the selection and is never
        /// compared; state 4 clears fill and border and unlocks. None of these blocks is violet, so
        /// the stepper's violet skip never applies here.
        /// </summary>
        private fmtBlock[][] RetrieveRightFormats()
        {
            fmtBlock cust_NotLocked_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGPaleYellow, FPColor.BGPaleYellow, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_Locked_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGPaleYellow, FPColor.BGPaleYellow, FPColorIndex.BorderMinor, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast = new fmtBlock(CellSelectors.CellAfterLast, FPColorIndex.BGPaleYellow, FPColor.BGPaleYellow, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOff);
            fmtBlock cust_NotLocked_BG1 = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGLightYellow, FPColor.BGLightYellow, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_Locked_BG1 = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGLightYellow, FPColor.BGLightYellow, FPColorIndex.BorderSpinner, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_NotLocked_BD = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BGNone, LockSetting.LockOff, ComparisonSetting.CompOn);

            fmtBlock[][] rightStates = new fmtBlock[][]
                {
                    new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast}
                    ,new fmtBlock[]{cust_Locked_BG, cust_BrdrLast}
                    ,new fmtBlock[]{cust_NotLocked_BG1, cust_BrdrLast}
                    ,new fmtBlock[]{cust_Locked_BG1, cust_BrdrLast}
                    ,new fmtBlock[]{cust_NotLocked_BD}
                };

            return rightStates;
        }

        /// <summary>
        /// Chooses the history-side state table by Globals.GProductVersion read as a number: 7.06
        /// or lower gets the six-state legacy table, anything higher the eight-state table.
        /// Example: "7.05" gives the legacy table, "7.1" the current one.
        /// </summary>
        private fmtBlock[][] RetrieveLeftFormats(bool retrieveInputStates = false)
        {
            if (Convert.ToDouble(Globals.GProductVersion) <= 7.06)
            {
                return RetrieveLegacyLeftFormatBlocks(retrieveInputStates);
            }
            else
                return RetrieveLeftFormatBlocks(retrieveInputStates);
        }

        /// <summary>
        /// Eight states for the history and current-year side: plain unlocked cells, then variants
        /// whose last column gets a light violet border, a medium violet fill, or a gray fill with
        /// a black border on the next-to-last column, then gray-filled variants of the same ideas.
        /// Blocks with a CellLast or CellNextToLast selector only touch that column of the
        /// selection.
        /// </summary>
        private fmtBlock[][] RetrieveLeftFormatBlocks(bool retrieveInputStates = false)
        {

            fmtBlock cust_NotLocked_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BGNone, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_for_Input_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGMedViolet, FPColor.BGInputViolet, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOff);
            fmtBlock cust_BrdrLast00 = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BorderLightViolet, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast01 = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGMedViolet, FPColor.BGMedViolet, FPColorIndex.BorderLightViolet, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast_CY = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGMedViolet, FPColor.BGLightViolet, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast_FY = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGGray, FPColor.BGGray, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrNextLast = new fmtBlock(CellSelectors.CellNextToLast, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BorderBlack, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_GrayBG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGGray, FPColor.BGGray, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);

            var allStates = new fmtBlock[][]
                {
                    new fmtBlock[]{ cust_NotLocked_BG}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast00}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast01}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast_FY, cust_BrdrNextLast}
                    ,new fmtBlock[]{cust_GrayBG}
                    ,new fmtBlock[]{cust_GrayBG , cust_BrdrLast01}
                    ,new fmtBlock[]{cust_GrayBG , cust_BrdrLast_CY}
                    ,new fmtBlock[]{cust_GrayBG, cust_BrdrLast00}
                };
            
            // The input-column table has the same positions as the main one: FormatBlock applies
            // entry k of it whenever entry k of the main table is chosen, so both lists must keep
            // the same length and order. Most positions give the input columns the violet input
            // fill; positions 2 and 5 clear it and mark the last input column.
            if (retrieveInputStates)
            {
                allStates = new fmtBlock[][]
                {
                    new fmtBlock[]{ cust_for_Input_BG }
                    ,new fmtBlock[]{cust_for_Input_BG }
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast_CY}
                    ,new fmtBlock[]{cust_for_Input_BG }
                    ,new fmtBlock[]{cust_for_Input_BG }
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast_CY}
                    ,new fmtBlock[]{cust_for_Input_BG }
                    ,new fmtBlock[]{cust_for_Input_BG }
                };

            }
            
            return allStates;
        }

        /// <summary>
        /// Six-state table for product versions up to 7.06. It follows the first six states of the
        /// current table except that last-column borders are black instead of light violet and
        /// state 5 pairs gray with cust_BrdrLast00 rather than cust_BrdrLast01; its current-year
        /// block is not compared.
        /// </summary>
        private fmtBlock[][] RetrieveLegacyLeftFormatBlocks(bool retrieveInputStates = false)
        {
            fmtBlock cust_NotLocked_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BGNone, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_for_Input_BG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGMedViolet, FPColor.BGInputViolet, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOff);
            fmtBlock cust_BrdrLast00 = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BorderBlack, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast01 = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGMedViolet, FPColor.BGMedViolet, FPColorIndex.BorderBlack, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrLast_CY = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGLegacyLightViolet, FPColor.BGLegacyLightViolet, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOff);
            fmtBlock cust_BrdrLast_FY = new fmtBlock(CellSelectors.CellLast, FPColorIndex.BGGray, FPColor.BGGray, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);
            fmtBlock cust_BrdrNextLast = new fmtBlock(CellSelectors.CellNextToLast, FPColorIndex.BGNone, FPColor.BGNone, FPColorIndex.BorderBlack, LockSetting.LockOff, ComparisonSetting.CompOn);
            fmtBlock cust_GrayBG = new fmtBlock(CellSelectors.CellAll, FPColorIndex.BGGray, FPColor.BGGray, FPColorIndex.BGNone, LockSetting.LockOn, ComparisonSetting.CompOn);

            var allStates = new fmtBlock[][]
                {
                    new fmtBlock[]{ cust_NotLocked_BG}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast00}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast01}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast_FY, cust_BrdrNextLast}
                    ,new fmtBlock[]{cust_GrayBG}
                    ,new fmtBlock[]{cust_GrayBG, cust_BrdrLast00}
                };

            // As in the current table, input entry k goes with main entry k; here only position 2
            // clears the input fill.
            if (retrieveInputStates)
            {
                allStates = new fmtBlock[][]
                {
                    new fmtBlock[]{ cust_for_Input_BG}
                    ,new fmtBlock[]{cust_for_Input_BG}
                    ,new fmtBlock[]{cust_NotLocked_BG, cust_BrdrLast_CY}
                    ,new fmtBlock[]{cust_for_Input_BG}
                    ,new fmtBlock[]{cust_for_Input_BG}
                    ,new fmtBlock[]{cust_for_Input_BG}
                };
            }

            return allStates;
        }

        /// <summary>
        /// Steps the history-side look of the selection and, on sheets flagged "A", the matching
        /// input-column look; the neighbour-outline retry in matching is enabled only for this
        /// side.
        /// </summary>
        internal void LeftFormat(bool applySingleStateFormat = false)
        {
            if (!Common.FpcColumnMap(App))
                return;
            fmtBlock[][] states = RetrieveLeftFormats();
            fmtBlock[][] inputStates = RetrieveLeftFormats(true);

            FormatBlock(states, inputStates, Globals.GFirstInputColumn, Globals.GLastInputColumn + 1, applySingleStateFormat, formatIsFutureYears: false, applyInadvertentlyBorderedCellAssumptionIfNeeded: true);
        }

        /// <summary>
        /// Steps the future-years look of the selection; this side has no input columns, and column
        /// mapping is checked inside FormatBlock.
        /// </summary>
        internal void RightFormat(bool applySingleStateFormat = false)
        {
            fmtBlock[][] states = RetrieveRightFormats();
            FormatBlock(states, applySingleStateFormat: applySingleStateFormat, formatIsFutureYears: true);
        }

        /// <summary>
        /// Fill, border and lock stepper. For each area it finds the last state whose compared
        /// blocks all match, moves to the next state, skipping violet states on sheets not flagged
        /// "A", applies every block of that state through SetFormat, and on flagged sheets applies
        /// the same position of inputStates to the input columns. With applySingleStateFormat the
        /// table is first collapsed so each distinct look becomes one whole-selection state.
        /// </summary>
        private void FormatBlock(fmtBlock[][] states, fmtBlock[][] inputStates = null, int inputColumnFirst = 0, int inputColumnLast = 0, bool applySingleStateFormat = false, bool formatIsFutureYears = false, bool applyInadvertentlyBorderedCellAssumptionIfNeeded = false)
        {
            if (!Common.FpcColumnMap(App))
                return;

            try
            {
                Range r1 = (Microsoft.Office.Interop.Excel.Range)App.Selection;
            }
            catch
            {
                MessageBox.Show("Select the range to be formatted. A multiple selection is allowed.");
                return;
            }

            // The command stops when Common.FpcUnprotectSheet returns true for the active sheet.
            if (Common.FpcUnprotectSheet((Worksheet)App.ActiveSheet))
                return;

            int n;
            try
            {
                n = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Count;
            }
            catch
            {
                MessageBox.Show("A problem occurred during formatting. Make sure you made a valid selection");
                return;
            }
            
            // No batch process ability - Range[] an array of ranges instead
            Range[] selected = new Range[n];
            for (int a = 0; a < n; a++)
            {
                selected[a] = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Item[a + 1];
            }


            App.ScreenUpdating = false;
            for (int sn = 0; sn < n; sn++)
            {
                Range r = selected[sn];

                int cols = r.Columns.Count;
                int startCol = r.Column;
                int endCol = startCol + cols - 1;
                int rows = r.Rows.Count;
                int startRow = r.Row;
                int endRow = startRow + rows - 1;

                // Same size limits as the font command: whole rows or whole columns abort all
                // remaining areas.
                if (cols > 255)
                {
                    MessageBox.Show("You must select a cell range, not whole rows.");
                    App.ScreenUpdating = true;
                    return;
                }
                else if (rows > 5000)
                {
                    MessageBox.Show("You must select a cell range, not whole columns.");
                    App.ScreenUpdating = true;
                    return;
                }

                //format colors we can apply inadvertent border assumption against
                List<FPColor> formatsToCheck = new List<FPColor>();
                List<FPColorIndex> formatsIndicesToCheck = new List<FPColorIndex>();
                 formatsToCheck.AddRange(new List<FPColor>() {FPColor.BGLightViolet, FPColor.BGLegacyLightViolet, FPColor.BGMedViolet });
                 formatsIndicesToCheck.AddRange(new List<FPColorIndex>() { FPColorIndex.BGMedViolet, FPColorIndex.BGLegacyLightViolet, FPColorIndex.BGMedViolet });

                // Positions of states, other than the last, that contain a block whose fill color
                // and color index both appear in the violet lists above. When the stepper's
                // position is one of these and the sheet is not flagged "A", it moves one state
                // further.
                List<int> noFormatMatchByCheckedConditional = new List<int>();
                for (int _states = 0; _states < states.GetUpperBound(0); _states++)
                {
                    for (int _innerStates = 0; _innerStates <= states[_states].GetUpperBound(0); _innerStates++)
                    {
                        FPColor checkFormat = states[_states][_innerStates].backgroundColor;
                        FPColorIndex checkFormatIndex = states[_states][_innerStates].backgroundColorIndex;

                        if (formatsToCheck.Contains(checkFormat) && formatsIndicesToCheck.Contains(checkFormatIndex))
                            noFormatMatchByCheckedConditional.Add(_states);
                    }
                }

                // Collapsing happens after the skip list is built, so the skip list keeps
                // positions from the uncollapsed table.
                if (applySingleStateFormat)
                    states = RetrieveDistinctCellFormats(states);

                // states_i becomes one past the last fully matching state, or 0 when none match.
                // Example, current history table on a sheet not flagged "A", skip positions 2, 5
                // and 6: an area whose last match is state 1 gets 2, bumped to 3; one whose last
                // match is state 4 gets 5, bumped to 6 in that pass and to 7 in the next pass.
                int states_i = 0;
                fmtBlock[] fmtBlocks;
                for (int v = states.GetLowerBound(0); v <= states.GetUpperBound(0); v++)
                {
                    fmtBlocks = states[v];
                    bool match = true;
                    for (int z = fmtBlocks.GetLowerBound(0); z <= fmtBlocks.GetUpperBound(0); z++)
                    {

                        fmtBlock blk = fmtBlocks[z];


                        // Only CompOn blocks take part in matching; CompOff blocks are still
                        // applied when their state is chosen.
                        if (blk.compared == ComparisonSetting.CompOn)
                        {
                            // First try is the strict comparison of fill index and outline; the
                            // border count passed here only matters when the neighbour-outline
                            // check runs, which this call leaves off.
                            var matchingMethod = DoesFormatBlockMatch(blk, r, cols, rows, 3, formatIsFutureYears: formatIsFutureYears);
                            var minimumNumberOfBodersExpected = 4;
                            // A gray last-column block that failed the strict test is retried
                            // needing three bordered sides instead of four.
                            if (blk.selectedCells == CellSelectors.CellLast && blk.backgroundColor == FPColor.BGGray && !matchingMethod)
                            {
                                minimumNumberOfBodersExpected = 3;
                            }
                            if (!matchingMethod && applyInadvertentlyBorderedCellAssumptionIfNeeded)
                                matchingMethod = DoesFormatBlockMatch(blk, r, cols, rows, minimumNumberOfBodersExpected, applyInadvertentlyBorderedCellAssumptionIfNeeded);
                            // match stays false once any compared block of the state fails.
                            match = !match ? false : matchingMethod;
                        }
                    }

                    if (match)
                        states_i = v + 1;

                    // This check runs on every pass, not only after a match, so a bump can repeat
                    // on later passes while the position keeps landing on a skip entry.
                    if (noFormatMatchByCheckedConditional.Contains(states_i) && !Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "A"))
                    {
                        states_i++;
                    }

                    if (states_i > states.GetUpperBound(0))
                        states_i = 0;
                }

                // Every block of the chosen state is applied in array order, compared or not;
                // later blocks such as CellLast ones overwrite part of an earlier CellAll block.
                fmtBlocks = states[states_i];
                for (int z = fmtBlocks.GetLowerBound(0); z <= fmtBlocks.GetUpperBound(0); z++)
                {
                    fmtBlock blk = fmtBlocks[z];
                    SetFormat(blk, startRow, endRow, startCol, endCol, isFutureYearsFormat: formatIsFutureYears, applySingleStateFormat: applySingleStateFormat);
                }

                // inputColumnFirst is 0 for RightFormat, which skips this. The input columns get
                // plain formatting, with no future-years edge handling and no collapsing.
                if (inputStates != null && inputColumnFirst != 0 && Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "A"))
                {
                    fmtBlocks = inputStates[states_i];
                    for (int z = fmtBlocks.GetLowerBound(0); z <= fmtBlocks.GetUpperBound(0); z++)
                    {
                        fmtBlock blk = fmtBlocks[z];
                        SetFormat(blk, startRow, endRow, inputColumnFirst, inputColumnLast, isFutureYearsFormat: false, applySingleStateFormat: false);
                    }
                }
            }

            App.ScreenUpdating = true;
            return;
        }

        /// <summary>
        /// sets or clears the formulas of the input columns for the given rows.
        /// </summary>
        private void SetInputColumnFormulas(int firstRow, int lastRow, int currentYearColumn
            , int inputColumnFirst, int inputColumnLast, Worksheet ws = null, bool shouldSetInputFormula = false)
        {
            // For each row the last input column decides: if it holds a formula and
            // shouldSetInputFormula is false, every input cell of the row is cleared; if it holds
            // none and shouldSetInputFormula is true, a chain of formulas is written; other rows
            // are left alone. Calculation is manual while writing and set back to automatic
            // afterwards.
            App.Calculation = XlCalculation.xlCalculationManual;



            // Works on ws when given, otherwise on the active sheet.
            var sh = ws == null ? (Worksheet) App.ActiveSheet : ws;
            string inputColumnFormula = null;
            for (int i = firstRow; i <= lastRow; i++)
            {
                bool hadOriginalFormulaInTheFutureYears = (bool)(sh.Cells[i, inputColumnLast].HasFormula);
                bool abort = !hadOriginalFormulaInTheFutureYears && !shouldSetInputFormula;
                if (abort)
                    continue;

                bool deleteFormula = hadOriginalFormulaInTheFutureYears && !shouldSetInputFormula;
                // Right to left over all input columns except the first. Example with input
                // columns 3 to 6 on row 10: column 6 gets an INDEX over columns 3 to 5 of row 10
                // with CurrentYearSwitch, column 5 refers to column 4, column 4 to column 3, and
                // column 3 keeps its value.
                for (int j = inputColumnLast; j > inputColumnFirst; j--) //from right to left
                {
                    if (deleteFormula)
                    {
                        sh.Cells[i, j].Value = string.Empty;
                        continue;
                    }

                    if (hadOriginalFormulaInTheFutureYears || !shouldSetInputFormula)
                        continue;

                    if (j == inputColumnLast)
                    {
                        // Column letters come from Common.FpcColumnString; CurrentYearSwitch is
                        // used as a name inside the formula, so it has to be defined in the
                        // workbook for the INDEX to evaluate.
                        inputColumnFormula = @"=INDEX(" + Common.FpcColumnString(inputColumnFirst) + i + ":" + Common.FpcColumnString(inputColumnLast - 1) + i + @", CurrentYearSwitch)";
                    }
                    else
                        inputColumnFormula = @"=" + Common.FpcColumnString(j - 1) + i;

                    sh.Cells[i, j].Value = inputColumnFormula;

                }

                // The first input column is cleared here because the loop stops one column short
                // of it.
                if (deleteFormula)
                    sh.Cells[i, inputColumnFirst].Value = string.Empty;

            }

            App.Calculation = XlCalculation.xlCalculationAutomatic;
        }

        /// <summary>
        /// Flattens a state table into single-block states, one per distinct combination of fill
        /// color, fill color index and border color index, keeping the first block seen and its
        /// lock setting. Each new state covers the whole selection and is always compared. Example:
        /// the future-years table yields five states, since cust_BrdrLast repeats the look of
        /// cust_NotLocked_BG.
        /// </summary>
        private fmtBlock[][] RetrieveDistinctCellFormats(fmtBlock[][] states)
        {
            var distinctStates = new List<fmtBlock>();
            bool isDistinct = true;

            for (int rowIndex = 0; rowIndex < states.Length; rowIndex++)
                for (int colIndex = 0; colIndex < states[rowIndex].Length; colIndex++)
                {
                    isDistinct = true;
                    for (int distinctIndex = 0; distinctIndex < distinctStates.Count; distinctIndex++)
                        if (states[rowIndex][colIndex].backgroundColor == distinctStates[distinctIndex].backgroundColor
                            && states[rowIndex][colIndex].backgroundColorIndex == distinctStates[distinctIndex].backgroundColorIndex
                            && states[rowIndex][colIndex].borderColorIndex == distinctStates[distinctIndex].borderColorIndex)
                            isDistinct = false;

                    if (isDistinct)
                        distinctStates.Add(states[rowIndex][colIndex]);
                }

            states = new fmtBlock[distinctStates.Count][];

            for (int index = 0; index < distinctStates.Count; index++)
            {
                var state = new fmtBlock
                {
                    backgroundColor = distinctStates[index].backgroundColor,
                    backgroundColorIndex = distinctStates[index].backgroundColorIndex,
                    borderColorIndex = distinctStates[index].borderColorIndex,
                    compared = ComparisonSetting.CompOn,
                    locked = distinctStates[index].locked,
                    selectedCells = CellSelectors.CellAll
                };

                states[index] = new fmtBlock[] {state};
            }

            return states;
        }

        /// <summary>
        /// Tests whether the area already shows a block's look, using only its first row and the
        /// one column the block's selector names. Returns true without looking when the area is too
        /// narrow for the selector, for example a CellLast block on a one-column area, and false
        /// for an unknown selector. A match needs the cell's fill color index and its outline value
        /// to equal the block's, or neighbour borders to stand in for the outline when
        /// applyInadvertentlyBorderedCellAssumption is set.
        /// </summary>
        private bool DoesFormatBlockMatch(fmtBlock fmtBlk, Range curSel, int numCols, int numRows, int minimumNumberOfBorders = 3, bool applyInadvertentlyBorderedCellAssumption = false, bool formatIsFutureYears = false)
        {
            bool isMatch = true;
            int test_col;
            switch ((int)fmtBlk.selectedCells)
            {
                case (int)CellSelectors.CellFirst:
                    {
                        if (numCols < 1)
                            return isMatch;
                        test_col = (1);
                        break;
                    }

                case (int)CellSelectors.CellLast:
                    {
                        if (numCols < 2)
                            return isMatch;
                        test_col = (numCols);
                        break;
                    }

                case (int)CellSelectors.CellNextToLast:
                    {
                        if (numCols < 3)
                            return isMatch;
                        test_col = (numCols - 1);
                        break;
                    }

                // CellAfterLast tests the cell just right of the area; the Range indexer accepts a
                // column past the area's width.
                case (int)CellSelectors.CellAfterLast:
                    {
                        test_col = (numCols + 1);
                        break;
                    }

                case (int)CellSelectors.CellAll:
                    {
                        if (numCols < 1)
                            return isMatch;
                        test_col = (1);
                        break;
                    }

                case (int)CellSelectors.CellSecond:
                    {
                        if (numCols < 2)
                            return isMatch;
                        test_col = (2);
                        break;
                    }

                default:
                    {
                        isMatch = false;
                        return isMatch;
                    }
            }

            int col;
            // For the future-years table a block aimed at the first column, CellAll or CellFirst,
            // is tested on the last column instead.
            if (!formatIsFutureYears || test_col != 1)
                col = test_col;
            else
            {
                col = numCols;
                test_col = col;
            }

            test_col = col;
            // Only the area's first row is inspected, so rows below it do not affect which state
            // is chosen.
            int backgroundColor = (int)curSel[1, test_col].Interior.ColorIndex;
            bool hasCellOutline = false;
            int cellOutlineValue = Common.FpcCellOutline(App, curSel[1, test_col].Row, curSel[1, test_col].Column, ref hasCellOutline, null);
            // Outline results below -1, or no outline at all, are normalised to xlLineStyleNone,
            // the same number as FPColorIndex.BGNone, so a block without a border can match.
            if (cellOutlineValue < -1 || !hasCellOutline)
                cellOutlineValue = (int)XlLineStyle.xlLineStyleNone;

            // A one-column area in the first future column with no full outline still matches the
            // block's border when at least two sides of that cell carry the block's border color.
            if (numCols == 1 && curSel[1, test_col].Column == Globals.GFirstFutureColumn && cellOutlineValue == (int)XlLineStyle.xlLineStyleNone)
            {
                bool meetsBorderCriteria = Common.FpcCellMeetsBorderCriteria(App, curSel[1, test_col].Row, curSel[1, test_col].Column, ws: null, minimumNumberOfWalls: 2, colorIndex: (int)fmtBlk.borderColorIndex);
                if (meetsBorderCriteria)
                    cellOutlineValue = (int)fmtBlk.borderColorIndex;
            }

            // Both checks compare raw numbers: the fill against backgroundColorIndex and the
            // outline against borderColorIndex.
            if (backgroundColor == (int)fmtBlk.backgroundColorIndex && cellOutlineValue == (int)fmtBlk.borderColorIndex)
                return isMatch;
            else if (applyInadvertentlyBorderedCellAssumption && Common.FpcCellIsInadvertentlyOutlinedByNeighbors(App, curSel, 1, test_col, minimumNumberOfBorders) && backgroundColor == (int)fmtBlk.backgroundColorIndex)
                return true;
            else
            {
                isMatch = false;
                return isMatch;
            }
        }

        /// <summary>
        /// Returns the state a row of cells currently shows, for SetRangePerimeterBorder to judge a
        /// neighbouring block. Unlike the steppers it keeps the index of the last matching state
        /// itself rather than the next one, applies the same violet skip on sheets not flagged "A",
        /// and falls back to state 0 when nothing matches or the index runs past the end.
        /// </summary>
        private fmtBlock[] RetrieveRowFormat(fmtBlock[][] states, Range row, int numberOfColumns, bool formatIsFutureYears = false, bool applyInadvertentlyBorderedCellAssumptionIfNeeded = false)
        {
            bool matchesAllCellsInRow = true;
            fmtBlock[] rowStates;
            fmtBlock blk;

            //format colors we can apply inadvertent border assumption against
            List<FPColor> formatsToCheck = new List<FPColor>();
            List<FPColorIndex> formatsIndicesToCheck = new List<FPColorIndex>();
            formatsToCheck.AddRange(new List<FPColor>() { FPColor.BGLightViolet, FPColor.BGLegacyLightViolet, FPColor.BGMedViolet });
            formatsIndicesToCheck.AddRange(new List<FPColorIndex>() { FPColorIndex.BGMedViolet, FPColorIndex.BGLegacyLightViolet, FPColorIndex.BGMedViolet });

            List<int> noFormatMatchByCheckedConditional = new List<int>();
            for (int _states = 0; _states < states.GetUpperBound(0); _states++)
            {
                for (int _innerStates = 0; _innerStates <= states[_states].GetUpperBound(0); _innerStates++)
                {
                    FPColor checkFormat = states[_states][_innerStates].backgroundColor;
                    FPColorIndex checkFormatIndex = states[_states][_innerStates].backgroundColorIndex;

                    if (formatsToCheck.Contains(checkFormat) && formatsIndicesToCheck.Contains(checkFormatIndex))
                        noFormatMatchByCheckedConditional.Add(_states);
                }
            }

            int i = 0;
            for (int j = states.GetLowerBound(0); j <= states.GetUpperBound(0); j++)
            {
                rowStates = states[j];
                matchesAllCellsInRow = true;
                for (int k = rowStates.GetLowerBound(0); k <= rowStates.GetUpperBound(0); k++)
                {
                    blk = rowStates[k];

                    if (blk.compared == ComparisonSetting.CompOn)
                    {
                        bool currCellMayBareBorderMatchNonCap = false;

                        // Strict test first; the retry with the neighbour-outline assumption
                        // always runs with formatIsFutureYears false.
                        currCellMayBareBorderMatchNonCap = DoesFormatBlockMatch(blk, row, numberOfColumns, numRows: row.Rows.Count,
                            minimumNumberOfBorders: 3, applyInadvertentlyBorderedCellAssumption: false,
                            formatIsFutureYears: formatIsFutureYears);

                        if (!currCellMayBareBorderMatchNonCap && applyInadvertentlyBorderedCellAssumptionIfNeeded)
                            currCellMayBareBorderMatchNonCap = DoesFormatBlockMatch(blk, row, numberOfColumns, numRows: row.Rows.Count,
                                minimumNumberOfBorders: 3, applyInadvertentlyBorderedCellAssumption: applyInadvertentlyBorderedCellAssumptionIfNeeded,
                                formatIsFutureYears: false);

                        matchesAllCellsInRow = !matchesAllCellsInRow ? false : currCellMayBareBorderMatchNonCap;

                    }
                }

                // i is the matching state itself, not the one after it.
                if (matchesAllCellsInRow)
                    i = j;

                if (noFormatMatchByCheckedConditional.Contains(i) && !Common.FpcIsSheetFlagged((Worksheet)App.ActiveSheet, "A"))
                {
                    i++;
                }

                if (i > states.GetUpperBound(0))
                    i = 0;
            }

            return states[i];
        }


        /// <summary>
        /// Applies one block to the rectangle on the active sheet: narrows the columns to what the
        /// selector names, sets fill index then RGB fill, sets the lock, draws inside lines and the
        /// outer border with its neighbour repairs, and finally copies row separators from column
        /// Globals.ColumnB across each row.
        /// </summary>
        private void SetFormat(fmtBlock fmtBlk, int firstRow, int lastRow, int firstCol, int lastCol, bool isFutureYearsFormat = false, bool applySingleStateFormat = false)
        {
            // Narrowing examples for columns 5 to 7: CellAfterLast gives 8, CellLast 7,
            // CellNextToLast 6, CellFirst 5, CellSecond 6. The guards skip the block when the
            // range is too small: CellLast and CellFirst need two columns, CellNextToLast and
            // CellSecond three.
            switch ((int)fmtBlk.selectedCells)
            {
                case (int)CellSelectors.CellAfterLast:
                    {
                        lastCol++;
                        firstCol = lastCol;
                        break;
                    }

                case (int)CellSelectors.CellLast:
                    {
                        if (!(lastCol > firstCol))
                            return; // check for single column selection
                        firstCol = lastCol;
                        break;
                    }

                case (int)CellSelectors.CellNextToLast:
                    {
                        lastCol--;
                        if (!(lastCol > firstCol))
                            return; // check for two column selection
                        firstCol = lastCol;
                        break;
                    }

                case (int)CellSelectors.CellFirst:
                    {
                        if (!(lastCol > firstCol))
                            return; // check for single column selection
                        lastCol = firstCol;
                        break;
                    }

                case (int)CellSelectors.CellSecond:
                    {
                        firstCol++;
                        if (!(lastCol > firstCol))
                            return; // check for single column selection
                        lastCol = firstCol;
                        break;
                    }

                case (int)CellSelectors.CellAll:
                    {
                        break;
                    }

                default:
                    {
                        return;
                    }
            }

            int border1_Color, backgroundColor_Col;
            int backgroundColorIdx = (int)fmtBlk.backgroundColorIndex;
            backgroundColor_Col = (int)fmtBlk.backgroundColor;
            border1_Color = (int)fmtBlk.borderColorIndex;

            // The palette index is set first; when the block also has an RGB value above zero it
            // is written over it, so BGNone (0) leaves only the index.
            App.get_Range(App.Cells[firstRow, firstCol], App.Cells[lastRow, lastCol]).Interior.ColorIndex = backgroundColorIdx;
            if (backgroundColor_Col > 0)
            {
                App.get_Range(App.Cells[firstRow, firstCol], App.Cells[lastRow, lastCol]).Interior.Color = backgroundColor_Col;
            }

            if (fmtBlk.locked == LockSetting.LockOn)
                App.get_Range(App.Cells[firstRow, firstCol], App.Cells[lastRow, lastCol]).Locked = true;
            else
                App.get_Range(App.Cells[firstRow, firstCol], App.Cells[lastRow, lastCol]).Locked = false;

            // Inside lines use the block's border index; the outer border and the neighbours'
            // facing edges are handled by SetRangePerimeterBorder, which rereads the state tables.
            SetRangeInsides(firstRow, lastRow - firstRow + 1, firstCol, lastCol - firstCol + 1, border1_Color);
            SetRangePerimeterBorder(firstRow, lastRow, firstCol, lastCol, border1_Color, isFutureYearsFormat: isFutureYearsFormat, applySingleStateFormat: applySingleStateFormat);

            int iRow;
            // Row separators follow column Globals.ColumnB: for each row whose column-B cell has a
            // top or bottom line, that edge's style, weight and color are copied to every
            // formatted cell of the row, restoring them after the border calls above.
            for (iRow = firstRow; iRow <= lastRow; iRow++)
            {
                var tempCol = ((Worksheet)App.ActiveSheet).Cells[iRow, Globals.ColumnB];
                if ((int)((Microsoft.Office.Core.XlConstants)tempCol.Borders[XlBordersIndex.xlEdgeTop].LineStyle) != (int)XlLineStyle.xlLineStyleNone)
                {
                    for (int iCol = firstCol; iCol <= lastCol; iCol++)
                    {
                        Range cell = ((Worksheet)App.ActiveSheet).Cells[iRow, iCol];
                        cell.Borders[XlBordersIndex.xlEdgeTop].LineStyle = tempCol.Borders[XlBordersIndex.xlEdgeTop].LineStyle;
                        cell.Borders[XlBordersIndex.xlEdgeTop].Weight = tempCol.Borders[XlBordersIndex.xlEdgeTop].Weight;
                        cell.Borders[XlBordersIndex.xlEdgeTop].ColorIndex = tempCol.Borders[XlBordersIndex.xlEdgeTop].ColorIndex;
                    }
                }

                if ((int)((Microsoft.Office.Core.XlConstants)tempCol.Borders[XlBordersIndex.xlEdgeBottom].LineStyle) != (int)XlLineStyle.xlLineStyleNone)
                {
                    for (int iCol = firstCol; iCol <= lastCol; iCol++)
                    {
                        Range cell = ((Worksheet)App.ActiveSheet).Cells[iRow, iCol];
                        cell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle = tempCol.Borders[XlBordersIndex.xlEdgeBottom].LineStyle;
                        cell.Borders[XlBordersIndex.xlEdgeBottom].Weight = tempCol.Borders[XlBordersIndex.xlEdgeBottom].Weight;
                        cell.Borders[XlBordersIndex.xlEdgeBottom].ColorIndex = tempCol.Borders[XlBordersIndex.xlEdgeBottom].ColorIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Colors the range's border and rewrites the facing edges of neighbouring cells. It first
        /// works out a color per row for the left and right neighbour edges and per column for the
        /// cells above and below, then sets the range's borders to color, then for each neighbour
        /// with at least three bordered sides writes the stored color to the shared edge, or
        /// removes that edge when both the stored value and color mean no line. Side neighbours are
        /// only handled past column 2, top and bottom ones past row 2.
        /// </summary>
        private void SetRangePerimeterBorder(int firstRow, int lastRow, int firstCol, int lastCol, int color, bool isFutureYearsFormat = false, bool applySingleStateFormat = false)
        {
            var sh = ((Worksheet)App.ActiveSheet);
            int rows = lastRow - firstRow + 1;
            int cols = lastCol - firstCol + 1;
            int[] leftBorders = new int[rows];
            int[] rightBorders = new int[rows];
            int[] topBorders = new int[cols];
            int[] bottomBorders = new int[cols];
            bool hasBorder = false;
            int cellOutline = (int)XlLineStyle.xlLineStyleNone;

            fmtBlock[][] states;
            int first;
            int last;
            int diff;

            // Side neighbours. For future years the cell left of the range belongs to the history
            // block and is judged with the history-side table over its columns; otherwise the cell
            // right of the range belongs to the future block and uses the future-years table.
            if (firstCol > 2)
            {
                states = isFutureYearsFormat ? RetrieveLeftFormats() : RetrieveRightFormats();
                first = isFutureYearsFormat ? Globals.GFirstHistoryColumn : Globals.GFirstFutureColumn;
                last = isFutureYearsFormat ? Globals.GCurrentYearColumn : Globals.GLastFutureColumn;
                diff = last - first + 1;
                // In single-state mode the neighbour's own outline is read directly, so the table
                // and span set here are not used by the row loop.
                if (applySingleStateFormat)
                {
                    states = RetrieveDistinctCellFormats(states);
                    first = firstCol - 1;
                    last = lastCol + 1;
                    diff = 1;
                }

                // firstBrd is for the neighbour facing the other block, secondBrd for the
                // neighbour on the far side, which is always judged by its outline.
                for (int i = firstRow; i <= lastRow; i++)
                {
                    var testCol = isFutureYearsFormat ? firstCol - 1 : lastCol + 1;
                    XlBordersIndex currentBord = isFutureYearsFormat ? XlBordersIndex.xlEdgeRight : XlBordersIndex.xlEdgeLeft;
                    if (applySingleStateFormat)
                        cellOutline =  Common.FpcCellOutline(App, i, testCol, ref hasBorder, null, false);
                    else
                    {
                        Range tempRow = sh.get_Range(sh.Cells[i, first], sh.Cells[i, last]);
                        fmtBlock[] temp = RetrieveRowFormat(states, tempRow, diff, !isFutureYearsFormat, applyInadvertentlyBorderedCellAssumptionIfNeeded: isFutureYearsFormat);
                        hasBorder = NeighborColumnCellsFormatHasBorder(temp, isFormatRangeFutureYears: isFutureYearsFormat);
                    }

                    int firstBrd = (int)XlLineStyle.xlLineStyleNone;
                    int secondBrd = (int)XlLineStyle.xlLineStyleNone;
                    // With no new border color the neighbour's most common border color is reused;
                    // otherwise Common.FpcRetrieveDarkerColor chooses between the new color and
                    // the neighbour's facing edge.
                    if (hasBorder)
                    {
                        if (color == (int)XlLineStyle.xlLineStyleNone)
                            firstBrd = Common.FpcFindSingleMostCommonBorderColorIndex(sh.Cells[i, testCol]);
                        else
                            firstBrd = Common.FpcRetrieveDarkerColor(color, (int)sh.Cells[i, testCol].Borders[currentBord].ColorIndex);

                        // hasBorder is passed by ref to FpcCellOutline and reused for the other
                        // side, so it is cleared after each use.
                        hasBorder = false;
                    }

                    testCol = !isFutureYearsFormat ? firstCol - 1 : lastCol + 1;
                    currentBord = !isFutureYearsFormat ? XlBordersIndex.xlEdgeRight : XlBordersIndex.xlEdgeLeft;

                    cellOutline = Common.FpcCellOutline(App, i, testCol, ref hasBorder, null, false);
                     if (hasBorder)
                        {
                            if (color == (int)XlLineStyle.xlLineStyleNone)
                                secondBrd = Common.FpcFindSingleMostCommonBorderColorIndex(sh.Cells[i, testCol]);
                            else
                                secondBrd = Common.FpcRetrieveDarkerColor(color, (int)sh.Cells[i, testCol].Borders[currentBord].ColorIndex);

                            hasBorder = false;
                        }

                    // Results are stored by side: for future years the other block is on the left.
                    leftBorders[i - firstRow] = (isFutureYearsFormat ? firstBrd : secondBrd);
                    rightBorders[i - firstRow] = (!isFutureYearsFormat ? firstBrd : secondBrd);
                }
            }

            // Top and bottom neighbours. Here the table is the range's own side's table, and the
            // rows just above and below are matched over that block's columns, or only over the
            // range's columns in single-state mode.
            if (firstRow > 2)
            {
                states = isFutureYearsFormat ? RetrieveRightFormats() : RetrieveLeftFormats();
                first = isFutureYearsFormat ? Globals.GFirstFutureColumn : Globals.GFirstHistoryColumn;
                last = isFutureYearsFormat ? Globals.GLastFutureColumn : Globals.GCurrentYearColumn;
                diff = last - first + 1;

                #region future years
                Range topToMatch = sh.get_Range(sh.Cells[firstRow - 1, first], sh.Cells[firstRow - 1, last]);
                Range bottomToMatch = sh.get_Range(sh.Cells[lastRow + 1, first], sh.Cells[lastRow + 1, last]);
                if (applySingleStateFormat)
                {
                    states = RetrieveDistinctCellFormats(states);
                    first = firstCol - 1;
                    last = lastCol + 1;
                    diff = 1;

                    topToMatch = sh.get_Range(sh.Cells[firstRow - 1, firstCol], sh.Cells[firstRow - 1, lastCol]);
                    bottomToMatch = sh.get_Range(sh.Cells[lastRow + 1, firstCol], sh.Cells[lastRow + 1, lastCol]);
                }

                // The fourth argument tells RetrieveRowFormat which table it is reading; the
                // neighbour-outline retry is used only for the history side.
                fmtBlock[] topToMatchTemp = RetrieveRowFormat(states, topToMatch, diff, isFutureYearsFormat, !isFutureYearsFormat); ;
                fmtBlock[] bottomToMatchTemp = RetrieveRowFormat(states, bottomToMatch, diff, isFutureYearsFormat, !isFutureYearsFormat);

                for (int i = firstCol; i <= lastCol; i++)
                {
                    // NeighborRowCellsFormatHasBorder maps the neighbour row's state blocks onto
                    // the range's own columns and reports whether column i lies under a bordered
                    // block.
                    if (NeighborRowCellsFormatHasBorder(topToMatchTemp, firstCol, lastCol, i))
                    {
                        int secondBrd = (int)XlLineStyle.xlLineStyleNone;
                        if (color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            // With no new border color, the color comes from the neighbour cell's
                            // other walls, ignoring the one facing away from the range; for future
                            // years a -1 result falls back to the most common interior wall color
                            // along that row between firstCol and lastCol.
                            int colorIndex = Common.FpcFindSingleMostCommonBorderColorIndex(sh.Cells[firstRow - 1, i],
                                ignoreWall: "top");

                            if (colorIndex == -1 && isFutureYearsFormat)
                            {

                                colorIndex = Common.FpcFindMostCommonInteriorWallColorIndex(App, firstRow - 1, firstCol, lastCol);
                            }
                            secondBrd = colorIndex;
                        }
                        else
                            secondBrd = Common.FpcRetrieveDarkerColor(color, (int)sh.Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].ColorIndex);

                        topBorders[i - firstCol] = secondBrd;
                        hasBorder = false;
                    }
                    else
                    {
                        topBorders[i - firstCol] = (int)XlLineStyle.xlLineStyleNone;
                    }

                    if (NeighborRowCellsFormatHasBorder(bottomToMatchTemp, firstCol, lastCol, i))
                    {
                        int secondBrd = (int)XlLineStyle.xlLineStyleNone;
                        if (color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            int colorIndex = Common.FpcFindSingleMostCommonBorderColorIndex(sh.Cells[lastRow + 1, i], 
                                ignoreWall: "bottom");

                            if (colorIndex == -1 && isFutureYearsFormat)
                            {
                                colorIndex = Common.FpcFindMostCommonInteriorWallColorIndex(App, lastRow + 1, firstCol, lastCol);
                            }

                            secondBrd = colorIndex;
                        }
                        else
                            secondBrd = Common.FpcRetrieveDarkerColor(color, (int)sh.Cells[lastRow + 1, i].Borders[XlBordersIndex.xlEdgeTop].ColorIndex);

                        bottomBorders[i - firstCol] = secondBrd;
                        hasBorder = false;
                    }
                    else
                    {
                        bottomBorders[i - firstCol] = (int)XlLineStyle.xlLineStyleNone;
                    }
                }
                #endregion
            }

            // The range's own borders get the new color index before any neighbour edge is
            // rewritten.
            sh.get_Range(sh.Cells[firstRow, firstCol], sh.Cells[lastRow, lastCol]).Borders.ColorIndex = color;

            // Side neighbours are rewritten only when the cell has at least three bordered sides
            // of any color and, outside single-state mode, only when the range starts at the first
            // column of its own block (left side) or ends at its last column (right side).
            if (firstCol > 2)
            {
                first = isFutureYearsFormat ? Globals.GFirstFutureColumn : Globals.GFirstHistoryColumn;
                last = isFutureYearsFormat ? Globals.GLastFutureColumn : Globals.GCurrentYearColumn;
                hasBorder = false;
                for (int i = firstRow; i <= lastRow; i++)
                {
                    hasBorder = Common.FpcCellMeetsBorderCriteria(App, sh.Cells[i, firstCol - 1], 
                        minimumNumberOfWalls: 3, colorIndex: -1);

                    if (!applySingleStateFormat)
                    hasBorder = hasBorder && firstCol == first;

                    if (hasBorder)
                    {
                        // When the stored color and the new color both mean no line, the shared
                        // edge is removed; otherwise it is drawn continuous in the stored color.
                        if (leftBorders[i - firstRow] == (int)XlLineStyle.xlLineStyleNone && color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            ((Worksheet)App.ActiveSheet).Cells[i, firstCol - 1].Borders[XlBordersIndex.xlEdgeRight].ColorIndex = leftBorders[i - firstRow];
                            ((Worksheet)App.ActiveSheet).Cells[i, firstCol - 1].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlLineStyleNone;
                        }
                        else
                        {
                            ((Worksheet)App.ActiveSheet).Cells[i, firstCol - 1].Borders[XlBordersIndex.xlEdgeRight].ColorIndex = leftBorders[i - firstRow];
                            ((Worksheet)App.ActiveSheet).Cells[i, firstCol - 1].Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlContinuous;
                        }

                        hasBorder = false;
                    }

                    hasBorder = Common.FpcCellMeetsBorderCriteria(App, sh.Cells[i, lastCol + 1], 
                        minimumNumberOfWalls: 3, colorIndex: -1);

                    if (!applySingleStateFormat)
                    hasBorder = hasBorder && lastCol == last;

                    if (hasBorder)
                    {
                        if (rightBorders[i - firstRow] == (int)XlLineStyle.xlLineStyleNone && color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            ((Worksheet)App.ActiveSheet).Cells[i, lastCol + 1].Borders[XlBordersIndex.xlEdgeLeft].ColorIndex = rightBorders[i - firstRow];
                            ((Worksheet)App.ActiveSheet).Cells[i, lastCol + 1].Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlLineStyleNone;
                        }
                        else
                        {
                            ((Worksheet)App.ActiveSheet).Cells[i, lastCol + 1].Borders[XlBordersIndex.xlEdgeLeft].ColorIndex = rightBorders[i - firstRow];
                            ((Worksheet)App.ActiveSheet).Cells[i, lastCol + 1].Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
                        }

                        hasBorder = false;
                    }
                }
            }

            // Cells above and below get the same treatment without the block-edge condition, using
            // the per-column colors worked out earlier.
            if (firstRow > 2)
            {
                hasBorder = false;
                for (int i = firstCol; i <= lastCol; i++)
                {
                    object borderLineColor = ((Worksheet)App.ActiveSheet).Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].ColorIndex;

                    hasBorder = Common.FpcCellMeetsBorderCriteria(App, sh.Cells[firstRow - 1, i], 
                        minimumNumberOfWalls: 3, colorIndex: -1);

                    if (hasBorder)
                    {
                        if (topBorders[i - firstCol] == (int)XlLineStyle.xlLineStyleNone && color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            ((Worksheet)App.ActiveSheet).Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].ColorIndex = topBorders[i - firstCol];
                            ((Worksheet)App.ActiveSheet).Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlLineStyleNone;
                        }
                        else
                        {
                            ((Worksheet)App.ActiveSheet).Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].ColorIndex = topBorders[i - firstCol];
                            ((Worksheet)App.ActiveSheet).Cells[firstRow - 1, i].Borders[XlBordersIndex.xlEdgeBottom].LineStyle = XlLineStyle.xlContinuous;
                        }

                        hasBorder = false;
                    }

                    hasBorder =  Common.FpcCellMeetsBorderCriteria(App, sh.Cells[lastRow + 1, i], 
                        minimumNumberOfWalls: 3, colorIndex: -1);

                    if (hasBorder)
                    {
                        if (bottomBorders[i - firstCol] == (int)XlLineStyle.xlLineStyleNone && color == (int)XlLineStyle.xlLineStyleNone)
                        {
                            ((Worksheet)App.ActiveSheet).Cells[lastRow + 1, i].Borders[XlBordersIndex.xlEdgeTop].ColorIndex = bottomBorders[i - firstCol];
                            ((Worksheet)App.ActiveSheet).Cells[lastRow + 1, i].Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlLineStyleNone;
                        }
                        else
                        {
                            ((Worksheet)App.ActiveSheet).Cells[lastRow + 1, i].Borders[XlBordersIndex.xlEdgeTop].ColorIndex = bottomBorders[i - firstCol];
                            ((Worksheet)App.ActiveSheet).Cells[lastRow + 1, i].Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
                        }
                        hasBorder = false;
                    }
                }
            }
        }

        /// <summary>
        /// Says whether a neighbouring block's current state draws a border on the cell touching
        /// the range: its last column when the range is in the future years, its first column
        /// otherwise. Only compared blocks covering that column, or the whole row, with a border
        /// other than BGNone count.
        /// </summary>
        private bool NeighborColumnCellsFormatHasBorder(fmtBlock[] neighborColumnFormat, bool isFormatRangeFutureYears)
        {
            bool formatHasBorder = false;
            for (int v = neighborColumnFormat.GetLowerBound(0); v <= neighborColumnFormat.GetUpperBound(0); v++)
            {
                fmtBlock currElem = neighborColumnFormat[v];
                if (currElem.compared == ComparisonSetting.CompOn)
                {
                    if (isFormatRangeFutureYears)
                    {
                        if (currElem.selectedCells == CellSelectors.CellLast || currElem.selectedCells == CellSelectors.CellAll)
                            if (currElem.borderColorIndex != FPColorIndex.BGNone)
                                formatHasBorder = true;
                    }
                    else
                    {
                        if (currElem.selectedCells == CellSelectors.CellFirst || currElem.selectedCells == CellSelectors.CellAll)
                            if (currElem.borderColorIndex != FPColorIndex.BGNone)
                                formatHasBorder = true;
                    }

                }
            }
            return formatHasBorder;
        }

        /// <summary>
        /// Works out which columns of firstColumn..lastColumn each compared block of the neighbour
        /// row's state covers, using the same selector rules as SetFormat, and reports whether
        /// currentColumn lies under any block with a border. Example for columns 5 to 8:
        /// CellNextToLast covers 7, CellAfterLast 9, CellAll 5 to 8. An unknown selector keeps the
        /// full span.
        /// </summary>
        private bool NeighborRowCellsFormatHasBorder(fmtBlock[] neighborRowFormat, int firstColumn, int lastColumn, int currentColumn)
        {
            bool formatHasBorder = false;
            for (int v = neighborRowFormat.GetLowerBound(0); v <= neighborRowFormat.GetUpperBound(0); v++)
            {
                fmtBlock currElem = neighborRowFormat[v];
                if (currElem.compared == ComparisonSetting.CompOn)
                {
                    int col_first = firstColumn;
                    int col_last = lastColumn;
                    switch ((int)currElem.selectedCells)
                    {
                        case (int)CellSelectors.CellAfterLast:
                            {
                                col_last += 1;
                                col_first = col_last;
                                break;
                            }

                        case (int)CellSelectors.CellLast:
                            {
                                col_first = col_last;
                                break;
                            }

                        case (int)CellSelectors.CellNextToLast:
                            {
                                col_last -= 1;
                                col_first = col_last;
                                break;
                            }

                        case (int)CellSelectors.CellFirst:
                            {
                                col_last = col_first;
                                break;
                            }

                        case (int)CellSelectors.CellSecond:
                            {
                                col_first += 1;
                                col_last = col_first;
                                break;
                            }

                        case (int)CellSelectors.CellAll:
                            {
                                col_first = firstColumn;
                                col_last = lastColumn;
                                break;
                            }
                    }

                    if (currentColumn == col_first || currentColumn == col_last || (currentColumn > col_first && currentColumn < col_last))
                        if (currElem.borderColorIndex != FPColorIndex.BGNone)
                            formatHasBorder = true;
                }
            }
            return formatHasBorder;
        }


        /// <summary>
        /// Draws or clears the inner vertical and horizontal lines of a rectangle; an empty
        /// rectangle is ignored, and each direction is only touched when there are at least two
        /// columns or two rows.
        /// </summary>
        private void SetRangeInsides(int firstRow, int numRows, int firstCol, int numCols, int color)
        {

            if (numRows < 1 || numCols < 1)
                return;

            Range r = App.get_Range(App.Cells[firstRow, firstCol], App.Cells[firstRow + numRows - 1, firstCol + numCols - 1]);

            if (numCols > 1)
            {
                // 0 and xlLineStyleNone both mean no line; any other value is drawn as a thin
                // continuous line with that color index.
                if (color == 0 || (decimal)color == (decimal)Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone)
                {
                    r.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlLineStyleNone;
                }
                else
                {
                    r.Borders[XlBordersIndex.xlInsideVertical].LineStyle = XlLineStyle.xlContinuous;
                    r.Borders[XlBordersIndex.xlInsideVertical].Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
                    r.Borders[XlBordersIndex.xlInsideVertical].ColorIndex = color;
                }
            }

            if (numRows > 1)
            {
                if (color == 0 || (decimal)color == (decimal)Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone)
                {
                    r.Borders[XlBordersIndex.xlInsideHorizontal].LineStyle = XlLineStyle.xlLineStyleNone;
                }
                else
                {
                    r.Borders[XlBordersIndex.xlInsideHorizontal].LineStyle = XlLineStyle.xlContinuous;
                    r.Borders[XlBordersIndex.xlInsideHorizontal].Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
                    r.Borders[XlBordersIndex.xlInsideHorizontal].ColorIndex = color;
                }
            }
        }
        #endregion

        #region paste formula without formatting

        /// <summary>
        /// paste formula without any formatting
        /// </summary>
        internal void PasteFormula()
        {
            // Stops when Common.FpcUnprotectSheet returns true for the active sheet.
            if (Common.FpcUnprotectSheet((Worksheet)App.ActiveSheet))
                return;

            App.ScreenUpdating = false;

            try
            {
                #region multiple selected ranges
                // For a multi-area selection each area is selected and pasted on its own, and the
                // full selection is reselected after each paste so the next area comes from the
                // same set.
                if (((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Count > 1)
                {
                    Range target = ((Microsoft.Office.Interop.Excel.Range)App.Selection); // work area/selection
                    foreach (Range area in ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas)
                    {
                        area.Select();
                        ((Microsoft.Office.Interop.Excel.Range)App.Selection).PasteSpecial(XlPasteType.xlPasteFormulas, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                        target.Select();
                    }
                }
                #endregion
                #region single range
                else
                {
                    ((Microsoft.Office.Interop.Excel.Range)App.Selection).PasteSpecial(XlPasteType.xlPasteFormulas, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                }
                #endregion

            }
            catch
            {
                // Any failure during the paste is reported as a missing copy.
                MessageBox.Show("You need to do a COPY before you can PASTE.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            App.ScreenUpdating = true;
        }
        #endregion

        #region lock unlock cells
        /// <summary>
        /// Performs a clean up of distantly scattered cell unlocking by
        /// sparsing through the current model to ensure all cell locks are null
        /// except for outputs and FutureYear inputs
        /// </summary>
        internal void SetCellLocks()
        {
            // Resets locks on every sheet flagged "O": the whole used range is locked, the future
            // columns of a row are unlocked when its first future cell carries the BorderMinor
            // outline (the border of the future-years state whose block is unlocked), and cells
            // without fill from the first history column onward are unlocked. Each sheet returns
            // to its earlier protection state and the starting sheet is reactivated.
            bool dummy = false;
            if (!Common.FpcColumnMap(App))
                return;

            App.ScreenUpdating = false;

            Worksheet currWorksheet = (Worksheet)App.ActiveSheet;
            // Column positions come from the map made for the active sheet and are used for every
            // flagged sheet.
            int first = Globals.GFirstHistoryColumn;
            var progressForm = new FrmProgressBar { Title = "Set Cell Locks" };
            progressForm.ShowForm();

            try
            {
                foreach (Worksheet modelSheet in App.ActiveWorkbook.Worksheets)
                {

                    if (Common.FpcIsSheetFlagged(modelSheet, "O"))
                    {
                        int first_row, last_row;
                        int last;

                        progressForm.MsgText = string.Format("Adjusting cell locks in {0}", modelSheet.Name);
                        // wasProtected records the sheet's prior state; the finally block hands it
                        // back to FpcProtectSheet even if locking fails.
                        bool wasProtected = Common.FpcUnprotectSheet(modelSheet, develtest: false);

                        try
                        {
                            // Locking the whole used range first means only the cells unlocked
                            // below stay editable; the scanned rows are the used range's rows.
                            modelSheet.UsedRange.Locked = true;
                            first_row = modelSheet.UsedRange.Row;
                            last_row = first_row + modelSheet.UsedRange.Rows.Count - 1;

                            progressForm.Min = first_row;
                            progressForm.Max = last_row;

                            for (int thisRow = first_row; thisRow <= last_row; thisRow++)
                            {
                                progressForm.Progress = thisRow;

                                // dummy only receives the ref flag from FpcCellOutline; the
                                // returned value alone decides.
                                var cellOutline = Common.FpcCellOutline(app: App, row: thisRow, col: Globals.GFirstFutureColumn,
                                     hasCellOutline: ref dummy, sh: modelSheet);
                                if ((decimal)cellOutline == (decimal)FPColorIndex.BorderMinor)
                                {
                                    modelSheet.get_Range(modelSheet.Cells[thisRow, Globals.GFirstFutureColumn], modelSheet.Cells[thisRow, Globals.GLastFutureColumn]).Locked = false;
                                    // In those rows the unfilled-cell scan stops at the current
                                    // year, since the future columns are already unlocked.
                                    last = Globals.GCurrentYearColumn;
                                }
                                else
                                    last = Globals.GLastFutureColumn;

                                for (int currColumn = first; currColumn <= last; currColumn++)
                                {
                                    // A ColorIndex equal to the xlLineStyleNone number, which is
                                    // also Excel's no-fill index, means no fill; such cells are
                                    // unlocked and filled cells stay locked.
                                    if (Convert.ToInt32(((Range)modelSheet.Cells[thisRow, currColumn]).Interior.ColorIndex) == (int)XlLineStyle.xlLineStyleNone)
                                        ((Range)modelSheet.Cells[thisRow, currColumn]).Locked = false;
                                }
                            }
                        }
                        finally
                        {
                            Common.FpcProtectSheet(modelSheet, wasProtected);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit: closes progress, reactivates the starting sheet and restores
                // screen updates.
                progressForm.Close();
                currWorksheet.Activate();
                App.ScreenUpdating = true;
            }
        }


        #endregion

        #region legacy utilities

        /// <summary>
        /// The call in application is done with an empty array so that it can adapt
        /// to different scenarios without requiring coding effort
        /// 
        /// </summary>
        internal void GetColumnAssignments(ref int[] a)
        {
            // Fills a caller's array with column positions: 0 first history, 1 last history, 2
            // current year, 3 first future, 4 last future, and when input columns exist 5 and 6
            // for first and last input. Returns without writing when the array has fewer than five
            // slots, is not zero-based or is not Int32[], or when column mapping fails.
            if (a.GetLowerBound(0) != 0)
                return;

            if (a.GetUpperBound(0) < 4)
                return;

            System.Type arrayType = a.GetType();
            string arrayTypeName = arrayType.Name;
            int typeNameComparison = string.Compare(arrayTypeName, "Int32[]", true);
            if (typeNameComparison != 0)
                return;

            // caution these variables come from FpcColumnMap
            if (!Common.FpcColumnMap(App))
                return;

            a[0] = Globals.GFirstHistoryColumn;
            a[1] = Globals.GLastHistoryColumn;
            a[2] = Globals.GCurrentYearColumn;
            a[3] = Globals.GFirstFutureColumn;
            a[4] = Globals.GLastFutureColumn;

            // With input columns present the array needs seven slots;
            // GetColumnAssignmentsArraySize reports that count and is meant to be called first.
            if (Globals.GFirstInputColumn <= 0)
                return;

            a[5] = Globals.GFirstInputColumn;
            a[6] = Globals.GLastInputColumn;

        }

        /// <summary>
        /// Call this function before the function 'GetColumnAssignments' above so that
        /// the application knows how many slots to allocate for dynamic array.
        /// You could just allocate a static array with lets say 10 but considering
        /// that you need to pass it on several functions, passing oversized arrays
        /// might eventually be bad
        /// </summary>
        internal int GetColumnAssignmentsArraySize()
        {
            // Returns 7 when the column map succeeds and input columns exist, otherwise 5,
            // including when mapping fails.
            int arraySize = 5;

            if (!Common.FpcColumnMap(App))
                return arraySize;

            if (Globals.GFirstInputColumn > 0)
                arraySize = 7;

            return arraySize;

        }

        /// <summary>
        /// Turns typed values in the selection into formulas by putting = in front. Blank cells,
        /// formulas and text already starting with = are left alone. Example: text A1+B1 becomes
        /// =A1+B1 and the number 5 becomes =5.
        /// </summary>
        internal void PrependEqualitySymbol()
        {
            // Stops when Common.FpcUnprotectSheet returns true for the active sheet.
            if (Common.FpcUnprotectSheet((Worksheet)App.ActiveSheet))
                return;

            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;
            try
            {
                int n = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Count;
                Range[] selected = new Range[n];
                for (int i = 0; i < n; i++)
                {
                    selected[i] = ((Microsoft.Office.Interop.Excel.Range)App.Selection).Areas.Item[i + 1];
                }

                App.ScreenUpdating = false;
                for (int i = 0; i < n; i++)
                {
                    Range r = selected[i];
                    // Iterating a Range visits each of its cells.
                    foreach (Range cell in r)
                    {
                        // The value is read as text through Convert.ToString, so numbers are
                        // prefixed in that converted form.
                        string cellContent = Convert.ToString((object)(cell).get_Value(Missing.Value));
                        if (string.IsNullOrEmpty(cellContent))
                            continue;

                        if (Convert.ToBoolean((cell).HasFormula))
                        {
                            continue;
                        }
                        else if (!string.IsNullOrEmpty(cellContent) && cellContent[0] == '=')
                        {
                            continue;
                        }
                        else
                        {
                            try
                            {
                                // set_Value throws for text Excel cannot take as a formula; the
                                // exception is swallowed and the cell keeps its value.
                                cell.set_Value(Missing.Value, "=" + cellContent);
                            }
                            catch
                            {
                            }

                        }
                    }
                }
            }
            finally
            {
                App.Calculation = XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// One converted cell for the report: where it is, a HYPERLINK formula back to it, and the
        /// formula and displayed value before and after.
        /// </summary>
        private struct LegacyFunctionConversionLog
        {
            public string CellHyperlink { get; set; }
            public string LegacyWorksheetName { get; set; }
            public string CellAddress { get; set; }
            public string LegacyFormula { get; set; }
            public string NativeFormula { get; set; }
            public string LegacyValue { get; set; }
            public string NativeValue { get; set; }
        }

        /// <summary>
        /// Rewrites the four legacy worksheet functions FP_RATE, FP_FACTOR, FP_SALINCR and
        /// FP_IFERROR in every formula of the active workbook as native IFERROR expressions, then
        /// writes a report workbook. Sheets are scanned column by column up to the last used cell,
        /// with a cancellable progress bar per column. Calculation is manual during the run and set
        /// back to automatic on every exit.
        /// </summary>
        internal void ReplaceLegacyFunctionsWithNativeExcel()
        {
            var progressForm = new FrmProgressBar();
            var currentActiveTab = (Worksheet)App.ActiveWorkbook.ActiveSheet;
            List<LegacyFunctionConversionLog> conversionLog = new List<LegacyFunctionConversionLog>();
            // Full path of the workbook, placed inside each report hyperlink so the link opens
            // this file.
            string legacyFilePath = Path.Combine(App.ActiveWorkbook.Path, App.ActiveWorkbook.Name);

            try
            {
                App.ScreenUpdating = false;
                App.Calculation = XlCalculation.xlCalculationManual;
                progressForm.Title = "Replace Legacy Formulas";

                progressForm.ShowForm();

                int colMax = 1;
                int rowMax = 1;
                int conversionCount = 0;

                foreach (Worksheet worksheet in App.ActiveWorkbook.Worksheets)
                {
                    // Common.FpcRetrieveLastCell bounds the scan of each sheet; rows and columns
                    // always start at 1.
                    Range lastUsedCell = Common.FpcRetrieveLastCell(worksheet);
                    rowMax = lastUsedCell.Row;
                    colMax = lastUsedCell.Column;

                    progressForm.MsgText = $"Converting legacy formulas to native Excel version on Worksheet [{worksheet.Name}]";
                    progressForm.Min = 1;
                    progressForm.Max = colMax;

                    for (int col = 1; col <= colMax; col++)
                    {
                        progressForm.Progress = col;
                        // Cancelling leaves cells already rewritten in place, recalculates,
                        // restores settings, reselects the starting sheet and returns without a
                        // report.
                        if (progressForm.Cancelled)
                        {
                            System.Windows.Forms.MessageBox.Show("You canceled this operation, and the model is only partially changed. " + "\r\n" + "It's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            progressForm.Close();
                            App.Calculate();
                            App.Calculation = XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            currentActiveTab?.Select(Type.Missing);
                            return;
                        }

                        for (int row = 1; row <= rowMax; row++)
                        {
                             var cell = worksheet.Cells[row, col];

                            string legacyFunctionName = null;
                            int legacyFunctionIdx = -1;

                            if (!cell.HasFormula)
                                continue;

                            // The original formula and value are kept for the report before any
                            // rewrite.
                            string cellFormula = Convert.ToString((object)cell.Formula), initialCellFormula = cellFormula, initialCellValue = Convert.ToString((object)cell.Value);
                            bool replacementPerformedInCurrentCell = false;
                            // Each pass rewrites one call; the loop ends when no legacy name is
                            // left. Nested calls work because the inner call survives inside the
                            // outer call's parameters. Example: =FP_RATE(FP_FACTOR(A1,B1),C1)
                            // first becomes =IFERROR(((FP_FACTOR(A1,B1))/(C1))-1, "") and the next
                            // pass rewrites the inner FP_FACTOR.
                            while (LegacyFunctionDetected(cellFormula, out legacyFunctionName, out legacyFunctionIdx))
                            {
                                // The count is per rewritten call, so the example above adds 2 for
                                // one cell.
                                conversionCount++;
                                replacementPerformedInCurrentCell = true;

                                // The opening parenthesis is searched from the name's position;
                                // its matching close bounds the call.
                                var startIndexOfLegacyFunction = cellFormula.IndexOf("(", legacyFunctionIdx);
                                var endIndexOfLegacyFunction = FindIndexOfFormulaClosingParentheses(cellFormula, startIndexOfLegacyFunction);

                                ExtractParametersFromLegacyFormula(cellFormula, legacyFunctionName, startIndexOfLegacyFunction,
                                    endIndexOfLegacyFunction, out var firstParameter, out var secondParameter, out var thirdParameter, out var fourthParameter, out var fifthParameter);

                                cellFormula = ConvertLegacyFormulaToNativeExcel(cellFormula, legacyFunctionName, legacyFunctionIdx,
                                    endIndexOfLegacyFunction, firstParameter, secondParameter, thirdParameter, fourthParameter, fifthParameter);
                            }

                            if (replacementPerformedInCurrentCell)
                            {
                                // Only cells actually changed are written back and logged; the new
                                // value is read after the write.
                                cell.Formula = cellFormula;
                                conversionLog.Add(new LegacyFunctionConversionLog
                                {
                                    CellHyperlink = "=HYPERLINK(\"[" + legacyFilePath + "]" + worksheet.Name + "!" + cell.Address[1, 1].ToString() + "\"" + ", \"Show me\")",
                                    LegacyWorksheetName = worksheet.Name,
                                    CellAddress = cell.Address[1, 1].ToString(),
                                    LegacyFormula = initialCellFormula,
                                    NativeFormula = cellFormula,
                                    LegacyValue = initialCellValue,
                                    NativeValue = Convert.ToString((object)cell.Value)
                                });
                            }
                        }
                    }
                }

                progressForm.Close();
                // The report is built only after a full, uncancelled run.
                PersistLegacyFormulaErrorLog(conversionLog, App.ActiveWorkbook.Name, conversionCount);
                MessageBox.Show($"{conversionCount} legacy formulas were successfully converted", "Conversion Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                progressForm.Close();
                App.Calculation = XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Replaces the text from the legacy name through its closing parenthesis with the native
        /// expression, keeping what comes before and after. Example: =FP_RATE(B2,A2)+1 with the
        /// name at index 1 and the closing parenthesis at 14 keeps = and +1 and becomes
        /// =IFERROR(((B2)/(A2))-1, "")+1.
        /// </summary>
        private string ConvertLegacyFormulaToNativeExcel(string cellFormula, string legacyFunction, int startIndexOfLegacyFunction,
            int endIndexOfLegacyFunction, string firstParameter, string secondParameter, string thirdParameter, string fourthParameter,
            string fifthParameter)
        {
            string replacementFunction = null;

            var formulaBeforeReplacedUnit = cellFormula.Substring(0, startIndexOfLegacyFunction);
            var startIndexOfContentAfterReplacedUnit = endIndexOfLegacyFunction + 1;
            var lengthOfReplacementContent = cellFormula.Length - endIndexOfLegacyFunction - 1;
            var formulaAfterReplacedUnit = cellFormula.Substring(startIndexOfContentAfterReplacedUnit, lengthOfReplacementContent);
            // When the optional fallback parameter is absent, errors show an empty string.
            string replacementValueIfErr = "\"\"";

            // The switch covers the four lowercase names LegacyFunctionDetected can return,
            // compared in upper case.
            switch (legacyFunction.ToUpper())
            {
                // FP_RATE(a, b, fallback) becomes a/b minus 1 and FP_FACTOR the plain ratio; every
                // parameter is wrapped in parentheses so operators inside it keep their meaning.
                case "FP_RATE":
                    replacementValueIfErr = (thirdParameter == null) ? "\"\"" : thirdParameter;
                    replacementFunction = $"IFERROR((({firstParameter})/({secondParameter}))-1, {replacementValueIfErr})";
                    break;
                case "FP_FACTOR":
                    replacementValueIfErr = (thirdParameter == null) ? "\"\"" : thirdParameter;
                    replacementFunction = $"IFERROR((({firstParameter})/({secondParameter})), {replacementValueIfErr})";
                    break;
                // FP_SALINCR(a, b, c, d, fallback) becomes (b/a)*(d/c) minus 1. Example:
                // FP_SALINCR(A1,B1,C1,D1) gives IFERROR((((B1)/(A1))*((D1)/(C1)))-1, "").
                case "FP_SALINCR":
                    replacementValueIfErr = (fifthParameter == null) ? "\"\"" : fifthParameter;
                    replacementFunction = $"IFERROR(((({secondParameter})/({firstParameter}))*(({fourthParameter})/({thirdParameter})))-1, {replacementValueIfErr})";
                    break;
                case "FP_IFERROR":
                    replacementFunction = $"IFERROR(({firstParameter}), {secondParameter})";
                    break;
            }

            return formulaBeforeReplacedUnit + replacementFunction + formulaAfterReplacedUnit;
        }

        /// <summary>
        /// Splits the argument list between the call's parentheses at top-level commas and returns
        /// up to five trimmed parameters; missing ones stay null and extras are dropped. A nested
        /// call is skipped as a whole, so its commas do not split. Example: FP_RATE(SUM(A1,A2), B1)
        /// gives SUM(A1,A2) and B1.
        /// </summary>
        private void ExtractParametersFromLegacyFormula(string cellFormula, string legacyFunctionName, int openingParenIndex, int closingParenIndex, out string firstParameter, out string secondParameter,
            out string thirdParameter, out string fourthParameter, out string fifthParameter)
        {
            firstParameter = null;
            secondParameter = null;
            thirdParameter = null;
            fourthParameter = null;
            fifthParameter = null;

            var separnatedParameters = new List<string>();
            int lastParamStartIndex = openingParenIndex + 1;

            for (int i = openingParenIndex + 1; i < cellFormula.Length; i++)
            {
                var isOpenParens = cellFormula[i].Equals('(');
                if (isOpenParens)
                {
                    // Jumps to the nested call's closing parenthesis; the loop increment then
                    // moves past it.
                    i = FindIndexOfFormulaClosingParentheses(cellFormula, i);
                    continue;
                }

                if (cellFormula[i].Equals(','))
                {
                    separnatedParameters.Add(cellFormula.Substring(lastParamStartIndex, i - lastParamStartIndex));
                    lastParamStartIndex = i + 1;
                }
                else if (i == closingParenIndex)
                {
                    // The text before the closing parenthesis is the last parameter, so even an
                    // empty argument list yields one empty parameter.
                    separnatedParameters.Add(cellFormula.Substring(lastParamStartIndex, i - lastParamStartIndex));
                    break;
                }
            }

            for (int i = 0; i < separnatedParameters.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        firstParameter = separnatedParameters[i].Trim();
                        break;
                    case 1:
                        secondParameter = separnatedParameters[i].Trim();
                        break;
                    case 2:
                        thirdParameter = separnatedParameters[i].Trim();
                        break;
                    case 3:
                        fourthParameter = separnatedParameters[i].Trim();
                        break;
                    case 4:
                        fifthParameter = separnatedParameters[i].Trim();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the index of the parenthesis that closes the one at openingParensIndex, or -1
        /// when it is never closed. A stack pairs each ')' with the latest unmatched '('. Example:
        /// in (a(b)c) from 0 the ')' at 4 closes 2 and the one at 6 closes 0, so 6 is returned. The
        /// character at openingParensIndex must be '(' for any result other than -1.
        /// </summary>
        private int FindIndexOfFormulaClosingParentheses(string formula, int openingParensIndex)
        {
            var parensIndices = new Stack<int>();
            var isFormulaClosingParens = false;
            for (int i = openingParensIndex; i < formula.Length; i++)
            {
                switch (formula[i])
                {
                    case '(':
                        parensIndices.Push(i);
                        isFormulaClosingParens = false;
                        break;
                    case ')':
                        var poppedOpeningParensIndex = parensIndices.Count > 0 ? parensIndices.Pop() : -1;
                        isFormulaClosingParens = (poppedOpeningParensIndex == openingParensIndex);
                        break;
                    default:
                        isFormulaClosingParens = false;
                        break;
                }

                if (isFormulaClosingParens)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Finds a legacy name anywhere in the formula text, ignoring case, trying the four names
        /// in fixed list order; the index is that name's first occurrence. A later name in the list
        /// is reported only when no earlier one occurs, whatever their positions.
        /// </summary>
        private bool LegacyFunctionDetected(string cellFormula, out string legacyFunction, out int legacyFunctionIndex)
        {
            var legacyFunctionNames = new string[] { "fp_rate", "fp_factor", "fp_salincr", "fp_iferror" };
            bool functionDetected = false;
            legacyFunction = null;
            legacyFunctionIndex = -1;

             for (int i = 0; i < legacyFunctionNames.Length; i++)
            {
                var functionIndex = cellFormula.IndexOf(legacyFunctionNames[i], StringComparison.OrdinalIgnoreCase);
                if (functionIndex >= 0)
                {
                    legacyFunction = legacyFunctionNames[i];
                    legacyFunctionIndex = functionIndex;
                    functionDetected = true;
                    break;
                }
            }

            return functionDetected;
        }

        /// <summary>
        /// Writes the conversion report into a new workbook: a Detail sheet with the source
        /// workbook name, the conversion count and a legend in rows 1 to 3, headers in row 5 and
        /// one row per converted cell from row 6, sorted by sheet name ignoring case. Rows whose
        /// legacy and native values differ are shown bold on the violet fill.
        /// </summary>
        private void PersistLegacyFormulaErrorLog(List<LegacyFunctionConversionLog> conversionLog, string legacyWorkbookName, int conversionCount)
        {
            conversionLog.Sort((x, y) => string.Compare(x.LegacyWorksheetName, y.LegacyWorksheetName, true));
            Workbook newWorkbook = App.Workbooks.Add();
            newWorkbook.Activate();
            // A sheet is added at the end and named Detail, then the workbook's first sheet is
            // deleted; a new workbook with one sheet is left with only Detail.
            Worksheet firstWorksheet = (Worksheet)newWorkbook.Worksheets.Add(After: newWorkbook.Worksheets[newWorkbook.Worksheets.Count]);
            newWorkbook.Worksheets[newWorkbook.Worksheets.Count].Name = "Detail";
            firstWorksheet.Select(Type.Missing);
            ((Worksheet)newWorkbook.Worksheets[1]).Delete();

            var progressForm = new FrmProgressBar();
            progressForm.Title = "Generate Conversion Report Log";
            progressForm.ShowForm();
            progressForm.MsgText = "Generating the conversion report log";
            progressForm.Min = 1;
            progressForm.Max = conversionLog.Count;

            firstWorksheet.Cells[1, 1].Value = $"Legacy workbook: {legacyWorkbookName}";
            firstWorksheet.Cells[2, 1].Value = $"Formula Conversion Count: {conversionCount}";
            firstWorksheet.Cells[3, 1].Interior.Color = FPColor.BGMedViolet;
            firstWorksheet.Cells[3, 2].Value = $"denotes a difference in value between the legacy and native functions, which should be reviewed.";

            var dataRowInit = 5;
            firstWorksheet.Cells[dataRowInit, 1].Value = "Worksheet";
            firstWorksheet.Cells[dataRowInit, 2].Value = "Cell Address";
            firstWorksheet.Cells[dataRowInit, 3].Value = "Link to Cell";
            firstWorksheet.Cells[dataRowInit, 4].Value = "Legacy Formula";
            firstWorksheet.Cells[dataRowInit, 5].Value = "Native Formula";
            firstWorksheet.Cells[dataRowInit, 6].Value = "Legacy Value";
            firstWorksheet.Cells[dataRowInit, 7].Value = "Native Value";

            dataRowInit++;
            for (int i = dataRowInit; i < conversionLog.Count + dataRowInit; i++)
            {
                progressForm.Progress = i - dataRowInit + 2;
                if (progressForm.Cancelled)
                {
                    System.Windows.Forms.MessageBox.Show("You canceled this operation, and the model is only partially changed. " + "\r\n" + "It's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    progressForm.Close();
                    firstWorksheet?.Select(Type.Missing);
                    return;
                }

                var legacyValue = conversionLog[i - dataRowInit].LegacyValue;
                var nativeValue = conversionLog[i - dataRowInit].NativeValue;

                double doubleValue;
                // Numeric values are written as IFERROR(ROUND(v, 5), "v") formulas so both columns
                // compare at five decimals. Example: 0.1234567 and 0.1234571 both round to 0.12346
                // and are not highlighted.
                if (double.TryParse(conversionLog[i - dataRowInit].LegacyValue, out doubleValue))
                    legacyValue = $"=IFERROR(ROUND({doubleValue}, 5), \"{conversionLog[i - dataRowInit].LegacyValue}\")";
                if (double.TryParse(conversionLog[i - dataRowInit].NativeValue, out doubleValue))
                    nativeValue = $"=IFERROR(ROUND({doubleValue}, 5), \"{conversionLog[i - dataRowInit].NativeValue}\")";

                firstWorksheet.Cells[i, 1].Value = conversionLog[i - dataRowInit].LegacyWorksheetName;
                firstWorksheet.Cells[i, 2].Value = conversionLog[i - dataRowInit].CellAddress;
                firstWorksheet.Cells[i, 3].Value = conversionLog[i - dataRowInit].CellHyperlink;
                // A leading apostrophe stores the formulas as text so they are shown rather than
                // evaluated.
                firstWorksheet.Cells[i, 4].Value = "'" + conversionLog[i - dataRowInit].LegacyFormula;
                firstWorksheet.Cells[i, 5].Value = "'" + conversionLog[i - dataRowInit].NativeFormula;
                firstWorksheet.Cells[i, 6].Value = legacyValue;
                firstWorksheet.Cells[i, 7].Value = nativeValue;
            }

            // One conditional format over all data rows compares columns 6 and 7; its formula is
            // written for the first data row with absolute columns and a relative row, so each row
            // compares its own two values.
            if (conversionLog.Count > 0)
            {
                // note: change this as data columns grow
                var lastLogRow = dataRowInit + conversionLog.Count - 1;
                var legacyValColName = Common.FpcColumnString(6);
                var nativeValColName = Common.FpcColumnString(7);
                var formatConditions = firstWorksheet.get_Range(firstWorksheet.Cells[dataRowInit, 1], firstWorksheet.Cells[lastLogRow, 7]).FormatConditions;
                var newCondition = (FormatCondition)formatConditions.Add(XlFormatConditionType.xlExpression, Operator: XlFormatConditionOperator.xlNotEqual, Formula1: $"=${legacyValColName}{dataRowInit}<>${nativeValColName}{dataRowInit}");
                newCondition.Font.Bold = true;
                newCondition.Interior.Color = FPColor.BGMedViolet;
            }

            progressForm.Close();
        }

        /// <summary>
        /// Swaps every form-control spin button on each sheet for an ActiveX spin button at the
        /// same position and size, carrying over linked cell, minimum, maximum and step, then
        /// deletes the original. Sheets without spinners are left untouched, and each changed sheet
        /// returns to its earlier protection state.
        /// </summary>
        internal void ReplaceFormControlsWithActiveX()
        {
            App.ScreenUpdating = false;
            foreach (Worksheet worksheet in App.ActiveWorkbook.Worksheets)
            {
                List<Shape> spinners = Common.FpcRetrieveAllFormControlObjectsOfType(worksheet, XlFormControl.xlSpinner);
                if (spinners.Count == 0)
                    continue;

                bool wasProtected = Common.FpcUnprotectSheet(worksheet);
                foreach (Shape spinner in spinners)
                {
                    // Forms.SpinButton.1 is the ActiveX spin button class; Link and DisplayAsIcon
                    // are false and the icon and file arguments are left missing.
                    OLEObject spinButton = ((OLEObjects)worksheet.OLEObjects(Type.Missing)).Add("Forms.SpinButton.1", Type.Missing, false, false,
                        Type.Missing, Type.Missing, Type.Missing, spinner.Left, spinner.Top, spinner.Width, spinner.Height);
                    spinButton.LinkedCell = spinner.ControlFormat.LinkedCell;
                    spinButton.Object.Min = spinner.ControlFormat.Min;
                    spinButton.Object.Max = spinner.ControlFormat.Max;
                    spinButton.Object.SmallChange = spinner.ControlFormat.SmallChange;
                    spinner.Delete();
                }
                Common.FpcProtectSheet(worksheet, wasProtected);
            }
            App.ScreenUpdating = true;
        }
        #endregion

        #region format types

        /// <summary>
        /// One step of the font stepper: the point size to test and apply.
        /// </summary>
        private struct fmtFontBlock
        {
            public FPFontSize fontSize;

            public fmtFontBlock(FPFontSize fontSize)
            {
                this.fontSize = fontSize;
            }
        }

        /// <summary>
        /// One piece of a format state: which columns of the selection it touches, the fill index
        /// and RGB fill, the border color index, the lock, and whether it takes part in matching.
        /// </summary>
        private struct fmtBlock
        {
            public CellSelectors selectedCells;
            public FPColorIndex backgroundColorIndex;
            public FPColor backgroundColor;
            public FPColorIndex borderColorIndex;
            public LockSetting locked;
            public ComparisonSetting compared;

            public fmtBlock(CellSelectors s, FPColorIndex bg, FPColor bgc, FPColorIndex bdr, LockSetting l, ComparisonSetting c)
            {
                selectedCells = s;
                backgroundColorIndex = bg;
                backgroundColor = bgc;
                borderColorIndex = bdr;
                locked = l;
                compared = c;
            }
        }

        /// <summary>
        /// A column range for RangeSelect: first column and width.
        /// </summary>
        private struct selRange
        {
            public int startCol;
            public int numCols;

            public selRange(int s, int n)
            {
                startCol = s;
                numCols = n;
            }
        }

        /// <summary>
        /// Selector values are only compared, never used as column numbers; SetFormat,
        /// DoesFormatBlockMatch and NeighborRowCellsFormatHasBorder each translate them into
        /// concrete columns.
        /// </summary>
        private enum CellSelectors
        {
            CellAll = 0,
            CellLast = 99,
            CellNextToLast = 98,
            CellAfterLast = 100,
            CellFirst = 1,
            CellSecond = 2,
        }

        /// <summary>
        /// CompOff blocks are applied with their state but ignored when deciding which state an
        /// area already shows.
        /// </summary>
        private enum ComparisonSetting
        {
            CompOff = 0,
            CompOn = 1,
        }

        /// <summary>
        /// RGB values written to Interior.Color; 0 (BGNone) means no RGB value is written, leaving
        /// only the palette index.
        /// </summary>
        private enum FPColor
        {
            BGNone = 0,
            BGGray = 15395562,
            BGPaleYellow = 13434879,
            BGLightYellow = 10092543,
            BGMedViolet = 16758747,
            BGInputViolet = 16763364,
            BGLegacyLightViolet = 16768494,
            BGLightViolet = 15523812,
        }

        /// <summary>
        /// Excel palette indexes used for fills and borders. BGNone and BorderNone equal the
        /// xlLineStyleNone number, which lets a borderless block match a normalised outline;
        /// BGMedViolet and BGLightViolet share one value and so compare equal.
        /// </summary>
        public enum FPColorIndex
        {
            BGNone = -4142,
            BGGray = 52,
            BGPaleYellow = 19,
            BGLightYellow = 36,
            BGMedViolet = 24,
            BGLegacyLightViolet = 2,
            BGLightViolet = 24,
            BorderBlack = 1,
            BorderLightViolet = 39,
            BorderMinor = 48,
            BorderSpinner = 53,
            BorderNone = -4142,
        }

        /// <summary>
        /// Values are the point sizes written to Font.Size.
        /// </summary>
        private enum FPFontSize
        {
            FontSize8 = 8,
            FontSize9 = 9,
            FontSize10 = 10,
        }

        /// <summary>
        /// LockOn writes Locked true, LockOff false.
        /// </summary>
        private enum LockSetting
        {
            LockOff = 0,
            LockOn = 1,
        }

        #endregion
    }
}
