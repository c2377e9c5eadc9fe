using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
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
                    // Assigning j to dashColumnCount also ends the loop, because the bound is read
                    // again on each pass. So the first "z" found from column B onward sets the
                    // last column, and column A is never checked.
                    for (int j = 2; j <= dashColumnCount; j++)
                    {
                        // An empty cell converts to an empty string.
                        string rowOne = Convert.ToString((object)shDash.Cells[1, j].get_Value(Type.Missing));
                        if (!string.IsNullOrEmpty(rowOne))
                        {
                            if (rowOne.Equals("z", StringComparison.OrdinalIgnoreCase))
                                dashColumnCount = j;
                        }
                    }

                    // local copy of first row
                    dashRowOne = new string[1, dashColumnCount];
                    // Kept as a 1 by N array so UpdateRowOne can write the whole row back in one
                    // call. Column j is stored at index j - 1.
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
            int nearestColumn = 0;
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
            // There is room for MaxCharts + 1 titles (indices 0 to 80). Each array is
            // single-column 2D because that is the shape the ChartsList loaders take.
            string[,] lstTitles = new string[MaxCharts + 1, 1];
            string[,] lstColumn = new string[MaxCharts + 1, 1];
            string[,] lstPosition = new string[MaxCharts + 1, 1];

            // A positive marker row means titles are read from that row of each column. Otherwise
            // the charts themselves are placed by their left edge.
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
                        // Grows by MaxCharts each time it fills, e.g. from 81 to 162 entries.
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
                    // The two-digit column and four-digit position keep text order equal to number
                    // order for values up to 99 and 9999, e.g. "07" before "12".
                    lstColumn[count, 0] = string.Format("{0:00}", i);
                    // With explicit title cells every chart gets the same position, 0001.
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
                // Index 0 holds column B, so each entry sits two places below its worksheet column
                // number.
                for (i = 0; i < dashColumnCount; i++)
                {
                    ColumnLefts[i] = Convert.ToInt32(shDash.Columns[i + 2, Type.Missing].Left);
                }
                int ColumnWidth;
                // After the loop i equals dashColumnCount, so this needs at least four columns and
                // takes the left of column E minus the left of column D.
                if (i > 3)
                    ColumnWidth = ColumnLefts[3] - ColumnLefts[2];
                else
                    ColumnWidth  = (int)shDash.Columns.Width;
                int nOutside = 0;
                string output = "";

                // For each chart on the worksheet
                for (int k = 0; k < shDash.ChartObjects().Count; k++)
                {
                    // ChartObjects is 1-based.
                    ChartObject chartObject = (ChartObject)shDash.ChartObjects(k+1);
                    bool badData = false;
                    // Reading the title of a chart that has none throws. Such a chart is then
                    // treated as untitled and counted as outside instead of stopping the build.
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
                    int minDistance = 9999;
                    if (!string.IsNullOrEmpty(chartTitle) && chartWidth > 0)
                    {
                        // ColumnLefts[i - 2] is the left edge of worksheet column i, so i is the
                        // column number. The last used column is never a candidate.
                        for (i = 2; i < ColumnLefts.GetUpperBound(0)+1; i++)
                        {
                            int distance = Math.Abs(chartLeft - ColumnLefts[i - 2]);
                            // Using <= means a tie goes to the later column.
                            if (distance <= minDistance)
                            {
                                minDistance = distance;
                                nearestColumn = i;
                            }
                        }
                        i = nearestColumn;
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
                            // Charts carry their top as position, e.g. a top of 125 gives "0125".
                            lstPosition[count, 0] = string.Format("{0:0000}", chartTop);
                            count += 1;

                            // The right-edge check uses one width for every column. For example, a
                            // column starting at 200 with width 64 and a chart at 198 with width
                            // 100 gives an edge of 298, past 264, so the chart is still listed but
                            // also reported.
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
                // The list was cleared above, so with no charts found it stays empty.
                App.ScreenUpdating = true;
                return;
            }
            rs.ChartsListLoadColsCol(ref  lstColumn, count);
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
            // Entries are counted first so the arrays can be sized exactly before the second pass.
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
                // An empty column reads as 0.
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
            // A curColumn and subct of -1 mean no group is open yet.
            int subct = -1;
            string[] tmpString = new string[5];
            ectr = 0;
            while (ectr < entries)
            {
                // Only consecutive entries with the same column are grouped. Entries for one
                // column that are separated by another column produce two AddColumn calls for it.
                if (curColumn == chartColumn[ectr])
                {
                    // still in middle of same column, add to tmpString list
                    subct += 1;
                    // The braces below are not part of this if; only the resize depends on it, and
                    // the title is always stored. The array grows by five slots when full.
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
                        // Trimmed to subct + 1 so the form receives exactly the titles of this
                        // group.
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
                // The last group has no following column change to flush it, so it is added here.
                // With no entries nothing is added.
                cs.AddColumn(ref curColumn, ref tmpString);
            }

            // Display form on top of everything
            cs.StartPosition = FormStartPosition.CenterScreen;
            cs.ShowDialog();

            // When the interactive dialog terminates, move on
            cs.Dispose();
            cs = null;
            // Returns the user to the sheet that was active on entry.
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
            // Every row from 1 to ub starts as shown, so a reused array carries nothing over from
            // the previous column. Index 0 is left unchanged.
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
                // A ")" at index 0 is left in place; it is read as no row below.
                if (firstIndex >= 1)
                    workStr = workStr.Remove(firstIndex);
            }

            // Process out any . characters and also break out each item
            while(!string.IsNullOrEmpty(workStr)) {
                var firstIndex = workStr.IndexOf(",", 0, StringComparison.OrdinalIgnoreCase);
                if (firstIndex < 0)
                    firstIndex = workStr.Length;

                // Only the one character just before each comma, or before the end, is read as the
                // row number, so each item must be a single digit. For example "H(2,5)" hides rows
                // 2 and 5.
                string digit = firstIndex-1 >= 0 ? workStr.Substring(firstIndex - 1, 1) : "0";
                try
                {
                    // On the last item the start is one past the end, which throws and is caught
                    // to end the loop.
                    workStr = workStr.Substring(firstIndex+1);
                }
                catch
                {
                    workStr = "";
                }
                // A non-digit, such as the ")" left by an empty "H()", parses to 0 and is ignored
                // below.
                int.TryParse(digit, out firstIndex);

                // Row numbers of 0 or beyond ub are ignored.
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
                // Only hidden rows are written, so a column with every row shown gets no H() part
                // at all.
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
                        // Drops the character just before "H(" (the separating space) from the
                        // title. When "H(" starts the string the length is -1, which throws and
                        // leaves no title.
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
                        // Everything from the first space after "H(" is kept as the trailing
                        // characteristics, so an H() list must contain no spaces.
                        firstIndex = cfgStr.IndexOf(" ", StringComparison.OrdinalIgnoreCase);
                        if (firstIndex >= 0)
                            workStr = cfgStr.Substring(firstIndex);
                    }
                }
            }

            // reconnect the string
            cfgStr = cfgSavStr + " " + mStr + " " + workStr;
            // The pieces are always joined with two spaces, so an empty part leaves extra spaces.
            // For example "Sales H(2) Q" with only row 5 hidden gives "Sales H(5)  Q". Only the
            // cached row changes; UpdateRowOne writes it to the sheet.
            dashRowOne[0, col - 1] = cfgStr;
        }
        /// <summary>
        /// The array is 1 by dashColumnCount, matching the range from A1 to the last dashboard
        /// column.
        /// </summary>
        internal void UpdateRowOne()
        {
            // Store back into shDashboard the array of 1 rows dashColumnCount long
            shDash.Range[shDash.Cells[1, 1], shDash.Cells[1, dashColumnCount]].set_Value(Type.Missing, dashRowOne);
        }
        /// <summary>Gets the number of columns in the dashboard worksheet.</summary>
        /// <value>The dashboard column count.</value>
        internal int DashboardColumnCount
        {
            get { return dashColumnCount; }
        }
        internal void NormalizeDashboard()
        {
            if (shDash == null)
                return;
            // Ten entries give rows 1 to 9, which matches the single-digit row numbers that
            // RetrieveColumnConfig reads.
            bool[] config = new bool[10];
            for (int i = 2; i <= dashColumnCount; i++)
            {
                string cfgStr = dashRowOne[0, i - 1];
                if (string.IsNullOrEmpty(cfgStr) || cfgStr.Equals("z", StringComparison.OrdinalIgnoreCase))
                    continue;
                RetrieveColumnConfig(i, ref config);
                SaveColumnConfig(i, config);
                // Collapses the runs of spaces left by SaveColumnConfig, turning "Sales H(5)  Q"
                // into "Sales H(5) Q".
                dashRowOne[0, i - 1] = string.Join(" ", dashRowOne[0, i - 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            // The row is written between unprotect and protect, and the sheet's earlier protection
            // state is restored.
            bool wasProtected = Common.FpcUnprotectSheet(shDash);
            UpdateRowOne();
            Common.FpcProtectSheet(shDash, wasProtected);
        }
    }
}
