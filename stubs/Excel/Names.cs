// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    public interface Name
    {
        string Name { get; }
        dynamic RefersTo { get; }
        XR RefersToRange { get; }
        void Delete();
    }

    // A workbook name: a sheet and its areas (kept as numbers, so that inserted rows and renamed sheets follow),
    // or any other formula text.
    public sealed class DefinedName : Name
    {
        readonly Workbook _wb;
        internal Worksheet Sheet;
        internal List<Rect> Areas;
        string _other;
        internal DefinedName(Workbook wb, string name) { _wb = wb; Name = name; }

        public string Name { get; }

        internal void Set(string refersTo)
        {
            Sheet = null; Areas = null; _other = refersTo;
            if (refersTo == null || !refersTo.StartsWith("=")) return;
            string body = refersTo.Substring(1).Trim();
            if (!body.Contains("!")) return;
            var r = Ref.Parse(_wb, _wb.ActiveSheetObj, body);
            if (r == null || Ref.SplitTop(body, ',').Any(p => !p.Contains("!"))) return;
            Sheet = r.Ws; Areas = r.List; _other = null;
        }

        public dynamic RefersTo
        {
            get => Areas == null ? _other : "=" + string.Join(",", Areas.Select(a => Ref.SheetPrefix(Sheet.Name) + Ref.Address(a)));
            set => Set(Convert.ToString(value));
        }

        public dynamic RefersToR1C1
        {
            set => Set(Ref.FromR1C1(Convert.ToString(value), 1, 1));
        }

        public XR RefersToRange => Areas != null && _wb.Sheets.List.Contains(Sheet) ? new XR(Sheet, Areas.ToList())
            : throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");

        public void Delete() => _wb.Names.List.Remove(this);

        // Rows or columns of ws were inserted or deleted: map gives each area's new place, or null when it is gone.
        internal void Adjust(Worksheet ws, Func<int[], int[]> map)
        {
            if (Sheet != ws || Areas == null) return;
            var n = Areas.Select(a => map(new[] { a.R1, a.C1, a.R2, a.C2 })).ToList();
            if (n.Any(a => a == null)) { _other = "=" + Ref.SheetPrefix(Sheet.Name) + "#REF!"; Areas = null; Sheet = null; return; }
            Areas = n.Select(a => new Rect(a[0], a[1], a[2], a[3])).ToList();
        }
    }

    public class Names : IEnumerable
    {
        readonly Workbook _wb;
        internal readonly List<DefinedName> List = new List<DefinedName>();
        internal Names(Workbook wb) { _wb = wb; }

        public int Count => List.Count;

        internal DefinedName Find(string name)
        {
            // Sheet-scoped names do not exist here, so a "Sheet1!x" lookup falls back to the
            // workbook name x, where Excel looks only for Sheet1's own name.
            string n = name.Contains("!") ? name.Substring(name.LastIndexOf('!') + 1) : name;
            return List.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? List.FirstOrDefault(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase));
        }

        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null,
            object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string name = Convert.ToString(Name);
            if (!IsValid(name)) throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");
            var n = Find(name);
            if (n == null) List.Add(n = new DefinedName(_wb, name));
            // Visible is ignored, so a name added with Visible False is listed like any other,
            // while Excel hides it.
            if (!XR.Missing(RefersTo)) n.RefersTo = RefersTo;
            else n.RefersToR1C1 = RefersToR1C1;
            return n;
        }

        static readonly Regex Valid = new Regex(@"^[\p{L}_\\][\p{L}\d_.\\]*$"), A1 = new Regex(@"^([A-Za-z]{1,3})(\d{1,7})$"),
            R1C1 = new Regex(@"^([Rr]\d*[Cc]\d*|[RrCc])$");

        // Excel's rule: a letter, '_' or '\' first, then letters, digits, '_', '.' and '\'; never a cell reference.
        static bool IsValid(string name)
        {
            var m = A1.Match(name);
            bool cell = m.Success && Ref.ColNumber(m.Groups[1].Value) <= Rect.MaxCol && int.Parse(m.Groups[2].Value) is int r && r >= 1 && r <= Rect.MaxRow;
            return Valid.IsMatch(name) && !cell && !R1C1.IsMatch(name);
        }

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            // A numeric Index fails the string cast here, while Excel's Names.Item also accepts a
            // position.
            return Find((string)Index) ?? throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");
        }

        public Name _Default(object Index = null, object IndexLocal = null, object RefersTo = null) => Item(Index, IndexLocal, RefersTo);

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }
}
