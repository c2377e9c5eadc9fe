/*
 * Checks the base-case jobs that run through Host against the sample model. It covers freezing the
 * live rows into case 2, putting the spinner settings back from that case, and clearing it, and it
 * checks that an unknown case or a Cancel leaves the sheets as they were loaded. Each test builds
 * a new Host, queues any dialog answers before the call, and then reads cells on the Scenarios and
 * Controls sheets.
 */
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class FreezeTests
    {
        /// <summary>
        /// Reads a cell's raw Value, so a blank cell comes back as null and a number comes back as
        /// a double, which is why the assertions use 150.0 rather than 150.
        /// </summary>
        private static object V(XL.Worksheet s, string a) => s.Range[a].Value;

        [Fact]
        public void FreezeCurrentPutsTheLiveRowsIntoTheCase()
        {
            var h = new Host();
            XL.Worksheet f = h.Sheet("Scenarios"), n = h.Sheet("Controls");
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("freezeCurrent", "Case", 2);
            Assert.Equal(0, h.RC);
            Assert.Contains("Stretch Case", h.Dialogs.All);
            Assert.Equal(150.0, V(f, "O6"));
            Assert.Equal(176.0, V(f, "Q6"));
            // The frozen cell must hold a plain value, not a formula that would go on tracking the
            // live rows.
            Assert.Equal(false, f.Range["Q6"].HasFormula);
            Assert.Equal(5.0, V(n, "P5"));
            // O5 staying empty shows that the freeze wrote the case's own row and not the row
            // above it.
            Assert.Null(V(f, "O5"));
        }

        [Fact]
        public void ResetSpinnersPutsTheCaseSettingsBack()
        {
            var h = new Host();
            var n = h.Sheet("Controls");
            var spinner = n.Shapes.Item("Spinner Growth Rate").ControlFormat;
            // The spinner is first moved off the case value so that the reset has something to
            // undo.
            spinner.Value = 12;
            h.Call("resetSpinners", "Case", 2);
            Assert.Equal(0, h.RC);
            Assert.Equal(8.0, V(n, "P3"));
            Assert.Equal(8, spinner.Value);
            // Q3 is still the formula =P3, so the reset writes P3 and leaves the linked cell's
            // formula in place.
            Assert.Equal("=P3", n.Range["Q3"].Formula);
        }

        [Fact]
        public void ClearBaseEmptiesTheCaseRows()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("clearBase", "Case", 2);
            Assert.Equal(0, h.RC);
            Assert.Null(V(h.Sheet("Scenarios"), "O6"));
            Assert.Null(V(h.Sheet("Controls"), "P5"));
            // P4 keeps its value and B6 keeps the case name, so clearing empties the case's values
            // without touching the neighbouring rows or the label.
            Assert.Equal(4.0, V(h.Sheet("Controls"), "P4"));
            Assert.Equal("Stretch Case", V(h.Sheet("Scenarios"), "B6"));
        }

        [Fact]
        public void NoSuchCaseOrCancelChangesNothing()
        {
            var h = new Host();
            // Case 9 does not exist, and the job reports this without any queued answer.
            h.Call("freezeCurrent", "Case", 9);
            Assert.Contains("There is no base case 9", h.Dialogs.All);
            h.Dialogs.Answer(Dialogs.Click("Cancel"));
            h.Call("clearBase", "Case", 2);
            // These are the sample model's original values, so neither the refused freeze nor the
            // cancelled clear wrote anything.
            Assert.Equal(140.0, V(h.Sheet("Scenarios"), "O6"));
            Assert.Equal(8.0, V(h.Sheet("Controls"), "P5"));
        }
    }
}
