using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Reflection;

namespace WELRERIO.FuturePerfect.Mcro.Core {
    /// <summary>
    /// Static helpers shared across the add-in: sheet flags, named-range column lookup, border
    /// colour tests, prompts, string encodings and time zone conversion. Every Excel call goes
    /// through the interop objects the caller passes in.
    /// </summary>
    internal static class Common {
        /// <summary>
        /// Separator for FpcAscEncode and FpcAscDecode. Encoded elements are decimal digits only,
        /// so a letter can never be read as part of a number.
        /// </summary>
        private const string EncodeDelimiter = "O";
        /// <summary>
        /// GetTimeZoneInformation returns 2 while the system is in daylight saving time, 1 in
        /// standard time and 0 when the zone has no daylight rules.
        /// </summary>
        private const int TimeZoneIdDaylight = 2;

        // palette color indexes used when comparing border colors
        private const int ColorIndexBlack = 1;
        /// <summary>
        /// FpcRetrieveDarkerColor ranks these from darkest down: black, brown, gray, lavender.
        /// </summary>
        private const int ColorIndexBrown = 53;
        private const int ColorIndexGray = 48;
        private const int ColorIndexLavender = 39;

        //
        // Obsolete Sheet Protection routines
        // These changes are made to allow the new, more complete, design mode to have
        // its own layout and protection as opposed to the old incomplete design mode
        // Until version 7.0 when the old design mode is completely removed or obsoleted
        // these routines exist for backwards compatibility with the old mode.  In that way
        // if one or the other mode is broken, this code gives the option of pre-7.0 making
        // that mode the sole architect of the sheet protection and formatting
        // this is also done to speed execution, since the older unprotect  and
        // protect operations can be expensive in time
        //
        //
        [DllImport("kernel32.dll", EntryPoint = "GetTimeZoneInformation", CharSet = CharSet.Auto)]
        static extern int GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);
        //
        public static bool FpcUnprotectSheet(Excel.Worksheet sh, bool develtest = false) {
            // Returns the protection state the sheet had on entry. In test mode a protected sheet
            // is left protected and the user is warned, so the result is then true and the sheet
            // is still locked.
            bool isProtected;

            if (develtest) {
                if (sh.ProtectContents) {
                    string msg = "This operation requires sheet(s) to be unprotected.  \r\n\r\n";
                    msg += "Please enter development mode and then re-try the operation.";
                    MessageBox.Show(msg, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    isProtected = sh.ProtectContents;
                } else {
                    isProtected = sh.ProtectContents;
                    sh.Unprotect();
                }
            } else {
                // Outside test mode the prior state is captured before Unprotect, so the returned
                // flag can be passed to FpcProtectSheet to put the sheet back as it was.
                isProtected = sh.ProtectContents;
                sh.Unprotect();
            }

            return isProtected;
        }
        //


        public static void FpcProtectSheet(Excel.Worksheet sh, bool pro) {

            // there is no test for development mode here,
            // since it is assumed if you are calling Unprotect or Protect
            // that you are in design mode already

            if (pro) {
                // UserInterfaceOnly locks the sheet against the user but still lets this code edit
                // it. Excel does not keep that setting when the workbook is reopened, so
                // protection has to be reapplied through here.
                sh.Protect(UserInterfaceOnly: true);// this actual protects and unprotects have to 
                // EnableOutlining only takes effect on a sheet protected with UserInterfaceOnly,
                // so it must come after the Protect call. It lets the user expand and collapse
                // outline groups on the protected sheet.
                sh.EnableOutlining = true;          // be here  so that old versions work as-is
            } else {
                sh.Unprotect();
            }
        }
        //
        public static bool FpcIsSheetFlagged(Excel.Worksheet sh, string flagTest) {
            Excel.Worksheet tmp = sh;
            Excel.Range rng;
            string val;
            bool ok;

            // A null sheet counts as not flagged.
            if (tmp == null) return false;
            rng = tmp.Cells[1, 1];
            val = Convert.ToString((object)rng.Value);
            if (!string.IsNullOrEmpty(val)) {
                try {
                    // The flag is a case-insensitive substring test on A1. A short flag therefore
                    // matches any A1 text that contains it anywhere, e.g. "X" matches "Index".
                    ok = val.IndexOf(flagTest, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (ok) return true; // may be an older format
                } catch {
                }
            }

            return false;
        }


        /// <summary>
        /// If the flag is set in the sheet, this will return the integer value after the flag
        /// For example, if the X flags which columns are keys to read for rows, the X
        /// flag on a different sheet can be 'X100', and you can skip the first 100 rows on that sheet
        /// when scanning the X sheet for key names
        /// </summary>
        /// <param name="sh"></param>
        /// <param name="flagTest"></param>
        /// <returns></returns>
        public static int FpcGetSheetFlagValue(Excel.Worksheet sh,
                                               string flagTest,
                                               int defaultValue = 0,
                                               int home = 0) {
            // Reads the number that follows the flag in A1. With flag "X", default 0 and home 10:
            // "X100" gives 100, "X+3" gives 13, "X-3" gives 7, and "X0", "X6000" or a bare "X"
            // give the default.
            int retVal = 0, index, val, sign = 0;
            string val1 = "", val2, digit;
            bool signIncluded;

            retVal = defaultValue;

            val1 = Convert.ToString((object)sh.Cells[1, 1].Value);

            if (string.IsNullOrEmpty(val1)) return retVal;

            try {
                index = val1.IndexOf(flagTest, StringComparison.OrdinalIgnoreCase);
            } catch {
                index = -1;
            }

            if (index >= 0) {
                // the flag exists  .. get the value.  can be X25 .. only a few digits tho '25'
                val2 = "";
                // Digits are read from the character right after the first character of the match,
                // so this expects a one-character flag such as "X".
                index = index + 1;
                try {
                    // Substring past the end of the text throws. Turning that into a space ends
                    // the scan, which is how the end of the A1 text is handled.
                    digit = val1.Substring(index, 1);
                } catch (System.Exception) {
                    digit = " ";
                }
                signIncluded = false;
                if (digit == "+" || digit == "-") {
                    // there may be a sign .. skip it if so
                    signIncluded = true;
                    sign = 1;
                    if (digit == "-") sign = -1;
                    index++;
                    try {
                        digit = val1.Substring(index, 1);
                    } catch (System.Exception) {
                        digit = " ";
                    }
                }

                int tmp;
                // Collects consecutive decimal digits. Any other character stops the scan, so
                // "X12ab" yields "12".
                while (Int32.TryParse(digit, out tmp) &&
                    Convert.ToInt32(digit) >= 0 &&
                        !(Convert.ToInt32(digit) > 9)) {
                    val2 = val2 + digit;
                    index++;
                    try {
                        digit = val1.Substring(index, 1);
                    } catch {
                        digit = " ";
                    }
                }

                try {
                    // With no digits collected the string is empty and the conversion throws, so
                    // the value becomes 0. A digit run too long for an int also ends up as 0.
                    val = Convert.ToInt32(val2);
                } catch {
                    val = 0;
                }

                // A signed value is an offset from home and has no range check. "X+" with no
                // digits gives home itself.
                if (signIncluded)
                    retVal = home + sign * val;    // relative reference
                else {
                    // An unsigned value is kept only from 1 to 5000; anything else leaves the
                    // default.
                    if (val > 0 && val <= 5000)    // absolute reference
                        retVal = val;
                }
            }

            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="app"></param>
        /// <returns>false if required names are missing</returns>
        public static bool FpcColumnMap(Excel.Application app) {
            // Loads every column position the rest of the add-in reads from Globals. Each global
            // is first reset to its default and overwritten only when the workbook defines the
            // matching name, so a missing name keeps the default.
            Excel.Range rng = null;
            string errStr = "";
            bool status = true;
            string errMsg = "";

            Globals.GFlagsColumn = Globals.GFlagsColumnDflt;
            if (GetName(app, "PrototypeFlagColumn", ref rng, ref errMsg)) Globals.GFlagsColumn = rng.Column;
            // Copied after the flags column is resolved, so the freeze column follows a workbook
            // override.
            Globals.GFreezeFlagColumn = Globals.GFlagsColumn;
            //
            //This is only used in older versions
            Globals.GNameDefColumn = Globals.GNameDefColumnDflt;
            if (GetName(app, "PrototypeNameDefinition", ref rng, ref errMsg)) Globals.GNameDefColumn = rng.Column;
            //
            Globals.GNameStartColumn = Globals.GNameStartColumnDflt;
            Globals.GNameEndColumn = Globals.GNameEndColumnDflt;
            if (GetName(app, "PrototypeNameRange", ref rng, ref errMsg)) {
                Globals.GNameStartColumn = rng.Column;
                Globals.GNameEndColumn = rng.Column + rng.Columns.Count - 1;
            }
            Globals.GOldNameStartColumn = Globals.GOldNameStartColumnDflt;
            Globals.GOldNameEndColumn = Globals.GOldNameEndColumnDflt;
            // This lookup, and those for the input range, MultiCurrentColor and NumBaseCases,
            // collect into errStr. Their absence therefore never appears in the missing-names
            // message below.
            if (GetName(app, "PrototypeNameRangeOld", ref rng, ref errStr)) {
                Globals.GOldNameStartColumn = rng.Column;
                Globals.GOldNameEndColumn = rng.Column + rng.Columns.Count - 1;
            }
            Globals.GNameChartStartColumn = Globals.GNameChartStartColumnDflt;
            Globals.GNameChartEndColumn = Globals.GNameChartEndColumnDflt;
            if (GetName(app, "PrototypeNameRangeChart", ref rng, ref errMsg)) {
                Globals.GNameChartStartColumn = rng.Column;
                Globals.GNameChartEndColumn = rng.Column + rng.Columns.Count - 1;
            }
            Globals.GNameLabelColumn = Globals.GNameLabelColumnDflt;
            if (GetName(app, "PrototypeNameRangeLabel", ref rng, ref errMsg)) Globals.GNameLabelColumn = rng.Column;
            Globals.GNameLegendColumn = Globals.GNameLegendColumnDflt;
            if (GetName(app, "PrototypeNameRangeLegend", ref rng, ref errMsg)) Globals.GNameLegendColumn = rng.Column;

            Globals.GFirstHistoryColumn = Globals.GFirstHistoryColumnDflt;
            Globals.GLastHistoryColumn = Globals.GLastHistoryColumnDflt;
            if (GetName(app, "PrototypeHistoryRange", ref rng, ref errMsg)) {
                // The first and last cells of the named history range are the scroll cells, hence
                // +1 and -2. A range starting at column 3 and 10 columns wide gives history
                // columns 4 to 11.
                Globals.GFirstHistoryColumn = rng.Column + 1;           // offset the scroll_right and scroll_left cells
                Globals.GLastHistoryColumn = rng.Column + rng.Columns.Count - 2;
            }
            // Must follow the history lookup so the freeze start tracks it.
            Globals.GFreezeStartColumn = Globals.GFirstHistoryColumn;
            Globals.GCurrentYearColumn = Globals.GCurrentYearColumnDflt;
            // As with the other scroll-bordered ranges, the current year sits one column right of
            // the range start.
            if (GetName(app, "PrototypeCurrentRange", ref rng, ref errMsg)) Globals.GCurrentYearColumn = rng.Column + 1;
            Globals.GFirstFutureColumn = Globals.GFirstFutureColumnDflt;
            Globals.GLastFutureColumn = Globals.GLastFutureColumnDflt;
            if (GetName(app, "PrototypeFutureRange", ref rng, ref errMsg)) {
                Globals.GFirstFutureColumn = rng.Column + 1;
                Globals.GLastFutureColumn = rng.Column + rng.Columns.Count - 2;
            }
            // Set only after the future range is resolved.
            Globals.GFreezeEndColumn = Globals.GLastFutureColumn;

            Globals.GFirstInputColumn = Globals.GFirstInputColumnDflt;
            Globals.GLastInputColumn = Globals.GLastInputColumnDflt;
            if (GetName(app, "PrototypeInputRange", ref rng, ref errStr)) {
                Globals.GFirstInputColumn = rng.Column;
                Globals.GLastInputColumn = rng.Column + rng.Columns.Count - 1;
            }

            Globals.GMultiCurrentColor = 0;
            // Taken from the named cell's fill colour, not its value.
            if (GetName(app, "MultiCurrentColor", ref rng, ref errStr)) Globals.GMultiCurrentColor = Convert.ToInt32(rng.Interior.Color);

            Globals.GNumBaseCases = Globals.GNumBaseCasesDflt;
            // An empty named cell converts to 0.
            if (GetName(app, "NumBaseCases", ref rng, ref errStr)) Globals.GNumBaseCases = Convert.ToInt32(rng.Value);

            Globals.GUpperLeftRow = Globals.GUpperLeftRowDflt;
            Globals.GUpperLeftColumn = Globals.GUpperLeftColumnDflt;
            if (GetName(app, "PrototypeScrollCorner", ref rng, ref errMsg)) {
                Globals.GUpperLeftRow = rng.Row;
                Globals.GUpperLeftColumn = rng.Column;
            }

            Globals.GPaneRow = Globals.GPaneRowDflt;
            Globals.GPaneColumn = Globals.GPaneColumnDflt;
            if (GetName(app, "PrototypeFreezeCorner", ref rng, ref errMsg)) {
                Globals.GPaneRow = rng.Row;
                Globals.GPaneColumn = rng.Column;
            }

            // 
            // not sure how good this idea is ... will probably 
            // decide to just let the code break if things aren't defined
            //
            if (!string.IsNullOrEmpty(errMsg)) {
                // The warning and the false return apply only from product version 7.02. Older
                // models get true even when required names are missing.
                if (Convert.ToDouble(Globals.GProductVersion) >= 7.02) {
                    errStr = @"Your model is missing range name definitions for the following required names: ";
                    MessageBox.Show(errStr + "\r\n" + errMsg, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    status = false;
                }
            }

            return status;
        }

        /// <summary> We keep track of the cell(s) name definition errors, so we can return to caller 
        /// </summary>
        private static bool GetName(
            Excel.Application app,
            string name,
            ref Excel.Range nameRange,
            ref string errStr) {
            // Looks up a name in the active workbook. On failure nameRange is left unchanged and
            // the name plus a line break is appended to errStr; a null errStr skips the
            // collection.
            bool okRval = true;

            try {
                nameRange = app.ActiveWorkbook.Names._Default(name).RefersToRange;
            } catch {
                okRval = false;
            }
            if (okRval) return true;
            if (errStr != null) errStr = errStr + name + "\r\n";
            return false;
        }

        /// <summary>
        /// Sets the global index for a range column, and if it fails, collects the missing column range names and returns the false value with the errStr variable populated
        /// </summary>
        /// <param name="app"></param>
        /// <param name="gVar"></param>
        /// <param name="gVarDefault"></param>
        /// <param name="gName"></param>
        /// <param name="showMessage"></param>
        /// <returns></returns>
        public static bool FpcSingleColumnMap(
            Excel.Application app,
            ref int gVar,
            int gVarDefault,
            string gName,
            bool showMessage = false) {
            // gVar is set to the default first, so it holds the default whenever the name is
            // missing.
            Excel.Range rng = null;
            string errStr = "";
            bool status = true;

            gVar = gVarDefault;
            try {
                rng = app.ActiveWorkbook.Names.Item(gName).RefersToRange;
            } catch {
                status = false;
            }
            if (status) gVar = rng.Column; else errStr = gName + "\r\n";
            // Returns false only when showMessage is set and the product version is 7.02 or later.
            // In every other case a missing name still returns true.
            if (!string.IsNullOrEmpty(errStr) && showMessage) {
                if (Convert.ToDouble(Globals.GProductVersion) >= 7.02) {
                    errStr = @"Your model is missing range name definitions for the following required names: " + "\r\n" + errStr;
                    MessageBox.Show(errStr, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            return true;
        }

        //


        /// <summary>
        /// Finds the worksheet that has the flag passed in as a parameter as the first sheet in the workbook you're searching
        /// </summary>
        /// <param name="app">Excel application</param>
        /// <param name="flag">String flag defining what specified worksheet must contain</param>
        /// <returns>The worksheet that has the specified flag, OR null if worksheet cannot be found.</returns>
        public static Excel.Worksheet FpcFindSheet(Excel.Application app,
                                               string flag) {
            // The active sheet is tested first, so it wins over any earlier flagged sheet.
            // Otherwise the first flagged sheet in workbook order is returned.
            Excel.Worksheet sh;

            if (FpcIsSheetFlagged(app.ActiveSheet, flag))
                sh = app.ActiveSheet;
            else {
                sh = null;
                foreach (Excel.Worksheet tsh in app.ActiveWorkbook.Worksheets) {
                    if (FpcIsSheetFlagged(tsh, flag)) {
                        sh = tsh;
                        break;
                    }
                }
            }
            return sh;                                       // null if not found
        }

        //

        public static string FpcColumnString(int col) {
            // Converts a 1-based column number to letters: 1 gives "A", 26 gives "Z", 27 gives
            // "AA" and 52 gives "AZ". Zero or negative gives "". The output is at most two
            // letters.
            string retVal;
            int ch;
            if (col <= 0) {
                return "";
            }
            col--;
            if (col <= 25) {
                ch = (int)'A';
                retVal = Convert.ToString(Convert.ToChar(col + ch));
            } else {
                // With col now 0-based, rem picks the last letter and result the first. Column 28
                // gives col 27, rem 1 and result 1, so "A" then "B".
                int rem = col % 26;
                int result = (col - rem) / 26;
                ch = (int)'A';
                retVal = Convert.ToString(Convert.ToChar(result - 1 + ch)) + Convert.ToString(Convert.ToChar(rem + ch));
            }
            return retVal;
        }

        //


        /// <summary>
        /// This is because the prototype is in-situ editable on single worksheets one year at a time
        /// </summary>
        /// <param name="app"></param>
        /// <param name="col"></param>
        /// <returns>returns a column label stored on the KEY NAMES sheet, or "" if not found</returns>
        public static string FpcColumnLabel(Excel.Application app,
                                        int col) {
            Excel.Range cellRange = null;
            string errMsg = "";

            // Only the row of key_names is used. The cell is read from the sheet flagged "X" at
            // that row and the given column, and "" comes back when either the sheet or the name
            // is missing.
            Excel.Worksheet sheet = FpcFindSheet(app, "X");

            if (sheet != null) {
                GetName(app, "key_names", ref cellRange, ref errMsg);
                if (cellRange != null)
                    return Convert.ToString((object)sheet.Cells[cellRange.Row, col].Value);
            }
            return "";
        }

        //


        public static DialogResult FpcPrompt() {
            // The shorter overloads default to the save warning, OK/Cancel buttons and an
            // exclamation icon.
            return FpcPrompt(string.Empty);
        }

        public static DialogResult FpcPrompt(string message) {
            return FpcPrompt(message, true, MessageBoxButtons.OKCancel);
        }

        public static DialogResult FpcPrompt(string message, bool showSaveWarning) {
            return FpcPrompt(message, showSaveWarning, MessageBoxButtons.OKCancel);
        }

        public static DialogResult FpcPrompt(string message, bool showSaveWarning, MessageBoxButtons buttons) {
            return FpcPrompt(message, showSaveWarning, buttons, MessageBoxIcon.Exclamation);
        }

        public static DialogResult FpcPrompt(string message, bool showSaveWarning, MessageBoxButtons buttons, MessageBoxIcon icon) {
            // An empty message gets only the warning text, with no leading blank lines.
            if (showSaveWarning) {
                if (!string.IsNullOrEmpty(message))
                    message = message + "\r\n\r\n";

                message = message + "It's a good idea to save your model before doing this, as it is not undo-able." +
                    "\r\n\r\nIf you're ready to let it continue, click OK, else click Cancel.";
            }

            return MessageBox.Show(message, "WELRERIO Future Perfect", buttons, icon);
        }

        //


        ///<summary>This does not ingore whether cell has all four sides</summary>
        public static int FpcCellEdgeColor(Excel.Range cell, int edge) {
            // Reads one border colour index from the top-left cell of the range. edge is an
            // XlBordersIndex value passed as an int.
            int lineColor = Convert.ToInt32(cell[1, 1].Borders[(XlBordersIndex)edge].ColorIndex);
            // A single cell has no inside borders of its own. For a range with several columns its
            // right edge is read instead of the inside vertical, and for several rows its bottom
            // edge instead of the inside horizontal.
            if (edge == (int)XlBordersIndex.xlInsideVertical && cell.Columns.Count > 1) lineColor = Convert.ToInt32(cell[1, 1].Borders[XlBordersIndex.xlEdgeRight].ColorIndex);
            if (edge == (int)XlBordersIndex.xlInsideHorizontal && cell.Rows.Count > 1) lineColor = Convert.ToInt32(cell[1, 1].Borders[XlBordersIndex.xlEdgeBottom].ColorIndex);
            // Automatic and 0 become 1 so they compare equal to black. Any other negative becomes
            // xlColorIndexNone, and positive palette indexes pass through.
            if (lineColor == (int)Excel.XlColorIndex.xlColorIndexAutomatic || lineColor == 0) lineColor = 1; else if (lineColor < 0) lineColor = (int)Excel.XlColorIndex.xlColorIndexNone;
            return lineColor;
        }

        //
        /// <summary>Parameters: worksheet, row and column, and if not specified, it uses the active sheet.  Returns the sheet outline color, setting a ref to true if its outline is not consistent and the outline function can't combine the two cells 
        /// </summary>      
        public static int FpcCellOutline(Excel.Application app,
                                      int row,
                                      int col,
                                      ref bool hasCellOutline,                                      // hasOutline is a reference to say whether the outline is consistent or uniform
                                      Excel.Worksheet sh = null,
                                      bool isYearEnd = false) {
            // Returns the colour that most sides of the cell agree on. A side with no line counts
            // as xlColorIndexNone, so a cell with three undrawn sides returns None.
            int col1, col2, col3, col4;
            Excel.Range rng;
            int ignore = 0;  // for whether hasCell outline, which needs to account for ignored unset lines
            int sides = (int)Excel.XlColorIndex.xlColorIndexNone;                           // if it fails

            // A row or column below 1 returns None without touching the sheet.
            if (row < 1 || col < 1) return sides;

            if (sh == null) sh = app.ActiveSheet;

            rng = sh.Cells[row, col];
            if (rng.Borders[XlBordersIndex.xlEdgeLeft].LineStyle != (int)XlLineStyle.xlLineStyleNone) {
                col1 = FpcCellEdgeColor(rng, (int)XlBordersIndex.xlEdgeLeft);
                ignore = ignore + 1;
            } else {
                col1 = (int)Excel.XlColorIndex.xlColorIndexNone;
            }
            if (rng.Borders[XlBordersIndex.xlEdgeRight].LineStyle != (int)XlLineStyle.xlLineStyleNone) {
                col2 = FpcCellEdgeColor(rng, (int)XlBordersIndex.xlEdgeRight);
                ignore = ignore + 1;
            } else {
                col2 = (int)Excel.XlColorIndex.xlColorIndexNone;
            }
            if (rng.Borders[XlBordersIndex.xlEdgeTop].LineStyle != (int)XlLineStyle.xlLineStyleNone) {
                col3 = FpcCellEdgeColor(rng, (int)XlBordersIndex.xlEdgeTop);
                ignore = ignore + 1;
            } else {
                col3 = (int)Excel.XlColorIndex.xlColorIndexNone;
            }
            if (rng.Borders[XlBordersIndex.xlEdgeBottom].LineStyle != (int)XlLineStyle.xlLineStyleNone) {
                col4 = FpcCellEdgeColor(rng, (int)XlBordersIndex.xlEdgeBottom);
                ignore = ignore + 1;
            } else {
                col4 = (int)Excel.XlColorIndex.xlColorIndexNone;
            }
            int cond = isYearEnd ? 4 : 3;
            // hasCellOutline is only ever set to true here, never cleared, so callers must reset
            // it before each call. Three drawn sides are enough, or four when isYearEnd.
            if (ignore >= cond) hasCellOutline = true;
            // The order of these tests decides ties. If left equals right and top equals bottom
            // but the pairs differ, left's colour wins. Any three matching sides return their
            // colour; another 2-2 split, or four different sides, returns None.
            if (col1 == col2 && col2 == col3 && col3 == col4)   // all same
            {
                return col4;
            } else if (col1 == col2 && col3 == col4) {
                return col1;
            } else if (col2 == col3 && col3 == col4) {
                return col4;
            } else if (col1 == col2 && col2 == col4) {
                return col1;
            } else if (col1 == col3 && col3 == col2) {
                return col1;
            } else if (col1 == col3 && col3 == col4) {
                return col4;
            } else return sides;
        }

        //

        /// <summary>Returns true  or false  for whether the cell  has at least a certain number of walls.  The min parameter can be set from 0 to 4 depending on however many walls are desired to be present
        /// </summary>
        public static bool FpcCellMeetsBorderCriteria(
            Excel.Application app,
            int row,
            int column,
            Excel.Worksheet ws = null,
            int minimumNumberOfWalls = 4,
            int colorIndex = -1) {
            // Resolves the cell on ws, or on the active sheet when ws is null, then applies the
            // range overload.
            Excel.Worksheet sh = ws == null ? app.ActiveSheet : ws;
            Excel.Range r = sh.Cells[row, column];
            return FpcCellMeetsBorderCriteria(app, r, sh, minimumNumberOfWalls, colorIndex);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="app"></param>
        /// <param name="cell"></param>
        /// <param name="ws"></param>
        /// <param name="minimumNumberOfWalls"></param>
        /// <returns></returns>
        public static bool FpcCellMeetsBorderCriteria(
            Excel.Application app,
            Excel.Range cell,
            Excel.Worksheet ws = null,
            int minimumNumberOfWalls = 4,
            int colorIndex = -1) {
            //
            int col1 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeLeft);
            // Without a colorIndex (-1) the only test is whether at least minimumNumberOfWalls
            // sides are drawn. With one, that colour must also be shared by at least that many
            // sides. Left, top and right in colour 5 with bottom undrawn meet a minimum of 3 for
            // colour 5 but not 4.
            int col2 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeRight);
            int col3 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeTop);
            int col4 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeBottom);

            int ignore = 0;  // for whether hasCell outline, which needs to account for ignored unset lines

            // A side counts only when it has both a line and a colour other than None; otherwise
            // it is set to None before the colour tally.
            if (cell.Borders[XlBordersIndex.xlEdgeLeft].LineStyle != (int)XlLineStyle.xlLineStyleNone &&
                col1 != (int)Excel.XlColorIndex.xlColorIndexNone)
                ++ignore;
            else
                col1 = (int)Excel.XlColorIndex.xlColorIndexNone;

            if (cell.Borders[XlBordersIndex.xlEdgeRight].LineStyle != (int)XlLineStyle.xlLineStyleNone &&
                col2 != (int)Excel.XlColorIndex.xlColorIndexNone)
                ++ignore;
            else
                col2 = (int)Excel.XlColorIndex.xlColorIndexNone;

            if (cell.Borders[XlBordersIndex.xlEdgeTop].LineStyle != (int)XlLineStyle.xlLineStyleNone &&
                col3 != (int)Excel.XlColorIndex.xlColorIndexNone)
                ++ignore;
            else
                col3 = (int)Excel.XlColorIndex.xlColorIndexNone;

            if (cell.Borders[XlBordersIndex.xlEdgeBottom].LineStyle != (int)XlLineStyle.xlLineStyleNone &&
                col4 != (int)Excel.XlColorIndex.xlColorIndexNone)
                ++ignore;
            else
                col4 = (int)Excel.XlColorIndex.xlColorIndexNone;

            if (colorIndex >= 0) {
                int[] numberOfOccurences;
                // The arguments are reordered so they arrive as left, top, right, bottom, since
                // col3 holds the top edge and col2 the right.
                int[] mostCommonColorIndexes = FpcFindMostCommonBorderColorIndexes(col1, col3, col2, col4, out numberOfOccurences);

                bool meetsCriteria = false;
                // A colour on only one side never appears in the most-common list. Asking for a
                // colour with a minimum of 0 or 1 therefore still needs it on two sides.
                if (mostCommonColorIndexes.Length > 1) {
                    for (int i = 0; i < mostCommonColorIndexes.Length; ++i) {
                        if (mostCommonColorIndexes[i] == colorIndex && numberOfOccurences[i] >= minimumNumberOfWalls) {
                            meetsCriteria = true;
                            break;
                        }
                    }
                } else if (mostCommonColorIndexes.Length == 1) {
                    meetsCriteria = mostCommonColorIndexes[0] == colorIndex && numberOfOccurences[0] >= minimumNumberOfWalls;
                }

                return ignore < minimumNumberOfWalls ? false : meetsCriteria;
            } else {
                return ignore >= minimumNumberOfWalls;
            }
        }

        /// <summary>Look at each individual cell and tally up each color in each wall of the cell.  Some cells might be empty, in which case, the inner vertical and horizontal edges for those cells are -1 .. there could still be an outline surrounding that cell, but that color will be any -1 edge filled with data. Assume there are no cells with two different colors in the wall of a cell, like red and blue in any of the four sides.  If there were then  just use the first color
        /// 
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="ignoreWall"></param>
        /// <returns>A single cell color index</returns>
        public static int FpcFindSingleMostCommonBorderColorIndex(
            Excel.Range cell,
            string ignoreWall = null) {
            // Order here is left, top, right, bottom, matching the parameters of
            // FpcFindMostCommonBorderColorIndexes. Line style is not checked, so every side's
            // colour index takes part.
            int col1 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeLeft);
            int col2 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeTop);
            int col3 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeRight);
            int col4 = FpcCellEdgeColor(cell, (int)XlBordersIndex.xlEdgeBottom);

            // ignoreWall is matched without regard to case, and an unknown name ignores nothing.
            // FpcCellEdgeColor never returns -1, so an ignored wall can never pair with another.
            if (!string.IsNullOrEmpty(ignoreWall)) {
                switch (ignoreWall.ToUpper()) {
                    case "LEFT":
                        col1 = -1;
                        break;
                    case "TOP":
                        col2 = -1;
                        break;
                    case "RIGHT":
                        col3 = -1;
                        break;
                    case "BOTTOM":
                        col4 = -1;
                        break;
                    default:
                        break;
                }
            }

            int[] numberOfOccurences;
            int[] mostCommonColorIndexes = FpcFindMostCommonBorderColorIndexes(col1, col2, col3, col4, out numberOfOccurences);
            // Returns the one repeated colour, or -1 when nothing repeats or two colours tie.
            // 5,5,5,7 gives 5; 5,5,7,7 gives -1.
            return mostCommonColorIndexes.Length != 1 ? -1 : mostCommonColorIndexes[0];
        }

        public static int[] FpcFindMostCommonBorderColorIndexes(int left, int top, int right, int bottom, out int[] numberOfOccurrences) {
            int[] colorIndexes = new int[]{ left, top, right, bottom };
            return FpcFindMostCommonBorderColorIndexes(colorIndexes, out numberOfOccurrences);
        }

        /// <summary>
        /// Lists each value that appears in at least two entries, in first-seen order, with a
        /// parallel array of how many entries carry it. Values seen once are left out. {1,1,1,-1}
        /// gives [1] with counts [3]; {1,1,5,5} gives [1,5] with [2,2]; all different gives two
        /// empty arrays.
        /// </summary>
        public static int[] FpcFindMostCommonBorderColorIndexes(int[] colorIndexes, out int[] numberOfOccurrences) {
            List<int> mostCommonColorIndexes = new List<int>();
            List<int> numberOfOccurence = new List<int>();
            for (int outterColorIndex = 0; outterColorIndex < colorIndexes.Length; outterColorIndex++) {
                for (int innerColorIndex = 0; innerColorIndex < colorIndexes.Length; innerColorIndex++) {
                    if (outterColorIndex == innerColorIndex) continue;

                    if (colorIndexes[outterColorIndex] == colorIndexes[innerColorIndex]) {
                        if (!mostCommonColorIndexes.Exists(index => index == colorIndexes[outterColorIndex])) {
                            mostCommonColorIndexes.Add(colorIndexes[outterColorIndex]);
                            numberOfOccurence.Add(0);
                        }

                        var colorIndex = mostCommonColorIndexes.IndexOf(colorIndexes[outterColorIndex]);
                        numberOfOccurence[colorIndex] = numberOfOccurence[colorIndex] + 1;
                        break;                      // each wall that shares its colour counts once
                    }
                }
            }
            numberOfOccurrences = numberOfOccurence.ToArray();
            return mostCommonColorIndexes.ToArray();
        }

        /// <summary>
        /// Go through each inner wall of each cell between the first and last column given in the given row and find the most common
        /// color from those inner walls for all cells in the row, which will represent the color of inner walls.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="row"></param>
        /// <param name="firstColumn"></param>
        /// <param name="lastColumn"></param>
        /// <param name="sh"></param>
        /// <returns>If color is found, the index for that color.  If color is not found, returns -1.</returns>
        public static int FpcFindMostCommonInteriorWallColorIndex(
            Excel.Application app,
            int row, int firstColumn, int lastColumn,
            Excel.Worksheet sh = null) {
            // Compares the right-edge colour of every ordered pair of columns in the row. A colour
            // is counted once when first matched and once more per matching pair. Three columns
            // all in colour 5 make 6 pairs and a count of 7; only the relative counts matter.
            int innerCellVerticalColorIndex;
            int outterCellVerticalColorIndex = -1;

            if (sh == null) sh = app.ActiveSheet;

            List<int> verticalCellColorIndex = new List<int>();
            List<int> verticalCellColorIndexOccurence = new List<int>();
            // Accumulate the color index instance as we find the inner vertical wall for all cells with in the row.
            for (int outerColumn = firstColumn; outerColumn <= lastColumn; ++outerColumn) {
                for (int innerColumn = firstColumn; innerColumn <= lastColumn; ++innerColumn) {
                    if (outerColumn == innerColumn) continue;

                    // Each pair reads both cells from Excel again, so the number of interop calls
                    // grows with the square of the column count.
                    outterCellVerticalColorIndex = sh.Cells[row, outerColumn].Borders[XlBordersIndex.xlEdgeRight].ColorIndex;
                    innerCellVerticalColorIndex = sh.Cells[row, innerColumn].Borders[XlBordersIndex.xlEdgeRight].ColorIndex;

                    if (outterCellVerticalColorIndex == innerCellVerticalColorIndex) {
                        if (!verticalCellColorIndex.Exists(index => index == outterCellVerticalColorIndex)) {
                            verticalCellColorIndex.Add(outterCellVerticalColorIndex);
                            verticalCellColorIndexOccurence.Add(1);
                        }

                        var colorIndex = verticalCellColorIndex.IndexOf(outterCellVerticalColorIndex);
                        verticalCellColorIndexOccurence[colorIndex] = verticalCellColorIndexOccurence[colorIndex] + 1;
                    }
                }
            }

            // Find the color index with the most occurence or return -1
            var mostCommonInteriorWallColorIndex = -1;
            int amountInsideWall = 0;
            // Ties go to the colour found first, since only a strictly higher count replaces the
            // leader. Fewer than two columns, or no two equal right edges, gives -1.
            for (int index = 0; index < verticalCellColorIndex.Count; index++) {
                if (verticalCellColorIndexOccurence[index] > amountInsideWall) {
                    amountInsideWall = verticalCellColorIndexOccurence[index];
                    mostCommonInteriorWallColorIndex = verticalCellColorIndex[index];
                }
            }
            return mostCommonInteriorWallColorIndex;
        }

        /// <summary> This checks each of the edges of a cell to see if the cell is getting its outline from a neighboring cell
        /// </summary> 
        public static bool FpcCellIsInadvertentlyOutlinedByNeighbors(
            Excel.Application app,
            Excel.Range currentSelection,
            int row,
            int col,
            int minimumBorders = 4) {
            // row and col are relative to the top-left of currentSelection. The neighbours left,
            // above, right and below each count when FpcCellOutline finds at least three drawn
            // sides on them.
            Excel.Range cell = currentSelection[row, col];                    // the +/-1 neighbors
            Excel.Range col1 = cell.Offset[0, -1];
            Excel.Range row1 = cell.Offset[-1, 0];
            Excel.Range col2 = cell.Offset[0, 1];
            Excel.Range row2 = cell.Offset[1, 0];
            //
            int cellEdgeCount = 0;
            bool check;
            int tmp;
            //
            check = false;
            // No sheet is passed to FpcCellOutline, so each neighbour is examined on the active
            // sheet at that neighbour's row and column.
            tmp = FpcCellOutline(app, col1.Row, col1.Column, ref check);
            if (check) cellEdgeCount++;                                         // the cell contributes an edge towards active outline
            // check is cleared before every call because FpcCellOutline only ever sets it to true.
            check = false;
            tmp = FpcCellOutline(app, row1.Row, row1.Column, ref check);
            if (check) cellEdgeCount++;
            check = false;
            tmp = FpcCellOutline(app, col2.Row, col2.Column, ref check);
            if (check) cellEdgeCount++;
            check = false;
            tmp = FpcCellOutline(app, row2.Row, row2.Column, ref check);
            if (check) cellEdgeCount++;

            return cellEdgeCount >= minimumBorders;
        }


        /// <summary> Retrieve darker of the two colors.
        /// </summary> 
        public static int FpcRetrieveDarkerColor(
            int firstColor,
            int secondColor) {

            // Picks the darker of two palette indexes by the fixed ranking black, brown, gray,
            // lavender. Automatic, 0 and 1 all count as black, and None loses to any colour.
            int primaryColor = firstColor;
            int secondaryColor = secondColor;

            if (firstColor == (int)Excel.XlColorIndex.xlColorIndexAutomatic || firstColor == 0 || firstColor == 1) {
                primaryColor = ColorIndexBlack;
            }
            if (secondColor == (int)Excel.XlColorIndex.xlColorIndexAutomatic || secondColor == 0 || secondColor == 1) {
                secondaryColor = ColorIndexBlack;
            }

            int retVal = (int)Excel.XlColorIndex.xlColorIndexNone;
            // Only the first colour selects the branch. A first colour that is not None and not
            // one of the four ranked ones returns None. A ranked first colour against an unranked
            // second keeps the first, so gray and 3 give gray.
            switch (primaryColor) {
                case (int)Excel.XlColorIndex.xlColorIndexNone:
                    retVal = (secondaryColor != (int)Excel.XlColorIndex.xlColorIndexNone) ? secondaryColor : primaryColor;
                    break;
                case ColorIndexBlack:
                    retVal = primaryColor;
                    break;

                case ColorIndexBrown:
                    retVal = (secondaryColor == ColorIndexBlack) ? secondaryColor : primaryColor;
                    break;
                case ColorIndexGray:
                    switch (secondaryColor) {
                        case ColorIndexBlack:
                        case ColorIndexBrown:
                            retVal = secondaryColor;
                            break;
                        default:
                            retVal = primaryColor;
                            break;
                    }
                    break;
                case ColorIndexLavender:
                    switch (secondaryColor) {
                        case ColorIndexBlack:
                        case ColorIndexBrown:
                        case ColorIndexGray:
                            retVal = secondaryColor;
                            break;
                        default:
                            retVal = primaryColor;
                            break;
                    }
                    break;
            }

            return retVal;
        }
        //
        /// <summary><para>When something's wrong, call this to display the error message.  The idea is that it signals a fundamental programming</para>
        /// </summary>
        public static void FpcErrMsg(string nameOfClass = "", string msg = "", int msgno = -1) {
            // msgno indexes this list. A negative number adds no line, and a number past the end
            // is shown as "error message #: n".
            string[] errMsgs = {
        "Class initiated with invalid clsGlobals object",
        "Invalid Excel application object passed to Init",
        "Class method called before class was initialized",
        "Missing parameter in call to Init",
        "Invalid type parameter in call to Locate"
    };
            string allMessages = "A programming error has been encountered.  Please record the information below " +
                "and contact WELRERIO Future Perfect support with these details \r\n\r\n";

            // Only null suppresses this line; the default empty name still prints "Module: ".
            if (nameOfClass != null) allMessages = allMessages + "Module: " + nameOfClass + "\r\n\r\n";
            if (msgno >= 0) {
                if (msgno <= errMsgs.GetUpperBound(0)) allMessages = allMessages + errMsgs[msgno] + "\r\n\r\n"; else
                    allMessages = allMessages + "error message #: " + msgno + "\r\n\r\n";
            }
            if (!string.IsNullOrEmpty(msg)) allMessages = allMessages + msg + "\r\n\r\n";

            MessageBox.Show(allMessages, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }


        /// <summary>RC4 stream cipher over the default encoding's bytes of the expression
        /// </summary>
        public static string FpcRc4(string expression) {
            // Text goes to bytes and back through code page 1252, not the system default, so each
            // character maps to one byte.
            System.Text.Encoding enc = Encoding.GetEncoding(1252);
            Byte[] key = enc.GetBytes("RC4_KEY_PLACEHOLDER");
            Byte[] s = new Byte[256];
            Byte[] k = new Byte[256];
            Byte[] text = enc.GetBytes(expression);

            Byte tmp;
            int i = 0;
            // The key bytes are repeated in order to fill all 256 entries of k.
            for (; i < 256; i++) {
                s[i] = (byte)i;
                k[i] = key[i % key.GetLength(0)];
            }

            int j = 0;
            i = 0;
            // Key scheduling: each step swaps s[i] with s[j], leaving s a permutation of 0-255
            // that depends only on the key.
            for (; i < 256; i++) {
                j = (j + s[i] + k[i]) % 256;
                tmp = s[i];
                s[i] = s[j];
                s[j] = tmp;
            }

            i = j = 0;
            // Each text byte is XORed with the next keystream byte. Running this again over the
            // resulting bytes with the same key restores the original bytes.
            for (int x = 0; x < text.GetLength(0); x++) {
                i = (i + 1) % 256;
                j = (j + s[i]) % 256;
                tmp = s[i];
                s[i] = s[j];
                s[j] = tmp;

                int t = (s[i] + s[j]) % 256;
                text[x] ^= s[t];
            }
            return enc.GetString(text);
        }

        /// <summary> This is the first encoding, which does not provide much encryption at all, but is a stepping stone, since a string with encrypted characters will not
        ///           always be enterable on a command line or in the Excel gvName sheet
        /// </summary>
        public static string FpcAscDecode(string expression) {
            string retVal;
            // Input is decimal character codes joined by "O", so "65O66" gives "AB". An empty
            // input returns null, not "". An element that is not an integer, including an empty
            // one from doubled delimiters, makes Convert.ToInt32 throw.
            if (expression.Length == 0) return null;
            string[] expressionElements = expression.Split(Convert.ToChar(EncodeDelimiter));
            retVal = "";
            for (int i = expressionElements.GetLowerBound(0); i <= expressionElements.GetUpperBound(0); i++) {
                int theAscii = Convert.ToInt32(expressionElements[i]);
                retVal = retVal + Convert.ToChar(theAscii);
            }
            return retVal;
        }

        public static string FpcAscEncode(string expression) {
            // Writes each UTF-16 code unit as its decimal value plus the delimiter, then drops the
            // trailing delimiter: "AB" gives "65O66". An empty input returns null.
            if (expression.Length == 0) return null;
            string retVal = "";
            for (int i = 0; i < expression.Length; i++) retVal = retVal + Convert.ToString(Convert.ToInt32(Convert.ToChar(expression.Substring(i, 1)))) + EncodeDelimiter;
            retVal = retVal.Remove(retVal.Length - 1);
            return retVal;
        }


        /// <summary>  This is a more sophisticated encoding.  Hopefully someday will support UniCode characters
        /// </summary>
        public static string FpcHexDecode(string expression) {
            int i;
            string curr_hex;
            int decVal;

            // lop through and get Hexvals
            string retVal = "";
            // Reads two hex digits per character: "4142" gives "AB". A trailing odd digit is
            // dropped because its two-character Substring throws and the error is swallowed.
            if (expression.Length == 0) return retVal;
            i = 0;
            while (i < expression.Length) {
                try {
                    curr_hex = expression.Substring(i, 2);
                    // High digit times 16 plus low digit, so "4F" gives 4 * 16 + 15 = 79. Each
                    // pair becomes that char code directly.
                    decVal = 16 * FpcHexToInt(curr_hex.Substring(0, 1)) + FpcHexToInt(curr_hex.Substring(curr_hex.Length - 1));
                    retVal = retVal + Convert.ToChar(decVal);
                } catch {
                    //  I don't actually want to know about an error
                }

                i = i + 2;
            }
            return retVal;
        }
        //
        public static string FpcHexEncode(string expression) {
            // Each character is encoded to one byte in code page 1252 and written as two
            // upper-case hex digits: "A" gives "41" and a line feed gives "0A".
            if (expression.Length == 0) return "";
            string retVal = "";
            for (int i = 1; i <= expression.Length; i++) {
                System.Text.Encoding enc = Encoding.GetEncoding(1252);
                string inputString;
                try {
                    inputString = expression.Substring(i - 1, 1);
                } catch (System.Exception) {
                    inputString = " ";
                }
                byte[] outputBytes = enc.GetBytes(inputString);
                int u = outputBytes[0];
                string curr_hex = string.Format("{0:X}", u);

                if (curr_hex.Length == 1) curr_hex = "0" + curr_hex;
                retVal = retVal + curr_hex; // if one digit, start w/0
            }
            return retVal;
        }
        //
        /// <summary>Only makes sense for hex decode, so don't expose
        /// </summary>
        private static int FpcHexToInt(string inDigit) {
            // '0'-'9' map to 0-9 and 'A'-'F' in either case to 10-15, so "c" gives 12. Anything
            // else gives 0, and only the first character is read.
            int ch = inDigit.ToUpper()[0];                               // 65 is A
            if (ch >= 48 && ch <= 57) return ch - 48;
            if (ch >= 65 && ch <= 70) return ch - 55;
            return 0;
        }

        // XML related functions
        //
        /// <summary><para>Converting from non-ascii characters</para>
        /// </summary>
        public static string FpcXmlEncode(string text, bool special = false) {
            int i;
            // converts things back to xml and JS friendly variants
            string substitute = null;
            string newText = text;
            //
            for (i = newText.Length - 1; i >= 0; i += -1) {
                int ch = (int)(newText[i]);
                // ASCII letters, digits and spaces are kept. "&" becomes "&amp;" ("&amp;&amp;"
                // when special) and "<" becomes "&lt;". Every other character becomes a decimal
                // entity: "a-b" gives "a&#45;b" and "é" gives "&#233;".
                switch (ch) {
                    case 38:
                        substitute = "&amp;";
                        if (special) substitute = "&amp;&amp;";
                        break;

                    case 60:
                        substitute = "&lt;";
                        break;

                    case 32:
                        continue;

                    default:
                        if (ch < 128 && char.IsLetterOrDigit((char)ch)) continue;
                        substitute = "&#" + Convert.ToString(ch) + ";";
                        break;
                }
                if (!string.IsNullOrEmpty(substitute)) {
                    string part1 = (i >= 0) ? newText.Substring(0, i) : "";
                    string part2 = (i + 1 < newText.Length) ? newText.Substring(i + 1) : "";
                    newText = part1 + substitute + part2;
                    substitute = "";
                }
            }
            return newText;
        }
        /// <summary>Not sure exactly the purpose for this, but whenever I was using this with a special option, the calling method had an ampersand in it
        /// </summary>
        public static string FpcEscapeAmp(string text) {
            int i, ch;
            string newText;
            newText = text;
            // Doubles each "&", so "A&B" gives "A&&B". Walking backwards keeps the inserted
            // characters out of the scan.
            for (i = newText.Length - 1; i >= 0; i += -1) {
                try {
                    ch = Convert.ToChar(newText.Substring(i, 1));
                } catch (System.Exception) {
                    ch = 0;
                }
                if (ch == 38) {
                    string part1 = (i - 1 >= 0) ? newText.Substring(0, i) : "";
                    string part2 = (i + 1 < newText.Length) ? newText.Substring(i + 1) : "";
                    newText = part1 + "&&" + part2;
                }
            }
            return newText;
        }

        /// <summary><para>the roaming application data folder of the current user</para>
        /// </summary>
        public static string FpcGetApplicationDataFolder() {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary><para>convert a given date we are currently getting from C# date.now to GMT local time</para>
        /// </summary>
        public static DateTime FpcGetGmtTime(DateTime inDate) {
            TimeZoneInformation tzi;
            tzi = new TimeZoneInformation();
            long ret = 0;
            //
            try {
                // If the call throws, tzi keeps its zeroed fields, the offset is 0 and inDate
                // comes back unchanged after the message.
                ret = GetTimeZoneInformation(out tzi);
            } catch (Exception) {
                MessageBox.Show("There was a problem retrieving time zone information. Contact WELRERIO for support. (E1)");
            }
            // Bias is in minutes with UTC = local + bias, so gmtOffset is the local offset from
            // UTC in seconds. With bias 300 and daylightBias -60 in daylight time, gmtOffset is
            // -18000 + 3600 = -14400, and the result is inDate plus four hours.
            int gmtOffset = -tzi.bias * 60;

            // daylightBias applies only while the system reports daylight time and the zone
            // defines a transition month; wMonth 0 means no daylight rules.
            if (ret == TimeZoneIdDaylight) {
                if (tzi.daylightDate.wMonth != 0) {
                    gmtOffset -= tzi.daylightBias * 60;
                }
            }
            return inDate.AddSeconds(-gmtOffset);
        }
        //
        /// <summary><para>Converts a date in the current GMT time to local time based on the computer's </para>
        /// </summary>
        public static DateTime FpcGetLocalTime(DateTime inDate) {
            TimeZoneInformation tzi;
            tzi = new TimeZoneInformation();
            int ret = 0;

            try {
                ret = GetTimeZoneInformation(out tzi);
            } catch {
                MessageBox.Show("There was a problem retrieving time zone information. Contact WELRERIO for support. (E2)");
            }
            // Same offset as FpcGetGmtTime but added instead of subtracted, so the two undo each
            // other when the daylight state is the same at both calls.
            int gmtOffset = -tzi.bias * 60;

            if (ret == TimeZoneIdDaylight) {
                if (tzi.daylightDate.wMonth != 0) {
                    gmtOffset -= tzi.daylightBias * 60;
                }
            }
            DateTime retVal;
            retVal = new DateTime();
            try {
                // AddSeconds throws when the result falls outside the DateTime range; inDate is
                // then returned unchanged.
                retVal = inDate.AddSeconds(gmtOffset);
            } catch {
                retVal = inDate;
            }
            return retVal;
        }

        //=====



        /// <summary><para>get the version of the dll that will be loaded with the add-in</para>
        /// </summary>
        public static Assembly GetExecutingAssembly() {
            // Returns the assembly that contains this class.
            return Assembly.GetExecutingAssembly();
        }

        /// <summary><para>recover the dll version for trace or error messages</para>
        /// </summary>
        public static string FpcGetDllVersion() {
            try {
                // This is the assembly version, not the file version.
                return Convert.ToString(GetExecutingAssembly().GetName().Version);
            } catch {
                return "No version information available for DLL";
            }
        }

        //
        /// <summary> Parses the document properties of the active workbook and returns whether the model is a consolidator
        /// </summary>
        public static bool FpcIsConsolidator(Excel.Application app) {
            string flavor = "";

            // A missing property, or any failure reading it, leaves flavor empty, so the model
            // counts as not a consolidator. Only the text TRUE, in any case, returns true.
            try {
                flavor = ((Office.DocumentProperties)app.ActiveWorkbook.CustomDocumentProperties)["FuturePerfectIsConsolidator"].Value.ToString().ToUpper();
            } catch {
            }
            if (flavor.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }


        //==== functions that might also end up in a separate library called PclTools


        /// <summary>
        /// Retrieves the first shape on the worksheet whose name matches the given name.
        /// </summary>
        /// <param name="ws">Worksheet in the current workbook to find the object in.</param>
        /// <param name="sheetObjectName">The name of the shape to find.</param>
        public static Excel.Shape FpcRetrieveSheetObjectOfTypeByName(
           Worksheet ws,
           string sheetObjectName) {
            // Get list of object of type from the specified worksheet.
            foreach (Excel.Shape shape in ws.Shapes) {
                // The first match in the sheet's shape order wins, compared without regard to
                // case. Returns null when no shape has the name.
                if (shape.Name.Equals(sheetObjectName, StringComparison.OrdinalIgnoreCase)) return shape;
            }
            return null;
        }


        /// <summary>
        /// Retrieves all objects of specified type that match the condition field with the condition value.
        /// </summary>
        /// <param name="shapeType">The shape control type for the excel API.</param>
        public static List<Excel.Shape> FpcRetrieveSheetObjectOfTypeInSpecifiedColumn(
            Worksheet sheet,
            XlFormControl shapeType,
            int[] columns) {
            // Get list of object of type from the specified worksheet.
            var allShapes = FpcRetrieveAllFormControlObjectsOfType(sheet, shapeType);
            //
            // This functionality is for TagLists only!
            //
            return allShapes;
        }

        /// <summary>
        /// Retrieves all objects of specified type that match the condition field with the condition value.
        /// </summary>
        /// <param name="shapeType">The shape control type for the excel API.</param>
        public static List<Excel.Shape> FpcRetrieveSheetObjectOfTypeInSpecifiedColumn(
            Worksheet sheet,
            XlFormControl shapeType,
            int column
            ) {
            // Get list of object of type from the specified worksheet.
            var allShapes = FpcRetrieveAllFormControlObjectsOfType(sheet, shapeType);

            // A shape belongs to the column of its top-left cell, even if it spans further.
            return allShapes.FindAll(x => x.TopLeftCell.Column == column);
        }

        public static List<Excel.Shape> FpcRetrieveAllFormControlObjectsOfType(Worksheet sheet, XlFormControl shapeType) {
            List<Excel.Shape> shapes = new List<Excel.Shape>();
            // Get list of object of type from the specified worksheet.
            foreach (Excel.Shape shape in sheet.Shapes) {
                try {
                    // Shapes whose properties can't be read are skipped by the empty catch, so one
                    // such shape never ends the scan. FormControlType is read only after the type
                    // check.
                    if (shape.Type == Office.MsoShapeType.msoFormControl) {
                        if (shape.FormControlType == shapeType)
                            shapes.Add(shape);
                    }
                } catch {
                }
            }
            return shapes;
        }

        public static List<Excel.Shape> FpcRetrieveAllActiveXObjectsOfType(Worksheet sheet, string shapeType) {
            List<Excel.Shape> shapes = new List<Excel.Shape>();
            // Get list of object of type from the specified worksheet.
            foreach (Excel.Shape shape in sheet.Shapes) {
                try {
                    if (shape.Type == Office.MsoShapeType.msoOLEControlObject) {
                        // The ProgID match ignores case.
                        if (shape.OLEFormat.progID.Equals(shapeType, StringComparison.OrdinalIgnoreCase))
                            shapes.Add(shape);
                    }
                } catch {
                }
            }
            return shapes;
        }

        /// <summary>
        /// Retrieves the first column that has an object of specified type that matches the condition fields with their corresponding condition values.
        /// The condition fields are corresponding object property names.
        /// </summary>
        /// <param name="shapeType">The shape control type for the excel API.</param>
        /// <param name="conditionField">String for the checkbox's property that we want to check in linked cell.</param>
        /// <param name="conditionValue">String for the linked cell's value that we want to check equals/does not equal in linked cell.</param>
        /// <param name="conditionEqualityCheck">Bool for whether or not conditionValue is supposed to be equal to target objects property value or not.</param>
        public static int FpcRetrieveFirstColumnContainingObjectOfType(
            Excel.Application app,
            string sheetFlag,
            Office.MsoShapeType shapeType,
            object shapeClassType,
            string conditionField = null,
            string conditionValue = null,
            bool conditionEqualityCheck = false) {
            // A null conditionField means no conditions, so every shape of the type qualifies.
            // Otherwise the field, value and check go through as one-element arrays.
            string[] conditionFields = { conditionField };
            string[] conditionValues = { conditionValue };
            bool[] conditionEqualityChecks = { conditionEqualityCheck };

            var count = 0;
            foreach (string item in conditionFields) {
                if (item == null)
                    ++count;
            }

            if (count == conditionFields.Length) {
                conditionFields = new string[] { };
                conditionValues = new string[] { };
                conditionEqualityChecks = new bool[] { };
            }

            return FpcRetrieveFirstColumnContainingObjectOfType(
                app, sheetFlag, shapeType, shapeClassType, conditionFields, conditionValues, conditionEqualityChecks);
        }

        /// <summary>
        /// Retrieves the first column that has an object of specified type that matches the condition fields with their corresponding condition values.
        /// The condition fields are corresponding object property names.
        /// </summary>
        /// <param name="shapeType">The shape control MSO shape group type for the excel API that the sheet contols will be contained within.</param>
        /// <param name="conditionFields">Strings for the checkbox's property that we want to check in linked cell.</param>
        /// <param name="conditionValues">Strings for the linked cell's value that we want to check equals/does not equal in linked cell.</param>
        /// <param name="conditionEqualityChecks">Bools for whether or not conditionValue is supposed to be equal to target objects property value or not.</param>
        public static int FpcRetrieveFirstColumnContainingObjectOfType(
            Excel.Application app,
            string sheetFlag,
            //WORKSHEET INFO
            Office.MsoShapeType shapeType,
            object shapeClassType,
            //CONDITIONS
            string[] conditionFields,
            string[] conditionValues,
            bool[] conditionEqualityChecks,
            //OPTIONAL START COLUMN ARGUMENTS
            int startColum = -1) {
            var ws = FpcFindSheet(app, sheetFlag);

            // Falls back to the active sheet when no sheet carries sheetFlag.
            if (ws == null) {
                ws = app.ActiveSheet;
            }

            bool columnFound = false;
            if (startColum == -1) {
                // The default bound is the first column right of the used range, so any shape
                // starting inside the used range can qualify. A used range starting at column 2
                // and 5 columns wide gives 7.
                startColum = ws.UsedRange.Column + ws.UsedRange.Columns.Count;   // the column after the last used one
            }

            //Get list of object of type from the specified worksheet.
            List<Excel.Shape> shapes = shapeType != Office.MsoShapeType.msoFormControl ?
                FpcRetrieveAllActiveXObjectsOfType(ws, (string)shapeClassType) :
                FpcRetrieveAllFormControlObjectsOfType(ws, (Excel.XlFormControl)shapeClassType);

            //If no object meets the conditions, we return -1.

            bool conditionSatisfied = true;

            bool vetConditions = false;

            // Conditions are tested only when fields and values are non-empty and of equal length.
            // If fields are given but the lengths differ, nothing qualifies and the result is -1.
            // conditionEqualityChecks must be at least as long as conditionFields.
            if (conditionFields.Length > 0 && conditionValues.Length > 0 &&
                conditionFields.Length == conditionValues.Length) {
                vetConditions = true;
            }

            foreach (var shape in shapes) {
                // Shapes at or right of the current bound are skipped, and the bound shrinks to
                // each qualifying shape's column. The result is therefore the leftmost qualifying
                // column.
                if (shape.TopLeftCell.Column >= startColum) {
                    continue;
                }

                int amountConditionsMet = 0;
                if (vetConditions) {
                    for (int i = 0; i < conditionFields.Length; ++i) {
                        // The text compared is the LinkedCell property, which holds the linked
                        // cell's reference, not the value in that cell.
                        string linkedCellValue = shape.Type == Office.MsoShapeType.msoFormControl ?
                            shape.ControlFormat.LinkedCell : ws.OLEObjects(shape.Name).LinkedCell;

                        // A true check requires equality with the value and a false one requires a
                        // difference; both ignore case.
                        if (conditionEqualityChecks[i]) {
                            conditionSatisfied = conditionEqualityChecks[i] ? linkedCellValue.Equals(conditionValues[i],
                                StringComparison.OrdinalIgnoreCase) : false;
                        } else {
                            conditionSatisfied = !conditionEqualityChecks[i] ? !linkedCellValue.Equals(conditionValues[i],
                                StringComparison.OrdinalIgnoreCase) : false;
                        }

                        if (conditionSatisfied) {
                            ++amountConditionsMet;
                        }
                    }
                }

                int conditionsMet = amountConditionsMet == conditionFields.Length ? 1 : 0;

                if (startColum > shape.TopLeftCell.Column && conditionsMet != 0) {
                    startColum = shape.TopLeftCell.Column;
                    columnFound = true;
                }

                conditionSatisfied = true;
            }

            return !columnFound ? -1 : startColum;
        }

        public static List<Worksheet> FpcFindSheetsWithIncorrectUsedRange(Excel.Application app) {
            List<Worksheet> sheetsWithIncorrectUsedRange = new List<Worksheet>();
            int unseenRowCount = 0;

            foreach (Worksheet worksheet in app.ActiveWorkbook.Worksheets) {
                // A sheet is listed when its used range has at least
                // Globals.GLastRowUsedRangeThreshold more rows than the last row with content. A
                // used range of 500 rows with content ending at row 20 gives 480.
                unseenRowCount = worksheet.UsedRange.Rows.Count - FpcRetrieveLastCell(worksheet).Row;

                if (unseenRowCount >= Globals.GLastRowUsedRangeThreshold) {
                    sheetsWithIncorrectUsedRange.Add(worksheet);
                }
            }
            return sheetsWithIncorrectUsedRange;
        }

        public static Excel.Range FpcRetrieveLastCell(Worksheet ws) {
            // Both start at 1, so an empty sheet, where Find returns null and reading Row or
            // Column throws, gives A1.
            int lastUsedRow = 1, lastUsedColumn = 1;
            try {
                // Searching "*" backwards from the default start wraps to the end of the sheet,
                // giving the last row with content here and the last column below. The two can
                // come from different cells, so the returned cell may be empty. LookIn and LookAt
                // are left missing, so Excel reuses the settings from the previous Find.
                lastUsedRow = ws.Cells.Find("*", System.Reflection.Missing.Value,
                                           System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                           Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious,
                                           false, System.Reflection.Missing.Value,
                                           System.Reflection.Missing.Value).Row;
            } catch {
            }
            try {

                lastUsedColumn = ws.Cells.Find("*", System.Reflection.Missing.Value,
                                   System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                   Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious,
                                   false, System.Reflection.Missing.Value,
                                   System.Reflection.Missing.Value).Column;
            } catch {
            }

            return ws.Cells[lastUsedRow, lastUsedColumn];
        }

        public static Dictionary<string, int> FpcRetrieveFiscalYearToColumnMapping(Excel.Workbook workbook) {
            // Throws if the workbook has no planning_fiscal_year name.
            Excel.Range planningCurrentYearKeyRange = workbook.Names.Item("planning_fiscal_year").RefersToRange;

            Dictionary<string, int> planningYearToColumnMapping = new Dictionary<string, int>();

            // Blank cells are skipped and keys are the cell values as text. Two cells with the
            // same text make Dictionary.Add throw.
            foreach (Excel.Range cell in planningCurrentYearKeyRange.Cells) {
                if (!string.IsNullOrEmpty(Convert.ToString((object)cell.Value)))
                    planningYearToColumnMapping.Add(Convert.ToString((object)cell.Value), cell.Column);
            }

            return planningYearToColumnMapping;
        }

        public static int RetrieveColumnContainingKey(Worksheet worksheet, string key, int searchRow = 1) {
            int targetColumn = -1;

            // I assume for column keys, the range will never be empty, so calling FpcRetrieveLastCell to know the loop bound should suffice:
            int lastColumnWithItemsInRange = FpcRetrieveLastCell(worksheet).Column;
            // Scans columns 1 through the last used column of the sheet and returns -1 when no
            // cell matches.
            for (int column = 1; column <= lastColumnWithItemsInRange; ++column) {
                string columnCheck = Convert.ToString((object)((Excel.Range)worksheet.Cells[searchRow, column]).Value);

                // The key is compared with the lower-cased cell text, so only a lower-case key can
                // match. Cell "Revenue" matches key "revenue" but not "Revenue".
                if (!string.IsNullOrEmpty(columnCheck) && columnCheck.ToLower().Equals(key)) {
                    targetColumn = column;
                    break;
                }
            }
            return targetColumn;
        }

        // WINDOWS32 TIMEZONE INFORMATION STRUCTURE
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TimeZoneInformation {
            /// <summary>
            /// Must match the Win32 TIME_ZONE_INFORMATION layout: bias, 32-character standard name,
            /// standard date, standard bias, 32-character daylight name, daylight date, daylight
            /// bias. Field order and sizes must not change. CharSet.Unicode makes the names
            /// fixed-size UTF-16 buffers, and access modifiers don't affect marshaling.
            /// </summary>
            public int bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            private Systemtime standardDate;
            public int standardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            internal Systemtime daylightDate;
            public int daylightBias;
        }

        // WINDOWS32 SYSTEM TIME STRUCTURE
        public struct Systemtime {
            /// <summary>
            /// Mirrors Win32 SYSTEMTIME as eight 16-bit fields in this order. Structs are laid out
            /// sequentially by default, so this order is the marshaled order.
            /// </summary>
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
    }  // end of class Common

        
}   // end of name space
