/*
 * Dispatches a request, named by a string, to the feature classes that work on the given Excel
 * application. Process resets the return code, message and result slots, updates the global
 * version values, then runs the branch chosen by the function name. Callers then read RC, Message
 * and Results(i) to learn the outcome; these hold only the state of the most recent Process call.
 * Optional arguments use a fixed convention: args[0] is a keyword and args[1] is its value, and
 * both must be present for the value to be used.
 */
using System;
using WELRERIO.FuturePerfect.Mcro.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Interface : IInterface
    {
        /// <summary>
        /// Kept as the class label, like the one Hider passes to its error messages.
        /// </summary>
        const string Classname = "Interface";
        Application App;

        /// <summary>
        /// 3 before any request, 0 after a dispatched request, 1 for an empty function name, 2 for
        /// an unknown name, 4 for a beforeSave call without its argument.
        /// </summary>
        private Int32 _returnCode;
        private String _returnMessage;
        /// <summary>
        /// Eleven elements with upper bound 10. Slots 1 to 10 carry results and slot 0 is never
        /// read by Results.
        /// </summary>
        private Object[] resultArray = new object[11];

        #region "interface members"
        /// <summary>
        /// Starts with code 3 and every result slot set to DBNull, so Results returns DBNull for
        /// any valid index before the first request.
        /// </summary>
        public Interface()
        {
            _returnCode = 3;
            _returnMessage = "Process request not yet submitted.";
            for (int i = 1; i <= resultArray.GetUpperBound(0); i++)
            {
                resultArray[i] = DBNull.Value;
            }
        }
        /// <summary>
        /// Each call replaces App and clears the code, message and result slots first, so results
        /// from an earlier call never leak into this one. A feature that fails without setting a
        /// code still leaves RC at 0.
        /// </summary>
        public void Process(Application a, string fn, Object[] args = null)
        {
            App = a;
            _returnCode = 0;
            _returnMessage = "";
            for (int i = 1; i <= resultArray.GetUpperBound(0); i++)
            {
                resultArray[i] = DBNull.Value;
            }
            var versions = new Versions(App);
            // Builds a decimal version from major plus minor as hundredths. For example, major 4
            // and minor 12 give 4.12, and minor 5 gives 4.05.
            Globals.GProductVersion = versions.VersionModelMajor + versions.VersionModelMinor / 100m;
            Globals.GMicrosoftProductVersion = App.Version;
            switch (fn)
            {
                // The empty name is tested before the default branch, so it gets its own code 1
                // instead of the unknown-name code 2.
                case "": // bad function name received
                    _returnCode = 1;
                    _returnMessage = "DLL Process request with null function";
                    break;
                case "developmentMode":
                    var dmClass = new DevelopmentMode(App);
                    dmClass.ToggleDevelopmentMode();
                    break;
                case "alignSheets":
                    dmClass = new DevelopmentMode(App);
                    dmClass.AlignSheets(false, true);
                    break;
                case "checkPlanningKeys":
                    dmClass = new DevelopmentMode(App);
                    dmClass.CheckPlanningKeys();
                    break;
                case "nameDef":
                    var nam = new NameManagement(App);
                    nam.NameDefinition();
                    break;
                case "nameCleanup":
                    nam = new NameManagement(App);
                    nam.NameCleanup();
                    break;
                case "nameChartSeries":
                    nam = new NameManagement(App);
                    nam.ChartSeriesNameManager();
                    break;
                case "spinnerChange":
                    var spinr = new PlanningSpinners(App);
                    // The spinner change is started with no specific spinner, passing nulls and
                    // -1.
                    spinr.SpinnerChange(null, null, -1, false);
                    break;
                case "pasteFormula":
                    var f = new Formatting(App);
                    f.PasteFormula();
                    break;
                case "leftFormat":
                    f = new Formatting(App);
                    f.LeftFormat(true);
                    break;
                case "rightFormat":
                    f = new Formatting(App);
                    f.RightFormat(true);
                    break;
                case "selFwd":
                    f = new Formatting(App);
                    f.RangeSelect(true);
                    break;
                case "selBwd":
                    f = new Formatting(App);
                    f.RangeSelect(false);
                    break;
                case "selLeftFmt":
                    f = new Formatting(App);
                    // The selection arrays are passed to RangeSelect, and the formatting call that
                    // follows works on the range that RangeSelect selected.
                    int[] leftSelection = { 4 };
                    f.RangeSelect(true, leftSelection);
                    f.LeftFormat(false);
                    break;
                case "selRightFmt":
                    f = new Formatting(App);
                    int[] rightSelection = { 3 };
                    f.RangeSelect(true, rightSelection);
                    f.RightFormat(false);
                    break;
                case "selAllFontFormat":
                    f = new Formatting(App);
                    int[] fontSelections = { 5, 0 };
                    f.RangeSelect(true, fontSelections);
                    f.AllFontFormat();
                    break;
                case "prependEqualitySymbol":
                    f = new Formatting(App);
                    f.PrependEqualitySymbol();
                    break;
                case "replaceLegacyFunctions":
                    f = new Formatting(App);
                    f.ReplaceLegacyFunctionsWithNativeExcel();
                    break;
                case "replaceControls":
                    f = new Formatting(App);
                    f.ReplaceFormControlsWithActiveX();
                    break;
                case "freezeCurrent":
                    // With args {"Case", 3} the freeze runs for case 3. Null args, a single
                    // element or a keyword other than "Case" (matched case-insensitively) fall
                    // back to case 1.
                    var freeze = new Freeze(App);
                    if (args == null)
                    {
                        freeze.FreezeCurrentResults(1);
                    }
                    else
                    {
                        if (args.GetUpperBound(0) < 1 || !(Convert.ToString(args[0])).Equals("Case", StringComparison.OrdinalIgnoreCase))
                        {
                            freeze.FreezeCurrentResults(1);
                        }
                        else
                        {
                            freeze.FreezeCurrentResults(Convert.ToInt32(args[1]));
                        }
                    }
                    break;
                case "resetSpinners":
                    // Uses the same "Case" argument convention and default of 1 as freezeCurrent.
                    freeze = new Freeze(App);
                    if (args == null)
                    {
                        freeze.SetSpinnerstoBase(1);
                    }
                    else
                    {
                        if (args.GetUpperBound(0) < 1 || !(Convert.ToString(args[0])).Equals("Case", StringComparison.OrdinalIgnoreCase))
                        {
                            freeze.SetSpinnerstoBase(1);
                        }
                        else
                        {
                            freeze.SetSpinnerstoBase(Convert.ToInt32(args[1]));
                        }
                    }
                    break;
                case "clearBase":
                    // Uses the same "Case" argument convention and default of 1 as freezeCurrent.
                    freeze = new Freeze(App);
                    if (args == null)
                    {
                        freeze.ClearBase(1);
                    }
                    else
                    {
                        if (args.GetUpperBound(0) < 1 || !(Convert.ToString(args[0])).Equals("Case", StringComparison.OrdinalIgnoreCase))
                        {
                            freeze.ClearBase(1);
                        }
                        else
                        {
                            freeze.ClearBase(Convert.ToInt32(args[1]));
                        }
                    }
                    break;
                case "displayMultiUD":
                    var d = new DisplayModes(App);
                    d.MultiWindowUD();
                    break;
                case "displayMultiLR":
                    d = new DisplayModes(App);
                    d.MultiWindowLR();
                    break;
                case "displayPresentationToggle":
                    d = new DisplayModes(App);
                    d.SetPresentationDisplay(null, true, false);
                    break;
                case "saveHistoryYear":
                    var yEnd = new YearEnd(App);
                    yEnd.SaveHistoryYear();
                    break;
                case "saveCurrentYear":
                    yEnd = new YearEnd(App);
                    yEnd.SaveCurrentYear();
                    break;
                case "saveLastYear":
                    yEnd = new YearEnd(App);
                    yEnd.SaveLastYear();
                    break;
                case "shiftHistory":
                    yEnd = new YearEnd(App);
                    yEnd.ShiftHistory();
                    break;
                case "copyCurrentYear":
                    yEnd = new YearEnd(App);
                    yEnd.CopyCurrentYear();
                    break;
                case "startNewYear":
                    yEnd = new YearEnd(App);
                    yEnd.StartNewYear();
                    break;
                case "insertBlankHistoryColumn":
                    yEnd = new YearEnd(App);
                    yEnd.InsertBlankHistoryColumn();
                    break;
                case "extendFutureYears":
                    yEnd = new YearEnd(App);
                    yEnd.ExtendFutureYears();
                    break;
                case "dashboardConfigure":
                    var dash = new Dashboard(App);
                    dash.DashboardConfigure();
                    break;
                case "selDashConfig":
                    var menu = new MenuManagement(App);
                    bool noConfigArg;
                    // At least two elements are needed, so a lone keyword is treated the same as
                    // no arguments.
                    if (args != null && args.GetUpperBound(0) >= 1)
                    {
                        noConfigArg = !(Convert.ToString(args[0])).Equals("Config", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        noConfigArg = true;
                    }
                    // The config number is passed negated; for example, {"Config", 2} calls
                    // SelectConfig(-2). Without the keyword nothing runs and RC stays 0.
                    if (!noConfigArg) menu.SelectConfig(-Convert.ToInt32(args[1]));
                    break;
                case "normalizeDash":
                    dash = new Dashboard(App);
                    dash.NormalizeDashboard();
                    break;
                case "budToggle":
                    var bud = new Budget(App);
                    bud.ToggleVarianceView();
                    break;
                case "budInit":
                    bud = new Budget(App);
                    bud.InitBudget();
                    break;
                case "executiveSummaryPrintPDF":
                    var es = new ExecutiveSummary(App);
                    es.PrintExecutiveSummaryToPDF();
                    break;
                case "executiveSummaryRefreshInitiatives":
                    es = new ExecutiveSummary(App);
                    es.RefreshInitiatives(true);
                    break;
                // The main menu bar is removed before it is created again, followed by the
                // dashboard menu bar.
                case "newMenus":
                    var mm = new MenuManagement(App);
                    mm.RemoveFPMenuBar();
                    mm.CreateFPMenuBar();
                    mm.CreateDashboardMenuBar();
                    break;
                case "ribbonSheetsButton":
                    mm = new MenuManagement(App);
                    // Query and ribbon requests put their value in slot 1, which the caller reads
                    // with Results(1).
                    resultArray[1] = mm.RibbonBuildSheetsButton();
                    break;
                case "ribbonChartsButton":
                    mm = new MenuManagement(App);
                    bool noPanelArg;
                    if (args != null && args.GetUpperBound(0) >= 1)
                    {
                        noPanelArg = !(Convert.ToString(args[0])).Equals("Panel", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        noPanelArg = true;
                    }
                    // The charts button is built only when args is {"Panel", n}; otherwise slot 1
                    // stays DBNull.
                    if (!noPanelArg)
                    {
                        resultArray[1] = mm.RibbonBuildChartsButton(Convert.ToInt32(args[1]));
                    }
                    break;
                case "ribbonConfigsButton":
                    mm = new MenuManagement(App);
                    resultArray[1] = mm.RibbonBuildConfigsButton();
                    break;
                case "isDashActiveSheet":
                    mm = new MenuManagement(App);
                    resultArray[1] = mm.IsDashActiveSheet();
                    break;
                case "isBudActiveSheet":
                    bud = new Budget(App);
                    resultArray[1] = bud.IsBudgetActiveSheet();
                    break;
                case "isExecutiveSummaryActiveSheet":
                    es = new ExecutiveSummary(App);
                    resultArray[1] = es.IsExecutiveSummaryActiveSheet();
                    break;
                case "isConsolidator":
                    resultArray[1] = Common.FpcIsConsolidator(App);
                    break;
                case "caseName":
                    var refy = new RefSheet(App);
                    bool noCaseArg;
                    if (args != null && args.GetUpperBound(0) >= 1)
                    {
                        noCaseArg = !(Convert.ToString(args[0])).Equals("Case", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        noCaseArg = true;
                    }
                    // A case name is looked up only for {"Case", n}; without it slot 1 stays
                    // DBNull and no error code is set.
                    if (!noCaseArg)
                    {
                        resultArray[1] = refy.CaseNameGet(Convert.ToInt32(args[1]));
                    }
                    break;
                case "setCC":
                    var val = new Validation(App);
                    val.SetClientCode();
                    break;
                case "licenseInfo":
                    val = new Validation(App);
                    val.LicenseInfo();
                    break;
                case "about":
                    val = new Validation(App);
                    val.About();
                    break;
                case "ratiosCompDataSet":
                    var racds = new RatiosCompDataSet(App);
                    racds.RatiosComparisonDataSet();
                    break;
                case "beforeSave":
                    var hider = new Hider(App);
                    bool noArg;
                    if (args != null && args.GetUpperBound(0) >= 1)
                    {
                        noArg = !(Convert.ToString(args[0])).Equals("saveAsUI", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        noArg = true;
                    }
                    // Unlike the other argument checks, a missing "saveAsUI" keyword is reported
                    // as code 4 and no save work is done. With it, args[1] becomes the Save As
                    // flag passed to BeforeSave.
                    if (!noArg)
                    {
                        hider.BeforeSave(Convert.ToBoolean(args[1]));
                    }
                    else
                    {
                        _returnCode = 4;
                        _returnMessage = "Missing saveAsUI argument on Before Save call";
                    }
                    break;
                case "setDisplay":
                    d = new DisplayModes(App);
                    // With {"Force", value}, value is passed as the third argument of
                    // SetPresentationDisplay; otherwise false is passed.
                    noArg = args == null || args.GetUpperBound(0) < 1 || !(Convert.ToString(args[0])).Equals("Force", 
                        StringComparison.OrdinalIgnoreCase);
                    if (!noArg)
                    {
                        d.SetPresentationDisplay(null, false, Convert.ToBoolean(args[1]));
                    }
                    else
                    {
                        d.SetPresentationDisplay(null, false, false);
                    }
                    break;
                case "exposeDashMenu":
                    mm = new MenuManagement(App);
                    bool confirm;
                    // confirm is true when the keyword is missing or different, so ExposeDashMenu
                    // runs only for {"Expose", flag}, with flag as its argument.
                    if (args != null && args.GetUpperBound(0) >= 1)
                    {
                        confirm = !(Convert.ToString(args[0])).Equals(
                            "Expose", StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        confirm = true;
                    }
                    if (!confirm)
                    {
                        mm.ExposeDashMenu(Convert.ToBoolean(args[1]));
                    }
                    break;
                case "workbookOpen":
                {
                    refy = new RefSheet(App);
                    var kms = new KeyManager(App);
                    var hide = new Hider(App);
                    var vm = new Versions(App);
                    // AtOpen runs first, so sheets are revealed or the licence message is written
                    // before the DLL version and configuration status are recorded.
                    hide.AtOpen();
                    refy.PutDLLVersion(vm.VersionDLL, kms.ModelKeyClientCode, vm.VersionModel);
                    refy.SetConfigurationStatusToActive(refy.GetActiveConfiguration());
                }
                    break;
                case "windowDeactivate":
                    mm = new MenuManagement(App);
                    d = new DisplayModes(App);
                    // On window deactivation both menu bars are removed and the presentation
                    // display is set with the first argument false.
                    mm.RemoveFPMenuBar();
                    mm.RemoveDashboardMenuBar();
                    d.SetPresentationDisplay(false, false, true);
                    break;
                case "sortKeysByKey":
                    refy = new RefSheet(App);
                    refy.KeysListSortbyKey();
                    break;
                case "sortKeysBySheet":
                    refy = new RefSheet(App);
                    refy.KeysListSortbySheet();
                    break;
                case "sortNamesByName":
                    refy = new RefSheet(App);
                    refy.NamesListSortbyName();
                    break;
                case "sortNamesBySheet":
                    refy = new RefSheet(App);
                    refy.NamesListSortbySheet();
                    break;
                case "getColumns":
                    f = new Formatting(App);
                    // The array is sized by the size query, then filled through ref, and the
                    // filled array itself is returned in slot 1.
                    var columns = new int[f.GetColumnAssignmentsArraySize()];
                    f.GetColumnAssignments(ref columns);
                    resultArray[1] = columns;
                    break;
                case "getColumnsArraySize":
                    f = new Formatting(App);
                    // Lets the caller learn the size that getColumns uses for its array before
                    // asking for the columns themselves.
                    resultArray[1] = f.GetColumnAssignmentsArraySize();
                    break;
                case "setCellLocks":
                    f = new Formatting(App);
                    f.SetCellLocks();
                    break;
                case "consolidate":
                    var cWkb = new ConsolidateWorkbooks(App);
                    cWkb.Consolidate();
                    break;
                case "copyWorksheet":
                    var cpyWkSht = new CopyWorksheet(App);
                    cpyWkSht.CopySpecifiedWorksheet();
                    break;
                case "clearAllData":
                    var clr = new ClearAllTestData(App);
                    clr.ClearAllData();
                    break;
                case "createSuperUserFile":
                    var km = new KeyManager(App);
                    km.CreateSuperUserKeyFile();
                    break;
                // Any name not listed above gets code 2, and the message includes the name as
                // received.
                default: // bad function name received
                    _returnCode = 2;
                    _returnMessage = "DLL Process request with unknown function: " + fn;
                    break;
            }
        }
        /// <summary>
        /// returns a code that indicates the result of the last fpc interface call
        /// </summary>
        public Int32 RC
        {
            get
            {
                // Stays 3 until the first Process call and is set again at the start of every
                // call.
                return _returnCode;
            }
        }
        /// <summary>
        /// returns a message that describes the result of the last fpc interface
        /// </summary>
        public String Message
        {
            get
            {
                // Empty after any call that did not record an error.
                return _returnMessage;
            }
        }
        /// <summary>
        /// returns a result value from the last fpc interface call
        /// </summary>
        /// <param name="i">returns an object reference to hold the return value
        ///		If an invalid argument is passed then the return object will contain an empty string
        ///</param>
        /// <returns>a object that was populated as a result of the most recent fpc interface call</returns>
        public Object Results(Int32 i)
        {
            Object o;
            // Indexes 0 and below or above 10 give an empty string. An in-range slot that the last
            // call did not set gives DBNull.Value.
            if ((i > resultArray.GetUpperBound(0)) || (i <= 0))
            {
                o = "";
            }
            else
            {
                o = resultArray[i];
            }
            return o;
        }
        #endregion
    }
}
