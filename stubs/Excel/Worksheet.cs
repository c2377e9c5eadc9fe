// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    internal class Edge
    {
        public int LineStyle = (int)XlLineStyle.xlContinuous, Weight = (int)XlBorderWeight.xlThin;
        public int? Color;
        public Edge Clone() => (Edge)MemberwiseClone();
    }

    internal class Fmt
    {
        public int? Fill, FontColor;
        public int Pattern = (int)Constants.xlNone;
        public bool Bold, Italic, Locked = true, WrapText;
        public double FontSize = 11;
        public object HAlign = (int)XlHAlign.xlHAlignGeneral;
        public Edge Top, Left;
        public Fmt Clone()
        {
            var f = (Fmt)MemberwiseClone();
            f.Top = Top?.Clone(); f.Left = Left?.Clone();
            return f;
        }
        public static readonly Fmt Default = new Fmt();
        // True when the cell looks formatted (the shared top and left edges do not count).
        public bool Visible => Fill != null || FontColor != null || Bold || Italic || !Locked || FontSize != 11
            || !Equals(HAlign, (int)XlHAlign.xlHAlignGeneral);
    }

    internal class Cell
    {
        public object Value;
        public string Formula;
        public bool IsArray;
        public Fmt F = new Fmt();
        public Comment Comment;
        public void ClearValue() { Value = null; Formula = null; IsArray = false; }
        public bool Used => Value != null || Formula != null || Comment != null || F.Visible;
        public Cell Clone() { var c = (Cell)MemberwiseClone(); c.F = F.Clone(); c.Comment = Comment == null ? null : new Comment(Comment.Body) { Visible = Comment.Visible }; return c; }
    }

    internal class LineInfo
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool? Hidden;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public double? Height;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public double? Width;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? OutlineLevel;
        public LineInfo Clone() => (LineInfo)MemberwiseClone();
        [JsonIgnore] public bool Empty => Hidden != true && Height == null && Width == null && (OutlineLevel ?? 1) == 1;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Worksheet : _Worksheet
    {
        internal Workbook Wb;
        internal readonly Dictionary<(int, int), Cell> Map = new Dictionary<(int, int), Cell>();
        internal readonly Dictionary<int, LineInfo> RowInfo = new Dictionary<int, LineInfo>(), ColInfo = new Dictionary<int, LineInfo>();
        internal Range Sel, Active;
        // Range objects' areas, so that a Range follows its cells when cells are inserted or deleted, as in Excel.
        readonly List<WeakReference<List<Rect>>> _live = new List<WeakReference<List<Rect>>>();
        int _livePrune = 1024;
        internal void Track(List<Rect> areas)
        {
            if (_live.Count >= _livePrune) { _live.RemoveAll(w => !w.TryGetTarget(out _)); _livePrune = Math.Max(1024, _live.Count * 2); }
            _live.Add(new WeakReference<List<Rect>>(areas));
        }

        [JsonProperty("Name", Order = -5)] string _name;
        [JsonProperty("Visible", Order = -4)] public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        [JsonProperty("Protected", Order = -3)] public bool ProtectContents { get; private set; }
        [JsonProperty("Cells", Order = -2)] Dictionary<string, JToken> _cells;
        [JsonProperty("Rows", Order = -2, NullValueHandling = NullValueHandling.Ignore)] Dictionary<string, LineInfo> _rows;
        [JsonProperty("Columns", Order = -2, NullValueHandling = NullValueHandling.Ignore)] Dictionary<string, LineInfo> _cols;

        internal Worksheet() { }
        internal Worksheet(Workbook wb, string name) { Wb = wb; _name = name; }

        partial void OnLoaded();
        internal void Loaded(Workbook wb) { Wb = wb; OnLoaded(); }

        public string Name
        {
            get => _name;
            set
            {
                // A taken name throws ArgumentException here; Excel raises a COMException.
                if (Wb != null && Wb.Sheets.List.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("That name is already taken.");
                // Only the length is checked; Excel also rejects an empty name and the characters
                // : \ / ? * [ ].
                if (value.Length > 31) throw new System.Runtime.InteropServices.COMException("A sheet name has at most 31 characters.");
                _name = value;
            }
        }
        public Workbook Parent => Wb;
        public Application Application => Wb?.Application;
        public int Index => Wb.Sheets.List.IndexOf(this) + 1;
        public Range Cells => new Range(this, new Rect(1, 1, Rect.MaxRow, Rect.MaxCol));
        public Range Rows => new Range(this, new Rect(1, 1, Rect.MaxRow, Rect.MaxCol), XR.Kind.Rows);
        public Range Columns => new Range(this, new Rect(1, 1, Rect.MaxRow, Rect.MaxCol), XR.Kind.Columns);
        public Indexer<Range> Range => new Indexer<Range>((a, b) => get_Range(a, b));
        public Outline Outline => new Outline(this);
        public bool EnableOutlining { get; set; }
        public Sort Sort => _sort ?? (_sort = new Sort());
        Sort _sort;

        public Range get_Range(object Cell1, object Cell2 = null) => XR.Make(this, Cell1, Cell2);

        public Range UsedRange
        {
            get
            {
                var used = Map.Where(kv => kv.Value.Used).Select(kv => kv.Key).ToList();
                if (used.Count == 0) return new Range(this, new Rect(1, 1, 1, 1));
                return new Range(this, new Rect(used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2)));
            }
        }

        internal Cell Get(int r, int c, bool create = false)
        {
            if (Map.TryGetValue((r, c), out Cell cell) || !create) return cell;
            return Map[(r, c)] = new Cell();
        }

        internal LineInfo Line(bool row, int i, bool create = false)
        {
            var d = row ? RowInfo : ColInfo;
            if (d.TryGetValue(i, out LineInfo li) || !create) return li;
            return d[i] = new LineInfo();
        }

        public void Activate()
        {
            Wb.Activate();
            Wb.ActiveSheetObj = this;
        }
        /// <summary>
        /// Replace is ignored, so Select(false) does not group sheets as it does in Excel.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        public void Delete()
        {
            // The last sheet can be deleted here, leaving no active sheet; Excel refuses to delete
            // a workbook's last visible sheet and may ask for confirmation.
            Wb.Sheets.List.Remove(this);
            if (Wb.ActiveSheetObj == this) Wb.ActiveSheetObj = Wb.Sheets.List.FirstOrDefault();
        }

        /// <summary>
        /// UserInterfaceOnly is ignored and no password is taken; in Excel, UserInterfaceOnly lets
        /// code change a sheet that the user cannot.
        /// </summary>
        public void Protect(object UserInterfaceOnly = null) => ProtectContents = true;

        public void Unprotect() => ProtectContents = false;

        // Pastes the clipboard at the selection.
        public void Paste(object Destination = null, object Link = null) => (Sel ?? (Range)Cells[1, 1]).PasteSpecial();

        /// <summary>
        /// Every argument is ignored and the clipboard is pasted as by Paste; Excel's PasteSpecial
        /// uses Format to choose the clipboard format.
        /// </summary>
        public void PasteSpecial(object Format = null, object Link = null, object DisplayAsIcon = null, object IconFileName = null,
            object IconIndex = null, object IconLabel = null, object NoHTMLFormatting = null) => Paste();

        // Rows (or columns) first..first+count-1 are inserted or deleted within columns (or rows) from..to; cells, lines,
        // names, formulas and objects move as in Excel.
        internal void Shift(bool rows, bool insert, int first, int count, int from, int to)
        {
            int last = first + count - 1, max = rows ? Rect.MaxRow : Rect.MaxCol, omax = rows ? Rect.MaxCol : Rect.MaxRow;
            bool whole = from == 1 && to == omax;
            Func<(int, int), int> along = k => rows ? k.Item1 : k.Item2, across = k => rows ? k.Item2 : k.Item1;
            Func<int, int, (int, int)> key = (a, b) => rows ? (a, b) : (b, a);
            var moved = new Dictionary<(int, int), Cell>();
            foreach (var kv in Map)
            {
                int a = along(kv.Key), b = across(kv.Key);
                if (b < from || b > to || a < first) { moved[kv.Key] = kv.Value; continue; }
                if (insert) { if (a + count <= max) moved[key(a + count, b)] = kv.Value; }
                else if (a > last) moved[key(a - count, b)] = kv.Value;
            }
            Map.Clear();
            foreach (var kv in moved) Map[kv.Key] = kv.Value;
            if (whole)
            {
                var d = rows ? RowInfo : ColInfo;
                var lines = d.ToList();
                d.Clear();
                foreach (var kv in lines)
                    if (kv.Key < first) d[kv.Key] = kv.Value;
                    else if (insert) d[kv.Key + count] = kv.Value;
                    else if (kv.Key > last) d[kv.Key - count] = kv.Value;
            }
            if (insert && first > 1)
            {
                // Inserted cells take the format of the line before them.
                for (int b = from; b <= to; b++)
                {
                    if (!Map.TryGetValue(key(first - 1, b), out Cell src)) continue;
                    for (int a = first; a <= last; a++) { var c = Get(rows ? a : b, rows ? b : a, true); c.F = src.F.Clone(); if (rows) c.F.Top = null; else c.F.Left = null; }
                }
                if (whole && Line(rows, first - 1) is LineInfo li)
                    for (int a = first; a <= last; a++) { var n = li.Clone(); n.Hidden = null; (rows ? RowInfo : ColInfo)[a] = n; }
            }
            Func<int, int, int, int, int[]> adjust = (a1, b1, a2, b2) =>
            {
                if (b1 < from || b2 > to) return new[] { a1, b1, a2, b2 };
                if (a1 == 1 && a2 == max) return new[] { a1, b1, a2, b2 };
                if (insert)
                {
                    if (a1 >= first) { a1 += count; a2 += count; } else if (a2 >= first) a2 += count;
                    if (a1 > max) return null;
                    a2 = Math.Min(a2, max);
                }
                else if (a2 >= first)
                {
                    if (a1 > last) { a1 -= count; a2 -= count; }
                    else
                    {
                        int n1 = a1 < first ? a1 : first, n2 = a2 > last ? a2 - count : first - 1;
                        if (n2 < n1) return null;
                        a1 = n1; a2 = n2;
                    }
                }
                return new[] { a1, b1, a2, b2 };
            };
            Func<int[], int[]> map = v =>
            {
                var r = rows ? adjust(v[0], v[1], v[2], v[3]) : adjust(v[1], v[0], v[3], v[2]);
                return r == null ? null : rows ? r : new[] { r[1], r[0], r[3], r[2] };
            };
            foreach (DefinedName n in Wb.Names.List) n.Adjust(this, map);
            foreach (var l in _live.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null).Distinct().ToList())
                for (int i = 0; i < l.Count; i++) { var v = map(new[] { l[i].R1, l[i].C1, l[i].R2, l[i].C2 }); if (v != null) l[i] = new Rect(v[0], v[1], v[2], v[3]); }
            foreach (Worksheet ws in Wb.Sheets.List)
                foreach (Cell c in ws.Map.Values.Where(c => c.Formula != null))
                    c.Formula = Ref.Rewrite(c.Formula, (sn, v, abs) => (sn == null ? ws : Wb.FindSheet(sn)) == this ? map(v) : v);
            ShiftObjects(rows, insert, first, last, from, to, whole);
        }

        [OnSerializing]
        void Saving(StreamingContext c)
        {
            _cells = new Dictionary<string, JToken>();
            foreach (var kv in Map.OrderBy(k => k.Key.Item1).ThenBy(k => k.Key.Item2))
            {
                var t = Json.CellToJson(Wb, kv.Value);
                if (t != null) _cells[Ref.ColName(kv.Key.Item2) + kv.Key.Item1] = t;
            }
            _rows = RowInfo.Where(kv => !kv.Value.Empty).OrderBy(kv => kv.Key).ToDictionary(kv => kv.Key.ToString(), kv => kv.Value);
            _cols = ColInfo.Where(kv => !kv.Value.Empty).OrderBy(kv => kv.Key).ToDictionary(kv => kv.Key.ToString(), kv => kv.Value);
            if (Sel != null) (WindowView ?? (WindowView = new View())).Selection = Sel.get_Address(false, false);
            if (_rows.Count == 0) _rows = null;
            if (_cols.Count == 0) _cols = null;
        }

        [OnSerialized]
        void Saved(StreamingContext c) { _cells = null; _rows = null; _cols = null; }

        internal void FromJson()
        {
            foreach (var kv in _cells ?? new Dictionary<string, JToken>())
            {
                if (!Ref.TryArea(kv.Key, out Rect r)) throw new FormatException("Bad cell address " + kv.Key + " on sheet " + Name);
                Json.CellFromJson(Wb, this, r.R1, r.C1, kv.Value);
            }
            foreach (var kv in _rows ?? new Dictionary<string, LineInfo>()) RowInfo[int.Parse(kv.Key)] = kv.Value;
            foreach (var kv in _cols ?? new Dictionary<string, LineInfo>())
                ColInfo[int.TryParse(kv.Key, out int n) ? n : Ref.ColNumber(kv.Key)] = kv.Value;
            if (WindowView?.Selection != null && (Sel = Ref.Parse(Wb, this, WindowView.Selection)) != null) Active = new Range(this, new Rect(Sel.Row, Sel.Column, Sel.Row, Sel.Column));
            _cells = null; _rows = null; _cols = null;
        }
    }

    // Indexed properties (Range[...], Offset[...], Address[...]) as C# writes them against Excel's interop.
    public sealed class Indexer<T>
    {
        readonly Func<object, object, T> _f;
        internal Indexer(Func<object, object, T> f) { _f = f; }
        public T this[object A, object B = null] => _f(A, B);
    }

    public class Outline
    {
        readonly Worksheet _ws;
        internal Outline(Worksheet ws) { _ws = ws; }
        public XlSummaryRow SummaryRow { get; set; }

        // Shows outline levels up to RowLevels; deeper grouped rows are hidden, rows in no group keep their state.
        public void ShowLevels(object RowLevels = null)
        {
            // Columns are not handled, and an omitted RowLevels converts to 0, which hides every
            // grouped row; Excel leaves rows unchanged when RowLevels is omitted.
            foreach (var li in _ws.RowInfo.Values.Where(li => (li.OutlineLevel ?? 1) > 1)) li.Hidden = li.OutlineLevel > Convert.ToInt32(RowLevels);
        }
    }
}
