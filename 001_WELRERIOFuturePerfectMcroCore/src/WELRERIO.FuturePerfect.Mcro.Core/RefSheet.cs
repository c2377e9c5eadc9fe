/*
 * Wraps one workbook's reference worksheet through Excel interop so other code can read and write
 * the lists kept on it. The constructor finds the sheet, maps each single-letter flag in row 1 to
 * a column number, and reads the shared first data row for all lists; every other member depends
 * on those fields. Each list family has an IsDefined check that guards its Select, Deselect,
 * Clear, Load, Sort and Get/Put methods. Select methods leave the list range in App.Selection,
 * which the Clear and Sort calls then act on, and Deselect moves the cursor back near row 1. The
 * iterators keep a row cursor and the values read from the current row in fields: call Init, test
 * IsMore, read the properties, then call Next.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core {
    /// <summary>
    /// Column positions and the lists row are fixed when the object is built, so changing the row 1
    /// flags afterwards has no effect until a new instance is created.
    /// </summary>
    public class RefSheet {
        /// <summary>
        /// Source label passed to Common.FpcErrMsg, so reported errors name this class.
        /// </summary>
        const string Classname = "RefSheet";

        /// <summary>
        /// Texts written to, and compared case-insensitively against, the status column of the
        /// ten-row dashboard configuration block.
        /// </summary>
        const string DashboardActiveStatus = "Active";
        const string DashboardInactiveStatus = "Inactive";

        /// <summary>
        /// Excel application whose Selection, Cells, Run and Version members the list methods use;
        /// it is set once in the constructor.
        /// </summary>
        Excel.Application App;
        /// <summary>
        /// First data row shared by every list; 0 means it was not read. The IsDefined checks need
        /// a value above 2, because each Deselect selects the cell two rows above this one, which
        /// must be row 1 or lower.
        /// </summary>
        int _refSheetListsRow;
        /// <summary>
        /// Column numbers found from the row 1 flags; 0 means the flag letter was not present.
        /// </summary>
        int _refSheetNamesCol;
        int _refSheetKeysCol;
        int _refSheetColsCol;
        int _refSheetSheetsCol;
        /// <summary>
        /// When no 'p' flag exists, the constructor copies the 'c' column number here.
        /// </summary>
        int _refSheetWhrUsedCol;
        int _refSheetDiscrCol;
        int _refSheetMenusCol;
        int _refSheetChartsCol;
        int _refSheetConfigsCol;
        /// <summary>
        /// First of a pair of columns: face id numbers here, and image names in the column to its
        /// right.
        /// </summary>
        int _refSheetFaceIdCol;
        int _refSheetConsolCol;
        int _refSheetCaseNamesCol;
        /// <summary>
        /// Menu iterator state: the current row, whether rows remain, and the values read from that
        /// row.
        /// </summary>
        int _miRow;
        bool _miMore;
        string _miItem;
        string _miSubItem;
        string _miMacro;
        int _miFaceId;
        /// <summary>
        /// Chart iterator state, filled by ChartsListIteratorNext.
        /// </summary>
        int _ciRow;
        bool _ciMore;
        int _ciColumn;
        string _ciTitle;
        /// <summary>
        /// Configuration iterator state, filled by ConfigsListIteratorNext.
        /// </summary>
        int _giRow;
        bool _giMore;
        int _giNum;
        string _giName;
        /// <summary>
        /// Number of configurations stored by the most recent ConfigsListGet; CCount returns it.
        /// </summary>
        int _configCount;
        /// <summary>
        /// Consolidation iterator state, filled by ConsolListIteratorNext.
        /// </summary>
        int _coRow;
        bool _coMore;
        string _coName;
        /// <summary>
        /// Set both by ConsolListGet and by the ConsCount getter, so it reflects whichever ran
        /// last.
        /// </summary>
        int _consolCount;
        /// <summary>
        /// Reference worksheet; when it is null the constructor leaves every column and the lists
        /// row at 0, so every IsDefined check returns false.
        /// </summary>
        Excel.Worksheet _shRef;
        /******* Constructor *******/
        internal RefSheet(Excel.Application a) {
            int j;
            string s;
            string msg;
            bool any;

            // With a null application the error is reported and every column and the lists row
            // keep their default of 0, which leaves the object unconfigured.
            App = a;
            if (App == null) {
                Common.FpcErrMsg(Classname, "", 1);
            } else {
                // Each column starts at 0 and keeps that value if its flag letter never appears in
                // row 1.
                _refSheetListsRow = 0;
                _refSheetNamesCol = 0;
                _refSheetKeysCol = 0;
                _refSheetColsCol = 0;
                _refSheetSheetsCol = 0;
                _refSheetWhrUsedCol = 0;
                _refSheetDiscrCol = 0;
                _refSheetMenusCol = 0;
                _refSheetChartsCol = 0;
                _refSheetConfigsCol = 0;
                _refSheetFaceIdCol = 0;
                _refSheetConsolCol = 0;
                    _refSheetCaseNamesCol = 0;

                // The sheet is found through Common.FpcFindSheet; when none is found only the
                // error is reported, and all lists stay undefined.
                _shRef = Common.FpcFindSheet(App, "X");
                if (_shRef == null) {
                    Common.FpcErrMsg(Classname, "No sheet flagged as reference sheet, with X in cell A1", -1);
                } else {
                    // Scans row 1 from column 2 up to the used column count and compares each cell
                    // case-insensitively with the flag letters. When a letter appears twice, the
                    // later column wins: 'k' in columns 5 and 9 gives a keys column of 9.
                    for (j = 2; j <= _shRef.UsedRange.Columns.Count; j++) {
                        // Convert.ToString turns an empty cell's null value into an empty string,
                        // so blank header cells match no flag and do not throw.
                        s = Convert.ToString((object)_shRef.Cells[1, j].get_Value(System.Reflection.Missing.Value));
                        if (s.Equals("n", StringComparison.OrdinalIgnoreCase)) _refSheetNamesCol = j;
                        if (s.Equals("k", StringComparison.OrdinalIgnoreCase)) _refSheetKeysCol = j;
                        if (s.Equals("c", StringComparison.OrdinalIgnoreCase)) _refSheetColsCol = j;
                        if (s.Equals("s", StringComparison.OrdinalIgnoreCase)) _refSheetSheetsCol = j;
                        if (s.Equals("e", StringComparison.OrdinalIgnoreCase)) _refSheetDiscrCol = j;
                        if (s.Equals("p", StringComparison.OrdinalIgnoreCase)) _refSheetWhrUsedCol = j;
                        if (s.Equals("m", StringComparison.OrdinalIgnoreCase)) _refSheetMenusCol = j;
                        if (s.Equals("g", StringComparison.OrdinalIgnoreCase)) _refSheetChartsCol = j;
                        if (s.Equals("h", StringComparison.OrdinalIgnoreCase)) _refSheetConfigsCol = j;
                        if (s.Equals("f", StringComparison.OrdinalIgnoreCase)) _refSheetFaceIdCol = j;
                        if (s.Equals("o", StringComparison.OrdinalIgnoreCase)) _refSheetConsolCol = j;
                        if (s.Equals("b", StringComparison.OrdinalIgnoreCase)) _refSheetCaseNamesCol = j;
                    }

                    // Only a returned value of 0 is treated as missing in the report below; any
                    // other value becomes the shared start row.
                    _refSheetListsRow = Common.FpcGetSheetFlagValue(_shRef, "X", Globals.GRefSheetListsRowDefault, 0);
                    // After this fallback the where-used and cols columns can be the same, so
                    // KeysListLoadWhereUsedCol would write into the cols column.
                    if (_refSheetWhrUsedCol == 0 && _refSheetColsCol > 0)
                        _refSheetWhrUsedCol = _refSheetColsCol;

                    // Only nine settings are checked; the 'p', 'f', 'o' and 'b' flags are optional
                    // and do not trigger the message.
                    msg = "";
                    any = false;

                    if (_refSheetListsRow == 0) {
                        any = true;
                        msg += "ListsRow (Cell A1 flag R)\r\n";
                    }
                    if (_refSheetNamesCol == 0) {
                        any = true; msg += "Names list flag ('n')\r\n";
                    }
                    if (_refSheetKeysCol == 0) {
                        any = true; msg += "Keys list flag ('k')\r\n";
                    }
                    if (_refSheetColsCol == 0) {
                        any = true;
                        msg += "Keys list sheet column flag ('c')\r\n";
                    }
                    if (_refSheetSheetsCol == 0) {
                        any = true;
                        msg += "Keys list sheet name flag ('s')\r\n";
                    }
                    if (_refSheetDiscrCol == 0) {
                        any = true;
                        msg += "Key discrepancy list flag ('e')\r\n";
                    }
                    if (_refSheetMenusCol == 0) {
                        any = true;
                        msg += "Dynamic menu list flag ('m')\r\n";
                    }
                    if (_refSheetChartsCol == 0) {
                        any = true;
                        msg += "Charts/graphs list flag ('g')\r\n";
                    }
                    if (_refSheetConfigsCol == 0) {
                        any = true;
                        msg += "Dashboard configurations list flag ('h')\r\n";
                    }
                    // All missing flags are shown together in one box, and construction still
                    // completes, so lists whose flags were found remain usable.
                    if (any) {
                        msg = "One or more flag values are missing from row 1 of the Reference Sheet.\r\n" + "This should be corrected before using this model\r\n" + msg;
                        MessageBox.Show(msg, "WELRERIO Future PerfectError Condition",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        /*===========================================================
        ' Dynamically populate the DLL Version, Copyright and Client Code
        '*===========================================================*/
        internal void PutDLLVersion(string dllVer, string clientCode = "", string fpVer = "") {
            string str;
            if (_shRef == null) return;

            _shRef.Cells[Globals.GRefSheetDLLVRow, Globals.GRefSheetDLLVCol].Value = dllVer;
            // An empty argument writes an empty string, which clears any text left by an earlier
            // call.
            if (!String.IsNullOrEmpty(clientCode))
                str = "Client Code: " + clientCode;
            else
                str = "";
            _shRef.Cells[Globals.GRefSheetDLLVRow + 1, Globals.GRefSheetDLLVCol].Value = str;
            if (!String.IsNullOrEmpty(fpVer))
                str = "Future Perfect Version: " + fpVer;
            else
                str = "";
            _shRef.Cells[Globals.GRefSheetDLLVRow + 2, Globals.GRefSheetDLLVCol].Value = str;
            // The end year comes from the system clock at call time, so the stored text changes
            // each year the method runs.
            str = "Copyright " + Globals.GCopyrightStartYear + " - " + System.DateTime.Now.Year + " Sample Advisory Group, Inc.";
            _shRef.Cells[Globals.GRefSheetDLLVRow + 3, Globals.GRefSheetDLLVCol].Value = str;
        }
        /*+********************************************************************
        ' List selection function - highlights the entire list for easier edits
        '  assumes 1 row for header
        ' and that the first cell is always used and will contain a name

        ' Start row has been established  is expected priorto this
        '===========================================================================
        */
        internal void KeysListSelect() {
            // Selects the whole keys block, from the leftmost to the rightmost of the four
            // key-related columns. For example, keys 4, sheets 6, cols 5 and where-used 5 give
            // columns 4 to 6. The row extent is measured on the keys column.
            int first = _refSheetKeysCol;
            int last = first;
            if (_refSheetSheetsCol < first) first = _refSheetSheetsCol;
            if (_refSheetColsCol < first) first = _refSheetColsCol;
            if (_refSheetWhrUsedCol < first) first = _refSheetWhrUsedCol; //'if whr used has already been used, this should be a nop
                                                                          //
            if (_refSheetSheetsCol > last) last = _refSheetSheetsCol;
            if (_refSheetColsCol > last) last = _refSheetColsCol;
            if (_refSheetWhrUsedCol > last) last = _refSheetWhrUsedCol;
            // The keys column is the indicator, so the block ends at the first blank key.
            ListSelect(first, last, _refSheetKeysCol);
            return;
        }
        /*'*****************************************
        ' return the selection (cursor)to the reference cell A1
        '*/
        internal void KeysListDeselect() {

            // Selects the keys-column cell two rows above the list start, which is row 1 when the
            // list starts on row 3. The sheet is activated first so that Select can act on it.
            if (!KeysListIsDefined()) return;

            _shRef.Activate();
            _shRef.Cells[_refSheetListsRow - 2, _refSheetKeysCol].Select();
            return;
        }
        /*
        '----------------------------------------------------------------------
        '  Remove all list data
        */
        internal void KeysListClear() {
            // Uses ClearContents, which keeps cell formatting, whereas the other list Clear
            // methods call Clear.
            if (!KeysListIsDefined()) return;

            KeysListSelect();
            // Acts on whatever KeysListSelect left selected.
            App.Selection.ClearContents();
            return;
        }
        /*'----------------------------------------------------------------------
        ' Is List Defined, based on Start indicator in A1
        '*/
        internal bool KeysListIsDefined() {
            // The where-used column is not required here, because it falls back to the cols column
            // in the constructor.
            bool yesno = false;
            if (_refSheetListsRow > 2 && //  '(array)
                _refSheetKeysCol > 0 &&
                _refSheetColsCol > 0 &&
                _refSheetSheetsCol > 0) {
                yesno = true;
            }
            return yesno;
        }
        /*'----------------------------------------------------------------------
        ' Put Keys List
        */
        internal void KeysListLoadKeysCol(ref string[,] loadData, int count) {
            // Writes loadData into count rows of the keys column starting at the lists row; with a
            // lists row of 5 and a count of 3 this is rows 5 to 7. Rows of loadData past count are
            // not written.
            if (!KeysListIsDefined()) return;

            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetKeysCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetKeysCol]].
                Value = loadData;
            return;
        }
        internal void KeysListLoadSheetsCol(ref string[,] loadData, int count) {
            if (!KeysListIsDefined()) return;

            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetSheetsCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetSheetsCol]].
                Value = loadData;
            return;
        }
        /// <summary>
        /// Writes the same count-row block into the where-used column, which may be the cols column
        /// itself.
        /// </summary>
        internal void KeysListLoadWhereUsedCol(ref string[,] loadData, int count) {
            if (!KeysListIsDefined()) return;
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetWhrUsedCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetWhrUsedCol]].
                Value = loadData;
            return;
        }
        /// <summary>
        /// Writes the cols column like the other loaders and then left-aligns the same block.
        /// </summary>
        internal void KeysListLoadColsCol(ref string[,] loadData, int count) {
            if (!KeysListIsDefined()) return;

            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetColsCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetColsCol]].
                Value = loadData;

            // also format these as left aligned
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetColsCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetColsCol]].
                HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            return;
        }
        /*'----------------------------------------------------------------------
        ' the list should be defined before this is called, aand should not contain blanks
        * -------------------------------------*/
        internal void KeysListSortbyKey() {
            // Sorts the selected key block by key and then by sheet name, both ascending. Rows
            // below the first blank key are outside the selection and stay unsorted.
            if (!KeysListIsDefined()) return;

            KeysListSelect();
            // Uses the older Range.Sort call on the selection, not case-sensitive, sorting the
            // rows within the selected columns.
            App.Selection.Sort(_shRef.Cells[_refSheetListsRow, _refSheetKeysCol], Excel.XlSortOrder.xlAscending, _shRef.Cells[_refSheetListsRow, _refSheetSheetsCol],
                System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending,
                Excel.XlYesNoGuess.xlGuess, 1, false, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal,
                Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);
            // Deselect returns the cursor to the cell above the list once the sort is done.
            KeysListDeselect();
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void KeysListSortbySheet() {
            if (!KeysListIsDefined()) return;

            KeysListSelect();
            App.Selection.Sort(_shRef.Cells[_refSheetListsRow, _refSheetSheetsCol], Excel.XlSortOrder.xlAscending, _shRef.Cells[_refSheetListsRow, _refSheetKeysCol],
                System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending,
                Excel.XlYesNoGuess.xlGuess, 1, false, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal,
                Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);
            KeysListDeselect();
            return;
        }
        /*'*****************************************/
        internal void KeysListResetSortButtons() {

            // Runs the workbook macro named in the string; every one of the thirty optional
            // arguments is passed as Missing. No definition check is made first.
            App.Run("Sheet8.resetKeySortButtons", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            return;
        }
        /*'----------------------------------------------------------------------
        ' Define the Names (mostly charting) worksheet list
        ' Single column with two append columns
        '* ------------------------------------*/
        internal bool NamesListSelect() {
            // Returns false without selecting when the names list is undefined; otherwise it
            // selects two columns, the name and its target, measured on the names column.
            bool yesno = false;
            if (!NamesListIsDefined()) return yesno;

            // The name column and the one to its right form the block.
            ListSelect(_refSheetNamesCol, _refSheetNamesCol + 1, _refSheetNamesCol);
            yesno = true;
            return yesno;
        }
        /*'*****************************************
        ' return the selection (cursor)to the reference cell A1
        '*/
        internal void NamesListDeselect() {

            if (!NamesListIsDefined()) return;

            if (_shRef == null)
                return;
            _shRef.Activate();
            _shRef.Cells[_refSheetListsRow - 2, _refSheetNamesCol].Select();
            return;
        }
        internal bool NamesListIsDefined() {
            bool yesno;
            if (_refSheetListsRow > 2 && _refSheetNamesCol > 0)
                yesno = true;
            else
                yesno = false;
            return yesno;
        }
        /*'
       ' creates all defined names and then updates the info columns
       '*/
        internal void NamesListPopulate() {
            // Rebuilds the names list from the workbook's defined names and then marks entries
            // whose target contains an error.
            if (!NamesListIsDefined()) return;

            NamesListSelect();
            // Clear also removes the colour marks from a previous run. Range.ListNames then pastes
            // each name and its target into two columns starting at the anchor cell.
            App.Selection.Clear();  // take out any garbage first
                                    // the next line puts a name column and a target column values
            _shRef.Cells[_refSheetListsRow, _refSheetNamesCol].ListNames();

            // Selects again so the selection matches the new list length.
            NamesListSelect();
            // Row bounds come from the selection. A list starting at row 5 in column 3 with 12
            // names gives rows 5 to 16, with targets read from column 4.
            int first = App.Selection.Row;
            int last = first + App.Selection.Rows.Count - 1;
            int col = App.Selection.Column + 1;
            bool errNameFound = false;

            for (int i = first; i <= last; i++) {
                // App.Cells addresses the active sheet, which ListSelect has just made the
                // reference sheet.
                string s = Convert.ToString((object)App.Cells[i, col].Value);
                int z = 0;
                // A "#" anywhere in the target text, as in an error reference, marks the row; an
                // empty target gives -1 and clears the colour instead.
                z = s.IndexOf("#", StringComparison.OrdinalIgnoreCase);
                if (z >= 0) {
                    App.Cells[i, col].Interior.ColorIndex = Globals.ColorIndexBadName;
                    App.Cells[i, col].Interior.Pattern = Excel.Constants.xlSolid;
                    errNameFound = true;
                } else {
                    App.Cells[i, col].Interior.ColorIndex = (int)Excel.Constants.xlNone;
                }
            }
            // Deselect runs before the macro call and before the message, so the cursor is already
            // back near the header.
            NamesListDeselect();
            // reset the command buttons if any baked into the sheet
            App.Run("Sheet8.resetNamesSortButtons", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);

            // A single message is shown when at least one flagged row was found in the loop.
            if (errNameFound) {
                MessageBox.Show("One or more Excel names have errors.  \r\nLook for the flagged entries in the list on the References Sheet.");
            }
            return;
        }
        /*'*****************************************
        * ------------------------------------*/
        internal void NamesListSortbyName() {
            if (!NamesListIsDefined()) return;

            NamesListSelect();
            // Excel versions below 12 use the older Range.Sort call; later versions use the
            // worksheet's Sort object. Either way the sort is by name and then by target,
            // ascending.
            if (Convert.ToDouble(App.Version) < 12) {
                App.Selection.Sort(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol], Excel.XlSortOrder.xlAscending, _shRef.Cells[_refSheetListsRow, _refSheetNamesCol + 1],
                    System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending,
                    Excel.XlYesNoGuess.xlGuess, 1, false, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal,
                    Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);
            } else {
                // The worksheet Sort object keeps its fields from earlier sorts, so they are
                // cleared before the two keys are added.
                _shRef.Sort.SortFields.Clear();
                _shRef.Sort.SortFields.Add(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol], Excel.XlSortOn.xlSortOnValues,
                    Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortDataOption.xlSortNormal);
                _shRef.Sort.SortFields.Add(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol + 1], Excel.XlSortOn.xlSortOnValues,
                Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortDataOption.xlSortNormal);
                // The range is the data-only selection from NamesListSelect, which is why Header
                // is set to xlNo.
                _shRef.Sort.SetRange(App.Selection);
                _shRef.Sort.Header = Excel.XlYesNoGuess.xlNo;
                _shRef.Sort.MatchCase = false;
                _shRef.Sort.Orientation = Excel.XlSortOrientation.xlSortColumns;
                _shRef.Sort.SortMethod = Excel.XlSortMethod.xlPinYin;
                _shRef.Sort.Apply();
            }
            NamesListDeselect();
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void NamesListSortbySheet() {
            if (!NamesListIsDefined()) return;

            NamesListSelect();
            // Same as NamesListSortbyName, but the target column is the primary key and the name
            // column is the secondary key.
            if (Convert.ToDouble(App.Version) < 12) {
                App.Selection.Sort(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol + 1], Excel.XlSortOrder.xlAscending, _shRef.Cells[_refSheetListsRow, _refSheetNamesCol],
                    System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending,
                    Excel.XlYesNoGuess.xlGuess, 1, false, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal,
                    Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);
            } else {
                // Cleared for the same reason as in the by-name sort, so only these two keys
                // apply.
                _shRef.Sort.SortFields.Clear();
                _shRef.Sort.SortFields.Add(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol + 1], Excel.XlSortOn.xlSortOnValues,
                    Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortDataOption.xlSortNormal);
                _shRef.Sort.SortFields.Add(_shRef.Cells[_refSheetListsRow, _refSheetNamesCol], Excel.XlSortOn.xlSortOnValues,
                Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortDataOption.xlSortNormal);
                _shRef.Sort.SetRange(App.Selection);
                _shRef.Sort.Header = Excel.XlYesNoGuess.xlNo;
                _shRef.Sort.MatchCase = false;
                _shRef.Sort.Orientation = Excel.XlSortOrientation.xlSortColumns;
                _shRef.Sort.SortMethod = Excel.XlSortMethod.xlPinYin;
                _shRef.Sort.Apply();
            }
            NamesListDeselect();
            return;
        }
        /*'----------------------------------------------------------------------
        ' Define the Discrepancis set worksheet list
        ' List is a single column, on the reference sheet
        *-------------------------------------*/
        internal void DiscrListSelect() {
            // A single-column list whose own column serves as the length indicator.
            if (!DiscrListIsDefined()) return;

            ListSelect(_refSheetDiscrCol, _refSheetDiscrCol, _refSheetDiscrCol);
            return;
        }
        /*'*****************************************
        ' return the selection (cursor)to the reference cell A1
        '*/
        internal void DiscrListDeselect() {

            // Like KeysListDeselect, this selects the cell two rows above the list start in this
            // list's column.
            if (!DiscrListIsDefined()) return;

            if (_shRef == null) return;

            _shRef.Activate();
            _shRef.Cells[_refSheetListsRow - 2, _refSheetDiscrCol].Select();
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void DiscrListClear() {

            // Clear removes both values and formatting from the current extent of the list.
            if (!DiscrListIsDefined()) return;

            DiscrListSelect();
            App.Selection.Clear();
            return;
        }
        /*'----------------------------------------------------------------------
        ' Is List Defined, based on Start indicator in A1
        */
        internal bool DiscrListIsDefined() {
            // Needs both a lists row above 2 and a discrepancy column.
            bool yesno;
            if (_refSheetListsRow > 2 && //  'starting row (array)
                _refSheetDiscrCol > 0) //  'column
            {
                yesno = true;
            } else {
                yesno = false;
            }
            return yesno;
        }
        internal void DiscrListLoadCol(ref string[,] loadData, int count) {
            if (!DiscrListIsDefined()) return;

            // Writes count rows starting at the lists row; then it turns off text wrapping on the
            // same block, so entries are shown on a single line.
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetDiscrCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetDiscrCol]].
                Value = loadData;
            // also format these (they very likely end with a % sign, turn off wrapText so that is shows on the screen
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetDiscrCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetDiscrCol]].
                WrapText = false;
            return;
        }
        // Functions to manipulate the Lists of Charst on the reference sheet
        /*'----------------------------------------------------------------------
        */
        internal void ChartsListSelect() {
            if (!ChartsListIsDefined()) return;

            // Selects six columns, from the charts column to the fifth column right of it, with
            // the length measured on the charts column.
            ListSelect(_refSheetChartsCol, _refSheetChartsCol + 5, _refSheetChartsCol);
            return;
        }
        /*-----------------------------------------------
        ' place the cursor somewhere convenient based on starting Row
        */
        internal void ChartsListDeselect() {
            // Selects the cell two rows above the list start in the charts column.
            if (!ChartsListIsDefined()) return;

            _shRef.Activate();
            _shRef.Cells[_refSheetListsRow - 2, _refSheetChartsCol].Select();
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void ChartsListClear() {
            // Removes values and formatting from the current six-column extent of the list.
            if (!ChartsListIsDefined()) return;

            ChartsListSelect();
            App.Selection.Clear();
            return;
        }
        /*'----------------------------------------------------------------------
        ' Is List Defined, based on Start indicator in A1
        */
        internal bool ChartsListIsDefined() {
            // Needs both a lists row above 2 and a charts column.
            bool yesno = _refSheetListsRow > 2 && _refSheetChartsCol > 0;
            return yesno;
        }
        /*'----------------------------------------------------------------------
        ' doesn't clear first; if you want a clear out, here is probably not where to do it
        '*---------------------------------*/
        internal void ChartsListLoadColsCol(ref string[,] loadData, int count) {
            if (!ChartsListIsDefined()) return;

            // Writes the chart column numbers into the charts column itself. Existing rows below
            // count are left as they are.
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetChartsCol],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetChartsCol]].
                Value = loadData;
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void ChartsListLoadPosCol(ref string[,] loadData, int count) {
            if (!ChartsListIsDefined()) return;

            // Writes positions into the column right of the charts column.
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetChartsCol + 1],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetChartsCol + 1]].
                Value = loadData;
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void ChartsListLoadTitlesCol(ref string[,] loadData, int count) {
            if (!ChartsListIsDefined()) return;

            // Writes titles into the second column right of the charts column, which is where the
            // iterator reads titles.
            _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetChartsCol + 2],
                _shRef.Cells[_refSheetListsRow + count - 1, _refSheetChartsCol + 2]].
                Value = loadData;
            return;
        }
        internal void ChartsListSort() {
            if (!ChartsListIsDefined()) return;

            ChartsListSelect();
            // Sorts by chart column number and then by position, both ascending, using the older
            // Range.Sort call.
            App.Selection.Sort(_shRef.Cells[_refSheetListsRow, _refSheetChartsCol], Excel.XlSortOrder.xlAscending, _shRef.Cells[_refSheetListsRow, _refSheetChartsCol + 1],
                System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending, System.Reflection.Missing.Value, Excel.XlSortOrder.xlAscending,
                Excel.XlYesNoGuess.xlGuess, 1, false, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin, Excel.XlSortDataOption.xlSortNormal,
                Excel.XlSortDataOption.xlSortNormal, Excel.XlSortDataOption.xlSortNormal);
            ChartsListDeselect();
            return;
        }
        /*'*----------------------------------------------------------------------
        ' The "Iterator" functions allow one to going through the entire list sequentially
        ' in a specific way, and obtain values, such as Title, Column etc, as properties
        ' Column, Title
        '*---------------------------------*/
        internal void ChartsListIteratorInit() {
            // Sets the cursor one row above the list and then reads once. With a lists row of 5,
            // Init sets the cursor to 4 and Next reads row 5, so the properties hold the first
            // entry right away.
            if (!ChartsListIsDefined()) return;
            // When the list is undefined Init returns early, so IsMore keeps whatever value it had
            // before.
            _ciRow = _refSheetListsRow - 1;
            _ciMore = true;
            ChartsListIteratorNext();
            return;
        }
        /*'-------------------------------*/
        internal void ChartsListIteratorNext() {
            // Each call moves down one row and overwrites the cached title and column number.
            if (!ChartsListIsDefined()) return;
            int c;
            string sc;

            _ciRow++;
            // The title is read from the second column right of the charts column, the same column
            // ChartsListLoadTitlesCol writes.
            _ciTitle = Convert.ToString((object)_shRef.Cells[_ciRow, _refSheetChartsCol + 2].Value).Trim();
            sc = Convert.ToString((object)_shRef.Cells[_ciRow, _refSheetChartsCol].Value).Trim();
            _ciColumn = 0;
            // A number that does not parse leaves the column at 0 rather than throwing.
            if (Int32.TryParse(sc, out c)) _ciColumn = c;
            // A blank title ends iteration. The properties then hold the blank row's values, so
            // they should be read only while IsMore is true.
            if (_ciTitle.Length < 1) _ciMore = false;
            return;
        }
        /*'-------------------------------*/
        internal bool ChartsListIteratorIsMore() {
            return _ciMore;
        }
        /*//---------------------------------
                ' the function Charts List Iterator Next should be call before using these
                '----------------------------------*/
        internal string ChartsTitle {
            get {
                return _ciTitle;
            }
        }
        /*'-------------------------------*/
        internal int ChartsColumn {
            get {
                return _ciColumn;
            }
        }
        /// <summary>
        /// Selects the chart list, which activates the sheet and changes the selection, and then
        /// parses the column number in the last row. Text that does not parse gives 0. For an empty
        /// list the selection is just the start row.
        /// </summary>
        internal int ChartsListLastChartColumn {
            get {
                int retVal = 0;
                int c;
                string sc;

                ChartsListSelect();
                // The last row is the selection's first row plus its row count minus 1.
                int row = App.Selection.Row + App.Selection.Rows.Count - 1;

                sc = Convert.ToString((object)_shRef.Cells[row, _refSheetChartsCol].Value).Trim();
                if (Int32.TryParse(sc, out c)) retVal = c;
                return retVal;
            }
        }
        /*'*----------------------------------------------------------------------
        ' Define the Configs worksheet list
        ' Single column with two append columns
        ' List will start with Default as first item
        '*---------------------------------*/
        internal object CCount {
            // Returns the configuration count boxed as an object, as set by the last
            // ConfigsListGet.
            get {
                return _configCount;
            }
        }
        /*'----------------------------------*/
        // Designed for iterator functions provided
        // Before reading a name, always check IsMore
        internal string ConfigsName {
            // Name and number of the configuration row the iterator is on.
            get {
                return _giName;
            }
        }
        /*'----------------------------------*/
        internal int ConfigsNum {
            get {
                return _giNum;
            }
        }
        /*'*----------------------------------------------------------------------
        // Designed for iterator functions provided
        // Before reading a name, always check IsMore
        '*---------------------------------*/
        internal string MenusListItem {
            // Item, subitem, macro name and face id read from the menu iterator's current row.
            get {
                return _miItem;
            }
        }
        /*'----------------------------------*/
        internal string MenusListSubItem {
            get {
                return _miSubItem;
            }
        }
        /*'----------------------------------*/
        internal string MenusListMacroName {
            get {
                return _miMacro;
            }
        }
        /*'----------------------------------*/
        internal int MenusListFaceId {
            get {
                return _miFaceId;
            }
        }
        /*'*---------------------------------*/
        internal object ConsCount {
            get {
                object retVal = 0;
                string s;
                int j;

                // Recounts on each read and stores the result in _consolCount, overwriting any
                // count from ConsolListGet.
                _consolCount = 0;
                if (!ConsolListIsDefined()) return retVal;

                // Walks down from the lists row to the first blank cell. For entries in rows 5, 6
                // and 7 with row 8 blank, the loop stops with j at 8, and the count is 8 - 1 - 5 +
                // 1 = 3.
                for (j = _refSheetListsRow; j <= _shRef.UsedRange.Rows.Count; j++) {
                    s = Convert.ToString((object)_shRef.Cells[j, _refSheetConsolCol].Value);
                    if (string.IsNullOrEmpty(s)) {
                        break;
                    }
                }
                // The count is the number of rows between the lists row and the row before the one
                // where the loop stopped.
                _consolCount = j - 1 - _refSheetListsRow + 1;
                retVal = _consolCount;
                return retVal;
            }
        }
        /*'*---------------------------------*/
        internal string ConsolName {
            get {
                return _coName;
            }
        }

        /// <summary>
        /// Fills arrays indexed by configuration number. Slot 0 is always "Default", and slots 1
        /// and up come from the sheet rows whose number equals the index.
        /// </summary>
        internal void ConfigsListGet(ref string[] clist, ref int[] configDividerInputColumnList, bool setSpinnerDividingInputColumn = false) {
            if (!ConfigsListIsDefined()) return;

            // Slots 1 to the upper bound are reset; slot 0 is overwritten just below.
            for (int i = 1; i <= clist.GetUpperBound(0); i++) {
                clist[i] = "";
                configDividerInputColumnList[i] = 0;
            }
            clist[0] = "Default";
            // When the flag is set, the spinner column lookup replaces every divider value, slot 0
            // included; otherwise slot 0 takes the divider stored in the row at offset 9.
            configDividerInputColumnList[0] = (setSpinnerDividingInputColumn ? RetrieveColumnOfFirstChartWithSpinners() : GetDefaultConfigurationsDividerInputColumn());

            _configCount = 0;
            if (_refSheetConfigsCol > 0 && _refSheetListsRow > 0) {
                int i = _refSheetListsRow;
                // Reads one row per pass, from the lists row downward, until a row ends the list.
                while (true) {
                    string sA = Convert.ToString((object)_shRef.Cells[i, _refSheetConfigsCol].Value).Trim();
                    // Convert.ToInt32 throws on number text that is not numeric, so every row it
                    // reaches must hold a number or be blank.
                    int a = (sA.Length > 0 ? Convert.ToInt32(sA) : 0);

                    string s = Convert.ToString((object)_shRef.Cells[i, _refSheetConfigsCol + Globals.GDashConfigNameDistanceFromRefSheetConfigsColumn].Value).Trim();

                    int iB = 0;
                    // A divider that does not parse stays 0.
                    int.TryParse(Convert.ToString((object)_shRef.Cells[i, _refSheetConfigsCol + Globals.GDashDividingInputColumnDistanceFromRefSheetConfigsColumn].Value).Trim(), out iB);
                    // With the flag set, the spinner lookup runs again on every row, not just
                    // once.
                    int configDividerInputColumn = (setSpinnerDividingInputColumn ? RetrieveColumnOfFirstChartWithSpinners() : iB);

                    // A blank name or a number below 1 ends the read. ConfigsListPut fills unused
                    // rows with -1 and no name, and puts number 0 in its last row, so reading
                    // stops at the first unused row, or at the number 0 row when no row is unused.
                    if (s.Length < 1 || a < 1) {
                        break;
                    }
                    // A number larger than the array's upper bound is skipped and not counted, but
                    // reading continues. For example, rows (1, "East"), (3, "West") and (0, ...)
                    // set clist[1] and clist[3], give a count of 2, and stop at the third row.
                    if (a <= clist.GetUpperBound(0)) {
                        clist[a] = s;
                        configDividerInputColumnList[a] = configDividerInputColumn;
                        _configCount = _configCount + 1;
                    }
                    i++;
                }
            }
        }
        /*'*----------------------------------------------------------------------
        // writes the configuration numbers, names and divider input columns to the list
         * -------------------------------------*/
        internal void ConfigsListPut(ref string[] clist, ref int[] configDividerInputColumnList) {
            // Rewrites the configuration block with one row per array slot: the used slots first,
            // compacted, then filler rows, with slot 0 placed in the last row.
            if (!ConfigsListIsDefined()) return;

            if (_refSheetConfigsCol > 0 && _refSheetListsRow > 0) {
                int cnt;
                int j;
                // The row count equals the array length, so a ten-element array writes exactly ten
                // rows.
                cnt = clist.GetUpperBound(0) + 1;
                _shRef.Activate();
                // Clears values and formatting from the configs column and the two columns to its
                // right before writing.
                _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetConfigsCol],
                    _shRef.Cells[_refSheetListsRow + cnt - 1, _refSheetConfigsCol + 2]].Select();
                App.Selection.Clear();
                // The number and divider columns start filled with -1, which marks unused rows;
                // the name column stays null and so writes blank cells.
                int[,] col1 = new int[cnt, 1];
                int[,] col3 = new int[cnt, 1];
                // col1.Length equals cnt because the arrays have a single column.
                for (int i = 0; i < col1.Length; i++) {
                    col1[i, 0] = -1;
                    col3[i, 0] = -1;
                }
                string[,] col2 = new string[cnt, 1];

                j = 0;
                // Moves each non-empty name, with its number and divider, to the next free row.
                // With ten slots and names only in slots 2 and 5, row 0 gets (2, name, divider),
                // row 1 gets (5, ...), and rows 2 to 8 keep -1.
                for (int i = 1; i <= clist.GetUpperBound(0); i++)
                    if (!String.IsNullOrEmpty(clist[i])) {
                        col1[j, 0] = i;
                        col3[j, 0] = configDividerInputColumnList[i];
                        col2[j, 0] = clist[i];
                        j = j + 1;
                    }

                // as an extra row, make the cnt row for the main worksheet configuration
                col1[cnt - 1, 0] = 0;
                // The last row, offset 9 for ten slots, holds configuration 0. That is the row
                // GetDefaultConfigurationsDividerInputColumn reads and the one
                // SetConfigurationStatusToActive marks Active during conversion.
                col3[cnt - 1, 0] = configDividerInputColumnList[0];
                col2[cnt - 1, 0] = "Show all dashboard columns";

                // Writes the three columns using the name and divider offsets from Globals.
                _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetConfigsCol],
                    _shRef.Cells[_refSheetListsRow + cnt - 1, _refSheetConfigsCol]].Value = col1;
                _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetConfigsCol + Globals.GDashConfigNameDistanceFromRefSheetConfigsColumn],
                    _shRef.Cells[_refSheetListsRow + cnt - 1, _refSheetConfigsCol + Globals.GDashConfigNameDistanceFromRefSheetConfigsColumn]].Value = col2;
                _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetConfigsCol + Globals.GDashDividingInputColumnDistanceFromRefSheetConfigsColumn],
                    _shRef.Cells[_refSheetListsRow + cnt - 1, _refSheetConfigsCol + Globals.GDashDividingInputColumnDistanceFromRefSheetConfigsColumn]].Value = col3;
            }
            return;
        }

        /// <summary>
        /// Looks through the ten configuration rows for the requested number and returns that row's
        /// divider column. It returns 0 when there is no match or the divider text does not parse.
        /// </summary>
        internal int GetConfigurationDividerInputColumn(int dashboardConfiguration = 0) {
            if (!ConfigsListIsDefined()) return 0;

            if (_refSheetConfigsCol > 0 && _refSheetListsRow > 0) {
                // Exactly ten rows are checked, matching the fixed ten-slot block that
                // ConfigsListPut writes.
                for (int i = 0; i <= 9; i++) {
                    string sA = Convert.ToString((object)_shRef.Cells[_refSheetListsRow + i, _refSheetConfigsCol].Value).Trim();
                    int config = 0;
                    int.TryParse(sA, out config);

                    // The default argument of 0 matches the configuration 0 row.
                    if (config == dashboardConfiguration) {
                        string sB = Convert.ToString((object)_shRef.Cells[_refSheetListsRow + i, _refSheetConfigsCol + Globals.GDashDividingInputColumnDistanceFromRefSheetConfigsColumn].Value).Trim();
                        config = 0;
                        int.TryParse(sB, out config);
                        return config;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the number of the first of the ten rows whose status reads Active, compared
        /// case-insensitively, or 0 if that row's number does not parse.
        /// </summary>
        internal int GetActiveConfiguration() {
            for (int i = 0; i <= 9; i++) {
                int row = _refSheetListsRow + i;
                int col = _refSheetConfigsCol + Globals.GDashConfigStatusDistanceFromRefSheetConfigsColumn;

                string sA = Convert.ToString((object)_shRef.Cells[row, col].Value).Trim();
                if (sA.Equals(DashboardActiveStatus, StringComparison.OrdinalIgnoreCase)) {
                    sA = Convert.ToString((object)_shRef.Cells[row, _refSheetConfigsCol].Value).Trim();
                    int config = 0;
                    int.TryParse(sA, out config);
                    return config;
                }
            }
            // When no row is Active, configuration 0 is marked Active, after converting the block
            // if needed, and 0 is returned.
            SetConfigurationStatusToActive(0); // We are in a legacy state where the last set of configuration column headers is the active configuration column set
            return 0;
        }

        /// <summary>
        /// Converts an old-style block when needed and then marks the requested configuration
        /// Active and any other Active row Inactive.
        /// </summary>
        internal void SetConfigurationStatusToActive(int activeConfiguration = 0) {

            // Conversion happens only when the check below does not find exactly one row numbered
            // 0.
            if (DashboardConfigurationColumnsInLegacyState()) {
                // The active sheet is saved and restored, because ConfigsListPut activates the
                // reference sheet.
                Excel.Worksheet currentWs = (Excel.Worksheet)App.ActiveSheet;
                App.ScreenUpdating = false;

                // We are transitioning from a column-based legacy configurations set to a row-based one, so clean out stuff from the Dashboard sheet.
                string[] cList = new string[10];
                int[] configDividerInputColumnList = new int[10];
                // Reads with the spinner column forced as every divider and writes back, so the
                // block gets the ten-row layout with configuration 0 in the last row.
                ConfigsListGet(ref cList, ref configDividerInputColumnList, true);
                ConfigsListPut(ref cList, ref configDividerInputColumnList);

                // Ten status entries; only the last, which holds configuration 0 after the
                // rewrite, is set to Active.
                string[,] status = new string[10, 1];      // one column of rows
                for (int arrayIndex = 0; arrayIndex < status.Length; arrayIndex++) {
                    if (arrayIndex == 9)
                        status[arrayIndex, 0] = DashboardActiveStatus;
                    else
                        status[arrayIndex, 0] = DashboardInactiveStatus;
                }
                int col = _refSheetConfigsCol + Globals.GDashConfigStatusDistanceFromRefSheetConfigsColumn; // "Active?"
                int lastRow = _refSheetListsRow + 9;
                // Writes the status column for the ten rows, from the lists row to the lists row
                // plus 9.
                _shRef.Range[_shRef.Cells[_refSheetListsRow, col], _shRef.Cells[lastRow, col]].Value = status;

                // Restores the active sheet first, then screen updating.
                currentWs.Activate();
                App.ScreenUpdating = true;
            }

            // Mark the appropriate configuration row as Active
            for (int i = 0; i <= 9; i++) {
                int row = _refSheetListsRow + i;
                // Convert.ToInt32 turns a blank cell's null into 0, so in a block that was never
                // converted, blank rows also match a request for configuration 0.
                int config = Convert.ToInt32(_shRef.Cells[row, _refSheetConfigsCol].Value);

                int col = _refSheetConfigsCol + Globals.GDashConfigStatusDistanceFromRefSheetConfigsColumn; // "Active?"
                // Each row whose number matches is set Active; other rows change only if they are
                // currently Active, which keeps the status text of the rest unchanged.
                if (config == activeConfiguration)
                    _shRef.Cells[row, col].Value = DashboardActiveStatus;
                else if (Convert.ToString((object)_shRef.Cells[row, col].Value).Equals(DashboardActiveStatus, StringComparison.OrdinalIgnoreCase)) {
                    _shRef.Cells[row, col].Value = DashboardInactiveStatus;
                }
            }

        }

        /// <summary>
        /// Counts, among the ten rows, those whose number converts to 0; blank cells count too.
        /// </summary>
        internal bool DashboardConfigurationColumnsInLegacyState() {
            int hitCount = 0;
            for (int i = 0; i <= 9; i++) {
                int row = _refSheetListsRow + i;
                int config = Convert.ToInt32(_shRef.Cells[row, _refSheetConfigsCol].Value);
                if (config == 0)
                    hitCount++;
            }
            // After ConfigsListPut only the last row holds 0 and unused rows hold -1, giving a
            // count of exactly 1. A block with three configurations and seven blank rows gives 7
            // and is treated as old-style.
            return (hitCount != 1);
        }

        /// <summary>
        /// Reads the divider stored in the row at offset 9, where ConfigsListPut places
        /// configuration 0; text that does not parse gives 0.
        /// </summary>
        internal int GetDefaultConfigurationsDividerInputColumn() {
            if (!ConfigsListIsDefined()) return 0;

            int i = 0;
            // Nine is the offset of the last of the ten fixed rows.
            int defaultRow = 9;
            if (_refSheetConfigsCol > 0 && _refSheetListsRow > 0) {
                int.TryParse(Convert.ToString((object)_shRef.Cells[(_refSheetListsRow + defaultRow), (_refSheetConfigsCol + Globals.GDashDividingInputColumnDistanceFromRefSheetConfigsColumn)].Value).Trim(), out i);
                return i;
            }
            return 0;
        }

        /// <summary>
        /// Needs both a lists row above 2 and a configs column.
        /// </summary>
        internal bool ConfigsListIsDefined() {
            bool yesno = false;
            if (_refSheetListsRow > 2 && //  'starting row (array)
                _refSheetConfigsCol > 0) //  'column
            {
                yesno = true;
            }
            return yesno;
        }
        /*'*----------------------------------------------------------------------
        // Configs List Iterator
        // The "Iterator" functions allow one to going through the entire list sequentially
        // in a specific way, and obtain values, such as Name, Num, etc as properties
        '*---------------------------------*/
        internal void ConfigsListIteratorInit() {
            // Same pattern as the chart iterator: the cursor starts one row above the list, and
            // Next loads the first row.
            if (!ConfigsListIsDefined()) return;
            _giRow = _refSheetListsRow - 1;
            _giMore = true;
            ConfigsListIteratorNext();
            return;
        }
        /*'*---------------------------------*/
        internal void ConfigsListIteratorNext() {
            if (!ConfigsListIsDefined()) return;
            // Moves down one row and reads the name first; the number is read only for a named
            // row.
            _giRow++;
            _giName = Convert.ToString((object)_shRef.Cells[_giRow, _refSheetConfigsCol + Globals.GDashConfigNameDistanceFromRefSheetConfigsColumn].Value).Trim();
            // A blank name ends iteration and resets the number to 0. After ConfigsListPut this is
            // the first -1 filler row, so the configuration 0 row is reached only when all slots
            // before it are used.
            if (_giName.Length < 1) {
                _giMore = false;
                _giNum = 0;
            } else {
                // Parses the number text with Convert.ToInt32, which throws if a named row's
                // number is not numeric.
                _giNum = Convert.ToInt32(Convert.ToString((object)_shRef.Cells[_giRow, _refSheetConfigsCol].Value));
            }
            return;
        }
        /*'*---------------------------------*/
        internal bool ConfigsListIteratorIsMore() {
            return _giMore;
        }
        /*'*----------------------------------------------------------------------
        ' The "Iterator" functions allow one to going through the entire list sequentially
        ' in a specific way, and obtain values, such as Item, etc as properties
        '*---------------------------------*/
        internal void MenusListIteratorInit() {
            // Same start pattern as the other iterators: one row above the list, then a first
            // read.
            if (!MenusListIsDefined()) return;
            _miRow = _refSheetListsRow - 1;
            _miMore = true;
            MenusListIteratorNext();
            return;
        }
        /*'-------------------------------*/
        internal void MenusListIteratorNext() {
            if (!MenusListIsDefined()) return;
            _miRow++;
            // Reads the item, the subitem one column to the right and the macro three columns to
            // the right.
            _miItem = Convert.ToString((object)_shRef.Cells[_miRow, _refSheetMenusCol].Value).Trim();
            _miSubItem = Convert.ToString((object)_shRef.Cells[_miRow, _refSheetMenusCol + 1].Value).Trim();
            _miMacro = Convert.ToString((object)_shRef.Cells[_miRow, _refSheetMenusCol + 3].Value).Trim();

            try {
                // The face id is taken from five columns right of the menus column; blank or
                // non-numeric text throws inside Convert and is turned into 0.
                _miFaceId = Convert.ToInt32(Convert.ToString((object)_shRef.Cells[_miRow, _refSheetMenusCol + 5].Value));
            } catch {
                _miFaceId = 0;
            }
            // Iteration ends only when both item and subitem are blank, so a row with just a
            // subitem still counts.
            if (_miItem.Length < 1 && _miSubItem.Length < 1) _miMore = false;
            return;
        }
        internal bool MenusListIteratorIsMore() {
            return _miMore;
        }
        /*'-------------------------------*/
        internal bool MenusListIsDefined() {
            // Needs both a lists row above 2 and a menus column.
            bool yesno = _refSheetListsRow > 2 && _refSheetMenusCol > 0;
            return yesno;
        }
        /*'************************************
        ' Load Custom faceId menu icons
        ' Define the Images Ids worksheet (on Reference Sheet) list
        ' Single column with two append columns
        '*---------------------------------*/
        internal int FaceIdListGet(ref int[] faceId, ref string[] imageMso) {
            // Returns 0 without changes when the list is undefined or the two arrays have
            // different upper bounds.
            int retVal = 0;
            if (!FaceIdListIsDefined()) return retVal;
            // Size of both arrays should be the same
            if (faceId.GetUpperBound(0) != imageMso.GetUpperBound(0)) return retVal;

            // clean the array
            for (int i = 0; i < faceId.GetUpperBound(0); i++) {
                // Resets slots 0 up to the upper bound minus 1.
                faceId[i] = 0;
                imageMso[i] = "";
            }

            // Counts the pairs stored so far; it is also the next slot index and the return value.
            int returnSize = 0;
            if (_refSheetFaceIdCol > 0 && _refSheetListsRow > 0) {
                int i = _refSheetListsRow;

                while (true) {
                    // A blank id becomes 0; non-blank text that is not numeric makes
                    // Convert.ToInt32 throw.
                    string sA = Convert.ToString((object)_shRef.Cells[i, _refSheetFaceIdCol].Value).Trim();  // faceId
                    int idA;
                    if (sA.Length > 0) {
                        idA = Convert.ToInt32(sA);
                    } else {
                        idA = 0;
                    }


                    string sB = Convert.ToString((object)_shRef.Cells[i, _refSheetFaceIdCol + 1].Value).Trim(); //imageMso

                    // A row with no image name or an id below 1 ends the list.
                    if (sB.Length < 1 || idA < 1) {
                        break;
                    }
                    // Stores at most upper-bound entries. With arrays of length 4 (upper bound 3)
                    // and five rows on the sheet, three pairs are stored; on the fourth row the
                    // count is set to 3 and reading stops.
                    if (returnSize < faceId.GetUpperBound(0)) {
                        faceId[returnSize] = idA;
                        imageMso[returnSize] = sB;

                    } else {
                        // we've reached the limit of the sizes of the arrays faceId[], and imageMso[]
                        returnSize = faceId.GetUpperBound(0);
                        // The count returned is the upper bound, not the number of rows on the
                        // sheet.
                        break;
                    }
                    returnSize += 1;
                    i += 1;
                }
            }
            // Returns how many pairs were stored, starting at index 0.
            retVal = returnSize;
            return retVal;
        }
        /*'*----------------------------------*/
        internal bool FaceIdListIsDefined() {
            bool yesno = _refSheetListsRow > 2 && _refSheetFaceIdCol > 0;
            return yesno;
        }
        /*'**********************************
        ' Case name --- retrieves the configured value or returns "Case " and the number
        *-------------------------------------*/
        internal string CaseNameGet(int n) {
            // Returns the text in the case-names column for case n, or "Case " followed by n when
            // the list is undefined or the cell is blank.
            string retVal;
            int i;
            string s = "";
            if (CaseNamesListIsDefined()) {
                // n counts from 1: with a lists row of 5, n = 3 reads row 7.
                i = _refSheetListsRow + (n - 1);
                s = Convert.ToString((object)_shRef.Cells[i, _refSheetCaseNamesCol].Value).Trim();
            }
            // An undefined list leaves s empty, so the fallback name is used; n = 3 gives "Case
            // 3".
            if (s.Length < 1) {
                s = "Case " + Convert.ToString(n);
            }
            retVal = s;
            return retVal;
        }
        /*'*----------------------------------*/
        internal bool CaseNamesListIsDefined() {
            // Needs both a lists row above 2 and a case-names column.
            bool yesno = _refSheetListsRow > 2 && _refSheetCaseNamesCol > 0;
            return yesno;
        }
        //--- Customer consolidation sheets
        /*'*----------------------------------------------------------------------
        // Customer Consolidation sheets   List
        free form; only first columns is used
        * -------------------------------------*/
        internal void ConsolListSelect() {
            // A single column whose own cells are used to measure the list length.
            if (!ConsolListIsDefined()) return;
            ListSelect(_refSheetConsolCol, _refSheetConsolCol, _refSheetConsolCol);
            return;
        }
        /*-----------------------------------------------
        ' place the cursor somewhere convienent based on starting Row
        */
        internal void ConsolListDeselect() {
            // Selects the cell two rows above the list start in the consolidation column.
            if (!ConsolListIsDefined()) return;

            _shRef.Activate();
            _shRef.Cells[_refSheetListsRow - 2, _refSheetConsolCol].Select();
            return;
        }
        /*'----------------------------------------------------------------------
        */
        internal void ConsolListClear() {
            // Removes values and formatting from the current extent of the list.
            if (!ConsolListIsDefined()) return;

            ConsolListSelect();
            App.Selection.Clear();
            return;
        }

        /*----------------------------------------------------------------------
        ' Is List Defined, based on Start indicator in A1
        ------------------------------------------------------------------------ */
        internal bool ConsolListIsDefined() {
            // Needs both a lists row above 2 and a consolidation column.
            bool yesno = _refSheetListsRow > 2 && _refSheetConsolCol > 0;
            return yesno;
        }
        /*
        ----------------------------------------------------------------------
        ' Get the worksheet entiries and put in in the array clist
        * -------------------------------------*/
        internal void ConsolListGet(ref string[] clist) {
            // Fills clist from the top of the column down to the first blank cell, and counts
            // every entry read.
            if (!ConsolListIsDefined()) return;

            // Every slot, including the last, is reset to an empty string.
            for (int i = 0; i <= clist.GetUpperBound(0); i++) {
                clist[i] = "";
            }

            _consolCount = 0;
            if (_refSheetConsolCol > 0 && _refSheetListsRow > 0) {
                int i = _refSheetListsRow;
                // Each non-blank row adds one entry; the first blank cell stops the read.
                while (true) {
                    string s = Convert.ToString((object)_shRef.Cells[i, _refSheetConsolCol].Value).Trim();
                    if (s.Length < 1) {
                        break;
                    }
                    // Entries past the array's capacity are counted but not stored. With a
                    // three-slot array and five names, three are stored and the count is 5.
                    if (_consolCount <= clist.GetUpperBound(0)) {
                        clist[_consolCount] = s;
                    }
                    _consolCount += 1;
                    i += 1;
                }
            }
            return;
        }
        /* '*----------------------------------------------------------------------
        // writes the non-empty entries of clist to the list
         //----------------------------------- */
        internal void ConsolListPut(ref string[] clist) {
            // Replaces the list with the non-empty entries of clist, compacted to the top, and
            // writes exactly as many rows as the array has slots.
            if (!ConsolListIsDefined()) return;

            if (_refSheetConsolCol > 0 && _refSheetListsRow > 0) {
                // The row count equals the array length, including empty slots.
                int cnt = clist.GetUpperBound(0) + 1;
                // Clears the current extent first, so an old list longer than the array leaves no
                // leftover rows.
                ConsolListClear();
                // Slots left unfilled stay null and are written as blank cells after the compacted
                // names.
                string[,] col1 = new string[cnt, 1];
                int j = 0;
                for (int i = 0; i <= clist.GetUpperBound(0); i++) {
                    if (!string.IsNullOrEmpty(clist[i])) {
                        col1[j, 0] = clist[i];
                        j = j + 1;
                    }
                }
                // Writes rows from the lists row down to the lists row plus cnt minus 1.
                _shRef.Range[_shRef.Cells[_refSheetListsRow, _refSheetConsolCol],
                    _shRef.Cells[_refSheetListsRow + cnt - 1, _refSheetConsolCol]].Value = col1;
            }
            return;
        }

        /*'*----------------------------------------------------------------------
        // Consolidation sheets list Iterator
        // The "Iterator" functions allow one to going through the entire list sequentially
        // in a specific way, and obtain values
        *---------------------------------*/
        internal void ConsolListIteratorInit() {
            // Same start pattern as the other iterators: one row above the list, then a first
            // read.
            if (!ConsolListIsDefined()) return;
            _coRow = _refSheetListsRow - 1;
            _coMore = true;
            ConsolListIteratorNext();
            return;
        }
        /*'-------------------------------*/
        internal void ConsolListIteratorNext() {
            if (!ConsolListIsDefined()) return;
            // Each call reads the next row's name.
            _coRow++;
            _coName = Convert.ToString((object)_shRef.Cells[_coRow, _refSheetConsolCol].Value).Trim();
            // A blank name ends iteration; the last name read is then empty.
            if (_coName.Length < 1) _coMore = false;
            return;
        }

        /*'*---------------------------------*/
        internal bool ConsolListIteratorIsMore() {
            return _coMore;
        }

        /*----------------------------------------------------------------------
        ' Private used to standardize list selection by theparameters
        ' note this selects only data portion, not the headers
        ------------------------------------- */
        void ListSelect(int firstCol, int lastCol, int indicatorCol) {
            // Finds the last data row by walking down the indicator column from the lists row
            // until a blank cell or the used row count is reached.
            int i = _refSheetListsRow;
            // The used row count limits the walk, so a column with no blank cell stops at that
            // row.
            while (i <= _shRef.UsedRange.Rows.Count) {
                string s = Convert.ToString((object)_shRef.Cells[i, indicatorCol].Value);
                if (string.IsNullOrEmpty(s)) {
                    break;
                }
                i += 1;
            }
            // With a lists row of 5 and entries in rows 5 to 8, the walk stops at 9, giving a last
            // row of 8. An empty list is raised to the start row, so one row is still selected.
            int lastRow = i - 1;
            if (lastRow < _refSheetListsRow)
                lastRow = _refSheetListsRow;

            // The sheet is activated before Select, because a range can be selected only on the
            // active sheet.
            _shRef.Activate();
            _shRef.Range[_shRef.Cells[_refSheetListsRow, firstCol], _shRef.Cells[lastRow, lastCol]].Select();
            return;
        }

        private int RetrieveColumnOfFirstChartWithSpinners() { // #1350
            // Finds the worksheet named by the flag, so its used column count can serve as the
            // fallback result.
            Excel.Worksheet dashSheet = Common.FpcFindSheet(App, "D");
            int columns = dashSheet.UsedRange.Columns.Count;
            // Asks Common for the first column holding a form-control spinner that matches the
            // given property names and values; -1 means none was found.
            int first = Common.FpcRetrieveFirstColumnContainingObjectOfType(App, "D", Microsoft.Office.Core.MsoShapeType.msoFormControl, Excel.XlFormControl.xlSpinner,
                new string[] { "LinkedCell", "LinkedCell" }, new string[] { "CurrentYearSwitch", "SumYears" }, new bool[] { false, false }, -1);
            // When no form-control spinner is found, it searches again for an ActiveX spin button
            // with the same property filter.
            if (first == -1) {
                first = Common.FpcRetrieveFirstColumnContainingObjectOfType(App, "D", Microsoft.Office.Core.MsoShapeType.msoOLEControlObject, "Forms.SpinButton.1",
                    new string[] { "LinkedCell", "LinkedCell" }, new string[] { "CurrentYearSwitch", "SumYears" }, new bool[] { false, false }, -1);
                // When neither search finds one, the result is the used column count of that
                // sheet.
                first = (first == -1) ? columns : first;
            }
            return first;
        }

    }
}
