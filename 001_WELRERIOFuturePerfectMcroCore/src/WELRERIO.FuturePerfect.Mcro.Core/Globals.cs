/*
 * Holds the shared constants and process-wide mutable state for the spreadsheet-handling code. It
 * defines 1-based numbers for lettered columns, and workbook property and range names, most
 * declared beside a default column number. It also defines single-letter flag codes and a block of
 * static fields that routines fill in while a workbook is processed. The constants cannot change
 * at run time. Each static field has a single copy for the whole process, so every reader sees
 * whatever value was last written.
 */
namespace WELRERIO.FuturePerfect.Mcro.Core
{
    #region Globals

    /// <summary>
    /// Being static and internal, the class has no instances, and its members are reached as
    /// Globals.Name only from inside this assembly.
    /// </summary>
    internal static class Globals
    {

        #region Constants
        // constants used in program
        public const int ColumnA = 1;
        /// <summary>
        /// Column numbers follow 1-based spreadsheet lettering: A is 1, and two-letter names
        /// continue past Z, so AA is 26 + 1 = 27 and AK is 26 + 11 = 37. Letters with no constant
        /// here (H, K to M, Q to X, AC to AJ) are simply absent.
        /// </summary>
        public const int ColumnB = 2;
        public const int ColumnC = 3;
        public const int ColumnD = 4;
        public const int ColumnE = 5;
        public const int ColumnF = 6;
        public const int ColumnG = 7;
        public const int ColumnI = 9;
        public const int ColumnJ = 10;
        public const int ColumnN = 14;
        public const int ColumnO = 15;
        public const int ColumnP = 16;
        public const int ColumnY = 25;
        public const int ColumnZ = 26;
        public const int ColumnAA = 27;
        public const int ColumnAB = 28;
        public const int ColumnAK = 37;

        // our product specific logo version
        public const string GProductTitle = "WELRERIO Future Perfect";
        
        // properties stored in the workbook
        public const string GMvPropertyName = "FuturePerfectVersion";
        public const string GMkPropertyName = "FuturePerfectKey";
        public const string GConsolPropertyName = "FuturePerfectIsConsolidator";

        // range names
        public const string GProtoPlanningFiscalYearLabel = "planning_fiscal_year";
        public const string GProtoCurrentYearLabel = "current_fiscal_yr";
        public const string GProtoHiddenColumns = "PrototypeHiddenColumns";
        /// <summary>
        /// Ten default future years agree with the default future span below: columns 16 through 25
        /// inclusive are 25 - 16 + 1 = 10 columns.
        /// </summary>
        public const int GFutureYearsDflt = 10;
        public const string GSumYearsRange = "SumYears";
        public const string GProtoHistoryRange = "PrototypeHistoryRange";
        /// <summary>
        /// The default history span is columns 10 to 14 (J to N), which is five years. The current
        /// year follows at 15 (O) and the future starts at 16 (P), so the three default ranges sit
        /// end to end with no gap or overlap.
        /// </summary>
        public const int GFirstHistoryColumnDflt = 10;
        public const int GLastHistoryColumnDflt = 14;
        public const string GProtoCurrentRange = "PrototypeCurrentRange";
        public const int GCurrentYearColumnDflt = 15;
        public const string GProtoFutureRange = "PrototypeFutureRange";
        public const int GFirstFutureColumnDflt = 16;
        public const int GLastFutureColumnDflt = 25;
        public const string GProtoNameDefColumn = "PrototypeNameDefinition";
        public const int GNameDefColumnDflt = 9;
        public const string GProtoNameRange = "PrototypeNameRange";
        public const int GNameStartColumnDflt = 10;
        /// <summary>
        /// The default name range 10 to 26 (J to Z) covers history, current and future plus one
        /// extra column, 26. The chart range and the old name range both stop at 25, the last
        /// default future column.
        /// </summary>
        public const int GNameEndColumnDflt = 26;
        public const string GProtoNameRangeChart = "PrototypeNameRangeChart";
        public const int GNameChartStartColumnDflt = 10;
        public const int GNameChartEndColumnDflt = 25;
        public const string GProtoNameRangeLabel = "PrototypeNameRangeLabel";
        /// <summary>
        /// Default label column 2 is B and default legend column 6 is F.
        /// </summary>
        public const int GNameLabelColumnDflt = 2;
        public const string GProtoNameRangeLegend = "PrototypeNameRangeLegend";
        public const int GNameLegendColumnDflt = 6;
        public const string GProtoNameRangeOld = "PrototypeNameRangeOld";
        public const int GOldNameStartColumnDflt = 10;
        public const int GOldNameEndColumnDflt = 25;
        /// <summary>
        /// The default flags column 4 is D.
        /// </summary>
        public const int GFlagsColumnDflt = 4;
        public const string GProtoFlagsColumn = "PrototypeFlagColumn";
        public const int GRatiosFlagColumnDflt = 6;
        public const string GNameRatiosFlagColumn = "PrototypeRatiosFlagColumn";
        public const int GRatiosIndexColumnDflt = 3;
        public const string GNameRatiosIndexColumn = "PrototypeRatiosIndexColumn";
        /// <summary>
        /// Ratio index and comparison index both default to column 3 (C), so with defaults alone
        /// they name the same column.
        /// </summary>
        public const int GRatiosCompIndexColumnDflt = 3;
        public const string GNameRatiosCompIndexColumn = "PrototypeRatiosCompIndexColumn";
        /// <summary>
        /// The consolidation tag column defaults to 10, the same column as the first default
        /// history column.
        /// </summary>
        public const int GConsolidationTagColumnDflt = 10;
        public const string GNameConsolidationTagColumn = "PrototypeConsolidationColumn";

        public const string GConsolidationTagName = "NAME";
        public const string GConsolidationTagLabel = "LABEL";
        public const string GConsolidationTagLabelPrefix = "PREFIX";
        public const string GConsolidationTagLabelDrop = "LABELDROPPREFIX";
        /// <summary>
        /// The indicator has the same "$" value as DELIM2 below, but the two are separate
        /// constants, so changing one leaves the other unchanged.
        /// </summary>
        public const string GConsolidationTagIndicator = "$";

        //  our copyright start year
        public const int GCopyrightStartYear = 2003;

        // our product owner
        public const string GProductOwner = "Example Planning Group, Inc.";
        
        // related to the dashboard
        public const int GDashHeight = 295;
        public const int GDashWidth = 393;
        public const int GWindowsBarHeight = 20;

        // related to dashboard configuration
        public const int GDashConfigNameDistanceFromRefSheetConfigsColumn = 1;
        /// <summary>
        /// These distances are added to the reference-sheet configs column. With that column at 10,
        /// the configuration name is in 11, the dividing input column in 12 and the status in 13.
        /// </summary>
        public const int GDashDividingInputColumnDistanceFromRefSheetConfigsColumn = 2;
        public const int GDashConfigStatusDistanceFromRefSheetConfigsColumn = 3;
        public const string GDashDefaultConfigurationName = "Show all dashboard columns";

        // related to freeze panes
        public const string GProtoScrollCorner = "PrototypeScrollCorner";
        public const int GUpperLeftRowDflt = 1;
        /// <summary>
        /// The default scroll corner is row 1, column 14 (N), the last default history column. The
        /// default freeze pane is at row 4, column 5 (E).
        /// </summary>
        public const int GUpperLeftColumnDflt = 14;
        public const string GProtoFreezeCorner = "PrototypeFreezeCorner";
        public const int GPaneRowDflt = 4;
        public const int GPaneColumnDflt = 5;

        // related to column following
        public const int GLastRowUsedRangeThreshold = 500;

        // related to macro assigned to current year switch
        public const string GCYSwitchName = "CurrentYearSwitch";

        // related to dashboard input range detection
        public const string GColumnNames = "key_names";
        public const string GProtoInputRange = "PrototypeInputRange";
        /// <summary>
        /// Both input-column defaults are 0, which lies outside the 1-based numbering. Every other
        /// ColumnDflt value here is at least 1.
        /// </summary>
        public const int GFirstInputColumnDflt = 0;
        public const int GLastInputColumnDflt = 0;

        // related to multiple current year
        public const string GCYColorName = "MultiCurrentColor";
        public const int GNumBaseCasesDflt = 2;
        public const string GNumBaseCasesName = "NumBaseCases";

        // related to freeze panes
        public const string GFreezeFlagValue = "B";
        /// <summary>
        /// "B" marks a freeze and "S" a spinner. "B" is also the value of FlagA1BudgetSheet, so the
        /// letter alone does not say which meaning applies.
        /// </summary>
        public const string GFreezeSpinnerValue = "S";
        public const int GSpinnerFlagOffset = 2;

        // related to sheet labels
        public const string GNameLabelValue = "L";
        /// <summary>
        /// "L" and "C" are the same letters as FlagA1PlanningSheet and FlagA1Column below, each
        /// kept as its own constant.
        /// </summary>
        public const string GNameChartValue = "C";

        // related to dashboard configuration labels
        public const int GMaxDashboardConfigs = 9;

        // related to columns on the dashboard
        public const int GMaxDashboardColumns = 100;

        // related to sheet keys
        public const string GSheetKeyColumnHeader = "Planning key";
        public const string PlanningKeyKeyword = "PlanningKey";
        public const string PlanningKeyFunction = "SUMIF";
        public const string GSheetKeyName = "SheetKey";
        public const string GProtoPlanningKeyName = "PrototypePlanningKey";
        public const int GPlanningSheetKeyColumnDflt = 5;
        /// <summary>
        /// The planning-sheet key and the sheet key both default to column 5 (E).
        /// </summary>
        public const int GSheetKeyColumnDflt = 5;

        // related to the reference sheet year labels
        public const string GRefSheetYearLabelName = "year_labels";

        // sheet flags
        // function to check if cell value is equal to flag character needs to include
        // the FlagA1-preface because of how the A1 format things work... 
        // Locked cells on purple background.
        public const string FlagA1FormatInputCellsPurple = "A";
        public const string FlagA1BudgetSheet = "B";
        public const string FlagA1Column = "C";
        public const string FlagA1DashSheet = "D";
        public const string FlagA1DebtSheet = "E";
        public const string FlagA1Freeze = "F";
        public const string FlagA1Ratios = "G";
        /// <summary>
        /// Every other flag here is one character, but the hidden-column flag is two: H followed by
        /// an opening parenthesis.
        /// </summary>
        public const string FlagA1HiddenColumn = "H(";
        public const string FlagA1Icon = "I";
        public const string FlagA1KeyCheck = "K";
        public const string FlagA1PlanningSheet = "L";
        public const string FlagA1Menu = "M";
        public const string FlagA1ControlsSheet = "N";  // if dash uses a controls sheet
        public const string FlagA1LockCells = "O";
        public const string FlagA1Protect = "P";
        public const string FlagA1Consolidate = "Q";
        public const string FlagA1Row = "R";
        public const string FlagA1ShiftSave = "S";
        public const string FlagA1Title = "T";
        public const string FlagA1PaneRow = "U";
        public const string FlagA1PaneCol = "V";
        public const string FlagA1RefSheet = "X";
        public const string FlagA1ClearData = "Z";
        public const string FlagA1ExecutiveSummary = "W";
        public const string FlagA1AlwaysHide = "*";

        public const string GEndOfProjectFlag = "end";
        public const string GProjectSaveAreaFlag = "s";
        public const string GProjectFlagColumnFlag = "f";
        public const bool GProjectRowShiftDefault = false;
        public const bool GProjectRowInflateDefault = false;
        public const bool GProjectRowCurrentDefault = false;
        /// <summary>
        /// Row codes "f" and "s" repeat the letters of GProjectFlagColumnFlag and
        /// GProjectSaveAreaFlag just above. They are separate constants that only happen to share
        /// values.
        /// </summary>
        public const string GProjectRowFixed = "f";
        public const string GProjectRowShift = "s";
        public const string GProjectRowInflate = "i";
        public const string GProjectRowConstant = "n";
        public const string GProjectRowCurrent = "c";
        public const string GPlanningInflationRowFlag = "x";

        public const string GFlagSaveMarker = "k";
        public const string GYearEndSaveColumnFlag = "sc";

        /// <summary>
        /// From here on, several values are static fields rather than const, so they can be
        /// reassigned at run time, and every later reader then sees the new value.
        /// </summary>
        public static int ColorIndexBadName = 45;
        public static int GRefSheetListsRowDefault = 14;
        public static int GRefSheetDLLVRow = 6;
        public static int GRefSheetDLLVCol = 3;
        public static bool GMenuToolAtTop = true;
        public static int TIMEVARIANCE = 8;
        public const string GMenuToolString = "Tools";
        /// <summary>
        /// Direction is carried as a bool: true for forward and false for backward.
        /// </summary>
        public const bool GForward = true;
        public const bool GBackward = false;
        public const int GSelectJO = 4;
        public const int GSelectPY = 3;
        public const int GSelectB = 5;
        public const int GSelectHistoryCurrentFuture = 0;
        public const string NODATE = "01/01/2000";
        public const string DELIM1 = "|";
        public const string DELIM2 = "$";
        #endregion

        #region Globals
        //These variables are set in many routines during the life of specific excel processes.
        // They are frequently used throughout the recalc modules functions.
        public static int GFirstHistoryColumn=0;
        /// <summary>
        /// Only GFirstHistoryColumn has an explicit initializer, but every static field here starts
        /// at 0, null or false anyway. A read before any routine assigns a field returns that
        /// default, not the matching Dflt constant.
        /// </summary>
        public static int GLastHistoryColumn;
        public static int GCurrentYearColumn;
        public static int GFirstFutureColumn;
        public static int GLastFutureColumn;
        public static int GNameDefColumn;
        public static int GNameStartColumn;
        public static int GNameEndColumn;
        public static int GNameChartStartColumn;
        public static int GNameChartEndColumn;
        public static int GNameLabelColumn;
        public static int GNameLegendColumn;
        public static int GOldNameStartColumn;
        public static int GOldNameEndColumn;
        public static int GFlagsColumn;
        public static int GRatiosFlagColumn;
        public static int GRatiosIndexColumn;
        public static int GRatiosCompIndexColumn;
        public static int GConsolidationTagColumn;
        public static int GUpperLeftRow;
        public static int GUpperLeftColumn;
        public static int GPaneRow;
        public static int GPaneColumn;
        public static int GFirstInputColumn;
        public static int GLastInputColumn;
        public static int GMultiCurrentColor;
        public static int GNumBaseCases;
        public static int GFreezeFlagColumn;
        public static int GFreezeStartColumn;
        public static int GFreezeEndColumn;
        public static int GPlanningSheetKeyColumn;
        public static int GSheetKeyColumn;
        /// <summary>
        /// Because the field is typed as object, code reading it must cast or convert it before
        /// doing arithmetic or comparisons.
        /// </summary>
        public static object GProductVersion;     // model major + minor / 100: 7.2 is 7.02, 7.10 is 7.10
        public static string GMicrosoftProductVersion;
        public static bool GUnhideAllSheets;
        #endregion
    }
    #endregion
}
