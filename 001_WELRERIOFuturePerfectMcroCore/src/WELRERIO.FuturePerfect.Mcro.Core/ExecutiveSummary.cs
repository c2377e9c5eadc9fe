using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.IO;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// Maintains the Executive Summary sheet, found by the "W" flag, through workbook named ranges.
    /// These cover the live initiatives (operating and capital areas), the live assumptions, and
    /// two scenario snapshots.
    /// </summary>
    public class ExecutiveSummary
    {
        private const string Classname = "ExecutiveSummary";
        private Excel.Application App;
        private Excel.Worksheet _executiveSummaryWorksheet;
        private Dictionary<string, int> _initiativesColumnKeys;
        public Dictionary<string, int> InitiativesColumnKeyLookup
        {
            get
            {
                // Column keys are resolved once on first access and cached. Columns moved
                // afterwards are not picked up. If the sheet or range is missing, every key
                // resolves to -1.
                if (_initiativesColumnKeys == null) _initiativesColumnKeys = InitiateColumnKeys();
                return _initiativesColumnKeys;
            }
        }
        private Dictionary<string, string> _executiveSummaryNamedRanges;
        public Dictionary<string, string> NamedRangeLookup
        {
            get
            {
                if (_executiveSummaryNamedRanges == null) _executiveSummaryNamedRanges = InitiateNamedRanges();
                return _executiveSummaryNamedRanges;
            }
        }
        /// <summary>
        /// Returns TRUE if the current model supports the Executive Summary; otherwise returns FALSE.
        /// </summary>
        public static bool ModelSupportsExecutiveSummary
        {
            get
            {
                // The Executive Summary is only handled for product version 7.07 and above.
                return Convert.ToDouble(Globals.GProductVersion) >= 7.07;
            }
        }
        /// <summary>
        /// Gets the number of rows that exist in the Live Initiatives column area.
        /// </summary>
        private int LiveInitiativesRowCount
        {
            get
            {
                return _executiveSummaryWorksheet.Range[NamedRangeLookup[LiveInitiativesNamedRange]].Rows.Count;
            }
        }

        /// <summary>
        /// Gets the number of rows that exist in the Live Assumptions column area.
        /// </summary>
        private int LiveAssumptionsRowCount
        {
            get
            {
                return _executiveSummaryWorksheet.Range[NamedRangeLookup[LiveAssumptionsNamedRange]].Rows.Count;
            }
        }

        /// <summary>
        /// This property returns a whole number the indicates the difference in rows between the Live Initiatives Column Area and the Live Assumptions Column Area.
        /// 
        /// The value retrieved is calculated by adding 2 (to account for the size of the Capital and Operating header rows in the Live Initiatives Column Area), and then 
        /// subtracting the number of Live Assumptions Column Area rows. The amount of rows for the Live Initiatives Area minus the Live Assumptions rows, effectively 
        /// tells us how many blank rows exist between the last row of live assumptions and the last row of live initiatives.
        /// </summary>
        private int InitiativesAndAssumptionsAreaRowDifference
        {
            get
            {
                // This is zero when Live Initiatives has exactly one more row than Live
                // Assumptions. Example: 20 and 19 rows give (20 - 19) - 1 = 0, which counts as
                // "not different".
                return (LiveInitiativesRowCount - LiveAssumptionsRowCount) - 1;
            }
        }

        /// <summary>
        /// This property returns true if the amount of rows in the Live Initiatives column area and the amount of rows in the Live Assumptions column area do not equal; otherwise returns false;
        /// </summary>
        private bool IsInitiativesAndAssumptionRowCountDifferent
        {
            get
            {
                // This is true unless the initiatives row count equals the assumptions row count
                // plus one.
                return InitiativesAndAssumptionsAreaRowDifference != 0;
            }
        }

        private const string AllFinancialResultsNamedRange = "ExecutiveSummaryAllFinancialResults";
        private const string LiveInitiativesAssumptionsPrintableAreaNamedRange = "ExecutiveSummaryLiveInitiativesAssumptionsPrintableArea";
        private const string Scenario1InitiativesAssumptionsPrintableAreaNamedRange = "ExecutiveSummaryScenario1InitiativesAssumptionsPrintableArea";
        private const string Scenario2InitiativesAssumptionsPrintableAreaNamedRange = "ExecutiveSummaryScenario2InitiativesAssumptionsPrintableArea";
        private const string LiveInitiativesAssumptionsNamedRange = "ExecutiveSummaryLiveInitiativesAssumptions";
        private const string LiveInitiativesNamedRange = "ExecutiveSummaryLiveInitiatives";
        private const string LiveAssumptionsNamedRange = "ExecutiveSummaryLiveAssumptions";
        private const string LiveOperatingInitiativesNamedRange = "ExecutiveSummaryLiveOperatingInitiatives";
        private const string LiveCapitalProjectsNamedRange = "ExecutiveSummaryLiveCapitalProjects";
        private const string Scenario1InitiativesAssumptionsNamedRange = "ExecutiveSummaryScenario1InitiativesAssumptions";
        private const string Scenario2InitiativesAssumptionsNamedRange = "ExecutiveSummaryScenario2InitiativesAssumptions";

        /// <summary>
        /// Single-letter keys that Common.RetrieveColumnContainingKey searches for on the sheet to
        /// locate each project column.
        /// </summary>
        private const string ProjectNameKey = "a";
        private const string ProjectCostsKey = "b";
        private const string ProjectCashKey = "c";
        private const string ProjectDebtKey = "d";
        private const string ProjectGiftsKey = "e";
        private const string ProjectOtherKey = "g";

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="application"></param>
        internal ExecutiveSummary(Excel.Application application)
        {
            App = application;

            //Always make sure that the App instance is good before we do anything else
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
            else
            {
                //Test for Executive Summary Support and if we don't have it, skip initialization.
                if (!ModelSupportsExecutiveSummary) return;

                _executiveSummaryWorksheet = Common.FpcFindSheet(App, "W");
                if(_executiveSummaryWorksheet == null)
                {
                    Common.FpcErrMsg(Classname, "Could not locate Executive Summary Worksheet", -1);
                }
                else
                {
                    string missingItems = null;
                    //On launch, check for key items that the Executive Summary relies on: the column keys, and several named ranges.
                    //If we arn't able to find everything, warn the user, as we may need to rebuild the Executive Summary since crucial pieces are missing.
                    if(!ValidateExecutiveSummary(out missingItems))
                    {
                        Common.FpcPrompt($"The Executive Summary worksheet appears to be missing the following item(s), and will not function "
                            + $"as expected until these item(s) are addressed.\n\n{missingItems}", false, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the Executive Summary, if it can validation can be made (depending on the product version).
        /// </summary>
        /// <returns>True if the Executive Summary validates properly; otherwise false.</returns>
        private bool ValidateExecutiveSummary()
        {
            string missingItems = null;
            // The version check runs first, so the named-range and column-key lookups are skipped
            // on unsupported models.
            return ModelSupportsExecutiveSummary && ValidateExecutiveSummary(out missingItems);
        }

        /// <summary>
        /// Validates the Executive Summary, if it can validation can be made (depending on the product version).
        /// </summary>
        /// <param name="missingItems">The items that didn't validate.</param>
        /// <returns>True if the Executive Summary validates properly; otherwise false.</returns>
        private bool ValidateExecutiveSummary(out string missingItems)
        {
            //On launch, Check for key items that the Executive Summary relies on: the column keys, and several named ranges.
            //We should keep track of the number of things that we need that are missing
            missingItems = null;

            // On unsupported versions this returns false with missingItems left null.
            if (!ModelSupportsExecutiveSummary) return false;

            string missingKeys = null;
            //First check for Column Keys
            if(!ValidateColumnKeys(out missingKeys))
            {
                //If we are missing column keys, the Executive Summary won't work at all.
                missingItems = $"Missing Column Keys:\n{missingKeys}";
            }

            string missingNamedRanges = null;
            //Second check for the Named Ranges
            if(!ValidateNamedRanges(out missingNamedRanges))
            {
                //Check to see if we need to separate the two lists with a return
                if (!string.IsNullOrEmpty(missingItems)) missingItems += "\n\n";
                //If we are missing named ranges, information that we need to report will be off.
                missingItems = missingItems + ($"Missing Named Ranges:\n{missingNamedRanges}");
            }

            return string.IsNullOrEmpty(missingItems);
        }

        /// <summary>
        /// Private method that validates that all required Column Keys exist.  The out param missingKeys contains the comma-delimited list of 
        /// missing keys if there were any failed validations.  The method returns true if all validations pass; the method returns false if there are any failed validations.
        /// </summary>
        /// <param name="missingKeys">A comma-delimited string of missing keys.</param>
        /// <returns>Returns true if all column keys validate; false if any fail.</returns>
        private bool ValidateColumnKeys(out string missingKeys)
        {
            missingKeys = null;
            bool didAllValidate = true;

            foreach (var columnKeyPair in InitiativesColumnKeyLookup)
            {
                // A value below 1 means the key was not resolved (the -1 from InitiateColumnKeys)
                // or lies left of the Live Initiatives range.
                if (columnKeyPair.Value < 1)
                {
                    didAllValidate = false;
                    missingKeys = string.IsNullOrEmpty(missingKeys) ? missingKeys = columnKeyPair.Key : missingKeys += $", {columnKeyPair.Key}";
                }
            }

            return didAllValidate;
        }

        /// <summary>
        /// Private method that validates that all required Named Ranges exist.  The out param missingNamedRanges contains the comma-delimited list of 
        /// missing named ranges if there were any failed validations.  The method returns true if all validations pass; the method returns false if there are any failed validations.
        /// </summary>
        /// <param name="missingNamedRanges">A comma-delimited string of missing named ranges.</param>
        /// <returns>Returns true if all Named Ranges validate; false if any fail.</returns>
        private bool ValidateNamedRanges(out string missingNamedRanges)
        {
            missingNamedRanges = null;
            bool didAllValidate = true;

            foreach (var namedRangePair in NamedRangeLookup)
            {
                try
                {
                    // Names.Item throws when the name is not defined in the active workbook. That
                    // exception is the only signal of a missing range.
                    Excel.Name namedRange = App.ActiveWorkbook.Names.Item(namedRangePair.Value);
                }
                catch
                {
                    didAllValidate = false;
                    missingNamedRanges = string.IsNullOrEmpty(missingNamedRanges) ? missingNamedRanges = namedRangePair.Value : missingNamedRanges += $", {namedRangePair.Value}";
                }
            }

            return didAllValidate;
        }

        /// <summary>
        /// Private method that returns a dictionary of our (lookup name, named range name) for the Executive Summary worksheet.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> InitiateNamedRanges()
        {
            // Keys and values are identical. Some callers pass a looked-up value back in as a key,
            // which only works because of this.
            return new Dictionary<string, string>()
            {
                {AllFinancialResultsNamedRange, AllFinancialResultsNamedRange},
                {LiveInitiativesAssumptionsPrintableAreaNamedRange, LiveInitiativesAssumptionsPrintableAreaNamedRange},
                {Scenario1InitiativesAssumptionsPrintableAreaNamedRange, Scenario1InitiativesAssumptionsPrintableAreaNamedRange},
                {Scenario2InitiativesAssumptionsPrintableAreaNamedRange, Scenario2InitiativesAssumptionsPrintableAreaNamedRange},
                {LiveInitiativesAssumptionsNamedRange, LiveInitiativesAssumptionsNamedRange},
                {LiveInitiativesNamedRange, LiveInitiativesNamedRange},
                {LiveAssumptionsNamedRange, LiveAssumptionsNamedRange},
                {LiveOperatingInitiativesNamedRange, LiveOperatingInitiativesNamedRange},
                {LiveCapitalProjectsNamedRange, LiveCapitalProjectsNamedRange},
                {Scenario1InitiativesAssumptionsNamedRange, Scenario1InitiativesAssumptionsNamedRange},
                {Scenario2InitiativesAssumptionsNamedRange, Scenario2InitiativesAssumptionsNamedRange}
            };
        }

        /// <summary>
        /// Private method that returns a dictionary of our (column name, column number) on the Executive Summary worksheet.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, int> InitiateColumnKeys()
        {
            Excel.Range liveInitiativesNamedRange = null;
            bool initiativesRangeExists = true;

            try
            {
                // If this lookup fails, for example because the sheet was never found, every
                // column key becomes -1.
                liveInitiativesNamedRange = _executiveSummaryWorksheet.Range[NamedRangeLookup[LiveInitiativesNamedRange]];
            }
            catch
            {
                initiativesRangeExists = false;
            }

            return new Dictionary<string, int>()
            {
                {ProjectNameKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectNameKey) : -1},
                {ProjectCostsKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectCostsKey) : -1},
                {ProjectCashKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectCashKey) : -1},
                {ProjectDebtKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectDebtKey) : -1},
                {ProjectGiftsKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectGiftsKey) : -1},
                {ProjectOtherKey, initiativesRangeExists ? RetrieveColumnKeyRelativeToRange(liveInitiativesNamedRange, ProjectOtherKey) : -1}
            };
        }

        /// <summary>
        /// Returns a true value indicating if the executive summary is the active/selected sheet or a false value indicating otherwise;
        /// </summary>
        /// <returns>Returns a Boolean indicating if the current sheet is active and selected.</returns>
        internal bool IsExecutiveSummaryActiveSheet()
        {
            return Common.FpcIsSheetFlagged((Excel.Worksheet)App.ActiveSheet, "W");
        }

        /// <summary>
        /// Prints the executive summary report to a PDF.
        /// </summary>
        internal void PrintExecutiveSummaryToPDF()
        {
            if (!ValidateExecutiveSummary()) return;

            try
            {
                //First show the folder select dialog
                using var folderSelectDialog = new FolderBrowserDialog();
                folderSelectDialog.Description = "Please select a location to save the Executive Summary Report PDF.";
                // Returning here still runs the finally block, which sets ScreenUpdating on and
                // Calculation to automatic whatever they were before.
                if (folderSelectDialog.ShowDialog() == DialogResult.Cancel) return;

                //Test that the folder still exists.  The user could have canceled the save.
                if (!Directory.Exists(folderSelectDialog.SelectedPath))
                {
                    Common.FpcPrompt("The selected folder does not appear to exist. Please select a valid folder.", false, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                //Second turn off screen updating and auto calc based on user settings
                //Sneaky side effect: screenupdating/autocalc settings are stored in the user profile, so when the model closes it will restore user settings for them
                App.ScreenUpdating = false;
                App.Calculation = Excel.XlCalculation.xlCalculationManual;

                var activeWorksheet = (Excel.Worksheet)App.ActiveWorkbook.ActiveSheet;
                //Set he orientation to landscape.
                activeWorksheet.PageSetup.Orientation = Excel.XlPageOrientation.xlLandscape;
                //Third extend the main named rannges by one row to ensure that the bottom table border will appear correctly
                ExtendNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.SameAsAbove);
                ExtendNamedRange(NamedRangeLookup[Scenario1InitiativesAssumptionsNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.SameAsAbove);
                ExtendNamedRange(NamedRangeLookup[Scenario2InitiativesAssumptionsNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.SameAsAbove);

                //Fourth get the range that we want to set as the print range: going up two rows should start the range in the correct top left position.
                var allFinancialsLeftRange = RetrieveRange(NamedRangeLookup[AllFinancialResultsNamedRange]);
                // A row adjustment of -2 drops the last two rows of each printable area. Example:
                // rows 10–40 become rows 10–38.
                var initiativesNamedRange = RetrieveRange(NamedRangeLookup[LiveInitiativesAssumptionsPrintableAreaNamedRange], -2);
                var scenario1InitiativesNamedRange = RetrieveRange(NamedRangeLookup[Scenario1InitiativesAssumptionsPrintableAreaNamedRange], -2);
                var scenario2InitiativesNamedRange = RetrieveRange(NamedRangeLookup[Scenario2InitiativesAssumptionsPrintableAreaNamedRange], -2);

                var allFinAddress = allFinancialsLeftRange.get_Address(ReferenceStyle: Excel.XlReferenceStyle.xlA1);
                var initiativesAddress = initiativesNamedRange.get_Address(ReferenceStyle: Excel.XlReferenceStyle.xlA1);
                var scenario1Address = scenario1InitiativesNamedRange.get_Address(ReferenceStyle: Excel.XlReferenceStyle.xlA1);
                var scenario2Address = scenario2InitiativesNamedRange.get_Address(ReferenceStyle: Excel.XlReferenceStyle.xlA1);

                // The print area is a comma-separated list of A1 addresses, so it can span several
                // separate areas.
                string printAreaAddresses = string.Join(",", allFinAddress, initiativesAddress, scenario1Address, scenario2Address);


                //Fifth turn on Fit to Page by 1 x 500 pages, and set it to print the entire executive summary - make sure gridlines are not being printed.
                activeWorksheet.PageSetup.PrintArea = printAreaAddresses;
                //Set Zoom setting to 0 - this must be done in conjunction with the FitTo settings.
                activeWorksheet.PageSetup.Zoom = false;
                // Output is one page wide and up to 500 pages tall.
                activeWorksheet.PageSetup.FitToPagesTall = 500;
                activeWorksheet.PageSetup.FitToPagesWide = 1;
                activeWorksheet.PageSetup.CenterHorizontally = true;

                //Sixth: Generate File Name
                var fileName = RetrieveDistinctFileName(folderSelectDialog.SelectedPath);

                //Lastly save the sheet to the path provided with the user provided filename.
                activeWorksheet.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, fileName, IgnorePrintAreas: false, OpenAfterPublish: true);
                //Finally reduce the named ranges by one row since we added a row.
                ReduceNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], 1, NamedRangeRowType.BeforeLastRow);
                ReduceNamedRange(NamedRangeLookup[Scenario1InitiativesAssumptionsNamedRange], 1, NamedRangeRowType.BeforeLastRow);
                ReduceNamedRange(NamedRangeLookup[Scenario2InitiativesAssumptionsNamedRange], 1, NamedRangeRowType.BeforeLastRow);
            }
            finally
            {
                App.ScreenUpdating = true;
                App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
            }
        }

        /// <summary>
        /// Public method refreshes the executive summary with current capital and project data from the project space.
        /// </summary>
        public void RefreshInitiatives(bool handleScreenUpdatingState = false)
        {
            if (!ValidateExecutiveSummary()) return;
            try
            {
                //First turn off screen updating and auto calc based on user settings
                //Sneaky side effect: screenupdating/autocalc settings are stored in the user profile, so when the model closes it will restore user settings for them

                //But only do this on the initial post setup/excel load, forms will already turn this off on their own.
                if (handleScreenUpdatingState)
                {
                    App.ScreenUpdating = false;
                    App.Calculation = Excel.XlCalculation.xlCalculationManual;
                }

                //Second pull from the applicable worksheet all the applicable capital and operating initiatives.
                var eligibleProjects = RetrieveEligibleProjects();
                // Projects of Unknown type are counted in neither category.
                var currentOperatingProjectCount = eligibleProjects.FindAll(t => t.ProjectType == PlanningSpinners.PlanningProjectType.Operating).Count;
                var currentCapitalProjectCount = eligibleProjects.FindAll(t => t.ProjectType == PlanningSpinners.PlanningProjectType.Capital).Count;

                //Third determine the number of capital and operating initiatives rows currently exist
                var operatingInitiativesRange = RetrieveRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], -1);
                var capitalInitiativesRange = RetrieveRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], -1);

                var operatingProjectsRowCount = operatingInitiativesRange.Rows.Count;
                var capitalProjectsRowCount = capitalInitiativesRange.Rows.Count;
                int totalPlaceholderRows = operatingProjectsRowCount + capitalProjectsRowCount;
                /* 
                    Fourth determine the number of rows needed for operating and capital project initiatives.
                    We must always make room for at least three rows in either category
                */
                int requiredOperatingProjectRows = currentOperatingProjectCount > 3 ? currentOperatingProjectCount : 3;
                int requiredCapitalProjectRows = currentCapitalProjectCount > 3 ? currentCapitalProjectCount : 3;
                int requiredTotalProjectRows = requiredOperatingProjectRows + requiredCapitalProjectRows;

                //Fifth determine if we will have any blank spaces or not between Live Initiatives and Live Assumptions areas.
                int calculatedLiveInitiativesRowEstimate = LiveInitiativesRowCount - totalPlaceholderRows + requiredTotalProjectRows;

                /*
                    Sixth Determine if we need to pad out the required rows or not due to blank spaces between the Live Initiatives and Assumptions areas.
                    If we haven't been asked to create enough spaces, we must create the minimum amount of spaces - an extension of three rows for either category.
                */
                if (LiveAssumptionsRowCount > calculatedLiveInitiativesRowEstimate)
                {
                    while (calculatedLiveInitiativesRowEstimate <= LiveAssumptionsRowCount)
                    {
                        //Alternate increasing the operating and capital project row size to account for the delta.
                        if (requiredOperatingProjectRows <= requiredCapitalProjectRows)
                            requiredOperatingProjectRows += 1;
                        else
                            requiredCapitalProjectRows += 1;
                        calculatedLiveInitiativesRowEstimate += 1;
                    }
                }

                //Seventh Determine the difference in rows that we need based on what we actually have and what we need.
                int operatingProjectDifferenceRowCount = operatingProjectsRowCount - requiredOperatingProjectRows;
                int capitalProjectDifferenceRowCount = capitalProjectsRowCount - requiredCapitalProjectRows;

                //Eighth Add or subtract the appropriate number of rows based on actual findings.  If we don't have any initiatives, ensure that a blank row exists in each category.
                AdjustProjectAreaSize(operatingProjectDifferenceRowCount, capitalProjectDifferenceRowCount);
                // Clearing happens after resizing, so every placeholder row is empty before the
                // full rewrite below.
                ClearLiveInitiatives();

                //Ninth Populate the data into the appropriate rows
                PersistProjectDataToExecutiveSummary(eligibleProjects);
            }
            finally
            {
                if (handleScreenUpdatingState)
                {
                    App.ScreenUpdating = true;
                    App.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                }
            }
        }

        /// <summary>
        /// Puts the project data into the applicable rows.
        /// </summary>
        /// <param name="projects"></param>
        private void PersistProjectDataToExecutiveSummary(List<ExecutiveSummaryProject> projects)
        {
            //At this point any expansion/reduction of rows must have been called - place the values into the appropriate rows/columns.
            Excel.Range capitalInitiativesRange = RetrieveRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], -1);
            Excel.Range operatingInitiativesRange = RetrieveRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], -1);

            object[,] capitalProjectData = new object[capitalInitiativesRange.Rows.Count, 6];
            object[,] operatingProjectData = new object[operatingInitiativesRange.Rows.Count, 6];

            int currentCapitalRow = 0;
            int currentOperatingRow = 0;

            //Arrays created using the Excel.Range.Formula property have their bounds set to start at 1 rather than 0, so account for that.
            for (int i = 0; i < projects.Count; i++)
            {
                switch (projects[i].ProjectType)
                {
                    case PlanningSpinners.PlanningProjectType.Capital:
                        capitalProjectData[currentCapitalRow, 0] = projects[i].ProjectData[0, 0];
                        capitalProjectData[currentCapitalRow, 1] = projects[i].ProjectData[0, 1];
                        capitalProjectData[currentCapitalRow, 2] = projects[i].ProjectData[0, 2];
                        capitalProjectData[currentCapitalRow, 3] = projects[i].ProjectData[0, 3];
                        capitalProjectData[currentCapitalRow, 4] = projects[i].ProjectData[0, 4];
                        capitalProjectData[currentCapitalRow, 5] = projects[i].ProjectData[0, 5];
                        currentCapitalRow++;
                        break;
                    case PlanningSpinners.PlanningProjectType.Operating:
                        operatingProjectData[currentOperatingRow, 0] = projects[i].ProjectData[0, 0];
                        operatingProjectData[currentOperatingRow, 1] = projects[i].ProjectData[0, 1];
                        operatingProjectData[currentOperatingRow, 2] = projects[i].ProjectData[0, 2];
                        operatingProjectData[currentOperatingRow, 3] = projects[i].ProjectData[0, 3];
                        operatingProjectData[currentOperatingRow, 4] = projects[i].ProjectData[0, 4];
                        operatingProjectData[currentOperatingRow, 5] = projects[i].ProjectData[0, 5];
                        currentOperatingRow++;
                        break;
                    case PlanningSpinners.PlanningProjectType.Unknown:
                    default:
                        break;
                }
            }

            // The whole area is written in one assignment. Rows past the last project receive null
            // and end up empty.
            capitalInitiativesRange.Formula = capitalProjectData;
            operatingInitiativesRange.Formula = operatingProjectData;
        }

        /// <summary>
        /// Handles the act of either expanding or contracting the size of the project space area.
        /// </summary>
        /// <param name="operatingProjectSize">The expansion or contraction amount of rows for the Operating Project Category.</param>
        /// <param name="capitalProjectSize">The expansion or contraction amount of rows for the Capital Project Category.</param>
        private void AdjustProjectAreaSize(int operatingProjectSize, int capitalProjectSize)
        {
            string[] initiativesNamedRanges = { LiveOperatingInitiativesNamedRange, LiveCapitalProjectsNamedRange };
            //The row count does not depend on which scenario is checked.  This is because the print area for live assumption is always bigger (contains more rows) than either scenario.
            int printableRowCount = RetrieveNamedRangeRowCount(NamedRangeLookup[Scenario1InitiativesAssumptionsPrintableAreaNamedRange]);

            bool didExpandOrContract = false;
            foreach (var namedRange in initiativesNamedRanges)
            {
                int adjustmentAmount = 0;
                string currentNamedRange = string.Empty;
                bool isCapitalNamedRange = false;

                switch (namedRange)
                {
                    case LiveOperatingInitiativesNamedRange:
                        adjustmentAmount = operatingProjectSize;
                        currentNamedRange = NamedRangeLookup[LiveOperatingInitiativesNamedRange];
                        break;
                    case LiveCapitalProjectsNamedRange:
                        adjustmentAmount = capitalProjectSize;
                        currentNamedRange = NamedRangeLookup[LiveCapitalProjectsNamedRange];
                        isCapitalNamedRange = true;
                        break;
                }

                //Initiatives
                if (adjustmentAmount < 0)
                {
                    int adjustmentCount = Math.Abs(adjustmentAmount);
                    //While there is still rows to add, add rows and vertical split lines on rows before the last row, add rows at the last row, unmerge the concatenate live initiatives cells
                    while (adjustmentCount > 0)
                    {
                        //Limit expanding by printableRowCount - to account for the split line routine.
                        //Only do the recalculation based on printableRowCount until we reach the appropriate size.
                        var iterationSize = (adjustmentCount >= printableRowCount) ? printableRowCount - 1 : adjustmentCount;

                        //Assumptions first since we are using a row before our named range area
                        var currentAssumptionRange = RetrieveRowInNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], NamedRangeRowType.LastRow);
                        // After the insert, the reference has shifted down by iterationSize.
                        // Offsetting it back by that amount lands on the newly inserted rows.
                        currentAssumptionRange.Resize[iterationSize].Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                        //Clear out all the formatting that we just added
                        currentAssumptionRange.Offset[-iterationSize].Resize[iterationSize].ClearFormats();

                        //Initiatives next since the same rule applies
                        var currentInitiativeRange = RetrieveRowInNamedRange(currentNamedRange, NamedRangeRowType.BeforeLastRow);
                        // Rows go in above the area's last row, so its trailing row stays last.
                        currentInitiativeRange.Resize[iterationSize].Insert(Excel.XlInsertShiftDirection.xlShiftDown);

                        //And Center Column Initiatives since there is a column divider to account for after the first iteration - This ensures that we don't have split lines in the middle of our initiatives/financials
                        var currentLiveInitiative = RetrieveRowInNamedRange(NamedRangeLookup[LiveInitiativesNamedRange], NamedRangeRowType.LastRow);
                        currentLiveInitiative = currentLiveInitiative.Offset[-iterationSize];
                        // The same number of rows is deleted just above the last Live Initiatives
                        // row, to offset the rows inserted above.
                        currentLiveInitiative.Resize[iterationSize].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);

                        adjustmentCount -= iterationSize;
                    }

                    if (isCapitalNamedRange)
                    {
                        //Copy the formulas on the first row and distribute to the other newly added rows.
                        var distributionAmount = RetrieveNamedRangeRowCount(currentNamedRange) - 1;
                        var firstRow = RetrieveRowInNamedRange(currentNamedRange, NamedRangeRowType.FirstRow);
                        firstRow.Copy();
                        firstRow.Resize[distributionAmount].PasteSpecial(Excel.XlPasteType.xlPasteFormulas, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
                    }
                }
                else if (adjustmentAmount > 0)
                {
                    //While there is still rows to remove, remove rows
                    //Live Initiatives
                    var currentLiveInitiative = RetrieveRowInNamedRange(NamedRangeLookup[LiveInitiativesNamedRange], NamedRangeRowType.LastRow);
                    // When shrinking, blank rows are first added at the bottom of Live
                    // Initiatives. Rows are then deleted from the top of the project area, which
                    // keeps its trailing row.
                    currentLiveInitiative.Resize[adjustmentAmount].Insert(Excel.XlInsertShiftDirection.xlShiftDown);

                    //For this named range, remove the first row depending on the type of project.
                    var firstProjectRow = RetrieveRowInNamedRange(currentNamedRange, NamedRangeRowType.FirstRow);
                    firstProjectRow.Resize[adjustmentAmount].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);

                    didExpandOrContract = true;
                }
            }
            
            //Now the initiative assumption names may be out of sync: if we expanded the initiatives, we added the required rows in the assumption area during the iterations.
            //If we contracted the initiative area, we haven't accounted for that, so we need to fix that here.
            if(didExpandOrContract)
            {
                // Only the contracting sizes are summed, because expansion already inserted
                // assumption rows inside its loop.
                int totalAdjustmentCount = 0;
                if (operatingProjectSize > 0) //Still have positive number of rows available after contract
                {
                    totalAdjustmentCount += operatingProjectSize;
                }
                if (capitalProjectSize > 0)
                {
                    totalAdjustmentCount += capitalProjectSize;
                }

                //If there is an uneven amount of rows between Initiatives and Assumptions area, reduce the assumptions area to match the initiatives area.
                if (IsInitiativesAndAssumptionRowCountDifferent)
                {
                    var currentAssumptionRange = RetrieveRowInNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], NamedRangeRowType.LastRow);
                    // This deletes totalAdjustmentCount rows directly above the last assumptions
                    // row. Example: last row 60 and total 4 removes rows 56–59.
                    currentAssumptionRange.Offset[-totalAdjustmentCount].Resize[Math.Abs(totalAdjustmentCount)].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }
            }
        }

        /// <summary>
        /// Retrieves all operating and capital projects from the project space on the main controls worksheet.
        /// </summary>
        /// <returns></returns>
        private List<ExecutiveSummaryProject> RetrieveEligibleProjects()
        {
            // Get an instance of the spinners class which determines what is eliglble and custom for each model
            PlanningSpinners planningSpinners = new PlanningSpinners(App);
            //First we need to locate the main controls worksheet
            Excel.Worksheet mainControlsWorksheet = Common.FpcFindSheet(App, "L");
            //Second we need to grab all the linked cells in the project space
            List<Excel.Shape> projectControls = Common.FpcRetrieveAllFormControlObjectsOfType(mainControlsWorksheet, Excel.XlFormControl.xlSpinner);

            var currentProjects = new List<ExecutiveSummaryProject>();

            //Next Grab each project spinner
            foreach (Excel.Shape control in projectControls)
            {
                var linkedCellRow = mainControlsWorksheet.Range[control.ControlFormat.LinkedCell].Row;
                if (planningSpinners.IsEligibleExecutiveSummaryProject(mainControlsWorksheet, linkedCellRow)
                    && control.ControlFormat.Value > 0) //Values are only 3 states: 0 (FALSE), 1 (TRUE), and 2 (MIXED), we DO need to select the project regardless of mixed or true, but not false
                {
                    currentProjects.Add(planningSpinners.BuildExecutiveSummaryProject(mainControlsWorksheet, linkedCellRow));
                }
            }

            var liveDataProjects = RetrieveAllExecutiveSummaryProjects();
            //Since we are grabbing the project data from the applicable cells, not from the spinners themselves, we have to cross reference here to assign the proper project data.
            foreach (var currentProject in currentProjects)
            {
                foreach (var liveData in liveDataProjects)
                {
                    //Since we now always get live project data, we will use the project name formula rather than the control name to be safe.
                    if (currentProject.NameFormula.ToString().Equals(liveData.NameFormula.ToString()))
                    {
                        currentProject.ProjectData = liveData.ProjectData;
                    }
                }
            }

            return currentProjects;
        }

        /// <summary>
        /// Returns a list of all live projects within the Executive Summary reflecting the formulated (formulae) data in each cell.
        /// </summary>
        /// <returns>A list of ExecutiveSummaryProject(s).</returns>
        private List<ExecutiveSummaryProject> RetrieveAllExecutiveSummaryProjects()
        {
            var projects = new List<ExecutiveSummaryProject>();
            // Only Operating and Capital may be passed here, because Unknown returns null and
            // AddRange rejects null.
            projects.AddRange(RetrieveLiveProjectData(PlanningSpinners.PlanningProjectType.Operating));
            projects.AddRange(RetrieveLiveProjectData(PlanningSpinners.PlanningProjectType.Capital));
            return projects;
        }

        /// <summary>
        /// Private helper method that retrieves all projects from either the live capital projects named range or the live operating projects named range.
        /// </summary>
        /// <param name="projectType">PlanningSpinners.PlanningProjectType - determines which named range collection will be processed.</param>
        /// <returns>List of type ExecutiveSummaryProject.</returns>
        private List<ExecutiveSummaryProject> RetrieveLiveProjectData(PlanningSpinners.PlanningProjectType projectType)
        {
            Excel.Range namedRangeToProcess = null;
            switch (projectType)
            {
                case PlanningSpinners.PlanningProjectType.Capital:
                    namedRangeToProcess = RetrieveRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], -1);
                    break;
                case PlanningSpinners.PlanningProjectType.Operating:
                    namedRangeToProcess = RetrieveRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], -1);
                    break;
                case PlanningSpinners.PlanningProjectType.Unknown:
                default:
                    return null;
            }

            var currentProjects = new List<ExecutiveSummaryProject>();
            foreach (Excel.Range currentRow in namedRangeToProcess.Rows)
            {
                // The name column key is relative to the Live Initiatives range. Using it here
                // assumes each project area starts in the same column as that range.
                Excel.Range currentRowFirstCell = currentRow.Cells[1, InitiativesColumnKeyLookup[ProjectNameKey]];
                object currentRowFirstCellValue = currentRowFirstCell.Formula;
                //Only add a project if the project name formula is not empty
                if (!string.IsNullOrEmpty(Convert.ToString(currentRowFirstCellValue)))
                {
                    currentProjects.Add(new ExecutiveSummaryProject()
                    {
                        ProjectType = projectType,
                        NameFormula = currentRowFirstCellValue,
                        ProjectData = AdjustExcelObjectArrayLowerBound((object[,])currentRow.Formula)
                    });
                }
            }
            return currentProjects;
        }

        /// <summary>
        /// The formula/value arrays that are returned from the Excel.Range.Formula/Excel.Range.Value properties do not start at index 0, 
        /// instead they start at 1.  Since the ExecutiveSummaryProject expects a brand new array with a lower bound of zero, we need to copy 
        /// the source array into a 0-based array and return it.
        /// </summary>
        /// <param name="array">The array with an unacceptable lowerbound.</param>
        /// <returns>The array with a 0-based lowerbound.</returns>
        private object[,] AdjustExcelObjectArrayLowerBound(object[,] array)
        {
            // Sizing by upper bounds equals the lengths only when the input is 1-based. Example:
            // [1..1, 1..6] becomes [0..0, 0..5].
            object[,] adjustedArray = new object[array.GetUpperBound(0), array.GetUpperBound(1)];

            int currentDimensionDifference = array.GetLowerBound(0) - adjustedArray.GetLowerBound(0);
            int currentSubDimensionDifference = array.GetLowerBound(1) - adjustedArray.GetLowerBound(1);

            for (int outer = array.GetLowerBound(0); outer <= array.GetUpperBound(0); outer++)
            {
                int adjustedIndex = outer - currentDimensionDifference;
                for (int inner = array.GetLowerBound(1); inner <= array.GetUpperBound(1); inner++)
                {
                    //Dump the values from the source array to the destination array
                    int adjustedSubIndex = inner - currentSubDimensionDifference;
                    adjustedArray[adjustedIndex, adjustedSubIndex] = array[outer, inner];
                }
            }

            return adjustedArray;
        }

        /// <summary>
        /// Add an operating initiative project to the Executive Summary.
        /// The Operating Initiatives Area are expanded, and the first empty row is given the provided formulae.
        /// </summary>
        /// <param name="projectNameFormula">PSpinners Cell 1 Formula representing the project's name.</param>
        public void AddOperatingInitiativeProject(string projectNameFormula)
        {
            // ProjectExists looks the name up in NamedRangeLookup a second time, which works
            // because keys equal values. Adding a name that is already present does nothing.
            if (!ValidateExecutiveSummary() || ProjectExists(NamedRangeLookup[LiveOperatingInitiativesNamedRange], projectNameFormula)) return;

            // This returns null when no row in the area has an empty name cell.
            var operatingProjectsRange = RetrieveRowInNamedRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], NamedRangeRowType.FirstEmptyRow);

            if(operatingProjectsRange == null)
            {
                // With no free row, one assumptions row is added and one operating row is added
                // above the last operating row. One Live Initiatives row is then removed, and the
                // new row (now second from last) receives the name.
                ExtendNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.None);
                ExtendNamedRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.SameAsAbove);
                ReduceNamedRange(NamedRangeLookup[LiveInitiativesNamedRange], 1, NamedRangeRowType.BeforeLastRow);
                operatingProjectsRange = RetrieveRowInNamedRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], NamedRangeRowType.BeforeLastRow);
            }

            // Operating projects only get the name formula. The other columns are left as they
            // are.
            operatingProjectsRange.Cells[1, InitiativesColumnKeyLookup[ProjectNameKey]].Formula = projectNameFormula;
        }

        /// <summary>
        /// Add a capital initiative project to the Executive Summary.
        /// The Capital Initiatives Area are expanded, and Project Name, Project Costs, Project Cash, Project Debt, Project Gifts, and Project Other are given the appropriate formulae.
        /// </summary>
        /// <param name="projectNameFormula">PSpinners Cell 1 Formula representing the project's name.</param>
        /// <param name="projectCostsFormula">PSpinners Cell 2 Formula representing the project's costs.</param>
        /// <param name="projectCashFormula">PSpinners Cell 3 Formula representing the project's cash.</param>
        /// <param name="projectDebtFormula">PSpinners Cell 4 Formula representing the project's debt.</param>
        /// <param name="projectGiftsFormula">PSpinners Cell 5 Formula representing the project's gifts.</param>
        /// <param name="projectOtherFormula">PSpinners Cell 7 Formula representing the project's other.</param>
        public void AddCapitalInitiativeProject(string projectNameFormula, string projectCostsFormula, string projectCashFormula, string projectDebtFormula, string projectGiftsFormula, string projectOtherFormula)
        {
            if (!ValidateExecutiveSummary() || ProjectExists(NamedRangeLookup[LiveCapitalProjectsNamedRange], projectNameFormula)) return;

            var capitalProjectsRangeRow = RetrieveRowInNamedRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], NamedRangeRowType.FirstEmptyRow);

            if(capitalProjectsRangeRow == null)
            {
                ExtendNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.None);
                ExtendNamedRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], 1, NamedRangeRowType.BeforeLastRow, InsertRowFormattingType.SameAsAbove);
                ReduceNamedRange(NamedRangeLookup[LiveInitiativesNamedRange], 1, NamedRangeRowType.BeforeLastRow);
                capitalProjectsRangeRow = RetrieveRowInNamedRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], NamedRangeRowType.BeforeLastRow);
            }

            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectNameKey]].Formula = projectNameFormula;
            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectCostsKey]].Formula = projectCostsFormula;
            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectCashKey]].Formula = projectCashFormula;
            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectDebtKey]].Formula = projectDebtFormula;
            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectGiftsKey]].Formula = projectGiftsFormula;
            capitalProjectsRangeRow.Cells[1, this.InitiativesColumnKeyLookup[ProjectOtherKey]].Formula = projectOtherFormula;
        }

        /// <summary>
        /// Remove a capital initiative project from the Executive Summary.
        /// </summary>
        /// <param name="projectNameFormula">PSpinners Cell 1 Formula representing the project's name.</param>
        public void RemoveCapitalInitiativeProject(string projectNameFormula)
        {
            if (!ValidateExecutiveSummary()) return;

            RemoveRowFromProjectNamedRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], projectNameFormula);
        }

        /// <summary>
        /// Remove a operating initiative project from the Executive Summary.
        /// </summary>
        /// <param name="projectNameFormula">PSpinners Cell 1 Formula representing the project's name.</param>
        public void RemoveOperatingInitiativeProject(string projectNameFormula)
        {
            if (!ValidateExecutiveSummary()) return;

            RemoveRowFromProjectNamedRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], projectNameFormula);
        }

        /// <summary>
        /// Private helper method that accepts a named range's address (project type capital/operating and removes the a row based on project name.
        /// </summary>
        /// <param name="projectTypeNamedRange">The address of the named range in the form "W!Named_Range"</param>
        /// <param name="projectNameFormula">The formulated representation of the project name.</param>
        private void RemoveRowFromProjectNamedRange(string projectTypeNameRange, string projectNameFormula)
        {
            RemoveRowFromProjectNamedRange(_executiveSummaryWorksheet.Range[projectTypeNameRange], projectNameFormula);
        }

        /// <summary>
        /// Private helper method that accepts a named range (project type capital/operating and removes the a row based on project name.
        /// </summary>
        /// <param name="projectTypeNamedRange">The address of the named range..</param>
        /// <param name="projectNameFormula">The formulated representation of the project name.</param>
        private void RemoveRowFromProjectNamedRange(Excel.Range projectTypeNameRange, string projectNameFormula)
        {
            // Only rows whose name cell holds a formula can match, and the match ignores case. An
            // unknown name leaves the sheet unchanged.
            var projectNameFormulaRow = RetrieveRowInNamedRange(projectTypeNameRange, projectNameFormula);

            if (projectNameFormulaRow == null) return;

            /*
                Determine if our named ranges will expand/contract or not when we delete a row:
                If the number of rows in Live Initiatives is the same as Live Assumptions, removal of Live Initiatives row will cause Live Assumptions named range to expand by one row.

                If the number of rows in the Live Initiatives Area and Live Assumptions area are different, the Live Assumptions named range will remain static
                when we remove a row from the Live Initiatives named range, and also contract by one row.  Row counts change when the project controls are selected/deselected.
            */

            bool isDifferentRowCounts = IsInitiativesAndAssumptionRowCountDifferent;

            //If Live Initiative and Live Assumption rows are the same, instead of deleting the cells or entire row from Live Assumptions,
            //we need to shift the Live Initiative rows up one row and maintain the 1:1 relationship between Initiatives and Assumptions
            if (!isDifferentRowCounts)
            {
                // Example: in an area covering rows 10–16, removing row 12 moves rows 13–15 up to
                // 12–14 and leaves row 15 cleared. Row 16 is never touched.
                projectNameFormulaRow.ClearContents();

                int lastInitiativesRow = projectTypeNameRange.Row + projectTypeNameRange.Rows.Count - 1;

                foreach(Excel.Range row in projectTypeNameRange.Rows)
                {
                    if (row.Row > projectNameFormulaRow.Row && row.Row < lastInitiativesRow)
                    {
                        //Start one row after the "projectNameFormulaRow" which is the actual data location.  
                        //The first row can be retained as a template for anything new, and do not need to be copied up the chain.
                        foreach(Excel.Range cell in row.Cells)
                        {
                            // Formulas are copied as formulas, so relative references in them are
                            // not adjusted for the one-row move.
                            if (Convert.ToBoolean(cell.HasFormula))
                                cell.Offset[-1].Formula = cell.Formula;
                            else
                                cell.Offset[-1].Value = cell.Value;
                        }
                        row.ClearContents();
                    }
                }
            }
            else
            {
                //Add a row to the Live Initiatives area, delete the project row, then remove the extra row from the Live Initiatives/Assumptions area.
                ExtendNamedRange(NamedRangeLookup[LiveInitiativesNamedRange], 1, NamedRangeRowType.LastRow, InsertRowFormattingType.SameAsAbove);
                // Only the project row's own columns are deleted and shifted up. The rest of the
                // sheet row stays.
                projectNameFormulaRow.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                ReduceNamedRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], 1, NamedRangeRowType.BeforeLastRow);
            }
        }

        /// <summary>
        /// Persists a scenario - identifying which scenario and calling the overloaded persist scenario method
        /// </summary>
        /// <param name="scenarioType">The scenario type enum value: archive Scenario 1 or Scenario 2.</param>
        public void PersistScenario(ScenarioType scenarioType)
        {
            if (!ValidateExecutiveSummary()) return;

            string scenarioNamedRange = string.Empty;
            // Only the two ScenarioType values are handled. Any other value leaves the name empty,
            // and the range lookup then fails.
            switch(scenarioType)
            {
                case ScenarioType.Scenario1:
                    scenarioNamedRange = NamedRangeLookup[Scenario1InitiativesAssumptionsNamedRange];
                    break;
                case ScenarioType.Scenario2:
                    scenarioNamedRange = NamedRangeLookup[Scenario2InitiativesAssumptionsNamedRange];
                    break;
            }

            PersistScenario(scenarioNamedRange);
        }

        /// <summary>
        /// Persists a scenario - Resizes the scenario area if necessary, and pastes the Live Initiatives area into the scenario area.
        /// </summary>
        /// <param name="scenarioNamedRange">The named range that represents the scenario.  Should be called by the argument free method instead of making a direct call.</param>
        private void PersistScenario(string scenarioNamedRange)
        {
            Excel.Range liveInitiativesAssumptionsRange = RetrieveRange(NamedRangeLookup[LiveInitiativesAssumptionsNamedRange], -1);
            Excel.Range scenarioRange = RetrieveRange(scenarioNamedRange, -1); //We want to go back one row because all of the named ranges include the margin trailer row.

            int liveAssumptionRangeRowCount = liveInitiativesAssumptionsRange.Rows.Count;
            int scenarioRangeRowCount = scenarioRange.Rows.Count;
            // Example: live 25 rows and scenario 20 inserts 5 rows above the scenario's last row.
            // Live 20 and scenario 23 deletes the 3 rows just above it.
            int rowDifference = liveAssumptionRangeRowCount - scenarioRangeRowCount;

            if (rowDifference != 0)
            {
                Excel.Range currentScenarioRowRange = RetrieveRowInNamedRange(NamedRangeLookup[scenarioNamedRange], NamedRangeRowType.LastRow);
                if (rowDifference > 0)
                {
                    currentScenarioRowRange.Resize[rowDifference].Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                }
                else //Scenario Range Row Count is larger than Live Assumptions Row Count - Too big, contract
                {
                    currentScenarioRowRange = currentScenarioRowRange.Offset[rowDifference].Resize[Math.Abs(rowDifference)];
                    currentScenarioRowRange.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }
                // The range is re-read so that the paste target matches the resized scenario area.
                scenarioRange = RetrieveRange(scenarioNamedRange, -1);
            }

            // Unmerging comes first so the paste can land cell for cell. Values and formats are
            // pasted but not formulas, so the scenario is a static snapshot.
            scenarioRange.UnMerge();
            liveInitiativesAssumptionsRange.Copy();
            scenarioRange.PasteSpecial(Excel.XlPasteType.xlPasteValues, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            scenarioRange.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            // Setting this to 0 ends copy mode, so the live area is no longer marked as the copy
            // source.
            App.CutCopyMode = 0;
        }

        /// <summary>
        /// Clears the project space (live initiatives and all live projects) from the Executive Summary.
        /// </summary>
        private void ClearLiveInitiatives()
        {
            ClearNamedRange(NamedRangeLookup[LiveOperatingInitiativesNamedRange], -1);
            ClearNamedRange(NamedRangeLookup[LiveCapitalProjectsNamedRange], -1);
        }

        /// <summary>
        /// Clears the designated scenario from the Executive Summary.  The value of a scenario is formulated into the PSpinners 1 - 7 columns.
        /// The formatting of the name of the project remains as is to expedite data entry for the user.
        /// </summary>
        /// <param name="scenarioType">Which scenario to clear: Scenario 1 or Scenario 2.</param>
        public void ClearScenario(ScenarioType scenarioType)
        {
            if (!ValidateExecutiveSummary()) return;

            string scenarioNamedRange = string.Empty;
            switch (scenarioType)
            {
                case ScenarioType.Scenario1:
                    scenarioNamedRange = NamedRangeLookup[Scenario1InitiativesAssumptionsNamedRange];
                    break;
                case ScenarioType.Scenario2:
                    scenarioNamedRange = NamedRangeLookup[Scenario2InitiativesAssumptionsNamedRange];
                    break;
            }

            // A row adjustment of -1 keeps the scenario's trailing row intact.
            ClearNamedRange(scenarioNamedRange, -1);
        }

        /// <summary>
        /// Clears a named ranged itemized by the caller and position adjustment if desired.  Single point of contact/execution for ClearContents()
        /// </summary>
        /// <param name="namedRange">The named range to retrieve.  Must be an executive summary named range: "ES..."</param>
        /// <param name="rowAdjustment">The amount of rows to adjust the range.</param>
        /// <param name="columnAdjustment">The amount of columns to adjust the range.</param>
        private void ClearNamedRange(string namedRange, int rowAdjustment = 0, int columnAdjustment = 0)
        {
            RetrieveRange(namedRange, rowAdjustment, columnAdjustment).ClearContents();
        }

        /// <summary>
        /// Private helper method that indicates if a project exists within the initiatives area based on user provided lookup value.
        /// </summary>
        /// <param name="projectTypeNamedRange">The named range representing the project type: Operating or Capital.</param>
        /// <param name="projectNameFormula">The name or formula that the user wishes to look up.</param>
        /// <returns></returns>
        private bool ProjectExists(string projectTypeNamedRange, string projectNameFormula)
        {
            // The argument is passed through NamedRangeLookup again, so it must be one of the
            // named range constants.
            var projectRange = RetrieveRange(NamedRangeLookup[projectTypeNamedRange]);
            return RetrieveRowInNamedRange(projectRange, projectNameFormula) != null;
        }

        private int RetrieveNamedRangeRowCount(string namedRange)
        {
            return RetrieveNamedRangeRowCount(_executiveSummaryWorksheet.Range[namedRange]);
        }

        private int RetrieveNamedRangeRowCount(Excel.Range namedRange)
        {
            return namedRange.Rows.Count;
        }

        /// <summary>
        /// Private helper method that retrievs a range expression based on executivessummary --> arg1 is firstRow arg2 is lastRow arg3 is firstColumn and arg4 is lastColumn
        /// </summary>
        private Excel.Range RetrieveRange(int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            return _executiveSummaryWorksheet.Range[_executiveSummaryWorksheet.Cells[firstRow, firstColumn], _executiveSummaryWorksheet.Cells[lastRow, lastColumn]];
        }

        /// <summary>
        /// Private helper method RetrieveRange()
        /// </summary>
        /// <param name="namedRange">The named range to be processed.</param>
        /// <param name="rowAdjustment">Adjustment by row amount.</param>
        /// <param name="columnAdjustment">Adjustment by column amount.</param>
        /// <returns>The range, adjusted by the amounts specified if required.</returns>
        private Excel.Range RetrieveRange(string namedRange, int rowAdjustment = 0, int columnAdjustment = 0)
        {
            // Only the last row and last column are adjusted; the first row and column stay fixed.
            // The clamp only prevents row or column 0. A larger negative adjustment gives a range
            // running from the new last row up to the first row, because Range accepts its two
            // corners in either order.
            Excel.Range currentRange = _executiveSummaryWorksheet.Range[namedRange];
            int firstRow = currentRange.Row;
            int lastRow = (currentRange.Row + currentRange.Rows.Count - 1) + rowAdjustment;
            int firstColumn = currentRange.Column;
            int lastColumn = (currentRange.Column + currentRange.Columns.Count - 1) + columnAdjustment;
            //Make sure our row and column bounds don't go beyond one.
            if (lastRow < 1) lastRow = 1;
            if (lastColumn < 1) lastColumn = 1;
            return RetrieveRange(firstRow, lastRow, firstColumn, lastColumn);
        }

        /// <summary>
        /// Private helper method RetrieveRowInNamedRange(). Single point of entry/exit for all row retrieval.
        /// Deferral from this method point is RetrieveRowInNamedRange(Excel.Range range, int row).
        /// </summary>
        /// <param name="namedRange">The named range, normally of type "W[ExecutiveSummary...".</param>
        /// <param name="namedRangeRowType">A designator enumeration that refers to a "virtual" row, based off actual row values.</param>
        /// <returns>The Excel range, alert.</returns>
        private Excel.Range RetrieveRowInNamedRange(string namedRange, NamedRangeRowType namedRangeRowType)
        {
            return RetrieveRowInNamedRange(_executiveSummaryWorksheet.Range[namedRange], namedRangeRowType);
        }

        /// <summary>
        /// Private helper method RetrieveRowInNamedRange(). Primary usage would to retrieve the row/range that houses the Excel formula in the first column of a project.
        /// Deferral from this method point is RetrieveRowInNamedRange(Excel.Range range, int row).
        /// </summary>
        /// <param name="namedRange">The named range, normally of type "W[ExecutiveSummary...".</param>
        /// <param name="namedRangeRowType">A designator enumeration that refers to a "virtual" row, based off actual row values.</param>
        /// <returns>The Excel range, alert.</returns>
        private Excel.Range RetrieveRowInNamedRange(Excel.Range range, string projectNameFormula)
        {
            foreach (Excel.Range row in range.Rows)
            {
                //Don't bother looking at this if it doesn't have a formula to look at.
                if (Convert.ToBoolean(row.Cells[1, InitiativesColumnKeyLookup[ProjectNameKey]].HasFormula))
                {
                    var currentNameFormula = Convert.ToString((object)row.Cells[1, InitiativesColumnKeyLookup[ProjectNameKey]].Formula);
                    if (currentNameFormula.Equals(projectNameFormula, StringComparison.OrdinalIgnoreCase))
                        return row;
                }
            }

            //We couldn't find our match, return null
            return null;
        }

        /// <summary>
        /// Private helper method RetrieveRowInNamedRange(). Single point of entry/exit for all row retrieval.
        /// Called by RetrieveRowInNamedRange(string namedRange, NamedRangeRowType namedRangeRowType).
        /// </summary>
        /// <param name="range">The named range of type Excel.Range, normally of type "W[ExecutiveSummary[..._Worksheet.Range"</param>
        /// <param name="namedRangeRowType">A designator enumeration that refers to a "virtual" row, based off actual row values.</param>
        /// <returns>The Excel range, alert.</returns>
        private Excel.Range RetrieveRowInNamedRange(Excel.Range range, NamedRangeRowType namedRangeRowType)
        {
            //Get the first row index, and the last row index.
            int firstRow = range.Row;
            int lastRow = (range.Row + range.Rows.Count - 1);
            int usableRow = -1;
            //Resolves a virtual row to an actual row number
            switch (namedRangeRowType)
            {
                //If there is only one row, stop now.  Everything else is going to be a non-issue
                case NamedRangeRowType.FirstRow:
                    usableRow = firstRow;
                    break;
                case NamedRangeRowType.AfterFirstRow:
                    // In a one-row range, AfterFirstRow and BeforeLastRow both resolve to that
                    // single row.
                    usableRow = (firstRow == lastRow) ? firstRow : firstRow + 1;
                    break;
                case NamedRangeRowType.BeforeLastRow:
                    usableRow = (firstRow == lastRow) ? lastRow : lastRow - 1;
                    break;
                case NamedRangeRowType.LastRow:
                    usableRow = lastRow;
                    break;
                case NamedRangeRowType.FirstEmptyRow:
                    //Iterate the rows to see which one is empty, break out when we find it.
                    foreach (Excel.Range currentRow in range.Rows)
                    {
                        // Emptiness is judged from the displayed Value, so a name formula that
                        // evaluates to empty text counts as a free row.
                        var rangeFormulaValue = Convert.ToString((object)currentRow.Cells[1, InitiativesColumnKeyLookup[ProjectNameKey]].Value);
                        if (string.IsNullOrEmpty(rangeFormulaValue))
                        {
                            usableRow = currentRow.Row;
                            break;
                        }
                    }
                    break;
                default:
                    usableRow = firstRow;
                    break;
            }
            //Defer to needing a specific row.
            return RetrieveRowInNamedRange(range, usableRow);
        }

        private Excel.Range RetrieveRowInNamedRange(Excel.Range range, int row)
        {
            int firstColumn = range.Column;
            int lastColumn = range.Column + range.Columns.Count - 1;
            // A usableRow of -1 (no empty row found) comes back as null here.
            if (row < 1) return null;
            // The returned row spans only the columns of the given range, not the whole sheet row.
            return _executiveSummaryWorksheet.Range[_executiveSummaryWorksheet.Cells[row, firstColumn], _executiveSummaryWorksheet.Cells[row, lastColumn]];
        }

        /// <summary>
        /// Retrieves the applicable range based on the column and row keys which identify the cell and is measured by the First Cell of the Range.
        /// </summary>
        /// <param name="range">The named ranged to query.</param>
        /// <param name="key">The key to look up.</param>
        /// <returns>The calculated column, adjusted by the firstcolumn of the range.</returns>
        private int RetrieveColumnKeyRelativeToRange(Excel.Range range, string key)
        {
            // Converts a sheet column to a 1-based column within the range. Example: a key in
            // column E (5) with the range starting in C (3) gives 3.
            return (Common.RetrieveColumnContainingKey(_executiveSummaryWorksheet, key, 1) - range.Column) + 1;
        }

        /// <summary>
        /// Private Helper Method ExtendNamedRange(). Single place for updating a named range row.
        /// Specifically, we expand Live_Assumptions, Live_Initiatives, and the applicable Scenario.
        /// Deferral from this method point is ExtendNamedRange(Excel.Range namedRange, int extensionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow, InsertRowFormattingType insertRowFormattingOption = InsertRowFormattingType.SameAsAbove)
        /// </summary>
        /// <param name="namedRange">The named range in W[ExecutiveSummary_Worksheet.Range to be adjusted.</param>
        /// <param name="extensionCount">The count of how many rows should be inserted, defaults to one if not provided.</param>
        /// <param name="rowType">Determines which row will be expanded on, such as last row, etc.  Defaults to Last Row if not provided.</param>
        /// <param name="insertRowFormattingOption">Determines how the formatting of the row is to be handled: None, Copy from Prior Row.</param>
        private void ExtendNamedRange(string namedRange, int extensionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow, InsertRowFormattingType insertRowFormattingOption = InsertRowFormattingType.SameAsAbove)
        {
            ExtendNamedRange(_executiveSummaryWorksheet.Range[namedRange], extensionCount, rowType, insertRowFormattingOption);
        }

        /// <summary>
        /// Private Helper Method ExtendNamedRange(). Single place for updating a named range row.
        /// Specifically, we expand Live_Assumptions, Live_Initiatives, and the applicable Scenario.
        /// Deferral from ExtendNamedRange(string namedRange, int extensionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow, InsertRowFormattingType insertRowFormattingOption = InsertRowFormattingType.SameAsAbove)
        /// </summary>
        /// <param name="namedRange">The named range to be adjusted.</param>
        /// <param name="extensionCount">The count of how many rows should be inserted, defaults to one if not provided.</param>
        /// <param name="rowType">Determines which row will be expanded on, such as last row, etc.  Defaults to Last Row if not provided.</param>
        /// <param name="insertRowFormattingOption">Determines how the formatting of the row is to be handled: None, Copy from Prior Row.</param>
        private void ExtendNamedRange(Excel.Range namedRange, int extensionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow, InsertRowFormattingType insertRowFormattingOption = InsertRowFormattingType.SameAsAbove)
        {
            // The row is resolved once. Each Insert pushes the reference down, so Offset[-1] is
            // the row just inserted and Offset[-2] is the row above it. Example: target row 30
            // becomes 31, the new row is 30, and row 29 supplies the formats.
            var currentRange = RetrieveRowInNamedRange(namedRange, rowType);
            for (int i = 0; i < extensionCount; i++)
            {
                //Insert the element
                currentRange.Insert(Excel.XlInsertShiftDirection.xlShiftDown);

                //Deal with Formatting
                switch (insertRowFormattingOption)
                {
                    case InsertRowFormattingType.None:
                        currentRange.Offset[-1].ClearFormats();
                        break;
                    case InsertRowFormattingType.SameAsAbove:
                        //This is a tad ugly, but we need to copy the row that is above the inserted element, and paste it into the newly created element.
                        //This will ensure that the formatting is correct
                        //But we don't need the border at this time.
                        currentRange.Offset[-2].Copy();
                        currentRange.Offset[-1].PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone);
                        break;
                }
            }
        }

        /// <summary>
        /// Private Helper Method ReduceNamedRange(). Single place for updating a named range row.
        /// Specifically, we reduce Live_Assumptions, Live_Initiatives, and the applicable Scenario.
        /// </summary>
        /// <param name="namedRange">The named range in W[ExecutiveSummary_...".</param>
        /// <param name="reductionCount">The count of how many rows should be reduced, defaults to one if not provided.</param>
        /// <param name="rowType">Determines which row will be removed, such as last row, etc.  Defaults to Last Row if not provided.</param>
        private void ReduceNamedRange(string namedRange, int reductionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow)
        {
            ReduceNamedRange(_executiveSummaryWorksheet.Range[namedRange], reductionCount, rowType);
        }

        /// <summary>
        /// Private Helper Method ReduceNamedRange(). Single place for updating a named range row.
        /// Specifically, we reduce Live_Assumptions, Live_Initiatives, and the applicable Scenario.
        /// </summary>
        /// <param name="namedRange">The named range in W[ExecutiveSummary_...".</param>
        /// <param name="reductionCount">The count of how many rows should be reduced, defaults to one if not provided.</param>
        /// <param name="rowType">Determines which row will be removed, such as last row, etc.  Defaults to Last Row if not provided.</param>
        private void ReduceNamedRange(Excel.Range namedRange, int reductionCount = 1, NamedRangeRowType rowType = NamedRangeRowType.LastRow)
        {
            for (int i = 0; i < reductionCount; i++)
            {
                // The row is resolved again on each pass, because every deletion shifts the range.
                var currentRange = RetrieveRowInNamedRange(namedRange, rowType);
                currentRange.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
            }
        }

        /// <summary>
        /// Creates a file name from the provided arguments.  If the file name already exists, increment an index until we find one that doesnt exist, then return the final result.
        /// </summary>
        /// <param name="folder">The folder to work within to avoid file name collisions.</param>
        /// <returns>Returns the file name absent of an extension.</returns>
        private string RetrieveDistinctFileName(string folder)
        {
            // This produces "[yyyy-MM-dd] Executive Summary Report.pdf", then "...Report(1).pdf",
            // "(2)" and so on until the name is unused in the folder.
            string sourceFilename = string.Format("[{0}] Executive Summary Report", DateTime.Today.ToString("yyyy-MM-dd"));
            string filename = string.Format("{0}{1}", sourceFilename, ".pdf");
            string filePath = Path.Combine(folder, filename);
            int index = 1;
            //Create unique filenames - preferring a simpler name if possible.
            while (File.Exists(filePath))
            {
                var currentFileName = string.Format("{0}({1})", sourceFilename, index++);
                filePath = Path.Combine(folder, currentFileName + ".pdf");
            }

            // The extension is stripped because the export call is given the path without it.
            filePath = filePath.Replace(".pdf", "");
            return filePath;
        }

        public enum ScenarioType
        {
            Scenario1 = 1,
            Scenario2 = 2
        }

        /// <summary>
        /// These are positions resolved against a range's current bounds at the time of each call,
        /// not fixed row numbers.
        /// </summary>
        private enum NamedRangeRowType
        {
            FirstRow,
            AfterFirstRow,
            LastRow,
            BeforeLastRow,
            FirstEmptyRow
        }

        private enum InsertRowFormattingType
        {
            None,
            SameAsAbove
        }
    }
}
