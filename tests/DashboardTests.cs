/*
 * Exercises the dashboard, menu, ribbon, window-layout and display entry points of a Host. The
 * tests read back row 1 of the Dashboard sheet, column visibility, the Reference sheet's AL status
 * cells, command bar controls, window geometry and ribbon XML. Ribbon callbacks return XML whose
 * child elements are reduced to labels, with "|" standing for an element without a label
 * attribute, so the position of separators is checked too. Some tests change the
 * FuturePerfectVersion property, because the menus and ribbon content asserted here differ between
 * a 7.1 model and a later one.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using Office = Microsoft.Office.Core;
using XL = Microsoft.Office.Interop.Excel;

namespace FuturePerfect.Tests
{
    public class DashboardTests
    {
        private static object Cell(XL.Worksheet s, string a) => s.get_Range(a).Value;
        /// <summary>
        /// Reads Hidden for the whole column through its row-1 cell. For a single column that value
        /// is a bool, so the cast holds.
        /// </summary>
        private static bool Hidden(XL.Worksheet s, string col) => (bool)s.get_Range(col + "1").EntireColumn.Hidden;

        /// <summary>
        /// Parses the callback's string and maps each direct child of the root to its label
        /// attribute, or "|" when it has none. A result that is not XML makes Parse throw and fails
        /// the test.
        /// </summary>
        private static string[] Labels(object xml) =>
            XDocument.Parse((string)xml).Root.Elements().Select(e => (string)e.Attribute("label") ?? "|").ToArray();

        /// <summary>
        /// Marks the model 7.1. With that version the menu test expects newMenus to build
        /// command-bar popups, and the ribbon charts callback returns an empty string.
        /// </summary>
        private static Host MenuModel()
        {
            var h = new Host();
            ((Office.DocumentProperties)h.Book.CustomDocumentProperties)["FuturePerfectVersion"].Value = "7.1";
            return h;
        }

        [Fact]
        public void DashboardConfigureWritesTheTickedChartsToRowOne()
        {
            var h = new Host();
            string[] groups = null;
            // The one answer records the group box captions, ticks Revenue growth and clears Cash
            // balance, then clicks OK. Row 1 must then read Revenue, Costs H(1) and Cash H(1) once
            // trimmed.
            h.Dialogs.Answer(Dialogs.Click("OK", f =>
            {
                groups = Dialogs.Controls(f).OfType<GroupBox>().Select(g => g.Text).ToArray();
                var boxes = Dialogs.Controls(f).OfType<CheckBox>().ToList();
                boxes.First(b => b.Text == "Revenue growth").Checked = true;
                boxes.First(b => b.Text == "Cash balance").Checked = false;
            }));
            h.Call("dashboardConfigure");
            // Exactly one dialog may appear, so no further prompt follows the OK.
            Assert.Single(h.Dialogs.Seen);
            Assert.Equal(new[] { "Column B", "Column C", "Column D" }, groups);
            var d = h.Sheet("Dashboard");
            Assert.Equal("Revenue", ((string)Cell(d, "B1")).Trim());
            Assert.Equal("Costs H(1)", ((string)Cell(d, "C1")).Trim());
            Assert.Equal("Cash H(1)", ((string)Cell(d, "D1")).Trim());
            // The Dashboard must be protected once row 1 has been written.
            Assert.True(d.ProtectContents);
        }

        [Fact]
        public void NormalizeDashPutsRowOneInNormalForm()
        {
            var h = new Host();
            var d = h.Sheet("Dashboard");
            // Unprotected so that raw row-1 text can be written.
            d.Unprotect();
            // normalizeDash collapses repeated spaces, orders the H numbers so that 2,1 becomes
            // 1,2, and drops an empty H(), so "Cash H()" becomes "Cash". C1 and E1 are left as
            // they were.
            d.get_Range("B1").Value = "Revenue  H(2,1)  wide";
            d.get_Range("D1").Value = "Cash H()";
            h.Call("normalizeDash");
            Assert.Equal(0, h.RC);
            Assert.Equal("Revenue H(1,2) wide", Cell(d, "B1"));
            Assert.Equal("Costs H(1)", Cell(d, "C1"));
            Assert.Equal("Cash", Cell(d, "D1"));
            Assert.Equal("z", Cell(d, "E1"));
        }

        [Fact]
        public void NoDashboardSheetIsReported()
        {
            var h = new Host();
            // Blanking A1 is enough for the Dashboard not to be found. normalizeDash then reports
            // it, and the charts callback returns XML with no child elements.
            h.Sheet("Dashboard").get_Range("A1").Value = null;
            h.Call("normalizeDash");
            Assert.Contains("Could not locate Dashboard Worksheet", h.Dialogs.All);
            Assert.Empty(Labels(h.Call("ribbonChartsButton", "Panel", 1)));
        }

        [Fact]
        public void SelDashConfigShowsTheConfigurationsColumns()
        {
            var h = new Host();
            var d = h.Sheet("Dashboard");
            var x = h.Sheet("Reference");
            // Configuration 1 activates the Dashboard, hides only column C among B to D, and marks
            // AL14 Active with AL15 and AL23 Inactive. Configuration 0 shows C again and moves
            // Active to AL23.
            h.Call("selDashConfig", "Config", 1);
            Assert.Equal(0, h.RC);
            Assert.Equal("Dashboard", h.App.ActiveSheet.Name);
            Assert.Equal(new[] { false, true, false }, new[] { Hidden(d, "B"), Hidden(d, "C"), Hidden(d, "D") });
            Assert.Equal(new object[] { "Active", "Inactive", "Inactive" }, new[] { Cell(x, "AL14"), Cell(x, "AL15"), Cell(x, "AL23") });
            h.Call("selDashConfig", "Config", 0);
            Assert.False(Hidden(d, "C"));
            Assert.Equal(new object[] { "Inactive", "Active" }, new[] { Cell(x, "AL14"), Cell(x, "AL23") });
        }

        [Fact]
        public void IsDashActiveSheetOnlyOnTheDashboard()
        {
            var h = new Host();
            // The result is false until the Dashboard is the active sheet.
            Assert.Equal(false, h.Call("isDashActiveSheet"));
            h.Sheet("Dashboard").Activate();
            Assert.Equal(true, h.Call("isDashActiveSheet"));
        }

        [Fact]
        public void MenusAreBuiltShownAndRemovedInMenuMode()
        {
            // newMenus must place the Future Perfect popup two positions before &Window, holding
            // Model and Reference popups. The Dashboard popup is built hidden and shown only
            // through exposeDashMenu.
            var h = MenuModel();
            var bar = h.App.CommandBars.ActiveMenuBar;
            h.Call("newMenus");
            Assert.Equal(0, h.RC);
            var captions = bar.Controls.Cast<Office.CommandBarControl>().Select(c => c.Caption).ToList();
            Assert.Equal(captions.IndexOf("&Window") - 2, captions.IndexOf("Future &Perfect"));
            var fp = (Office.CommandBarPopup)bar.FindControl(Tag: "FuturePerfect");
            Assert.Equal(new[] { "Model", "Reference" }, fp.Controls.Cast<Office.CommandBarControl>().Select(c => c.Caption));
            // Command bar collections are 1-based, so Controls[1] is the Model popup and
            // Controls[2] is its second button.
            var dashboard = (Office.CommandBarButton)((Office.CommandBarPopup)fp.Controls[1]).Controls[2];
            Assert.Equal(new object[] { "Dashboard", "FP_menuSelSheet", 2 }, new object[] { dashboard.Caption, dashboard.OnAction, dashboard.FaceId });
            var dash = (Office.CommandBarPopup)bar.FindControl(Tag: "FuturePerfectDashboard");
            Assert.Equal("D&ashboard", dash.Caption);
            Assert.False(dash.Visible);
            // The Dashboard popup's third control lists the three configurations and a maintenance
            // entry.
            Assert.Equal(4, ((Office.CommandBarPopup)dash.Controls[1]).Controls.Count);
            Assert.Equal(new[] { "Show all dashboard columns", "Revenue and cash", "Costs and cash", "Maintain configurations" },
                ((Office.CommandBarPopup)dash.Controls[3]).Controls.Cast<Office.CommandBarControl>().Select(c => c.Caption));
            h.Call("exposeDashMenu", "Expose", true);
            Assert.True(dash.Visible);
            h.Call("exposeDashMenu", "Expose", false);
            Assert.False(dash.Visible);
            // windowDeactivate removes both popups by tag, after which the sheets callback must
            // return an empty string. No dialog may appear during the whole sequence.
            h.Call("windowDeactivate");
            Assert.Null(bar.FindControl(Tag: "FuturePerfect"));
            Assert.Null(bar.FindControl(Tag: "FuturePerfectDashboard"));
            Assert.Equal("", h.Call("ribbonSheetsButton"));
            Assert.Empty(h.Dialogs.Seen);
        }

        [Fact]
        public void RibbonButtonsListSheetsChartsAndConfigurations()
        {
            var h = new Host();
            // The "|" marks an unlabelled separator element between Dashboard and Reference, and
            // the XML must use the ChartInsert image.
            Assert.Equal(new[] { "Title", "Dashboard", "|", "Reference" }, Labels(h.Call("ribbonSheetsButton")));
            Assert.Contains("imageMso=\"ChartInsert\"", (string)h.Call("ribbonSheetsButton"));
            Assert.Equal(new[] { "Revenue by year", "Revenue growth" }, Labels(h.Call("ribbonChartsButton", "Panel", 1)));
            // Separators are filtered out so that only the chart labels of panel 2 are compared.
            Assert.Equal(new[] { "Costs by year", "Cash balance" }, Labels(h.Call("ribbonChartsButton", "Panel", 2)).Where(l => l != "|"));
            Assert.Equal(new[] { "Show all dashboard columns", "Revenue and cash", "Costs and cash" }, Labels(h.Call("ribbonConfigsButton")));
            // After configuration 1 is selected, panel 2 lists only Cash balance while panel 1 is
            // unchanged.
            h.Call("selDashConfig", "Config", 1);
            Assert.Equal(new[] { "Revenue by year", "Revenue growth" }, Labels(h.Call("ribbonChartsButton", "Panel", 1)));
            Assert.Equal(new[] { "Cash balance" }, Labels(h.Call("ribbonChartsButton", "Panel", 2)).Where(l => l != "|"));
        }

        [Fact]
        public void RibbonFollowsTheModelVersionWhateverTheLocale()
        {
            var h = new Host();
            var version = ((Office.DocumentProperties)h.Book.CustomDocumentProperties)["FuturePerfectVersion"];
            // "7.10" must count as later than 7.1. Read as a decimal, 7.10 would equal 7.1 and
            // yield the empty result asserted below, so the parts of the version must be compared.
            version.Value = "7.10";
            Assert.Equal(new[] { "Revenue by year", "Revenue growth" }, Labels(h.Call("ribbonChartsButton", "Panel", 1)));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so the check must not depend on thread
            // culture; 7.1 must still give an empty string.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                version.Value = "7.1";
                Assert.Equal("", h.Call("ribbonChartsButton", "Panel", 1));
            }
            finally
            {
                // The culture is restored in finally so that a failing assert cannot leave de-DE
                // on this thread for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Each case gives left, top, width and height for window 1 and left and top for window 2.
        /// In displayMultiUD, window 2's top of 195 equals window 1's height, so the windows are
        /// stacked. In displayMultiLR, window 2's left of 393 equals window 1's width, so they sit
        /// side by side.
        /// </summary>
        [Theory]
        [InlineData("displayMultiUD", 0, 0, 1440, 195, 0, 195)]
        [InlineData("displayMultiLR", 0, 0, 393, 750, 393, 0)]
        public void TwoWindowsOpenAndCloseAgain(string fn, double left1, double top1, double width1, double height1, double left2, double top2)
        {
            var h = new Host();
            h.Call(fn);
            Assert.Equal(0, h.RC);
            var w = h.Book.Windows;
            Assert.Equal(2, w.Count);
            var one = w.Cast<XL.Window>().First(x => x.WindowNumber == 1);
            var two = w.Cast<XL.Window>().First(x => x.WindowNumber == 2);
            Assert.Equal(new[] { left1, top1, width1, height1 }, new[] { one.Left, one.Top, one.Width, one.Height });
            Assert.Equal(new[] { left2, top2 }, new[] { two.Left, two.Top });
            Assert.Equal(new[] { "Dashboard", "Title" }, new[] { one.ActiveSheet.Name, two.ActiveSheet.Name });
            // Calling the same function again closes the second window and maximizes the one that
            // remains.
            h.Call(fn);
            Assert.Equal(1, h.Book.Windows.Count);
            Assert.Equal(XL.XlWindowState.xlMaximized, h.App.ActiveWindow.WindowState);
        }

        [Fact]
        public void PresentationDisplayTogglesAndIsPutBack()
        {
            var h = new Host();
            // The state after the first toggle is recorded. windowDeactivate must turn full screen
            // off, setDisplay with Force true must restore the recorded state, and a further
            // toggle must invert it.
            h.Call("displayPresentationToggle");
            bool mode = h.App.DisplayFullScreen;
            h.Call("windowDeactivate");
            Assert.False(h.App.DisplayFullScreen);
            h.Call("setDisplay", "Force", true);
            Assert.Equal(mode, h.App.DisplayFullScreen);
            h.Call("displayPresentationToggle");
            Assert.Equal(!mode, h.App.DisplayFullScreen);
            Assert.Equal(0, h.RC);
        }
    }
}
