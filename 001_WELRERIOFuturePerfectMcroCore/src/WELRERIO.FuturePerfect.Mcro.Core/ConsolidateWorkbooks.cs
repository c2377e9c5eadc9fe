/*
 * Consolidates component workbooks into the active workbook. It writes one formula per fiscal year
 * into each tagged row of every sheet flagged "Q", built from the matching rows of the chosen
 * components. Consolidate checks the column maps and the reference sheet, asks for the components
 * through FrmConsolidate, records their names on the reference sheet, and indexes each component's
 * flagged sheets before writing anything. It then walks the active workbook's flagged sheets row
 * by row, turning each row's tag, label or defined name into a lookup target that every
 * ComponentWorkbook contributes to. Screen updating and manual calculation are switched off for
 * the run and restored when it finishes or the user cancels.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;


namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class ConsolidateWorkbooks
    {
        private const string Classname = "ConsolidateWorkbooks";

        private Microsoft.Office.Interop.Excel.Application App;

        /// <summary>
        /// A null application is reported through Common.FpcErrMsg with code 1.
        /// </summary>
        public ConsolidateWorkbooks(Microsoft.Office.Interop.Excel.Application a)
        {
            App = a;

            if (App == null)
                Common.FpcErrMsg(Classname, "", 1);
        }

        internal void Consolidate()
        {
            Workbook[] chosenWorkbooks = null;

            // Both column-map calls must succeed first, because the row loop reads its label, tag,
            // name and formula columns from Globals; the second call passes
            // Globals.GConsolidationTagColumn by reference together with its default.
            if (!Common.FpcColumnMap(App))
                return;

            if (!Common.FpcSingleColumnMap(App, ref Globals.GConsolidationTagColumn, Globals.GConsolidationTagColumnDflt, "PrototypeConsolidationColumn", true))
                return;

            int i;

            // The sheet active on entry is reactivated on completion or cancel, because the loop
            // below activates each sheet it writes to.
            Worksheet currentWS = (Worksheet)App.ActiveSheet;
            RefSheet r = new RefSheet(App);
            // The reference sheet must already have a consolidation list area, or nothing is
            // changed.
            if (!r.ConsolListIsDefined()) {
                MessageBox.Show("This workbook does not have the consolidation area flagged on the Reference Sheet", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            FrmConsolidate f = new FrmConsolidate(App);
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ShowDialog();
            if (f.IsCancelled)
            {
                f.Dispose();
                f = null;
                return;
            }

            // workbookList fills chosenWorkbooks and returns how many were chosen; the form is
            // disposed straight after, and DoEvents lets pending window messages run before the
            // long loop.
            int cmpCount = f.workbookList(ref chosenWorkbooks);
            f.Dispose();
            f = null;
            System.Windows.Forms.Application.DoEvents();

            if (cmpCount < 1)
            {
                MessageBox.Show("Since no component models were chosen, the consolidation will be left unchanged.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // From here, screen updating is off and calculation is manual, so the many cell writes
            // do not redraw or recalculate one by one.
            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;

            Workbook wbCurr = App.ActiveWorkbook;

            string[] t = new string[cmpCount];

            for (i = 0; i < cmpCount; i++)
            {
                t[i] = chosenWorkbooks[i].Name;
            }
            // The chosen workbook names are written to the reference sheet's consolidation list.
            r.ConsolListPut(ref t);

            FrmProgressBar Progress = new FrmProgressBar();
            Progress.Title = "Create consolidation formulas";
            Progress.ShowForm();

            ComponentWorkbook[] Comps = new ComponentWorkbook[cmpCount];
            for (i = 0; i < cmpCount; i++)
            {
                Comps[i] = new ComponentWorkbook(App, chosenWorkbooks[i], Progress);
            }

            // All component flagged sheets are indexed before any formula is written, so a cancel
            // here leaves the consolidation unchanged.
            for (i = 0; i < cmpCount; i++)
            {
                foreach (Worksheet s in Comps[i].Workbook.Worksheets)
                {
                    if (Common.FpcIsSheetFlagged(s, "Q"))
                    {
                        Comps[i].BuildIndex(s.Name);
                        if (Comps[i].WasCancelled)
                        {
                            MessageBox.Show("You canceled indexing; the consolidation will be left unchanged.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            Progress.Close();
                            currentWS.Activate();
                            App.Calculate();
                            App.Calculation = XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            return;
                        }
                    }
                }
            }


            // firstColumn through lastColumn is the span of cells that each formula row is written
            // to.
            int firstColumn = (Globals.GNameStartColumn);
            int lastColumn = Globals.GLastFutureColumn;

            string firstColumnChar = Common.FpcColumnString(firstColumn);

            // Note: End date of current model, not component; same last year regardless
            Dictionary<string, int> currentMap = new Dictionary<string, int>(Common.FpcRetrieveFiscalYearToColumnMapping(wbCurr));

            // Only the fiscal-year keys of currentMap are used; each key yields one formula for
            // the row.
            foreach (Worksheet shCurr in wbCurr.Worksheets)
            {

                if (Common.FpcIsSheetFlagged(shCurr, "Q"))
                {
                    // The value returned on unprotecting is handed back to FpcProtectSheet when
                    // the sheet is finished or the run is cancelled.
                    bool preProt = Common.FpcUnprotectSheet(shCurr, false);

                    string mess = "";

                    for (i = 0; i < cmpCount; i++)
                    {
                        // Components lacking this sheet are listed in mess, which becomes a note
                        // on the sheet's first tagged row.
                        if (!Comps[i].SetSheet(shCurr.Name))
                        {
                            mess = mess + "This sheet not present in " + Comps[i].Name + "\r\n";
                        }
                    }

                    int iLo = 1;
                    int iHi = shCurr.UsedRange.Rows.Count;

                    Progress.Min = iLo;
                    Progress.Max = iHi;
                    Progress.MsgText = "Building formulas for " + shCurr.Name;

                    string prefix = "";
                    bool propagate = false;

                    for (int iRow = iLo; iRow <= iHi; iRow++)
                    {
                        Progress.Progress = iRow;
                        if (Progress.Cancelled)
                        {
                            MessageBox.Show("You canceled formula building; the consolidation is now partially complete.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            Common.FpcProtectSheet(shCurr, preProt);
                            Progress.Close();
                            currentWS.Activate();
                            App.Calculate();
                            App.Calculation = XlCalculation.xlCalculationAutomatic;
                            App.ScreenUpdating = true;
                            return;
                        }

                        string label = System.Convert.ToString((object)((Range)(shCurr.Cells[iRow, Globals.GNameLabelColumn])).Value).Trim().ToUpper();
                        string oTag = System.Convert.ToString((object)((Range)(shCurr.Cells[iRow, Globals.GConsolidationTagColumn])).Value).Trim().ToUpper();
                        string table = "";

                        // A tag may name another sheet as TABLE!TAG: "COSTS!TOTAL" gives table
                        // COSTS and tag TOTAL, "!TOTAL" gives an empty table, and a tag without !
                        // uses the current sheet's name.
                        i = oTag.IndexOf("!", StringComparison.OrdinalIgnoreCase);
                        if (i > -1)
                        {
                            table = i > 0 ? oTag.Substring(0, i) : "";
                            oTag = (i + 1) < oTag.Length ? oTag.Substring(i + 1) : "";
                        }
                        else
                            table = shCurr.Name;

                        string name = System.Convert.ToString((object)((Range)(shCurr.Cells[iRow, Globals.GNameDefColumn])).Value).Trim().ToUpper();
                        // Notes from an earlier run are removed; on a cell without a note the call
                        // fails, and the failure is ignored.
                        try
                        {
                            ((Range)(shCurr.Cells[iRow, Globals.GConsolidationTagColumn])).Comment.Delete();
                        }
                        catch
                        {
                            // keep going
                        }

                        // A blank label ends the current prefix, as in
                        // ComponentWorksheet.BuildIndex.
                        if (label.Length == 0)
                        {
                            prefix = "";

                        }

                        // Only rows after the sheet's first tagged row get formulas; propagate is
                        // set at the bottom of the loop, so that first row itself is skipped.
                        if (propagate)
                        {
                            string type = "";
                            string targ = "";
                            try
                            {
                                // Only the first character is checked for $; directive words are
                                // then matched only at position 1, and tags too short for a word
                                // throw and count as no match.
                                if (!String.IsNullOrEmpty(oTag) && oTag.IndexOf("$", 0, 1, StringComparison.OrdinalIgnoreCase) >= 0)
                                {

                                    try
                                    {

                                        if (oTag.IndexOf("PREFIX", 1, "PREFIX".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            if (label.Length > 0)
                                            {
                                                prefix = label + "_";
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // keep going
                                    }
                                    try
                                    {

                                        if (oTag.IndexOf("LABELDROPPREFIX", 1, "LABELDROPPREFIX".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            prefix = "";
                                        }

                                    }
                                    catch
                                    {
                                        // keep going
                                    }
                                    try
                                    {
                                        // $LABEL targets the prefixed label. $LABELDROPPREFIX also
                                        // matches here, since its five letters after $ are LABEL,
                                        // so it targets the bare label after clearing the prefix.
                                        // Example: a $LABEL row labelled TOTAL after a $PREFIX row
                                        // labelled SALES targets SALES_TOTAL.
                                        if (oTag.IndexOf("LABEL", 1, "LABEL".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            if (label.Length > 0)
                                            {
                                                targ = prefix + label;
                                                type = "label";
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // keep going
                                    }
                                    try
                                    {
                                        // $NAME targets the value in the defined-name column
                                        // instead, when that value is not blank; a $PREFIX row
                                        // sets no target and gets no formulas.
                                        if (oTag.IndexOf("NAME", 1, "NAME".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            if (name.Length > 0)
                                            {
                                                targ = name;
                                                type = "name";
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // keep going
                                    }
                                }
                                else
                                {
                                    // Any other non-empty tag is itself the lookup key, of type
                                    // "tag", searched in the table found above.
                                    if (!String.IsNullOrEmpty(oTag))
                                    {
                                        targ = oTag;
                                        type = "tag";
                                    }
                                }
                            }
                            catch
                            {
                                // An error escaping the checks shows a message and ends the run at
                                // once.
                                MessageBox.Show("An error occurred while performing the consolidation. This request has been aborted. If this error persists, please contact WELRERIO for further support.");
                                return;
                            }

                            // mess is reset so the note on this row holds only its own component
                            // messages, taken from the first fiscal year.
                            mess = "";
                            List<object> xfArray = new List<object>();
                            if (type.Length > 0 && targ.Length > 0)
                            {

                                bool firstMessToGo = true;

                                // Each fiscal year gives one formula: each component's
                                // BuildFormula gets the same xf by reference in turn, and xf after
                                // the last component is that year's formula.
                                foreach (string fiscalYear in currentMap.Keys)
                                {
                                    string xf = "";
                                    string mOut = "";
                                    for (i = 0; i < cmpCount; i++)
                                    {
                                        Comps[i].BuildFormula(targ, type, table, fiscalYear, ref xf, out string cMsg);
                                        mOut = mOut + cMsg;
                                    }
                                    xfArray.Add(xf);

                                    // Messages are kept from the first fiscal year only, so a
                                    // problem repeated for every year is noted once.
                                    if (firstMessToGo)
                                    {
                                        mess = mess + mOut;
                                        firstMessToGo = false;
                                    }
                                }

                            }

                            if (xfArray.Count > 0)
                            {

                                shCurr.Activate();
                                // All the year formulas are written in one call across the row,
                                // one array element per cell, in the map's enumeration order.
                                shCurr.Range[shCurr.Cells[iRow, firstColumn], shCurr.Cells[iRow, lastColumn]].Formula = xfArray.ToArray();
                            }
                            if (!String.IsNullOrEmpty(mess))
                            {
                                ((Range)(shCurr.Cells[iRow, Globals.GConsolidationTagColumn])).AddComment(mess);
                            }
                        }

                        // The first tagged row switches on formula building for the rest of the
                        // sheet and carries the missing-sheet note, widened by a factor of 3.2.
                        if (!String.IsNullOrEmpty(oTag) && !propagate)
                        {
                            propagate = true;

                            if (!String.IsNullOrEmpty(mess))
                            {
                                ((Range)(shCurr.Cells[iRow, Globals.GConsolidationTagColumn])).AddComment(mess);
                                ((Range)(shCurr.Cells[iRow, Globals.GConsolidationTagColumn])).Comment.Shape.ScaleWidth(3.2f, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoScaleFrom.msoScaleFromTopLeft);
                                mess = "";
                            }

                        }



                    }

                    // Protection is restored with the saved state before the next sheet.
                    Common.FpcProtectSheet(shCurr, preProt);
                }
            }


            // Completion closes the progress form and restores the active sheet, calculation and
            // screen updating, as the cancel paths do.
            Progress.Close();
            currentWS.Activate();
            App.Calculate();
            App.Calculation = XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
        }

    }
}
