using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using OfficeCore = Microsoft.Office.Core;
using System.Windows.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core {
    public class DevelopmentMode {

        //dependencies
        //
        //  Globals
        //      GPlanningSheetKeyColumn
        //      GUpperLeftRow
        //      GCurrentYearColumn
        //      GPaneRow
        //      GPaneColumn
        //      GUpperLeftColumn
        //      GSheetKeyColumn
        //      GLastFutureColumn
        //      GProductVersion

        const string Classname = "DevelopmentMode";
        Excel.Application App = null;

        /// <summary>
        /// Constructor for class with Excel App reference
        /// </summary>
        /// <param name="a">Excel App</param>
        internal DevelopmentMode(Excel.Application a) {
            App = a;
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }

        /// <summary>
        /// Toggles Future Perfect into Development Mode so that the workbook can be edited normally or locks
        /// the workbook down for ordinary use.
        /// </summary>
        internal void ToggleDevelopmentMode() {
            //called by VBA GUI and Menu system

            Excel.Worksheet callingWs;
            RefSheet pRefSheet;
            Dashboard pDashboard;
            MenuManagement pMenu = new MenuManagement(App);
            bool filterRows, lockSheet = false;
            bool hasPrototypeRange = true;

            //make copy of the Prototype Hidden Columns range before unhiding any columns
            Excel.Range hiddenColsRange = null;
            int hiddenColsCount = 0;
            int[] hiddenColIndexes = null;

            int i, k;

            // Screen updating and calculation stay off for every sheet change, and both exit paths
            // restore them.
            App.ScreenUpdating = false;
            App.Calculation = Excel.XlCalculation.xlCalculationManual;

            //save active worksheet
            callingWs = (Excel.Worksheet)App.ActiveSheet;

            //save hidden columns before unhiding any columns
            try {
                // Throws when the workbook has no PrototypeHiddenColumns name. The catch then
                // leaves no hidden column indexes, and step 3 below is skipped.
                hiddenColsRange = App.ActiveWorkbook.Names.Item("PrototypeHiddenColumns").RefersToRange;
            }
            catch (Exception) {
                hasPrototypeRange = false;
            }
            if (hasPrototypeRange) {
                //find out out how many hidden columns there are so that we can reconstruct the hidden keys as well as hidden column entries
                foreach (Excel.Range r in hiddenColsRange.Areas) {
                    hiddenColsCount = hiddenColsCount + r.Columns.Count;
                }
                if (hiddenColsCount > 0) {
                    hiddenColIndexes = new int[hiddenColsCount];
                    k = 0;
                    foreach (Excel.Range r in hiddenColsRange.Areas) {
                        for (i = 1; i <= r.Columns.Count; i++) {
                            // Flattens every area into absolute column numbers. For example, areas
                            // C:D and G give {3, 4, 7}. The first pass only counts, so the array
                            // can be sized exactly.
                            hiddenColIndexes[k] = r.Column + i - 1;
                            k++;
                        }
                    }
                }
            }

            // The mode is read from the calling sheet: if row 1 is visible, filterRows becomes
            // true and every sheet switches to executive mode; if row 1 is hidden, every sheet
            // switches to development mode.
            try {
                //toggle visible/invisible
                filterRows = !(bool)((Excel.Range)callingWs.Cells[1, 1]).Rows.Hidden;

                //remove unused rows
                RemoveUnusedRowsInUsedRange(Common.FpcFindSheetsWithIncorrectUsedRange(App), !filterRows);

                foreach (Excel.Worksheet ws2 in App.ActiveWorkbook.Worksheets) {
                    //change sheets flagged for protection to either protected or unprotected states
                    bool wsProtected = Common.FpcIsSheetFlagged(ws2, "P");
                    // Protection is changed only on sheets flagged P. They are unprotected before
                    // any shape or visibility change when entering development mode, and
                    // reprotected after all changes when entering executive mode.
                    if (wsProtected && !filterRows) {
                        (ws2).Unprotect();
                    }

                    //To begin with, we need to find and delete all shapes marked for delete on workbook close
                    foreach (Excel.Shape s in ws2.Shapes.Cast<Excel.Shape>().ToList()) {

                        // Deletes zero-width rectangles and shapes whose name contains "Spinner",
                        // but only when the column under the shape's top-left cell is visible. The
                        // ToList copy lets shapes be deleted while the loop is still running.
                        if ((s.AutoShapeType == OfficeCore.MsoAutoShapeType.msoShapeRectangle || s.Name.Contains("Spinner")) && s.Width == 0 && !(bool)s.TopLeftCell.Cells.EntireColumn.Hidden) {
                            s.Delete();
                        }
                    }

                    //Next, either protect or unprotect the sheet based on flag
                    lockSheet = Common.FpcUnprotectSheet(ws2);

                    //switch development/executive mode:
                    //1) cell(1,1) of the calling sheet tells whether the workbook is in development mode or exec mode
                    //2) quickly switch all sheets between development/exec modes...executive mode hides row 1 and column 1, development mode shows them
                    ((Excel.Range)ws2.Cells[1, 1]).Rows.Hidden = filterRows;
                    ((Excel.Range)ws2.Cells[1, 1]).Columns.Hidden = filterRows;

                    //3) unhide columns for those columns who previous had a Keys entry
                    // Easier to go column-by-column, rather than a range at a time
                    if (hiddenColsCount > 0 && Common.FpcIsSheetFlagged(ws2, "S") && !Common.FpcIsSheetFlagged(ws2, "X")) {
                        // Prototype hidden columns follow the same hidden state as row and column
                        // 1, but only on sheets flagged S and not flagged X.
                        for (k = 0; k < hiddenColsCount; k++) {
                            ((Excel.Range)ws2.Cells[1, hiddenColIndexes[k]]).Columns.Hidden = filterRows;
                        }
                    }

                    if (wsProtected && filterRows) {
                        Common.FpcProtectSheet(ws2, true);
                    }

                }

                //remove reference sheet or build new one
                pRefSheet = new RefSheet(App);
                // Executive mode rebuilds key checks, charts, the dashboard menu and the active
                // configuration. Development mode repopulates the names list and selects
                // configuration 0.
                if (filterRows) {
                    //build new references sheet
                    CheckPlanningKeys();

                    pDashboard = new Dashboard(App);
                    pDashboard.BuildChartList();

                    //replCreateDashboardMenuBar
                    pMenu.CreateDashboardMenuBar();

                    //replSelectConfig
                    pMenu.SelectConfig(pRefSheet.GetActiveConfiguration());

                    AlignSheets();

                    // apply reporting changes since last viewing
                    var execSummary = new ExecutiveSummary(App);
                    execSummary.RefreshInitiatives();
                }
                else {
                    //remove references sheet and rebuild it
                    pRefSheet.NamesListPopulate();

                    //Set configuration menu bar to configuration 0
                    pMenu.SelectConfig(0);

                    AlignSheets();
                }

                //refresh.  If we don't activate and recalc the calling sheet, the screen
                // is topless and it looks bad.
                callingWs.Activate();
                // The workbook is recalculated once, before automatic calculation is restored. The
                // catch below restores the same state after a failure.
                App.Calculate();
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
            }
            catch (Exception e) {
                MessageBox.Show("There was a problem in development mode: " + e.Message);
                callingWs.Activate();
                App.Calculate();
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
            }


        }

        /// <summary>
        /// Aligns all sheets into their respective screen positions.
        /// </summary>
        internal void AlignSheets(bool forceScreenUpdating = false, bool showCollapseGroupPrompt = false) {
            var wss = new List<Excel.Worksheet>();
            foreach (Excel.Worksheet w in App.ActiveWorkbook.Worksheets) wss.Add(w);
            AlignSheets(wss, forceScreenUpdating, showCollapseGroupPrompt);
        }

        /// <summary>
        /// Aligns a single sheet into the respective screen position.
        /// </summary>
        /// <param name="ws">Worksheet to be aligned.</param>
        /// <param name="forceScreenUpdating">Screen updating state used while aligning.</param>
        /// <param name="showCollapseGroupPrompt">Asks whether all row groupings should be collapsed.</param>
        internal void AlignSheet(Excel.Worksheet ws, bool forceScreenUpdating = false, bool showCollapseGroupPrompt = false) {
            var wss = new List<Excel.Worksheet>();
            // A null worksheet means the active sheet.
            var ws2 = ws ?? (Excel.Worksheet)App.ActiveWorkbook.ActiveSheet;
            wss.Add(ws2);
            AlignSheets(wss, forceScreenUpdating, showCollapseGroupPrompt);
        }


        /// <summary>
        /// Aligns a list of worksheets in their respective screen positions.
        /// Aligns even if there is grouped rows in the worksheet
        /// </summary>
        /// <param name="worksheetsToAlign">Worksheets that will be aligned.</param>
        /// <param name="forceScreenUpdating">Screen updating state used while aligning.</param>
        /// <param name="showCollapseGroupPrompt">Asks whether all row groupings should be collapsed.</param>
        private void AlignSheets(List<Excel.Worksheet> worksheetsToAlign, bool forceScreenUpdating, bool showCollapseGroupPrompt) {
            //declarations
            Excel.Worksheet callingWs;
            int upperLeftRow = 0;
            bool matchedRow;
            int upperLeftCol = 0;
            bool matchedCol;
            bool matchedPane;
            int paneRow = 1, paneCol = 1;
            bool collapseGroupMemory = false;
            bool restoreScreenUpdating;

            //Get Column map
            if (!Common.FpcColumnMap(App)) return;


            if (showCollapseGroupPrompt) {
                collapseGroupMemory = Common.FpcPrompt("Would you like to also collapse all row groupings?",
                    false, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            }

            //Set screen updating while aligning and turn it back on afterwards
            restoreScreenUpdating = App.ScreenUpdating || forceScreenUpdating;
            // Screen updating is changed only if it was on, or if forceScreenUpdating is true. If
            // it was on and force is false, it is off while aligning and on afterwards. If it was
            // off and force is true, it is on throughout. If it was off and force is false, it is
            // never touched.
            if (restoreScreenUpdating) App.ScreenUpdating = forceScreenUpdating;

            callingWs = (Excel.Worksheet)App.ActiveSheet;


            foreach (Excel.Worksheet cWS in worksheetsToAlign) {
                // Sheets whose used range has no rows or columns are left untouched.
                if (cWS.UsedRange.Columns.Count > 0 && cWS.UsedRange.Rows.Count > 0) {
                    matchedCol = false;
                    matchedRow = false;
                    matchedPane = false;
                    paneRow = 1;
                    paneCol = 1;
                    upperLeftRow = 0;
                    // A zero here means there was no R or C flag. Selecting row or column 0 later
                    // throws, and the empty catch skips the selection.
                    upperLeftCol = 0;

                    if (Common.FpcIsSheetFlagged(cWS, "C")) {
                        matchedCol = true;
                        upperLeftCol = Convert.ToInt32(Common.FpcGetSheetFlagValue
                            (cWS, "C", Convert.ToInt32(Globals.GUpperLeftColumn), Convert.ToInt32(Globals.GCurrentYearColumn)));

                    }
                    if (Common.FpcIsSheetFlagged(cWS, "R")) {
                        matchedRow = true;
                        upperLeftRow = Convert.ToInt32(Common.FpcGetSheetFlagValue
                            (cWS, "R", Convert.ToInt32(Globals.GUpperLeftRow), 0));
                    }
                    if (Common.FpcIsSheetFlagged(cWS, "U")) {
                        paneRow = Convert.ToInt32(Common.FpcGetSheetFlagValue
                            (cWS, "U", Convert.ToInt32(Globals.GPaneRow), 0));
                        // Panes are frozen only when a U or V flag gives a positive value. An axis
                        // without a flag keeps 1, so freezing happens on the other axis only.
                        if (paneRow > 0) matchedPane = true;
                    }
                    if (Common.FpcIsSheetFlagged(cWS, "V")) {
                        paneCol = Convert.ToInt32(Common.FpcGetSheetFlagValue
                            (cWS, "V", Convert.ToInt32(Globals.GPaneColumn), Convert.ToInt32(Globals.GCurrentYearColumn)));
                        if (paneCol > 0) matchedPane = true;
                    }

                    //select fixed position anchor cell first
                    if (matchedPane) {
                        cWS.Activate();
                        // Panes are unfrozen and the window is scrolled to A1 before the pane cell
                        // is selected. FreezePanes splits at the active cell within the visible
                        // window, so this places the split at exactly paneRow/paneCol.
                        App.ActiveWindow.FreezePanes = false;
                        App.ActiveWindow.ScrollColumn = 1;
                        App.ActiveWindow.ScrollRow = 1;
                        //set pane option for sheet first (but only if there are pane flags in place)
                        ((Excel.Range)cWS.Cells[paneRow, paneCol]).Select();
                        App.ActiveWindow.FreezePanes = true;
                    }

                    if (matchedCol) {
                        // Each scroll needs the sheet activated, because ScrollColumn and
                        // ScrollRow act on the active window.
                        cWS.Activate();
                        App.ActiveWindow.ScrollColumn = upperLeftCol;
                    }

                    if (matchedRow) {
                        cWS.Activate();
                        App.ActiveWindow.ScrollRow = upperLeftRow;
                    }

                    //Select first cell when the worksheet gets activated
                    try {
                        ((Excel.Range)cWS.Cells[upperLeftRow, upperLeftCol]).Select();
                    }
                    catch { }

                    //Collapse all grouped rows in the worksheet
                    if (collapseGroupMemory) {
                        // Collapses row outlines to level 1.
                        cWS.Outline.ShowLevels(1);
                    }
                }
            }


            // The sheet loop activates other sheets, so the caller's sheet is reactivated.
            callingWs.Activate();
            //Turn screen updating back on.
            if (restoreScreenUpdating) App.ScreenUpdating = true;
        }

        internal void CheckPlanningKeys() {
            //this subroutine was originally business rules.  It checks the keys used on the main planning sheet
            //against all keys used on all other sheets and flags sheets that have keys which aren't on the planning
            //sheet, also flags possible keys that aren't yet in use
            //this subroutine checks our version of keys, it is alway possible that the editor has created
            //a key that was added after the CSV date, there isn't an easy way to overide this so we just count on
            //the editor to verify the key
            Excel.Worksheet planningWs = null, callingWs;
            RefSheet pRefSheet;
            int undefKeyIndex = 0;

            int undefKeyCount = 0;
            int index1, index2, sumifIndex, arraySize;
            bool keyIsAdded, keyIsAvailable, ignoreDuplicates;
            bool sortedByKey = false;
            bool keysListed = false;
            string planningName = "Planning";
            bool hasDuplicateKeys = false;
            bool hasRequiredKeys = false;

            // Returns before screen updating is changed if the column map cannot be built.
            if (!Common.FpcColumnMap(App)) return;

            //turn off screen updating
            App.ScreenUpdating = false;

            //set calling sheet as active sheet so user doesn't notice going back & forth
            callingWs = (Excel.Worksheet)App.ActiveSheet;

            //initialize lists for storing keys found and where
            List<string> keysAvailable;
            List<string> keysAvailableSheet;
            List<string> keysAvailableRow;
            List<string> keysAvailableCol;
            List<int> keysAvailableTally;
            List<string> keysWhereUsed;
            string[,] keysSorted, keysSortedAux;
            string keysTemp, keysFormula;
            List<string> keysRequired;
            List<string> keysRequiredRow;
            List<string> keysContextUndefined;


            keysAvailable = new List<string>();
            keysAvailableSheet = new List<string>();
            keysAvailableRow = new List<string>();
            keysAvailableCol = new List<string>();
            keysAvailableTally = new List<int>();
            keysWhereUsed = new List<string>();
            keysRequired = new List<string>();
            keysRequiredRow = new List<string>();
            keysContextUndefined = new List<string>();

            //go find all keys that have been used on sheets
            foreach (Excel.Worksheet sheet in App.ActiveWorkbook.Worksheets) {
                if (Common.FpcIsSheetFlagged(sheet, "L")) {
                    // If several sheets are flagged L, the last one in workbook order becomes the
                    // planning sheet.
                    planningWs = sheet; //set warning only if this sheet is found
                    planningName = sheet.Name;
                }

                if (Common.FpcIsSheetFlagged(sheet, "K")) {
                    //confirm user entered Key location is consistent with what's on the Planning Assumptions Sheet
                    Common.FpcSingleColumnMap(App, ref Globals.GSheetKeyColumn, 5, "PrototypePlanningKey", false);

                    // A positive K flag value turns off duplicate tracking for this sheet. Its
                    // keys are then not recorded at all: they are absent from the keys list, and
                    // planning rows that use them are reported as not in the model.
                    ignoreDuplicates = Common.FpcGetSheetFlagValue(sheet, "K") > 0;

                    for (index2 = 1; index2 <= sheet.UsedRange.Rows.Count; index2++) {
                        //find any undefined keys, undefined keys are keys used on a sheet that
                        //don't exist on the planning sheet
                        keyIsAdded = false;
                        keyIsAvailable = false;
                        // An empty cell gives an empty string here. The "Planning key" header text
                        // is treated as no key.
                        keysTemp = Convert.ToString((object)((Excel.Range)sheet.Cells[index2, Globals.GSheetKeyColumn]).Value);

                        if (!string.IsNullOrEmpty(keysTemp) && !keysTemp.Equals("Planning key", StringComparison.OrdinalIgnoreCase)) keyIsAdded = true;

                        keysFormula = Convert.ToString((object)((Excel.Range)sheet.Cells[index2, Globals.GLastFutureColumn]).Formula);
                        index1 = keysFormula.IndexOf("PlanningKey", 0, StringComparison.OrdinalIgnoreCase);
                        sumifIndex = keysFormula.IndexOf("SUMIF", 0, StringComparison.OrdinalIgnoreCase);
                        // A row counts as available when the formula in GLastFutureColumn contains
                        // both "PlanningKey" and "SUMIF". A formula without a key cell is a
                        // missing key. A key cell without such a formula is an unused key.
                        if (index1 >= 0 && sumifIndex >= 0) keyIsAvailable = true;
                        if (keyIsAvailable && !keyIsAdded) {
                            //build undefined keys message
                            keysContextUndefined.Add("missing key " + sheet.Name + " " + Convert.ToString(index2));
                            undefKeyCount++;

                        }

                        //find any unused available keys, available keys are keys in planning sheet, but
                        //not used on any other sheet
                        if (keyIsAdded && !keyIsAvailable) {
                            keysContextUndefined.Add("unused key " + sheet.Name + " " + Convert.ToString(index2));
                            undefKeyCount++;
                        }

                        if (keyIsAdded && !ignoreDuplicates) {
                            for (index1 = 0; index1 < keysAvailable.Count; index1++) {
                                //look for repeat keys on our sheet
                                if (keysAvailable[index1] != null && keysAvailable[index1].Equals(keysTemp)) {
                                    // On a repeat, the location strings grow. For example, a key
                                    // on Costs row 5 and Sales row 9 gives keysAvailableSheet
                                    // "Costs 5; Sales 9", keysAvailableCol "5; 9" and a tally of
                                    // 2. keysAvailableRow keeps only the first sheet name.
                                    keysAvailableSheet[index1] = keysAvailableSheet[index1] + "; " + sheet.Name + " " + Convert.ToString(index2);
                                    keysAvailableCol[index1] = keysAvailableCol[index1] + "; " + Convert.ToString(index2);
                                    keysAvailableTally[index1] += 1;

                                    hasDuplicateKeys = true;

                                    break;
                                }
                            }
                            //the key is added
                            if (index1 == keysAvailable.Count) {
                                keysAvailable.Add(keysTemp);
                                keysAvailableSheet.Add(sheet.Name + " " + Convert.ToString(index2));
                                keysAvailableRow.Add(sheet.Name);
                                keysAvailableCol.Add(Convert.ToString(index2));
                                keysAvailableTally.Add(1);
                                keysWhereUsed.Add("");
                            }
                        }
                    }
                }
            }

            //need planning sheet if using keys, the following code checks keys on planning sheet for:
            //(a) planning keys which aren't used on other sheets, i.e. undefined keys
            //(b) planning keys which are duplicated on some other sheet, i.e. duplicate keys
            if (planningWs != null) {
                //see if the planning key column is defined
                Common.FpcSingleColumnMap(App, ref Globals.GPlanningSheetKeyColumn, 5, "PrototypePlanningKey", false);

                for (index2 = 1; index2 <= planningWs.UsedRange.Rows.Count; index2++) {
                    //check if we have an undefined key in the planning sheet, undefined keys are planning keys not utilized
                    //somewhere else in the model
                    keysTemp = Convert.ToString((object)((Excel.Range)planningWs.Cells[index2, Globals.GPlanningSheetKeyColumn]).Value);
                    if (!string.IsNullOrEmpty(keysTemp) && !keysTemp.Equals("Planning key", StringComparison.OrdinalIgnoreCase)) {
                        for (index1 = 0; index1 < keysAvailable.Count; index1++) {
                            if (keysAvailable[index1] != null && keysAvailable[index1].Equals(keysTemp, StringComparison.OrdinalIgnoreCase)) {
                                if (!string.IsNullOrEmpty(keysWhereUsed[index1])) keysWhereUsed[index1] += ", ";
                                // keysWhereUsed collects the planning-sheet rows that use the key,
                                // comma separated, for example "4, 12".
                                keysWhereUsed[index1] = keysWhereUsed[index1] + Convert.ToString(index2);

                                break;
                            }
                        }

                        if (index1 == keysAvailable.Count) {
                            //catch error
                            try {
                                keysRequired.Add(keysTemp);
                                keysRequiredRow.Add(Convert.ToString(index2));
                                hasRequiredKeys = true;
                                // undefKeyIndex is the count of entries in keysRequired and is
                                // used as the loop bound when the report is built.
                                undefKeyIndex++;
                            }
                            catch (Exception) {
                                MessageBox.Show("undefKeyCount: " + Convert.ToString(undefKeyIndex));
                                throw;
                            }
                        }
                    }
                }
            }

            // Before version 7.02, keys used on the planning sheet are marked with " *". From 7.02
            // on, the where-used rows are loaded as a separate column instead.
            sortedByKey = true;
            //if configs list sort mode set to keys, using classic mode
            if (Convert.ToDouble(Globals.GProductVersion) >= 7.02) sortedByKey = false;

            //create List items
            pRefSheet = new RefSheet(App);
            keysListed = false;
            // The keys list is rebuilt only when it is defined and at least one key was found.
            // keysListed also decides whether the discrepancy list is cleared.
            if (pRefSheet.KeysListIsDefined() && keysAvailable.Count > 0) {
                keysListed = true;
                pRefSheet.KeysListClear();

                // These are n by 1 arrays, one row per key. keysSorted is reused for several
                // columns because its contents are overwritten before each load.
                keysSorted = new string[keysAvailable.Count, 1];
                keysSortedAux = new string[keysAvailable.Count, 1];

                //populate calling array
                for (index1 = 0; index1 < keysAvailable.Count; index1++) {
                    keysTemp = keysAvailable[index1];

                    if (sortedByKey && !string.IsNullOrEmpty(keysWhereUsed[index1])) keysTemp += " *";
                    keysSorted[index1, 0] = keysTemp;
                }

                pRefSheet.KeysListLoadKeysCol(ref keysSorted, keysAvailable.Count);
                for (int i2 = 0; i2 < keysAvailable.Count; i2++) {
                    keysSorted[i2, 0] = keysAvailableRow[i2];
                }
                pRefSheet.KeysListLoadSheetsCol(ref keysSorted, keysAvailable.Count);
                for (int i3 = 0; i3 < keysAvailable.Count; i3++) {
                    keysSortedAux[i3, 0] = keysAvailableCol[i3];
                }
                pRefSheet.KeysListLoadColsCol(ref keysSortedAux, keysAvailable.Count);
                if (!sortedByKey) {
                    for (int i4 = 0; i4 < keysAvailable.Count; i4++) {
                        keysSorted[i4, 0] = keysWhereUsed[i4];
                    }
                    pRefSheet.KeysListLoadWhereUsedCol(ref keysSorted, keysAvailable.Count);
                }
                pRefSheet.KeysListDeselect();
                pRefSheet.KeysListResetSortButtons();
            }

            if (keysListed) pRefSheet.DiscrListClear();
            //build discrepency list
            string[,] discrLines;
            if (undefKeyCount > 0 || hasDuplicateKeys || hasRequiredKeys) {
                // arraySize is an upper bound on the number of lines produced by splitting the
                // report on line breaks. The header gives 2 lines plus one per entry. Each
                // optional section adds up to 3 separator lines plus its entries. For example, one
                // missing key alone gives 3 lines against a size of 6.
                arraySize = 5 + undefKeyCount;
                string discrText = "Planning Key Discrepancies: \r\n";
                for (index1 = 0; index1 < undefKeyCount; index1++) {
                    if (keysContextUndefined[index1] != null) discrText = discrText + "\r\n" + keysContextUndefined[index1];
                }

                if (hasDuplicateKeys) {
                    discrText = discrText + "\r\n\r\nDuplicate keys: \r\n";
                    arraySize = arraySize + 4 + keysAvailable.Count;
                }

                for (index1 = 0; index1 < keysAvailable.Count; index1++) {
                    if (keysAvailableTally[index1] > 1) {
                        discrText = discrText + "\r\n" + keysAvailableSheet[index1];
                    }
                }

                if (hasRequiredKeys) {
                    discrText = discrText + "\r\n\r\nKeys used on " + planningName + " Sheet but not in model: \r\n";
                    arraySize = arraySize + 4 + undefKeyIndex;
                }
                for (index1 = 0; index1 < undefKeyIndex; index1++) {
                    if (keysRequired[index1] != null) discrText = discrText + "\r\n" + keysRequired[index1] + " used on row " + keysRequiredRow[index1];
                }

                //Prepackage message for messagebox as well as config list
                string totalMsg = discrText;

                if (keysListed && pRefSheet.ConfigsListIsDefined()) {
                    //Send message to Reference Sheet "the Real Reference Sheet"
                    discrLines = new string[arraySize, 1];
                    int j = 0;
                    while (discrText.Length > 0) {
                        index1 = discrText.IndexOf("\r\n", StringComparison.OrdinalIgnoreCase);
                        if (index1 == 0) {
                            // A line break at the start marks an empty line between sections. It
                            // is stored as the bare "' " prefix.
                            discrLines[j, 0] = "' ";
                            //remove characters in discrText up to \r\n and keep remaining string length
                            try {
                                discrText = discrText.Substring(2);
                            } catch {
                                discrText = "";
                            }

                        }
                        else if (index1 >= 1) {
                            // The length difference equals index1, so this takes the text before
                            // the line break. For example, "Dup: \r\nX" yields "' Dup: ".
                            discrLines[j, 0] = "' " + discrText.Substring(0, discrText.Length - discrText.Substring(index1).Length);
                            
                            //remove characters in discrText up to \r\n and keep remaining string length
                            discrText = discrText.Substring(index1 + 2);
                        }
                        else {
                            discrLines[j, 0] = "' " + discrText;

                            //exit do
                            discrText = "";
                        }
                        // j ends as the number of lines filled and is passed to the reference
                        // sheet as the count.
                        j = j + 1;
                    }

                    //send discrepancy messages to reference sheet
                    pRefSheet.DiscrListLoadCol(ref discrLines, j);
                    pRefSheet.DiscrListDeselect();
                }


                // Reports longer than 1000 characters are not shown in the message box.
                if (totalMsg.Length > 1000) MessageBox.Show("Please see Reference Sheet for list of Planning Key discrepancies");
                else MessageBox.Show(totalMsg);

            }

            //update screen displying calling sheet
            callingWs.Activate();
            // This turns screen updating back on even when the caller had it off, as
            // ToggleDevelopmentMode does.
            App.ScreenUpdating = true;

        }

        internal void RemoveUnusedRowsInUsedRange(List<Excel.Worksheet> worksheets, bool unprotectSheets = false) {
            // ToggleDevelopmentMode passes true here only when entering development mode.
            foreach (Excel.Worksheet ws in worksheets) RemoveUnusedRowsInUsedRange(ws, unprotectSheets);
        }

        internal void RemoveUnusedRowsInUsedRange(Excel.Worksheet ws, bool unprotectSheet = false) {
            Excel.Range lastCell = Common.FpcRetrieveLastCell(ws);
            int lastCellRow = lastCell.Row;
            int lastCellCol = lastCell.Column;
            // lastRow is the last row of the used range. For example, a used range starting at row
            // 3 with 20 rows gives 22; with a last cell in row 15, rows 16 to 22 are deleted
            // entirely. Nothing is deleted when lastRow is not past the last cell row.
            int lastRow = ws.UsedRange.Row + ws.UsedRange.Rows.Count - 1;
            // The unprotect comes before the delete because a protected sheet rejects row
            // deletion.
            if (unprotectSheet) ws.Unprotect();

            //delete all rows that are unused
            if (lastRow > lastCellRow) {
                ((Excel.Range)ws.get_Range(ws.Cells[lastCellRow + 1, lastCellCol], ws.Cells[lastRow, lastCellCol])).EntireRow.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
            }
        }
    }
}
