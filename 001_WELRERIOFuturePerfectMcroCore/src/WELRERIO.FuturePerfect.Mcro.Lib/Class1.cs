using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class CopyWorksheet
    {
        private const string Classname = "CopyWorksheet";

        #region Variables
        private Microsoft.Office.Interop.Excel.Application App;
        private FrmCopyWorksheet _form;
        private Workbook[] _targetWorkbooks;
        private Worksheet[] _sourceWorksheets;
        #endregion

        internal CopyWorksheet(Microsoft.Office.Interop.Excel.Application a)
        {
            this.App = a;
            if (App == null)
                Common.FpcErrMsg(Classname, "", 1);
        }
        internal void CopySpecifiedWorksheet()
        {
            // Opens a special one time only version of the PP window which has a "copy" instead of "done" style button
            // Operator picks a source worksheet (from current workbook) and an existing target workbook

            string[] extraSheetNames = new string[51];
            int numExtraSheetNames = 0;
            Range targetRng;
            int n;
            int i;

            App.ScreenUpdating = false;
            App.Calculation = XlCalculation.xlCalculationManual;

            // Form always on top (basically modal since it is on top of PP which is modal)
            _form = new FrmCopyWorksheet();
            _form.ControlBox = false;
            
            // Load up the form and let operator choose source and target and hit copy
            Worksheet prevSheet = (Worksheet)App.ActiveSheet;
            if (Common.FpcIsSheetFlagged(prevSheet, "X"))
                this._form.SourceRangeName = Common.FpcFindSheet(App, "T").Name;
            else
                this._form.SourceRangeName = prevSheet.Name;

            if (this.Prompt("Choose source and target, then hit copy button"))
            {
                // Prepare source and target for copy
                Range sourceRng = this.SourceRange();
                Workbook toWb = this.TargetWorkbook();

                toWb.Worksheets.Add(Type.Missing, toWb.Worksheets[toWb.Worksheets.Count], Type.Missing, Type.Missing);
                Worksheet tosheet = (Worksheet)toWb.Worksheets[toWb.Worksheets.Count];

                // Give target worksheet a name
                string newName = "Copy of " + sourceRng.Worksheet.Name;
                if (newName.Length > 31) newName = newName.Substring(0, 31);     // Excel's limit for a sheet name
                string initialNewName = newName;
                int num_try = 1;
                while (this.IsSheetNameInUse(newName, toWb))
                {
                    string suffix = "_" + Convert.ToString(num_try);
                    newName = initialNewName.Substring(0, Math.Min(initialNewName.Length, 31 - suffix.Length)) + suffix;
                    num_try += 1;
                }

                tosheet.Name = newName;

                // First thing to do is copy over row and column widths
                n = 1;
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    tosheet.Rows[n, Type.Missing].RowHeight = sourceRng.Rows[i, Type.Missing].RowHeight;
                    tosheet.Rows[n, Type.Missing].OutlineLevel = sourceRng.Rows[i, Type.Missing].OutlineLevel;
                    n += 1;
                }
                tosheet.Outline.SummaryRow = XlSummaryRow.xlSummaryAbove;

                n = 1;
                for (i = 1; i <= sourceRng.Columns.Count; i++)
                {
                    tosheet.Columns[n, Type.Missing].ColumnWidth = sourceRng.Columns[i, Type.Missing].ColumnWidth;
                    n += 1;
                }

                // Now define the target range and copy stuff over
                targetRng = App.get_Range(tosheet.Cells[1, 1], tosheet.Cells[sourceRng.Rows.Count, sourceRng.Columns.Count]);
                sourceRng.Copy();
                targetRng.PasteSpecial(XlPasteType.xlPasteComments, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                targetRng.PasteSpecial(XlPasteType.xlPasteFormats, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                targetRng.PasteSpecial(XlPasteType.xlPasteValidation, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                App.CutCopyMode = 0;

                if (this._form.CopyColors)
                    toWb.set_Colors(Type.Missing, ((Workbook)sourceRng.Worksheet.Parent).get_Colors(Type.Missing));

                // Start the special copy process
                numExtraSheetNames = 0;

                // Check formula to find explicit (i.e., non relative) references to other sheets
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    for (n = 1; n <= sourceRng.Columns.Count; n++)
                    {
                        // Catch any string containing an !
                        string sFormula = Convert.ToString((object)sourceRng.Cells[i, n].Formula);
                        if (sFormula.IndexOf("!", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Catch the worksheet name preceding the !
                            var sName = "";
                            var stopCharacters = "[,.<>?/\\:;$%^&*()+-=]";
                            bool inQuotes = false;
                            for (int k = 0; k < sFormula.Length; k++)
                            {
                                string s;
                                try
                                {
                                    s = sFormula.Substring(k, 1);
                                }
                                catch{
                                    s = " ";
                                }

                                if (s == Convert.ToString(Convert.ToChar(34)))
                                    inQuotes = !inQuotes;
                                else
                                {
                                    if (!inQuotes && s == "!" && (sName.Length > 0) && (!sName.Equals("#REF", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        bool newSheetNew = false;
                                        for (int j = 0; j < numExtraSheetNames; j++)
                                        {
                                            if (sName.Equals(extraSheetNames[j], StringComparison.OrdinalIgnoreCase))
                                            {
                                                newSheetNew = true;
                                                break;
                                            }
                                        }
                                        if (!newSheetNew)
                                        {
                                            if (numExtraSheetNames == extraSheetNames.Length) Array.Resize(ref extraSheetNames, numExtraSheetNames * 2);
                                            extraSheetNames[numExtraSheetNames] = sName;
                                            numExtraSheetNames += 1;
                                        }

                                        sName = "";
                                    }
                                    else if (!inQuotes && stopCharacters.Contains(s))
                                        sName = "";
                                    else
                                        sName += s;
                                }
                            }
                        }
                    }
                }

                // Making sure any references to other sheets actually exist in toWB
                string sMessage = "";
                if (numExtraSheetNames > 0)
                {
                    sMessage = "There were explicit references to the following other worksheets: ";
                    for (int k = 0; k < numExtraSheetNames; k++)
                    {
                        if (k > 0)
                            sMessage += ", ";
                        sMessage += extraSheetNames[k];
                    }
                    sMessage += "\r\n\r\n";
                }
                for (int k = 0; k < numExtraSheetNames; k++)
                {
                    // Search the sheets to see if there is a worksheet not represented in our workbook
                    if (!IsSheetNameInUse(extraSheetNames[k].Replace("'", ""), toWb))
                    {
                        // add placeholder worksheet under its name
                        toWb.Worksheets.Add(Type.Missing, toWb.Worksheets[toWb.Worksheets.Count], Type.Missing, Type.Missing);
                        Worksheet newsheet = (Worksheet)toWb.Worksheets[toWb.Worksheets.Count];
                        newsheet.Name = extraSheetNames[k].Replace("'", "");
                        sMessage = sMessage + "Added dummy worksheet placeholder for " + extraSheetNames[k] + ".\r\n\r\n";
                    }
                }

                // one cell at a time to get the insides right
                FrmProgressBar frmProgress = new FrmProgressBar();
                frmProgress.Title = "Worksheet Copy";
                frmProgress.MsgText = "copying individual cells, please be patient";
                frmProgress.Min = 1;
                frmProgress.Max = sourceRng.Rows.Count;
                frmProgress.ShowForm();

                sMessage = sMessage + "Copy is complete.  Hit Cancel/Done button to move on.";
                n = 1;
                for (i = 1; i <= sourceRng.Rows.Count; i++)
                {
                    int n2 = 1;
                    for (int j = 1; j <= sourceRng.Columns.Count; j++)
                    {
                        Range fromRng = (Range)sourceRng.Cells[i, j];
                        Range toRng = (Range)tosheet.Cells[n, n2];
                        n2 += 1;
                        try
                        {
                            toRng.Formula = fromRng.Formula;
                        }
                        catch
                        {
                            fromRng.Copy();
                            toRng.PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone, false);
                        }
                    }
                    if (frmProgress.Cancelled)
                    {
                        sMessage = "Operation cancelled, worksheet partially copied";
                        break;
                    }
                    frmProgress.Progress = n;
                    n += 1;
                }
                frmProgress.Close();
                this.Response(sMessage);
            }

            // release the form (since it is dialog box, closing it stops execution of the above)
            _form.Dispose();
            _form = null;
            App.Calculate();
            App.Calculation = XlCalculation.xlCalculationAutomatic;
            App.ScreenUpdating = true;
        }
        private bool IsSheetNameInUse(string name, Workbook wb)
        {
            // Determine whether the given sheet name is in use in given workbook
            foreach (Worksheet sheet in wb.Worksheets)
            {
                if (string.Equals(name, sheet.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        private bool Prompt(string customString = "")
        {
            // Populate selection form

            int tgt_cnt = 0;
            string[] targetList = new string[App.Workbooks.Count];
            _targetWorkbooks = new Workbook[App.Workbooks.Count];
            foreach (Workbook wb in App.Workbooks)
            {
                _targetWorkbooks[tgt_cnt] = wb;
                targetList[tgt_cnt] = wb.FullName;
                tgt_cnt += 1;
            }
            this._form.SetTargetNames(ref targetList);
            if (this._form.IsEmptyTargetName)
                _form.TargetWorkbookName = targetList[0];

            int src_cnt = 0;
            foreach (Worksheet ws in ((Workbook)App.ActiveWorkbook).Worksheets)
            {
                Array.Resize<string>(ref targetList, src_cnt + 1);
                Array.Resize<Worksheet>(ref _sourceWorksheets, src_cnt + 1);
                _sourceWorksheets[src_cnt] = ws;
                if (!Common.FpcIsSheetFlagged(ws, "X"))
                {
                    targetList[src_cnt] = ws.Name;
                    src_cnt += 1;
                }
            }
            Array.Resize<string>(ref targetList, src_cnt);
            this._form.SetSourceNames(ref targetList);
            if (this._form.IsEmptySourceName)
                _form.SourceWorksheetName = targetList[0];

            if (customString != null)
                _form.Message = customString;
            _form.EnableCopy = true;

            // launch the form on top of PP window, which is already running on top
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.ShowDialog();

            return !_form.IsCancelled;
        }
        private Range SourceRange()
        {
            // Which source range to copy
            Worksheet ts = this.SourceWorksheet();

            // Expand everything from toworksheet
            if (!this._form.IsSourceSelectionARange)
                ts.Outline.ShowLevels(5);

            // Identify rows/columns
            int tsColFrom = ts.UsedRange.Column;
            int tsColUpto = tsColFrom + ts.UsedRange.Columns.Count - 1;
            int tsRowFrom = ts.UsedRange.Row;
            int tsRowUpto = tsRowFrom + ts.UsedRange.Rows.Count - 1;
            if (this._form.IsSourceSelectionARange)
            {
                int tmpColFrom = App.Selection.Column;
                int tmpColUpto = tmpColFrom + App.Selection.Columns.Count - 1;
                int tmpRowFrom = App.Selection.Row;
                int tmpRowUpto = tmpRowFrom + App.Selection.Rows.Count - 1;
                if (tsColFrom < tmpColFrom) tsColFrom = tmpColFrom;
                if (tsRowFrom < tmpRowFrom) tsRowFrom = tmpRowFrom;
                if (tsColUpto > tmpColUpto) tsColUpto = tmpColUpto;
                if (tsRowUpto > tmpRowUpto) tsRowUpto = tmpRowUpto;
            }
            return ts.get_Range(ts.Cells[tsRowFrom, tsColFrom], ts.Cells[tsRowUpto, tsColUpto]);     
        }
        private Worksheet SourceWorksheet()
        {
            Worksheet w = null;
            int lb = this._sourceWorksheets.GetLowerBound(0);
            int ub = this._sourceWorksheets.GetUpperBound(0);
            string name = this._form.SourceWorksheetName;
            for (int a = lb; a <= ub; a++)
            {
                if (name == this._sourceWorksheets[a].Name)
                    return this._sourceWorksheets[a];
            }

            return w;
        }
        private Workbook TargetWorkbook()
        {
            Workbook w = null;
            string name = this._form.TargetWorkbookName;
            int lb = this._targetWorkbooks.GetLowerBound(0);
            int ub = this._targetWorkbooks.GetUpperBound(0);
            for (int a = lb; a <= ub; a++)
            {
                if (name == this._targetWorkbooks[a].FullName)
                    return this._targetWorkbooks[a];
            }

            return w;
        }
        private void Response(string respString)
        {
            this._form.Message = respString;
            this._form.EnableCopy = false;
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.ShowDialog();
        }
    }
    public class Dashboard
    {
        // The dashboard (D) worksheet contains that portion of the model fpct file displayed on the model
        // by the Future Perfect Presenter.
        // This includes the values in user input cells, formulas present in result cells, cell formatting,
        // plus any charts present.
        // The chart items displayed in PP are dependent on the contents of the top row of the worksheet, R1.
        // In particular, individual charts can be enabled/disabled, which defines which columns of the worksheet
        // are shown in PP.

        // The following routines are defined.
        // New - setup the environment, etc.
        // Build a list of all charts that appear in the D worksheet and populate a record list.
        // This routine is utilized to identify all charts that appear in the D worksheet.  It does this by
        // searching for cells that contain the D-worksheet flag indicating the location where chart titles
        // should appear.  Each charttitle found is added to the chartlist.
        // The RefSheet is utilized to contain the chart list.

        /// <summary>
        /// This Class Name
        /// </summary>
        private const string Classname = "Dashboard";
        /// <summary>
        /// Constant assigning the maximum number of charts that can be on a worksheet
        /// </summary>
        private const int MaxCharts = 80;

        /// <summary>
        /// Excel Application object
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application App;
        /// <summary>
        /// Number of columns in the Dashboard worksheet
        /// </summary>
        private int dashColumnCount;
        /// <summary>
        /// Dashboard Worksheet's first row as retrieved into an array for more convenient processing
        /// </summary>
        private string[,] dashRowOne;
        /// <summary>
        /// Dashboard worksheet - as object
        /// </summary>
        private Worksheet shDash;


        /// <summary>
        /// Dashboard Class
        /// </summary>
        /// <param name="a"></param>
        internal Dashboard(Microsoft.Office.Interop.Excel.Application a)
        {
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
            else
            {
                shDash = Common.FpcFindSheet(App, "D");
                if (shDash == null)
                {
                    Common.FpcErrMsg(Classname, "Could not locate Dashboard Worksheet)", -1);
                }
                else
                {
                    // Limit the column count at the column marked with "z"
                    dashColumnCount = shDash.UsedRange.Columns.Count;
                    for (int j = 2; j <= dashColumnCount; j++)
                    {
                        string rowOne = Convert.ToString((object)shDash.Cells[1, j].get_Value(Type.Missing));
                        if (!string.IsNullOrEmpty(rowOne))
                        {
                            if (rowOne.Equals("z", StringComparison.OrdinalIgnoreCase))
                                dashColumnCount = j;
                        }
                    }

                    // local copy of first row
                    dashRowOne = new string[1, dashColumnCount];
                    for (int j = 1; j <= dashColumnCount; j++)
                    {
                        dashRowOne[0, j - 1] = Convert.ToString((object)shDash.Cells[1, j].get_Value(Type.Missing));
                    }
                }
            }
        }

        /// <summary>
        /// Build chart list in RefSheet
        /// </summary>
        internal void BuildChartList()
        {
            int i = 0;
            int j;
            int colCount = 0;
            int chartLeft = 0;
            int chartTop = 0;
            int chartWidth = 0;
            string chartTitle = null;

            // Make sure refsheet is already defined
            RefSheet rs = new RefSheet(App);
            if (!rs.ChartsListIsDefined())
                return;

            // intialization
            App.ScreenUpdating = false;
            rs.ChartsListClear();

            int dashMarker = Common.FpcGetSheetFlagValue(shDash, "D", 0, 0);
            int count = 0;
            string[,] lstTitles = new string[MaxCharts + 1, 1];
            string[,] lstColumn = new string[MaxCharts + 1, 1];
            string[,] lstPosition = new string[MaxCharts + 1, 1];

            if (dashMarker > 0)
            {
                // search each dashboard column for chart titles
                for (i = 1; i <= dashColumnCount; i++)
                {
                    // Pick up the chart title, if present
                    chartTitle = Convert.ToString((object)shDash.Cells[dashMarker, i].get_Value(Type.Missing)).Trim();
                    if (string.IsNullOrEmpty(chartTitle))
                        continue;

                    // Resize if need be (important to create new arrays, of 2 dimensions, because that is
                    // what the ChartsList CustomList wants)
                    if (count > lstTitles.GetUpperBound(0))
                    {
                        string[,] tmpTitles = new string[lstTitles.GetUpperBound(0) + 1, 1];
                        string[,] tmpColumn = new string[lstColumn.GetUpperBound(0) + 1, 1];
                        string[,] tmpPosition = new string[lstPosition.GetUpperBound(0) + 1, 1];
                        for (j = 0; j <= count - 1; j++)
                        {
                            tmpTitles[j, 0] = lstTitles[j, 0];
                            tmpColumn[j, 0] = lstColumn[j, 0];
                            tmpPosition[j, 0] = lstPosition[j, 0];
                        }
                        lstTitles = new string[count + MaxCharts + 1, 1];
                        lstColumn = new string[count + MaxCharts + 1, 1];
                        lstPosition = new string[count + MaxCharts + 1, 1];
                        for (j = 0; j <= count - 1; j++)
                        {
                            lstTitles[j, 0] = tmpTitles[j, 0];
                            lstColumn[j, 0] = tmpColumn[j, 0];
                            lstPosition[j, 0] = tmpPosition[j, 0];
                        }
                    }

                    // add to array
                    lstTitles[count, 0] = chartTitle;
                    lstColumn[count, 0] = string.Format("{0:00}", i);
                    lstPosition[count, 0] = string.Format("{0:0000}", 1);
                    count += 1;
                }
            }
            else
            {
                // We want to be able to categorize charts when the user did not explicitly define columns for charts.
                // First, we determine the boundaries of each worksheet column.
                // Chart title position is defined as being the column enclosing the chart's left boundary.
                int[] ColumnLefts = new int[dashColumnCount];
                for (i = 0; i < dashColumnCount; i++)
                {
                    ColumnLefts[i] = Convert.ToInt32(shDash.Columns[i + 2, Type.Missing].Left);
                }
                int ColumnWidth;
                if (i > 3)
                    ColumnWidth = ColumnLefts[3] - ColumnLefts[2];
                else
                    ColumnWidth  = (int)shDash.Columns.Width;
                int nOutside = 0;
                string output = "";

                // For each chart on the worksheet
                for (int k = 0; k < shDash.ChartObjects().Count; k++)
                {
                    ChartObject chartObject = (ChartObject)shDash.ChartObjects(k+1);
                    bool badData = false;
                    try {
                       chartTitle = chartObject.Chart.ChartTitle.Caption;
                       chartLeft = (int)chartObject.Left;
                       chartTop = (int)chartObject.Top;
                       chartWidth = (int)chartObject.Width;
                    } catch (Exception){
                       badData = true;
                    }
                    if (badData)
                        chartTitle = "";

                    chartTitle = chartTitle.Trim();
                    int lIndex = 9999;
                    if (!string.IsNullOrEmpty(chartTitle) && chartWidth > 0)
                    {
                        for (i = 2; i < ColumnLefts.GetUpperBound(0)+1; i++)
                        {
                            int dRange = Math.Abs(chartLeft - ColumnLefts[i - 2]);
                            if (dRange <= lIndex)
                            {
                                lIndex = dRange;
                                colCount = i;
                            }
                        }
                        i = colCount;
                        if (i <= ColumnLefts.GetUpperBound(0))
                        {
                            // Resize if need be
                            if (count > lstTitles.GetUpperBound(0))
                            {
                                string[,] tmpTitles = new string[lstTitles.GetUpperBound(0) + 1, 1];
                                string[,] tmpColumn = new string[lstColumn.GetUpperBound(0) + 1, 1];
                                string[,] tmpPosition = new string[lstPosition.GetUpperBound(0) + 1, 1];
                                for (j = 0; j < count; j++)
                                {
                                    tmpTitles[j, 0] = lstTitles[j, 0];
                                    tmpColumn[j, 0] = lstColumn[j, 0];
                                    tmpPosition[j, 0] = lstPosition[j, 0];
                                }
                                lstTitles = new string[count + MaxCharts + 1, 1];
                                lstColumn = new string[count + MaxCharts + 1, 1];
                                lstPosition = new string[count + MaxCharts + 1, 1];
                                for (j = 0; j < count; j++)
                                {
                                    lstTitles[j, 0] = tmpTitles[j, 0];
                                    lstColumn[j, 0] = tmpColumn[j, 0];
                                    lstPosition[j, 0] = tmpPosition[j, 0];
                                }
                            }

                            // add to array
                            lstTitles[count, 0] = chartTitle;
                            lstColumn[count, 0] = string.Format("{0:00}", i);
                            lstPosition[count, 0] = string.Format("{0:0000}", chartTop);
                            count += 1;

                            if (chartLeft + chartWidth > ColumnLefts[i - 2] + ColumnWidth)
                            {
                                output = output + chartTitle + "\r\n";
                            }
                        }
                        else
                        {
                            output = output + chartTitle + "\r\n";
                        }
                    }
                    else
                    {
                        nOutside += 1;
                    }
                }
                if (!string.IsNullOrEmpty(output))
                {
                    output = "Following charts are too far outside of column boundaries:\r\n\r\n" + output;
                    MessageBox.Show(output, "WELRERIO Future Perfect warning", MessageBoxButtons.OK);
                }
            }

            // Save to ChartsList
            if (count < 1)
            {
                App.ScreenUpdating = true;
                return;
            }
            rs.ChartsListKeysListLoadColsCol(ref  lstColumn, count);
            rs.ChartsListLoadPosCol(ref lstPosition, count);
            rs.ChartsListLoadTitlesCol(ref lstTitles, count);
            rs.ChartsListSort();

            // clean up and quit
            App.ScreenUpdating = true;
        }

        /// <summary>
        /// Provides a configuration form for the dashboard
        /// </summary>
        internal void DashboardConfigure()
        {
            App.ScreenUpdating = false;
            // Save initial position of displayed worksheet
            Worksheet InitialSheet = (Worksheet)App.ActiveSheet;
            // Get ChartsList from RefSheet
            RefSheet rs = new RefSheet(App);
            if (!rs.ChartsListIsDefined())
            {
                App.ScreenUpdating = true;
                return;
            }
            // Go through list, count number of entries, to see how big of an array to create
            int entries = 0;
            int ectr = 0;
            int maxColumn = 0;
            rs.ChartsListIteratorInit();
            while (rs.ChartsListIteratorIsMore())
            {
                entries = entries + 1;
                rs.ChartsListIteratorNext();
            }
            string[] chartTitle = new string[entries];
            int[] chartColumn = new int[entries];

            // Populate data for chart configuration form
            rs.ChartsListIteratorInit();
            string thisColumn;
            int colNum;
            while (rs.ChartsListIteratorIsMore())
            {
                // Check if column is set
                thisColumn = Convert.ToString(rs.ChartsColumn);
                if (thisColumn.Length > 0)
                {
                    colNum = Convert.ToInt32(thisColumn);
                }
                else
                {
                    colNum = 0;
                }
                // Store
                string tmpTitle = rs.ChartsTitle;
                if (colNum > maxColumn)
                    maxColumn = colNum;
                chartTitle[ectr] = tmpTitle;
                chartColumn[ectr] = colNum;
                ectr += 1;
                // Reset for the next occurrence
                rs.ChartsListIteratorNext();
            }
            // Create the dashboard configuration form
            FrmDashConfigure cs = new FrmDashConfigure(App, shDash, maxColumn);
            // Populate different columns of PP
            int curColumn =  -1;
            int subct = -1;
            string[] tmpString = new string[5];
            ectr = 0;
            while (ectr < entries)
            {
                if (curColumn == chartColumn[ectr])
                {
                    // still in middle of same column, add to tmpString list
                    subct += 1;
                    if (subct > tmpString.GetUpperBound(0))
                        Array.Resize<string>(ref tmpString, subct + 5);
                    {
                        tmpString[subct] = chartTitle[ectr];
                        // Carry on
                    }
                }
                else
                {
                    // column has changed, add information for previous column and start work with next one
                    if (!(subct < 0))
                    {
                        // if this is not the first column added in this run, 
                        // populate (call back routine adds frame and populates checkboxes), 
                        // clear out for next column processing.
                        Array.Resize<string>(ref tmpString, subct + 1);
                        cs.AddColumn(ref curColumn, ref tmpString);
                        tmpString = new string[5];
                        subct = -1;
                    }
                    // start work with next column
                    {
                        curColumn = chartColumn[ectr];
                    }
                    // Add the chart title
                    subct += 1;
                    if (subct > tmpString.GetUpperBound(0))
                        Array.Resize<string>(ref tmpString, subct + 5);
                    {
                        tmpString[subct] = chartTitle[ectr];
                    }
                }
                ectr += 1;
            }

            // This next bit of code writes out the last column
            if (!(subct < 0))
            {
                // Next column
                Array.Resize<string>(ref tmpString, subct + 1);
                cs.AddColumn(ref curColumn, ref tmpString);
            }

            // Display form on top of everything
            cs.StartPosition = FormStartPosition.CenterScreen;
            cs.ShowDialog();

            // When the interactive dialog terminates, move on
            cs.Dispose();
            cs = null;
            if (InitialSheet != null)
                InitialSheet.Activate();

            // clean up and quit
            App.ScreenUpdating = true;
        }

        /// <summary>
        /// Retrieves the current summary chart row configuration for a given Dashboard worksheet column.
        /// This routine will usually be called one worksheet column at a time for display.
        /// </summary>
        /// <param name='col'>
        /// 1-based index column number.
        /// </param>
        /// <param name='config'>
        /// Zero-based boolean array which must be configured to contain at least dashrow_num items;
        /// on return, true for each row shown in the column (index zero ignored).
        /// </param>
        /// 
        internal void RetrieveColumnConfig(int col, ref bool[] config)
        {
            int lb;
            int ub = config.GetUpperBound(0);
            for (lb = 1; lb <= ub; lb++)
            {
                config[lb] = true;
            }
            string cfgStr;
            string workStr;

            // Retrieve the configuration string
            cfgStr = dashRowOne[0, col - 1];

            // Extract the H() (hidden rows) information
            workStr = "";
            if (!string.IsNullOrEmpty(cfgStr))
            {
                var firstIndex = cfgStr.IndexOf("H(", 0, StringComparison.OrdinalIgnoreCase);
                if (firstIndex >= 0)
                {
                    try
                    {
                        workStr = cfgStr.Substring(firstIndex + 2);
                    }
                    catch (Exception)
                    {
                        workStr = "";
                    }
                }
            }

            // Trim to the first index of ")"
            if (!string.IsNullOrEmpty(workStr))
            {
                var firstIndex = workStr.IndexOf(")", 0, StringComparison.OrdinalIgnoreCase);
                if (firstIndex >= 1)
                    workStr = workStr.Remove(firstIndex);
            }

            // Process out any . characters and also break out each item
            while(!string.IsNullOrEmpty(workStr)) {
                var firstIndex = workStr.IndexOf(",", 0, StringComparison.OrdinalIgnoreCase);
                if (firstIndex < 0)
                    firstIndex = workStr.Length;

                string by2 = firstIndex-1 >= 0 ? workStr.Substring(firstIndex - 1, 1) : "0";
                try
                {
                    workStr = workStr.Substring(firstIndex+1);
                }
                catch
                {
                    workStr = "";
                }
                int.TryParse(by2, out firstIndex);

                if (firstIndex > 0 && firstIndex <= ub)
                    config[firstIndex] = false;
            }
        }
        /// <summary>
        /// Stores the current columns configuration of charts to be included in PP
        /// </summary>
        /// <param name='col'>
        /// Worksheet column.
        /// </param>
        /// <param name='config'>
        /// Configuration (zero-based array, block index zero ignored).
        /// </param>
        internal void SaveColumnConfig(int col, bool[] config)
        {
            int lb;
            int ub = config.GetUpperBound(0);
            string mStr;
            string cfgStr;
            string workStr;

            // First format the string that indicates hidden chart summary rows
            // This is done in all circumstances
            // Start with an empty string
            mStr = "";

            // Loop through checkboxes for this column.
            // If a summary row (checkbox) is false, it means that we hide the row.
            // In this case, add its index in the configuration
            for (lb = 1; lb <= ub; lb++)
            {
                if (config[lb] == false)
                {
                    if (!string.IsNullOrEmpty(mStr))
                        mStr += ",";
                    mStr += Convert.ToString(lb);
                }
            }

            // Finalize by wrapping the list in H()
            if (!string.IsNullOrEmpty(mStr))
                mStr = "H(" + mStr + ")";

            // Create a full characteristics string, which is space delimited
            // Pick up from what we already had, but write over H() characterisitic
            // First part is the title. if none, skip this
            cfgStr = dashRowOne[0, col - 1];
            string cfgSavStr = cfgStr;

            // Pick up other fields - in this case the H() fields which we will rewrite
            workStr = "";
            if (!string.IsNullOrEmpty(cfgStr))
            {
                int firstIndex = cfgStr.IndexOf("H(", StringComparison.OrdinalIgnoreCase);
                if (firstIndex >= 0)
                {
                    // Pick up the title
                    try
                    {
                        cfgSavStr = cfgStr.Substring(0, firstIndex - 1).Trim();
                    }
                    catch (Exception)
                    {
                        cfgSavStr = "";
                    }

                    // Search for the characteristics that we need to preserve
                    cfgStr = cfgStr.Substring(firstIndex);
                    if (!string.IsNullOrEmpty(cfgStr))
                    {
                        firstIndex = cfgStr.IndexOf(" ", StringComparison.OrdinalIgnoreCase);
                        if (firstIndex >= 0)
                            workStr = cfgStr.Substring(firstIndex);
                    }
                }
            }

            // reconnect the string
            cfgStr = cfgSavStr + " " + mStr + " " + workStr;
            dashRowOne[0, col - 1] = cfgStr;
        }
        internal void UpdateRowOne()
        {
            // Store back into shDashboard the array of 1 rows dashColumnCount long
            shDash.Range[shDash.Cells[1, 1], shDash.Cells[1, dashColumnCount]].set_Value(Type.Missing, dashRowOne);
        }
        /// <summary>Gets the number of columns in the dashboard worksheet.</summary>
        /// <value>The dashboard column count.</value>
        internal int GetDashboardColumnCount
        {
            get { return dashColumnCount; }
        }
        internal void NormalizeDashboard()
        {
            if (shDash == null)
                return;
            bool[] config = new bool[10];
            for (int i = 2; i <= dashColumnCount; i++)
            {
                string cfgStr = dashRowOne[0, i - 1];
                if (string.IsNullOrEmpty(cfgStr) || cfgStr.Equals("z", StringComparison.OrdinalIgnoreCase))
                    continue;
                RetrieveColumnConfig(i, ref config);
                SaveColumnConfig(i, config);
                dashRowOne[0, i - 1] = string.Join(" ", dashRowOne[0, i - 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            bool wasProtected = Common.FpcUnprotectSheet(shDash);
            UpdateRowOne();
            Common.FpcProtectSheet(shDash, wasProtected);
        }
    }
}
