using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// Handles the "+"/"-" spinner controls on a planning sheet. It writes the chosen value down a
    /// block of rows, shifts and optionally inflates year columns by the change, and adds or
    /// removes projects on the Executive Summary when tracking turns on or off.
    /// </summary>
    public class PlanningSpinners
    {
        private const string Classname = "PlanningSpinners";

        /// <summary>
        /// Marker values looked up on the planning sheet to find each column. A result below 1
        /// counts as missing.
        /// </summary>
        private const string ProjectNameKey = "a";
        private const string ProjectCostsKey = "b";
        private const string ProjectCashKey = "c";
        private const string ProjectDebtKey = "d";
        private const string ProjectGiftsKey = "e";
        private const string ProjectOtherKey = "g";
        private const string TrackProjectKey = "h";
        private const string ProjectTypeKey = "i";

        private Excel.Application App;

        //Cached instance variable for keeping track of column assignments for this planning sheet.
        private Dictionary<string, int> _initiativesColumnKeys = null;

        //Cached instance variable for managing approved project type values 
        private List<int> _eligibleProjectTypes = null;

        //--------------------------------------------

        //Property ensures we only create one instance of the list for the lifetime of this object.
        private List<int> EligibleProjectTypes
        {
            get
            {
                // Every enum value is listed, Unknown included, so the eligibility check accepts
                // 0, 1 and 2.
                if (_eligibleProjectTypes == null)
                {
                    _eligibleProjectTypes = new List<int>();

                    PlanningProjectType[] planningProjectTypes =
                        (PlanningProjectType[]) Enum.GetValues(typeof(PlanningProjectType));

                    foreach (PlanningProjectType projectType in planningProjectTypes)
                    {
                        _eligibleProjectTypes.Add((int) projectType);
                    }
                }
                return _eligibleProjectTypes;
            }
        }

        
        /// <summary>
        /// Defines the column keys for this Initiatives Planning sheet.
        /// Key = Initiative sheet keying value
        /// Value = corresponding column value from Initiatives Planning sheet for the key value.
        /// </summary>
        public Dictionary<string, int> InitiativesColumnKeyLookup
        {
            get
            {
                // Built on first use and kept for the object's lifetime. Later changes to the
                // sheet's markers are not picked up.
                if (_initiativesColumnKeys == null)
                    _initiativesColumnKeys = InitiateColumnKeys();
                return _initiativesColumnKeys;
            }
        }

        internal PlanningSpinners(Excel.Application a)
        {
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }

            //Make a cursory check to ensure required items exist. If any are missing,
            //we'll prompt the user to reach out to WELRERIO.
            string missingItems = null;
            // This also triggers the first column lookup when the model supports the Executive
            // Summary. The object is built either way; only a message is shown.
            if (!ValidateRequiredExecutiveSummaryItems(out missingItems))
            {
                if (!String.IsNullOrEmpty(missingItems))
                {
                    Common.FpcPrompt(
                        "The Planning worksheet appears to be missing the following required Executive Summary item(s), and will not " +
                            "function as expected until these item(s) are addressed.\n\n" + missingItems, false, MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Initiate the column keys for this sheet.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, int> InitiateColumnKeys()
        {
            Dictionary<string, int> columnKeyLookup = new Dictionary<string, int>();
            Excel.Worksheet planningSheet = Common.FpcFindSheet(App, "L");

            // Dictionary.Add throws on a repeated key, so each key constant must be distinct.
            columnKeyLookup.Add(ProjectNameKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectNameKey, 1));
            columnKeyLookup.Add(ProjectCostsKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectCostsKey, 1));
            columnKeyLookup.Add(ProjectCashKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectCashKey, 1));
            columnKeyLookup.Add(ProjectDebtKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectDebtKey, 1));
            columnKeyLookup.Add(ProjectGiftsKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectGiftsKey, 1));
            columnKeyLookup.Add(ProjectOtherKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectOtherKey, 1));
            columnKeyLookup.Add(TrackProjectKey, Common.RetrieveColumnContainingKey(planningSheet, TrackProjectKey, 1));
            columnKeyLookup.Add(ProjectTypeKey, Common.RetrieveColumnContainingKey(planningSheet, ProjectTypeKey, 1));
            return columnKeyLookup;
        }

        /// <summary>
        /// Makes a cursory check to ensure required items exist for the areas of the Initiatives Planning Sheet we care about.
        /// </summary>
        /// <returns>bool</returns>
        private bool ValidateRequiredExecutiveSummaryItems()
        {
            string missingItems;
            // The same check without the message text. It is also false when the model lacks an
            // Executive Summary.
            return ExecutiveSummary.ModelSupportsExecutiveSummary && ValidateRequiredExecutiveSummaryItems(out missingItems);
        }

        /// <summary>
        /// Makes a cursory check to ensure required items exist for the areas of the Initiatives Planning Sheet we care about.
        /// </summary>
        /// <returns>bool</returns>
        private bool ValidateRequiredExecutiveSummaryItems(out string missingItems)
        {
            missingItems = null;

            // Returning with missingItems null means the constructor shows no prompt for such
            // models.
            if (!ExecutiveSummary.ModelSupportsExecutiveSummary)
                return false;

            string missingKeys = null;
            if (!ValidateColumnKeys(out missingKeys))
            {
                missingItems = "Missing Column Keys:\n" + missingKeys;
            }

            // Example text: "Missing Column Keys:\nb, h".
            return String.IsNullOrEmpty(missingItems) ? true : false;
        }


        /// <summary>
        /// Iterates over the 'keyLookup' dictionary values, making sure each one has a value that is greater than 0.
        /// The 'Key' is the lookup value the Initiatives sheet is keyed to, and the 'Value' is the column for the value.
        /// If any columns are missing, a list of the required columns that are missing are returned.
        /// </summary>
        /// <returns>boolean, true = all columns exist, false = one or more columns does not exist</returns>
        private bool ValidateColumnKeys(out string missingKeys)
        {
            missingKeys = null;
            bool allColumnsExist = true;

            foreach (KeyValuePair<string, int> keyValue in InitiativesColumnKeyLookup)
            {
                if (keyValue.Value < 1)
                {
                    allColumnsExist = false;
                    // Builds a comma-separated list: missing a, then d, gives "a, d".
                    missingKeys = !String.IsNullOrEmpty(missingKeys)
                        ? missingKeys += ", " + keyValue.Key
                        : missingKeys = keyValue.Key;
                }
            }

            return allColumnsExist;
        }

        /// <summary>
        /// Modifies the Projections cells when the "+" or "-" buttons are pressed
        /// </summary>
        /// <param name="forceSpinner">
        /// *****************************
        /// *** INTERNAL USE ONLY
        /// *** Used to force a shape into this method for the purposes of resetting the planning sheet inflation values.
        /// *** Expects an Excel.Shape type, which we need to run a few Excel.Shape methods that should only be allowed on these
        /// *** sheets, and not externally.
        /// *****************************
        /// </param>
        /// <param name="forceSpinnerValue">
        /// *****************************
        /// *** INTERNAL USE ONLY
        /// *** Used to force a value to set the column to in the planning spinner for the purposes of resetting the planning sheet inflation values.
        /// *****************************
        /// </param>
        internal void SpinnerChange(Excel.Worksheet forcePlanningSheet = null, Excel.Shape forceSpinner = null,
            int forceSpinnerValue = -1, bool adjustGlobalsByOne = false)
        {
            // Flow: locate the f and s columns in row 1, take the new value from the clicked
            // spinner's linked cell, and write it down the block below that cell. Each row's year
            // values are then shifted by the difference, one column per step. Forced runs leave
            // calculation and screen settings to the caller.
            Excel.Shape s = null;

            //Check whether any columns are missing
            if (!Common.FpcColumnMap(App))
                return;

            //We can either use the active planning sheet (which will be the case when a user presses the spinners),
            //or if we're programmatically altering the sheet we want to work with (like when resetting the planning inflation values)
            //we'll """force""" the planning sheet we want to look at, and activate it.
            Excel.Worksheet planningSheet;
            if (forcePlanningSheet == null)
            {
                planningSheet = App.ActiveSheet;
            }
            else
            {
                planningSheet = forcePlanningSheet;
                planningSheet.Activate();
            }

            string linkedCellAddress, charString, flagChar;
            bool inflateChoice, inflateProject, useInflationRow, calculateBackward, holdValueChoice, trackProject, untrackProject;
            int columnNumber, oldChoice, newChoice, shiftSaveFlag, flagFlag, inflationRow, inflateNextFuture;
            int viewOffset, endFlagFlag, currentYearCol, firstYearCol, lastYearCol, cellRefRow, startColumn;
            int init, h, j, k, m, p, updateStart, updateEnd;

            object cellValue;
            decimal cellNumber;
            Excel.Window windowForScrolling = null;
            Excel.Window windowNotForScrolling = null;
            Excel.Worksheet origSheet = null;

            //Are there multiple windows on this workbook when we do our work?
            //We need to keep track of which window is scrollable, so we can
            //return to our original position
            int scrollColumn = 0;
            // The Select and Paste calls below move the active window, so window 1's sheet and
            // scroll column are restored at the end.
            bool multipleWindows = App.ActiveWorkbook.Windows.Count > 1;
            if (multipleWindows)
            {
                foreach (Excel.Window wn in App.ActiveWorkbook.Windows)
                {
                    if (wn.WindowNumber == 1)
                    {
                        windowForScrolling = wn;
                        origSheet = wn.ActiveSheet;
                        scrollColumn = wn.ScrollColumn;
                    }
                    else
                        windowNotForScrolling = wn;
                }
            }

            //---------------
            //Section 1
            //Find the shift cost save flag and backup flag in row 1.
            //Since they can be moved around now, these could be in a variety of columns.
            shiftSaveFlag = 0;
            flagFlag = 0;
            // The f column is only recorded while scanning up to the s column, where the scan
            // stops. An f to the right of s is never found, and the run ends with the flag-column
            // message.
            for (j = 2; j <= planningSheet.UsedRange.Columns.Count; j++)
            {
                charString = Convert.ToString((object)planningSheet.Cells[1, j].Value);
                if (charString.Equals("f", StringComparison.OrdinalIgnoreCase))
                    flagFlag = j;
                if (charString.Equals("s", StringComparison.OrdinalIgnoreCase))
                {
                    shiftSaveFlag = j;
                    break;
                }
            }

            //check whether this worked
            if (shiftSaveFlag == 0)
            {
                MessageBox.Show("PlanningSpinners: Missing flag in row 1 to indicate shift-save column");
                return; //Exit routine
            }
            else if (flagFlag == 0)
            {
                MessageBox.Show("PlanningSpinners: Missing flag in row 1 to indicate flag column");
                return; //Exit routine
            }


            //---------------
            //Section 2
            //Get the user's request -- and clean up the linkedCellAddress at the same time
            //Drop everything up to the first digit. In the standard Planning File, that'll strip away the leading dollar
            //sign, but take care of the row number.
            if (forceSpinner != null)
            {
                s = forceSpinner;
            }
            else
            {
                //Turn off actions that increase overhead
                App.ScreenUpdating = false;
                App.Calculation = Excel.XlCalculation.xlCalculationManual;

                // Application.Caller gives the name of the shape whose macro ran. If no shape
                // matches, s stays null and the try below reports the problem.
                foreach (Excel.Shape so in planningSheet.Shapes) 
                    if (so.Name == (string)planningSheet.Shapes.Application.Caller) 
                        s = so;            
            }
            
            try
            {
                linkedCellAddress = s.ControlFormat.LinkedCell;
                // A forced value is also written into the linked cell so the spinner shows it.
                if (forceSpinnerValue > -1)
                {
                    newChoice = forceSpinnerValue;
                    planningSheet.get_Range(linkedCellAddress).Value = forceSpinnerValue;
                }
                else
                    newChoice = Convert.ToInt32(planningSheet.get_Range(linkedCellAddress).Value);

                // Block values are written in the linked cell's column.
                columnNumber = planningSheet.get_Range(linkedCellAddress).Column;
            }
            catch (Exception)
            {
                MessageBox.Show("There was a problem performing this request in '" + planningSheet.Name + "'. If this problem persists, please contact WELRERIO.");
                App.Calculate();
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
                return;
            }


            //Shave off the row number
            try
            {
                // Drops characters up to the first digit, so "$D$12" becomes "12". An empty
                // address makes Substring throw and ends the run with the row-number message.
                while (int.TryParse(linkedCellAddress.Substring(0, 1), out init) == false)
                {
                    try
                    {
                        linkedCellAddress = linkedCellAddress.Substring(1);
                    }
                    catch
                    {
                        linkedCellAddress = "";
                    }
                }
            }
            catch
            {
                MessageBox.Show("An error occurred while retrieving the row numbers. If this error persists, please contact WELRERIO for further support.");
                return;
            }


            //The row numbers start on the row after the row value (the row value is where the dollar sign is)
            //and we determine an end range by finding the first "end" value in the already-delineated specified column range.
            //"FLAG END" is the usual designation, but we're only looking for "end" since designations are being slightly modified.
            //If an "end" flag is not found, PlanningSpinners will set the ending row to the last used row.
            updateStart = System.Convert.ToInt32(linkedCellAddress) + 1;
            // Example: linked cell $D$12 gives updateStart 13. With "FLAG END" in the flag column
            // on row 20, the block is rows 13 to 19, and row 20 of the spinner column holds the
            // previous choice. Without an "end", the block runs to the used-row count and the
            // previous choice is read from the row after it.
            updateEnd = planningSheet.UsedRange.Rows.Count;
            for (k = updateStart; k <= updateEnd; k++)
            {
                charString = Convert.ToString((object)planningSheet.Cells[k, flagFlag].Value);
                if (!String.IsNullOrEmpty(charString))
                {
                    endFlagFlag = charString.IndexOf("end", StringComparison.OrdinalIgnoreCase);
                    if (endFlagFlag >= 0)
                    {
                        break;
                    }
                }
            }
            //k is now set to the row after our end range...
            updateEnd = k - 1;

            //Retrieve the original value
            oldChoice = Convert.ToInt32(planningSheet.Cells[updateEnd + 1, columnNumber].Value);


            //---------------
            //Section 3
            //Revise the planning sheet projections to reflect the new spinner values
            for (k = updateStart; k <= updateEnd; k++)
            {
                planningSheet.Cells[k, columnNumber].Value = newChoice;
            }
            //Turn calculations back on before updating the spinners...
            if (forceSpinner == null)
            {
                // Recalculates once so the written values take effect. The shifting below then
                // runs with calculation off.
                App.Calculate();
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;
                //.. and turn them back off again.
                App.Calculation = Excel.XlCalculation.xlCalculationManual;
                App.ScreenUpdating = false;         
            }
            
            //Going from 0 to 1 tracks the project, going from 1 to 0 untracks it.
            trackProject = oldChoice == 0 && newChoice == 1;
            untrackProject = oldChoice == 1 && newChoice == 0;
            holdValueChoice = true;
            // The end row is updated only after oldChoice was read from it, so it always holds the
            // value from the previous click.
            planningSheet.Cells[updateEnd + 1, columnNumber].Value = newChoice;
            //Skip the inflating step if nothing changed, or if we are going to or from 0
            if (oldChoice == newChoice) holdValueChoice = false; 
            if (trackProject) holdValueChoice = false;
            if (untrackProject) holdValueChoice = false;

    	    if (holdValueChoice == false) 
            {
                if (forceSpinner == null)
                {
                    //We don't need to inflate the projects in this scenario, but we DO need to track (or untrack) the initiative(s) on the executive summary
                    cellRefRow = planningSheet.get_Range(s.ControlFormat.LinkedCell).Row;
                    if (IsEligibleExecutiveSummaryProject(planningSheet, cellRefRow))
                    {
                        if (trackProject)
                            AddProjectToExecutiveSummary(planningSheet, cellRefRow);
                        else if (untrackProject)
                            RemoveProjectFromExecutiveSummary(planningSheet, cellRefRow);
                    }

                    //Object cleanup since we left early. Reset screen updating, and calculate our new values.
                    App.Calculate();
                    App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                    App.ScreenUpdating = true;
                }

                return;
            }
                    
    	    //Determine whether we are inflating or deflating
            //Inflating or deflating. Set parameters accordingly
    	    if (oldChoice < newChoice) 
            {
                // Number of one-column steps, with 0 counted like 1. 2 to 5 is 3 steps right, 0 to
                // 4 is 3 steps right, and 5 to 0 is 4 steps left. Moves between 0 and 1 have
                // already returned above.
                inflateChoice = true; 
                if (oldChoice == 0) viewOffset = newChoice - 1; 
                else viewOffset = newChoice - oldChoice; 
            } 
            else 
            {
                inflateChoice = false; 
                if (newChoice == 0) viewOffset = oldChoice - 1; 
                else viewOffset = oldChoice - newChoice; 
            }
            
            //Find the inflation row
            inflationRow = 0;
            for (k = 2; k <= planningSheet.UsedRange.Rows.Count; k++)
            {
                // The inflation row is the first row from 2 down whose flag cell is exactly x.
                charString = Convert.ToString((object)planningSheet.Cells[k, flagFlag].Value).ToLower();
                if (charString.Equals("x", StringComparison.OrdinalIgnoreCase))
                {
                    inflationRow = k;
                    break;
                }
            }
            //check whether this worked
            if (inflationRow == 0)
            {
                MessageBox.Show("PlanningSpinners: No row is flagged on Planning Sheet as holding inflation values");
                if (forceSpinner == null)
                {
                    App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                    App.ScreenUpdating = true;
                }
                return; //Exit routine
            }
            
            //Turn off actions that increase overhead
            App.ScreenUpdating = false;
            App.Calculation = Excel.XlCalculation.xlCalculationManual;

            //---------------
            //Section 4.
            //Shift the project values by the offset, one column per step.
            for (k = updateStart; k <= updateEnd; k++)
            {
                inflateProject = false;
                useInflationRow = false;
                inflateNextFuture = 0;
                calculateBackward = false;
                // Flag letters are read left to right, and later ones override earlier ones. "s"
                // turns shifting on without touching inflation; "n" turns shifting on and
                // inflation off; "f" turns both off. So "i s" still inflates but "i n" does not.
                // "c" combines with any of them.
                charString = Convert.ToString((object)planningSheet.Cells[k, flagFlag].Value).Trim();
                while (charString.Length > 0)
                {
                    flagChar = charString.Substring(0, 1).ToLower();
                    try
                    {
                        charString = charString.Substring(1);
                    }
                    catch (Exception)
                    {
                        charString = "";
                    }

                    switch (flagChar)
                    {
                        case "f":
                            //F for frozen
                            inflateProject = false;
                            useInflationRow = false;
                            break;
                        case "s":
                            //S for shift the project values
                            inflateProject = true;
                            break;
                        case "i":
                            //I for inflation based on the selected inflation row
                            //uses the digit in the next position to pick the inflation row offset
                            inflateProject = true;
                            useInflationRow = true;
                            // A digit after "i" picks the factor row. "i1" uses the inflation row
                            // itself, "i3" the row two below it, and a plain "i" the inflation
                            // row.
                            if (charString.Length > 0)
                            {
                                if (int.TryParse(charString.Substring(0, 1), out h) == true)
                                {
                                    inflateNextFuture = h - 1;
                                    try
                                    {
                                        charString = charString.Substring(1);
                                    }
                                    catch (Exception)
                                    {
                                        charString = "";
                                    }
                                }
                            }
                            break;
                        case "n":
                            //N for normal
                            inflateProject = true;
                            useInflationRow = false;
                            break;
                        case "c":
                            //C for starting at the current year column
                            calculateBackward = true;
                            break;
                        case " ":
                            //ignore spaces
                            break;
                        // An unknown letter, including a digit not following "i", only shows a
                        // message; the rest of the flag is still applied.
                        default:
                            System.Windows.Forms.MessageBox.Show("PlanningSpinners: Invalid project row flag value of " + flagChar + " in row " + Convert.ToString(k));
                            break;
                    }
                }

                //If we're calling this from the Reset Planning Values button,
                //we'll need to use adjusted values.
                currentYearCol = adjustGlobalsByOne
                    ? Globals.GCurrentYearColumn + 1
                    : Globals.GCurrentYearColumn;
                firstYearCol = adjustGlobalsByOne
                    ? Globals.GFirstFutureColumn + 1
                    : Globals.GFirstFutureColumn;
                lastYearCol = adjustGlobalsByOne
                    ? Globals.GLastFutureColumn + 1
                    : Globals.GLastFutureColumn;

                //Start at the current year or at the first future year
                if (calculateBackward) 
                    startColumn = currentYearCol; 
                else 
                    startColumn = firstYearCol;

                // Each pass moves the row one column. A row with shifting off is left untouched.
                for (p = 1; p <= viewOffset; p++)
                {
                    // Right shift. The save area holds values pushed past the last future year,
                    // the newest in the s column. With N future years (lastYearCol - firstYearCol
                    // + 1), its first N - 1 cells move one right. The last future year then goes
                    // into the s column, and only then do the projection years move; this order
                    // loses no value. For example, future years in columns 10 to 19 give N = 10,
                    // and a save area of 10 cells starting at the s column.
                    if (inflateProject && inflateChoice)
                    {
                        //Shift the saved values one column to the right
                        planningSheet.get_Range(
                            planningSheet.Cells[k, shiftSaveFlag],
                            planningSheet.Cells[k, shiftSaveFlag + (lastYearCol - firstYearCol + 1) - 2]
                        ).Copy(Type.Missing);

                        planningSheet.Cells[k, shiftSaveFlag + 1].Select();
                        planningSheet.Paste(Type.Missing, Type.Missing);
                        App.CutCopyMode = 0;

                        //Save the last future year into the shift-save column
                        planningSheet.Cells[k, lastYearCol].Copy(Type.Missing);
                        planningSheet.Cells[k, shiftSaveFlag].Select();
                        planningSheet.Paste(Type.Missing, Type.Missing);
                        App.CutCopyMode = 0;

                        //Shift the projection years one column to the right
                        planningSheet.get_Range(
                            planningSheet.Cells[k, startColumn],
                            planningSheet.Cells[k, lastYearCol - 1]
                        ).Copy(Type.Missing);

                        planningSheet.Cells[k, startColumn + 1].Select();
                        // Only formulas are pasted, so formats stay and relative references move
                        // with the cells.
                        App.Selection.PasteSpecial(
                            Paste: Excel.XlPasteType.xlPasteFormulas,
                            Operation: Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                            SkipBlanks: false,
                            Transpose: false
                        );

                        //Clear the vacated first column
                        planningSheet.Cells[k, startColumn].ClearContents();
                        App.CutCopyMode = 0;

                        //Inflate the shifted values by the inflation row
                        if (useInflationRow)
                        {
                            // Each nonzero number is multiplied by the factor in the same column
                            // of the chosen inflation row: 100 in a column whose factor is 1.03
                            // becomes 103. Writing Value replaces any formula in that cell with
                            // the result.
                            for (m = startColumn + 1; m <= lastYearCol; m++)
                            {
                                cellValue = planningSheet.Cells[k, m].Value;
                                if (decimal.TryParse(Convert.ToString(cellValue), out cellNumber) && cellNumber != 0)
                                {
                                    planningSheet.Cells[k, m].Value = Convert.ToDecimal(cellValue)
                                        * Convert.ToDecimal(planningSheet.Cells[inflationRow + inflateNextFuture, m].Value);
                                }
                            }
                        }
                    }
                    else if (inflateProject && !inflateChoice)
                    {
                        //Shift the projection years one column to the left
                        planningSheet.get_Range(
                            planningSheet.Cells[k, startColumn + 1],
                            planningSheet.Cells[k, lastYearCol]
                        ).Copy(Type.Missing);

                        // Left shift, the mirror of the right shift. Years move left first, the
                        // last future year is refilled from the s column, then the save area moves
                        // left and its last cell is cleared.
                        planningSheet.Cells[k, startColumn].Select();
                        App.Selection.PasteSpecial(
                            Paste: Excel.XlPasteType.xlPasteFormulas,
                            Operation: Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                            SkipBlanks: false,
                            Transpose: false
                        );
                        App.CutCopyMode = 0;

                        //Deflate the shifted values by the inflation row
                        if (useInflationRow)
                        {
                            for (m = startColumn; m <= lastYearCol - 1; m++)
                            {
                                cellValue = planningSheet.Cells[k, m].Value;
                                if (decimal.TryParse(Convert.ToString(cellValue), out cellNumber) && cellNumber != 0)
                                {
                                    // A value that moved from column m + 1 to m is divided by the
                                    // factor of the column it came from, undoing the earlier
                                    // multiplication: 103 with factor 1.03 gives 100 again.
                                    planningSheet.Cells[k, m].Value = Convert.ToDecimal(cellValue)
                                        / Convert.ToDecimal(planningSheet.Cells[inflationRow + inflateNextFuture, m + 1].Value);
                                }
                            }
                        }

                        //Restore the saved value into the last future year
                        planningSheet.Cells[k, shiftSaveFlag].Copy(Type.Missing);
                        // This must run before the save area shifts left, because that shift
                        // overwrites the s column.
                        planningSheet.Cells[k, lastYearCol].Select();
                        planningSheet.Paste(Type.Missing, Type.Missing);
                        App.CutCopyMode = 0;

                        //Shift the saved values one column to the left and clear the vacated last column
                        planningSheet.get_Range(
                            planningSheet.Cells[k, shiftSaveFlag + 1],
                            planningSheet.Cells[k, shiftSaveFlag + (lastYearCol - firstYearCol + 1) - 1]
                        ).Copy(Type.Missing);

                        planningSheet.Cells[k, shiftSaveFlag].Select();
                        planningSheet.Paste(Type.Missing, Type.Missing);
                        planningSheet.Cells[k, shiftSaveFlag + (lastYearCol - firstYearCol + 1) - 1].ClearContents();
                        App.CutCopyMode = 0;
                    }
                }
            }
            
            // Brings window 1 back to its sheet and scroll position, then reactivates the other
            // window.
            if (multipleWindows)
            {
                windowForScrolling.Activate();
                origSheet.Select();
                windowForScrolling.ScrollColumn = scrollColumn;
                windowNotForScrolling.Activate();
            }
            
            if (forceSpinner == null)
            {
                App.Calculate();
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                App.ScreenUpdating = true;    
            }
        }


       
        
        /// <summary>
        /// Determines whether the user is passing in an eligible SSP/Initiative project
        /// that is eligible for automated management in the Executive Summary sheet (like in cases where
        /// an "operating initiative" or "capital initiative" checkbox is marked true on the Planning sheet).
        /// </summary>
        /// <param name="planningWorksheet"></param>
        /// <param name="projectRow"></param>
        /// <returns></returns>
        public bool IsEligibleExecutiveSummaryProject(Excel.Worksheet planningWorksheet, int projectRow)
        {
            //We cannot proceed to modify the Executive Sheet if the current model does not support it.
            if (!ValidateRequiredExecutiveSummaryItems())
                return false;
           
            //The project must be marked as tracked ('1') in the track project column.
            string trackProject = Convert.ToString((object)planningWorksheet.Cells[projectRow, InitiativesColumnKeyLookup[TrackProjectKey]].Value);
            bool isTracked = false;
            // Only the exact text "1" counts as tracked.
            switch (trackProject)
            {
                case "0":
                    isTracked = false;
                    break;
                case "1":
                    isTracked = true;
                    break;
                default:
                    isTracked = false;
                    break;
            }

            //We also need to determine whether the project type is one of the "PlanningProjectType" values.
            string projectType = Convert.ToString((object)planningWorksheet.Cells[projectRow, InitiativesColumnKeyLookup[ProjectTypeKey]].Value);
            int executiveProjectTypeValue = -1;
            bool parseSuccessful = true;
            // Blank or non-integer type text makes the project ineligible.
            if (String.IsNullOrEmpty(projectType) || !int.TryParse(projectType, out executiveProjectTypeValue))
            {
                parseSuccessful = false; 
            }

            //Compare to see whether our value is an eligible value
            bool isEligibleType = parseSuccessful ? (EligibleProjectTypes.Contains(executiveProjectTypeValue)) : false;

            //The project must both be marked "Tracked" and be an eligible project type to be considered an Eligible Executive project.
            return isTracked ? isEligibleType ? true : false : false;
        }
        
        /// <summary>
        /// Determines the 'type' value as defined by the 'ProjectType' sector on the Planning Sheet.
        /// The values we're interested are in 'PlanningProjectType' enumerated type.
        /// </summary>
        /// <param name="planningSheet"></param>
        /// <param name="projectRow"></param>
        /// <returns></returns>
        public PlanningProjectType RetrievePlanningProjectType(Excel.Worksheet planningSheet, int projectRow)
        {
            object typeValue = planningSheet.Cells[projectRow, InitiativesColumnKeyLookup[ProjectTypeKey]].Value;
            // A blank cell maps to Unknown, and so does any number other than 0 or 1.
            int projectType = String.IsNullOrEmpty(Convert.ToString(typeValue)) ? (int)PlanningProjectType.Unknown : Convert.ToInt32(typeValue);

            PlanningProjectType finalValue = PlanningProjectType.Unknown;
            switch (projectType)
            {
                case (int) PlanningProjectType.Capital:
                    finalValue = PlanningProjectType.Capital;
                    break;
                case (int) PlanningProjectType.Operating:
                    finalValue = PlanningProjectType.Operating;
                    break;
                default:
                    finalValue = PlanningProjectType.Unknown;
                    break;
            }

            return finalValue;
        }

        /// <summary>
        /// Populates an ExecutiveSummaryProject object with the (standard model-specific) Excel formulas
        /// required to populate the Executive Summary sheet with proper SSP/Initiative data. These
        /// values can then be passed to other procedures on the Executive Summary class.
        /// 
        /// See ExecutiveSummaryProject class for more information and usage patterns of this model layer.
        /// </summary>
        /// <param name="planningSheet"></param>
        /// <param name="projectRow"></param>
        /// <returns>ExecutiveSummaryProject</returns>
        public ExecutiveSummaryProject BuildExecutiveSummaryProject(Excel.Worksheet planningSheet, int projectRow)
        {
            ExecutiveSummaryProject executiveSummaryProject = new ExecutiveSummaryProject();

            //Initiate our return two dimensional array with the project name in its first spot
            object[,] titleArray = new object[1, 6];
            // ProjectData row layout: name, costs, cash, debt, gifts, other. Slots 1 to 5 stay
            // null unless the project is Capital.
            string nameFormula = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectNameKey], projectRow);


            // Convert.ToInt32 turns an empty cell into 0, so a blank type takes the Capital branch
            // here.
            int projectType = Convert.ToInt32(planningSheet.Cells[projectRow, InitiativesColumnKeyLookup[ProjectTypeKey]].Value);
            
            //Manually set the initial project name
            titleArray[0, 0] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectNameKey], projectRow);

            //If this final project type is %Capital%, we need to also grab project costs/Cash/Debt/Gifts/Other to begin
            //the logic to populate the array with values.
            switch (projectType)
            {
                case (int) PlanningProjectType.Capital:
                    executiveSummaryProject.ProjectType = PlanningProjectType.Capital;

                    titleArray[0, 1] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectCostsKey], projectRow);
                    titleArray[0, 2] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectCashKey], projectRow);
                    titleArray[0, 3] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectDebtKey], projectRow);
                    titleArray[0, 4] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectGiftsKey], projectRow);
                    titleArray[0, 5] = BuildExecutiveSummaryFormula(planningSheet.Name, InitiativesColumnKeyLookup[ProjectOtherKey], projectRow);
                    break;
                case (int) PlanningProjectType.Operating:
                    executiveSummaryProject.ProjectType = PlanningProjectType.Operating;
                    //Operating Projects have no extra data, and the titleArray will merely be returned with only the
                    //project name populated.
                    break;
                default:
                    executiveSummaryProject.ProjectType = PlanningProjectType.Unknown;
                    break;
            }

            executiveSummaryProject.NameFormula = nameFormula;
            executiveSummaryProject.ProjectData = titleArray;

            return executiveSummaryProject;
        }

        /// <summary>
        /// Adds an eligible SSP/Initiative Project to the Executive Summary sheet.
        /// </summary>
        /// <param name="planningWorksheet"></param>
        /// <param name="projectRow"></param>
        public void AddProjectToExecutiveSummary(Excel.Worksheet planningWorksheet, int projectRow)
        {
            string projectNameFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectNameKey], projectRow);

            //Determine whether the project is a capital or operating initiative; capital initiatives need extra formulas
            int projectType = Convert.ToInt32(planningWorksheet.Cells[projectRow, InitiativesColumnKeyLookup[ProjectTypeKey]].Value);
            // A blank type also converts to 0 and is added as Capital. Unknown types add nothing.
            switch (projectType)
            {
                case (int)PlanningProjectType.Capital:
                    string projectCostsFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectCostsKey], projectRow);
                    string projectCashFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectCashKey], projectRow);
                    string projectDebtFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectDebtKey], projectRow);
                    string projectGiftsFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectGiftsKey], projectRow);
                    string projectOtherFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectOtherKey], projectRow);

                    AddCapitalInitiativeProjectToExecutiveSummary(projectNameFormula, projectCostsFormula, projectCashFormula, projectDebtFormula, projectGiftsFormula, projectOtherFormula);
                    break;
                case (int)PlanningProjectType.Operating:
                    AddOperatingInitiativeProjectToExecutiveSummary(projectNameFormula);
                    break;
            }
        }

        /// <summary>
        /// Adds an eligible capital initiative SSP/Initiative Project to the Executive Summary sheet.
        /// </summary>
        private void AddCapitalInitiativeProjectToExecutiveSummary(string projectNameFormula, string projectCostsFormula, string projectCashFormula, string projectDebtFormula, string projectGiftsFormula, string projectOtherFormula)
        {
            ExecutiveSummary executiveSummarySheet = new ExecutiveSummary(App);
            executiveSummarySheet.AddCapitalInitiativeProject(projectNameFormula, projectCostsFormula, projectCashFormula, projectDebtFormula, projectGiftsFormula, projectOtherFormula);
        }

        /// <summary>
        /// Adds an eligible operating initiative SSP/Initiative Project to the Executive Summary sheet.        
        /// </summary>
        /// <param name="projectNameFormula"></param>
        private void AddOperatingInitiativeProjectToExecutiveSummary(string projectNameFormula)
        {
            ExecutiveSummary executiveSummarySheet = new ExecutiveSummary(App);
            executiveSummarySheet.AddOperatingInitiativeProject(projectNameFormula);
        }

        /// <summary>
        /// Removes an eligible SSP/Initiative Project from the Executive Summary sheet.
        /// </summary>
        /// <param name="planningWorksheet"></param>
        /// <param name="projectRow"></param>
        public void RemoveProjectFromExecutiveSummary(Excel.Worksheet planningWorksheet, int projectRow)
        {
            int projectType = Convert.ToInt32(planningWorksheet.Cells[projectRow, InitiativesColumnKeyLookup[ProjectTypeKey]].Value);

            // The Executive Summary entry is identified by this formula, so it must be built the
            // same way as in AddProjectToExecutiveSummary.
            string projectNameFormula = BuildExecutiveSummaryFormula(planningWorksheet.Name, InitiativesColumnKeyLookup[ProjectNameKey], projectRow);

            switch (projectType)
            {
                case (int)PlanningProjectType.Capital:
                    RemoveCapitalInitiativesProject(projectNameFormula);
                    break;
                case (int)PlanningProjectType.Operating:
                    RemoveOperatingInitiativesProject(projectNameFormula);
                    break;
            }
        }

        /// <summary>
        /// Removes an eligible capital initiative SSP/Initiative Project from the Executive Summary sheet.
        /// </summary>
        /// <param name="projectNameFormula"></param>
        private void RemoveCapitalInitiativesProject(string projectNameFormula)
        {
            ExecutiveSummary executiveSummarySheet = new ExecutiveSummary(App);
            executiveSummarySheet.RemoveCapitalInitiativeProject(projectNameFormula);
        }

        /// <summary>
        /// Removes an eligible operating initiative SSP/Initiative Project from the Executive Summary sheet.        
        /// </summary>
        /// <param name="projectNameFormula"></param>
        private void RemoveOperatingInitiativesProject(string projectNameFormula)
        {
            ExecutiveSummary executiveSummarySheet = new ExecutiveSummary(App);
            executiveSummarySheet.RemoveOperatingInitiativeProject(projectNameFormula);
        }

        /// <summary>
        /// Builds the standard Excel formulas we need for the various work this class has been built to accomplish.
        /// </summary>
        /// <param name="worksheetName"></param>
        /// <param name="keyColumn"></param>
        /// <param name="projectRow"></param>
        /// <returns>string</returns>
        private string BuildExecutiveSummaryFormula(string worksheetName, int keyColumn, int projectRow)
        {
            // Plain names are used bare; others are quoted, with inner apostrophes doubled. Sheet
            // Plan gives "=Plan!" and Plan A gives "='Plan A'!", followed by the column and row
            // with no $, so the reference is relative.
            if (!System.Text.RegularExpressions.Regex.IsMatch(worksheetName, "^[A-Za-z_][A-Za-z0-9_.]*$"))
                worksheetName = "'" + worksheetName.Replace("'", "''") + "'";     // Excel quotes other sheet names in a reference
            return ("=" + worksheetName + "!" + Common.FpcColumnString(keyColumn) + projectRow);
        }

        /// <summary>
        /// Used to designate the type of SSP/Initiative project as defined by the "ProjectType" sector on the Planning file.
        /// </summary>
        public enum PlanningProjectType
        {
            //Standardized projects (phase I)
            Capital = 0,
            /// <summary>
            /// Stored in the type column as 0 or 1. Unknown is the fallback for anything else,
            /// though EligibleProjectTypes includes it too.
            /// </summary>
            Operating = 1,
            Unknown = 2
        }
    }
}
