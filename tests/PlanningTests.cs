// Planning spinners, executive summary, budget and ratios jobs (JOBS.md 8, 23, 24, 35) on the sample model.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class PlanningTests
    {
        /// <summary>
        /// Reads Formula rather than Value, so constants come back as strings such as "100" and
        /// empty cells as "". That is why the expected arrays hold strings, except where a cell is
        /// read with Value, as C9 is.
        /// </summary>
        static object F(XL.Worksheet s, string a) => s.Range[a].Formula;

        /// <summary>Picks a folder in the code's FolderBrowserDialog (Mono's dialog form keeps the dialog in "owner")</summary>
        static Action<Form> PickFolder(string dir) => Dialogs.Click("OK", f =>
            ((FolderBrowserDialog)f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).SelectedPath = dir);

        /// <summary>A click on the spinner: its linked cell takes the value (null: as the model holds it), then the macro runs</summary>
        static Host Spin(string spinner, int? value, Host h = null)
        {
            // A Host is created only when none is passed, so chained Spin calls in one test all
            // act on the same workbook.
            h = h ?? new Host();
            var p = h.Sheet("Planning");
            p.Activate();
            if (value != null) p.Shapes.Item(spinner).ControlFormat.Value = value.Value;
            // The macro is told which spinner fired through App.Caller. A name it does not know
            // leads to the error message checked in SpinnerUnknownCallerGivesItsMessage.
            h.App.Caller = spinner;
            h.Call("spinnerChange");
            // RC must be 0 after every Spin, including the runs that end in a message box (no
            // inflation row, unknown caller).
            Assert.Equal(0, h.RC);
            return h;
        }

        [Fact]
        public void SpinnerUpShiftsTheProjectRight()
        {
            // One click of Spinner 1 at its held value moves row 6 one column right: P6 empties
            // and 100 appears in Q6. Row 7 reads 51.5 and 61.8 where the down test reads 50 and
            // 60, which is 1.03 times each. C9 is read with Value, so it compares as the double
            // 2.0.
            var h = Spin("Spinner 1", null);
            var p = h.Sheet("Planning");
            Assert.Equal(new object[] { "", "100", "400", "", "51.5", "61.8", "2", 2.0 },
                new[] { F(p, "P6"), F(p, "Q6"), F(p, "T6"), F(p, "P7"), F(p, "Q7"), F(p, "R7"), F(p, "P8"), p.Range["C9"].Value });
        }

        [Fact]
        public void SpinnerDownShiftsBackAndCurrentYearRowsStartAtO()
        {
            // Spinning up and then back to 1 restores P6 to 100 and P7/Q7 to 50 and 60. The 1.03
            // change from the up move does not remain.
            var h = Spin("Spinner 1", null);
            Spin("Spinner 1", 1, h);
            Spin("Spinner 2", 2, h);
            var p = h.Sheet("Planning");
            Assert.Equal(new object[] { "100", "400", "", "50", "60", "", "10", "", "5", "6" },
                new[] { F(p, "P6"), F(p, "S6"), F(p, "T6"), F(p, "P7"), F(p, "Q7"), F(p, "P12"), F(p, "S12"), F(p, "O13"), F(p, "P13"), F(p, "Q13") });
        }

        [Fact]
        public void SpinnerUpAndBackDownLeavesNoSavedValuesBehind()
        {
            var h = new Host();
            var p = h.Sheet("Planning");
            // c = 16 gives P6 = 100 and c = 25 gives Y6 = 1000, so every future year holds a
            // distinct value.
            for (int c = 16; c <= 25; c++) p.Cells[6, c].Value = (c - 15) * 100.0;      // P6:Y6, every future year
            // At 10 the last value, 1000, lands in AQ6, beyond Y. Going back to 1 must return it
            // to Y6 and leave AI6 to AR6 empty.
            Spin("Spinner 1", 10, h);
            Assert.Equal("1000", F(p, "AQ6"));
            Spin("Spinner 1", 1, h);
            Assert.Equal(new object[] { "100", "1000" }, new[] { F(p, "P6"), F(p, "Y6") });
            Assert.All(new[] { "AI6", "AM6", "AP6", "AQ6", "AR6" }, a => Assert.Equal("", F(p, a)));
        }

        [Fact]
        public void SpinnerWithoutAnInflationRowSaysSoAndPutsExcelBack()
        {
            var h = new Host();
            // Clearing D3 is what leaves no row flagged. After the message, screen updating and
            // automatic calculation must be back on.
            h.Sheet("Planning").Range["D3"].Value = null;
            Spin("Spinner 1", null, h);
            Assert.Contains("No row is flagged on Planning Sheet as holding inflation values", h.Dialogs.All);
            Assert.True(h.App.ScreenUpdating);
            Assert.Equal(XL.XlCalculation.xlCalculationAutomatic, h.App.Calculation);
        }

        [Fact]
        public void SpinnerTracksAProjectOfAQuotedSheetWithItsTypeInTheLastColumn()
        {
            var h = new Host();
            var p = h.Sheet("Planning");
            // A sheet name with a space makes the macro write a quoted reference, as checked on
            // B12.
            p.Name = "Planning Sheet";
            foreach (var r in new[] { 1, 5, 11, 16 })
            {
                // Rows 1, 5, 11 and 16 are moved, so the macro must find the key in AJ instead of
                // AG.
                p.Range["AJ" + r].Value = p.Range["AG" + r].Value;                    // the Type key "i" in the last column
                p.Range["AG" + r].Value = null;
            }
            p.Activate();
            // Called directly rather than through Spin, so the control keeps its value and RC is
            // not checked.
            h.App.Caller = "Spinner 2";
            h.Call("spinnerChange");
            Assert.Equal("='Planning Sheet'!B11", F(h.Sheet("Executive Summary"), "B12"));
        }

        [Fact]
        public void SpinnerFromZeroTracksTheProjectAndBackUntracksIt()
        {
            var h = Spin("Spinner 2", null);
            var w = h.Sheet("Executive Summary");
            Assert.Equal("=Planning!B11", F(w, "B12"));
            Assert.Equal("10", F(h.Sheet("Planning"), "P12"));
            // Setting Spinner 2 to 0 untracks the project. The list compacts, so B11 now points at
            // B16 and B12 is empty.
            Spin("Spinner 2", 0, h);
            Assert.Equal(new object[] { "=Planning!B16", "" }, new[] { F(w, "B11"), F(w, "B12") });
        }

        [Fact]
        public void SpinnerUnknownCallerGivesItsMessage()
        {
            var h = Spin("Spinner 9", null);
            Assert.Contains("There was a problem performing this request in 'Planning'", h.Dialogs.All);
            // P6 still reads 100, so an unknown caller moves nothing.
            Assert.Equal("100", F(h.Sheet("Planning"), "P6"));
        }

        [Fact]
        public void RefreshInitiativesRefillsTheLiveAreas()
        {
            var h = new Host();
            h.Call("executiveSummaryRefreshInitiatives");
            var w = h.Sheet("Executive Summary");
            Assert.Equal(0, h.RC);
            Assert.Equal(new object[] { "=Planning!B11", "", "Capital projects", "=Planning!B5", "=Planning!AA5", "=Planning!AE5", "" },
                new[] { F(w, "B11"), F(w, "B12"), F(w, "B15"), F(w, "B16"), F(w, "C16"), F(w, "G16"), F(w, "B17") });
            // The live-area names must cover exactly B11:G14 and B16:G19 after the refresh.
            Assert.Equal("='Executive Summary'!$B$11:$G$14", h.Book.Names.Item("ExecutiveSummaryLiveOperatingInitiatives").RefersTo);
            Assert.Equal("='Executive Summary'!$B$16:$G$19", h.Book.Names.Item("ExecutiveSummaryLiveCapitalProjects").RefersTo);
        }

        [Fact]
        public void PrintPDFWritesTheReportInThePickedFolder()
        {
            var h = new Host();
            var w = h.Sheet("Executive Summary");
            w.Activate();
            // A Guid-named temporary folder keeps each run's PDF apart. It is deleted only when
            // every assertion before the delete passes.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            h.Dialogs.Answer(PickFolder(dir));
            h.Call("executiveSummaryPrintPDF");
            // The expected file name is today's date as yyyy-MM-dd in brackets, followed by the
            // report title.
            var file = Path.Combine(dir, "[" + DateTime.Today.ToString("yyyy-MM-dd") + "] Executive Summary Report.pdf");
            // Searches the PDF's raw text for the project name.
            Assert.Contains("Project Alpha", File.ReadAllText(file));
            Assert.Equal(XL.XlPageOrientation.xlLandscape, w.PageSetup.Orientation);
            Assert.Equal("$B$4:$J$7,$B$9:$J$22,$B$26:$J$39,$B$43:$J$56", w.PageSetup.PrintArea);
            Assert.Equal("='Executive Summary'!$B$10:$J$21", h.Book.Names.Item("ExecutiveSummaryLiveInitiativesAssumptions").RefersTo);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PrintPDFToAMissingFolderSaysSo()
        {
            var h = new Host();
            var w = h.Sheet("Executive Summary");
            w.Activate();
            h.Dialogs.Answer(PickFolder("/no/such/folder"));
            h.Call("executiveSummaryPrintPDF");
            Assert.Contains("The selected folder does not appear to exist", h.Dialogs.All);
            // Orientation stays portrait, where the successful run ends landscape.
            Assert.Equal(XL.XlPageOrientation.xlPortrait, w.PageSetup.Orientation);
        }

        [Fact]
        public void ActiveSheetQueriesAnswerForWAndB()
        {
            var h = new Host();
            // Call returns the macro's result as object, so it is compared with boxed booleans.
            Assert.Equal(new object[] { false, false }, new[] { h.Call("isExecutiveSummaryActiveSheet"), h.Call("isBudActiveSheet") });
            h.Sheet("Executive Summary").Activate();
            Assert.Equal(true, h.Call("isExecutiveSummaryActiveSheet"));
            h.Sheet("Budget").Activate();
            Assert.Equal(true, h.Call("isBudActiveSheet"));
        }

        [Fact]
        public void BudToggleShowsTheVarianceColumnsAndBack()
        {
            var h = new Host();
            var b = h.Sheet("Budget");
            b.Activate();
            h.Call("budToggle");
            Assert.Equal(new object[] { false, false, true, true, false, 6 },
                new object[] { b.Columns["F"].Hidden, b.Columns["H"].Hidden, b.Columns["I"].Hidden, b.Columns["Z"].Hidden, b.Columns["AA"].Hidden, h.App.ActiveWindow.ScrollColumn });
            h.Call("budToggle");
            Assert.Equal(new object[] { true, false, 13 }, new object[] { b.Columns["H"].Hidden, b.Columns["I"].Hidden, h.App.ActiveWindow.ScrollColumn });
        }

        [Fact]
        public void BudInitFillsTheMarkedRows()
        {
            var h = new Host();
            var b = h.Sheet("Budget");
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("budInit");
            // Row 4 gets a value, a link to O4 and the difference F4-G4. Row 5 gets 800, and row 6
            // is left empty.
            Assert.Equal(new object[] { "1200", "=O4", "=F4-G4", "800", "" }, new[] { F(b, "F4"), F(b, "G4"), F(b, "H4"), F(b, "F5"), F(b, "F6") });
        }

        [Fact]
        public void RatiosCompDataSetCopiesTheComparisonRows()
        {
            var h = new Host();
            h.Call("ratiosCompDataSet");
            var r = h.Sheet("Ratios");
            // With no dialog answers given, the macro reports one comparison range. Rows 6 and 8
            // then hold the copied figures from J to O.
            Assert.Contains("Ratios Sheet has been updated with 1 comparison data ranges.", h.Dialogs.All);
            Assert.Equal(new object[] { "1.2", "1.25", "1.25", "1.25", "1.4", "1.45", "0.5", "0.5", "0.52", "0.45" },
                new[] { F(r, "J6"), F(r, "K6"), F(r, "L6"), F(r, "M6"), F(r, "N6"), F(r, "O6"), F(r, "J8"), F(r, "K8"), F(r, "L8"), F(r, "O8") });
        }
    }
}
