/*
 * Drives the consolidate, copyWorksheet and clearAllData entry points of a Host built from named
 * workbooks, then reads back formulas, comments, formats, sheet names and dialog text. Each test
 * queues its dialog answers with h.Dialogs.Answer before h.Call, because the Dialogs timer hands
 * each modal form to the next queued answer and closes any form that has none. The consolidation
 * tests check three things: each component's matching row is summed into the model cell, a row
 * missing in a component becomes a cell comment, and version and selection checks end the run with
 * a message.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace FuturePerfect.Tests
{
    public class ConsolidationTests
    {
        /// <summary>
        /// Reads Formula when formula is true and Value otherwise. The consolidation asserts
        /// compare formulas, so an expected empty string means the cell holds neither a formula nor
        /// a constant.
        /// </summary>
        private static object Cell(XL.Worksheet s, string a, bool formula = false) => formula ? s.Range[a].Formula : s.Range[a].Value;

        [Fact]
        public void ConsolidateAddsTheComponentsMatchingRows()
        {
            // The model comes first and the two components after it; their names appear as
            // [A.json] and [B.json] in the external references asserted below.
            var h = new Host("model.json", "A.json", "B.json");
            // Queued before the call so that the Dialogs timer clicks Create Consolidation on the
            // form consolidate shows.
            h.Dialogs.Answer(Dialogs.Click("Create Consolidation"));
            h.Call("consolidate");
            Assert.Equal(0, h.RC);
            var s = h.Sheet("Sales");
            // Each formula adds one reference per component, and the rows differ. Model row 4
            // matches row 4 of A but row 5 of B, so a match follows the inline kinds of label
            // rather than the row's position.
            Assert.Equal("='[A.json]Sales'!P4+'[B.json]Sales'!P5", Cell(s, "P4", true));   // $LABEL
            Assert.Equal("='[A.json]Sales'!J9+'[B.json]Sales'!J11", Cell(s, "J5", true));  // $NAME
            // The flag row itself gets no formula, while Y7, noted as a prefixed label, still sums
            // a row from each component.
            Assert.Equal("", Cell(s, "P6", true));                                          // $PREFIX row itself
            Assert.Equal("='[A.json]Sales'!Y6+'[B.json]Sales'!Y8", Cell(s, "Y7", true));  // prefixed label
            Assert.Equal("='[A.json]Sales'!P8+'[B.json]Sales'!P4", Cell(s, "P8", true));   // $LABELDROPPREFIX
            Assert.Equal("='[A.json]Sales'!O10+'[B.json]Sales'!O12", Cell(s, "O9", true)); // plain tag
            // Z4 must stay empty after consolidate has run.
            Assert.Equal("", Cell(s, "Z4", true));
        }

        [Fact]
        public void ConsolidateCommentsARowMissingInAnyComponent()
        {
            // Below, A's B4 label is renamed to Sprockets, so A has no row matching model row 4.
            // P4 then references B alone, and the model's C4 carries a comment naming the workbook
            // that lacks the row.
            var h = new Host("model.json", "A.json", "B.json");
            ((XL.Worksheet)h.App.Workbooks["A.json"].Sheets["Sales"]).Range["B4"].Value = "Sprockets";
            h.Dialogs.Answer(Dialogs.Click("Create Consolidation"));
            h.Call("consolidate");
            var s = h.Sheet("Sales");
            Assert.Equal("='[B.json]Sales'!P5", Cell(s, "P4", true));
            // The expected text ends with a newline, so Comment.Text() must match that line break
            // exactly.
            Assert.Equal("No corresponding row in workbook A.json\n", s.Range["C4"].Comment.Text());
        }

        [Fact]
        public void ConsolidateWithAComponentThatHasNoLabelsOrTags()
        {
            var h = new Host("model.json", "A.json", "B.json");
            var a = (XL.Worksheet)h.App.Workbooks["A.json"].Sheets["Sales"];
            // Clearing C3, C5 and C10 leaves A's Sales sheet with none of the labels or tags
            // consolidate matches on. The run must still succeed and take P4 from B alone.
            foreach (var c in new[] { "C3", "C5", "C10" }) a.Range[c].Value = null;
            h.Dialogs.Answer(Dialogs.Click("Create Consolidation"));
            h.Call("consolidate");
            Assert.Equal(0, h.RC);
            Assert.Equal("='[B.json]Sales'!P5", Cell(h.Sheet("Sales"), "P4", true));
        }

        [Fact]
        public void ConsolidateTakesOnlyRecentModelsAndSaysWhenNothingCanBeDone()
        {
            var h = new Host("model.json", "A.json", "B.json");
            // AQ14 and AQ15 of the Reference sheet are read back below as the stored list of
            // chosen component names.
            var r = h.Sheet("Reference");
            ((Office.DocumentProperties)h.App.Workbooks["B.json"].CustomDocumentProperties)["FuturePerfectVersion"].Value = "7.1";
            // With B marked 7.1 just above, the dialog text flags it as older than 7.2. Only
            // A.json is stored in AQ14, AQ15 stays empty, and P4 references A alone.
            h.Dialogs.Answer(Dialogs.Click("Create Consolidation"));
            h.Call("consolidate");
            Assert.Contains("d - This model is not version 7.2 or later", h.Dialogs.All);
            Assert.Equal("A.json", Cell(r, "AQ14"));
            Assert.Null(Cell(r, "AQ15"));
            Assert.Equal("='[A.json]Sales'!P4", Cell(h.Sheet("Sales"), "P4", true));

            // This answer unticks every check box before clicking, so no component is chosen.
            // consolidate reports that and leaves AQ14 as the previous run wrote it.
            h.Dialogs.Answer(Dialogs.Click("Create Consolidation", f => Dialogs.Controls(f).OfType<CheckBox>().ToList().ForEach(c => c.Checked = false)));
            h.Call("consolidate");
            Assert.Contains("Since no component models were chosen", h.Dialogs.All);
            Assert.Equal("A.json", Cell(r, "AQ14"));

            // Blanking AQ1 removes the flag consolidate looks for, so this call needs no queued
            // answer and ends with the not-flagged message. RC is still expected to be 0.
            r.Range["AQ1"].Value = "";
            h.Call("consolidate");
            Assert.Contains("does not have the consolidation area flagged", h.Dialogs.All);
            Assert.Equal(0, h.RC);
        }

        [Fact]
        public void CopyWorksheetCopiesIntoTheTargetWorkbook()
        {
            var h = new Host("model.json", "A.json");
            var a = h.App.Workbooks["A.json"];
            // The first answer picks Scenarios as the source and A's FullName as the target, and
            // ticks the box whose text mentions colors. The second answer clicks Done on the
            // dialog that follows.
            h.Dialogs.Answer(Dialogs.Click("Copy", f =>
            {
                var boxes = Dialogs.Controls(f).OfType<ComboBox>().ToList();
                boxes[0].SelectedItem = "Scenarios";
                boxes[1].SelectedItem = a.FullName;
                Dialogs.Controls(f).OfType<CheckBox>().First(c => c.Text.Contains("colors")).Checked = true;
            }), Dialogs.Click("Done"));
            h.Call("copyWorksheet");
            Assert.Equal(0, h.RC);
            // The copied formula =Inputs!O4 has no workbook prefix, so it resolves inside A, where
            // the dialog text must report a placeholder Inputs sheet being added.
            Assert.Contains("Added dummy worksheet placeholder for Inputs", h.Dialogs.All);
            var t = (XL.Worksheet)a.Sheets["Copy of Scenarios"];
            Assert.Equal("=Inputs!O4", Cell(t, "O4", true));
            Assert.Equal("=P4*1.1", Cell(t, "Q4", true));
            // Values, comments, row height, outline level and bold font must all carry over along
            // with the formulas.
            Assert.Equal("B", Cell(t, "D5"));
            Assert.Equal("After tax", t.Range["B4"].Comment.Text());
            Assert.Equal(20.0, t.Rows[4].RowHeight);
            Assert.Equal(2, t.Rows[4].OutlineLevel);
            Assert.Equal(true, t.Range["B3"].Font.Bold);
            Assert.NotNull(a.Sheets["Inputs"]);
            // Because the colors box was ticked, A's palette entry 24 must equal the model's.
            Assert.Equal(((XL.Workbook)h.App.Workbooks[1]).get_Colors(24), a.get_Colors(24));

            // Reactivating the model makes it the source again. A second copy into A cannot reuse
            // the name and gets the _1 suffix.
            h.App.Workbooks[1].Activate();
            h.Dialogs.Answer(Dialogs.Click("Copy", f =>
            {
                Dialogs.Controls(f).OfType<ComboBox>().First().SelectedItem = "Scenarios";
                Dialogs.Controls(f).OfType<ComboBox>().Last().SelectedItem = a.FullName;
            }), Dialogs.Click("Done"));
            h.Call("copyWorksheet");
            Assert.NotNull(a.Sheets["Copy of Scenarios_1"]);
        }

        [Fact]
        public void CopyWorksheetOfALongNameKeepsToThirtyOneCharactersAndReadsSubtractedReferences()
        {
            var h = new Host("model.json", "A.json");
            var a = h.App.Workbooks["A.json"];
            var s = h.Sheet("Scenarios");
            // The name is 27 characters, so with the 8-character "Copy of " it would reach 35,
            // past Excel's 31-character sheet-name limit. The first copy is cut to 31 as "Copy of
            // Scenarios and Stretch C". The second is cut to 29 characters so that "_1" brings it
            // back to exactly 31.
            s.Name = "Scenarios and Stretch Cases";
            // R4 subtracts a sheet reference and S4 quotes a hyphenated sheet name. Both must be
            // read as references, so Inputs and Cash-Flow end up among A's sheets.
            s.Range["R4"].Formula = "=Q4-Inputs!O4";
            s.Range["S4"].Formula = "='Cash-Flow'!J4*2";
            for (int i = 0; i < 2; i++)
            {
                h.Dialogs.Answer(Dialogs.Click("Copy", f =>
                {
                    Dialogs.Controls(f).OfType<ComboBox>().First().SelectedItem = s.Name;
                    Dialogs.Controls(f).OfType<ComboBox>().Last().SelectedItem = a.FullName;
                }), Dialogs.Click("Done"));
                h.Call("copyWorksheet");
                // Reactivating the first workbook makes the model the source again for the next
                // pass.
                h.App.Workbooks[1].Activate();
            }
            Assert.Equal("=Q4-Inputs!O4", Cell((XL.Worksheet)a.Sheets["Copy of Scenarios and Stretch C"], "R4", true));
            Assert.NotNull(a.Sheets["Copy of Scenarios and Stretch_1"]);
            // The subtraction in R4 must not be taken into a sheet name, so no dialog text may
            // contain Q4-Inputs.
            Assert.DoesNotContain("Q4-Inputs", h.Dialogs.All);
            // A's sheets must end in exactly this order, with the added Inputs and Cash-Flow
            // placed between the two copies.
            Assert.Equal(new[] { "Sales", "Copy of Scenarios and Stretch C", "Inputs", "Cash-Flow", "Copy of Scenarios and Stretch_1" }, a.Worksheets.Cast<XL.Worksheet>().Select(w => w.Name));
        }

        [Fact]
        public void ClearAllDataEmptiesUnfilledCellsOfZSheets()
        {
            var h = new Host();
            var z = h.Sheet("Entries");
            // With Entries protected, clearAllData must refuse with the unprotect message and
            // leave J4 at 10.
            z.Protect();
            h.Call("clearAllData");
            Assert.Contains("requires sheet(s) to be unprotected", h.Dialogs.All);
            Assert.Equal(10.0, Cell(z, "J4"));

            // Every sheet is unprotected, and two OK answers are queued for the dialogs of the
            // second run.
            foreach (XL.Worksheet w in h.Book.Sheets) w.Unprotect();
            h.Dialogs.Answer(Dialogs.Click("OK"), Dialogs.Click("OK"));
            h.Call("clearAllData");
            Assert.Equal(0, h.RC);
            // The unfilled cells J4, O4 and AB5 are emptied, while P4 and O5 keep their numbers,
            // the B4 label stays, and J4 on Inputs keeps 100.
            Assert.Null(Cell(z, "J4"));
            Assert.Null(Cell(z, "O4"));
            Assert.Equal(14.0, Cell(z, "P4"));
            Assert.Equal(3.0, Cell(z, "O5"));
            Assert.Null(Cell(z, "AB5"));
            Assert.Equal("Units", Cell(z, "B4"));
            Assert.Equal(100.0, Cell(h.Sheet("Inputs"), "J4"));
        }
    }
}
