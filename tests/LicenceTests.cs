// Workbook open, before save and the licence dialogs. The licence check stays in force: its server never answers here,
// so workbookOpen ends in the program's refusal. Key files go to a temporary application-data folder (XDG_CONFIG_HOME).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace FuturePerfect.Tests
{
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// The previous XDG_CONFIG_HOME is kept so that Dispose can restore it. xUnit creates a new
        /// instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// A fresh folder under the temp path with a GUID name, so key files from one test never
        /// meet those of another.
        /// </summary>
        private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fp-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// This changes a process-wide variable, which is only sound because test parallelization
        /// is turned off by the attribute in Host.cs.
        /// </summary>
        public LicenceTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _old);
            // The recursive delete removes the key files and any saved workbooks together with the
            // folder.
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// Tests that save work on a copy in the temporary folder so the example model stays
        /// unchanged, and the title-sheet test compares against that untouched original.
        /// </summary>
        private string Copy()
        {
            var path = Path.Combine(_home, "model.json");
            File.Copy(Path.Combine(Host.Root, "example", "model.json"), path);
            return path;
        }

        private static object Cell(XL.Worksheet ws, string a) => ws.get_Range(a).Value;
        private static Office.DocumentProperties Props(Host h) => (Office.DocumentProperties)h.Book.CustomDocumentProperties;
        /// <summary>
        /// Answers a login form by filling its first two text boxes, in the order Dialogs.Controls
        /// yields them, and then clicking GO.
        /// </summary>
        private static readonly Action<Form> Login = Dialogs.Click("GO", f =>
        {
            var t = Dialogs.Controls(f).OfType<TextBox>().ToList();
            t[0].Text = "jdoe";
            t[1].Text = "secret";
        });

        [Fact]
        public void WorkbookOpenEndsInTheRefusal()
        {
            var h = new Host();
            // Every sheet except Title is hidden first, which matches how a saved model is left,
            // so the test can check that the refusal keeps them hidden.
            foreach (XL.Worksheet ws in h.Book.Sheets) if (ws.Name != "Title") ws.Visible = XL.XlSheetVisibility.xlSheetVeryHidden;
            // Five answers for the first open: a client code typed into the first prompt, the
            // login, and then OK, Cancel and OK for the dialogs that follow as the check fails.
            h.Dialogs.Answer(Dialogs.Type("acme", "GO"), Login, Dialogs.Click("OK"), Dialogs.Click("Cancel"), Dialogs.Click("OK"));
            h.Call("workbookOpen");
            // The job itself returns code 0 even though the user is refused. The refusal shows
            // only in the dialogs, the Title text and the sheets left hidden.
            Assert.Equal(0, h.RC);
            Assert.Contains("(E2)", h.Dialogs.All);
            Assert.Contains("Since you don't have a valid license, you may not open WELRERIO Future Perfect.", h.Dialogs.All);
            Assert.Equal("Your license to use WELRERIO Future Perfect is not valid", Cell(h.Sheet("Title"), "C20"));
            Assert.True(h.Book.Sheets.Cast<XL.Worksheet>().All(ws => ws.Name == "Title" || ws.Visible == XL.XlSheetVisibility.xlSheetVeryHidden));
            var re = h.Sheet("Reference");
            Assert.StartsWith("Future Perfect DLL version being used: ", (string)Cell(re, "C6"));
            Assert.Equal("Future Perfect Version: 7.7", Cell(re, "C8"));
            Assert.Equal("Copyright 2003 - " + DateTime.Now.Year + " Sample Advisory Group, Inc.", Cell(re, "C9"));
            // Both a key in the workbook's custom properties and a local key file under the
            // configuration folder are created by this first open.
            Assert.NotNull(Props(h)["FuturePerfectKey"].Value);
            Assert.True(File.Exists(Path.Combine(_home, "WELRERIO", "FuturePerfectLocalKey")));

            // opened again: the model now holds the client code, so the login comes first
            h.Dialogs.Answer(Dialogs.Click("Cancel"), Dialogs.Click("OK"));
            h.Call("workbookOpen");
            Assert.Contains("You have chosen not to enter a valid userid and password.", h.Dialogs.All);
            // The code typed in lower case on the first open is stored in upper case.
            Assert.Equal("Client Code: ACME", Cell(re, "C7"));
        }

        [Fact]
        public void BeforeSaveHidesAllButTheTitleAndSaves()
        {
            var h = new Host(Copy());
            var saved = Path.Combine(_home, "saved.json");
            h.Sheet("Reference").Activate();
            h.Dialogs.Answer(Dialogs.Click("Cancel"));
            // First attempt: the Save As dialog is cancelled, so no file appears and screen
            // updating has been switched back on.
            h.Call("beforeSave", "saveAsUI", true);
            Assert.False(File.Exists(saved));
            Assert.True(h.App.ScreenUpdating);
            // The second attempt finds the file-name box as the combo box showing the current name
            // "model", puts the target path in it, and clicks Save.
            h.Dialogs.Answer(Dialogs.Click("Save", f => Dialogs.Controls(f).OfType<ComboBox>().First(c => c.Text == "model").Text = saved));
            h.Call("beforeSave", "saveAsUI", true);
            Assert.Equal(0, h.RC);
            Assert.True(h.Book.Saved);
            Assert.Equal(saved, h.Book.FullName);
            // The sheet that was active before the save is active again afterwards, although the
            // file on disk shows only Title.
            Assert.Equal("Reference", h.App.ActiveSheet.Name);
            // The file is reopened in a separate application so the checks see the workbook as
            // written to disk, not the live one.
            var back = new XL.Application().Workbooks.Open(saved);
            var title = (XL.Worksheet)back.Sheets["Title"];
            Assert.Equal("You must enable Excel macros to run WELRERIO Future Perfect", Cell(title, "C20"));
            // A40 on Title records the name of the sheet that was active at save time.
            Assert.Equal("Reference", Cell(title, "A40"));
            Assert.True(back.Sheets.Cast<XL.Worksheet>().All(ws => ws == title ? ws.Visible == XL.XlSheetVisibility.xlSheetVisible : ws.Visible == XL.XlSheetVisibility.xlSheetVeryHidden));
        }

        [Fact]
        public void BeforeSaveThatFailsSaysSoAndLeavesTheWorkbookUnsaved()
        {
            var h = new Host(Copy());
            // Saved is cleared and FPSaveAsName is set to a path inside a folder that does not
            // exist, so the save has to fail.
            h.Book.Saved = false;
            Props(h).Add("FPSaveAsName", false, Office.MsoDocProperties.msoPropertyTypeString, Path.Combine(_home, "no-such-folder", "model.xlsm"));
            h.Call("beforeSave", "saveAsUI", false);
            Assert.Contains("The save could not be completed", h.Dialogs.All);
            // A failed save leaves Saved false, so the workbook still counts as changed.
            Assert.False(h.Book.Saved);
        }

        [Fact]
        public void BeforeSaveWithoutTitleSheetSavesNothing()
        {
            var path = Copy();
            var h = new Host(path);
            // Clearing A1 on Title removes the flag that marks it as the title sheet.
            h.Sheet("Title").get_Range("A1").Value = null;
            h.Call("beforeSave", "saveAsUI", false);
            Assert.Contains("No sheet flagged as Title Sheet", h.Dialogs.All);
            Assert.Contains("You may not open WELRERIO Future Perfect without a valid Client Code", h.Dialogs.All);
            // The copy on disk still reads the same as the example file, so nothing was written.
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Root, "example", "model.json")), File.ReadAllText(path));
        }

        [Fact]
        public void SetCCStoresTheCodeUpperCase()
        {
            var h = new Host();
            // Two answers: the code typed into the prompt, then OK for the dialog after it.
            h.Dialogs.Answer(Dialogs.Type("beta", "OK"), Dialogs.Click("OK"));
            h.Call("setCC");
            // The prompt shows an empty current code, because the sample model starts without one.
            Assert.Contains("Client Code is presently: \r\n", h.Dialogs.All);
            h.Call("licenseInfo");
            Assert.Contains("Client Code: BETA\r\n   Model Key Expiration: 01/01/2000", h.Dialogs.All);
            // The key after the first set is kept to show that the next two setCC calls leave it
            // alone.
            var key = Props(h)["FuturePerfectKey"].Value;
            // Three answers over two calls: a code typed and then cancelled, then an empty code
            // confirmed and the reset warning cancelled.
            h.Dialogs.Answer(Dialogs.Type("gamma", "Cancel"), Dialogs.Type("", "OK"), Dialogs.Click("Cancel"));
            h.Call("setCC");
            h.Call("setCC");
            Assert.Contains("You are going to reset the client code.  Is that what you want?", h.Dialogs.All);
            Assert.Equal(key, Props(h)["FuturePerfectKey"].Value);
        }

        [Fact]
        public void LicenseInfoListsTheKeys()
        {
            var h = new Host();
            h.Dialogs.Answer(Dialogs.Click("OK"));
            h.Call("licenseInfo");
            Assert.Equal(0, h.RC);
            var msg = h.Dialogs.All;
            // Lines are joined with CRLF and indented by three spaces. The client code and the
            // last user ID are empty in the sample model.
            Assert.StartsWith("WELRERIO Future Perfect: Model Key:\r\n   Client Code: \r\n   Model Key Expiration: 01/01/2000", msg);
            // Running the job records today's date as the last access, formatted month/day/year.
            Assert.Contains("Last Access: " + DateTime.Now.ToString("MM/dd/yyyy"), msg);
            Assert.Contains("Server Lag: 7\r\n   Last Override Key: 2468\r\n   Last UserID: \r\n", msg);
        }

        [Fact]
        public void AboutShowsVersionsAndKeys()
        {
            var h = new Host();
            string[] labels = null;
            // The label texts are copied inside the answer, while the About form still exists.
            h.Dialogs.Answer(Dialogs.Click("OK", f => labels = Dialogs.Controls(f).OfType<Label>().Select(l => l.Text).ToArray()));
            h.Call("about");
            Assert.Equal(0, h.RC);
            Assert.StartsWith("About WELRERIO Future Perfect", h.Dialogs.All);
            Assert.Contains("Version 7.7", labels);
            Assert.Contains("01/01/2000", labels);
            // The version shown must match the assembly version of the core DLL, read from the
            // file next to the test assembly.
            Assert.Contains(System.Reflection.AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "WELRERIO.FuturePerfect.Mcro.Core.dll")).Version.ToString(), labels);
            Assert.Contains("Copyright 2003 - " + DateTime.Now.Year, labels);
        }

        [Fact]
        public void CreateSuperUserFileWritesTheEncodedName()
        {
            var h = new Host();
            var dir = Path.Combine(_home, "WELRERIO");
            // Three calls with one answer each: the first fills the name and ticks the check box,
            // the second types the name, and the third types nothing.
            h.Dialogs.Answer(Dialogs.Click("OK", f =>
            {
                Dialogs.Controls(f).OfType<TextBox>().First().Text = "Jane Doe";
                Dialogs.Controls(f).OfType<CheckBox>().First().Checked = true;
            }), Dialogs.Type("Jane Doe", "OK"), Dialogs.Type("", "OK"));
            h.Call("createSuperUserFile");
            h.Call("createSuperUserFile");
            h.Call("createSuperUserFile");
            // The user file holds an encoded form of the name rather than the plain name, and a
            // second file named after the user holds the same text.
            var user = File.ReadAllText(Path.Combine(dir, "FuturePerfectUser"));
            Assert.NotEqual("", user);
            Assert.DoesNotContain("Jane", user);
            Assert.Equal(user, File.ReadAllText(Path.Combine(dir, "User_Jane Doe")));
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }
    }
}
