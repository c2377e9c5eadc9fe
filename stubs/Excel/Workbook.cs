// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application { Workbooks Workbooks { get; } Workbook ActiveWorkbook { get; } }
    public interface _Workbook { string Name { get; } Names Names { get; } Sheets Sheets { get; } Sheets Worksheets { get; } dynamic CustomDocumentProperties { get; } }
    public interface _Worksheet { string Name { get; } }

    public class Workbooks : IEnumerable
    {
        readonly Application _app;
        internal readonly List<Workbook> List = new List<Workbook>();
        internal Workbooks(Application app) { _app = app; }

        public int Count => List.Count;
        /// <summary>
        /// An integer index outside 1..Count throws ArgumentOutOfRangeException from the list here,
        /// where Excel raises a COMException.
        /// </summary>
        public Workbook this[object Index] => Index is string s
            ? List.FirstOrDefault(w => string.Equals(w.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw new System.Runtime.InteropServices.COMException("Subscript out of range")
            : List[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        // Opens a workbook saved as JSON (see Json.cs); it becomes the active workbook.
        public Workbook Open(string Filename)
        {
            // A file that is already open is loaded again as a second workbook; Excel does not
            // open the same file twice.
            var wb = Json.Load(_app, Path.GetFullPath(Filename));
            List.Add(wb);
            wb.Activate();
            return wb;
        }

        public Workbook Add()
        {
            var wb = new Workbook(_app, Ref.NewName("Book", s => List.Any(w => w.Name == s)));
            var ws = new Worksheet(wb, "Sheet1");
            wb.SheetList.Add(ws);
            wb.ActiveSheetObj = ws;
            List.Add(wb);
            wb.Activate();
            return wb;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Workbook : _Workbook
    {
        internal Application App;
        internal Worksheet ActiveSheetObj;
        [JsonProperty("ActiveSheet", Order = -5)] internal string ActiveName;
        [JsonProperty("Properties", Order = -4)] internal Dictionary<string, object> Properties = new Dictionary<string, object>();
        [JsonProperty("Names", Order = -3)] internal Dictionary<string, string> NameTexts;
        [JsonProperty("Sheets", Order = 100)] internal List<Worksheet> SheetList = new List<Worksheet>();
        [JsonProperty("Colors", Order = -2, NullValueHandling = NullValueHandling.Ignore)] internal int[] Colors;

        internal Workbook() { Names = new Names(this); }
        internal Workbook(Application app, string name) : this() { App = app; FullName = name; }

        internal void Loaded(Application app, string path)
        {
            App = app;
            FullName = path;
            foreach (Worksheet ws in SheetList) { ws.Wb = this; ws.FromJson(); }
            foreach (var kv in NameTexts ?? new Dictionary<string, string>()) Names.Add(kv.Key, kv.Value);
            NameTexts = null;
            ActiveSheetObj = FindSheet(ActiveName) ?? SheetList.FirstOrDefault();
            foreach (Worksheet ws in SheetList) ws.Loaded(this);
            Saved = true;
        }

        [OnSerializing]
        void Saving(StreamingContext c)
        {
            ActiveName = ActiveSheetObj?.Name;
            NameTexts = Names.List.ToDictionary(n => n.Name, n => (string)n.RefersTo);
        }

        [OnSerialized]
        void SavedJson(StreamingContext c) { NameTexts = null; }

        public string FullName { get; private set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";
        public Application Application => App;
        public Names Names { get; }
        public Sheets Worksheets => new Sheets(this);
        public Sheets Sheets => new Sheets(this);
        public dynamic ActiveSheet => ActiveSheetObj;
        public bool Saved { get; set; }
        dynamic _Workbook.CustomDocumentProperties => ((dynamic)this).CustomDocumentProperties;

        internal Worksheet FindSheet(string name) => name == null ? null : SheetList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Activate() { if (App != null) App.ActiveWorkbook = this; }

        public void Save() { Json.Save(this, FullName); Saved = true; }

        // A file format that Excel does not know fails, as in Excel.
        public void SaveAs(object Filename = null, object FileFormat = null, object AddToMru = null)
        {
            if (FileFormat is int f && !Enum.IsDefined(typeof(XlFileFormat), f)) throw new System.Runtime.InteropServices.COMException("SaveAs method of Workbook class failed");
            // Whatever FileFormat and extension are given, the file is written as JSON; Excel
            // writes the requested format.
            FullName = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            Save();
        }

        /// <summary>
        /// No SaveChanges or other argument is taken, and changes are dropped without a prompt;
        /// Excel's Close takes SaveChanges, Filename and RouteWorkbook and may ask to save.
        /// </summary>
        public bool Close()
        {
            App.Workbooks.List.Remove(this);
            if (App.ActiveWorkbook == this) App.ActiveWorkbook = App.Workbooks.List.LastOrDefault();
            return true;
        }

        // The workbook's 56-colour palette, as Excel's Colors property (1-based).
        public dynamic get_Colors(object Index = null)
        {
            int[] p = Colors ?? Palette.Default;
            if (!XR.Missing(Index)) return (double)p[Convert.ToInt32(Index) - 1];
            var a = Array.CreateInstance(typeof(object), new[] { 56 }, new[] { 1 });
            for (int i = 0; i < 56; i++) a.SetValue((double)p[i], i + 1);
            return a;
        }

        public void set_Colors(object Index = null, object RHS = null)
        {
            Colors = (int[])(Colors ?? Palette.Default).Clone();
            var a = (Array)RHS;
            for (int i = 0; i < 56 && i < a.Length; i++) Colors[i] = Convert.ToInt32(a.GetValue(a.GetLowerBound(0) + i));
        }
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook _wb;
        internal Sheets(Workbook wb) { _wb = wb; }
        internal List<Worksheet> List => _wb.SheetList;

        public int Count => List.Count;
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public dynamic this[object Index] => Index is string s
            ? _wb.FindSheet(s) ?? throw new System.Runtime.InteropServices.COMException("Subscript out of range")
            : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= List.Count ? List[Convert.ToInt32(Index) - 1] : throw new System.Runtime.InteropServices.COMException("Subscript out of range");
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var ws = new Worksheet(_wb, Ref.NewName("Sheet", s => _wb.FindSheet(s) != null));
            // Before, Count and Type are ignored; with no After the sheet goes first, whereas
            // Excel puts a new sheet before the active one.
            List.Insert(List.IndexOf((Worksheet)After) + 1, ws);
            ws.Activate();
            return ws;
        }
    }
}
