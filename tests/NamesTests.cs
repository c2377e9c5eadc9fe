/*
 * Checks the jobs that manage Excel defined names and the Reference-sheet lists built from them.
 * These cover switching between development and executive views, aligning sheets, checking
 * planning keys, defining names from flagged rows, deleting flagged names, pointing chart series
 * at a name, reading the year and input columns, and sorting the lists. Most tests work on the
 * Operating Costs sheet of the sample model and read the results back through Book.Names or
 * through columns of Reference starting at row 14. The last test calls a name-management class
 * directly, without the dispatcher.
 */
using System.Linq;
using CyreNix;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class NamesTests
    {
        /// <summary>
        /// Reads one column from row from to row to inclusive, as raw values. For example, ("B",
        /// 14, 17) reads B14 to B17, which is four cells.
        /// </summary>
        private static object[] Column(XL.Worksheet ws, string col, int from, int to) =>
            Enumerable.Range(from, to - from + 1).Select(r => (object)ws.get_Range(col + r).Value).ToArray();

        /// <summary>
        /// RefersTo gives the A1 formula with the sheet name quoted and absolute addresses, and the
        /// assertions compare it as text.
        /// </summary>
        private static string RefersTo(Host h, string name) => (string)h.Book.Names.Item(name).RefersTo;

        /// <summary>
        /// Scans the collection instead of calling Item, so a missing name simply gives false.
        /// </summary>
        private static bool Defined(Host h, string name) => h.Book.Names.Cast<XL.Name>().Any(n => n.Name == name);

        [Fact]
        public void DevelopmentModeTogglesExecutiveAndDevelopmentViews()
        {
            var h = new Host();
            var income = h.Sheet("Income");
            var reference = h.Sheet("Reference");
            // The first call switches to the executive view: row 1 and column A are hidden on
            // every worksheet, Help is protected, and Title is made active.
            h.Call("developmentMode");
            Assert.Equal(0, h.RC);
            Assert.All(h.Book.Worksheets.Cast<XL.Worksheet>(), ws => Assert.True(ws.get_Range("A1").EntireRow.Hidden && ws.get_Range("A1").EntireColumn.Hidden));
            Assert.True(income.get_Range("I1").EntireColumn.Hidden);
            Assert.True(h.Sheet("Help").ProtectContents);
            Assert.Equal("alpha_staff", reference.get_Range("D14").Value);
            Assert.Equal("Title", h.App.ActiveSheet.Name);

            // The second call goes back to the development view and rebuilds the names list on
            // Reference from row 14, one row per name.
            h.Call("developmentMode");
            Assert.False(income.get_Range("A1").EntireRow.Hidden);
            Assert.False(income.get_Range("I1").EntireColumn.Hidden);
            Assert.False(h.Sheet("Help").ProtectContents);
            var names = Column(reference, "B", 14, 13 + h.Book.Names.Count);
            // The list is sorted by name ignoring case, and it has exactly Names.Count rows.
            Assert.Equal(h.Book.Names.Cast<XL.Name>().Select(n => n.Name).OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase).Cast<object>(), names);
            // The row of old_total is found from its position in the list. Its C cell has colour
            // index 45, while the next row has -4142, Excel's value for no fill.
            int bad = 14 + System.Array.IndexOf(names, "old_total");
            Assert.Equal(45, reference.get_Range("C" + bad).Interior.ColorIndex);
            Assert.Equal(-4142, reference.get_Range("C" + (bad + 1)).Interior.ColorIndex);
            Assert.Contains("One or more Excel names have errors.", h.Dialogs.All);
        }

        [Fact]
        public void AlignSheetsScrollsAndFreezesAtTheFlaggedCornersAndCollapsesGroups()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            // Yes answers the question about collapsing row groupings, which hides rows 7 and 8 of
            // Operating Costs.
            h.Dialogs.Answer(Dialogs.Click("Yes"));
            h.Call("alignSheets");
            Assert.Contains("Would you like to also collapse all row groupings?", h.Dialogs.All);
            Assert.Equal("Title", h.App.ActiveSheet.Name);
            Assert.True(ws.get_Range("A7:A8").EntireRow.Hidden);
            // Freeze panes and scroll position belong to the window, so the sheet is activated
            // before they are read. Row 3 and column 10 (J) are the expected corner.
            ws.Activate();
            Assert.True(h.App.ActiveWindow.FreezePanes);
            Assert.Equal(3, h.App.ActiveWindow.ScrollRow);
            Assert.Equal(10, h.App.ActiveWindow.ScrollColumn);
        }

        [Fact]
        public void CheckPlanningKeysRewritesTheKeysListAndReportsDiscrepancies()
        {
            var h = new Host();
            var reference = h.Sheet("Reference");
            h.Call("checkPlanningKeys");
            Assert.Equal(0, h.RC);
            // The keys list has one row per key with a blank row after it. Column F gives the rows
            // a key sits on, joined with "; " when a key is found twice.
            Assert.Equal(new object[] { "alpha_staff", "alpha_costs", "beta_savings", "alpha_revenue", null }, Column(reference, "D", 14, 18));
            Assert.Equal(new object[] { "Operating Costs", "Operating Costs", "Operating Costs", "Capital", null }, Column(reference, "E", 14, 18));
            Assert.Equal(new object[] { "4; 8", 5.0, 6.0, 4.0, null }, Column(reference, "F", 14, 18));
            Assert.Equal(new object[] { 8.0, 7.0, 12.0, 6.0, null }, Column(reference, "G", 14, 18));
            // The unused and missing keys, the duplicate rows and the gamma_income row line all
            // appear in the dialog text.
            foreach (var line in new[] { "unused key Operating Costs 6", "missing key Operating Costs 7", "Duplicate keys:",
                "Operating Costs 4; Operating Costs 8", "gamma_income used on row 17" })
                Assert.Contains(line, h.Dialogs.All);
            // The discrepancy is also written beside its key in column H, with a leading space.
            Assert.Equal(" unused key Operating Costs 6", reference.get_Range("H16").Value);
            // The job also runs the resetKeySortButtons macro, which shows up in the application's
            // RunLog.
            Assert.Contains("Sheet8.resetKeySortButtons", h.App.RunLog);
        }

        [Fact]
        public void NameDefNamesTheSelectedRowsAndLabelsTheRowsFlaggedL()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            ws.Activate();
            h.Call("nameDef");
            Assert.Equal(0, h.RC);
            // Each name covers columns J to Z of its row, with the name text taken from column I.
            // Only the salaries row also gets a lbl_ name, on its label cell in column B.
            Assert.Equal("='Operating Costs'!$J$5:$Z$5", RefersTo(h, "op_project_costs"));
            Assert.Equal("='Operating Costs'!$J$6:$Z$6", RefersTo(h, "op_savings"));
            Assert.Equal("='Operating Costs'!$B$4", RefersTo(h, "lbl_op_salaries"));
            Assert.False(Defined(h, "lbl_op_project_costs"));
            Assert.Equal(8.0, ws.get_Range("I5").Font.Size);
        }

        [Fact]
        public void NameDefAsksAgainForEachRowWhenANewNameIsTheRememberedChoice()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            // Both selected rows are given the name already used by row 4, so each row raises the
            // name-conflict form.
            ws.get_Range("I7:I8").Value = "op_salaries";
            ws.get_Range("B7:B8").Select();
            // Builds an answer that picks the second radio button, ticks the first check box and
            // types the new name.
            System.Action<System.Windows.Forms.Form> NewName(string name) => Dialogs.Click("GO", f =>
            {
                Dialogs.Controls(f).OfType<System.Windows.Forms.RadioButton>().ElementAt(1).Checked = true;
                Dialogs.Controls(f).OfType<System.Windows.Forms.CheckBox>().First().Checked = true;
                Dialogs.Controls(f).OfType<System.Windows.Forms.TextBox>().First().Text = name;
            });
            h.Dialogs.Answer(NewName("op_utilities"), NewName("op_part_time"));
            h.Call("nameDef");
            Assert.Equal("='Operating Costs'!$J$7:$Z$7", RefersTo(h, "op_utilities"));
            Assert.Equal("='Operating Costs'!$J$8:$Z$8", RefersTo(h, "op_part_time"));
            // op_salaries still points at row 4, because each row was given its own new name.
            Assert.Equal("='Operating Costs'!$J$4:$Z$4", RefersTo(h, "op_salaries"));
        }

        [Fact]
        public void NameDefAsksWhenANameIsTakenAndRefusesAProtectedSheet()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            // Row 6 takes the name used on row 4. Clicking GO with the default choice moves the
            // name to row 6 and blanks I4.
            ws.get_Range("I6").Value = "op_salaries";
            ws.get_Range("B6").Select();
            h.Dialogs.Answer(Dialogs.Click("GO"));
            h.Call("nameDef");
            Assert.Contains("is already in use elsewhere in the model (in Sheet: Operating Costs, Row: 4)", h.Dialogs.All);
            Assert.Equal("='Operating Costs'!$J$6:$Z$6", RefersTo(h, "op_salaries"));
            Assert.Null(ws.get_Range("I4").Value);
            Assert.Contains("One or more Excel names were deleted.", h.Dialogs.All);

            // Renaming row 6 to staff removes op_salaries entirely rather than leaving it pointing
            // at the row.
            ws.get_Range("I6").Value = "staff";
            h.Dialogs.Answer(Dialogs.Click("GO"));
            h.Call("nameDef");
            Assert.Contains("Existing name: op_salaries", h.Dialogs.All);
            Assert.False(Defined(h, "op_salaries"));
            Assert.Equal("='Operating Costs'!$J$6:$Z$6", RefersTo(h, "staff"));

            // On a protected sheet the job refuses before touching any name, so the count stays
            // unchanged.
            int count = h.Book.Names.Count;
            ws.get_Range("I5").Value = "changed";
            ws.Protect();
            h.Call("nameDef");
            Assert.Contains("This operation requires sheet(s) to be unprotected", h.Dialogs.All);
            Assert.Equal(count, h.Book.Names.Count);
            Assert.False(Defined(h, "changed"));
        }

        [Fact]
        public void NameDefLeavesAnInvalidNameUndefinedAndSaysSo()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            // This name starts with a digit and contains a hyphen, both of which break Excel's
            // rules for names.
            ws.get_Range("I6").Value = "2bad-name";
            ws.get_Range("B6").Select();
            h.Call("nameDef");
            Assert.Contains("One or more of your new names was invalid in format and was not created.", h.Dialogs.All);
            Assert.False(Defined(h, "2bad-name"));
            // The cell holding the rejected name is marked with font colour index 9.
            Assert.Equal(9, ws.get_Range("I6").Font.ColorIndex);
        }

        [Fact]
        public void NameCleanupDeletesTheNamesFlaggedOrangeAfterOk()
        {
            var h = new Host();
            int count = h.Book.Names.Count;
            // Cancel on the confirmation leaves every name in place, and OK then deletes only
            // old_total, lowering the count by one.
            h.Dialogs.Answer(Dialogs.Click("Cancel"));
            h.Call("nameCleanup");
            Assert.True(Defined(h, "old_total"));
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("nameCleanup");
            Assert.Equal(0, h.RC);
            Assert.False(Defined(h, "old_total"));
            Assert.Equal(count - 1, h.Book.Names.Count);
        }

        [Fact]
        public void NameChartSeriesPointsTheSelectedSeriesAtADefinedName()
        {
            var h = new Host();
            var ws = h.Sheet("Operating Costs");
            h.Call("nameChartSeries");
            // With no series selected the job stops at a message.
            Assert.Contains("You must select a data series for this to work", h.Dialogs.All);

            var series = (XL.Series)((XL.ChartObject)ws.ChartObjects(1)).Chart.SeriesCollection(1);
            series.Select();
            // The first name typed is not defined, so a second answer is queued, and that second
            // name is the one applied.
            h.Dialogs.Answer(Dialogs.Type("no_such_name", "GO"), Dialogs.Type("op_salaries", "GO"));
            h.Call("nameChartSeries");
            Assert.Equal(0, h.RC);
            Assert.Contains("The name you entered is not defined.", h.Dialogs.All);
            // The values argument of the SERIES formula now refers to row 4 of Operating Costs.
            Assert.Equal("=SERIES('Operating Costs'!$B$4,'Reference'!$J$3:$Y$3,'Operating Costs'!$J$4:$Y$4,1)", series.Formula);
        }

        [Fact]
        public void GetColumnsGivesTheYearAndInputColumns()
        {
            var h = new Host();
            Assert.Equal(7, h.Call("getColumnsArraySize"));
            // The job returns the column numbers as an int array whose length matches
            // getColumnsArraySize.
            Assert.Equal(new[] { 10, 14, 15, 16, 25, 28, 33 }, h.Call("getColumns"));
            // Deleting PrototypeInputRange drops columns 28 and 33 and leaves five, so those two
            // come from that name.
            h.Book.Names.Item("PrototypeInputRange").Delete();
            Assert.Equal(5, h.Call("getColumnsArraySize"));
            Assert.Equal(new[] { 10, 14, 15, 16, 25 }, h.Call("getColumns"));
        }

        [Fact]
        public void SortsOrderTheKeysAndNamesListsWithTheirRows()
        {
            var h = new Host();
            var reference = h.Sheet("Reference");
            // Key sorts move whole rows, so the values in column G follow their keys.
            h.Call("sortKeysByKey");
            Assert.Equal(new object[] { "alpha_costs", "alpha_revenue", "alpha_staff", "beta_savings", "delta_costs" }, Column(reference, "D", 14, 18));
            Assert.Equal(new object[] { 7.0, 6.0, 8.0, 12.0, 20.0 }, Column(reference, "G", 14, 18));
            h.Call("sortKeysBySheet");
            Assert.Equal(new object[] { "Capital", "Operating Costs" }, Column(reference, "E", 14, 15));
            Assert.Equal(new object[] { "alpha_revenue", "alpha_costs", "alpha_staff", "beta_savings", "delta_costs" }, Column(reference, "D", 14, 18));
            h.Call("sortNamesByName");
            Assert.Equal(new object[] { "old_total", "op_salaries", "PlanningKey", "year_labels" }, Column(reference, "B", 14, 17));
            // Cell colouring moves with its row: old_total, sorted first, keeps colour index 45.
            Assert.Equal(45, reference.get_Range("C14").Interior.ColorIndex);
            h.Call("sortNamesBySheet");
            Assert.Equal(new object[] { "op_salaries", "old_total", "PlanningKey", "year_labels" }, Column(reference, "B", 14, 17));
            Assert.Equal(0, h.RC);
        }

        [Fact]
        public void AMissingListFlagIsReportedByItsOwnName()
        {
            var h = new Host();
            // H1 on Reference holds the flag for the key discrepancy list. Clearing it makes the
            // sort report that flag by its own name and no other.
            h.Sheet("Reference").get_Range("H1").Value = null;
            h.Call("sortNamesByName");
            Assert.Contains("Key discrepancy list flag ('e')", h.Dialogs.All);
            Assert.DoesNotContain("Names list flag", h.Dialogs.All);
            Assert.DoesNotContain("menu list flag", h.Dialogs.All);
        }

        [Fact]
        public void FindNameThroughTheRobotScriptClass()
        {
            var h = new Host();
            // The class is used through its interface, and findName takes all its arguments by
            // ref.
            _clsNameManagement nm = new clsNameManagement();
            XL.Worksheet ws = h.Sheet("Operating Costs");
            string prefix = "op_";
            int row = 4;
            // Before nameDef has run, row 4 has an op_ name and row 5 has none, so the second
            // lookup returns false.
            Assert.True(nm.findName(ref ws, ref prefix, ref row));
            row = 5;
            Assert.False(nm.findName(ref ws, ref prefix, ref row));
        }
    }
}
