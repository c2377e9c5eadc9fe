// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Application : _Application
    {
        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public string Version => "16.0";
        public bool Visible { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        // What the macro was started from (a shape's name when a spinner or button was clicked); the host sets it.
        public dynamic Caller { get; set; }

        // The macros that Run was asked to start, in order (there is no VBA here).
        public readonly List<string> RunLog = new List<string>();
        public dynamic Run(object Macro, params object[] Args) { RunLog.Add(Convert.ToString(Macro)); return null; }

        public void Calculate() { }

        Worksheet Sheet => ActiveWorkbook?.ActiveSheetObj ?? throw new System.Runtime.InteropServices.COMException("No active sheet");
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheetObj;
        public Range ActiveCell => Sheet.Active ?? (Range)Sheet.Cells[1, 1];
        public dynamic Selection => SelectedObject ?? Sheet.Sel ?? (Range)Sheet.Cells[1, 1];
        public Range Cells => Sheet.Cells;
        public Range Columns => Sheet.Columns;
        public Names Names => ActiveWorkbook.Names;
        public Sheets Worksheets => ActiveWorkbook.Worksheets;
        public Indexer<Range> Range => new Indexer<Range>((a, b) => get_Range(a, b));
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            if (Cell1 is XR r) return XR.Make(r.Ws, Cell1, Cell2);
            string s = Convert.ToString(Cell1).TrimStart('=');
            return Ref.Parse(ActiveWorkbook, Sheet, s) is XR p ? XR.Make(p.Ws, p, Cell2)
                : throw new System.Runtime.InteropServices.COMException("Method 'Range' of object '_Global' failed");
        }

        // Areas already inside the union are not added again.
        public Range Union(Range Arg1, Range Arg2) =>
            new XR(Arg1.Ws, Arg1.List.Concat(Arg2.List.Where(r => !Arg1.List.Any(x => x.Contains(r.R1, r.C1) && x.Contains(r.R2, r.C2)))).ToList());

        // Selects a range (or a name's range), activating its sheet.
        public void Goto(object Reference = null, object Scroll = null)
        {
            get_Range(Reference).Select();
        }

        // The copied range while Excel is in copy mode.
        internal XR Clip;
        public dynamic CutCopyMode
        {
            set { if (!(value is XlCutCopyMode) && !Convert.ToBoolean(value)) Clip = null; }
        }

        // Asks for a file name with a save dialog; False when cancelled. FileFilter is Excel's "Description (*.ext), *.ext" list.
        public dynamic GetSaveAsFilename(object InitialFilename = null, object FileFilter = null, object FilterIndex = null, object Title = null, object ButtonText = null)
        {
            using (var d = new SaveFileDialog())
            {
                d.FileName = Convert.ToString(InitialFilename);
                d.Title = Convert.ToString(Title);
                var p = Convert.ToString(FileFilter).Split(',').Select(x => x.Trim()).ToList();
                d.Filter = string.Join("|", Enumerable.Range(0, p.Count / 2).Select(i => p[2 * i] + "|" + p[2 * i + 1]));
                return d.ShowDialog() == DialogResult.OK ? (object)d.FileName : false;
            }
        }
    }
}
