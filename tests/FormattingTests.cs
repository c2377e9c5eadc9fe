/*
 * Runs the formatting and formula-editing entry points against the Inputs, Outputs and Dashboard
 * sheets of a default Host, usually selecting a range first. The cycle tests call leftFormat,
 * rightFormat, the selection steppers or selAllFontFormat repeatedly and record a state string
 * after each call, so every expected array lists the states in the order the cycle visits them.
 * Other tests cover pasting formulas into a multi-area selection, turning constants into formulas,
 * rewriting legacy functions with a log workbook, replacing form spinners with ActiveX spin
 * buttons, and resetting cell locks.
 */
using System.Linq;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class FormattingTests
    {
        private static XL.Range Sel(Host h) => (XL.Range)h.App.Selection;
        /// <summary>
        /// A relative address without $ signs, so a multi-area selection reads as "J7:K7,J10:K10".
        /// </summary>
        private static string SelAddress(Host h) => Sel(h).get_Address(false, false);
        /// <summary>
        /// The ColorIndex of one border of the range, so each edge can be compared as a number.
        /// </summary>
        private static object Edge(XL.Range r, XL.XlBordersIndex i) => r.Borders[i].ColorIndex;

        [Fact]
        public void PasteFormulaShiftsTheCopiedFormulasAndKeepsTheFormats()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            // J6:K6 is copied and a two-area selection is made. pasteFormula must paste relative
            // formulas into each area (J7 reads =J5-J6, K10 reads =K8-K9) and leave the selection
            // as it was.
            ws.get_Range("J6:K6").Copy();
            ws.get_Range("J7:K7,J10:K10").Select();
            h.Call("pasteFormula");
            Assert.Equal(0, h.RC);
            Assert.Equal("=J5-J6", ws.get_Range("J7").Formula);
            Assert.Equal("=K8-K9", ws.get_Range("K10").Formula);
            // Colour index 52 on the second area shows that formats are pasted along with the
            // formulas.
            Assert.Equal(52, ws.get_Range("J10:K10").Interior.ColorIndex);
            Assert.Equal("J7:K7,J10:K10", SelAddress(h));

            // With copy mode cleared there is nothing to paste, and pasteFormula must say so.
            h.App.CutCopyMode = false;
            h.Call("pasteFormula");
            Assert.Contains("You need to do a COPY before you can PASTE.", h.Dialogs.All);
        }

        [Fact]
        public void LeftFormatWalksItsCycleRoundToNone()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            var block = ws.get_Range("J10:O10");
            block.Select();
            // Each entry records interior colour index, interior colour, left-edge and
            // inside-vertical border colour indexes, and Locked. Six calls produce six distinct
            // states, the last bringing colour index 52 with no borders.
            var seen = Enumerable.Range(0, 6).Select(i =>
            {
                h.Call("leftFormat");
                return $"{block.Interior.ColorIndex} {block.Interior.Color} {Edge(block, XL.XlBordersIndex.xlEdgeLeft)} {Edge(block, XL.XlBordersIndex.xlInsideVertical)} {block.Locked}";
            }).ToList();
            Assert.Equal(new[] { "-4142 16777215 1 1 False", "24 15523812 -4142 -4142 True", "-4142 16777215 -4142 -4142 False",
                "-4142 16777215 39 39 False", "24 16758747 39 39 True", "52 15395562 -4142 -4142 True" }, seen);
            Assert.Equal(0, h.RC);
            Assert.Equal(16763364.0, ws.get_Range("AB10:AH10").Interior.Color);      // the A sheet's input columns follow

            ws.get_Range("J1:O1").Select();                                          // no row above the top row
            h.Call("leftFormat");
            Assert.Equal(-4142, ws.get_Range("J1:O1").Interior.ColorIndex);

            // Whole rows and whole columns are refused with a message. ScreenUpdating must be on
            // again afterwards, so the refusal path cannot leave the screen frozen.
            ws.get_Range("10:10").Select();
            h.Call("leftFormat");
            Assert.Contains("You must select a cell range, not whole rows.", h.Dialogs.All);
            Assert.True(h.App.ScreenUpdating);
            ws.get_Range("J:J").Select();
            h.Call("selAllFontFormat");
            Assert.Contains("You must select a cell range, not whole columns.", h.Dialogs.All);
            Assert.True(h.App.ScreenUpdating);
        }

        [Fact]
        public void RightFormatWalksItsCycleRoundToNone()
        {
            var h = new Host();
            var block = h.Sheet("Inputs").get_Range("P11:Y11");
            block.Select();
            var seen = Enumerable.Range(0, 6).Select(i =>
            {
                h.Call("rightFormat");
                // Each entry records colour index, top-edge border colour index and Locked. The
                // sixth state repeats the first, so rightFormat cycles through five states.
                return $"{block.Interior.ColorIndex} {Edge(block, XL.XlBordersIndex.xlEdgeTop)} {block.Locked}";
            }).ToList();
            Assert.Equal(new[] { "19 -4142 True", "19 48 False", "36 -4142 True", "36 53 True", "-4142 -4142 False", "19 -4142 True" }, seen);
        }

        [Fact]
        public void SelLeftAndRightFmtSelectTheYearsThenStepTheBlockCycle()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            // From the row's B10 cell, selLeftFmt selects J10:O10 and steps the block once.
            // J10:N10 and O10 then differ in colour, and O10 gains a right border.
            ws.get_Range("B10").Select();
            h.Call("selLeftFmt");
            Assert.Equal("J10:O10", SelAddress(h));
            Assert.Equal(52, ws.get_Range("J10:N10").Interior.ColorIndex);
            Assert.Equal(16758747.0, ws.get_Range("O10").Interior.Color);
            Assert.Equal(39, Edge(ws.get_Range("O10"), XL.XlBordersIndex.xlEdgeRight));

            // selRightFmt selects P11:Y11, yet colour index 19 also reaches Z11.
            ws.get_Range("B11").Select();
            h.Call("selRightFmt");
            Assert.Equal("P11:Y11", SelAddress(h));
            Assert.Equal(19, ws.get_Range("P11:Z11").Interior.ColorIndex);
        }

        [Fact]
        public void SelFwdAndSelBwdStepTheColumnSpansOfEveryArea()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            ws.get_Range("J4:O5,J8:O8").Select();
            // Every area moves together. Forward steps go from J:O to column B, then J:Y, then
            // J:N, and backward steps retrace J:Y, B and J:O.
            var seen = new[] { "selFwd", "selFwd", "selFwd", "selBwd", "selBwd", "selBwd" }.Select(fn => { h.Call(fn); return SelAddress(h); }).ToList();
            Assert.Equal(new[] { "B4:B5,B8", "J4:Y5,J8:Y8", "J4:N5,J8:N8", "J4:Y5,J8:Y8", "B4:B5,B8", "J4:O5,J8:O8" }, seen);
        }

        [Fact]
        public void SelAllFontFormatStepsTheLabelAndAllYearsThroughEightNineTen()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            ws.get_Range("K10").Font.Size = 9;                  // a mixed size reads as none of the states
            ws.get_Range("J10:O10").Select();
            // Each call selects B10 together with J10:Y10 and steps the size 8, 9, 10, then back
            // to 8. The mixed start counts as no state, so the first call gives 8, and AB10:AH10
            // follows the same size.
            var seen = Enumerable.Range(0, 4).Select(i =>
            {
                h.Call("selAllFontFormat");
                return $"{SelAddress(h)} {ws.get_Range("B10").Font.Size} {ws.get_Range("J10:Y10").Font.Size} {ws.get_Range("AB10:AH10").Font.Size}";
            }).ToList();
            Assert.Equal(new[] { "B10,J10:Y10 8 8 8", "B10,J10:Y10 9 9 9", "B10,J10:Y10 10 10 10", "B10,J10:Y10 8 8 8" }, seen);
        }

        [Fact]
        public void PrependEqualitySymbolTurnsConstantsIntoFormulas()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            ws.get_Range("J8:L8").Select();
            // J8's constant becomes =5, K8 must still have no formula afterwards, and L8 reads
            // =J8+1.
            h.Call("prependEqualitySymbol");
            Assert.Equal(0, h.RC);
            Assert.Equal("=5", ws.get_Range("J8").Formula);
            Assert.Equal(false, ws.get_Range("K8").HasFormula);
            Assert.Equal("=J8+1", ws.get_Range("L8").Formula);
        }

        [Fact]
        public void ReplaceLegacyFunctionsRewritesFormulasAndLogsThem()
        {
            var h = new Host();
            var model = h.Book;
            var ws = h.Sheet("Inputs");
            // The legacy calls in K9 and L9 become the inline IFERROR forms shown. A new one-sheet
            // workbook whose sheet is named Detail becomes active.
            h.Call("replaceLegacyFunctions");
            Assert.Equal(0, h.RC);
            Assert.Equal("=IFERROR(((K4)/(J4))-1, \"\")", ws.get_Range("K9").Formula);
            Assert.Equal("=ROUND(IFERROR((L4/K4), 0),2)", ws.get_Range("L9").Formula);
            var log = (XL.Worksheet)h.App.ActiveWorkbook.ActiveSheet;
            Assert.NotSame(model, h.App.ActiveWorkbook);
            Assert.Equal("Detail", log.Name);
            Assert.Equal(1, h.App.ActiveWorkbook.Worksheets.Count);
            Assert.Equal("=FP_RATE(K4,J4)", log.get_Range("D6").Value);
            // D6 holds the old formula as text rather than as a formula, so the log shows it
            // without evaluating it.
            Assert.Equal(false, log.get_Range("D6").HasFormula);
            Assert.Contains("legacy formulas were successfully converted", h.Dialogs.All);
        }

        [Fact]
        public void ReplaceControlsPutsActiveXSpinButtonsInPlaceOfFormSpinners()
        {
            var h = new Host();
            var ws = h.Sheet("Inputs");
            // Inputs must end with a single shape, an ActiveX spin button linked to $E$9 with its
            // top-left at C9 and a maximum of 20, and the Dashboard must end protected.
            h.Call("replaceControls");
            Assert.Equal(0, h.RC);
            var spin = (XL.OLEObject)ws.OLEObjects(1);
            Assert.Equal("Forms.SpinButton.1", spin.progID);
            Assert.Equal("$E$9", spin.LinkedCell);
            Assert.Equal("C9", spin.TopLeftCell.get_Address(false, false));
            Assert.Equal(20, spin.Object.Max);
            Assert.Equal(1, ws.Shapes.Count);
            Assert.True(h.Sheet("Dashboard").ProtectContents);
        }

        [Fact]
        public void SetCellLocksLocksTheUsedRangeButInputsOnOSheets()
        {
            var h = new Host();
            var ws = h.Sheet("Outputs");
            // B4 is unlocked while the sheet is briefly unprotected, so setCellLocks has a
            // used-range cell to lock again on a sheet it finds protected.
            ws.Unprotect();
            ws.get_Range("B4").Locked = false;
            ws.Protect();
            h.Call("setCellLocks");
            Assert.Equal(0, h.RC);
            Assert.Equal(true, ws.get_Range("B4").Locked);                 // used range locked again
            Assert.Equal(false, ws.get_Range("P3:Y3").Locked);             // future years of a row outlined 48
            Assert.Equal(false, ws.get_Range("J3:O3").Locked);             // unfilled year cells
            Assert.Equal(true, ws.get_Range("J4:K4").Locked);              // filled cells stay locked
            Assert.Equal(true, ws.get_Range("P4").Locked);
            Assert.True(ws.ProtectContents);
        }
    }
}
