/*
 * Runs the year-end macros on the sample model and checks cells, formulas, borders, comments and
 * defined names. Each test builds a fresh Host, gives Dialogs.Answer the dialog responses in the
 * order the macro asks, calls the macro by name through Call, and reads the workbook back. Several
 * tests check the refusal paths (Cancel, a deleted name, input that is not a whole number), where
 * nothing may change and screen updating must be back on.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class YearEndTests
    {
        /// <summary>
        /// Reads Value, so numbers return as doubles and empty cells as null, unlike the formula
        /// strings checked elsewhere.
        /// </summary>
        private static object V(XL.Worksheet s, string a) => s.get_Range(a).Value;

        [Fact]
        public void SaveCurrentYearInsertsItAtTheKColumnOrMarker()
        {
            var h = new Host();
            // OK first, then the typed text "Year-end 2025" with GO. The text ends up as the
            // comment on AB2.
            h.Dialogs.Answer(Dialogs.Click("OK"), Dialogs.Type("Year-end 2025", "GO"));
            h.Call("saveCurrentYear");
            Assert.Equal(0, h.RC);
            XL.Worksheet inc = h.Sheet("Income"), debt = h.Sheet("Debt");
            Assert.Equal(150.0, V(inc, "AB4"));
            // LineStyle 1 is xlContinuous, so the inserted column starts with a solid left edge.
            Assert.Equal(1, (int)inc.get_Range("AB4").Borders[XL.XlBordersIndex.xlEdgeLeft].LineStyle);
            Assert.Equal(30.0, V(inc, "AB6"));
            Assert.False((bool)inc.get_Range("AB6").HasFormula);
            Assert.Equal("Year-end 2025", inc.get_Range("AB2").Comment.Text());
            // The marker moves one column right: AC1 holds a bold "k" and the name marker now
            // refers to Income!$AC$2.
            Assert.Equal("k", V(inc, "AC1"));
            Assert.True((bool)inc.get_Range("AC1").Font.Bold);
            Assert.Equal("=Income!$AC$2", h.Book.Names.Item("marker").RefersTo);
            Assert.Equal(750.0, V(debt, "AB4"));
        }

        [Fact]
        public void SaveLastYearWithoutCommentAndCancelChangesNothing()
        {
            var h = new Host();
            // Cancel at the first dialog leaves AB2 as "marker". OK then Cancel at the second also
            // leaves it and restores screen updating. OK then GO with no text saves 140 and adds
            // no comment.
            h.Dialogs.Answer(Dialogs.Click("Cancel"));
            h.Call("saveLastYear");
            Assert.Equal("marker", V(h.Sheet("Income"), "AB2"));
            h.Dialogs.Answer(Dialogs.Click("OK"), Dialogs.Click("Cancel"));
            h.Call("saveLastYear");
            Assert.True(h.App.ScreenUpdating);
            Assert.Equal("marker", V(h.Sheet("Income"), "AB2"));
            h.Dialogs.Answer(Dialogs.Click("OK"), Dialogs.Click("GO"));
            h.Call("saveLastYear");
            Assert.Equal(140.0, V(h.Sheet("Income"), "AB4"));
            Assert.Null(h.Sheet("Income").get_Range("AB2").Comment);
        }

        [Fact]
        public void SaveHistoryYearSavesThePickedYear()
        {
            var h = new Host();
            // The handler selects index 1 in the first ListBox before GO. The confirmation must
            // then name 2021, column K, and save 110 on Income and 950 on Debt.
            h.Dialogs.Answer(Dialogs.Click("GO", f => Dialogs.Controls(f).OfType<ListBox>().First().SelectedIndex = 1),
                Dialogs.Click("OK"), Dialogs.Click("GO"));
            h.Call("saveHistoryYear");
            Assert.Contains("save the 2021 (column K) at the marker", h.Dialogs.All);
            Assert.Equal(110.0, V(h.Sheet("Income"), "AB4"));
            Assert.Equal(950.0, V(h.Sheet("Debt"), "AB4"));

            // With planning_fiscal_year deleted and no answers queued, the call ends in a message
            // naming the module. Screen updating must still be restored.
            h.Book.Names.Item("planning_fiscal_year").Delete();
            h.Call("saveHistoryYear");
            Assert.Contains("Module: YearEnd", h.Dialogs.All);
            Assert.True(h.App.ScreenUpdating);
        }

        [Fact]
        public void ShiftHistoryDropsTheOldestYear()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("shiftHistory");
            var inc = h.Sheet("Income");
            // J to M take the next year's values, N keeps 140 and O keeps 150. J7 is emptied, and
            // K7 now compares K4 with J4.
            Assert.Equal(new object[] { 110.0, 120.0, 130.0, 140.0, 140.0, 150.0 }, new[] { "J4", "K4", "L4", "M4", "N4", "O4" }.Select(a => V(inc, a)));
            Assert.Null(V(inc, "J7"));
            Assert.Equal("=K4/J4-1", inc.get_Range("K7").Formula);
        }

        [Fact]
        public void CopyCurrentYearFillsUnfilledLastHistoryCells()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("copyCurrentYear");
            Assert.Equal(150.0, V(h.Sheet("Income"), "N4"));
            // Row 6 of the filled column refers to its own row 4.
            Assert.Equal("=N4*0.2", h.Sheet("Income").get_Range("N6").Formula);
            Assert.Equal(750.0, V(h.Sheet("Debt"), "N4"));
        }

        [Fact]
        public void StartNewYearRollsTheModel()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("Proceed", f =>
            {
                // Checks the radio buttons named _optCurYear_3 and _optSpinner_1 before Proceed.
                foreach (var r in Dialogs.Controls(f).OfType<RadioButton>().Where(r => r.Name == "_optCurYear_3" || r.Name == "_optSpinner_1")) r.Checked = true;
            }));
            h.Call("startNewYear");
            Assert.Equal(0, h.RC);
            XL.Worksheet inc = h.Sheet("Income"), debt = h.Sheet("Debt"), re = h.Sheet("Reference");
            Assert.Equal(2026.0, V(re, "C4"));
            Assert.Equal(1.0, V(re, "C10"));
            Assert.Equal(new object[] { 100.0, 140.0, 150.0, 160.0, 160.0 }, new[] { "J4", "N4", "O4", "P4", "Q4" }.Select(a => V(inc, a)));
            // Debt shifts left: O4 and P4 take 750 and 700, Y4 ends at 250 and Z4 is emptied.
            Assert.Equal(new object[] { 750.0, 700.0, 250.0, null }, new[] { "O4", "P4", "Y4", "Z4" }.Select(a => V(debt, a)));
            Assert.Null(V(inc, "AD1"));
            XL.Worksheet n = h.Sheet("Controls"), plan = h.Sheet("Planning");
            // On Controls, rows 7 and 8 end at X and Q, with Y emptied in both.
            Assert.Equal(new object[] { 4.0, 11.0, null, 3.0, null }, new[] { "Q7", "X7", "Y7", "Q8", "Y8" }.Select(a => V(n, a)));
            Assert.Equal(new object[] { 2.0, 1.0, 0.0 }, new[] { "C5", "C11", "C16" }.Select(a => V(plan, a)));
            Assert.Equal("s", V(plan, "AJ1"));
        }

        [Fact]
        public void StartNewYearWithoutCurrentFiscalYearChangesNothing()
        {
            var h = new Host();
            h.Book.Names.Item("current_fiscal_yr").Delete();
            h.Dialogs.Answer(Dialogs.Click("Proceed"), Dialogs.Click("OK"));
            h.Call("startNewYear");
            // With current_fiscal_yr deleted, the macro reports it and leaves Income J4 and
            // Reference C10 unchanged.
            Assert.Contains("lost the definition of the range name current_fiscal_yr", h.Dialogs.All);
            Assert.Equal(100.0, V(h.Sheet("Income"), "J4"));
            Assert.Equal(6.0, V(h.Sheet("Reference"), "C10"));
        }

        [Fact]
        public void InsertBlankHistoryColumnWidensSpanningNames()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("insertBlankHistoryColumn");
            Assert.Null(V(h.Sheet("Income"), "J4"));
            Assert.Equal(100.0, V(h.Sheet("Income"), "K4"));
            Assert.Equal(1000.0, V(h.Sheet("Debt"), "K4"));
            // A blank column at J moves each old value to K and widens revenue_history to I:P.
            Assert.Equal("=Income!$I$4:$P$4", h.Book.Names.Item("revenue_history").RefersTo);
        }

        [Fact]
        public void ExtendFutureYearsAsksForAWholeNumber()
        {
            var h = new Host();
            // "two" and "-1" are refused, "2" is accepted and a final OK confirms. The future span
            // then grows: C5 reads 18 and PrototypeFutureRange covers O:AB.
            h.Dialogs.Answer(Dialogs.Type("two", "OK"), Dialogs.Type("-1", "OK"), Dialogs.Type("2", "OK"), Dialogs.Click("OK"));
            h.Call("extendFutureYears");
            Assert.Contains("Please enter a valid integer", h.Dialogs.All);
            Assert.Equal(18.0, V(h.Sheet("Reference"), "C5"));
            Assert.Equal("=Reference!$O:$AB", h.Book.Names.Item("PrototypeFutureRange").RefersTo);
            var inc = h.Sheet("Income");
            Assert.Equal("=AA4*0.2", inc.get_Range("AA6").Formula);
            // AA9 must be an array formula summing R4:AA4.
            Assert.True((bool)inc.get_Range("AA9").HasArray);
            Assert.Equal("=SUM(R4:AA4)", inc.get_Range("AA9").Formula);
        }
    }
}
