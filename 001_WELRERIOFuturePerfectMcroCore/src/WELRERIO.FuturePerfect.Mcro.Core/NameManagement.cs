/*
 * Maintains Excel workbook names tied to rows of the active sheet, using the Excel interop
 * application passed to the constructor. NameDefinition walks every row of every selected area,
 * reads the wanted name from the definition column, settles clashes with names used elsewhere or
 * already on the row through two reusable dialogs, defines a name over the row's name columns, and
 * keeps a matching "lbl_" name on the label column when the freeze-flag cell holds an L. Writes to
 * definition cells are queued through ColIAddEntry into parallel arrays that NameDefinition sets
 * up, and are applied after each area's rows. findName reports its match through the shared
 * _oldName field, which NameDefinition reads right after calling it. NameCleanup deletes names
 * marked with the bad-name colour in a names list, and ChartSeriesNameManager rebuilds a selected
 * chart series formula from a chosen name and the "year_labels" name.
 */
using System;
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// Holds per-run state for NameDefinition: the queued definition-cell writes and _oldName,
    /// which both NameDefinition and findName write.
    /// </summary>
    public class NameManagement : WELRERIO.FuturePerfect.Mcro.Interfaces.INameManagement
    {
        private const string Classname = "NameManagement";
        private const string PrefixSeriesData   = "cht_";
        private const string PrefixSeriesLegend = "lgd_";
        /// <summary>
        /// Prefix of the per-row label-column name that NameDefinition creates or removes and that
        /// findName searches for.
        /// </summary>
        private const string PrefixLabel		= "lbl_";

        /// <summary>
        /// Colour indexes queued with each definition-cell write: BLACK_NDX for normal entries,
        /// RED_NDX for names that Excel refused to add.
        /// </summary>
        private const int BLACK_NDX = 0;
        private const int RED_NDX   = 9;
        private Excel.Application App;
        /// <summary>
        /// Queued definition-cell writes: target cell, text and colour index share one index across
        /// the three arrays; _topColI is the count used and _colISize the capacity.
        /// </summary>
        private Excel.Range[] _colI;
        private string[]   _colIname;
        private object[] _colIColorNdx;
        private int _topColI;
        private int _colISize;
        /// <summary>
        /// Name found on the current row, set by the row-name lookup in NameDefinition or by
        /// findName, where it is "" when nothing matches.
        /// </summary>
        private string _oldName;

        internal NameManagement(Excel.Application a)
        {
            App = a;

            // A null application is reported through Common.FpcErrMsg, but the object is still
            // created with App set to null.
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }

        internal void NameDefinition()
        {
            Forms.FrmNaming01 frm1 = null;
            Forms.FrmNaming02 frm2 = null;
            Excel.Range[] area;
            Excel.Range sel;
            Excel.Range nm = null;
            Excel.Worksheet ws;
            int n, h, i, k, cnt, r, remOption;
            int ns, nc, ni, ne;
            int oldStart = 0, oldEnd = 0;
            int nameStartCol, nameEndCol, nameDefCol;
            object cellFlag;
            string newName, prefNm, rngName, refersTo, msg, gfl;
            bool flg3, flg4, isBlank, good, invalidNameDetected, globalDeleted;
            bool colIWarning = false;
            bool globalWarning = false;
            string msggbl = null;

            // Stops when the column mapping call returns false; the Globals column numbers read
            // below are only used after it succeeds.
            if (!Common.FpcColumnMap(App)) return;

            ws = (Excel.Worksheet)App.ActiveSheet;
            // A true result from the unprotect call means stop, so no names are touched on that
            // sheet.
            if (Common.FpcUnprotectSheet(ws, true))
                return;
            
            invalidNameDetected = false;
            globalDeleted = false;

            // The queue is rebuilt on every call so writes left from an earlier run are never
            // applied; it starts at 200 slots and ColIAddEntry grows it by 100 when full.
            _colISize   = 200;
            _topColI    = 0;
            _colI       = new Excel.Range[_colISize];
            _colIname   = new string[_colISize];
            _colIColorNdx = new object[_colISize];

            nameStartCol = Globals.GNameStartColumn;
            nameEndCol   = Globals.GNameEndColumn;
            nameDefCol   = Globals.GNameDefColumn;

            try
            {
                // Reading Areas fails when the selection is not a cell range, for example a chart
                // element, so the user is told and nothing changes.
                n = App.Selection.Areas.Count;
            }
            catch
            {
                MessageBox.Show("A problem occurred during name management. Make sure you made a valid selection");
                return;
            }
                
            // Areas is a 1-based COM collection, so area[i] holds Areas[i + 1].
            area = new Excel.Range[n];
            for (i = 0; i < n; i++)
            {
                area[i] = App.Selection.Areas[i + 1];
            }

            int totalRows = 1;
            Forms.FrmProgressBar fp = new WELRERIO.FuturePerfect.Mcro.Core.Forms.FrmProgressBar();
            fp.Title = "Name Definition";
            fp.MsgText = "updating the selected named range definitions.";
            fp.Min = 1;
            for (k = 0; k < n; k++)
            {
                sel = area[k];
                cnt = sel.Rows.Count;

                // nc is the first sheet row of the area and ns the last; for an area covering rows
                // 5 to 8, cnt is 4 and ns is 5 + 4 - 1 = 8.
                nc = sel.Row;
                ns = nc + cnt - 1;
                for (h = nc; h <= ns; h++)
                {
                    remOption = 1;
                    
                    // 0) get desired name in cell a in
                    newName = Convert.ToString((object)ws.Cells[h, nameDefCol].Value).Trim();
                    // A cell holding just "name", in any letter case, counts as blank.
                    if (newName.ToLower() == "name") newName = "";
                    if (newName.Length > 0)
                        isBlank = false;
                    else
                        isBlank = true;
                    // Spaces become underscores only after the blank check, since Excel names
                    // cannot contain spaces.
                    newName = newName.Replace(" ", "_");

                    // set up progress message
                    if (!fp.Visible) fp.ShowForm();
                    // Progress counts the rows of earlier areas plus the rows reached so far in
                    // this one, including the current row; with areas of 3 and 4 rows and h on the
                    // second row of the second area, cnt - (ns - h) is 4 - 2 = 2, so Progress is 5
                    // of Max 7.
                    int sum = 0;
                    totalRows = 0;
                    for (int g = 0; g < area.Length; g++)
                    {
                        sum += area[g].Rows.Count;
                        if (k > g)
                            totalRows += area[g].Rows.Count;
                        else if (k == g)
                            totalRows += cnt - (ns - h);
                    }
                    fp.Max = sum;
                    fp.Progress = totalRows;
                    // Names already changed stay changed, and the writes still queued for this
                    // area are never applied.
                    if (fp.Cancelled)
                    {
                        MessageBox.Show("You canceled this operation and not all named definitions have been changed. \r\nIt's probably a good idea to go back to your last backup.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        fp.Close();
                        App.Calculate();
                        App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                        App.ScreenUpdating = true;
                        return;
                    }

                    // 1) validate the desired name
                    App.ScreenUpdating = false;
                    App.Calculation = Excel.XlCalculation.xlCalculationManual;
                    
                    // 
                    // Check for and fix duplicate Names if they exist
                    // 
                    while (!isBlank)
                    {
                        good = true;
                        try
                        { 
                            // Names.Item or RefersToRange throws when the name is not defined or
                            // does not refer to a range, and either case counts as free.
                            nm = App.ActiveWorkbook.Names.Item(newName, Type.Missing, Type.Missing).RefersToRange;
                        }
                        catch (Exception)
                        {
                            good = false;
                        }

                        if (good)                           // divert: if is duplicate and do not have a choice yet
                        {
                            r = nm.Row;
                            rngName = nm.Worksheet.Name;
                            // A name that already starts on this row of this sheet counts as free;
                            // Names.Add below then defines it again over the name columns.
                            if (r == h && rngName == ws.Name)
                            {
                                isBlank = true;
                            }
                            else
                            {
                                // One dialog instance serves every row so its RememberChoice and
                                // Choice carry over for the whole run.
                                if (frm1 == null) frm1 = new Forms.FrmNaming01();
                                // The dialog is skipped only when a remembered choice is 1; choice
                                // 2 needs a fresh name for every clash, so it always asks again.
                                if (!frm1.RememberChoice || frm1.Choice == 2)    // a remembered new name is taken now: ask for another
                                {
                                    msg = "Sheet: " + ws.Name + "    Row: " + h + "\r\n";
                                    msg += "Name: " + newName + "\r\n";
                                    msg += "The name you're wishing to define, in column " + Common.FpcColumnString(Globals.GNameDefColumn) 
                                        + ", is already in use elsewhere in the model (in Sheet: " + rngName + ", Row: " + r + ").  "
                                        + "Choose one of the actions below, and click the GO button, or else CANCEL.";
                                    frm1.MessageText = msg;
                                    frm1.NameText = newName;
                                    frm1.Choice1Caption = "Change the definition of " + newName + " to refer to this row";
                                    frm1.Choice2Caption = "Leave the definition of " + newName + " alone, and use the new name I'm entering below for this row";
                                    frm1.StartPosition = FormStartPosition.CenterScreen;
                                    frm1.ShowDialog();

                                    if (!frm1.ContinueOn)
                                    {
                                        App.ScreenUpdating = true;
                                        App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                        App.Calculate();
                                        if (fp.Visible) fp.Close();
                                        frm1.Dispose();
                                        frm1 = null;
                                        return;
                                    }
                                }
                                // Choice 1 takes the name from its other row, deletes it and
                                // queues clearing that row's definition cell; choice 2 queues the
                                // typed name into this row's definition cell and loops to check
                                // it.
                                if (frm1.Choice == 1)
                                {
                                    nm.Name.Delete();
                                    ColIAddEntry((Excel.Range)nm.Worksheet.Cells[r,nameDefCol], "", BLACK_NDX);
                                    isBlank = true;
                                    globalDeleted = true;
                                }
                                else if (frm1.Choice == 2)
                                {
                                    newName = frm1.txtNewName.Text;
                                    ColIAddEntry((Excel.Range)ws.Cells[h,nameDefCol], newName, BLACK_NDX);
                                }
                            }
                        }
                        else
                        {
                            isBlank = true;
                        }
                    }

                    flg3 = false;
                    // Runs its body exactly once; setting flg3 inside only marks the row as
                    // settled.
                    for (; !flg3; flg3 = true)
                    {
                        //
                        // Check for and fix if this row already has a name defined
                        // 
                        flg4 = true;
                        try
                        {
                            // Reading Name on a range throws when that exact span has no name,
                            // which leaves flg4 false.
                            _oldName = App.Range[ws.Cells[h, nameStartCol], ws.Cells[h, nameEndCol]].Name.Name;
                        } 
                        catch
                        {
                            flg4 = false;
                        }
                        if (flg4)
                        {
                            oldStart = nameStartCol;
                            oldEnd = nameEndCol;
                        }
                        else {                      // try fallback
                            flg4 = true;
                            try
                            {
                                // If the name columns hold no name, the fixed span of columns 1 to
                                // 28 is tried, and oldStart and oldEnd record whichever span
                                // matched so the later Delete hits the same one.
                                _oldName = App.Range[ws.Cells[h, 1],ws.Cells[h, 28]].Name.Name;
                            } 
                            catch (Exception)
                            {
                                flg4 = false;
                            }
                            if (flg4)
                            {
                                oldStart = 1;
                                oldEnd = 28;
                            }
                        }
                        
                        if (flg4 && _oldName == newName)    // skip to next row if name is already as we want it
                        {
                            flg3 = true;
                        }
                        else if (flg4 && (string.IsNullOrEmpty(newName)))  // skip to next row on blank name in definition
                        {
                            flg3 = true;
                            App.Range[ws.Cells[h, oldStart], ws.Cells[h, oldEnd]].Name.Delete();
                            ColIAddEntry((Excel.Range)ws.Cells[h,nameDefCol], "", BLACK_NDX);
                            globalDeleted = true;
                        }
                        else if (flg4)
                        {
                            if (frm2 == null) frm2 = new Forms.FrmNaming02();
                            // The second dialog is shown until the user ticks RememberChoice,
                            // after which the stored Choice applies to every later row that
                            // already has a name.
                            if (!frm2.RememberChoice)
                            {
                                msg = "Sheet: " + ws.Name + "    Row: " + h + "\r\n";
                                msg += "Existing name: " + _oldName + "\r\n";
                                msg += "Requested name: " + newName + "\r\n";
                                msg += "There is already an Excel name defined for this row. "
                                    + "Please choose one of the actions below, and click the GO button, or else CANCEL.";
                                frm2.MessageText = msg;
                                frm2.StartPosition = FormStartPosition.CenterScreen;
                                frm2.ShowDialog();

                                if (!frm2.ContinueOn)
                                {
                                    App.ScreenUpdating = true;
                                    App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                                    App.Calculate();
                                    if (fp.Visible) fp.Close();
                                    frm2.Dispose();
                                    frm2 = null;
                                    return;
                                }
                            }
                            switch (frm2.Choice)
                            {
                                // The blank queued here is overwritten by the newName entry queued
                                // in step 4, since queued writes are applied in order.
                                case 1:			// delete existing and put new name in defition column.
                                    App.Range[ws.Cells[h, oldStart], ws.Cells[h, oldEnd]].Name.Delete();
                                    ColIAddEntry((Excel.Range)ws.Cells[h,nameDefCol], "", BLACK_NDX);
                                    globalDeleted = true;
                                    break;
                                case 2:			// fix name in defition column (ie revert to old name)
                                    // Setting isBlank false skips step 4, so the old name stays
                                    // and the definition cell goes back to it; remOption 2 also
                                    // keeps the row's label name.
                                    isBlank = false;
                                    ColIAddEntry((Excel.Range)ws.Cells[h,nameDefCol], _oldName, BLACK_NDX);
                                    remOption = 2;
                                    break;
                                case 3:			// continue and write new name
                                    // Option 3 keeps the old name and lets step 4 add the new name
                                    // over the same row as well.
                                    remOption = 3;
                                    break;
                            }
                        }
                    }
                    

                    // 4) name cell
                    if (isBlank && newName.Length > 0)
                    {
                        // Sheet names with spaces must be quoted inside the RefersTo formula.
                        if (ws.Name.Contains(" "))
                            prefNm = "'" + ws.Name + "'";
                        else
                            prefNm = ws.Name;

                        // R1C1 reference over the name columns of this row; for sheet "Plan A",
                        // row 12 and columns 3 to 40 it reads ='Plan A'!R12C3:R12C40.
                        refersTo = "=" + prefNm + "!R" + h + "C" + nameStartCol + ":R" + h + "C" + nameEndCol;

                        cellFlag = BLACK_NDX;
                        try
                        {
                            // Names.Add throws for a name Excel rejects, and that row's definition
                            // cell is then queued in RED_NDX instead of BLACK_NDX.
                            App.ActiveWorkbook.Names.Add(newName, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, refersTo,
                                Type.Missing);
                        }
                        catch
                        {
                            cellFlag = RED_NDX;
                            invalidNameDetected = true;
                        }

                        ColIAddEntry((Excel.Range)ws.Cells[h,nameDefCol], newName, cellFlag);
                    }



                    // 5) global naming of start/end
                    flg3 = false;
                    // An L anywhere in the freeze-flag cell, in either case, asks for a label name
                    // on this row.
                    gfl = Convert.ToString((object)ws.Cells[h, Globals.GFreezeFlagColumn].Value);
                    if (!string.IsNullOrEmpty(gfl))
                    {
                        if (gfl.IndexOf("L", StringComparison.OrdinalIgnoreCase) >= 0) flg3 = true;
                    }

                    // The label name covers the label column only, since ni and ne are the same
                    // column.
                    ni = Globals.GNameLabelColumn;
                    ne = Globals.GNameLabelColumn;

                    rngName = PrefixLabel;

                    // The label name is "lbl_" followed by the row's name, for example lbl_Revenue
                    // for Revenue.
                    prefNm = rngName + newName;
                    _oldName = "";
                    try
                    {
                        // findName sets _oldName to any label name already on this row; if it
                        // throws, the row counts as having none.
                        flg4 = this.findName(ws, rngName, h);
                    } 
                    catch
                    {
                        flg4 = false;
                    }

                    try
                    {
                        // With no row name or no L flag, an existing label name on this row is
                        // deleted.
                        if (string.IsNullOrEmpty(newName) || !flg3)
                        {
                            if (flg4)
                            {
                                App.Names.Item(_oldName, Type.Missing, Type.Missing).Delete();
                                globalDeleted = true;
                            } 
                        }
                        else
                        {
                            good = true;
                            try
                            {
                                // A label name already on this row is left alone; one pointing
                                // elsewhere is deleted and made again here.
                                nm = App.ActiveWorkbook.Names.Item(prefNm, Type.Missing, Type.Missing).RefersToRange;
                            }
                            catch
                            {
                                good = false;
                            }

                            if (good)
                            {
                                r = nm.Row;
                                rngName = nm.Worksheet.Name;
                                if (r == h && rngName == ws.Name)
                                {
                                    flg3 = false;
                                }
                                else
                                {
                                    nm.Name.Delete();
                                    flg3 = true;
                                }
                            }
                            else
                            {
                                flg3 = true;
                                if (flg4)
                                {
                                    // With no label name of the new form, remOption from the
                                    // row-name dialog decides the row's old label name: 1 deletes
                                    // it, 2 keeps it and creates nothing, 3 keeps it and also
                                    // creates the new one.
                                    switch (remOption)
                                    {
                                        case 1: App.Names.Item(_oldName, Type.Missing, Type.Missing).Delete(); break;
                                        case 2: flg3 = false; break;
                                        case 3: break;
                                    }
                                }
                            }

                            if (flg3)
                            {
                                refersTo =  "=" + (ws.Name.Contains(" ") ? "'" + ws.Name + "'" : ws.Name) + "!R" + h + "C" + ni + ":R" + h + "C" + ne;
                                try
                                {
                                    App.ActiveWorkbook.Names.Add(prefNm, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, refersTo, Type.Missing);
                                }
                                catch
                                {
                                    cellFlag = RED_NDX;
                                    invalidNameDetected = true;
                                }
                            }
                        }
                    }
                    catch { }
                } // end looping through rows
                
                // Name cells not selected in this loop
                for (i = 0; i < _topColI; i++)
                {
                    _colI[i].Value = _colIname[i];
                    _colI[i].Font.Size = 8;
                    _colI[i].Font.Italic = true;
                    _colI[i].Font.ColorIndex = _colIColorNdx[i];
                }

                // Each warning is added to the final message at most once, however many areas
                // trigger it.
                if (globalDeleted && globalWarning == false)
                {
                    msggbl = "One or more Excel names were deleted.  You should search the entire workbook for #NAME errors "
                           + "to make sure everything is still ok.";
                    globalWarning = true;
                }

                if (invalidNameDetected && colIWarning == false)
                {
                    if (!string.IsNullOrEmpty(msggbl)) msggbl += "\r\n\r\n";
                    msggbl += "One or more of your new names was invalid in format and was not created.  "
                            + "Check for colored text in the name column.";
                    colIWarning = true;
                }
            } // end looping through multiple selections

            if (!string.IsNullOrEmpty(msggbl))
                MessageBox.Show(msggbl, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Closes the dialogs and turns display and automatic calculation back on, then
            // recalculates so formulas see the new names.
            fp.Close();
            frm1?.Dispose();
            frm2?.Dispose();
            App.Visible = true;
            App.ScreenUpdating = true;
            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            App.Calculate();
        } // end NameDefinition
        
        /// <summary>
        /// Appends one queued write; when all slots are used the three arrays grow together by 100,
        /// so the 201st entry raises the capacity from 200 to 300.
        /// </summary>
        private void ColIAddEntry(Excel.Range r, string s, object c)
        {
            if (_topColI >= _colISize)		// expand array of 'colI' entries
            {
                _colISize += 100;
                Array.Resize(ref _colI, _colISize);
                Array.Resize(ref _colIname, _colISize);
                Array.Resize(ref _colIColorNdx, _colISize);
            }

            _colI[_topColI] = r;
            _colIname[_topColI] = s;
            _colIColorNdx[_topColI] = c;
            _topColI++;
        } // end ColIAddEntry

        /// <summary>
        /// Scan through all workbook names to find one with the desired prefix that refers to the given row of the sheet
        /// </summary>
        public bool findName(Excel.Worksheet sh, string prefix, int row)
        {
            bool retVal = false;
            int l;
            string rRefersTo;
            Excel.Range rr = null;
            l = prefix.Length;
            _oldName = "";

            // Returns on the first match, so if several prefixed names start on the row only one
            // is reported.
            foreach (Excel.Name nm in App.ActiveWorkbook.Names)
            {
                try
                {
                    // Names shorter than the prefix make Substring throw, and the outer catch
                    // skips them.
                    if (nm.Name.Substring(0,l) == prefix)
                    {
                        bool flag = false;
                        try
                        {
                            rRefersTo = nm.RefersTo.ToString();
                            // A name whose RefersTo cannot be turned into a range sets flag and is
                            // skipped.
                            rr = App.Range[rRefersTo, Type.Missing];
                        }
                        catch (Exception)
                        {
                            flag = true;
                        }
                        // Compares the first row of the referenced range with the given row and
                        // its sheet by name.
                        if (!flag && rr.Row == row && rr.Worksheet.Name == sh.Name)
                        {
                            retVal = true;
                            _oldName = nm.Name;
                            return retVal;
                        }
                    }
                }
                catch (Exception) { }    // ignore
            }

            return retVal;
        } //           end findName


        internal void NameCleanup()
        {
            int r1;
            // Nothing is deleted unless the user confirms the prompt.
            if (Common.FpcPrompt("This will delete all Excel names flagged as an error.") == DialogResult.Cancel) return;

            int r2, c;
            string nm1, notDeleted = "";

            RefSheet rs = new RefSheet(App);

            try
            {
                App.ScreenUpdating = false;
                App.Calculation = Excel.XlCalculation.xlCalculationManual;

                // When NamesListSelect returns true, the current selection is read as the list:
                // names in its column, the status colour in the column to its right.
                if (rs.NamesListSelect())
                {
                    r1 = App.Selection.Row;
                    r2 = r1 + App.Selection.Rows.Count - 1;
                    c = App.Selection.Column + 1;
                    for (int r = r1; r <= r2; r++)
                    {
                        // Only rows whose status cell carries Globals.ColorIndexBadName are
                        // deleted; names that fail to delete are collected and reported together.
                        if (App.Cells[r, c].Interior.ColorIndex == Globals.ColorIndexBadName)
                        {
                            nm1 = Convert.ToString((object)App.Cells[r, c - 1].Value);
                            try
                            {
                                App.ActiveWorkbook.Names.Item(nm1, Type.Missing, Type.Missing).Delete();
                            }
                            catch
                            {
                                notDeleted += "\r\n" + nm1;
                            }
                        }
                    }
                    if (notDeleted.Length > 0)
                        MessageBox.Show("These names could not be deleted:" + notDeleted, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch { }
            
            App.ScreenUpdating = true;
            App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
        }


        /// <summary>
        /// Prompt for the chart series range name and set the series formula
        /// </summary>
        internal void ChartSeriesNameManager()
        {
            bool fg, leg;
            bool done = false;
            int i;
            int ni, ns, ne, ng;
            string nm;
            string NSeriesFormula, NSeriesRange, Range, ifloc, sname, isrname, isname, plotOrder = "";

            Excel.Range r = null;
            Excel.Series ser;

            if (!Common.FpcColumnMap(App)) return;

            Forms.FrmChartSeriesName frm;

            object sel = App.Selection;
            try
            {
                // The cast fails for anything other than a chart series, and the user is told.
                ser = (Excel.Series)sel;
            }
            catch
            {
                MessageBox.Show("You must select a data series for this to work", "WELRERIO Future Perfect", MessageBoxButtons.OK);
                return;
            }

            int m;

            // break excel range
            string NLabelRange = ser.Formula.Trim();
            string ch;
            try
            {
                // Characters are peeled off the end of the formula up to the last comma to keep
                // the plot-order argument; for a formula ending ",2)" plotOrder becomes "2)",
                // closing paren included, which then closes the new formula.
                ch = NLabelRange.Substring(NLabelRange.Length - 1, 1);
            }
            catch
            {
                ch = "";
            }
            while (ch != ",")
            {
                plotOrder = ch + plotOrder;
                NLabelRange = NLabelRange.Substring(0, NLabelRange.Length - 1);
                ch = NLabelRange.Substring(NLabelRange.Length - 1, 1);
            }

            frm = new Forms.FrmChartSeriesName();
            frm.Message = "Enter a range name corresponding to the location of data for this series";

            // The dialog repeats until the user cancels or enters a defined name that refers to a
            // range, and r then holds that range.
            while (!done)
            {
                frm.ShowForm();
                if (frm.IsCancel())
                {
                    frm.Dispose();
                    frm = null;
                    return;
                }
                else if (frm.IsGo())
                {
                    isname = frm.SeriesName();
                    done = true;
                    try
                    {
                        r = App.ActiveWorkbook.Names.Item(isname, Type.Missing, Type.Missing).RefersToRange;
                    }
                    catch (Exception)
                    {
                        done = false;
                    }
                    if (!done) frm.Message = "The name you entered is not defined.  Please fix and try again.";
                }
            }
            frm.Dispose();
            frm = null;

            // get Defined Name Characteristics
            i = r.Row;
            isrname = Convert.ToString(i);
            sname = r.Worksheet.Name;
            ni = Globals.GNameLabelColumn;

            // A C in the freeze-flag cell of the name's row, or an S in that cell two rows below,
            // makes the label reference use the legend column instead of the label column.
            ifloc = Convert.ToString((object)((Excel.Worksheet)App.Worksheets[sname]).Cells[i, Globals.GFreezeFlagColumn].Value);
            leg = false;
            if (!string.IsNullOrEmpty(ifloc))
            {
                m = ifloc.IndexOf("C", StringComparison.OrdinalIgnoreCase);
                if (m >= 0) leg = true;
            }
            fg = false;
            ifloc = Convert.ToString((object)((Excel.Worksheet)App.Worksheets[sname]).Cells[i + 2, Globals.GFreezeFlagColumn].Value);
            if (!string.IsNullOrEmpty(ifloc))
            {
                m = ifloc.IndexOf("S", StringComparison.OrdinalIgnoreCase);
                if (m >= 0) fg = true;
            }
            if (fg || leg) ni = Globals.GNameLegendColumn;

            // Default category labels when "year_labels" is missing: row 4, columns 10 to 25, on
            // sheet "Reference"; done is still true from the dialog loop, so only a failed lookup
            // clears it.
            ns = 4;
            ne = 10;
            ng = 25;
            nm = "Reference";

            try
            {
                r = App.ActiveWorkbook.Names.Item("year_labels", Type.Missing, Type.Missing).RefersToRange;
            }
            catch (Exception)
            {
                done = false;
            }
            if (done)
            {
                // With "year_labels" defined, its sheet, first row and first and last columns
                // replace the defaults.
                ns = r.Row;
                ne = r.Column;
                ng = r.Column + r.Columns.Count - 1;
                nm = r.Worksheet.Name;
            }

            // fill series formula
            NLabelRange = "'" + sname + "'!$" + Common.FpcColumnString(ni) + "$" + isrname;
            NSeriesRange = "'" + nm + "'!$" + Common.FpcColumnString(ne) + "$" + Convert.ToString(ns) + ":$"
                + Common.FpcColumnString(ng) + "$" + Convert.ToString(ns);
            // Series values run across the chart start to end columns on the name's row.
            Range = "'" + sname + "'!$" + Common.FpcColumnString(Globals.GNameChartStartColumn) + "$" + isrname
                   + ":$" + Common.FpcColumnString(Globals.GNameChartEndColumn) + "$" + isrname;

            // put formula in series
            NSeriesFormula = "=SERIES(" + NLabelRange + "," + NSeriesRange + "," + Range + "," + plotOrder;
            try
            {
                done = false;
                // Excel throws when it rejects the formula, and the old and new formulas are then
                // shown so the series keeps its previous formula.
                ser.Formula = NSeriesFormula;
            }
            catch (Exception)
            {
                done = true;
            }
            if (done)
            {
                MessageBox.Show("Error setting formula\r\n\r\nold: " + ser.Formula + "\r\n\r\nnew: " + NSeriesFormula, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
        }
    }
}
