// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections.Generic;
using System.Linq;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    // Excel's 56-colour palette as RGB; Color values are R + G*256 + B*65536.
    internal static class Palette
    {
        public static readonly int[] Default = new[] {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF, 0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080,
            0xC0C0C0, 0x808080, 0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF, 0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF,
            0x800080, 0x800000, 0x008080, 0x0000FF, 0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99, 0x3366FF, 0x33CCCC,
            0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696, 0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333 }
            .Select(rgb => (rgb >> 16) | (rgb & 0xFF00) | ((rgb & 0xFF) << 16)).ToArray();

        static int[] Of(Workbook wb) => wb?.Colors ?? Default;
        public static int Color(Workbook wb, int index) => Of(wb)[index - 1];

        public static int Index(Workbook wb, int color)
        {
            int[] p = Of(wb);
            int best = 0;
            double dist = double.MaxValue;
            for (int i = 0; i < p.Length; i++)
            {
                int dr = (p[i] & 0xFF) - (color & 0xFF), dg = ((p[i] >> 8) & 0xFF) - ((color >> 8) & 0xFF), db = ((p[i] >> 16) & 0xFF) - ((color >> 16) & 0xFF);
                double d = dr * dr + dg * dg + db * db;
                if (d < dist) { dist = d; best = i; }
            }
            return best + 1;
        }

        // A ColorIndex value to a colour, or null for none/automatic.
        public static int? FromIndex(Workbook wb, object v)
        {
            int i = Convert.ToInt32(v);
            return i >= 1 && i <= 56 ? Color(wb, i) : (int?)null;
        }
    }

    public class Interior
    {
        readonly Workbook _wb;
        readonly Func<IEnumerable<Fmt>> _get;
        readonly Action<Action<Fmt>> _set;
        internal Interior(Workbook wb, Func<IEnumerable<Fmt>> get, Action<Action<Fmt>> set) { _wb = wb; _get = get; _set = set; }

        public dynamic Color
        {
            get => XR.Same(_get().Select(f => (object)(double)(f.Fill ?? 0xFFFFFF)));
            set => _set(f => { f.Fill = Convert.ToInt32(value); f.Pattern = (int)Constants.xlSolid; });
        }
        public dynamic ColorIndex
        {
            get => XR.Same(_get().Select(f => (object)(f.Fill == null ? (int)XlColorIndex.xlColorIndexNone : Palette.Index(_wb, f.Fill.Value))));
            set => _set(f => { f.Fill = Palette.FromIndex(_wb, value); f.Pattern = f.Fill == null ? (int)Constants.xlNone : (int)Constants.xlSolid; });
        }
        public dynamic Pattern
        {
            get => XR.Same(_get().Select(f => (object)f.Pattern));
            set => _set(f => { f.Pattern = Convert.ToInt32(value); if (f.Pattern == (int)Constants.xlNone) f.Fill = null; else if (f.Fill == null) f.Fill = 0xFFFFFF; });
        }
    }

    public class Font
    {
        readonly Workbook _wb;
        readonly Func<IEnumerable<Fmt>> _get;
        readonly Action<Action<Fmt>> _set;
        internal Font(Workbook wb, Func<IEnumerable<Fmt>> get, Action<Action<Fmt>> set) { _wb = wb; _get = get; _set = set; }

        public dynamic Bold { get => XR.Same(_get().Select(f => (object)f.Bold)); set => _set(f => f.Bold = Convert.ToBoolean(value)); }
        public dynamic Italic { get => XR.Same(_get().Select(f => (object)f.Italic)); set => _set(f => f.Italic = Convert.ToBoolean(value)); }
        public dynamic Size { get => XR.Same(_get().Select(f => (object)f.FontSize)) ?? DBNull.Value; set => _set(f => f.FontSize = Convert.ToDouble(value)); }
        public dynamic ColorIndex
        {
            get => XR.Same(_get().Select(f => (object)(f.FontColor == null ? (int)XlColorIndex.xlColorIndexAutomatic : Palette.Index(_wb, f.FontColor.Value))));
            set => _set(f => f.FontColor = Palette.FromIndex(_wb, value));
        }
    }

    public class Borders
    {
        readonly XR _r;
        internal Borders(XR r) { _r = r; }
        static readonly XlBordersIndex[] Around = { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlInsideVertical, XlBordersIndex.xlInsideHorizontal };
        public Border this[XlBordersIndex Index] => new Border(_r, Index);
        IEnumerable<Border> All => Around.Select(i => this[i]);
        public dynamic ColorIndex { get => XR.Same(All.Select(b => (object)b.ColorIndex)); set { foreach (var b in All) b.ColorIndex = value; } }
    }

    // One edge kind of a range. Neighbouring cells share an edge: a cell's bottom is the top of the cell below it,
    // and its right the left of the cell to its right.
    public class Border
    {
        readonly XR _r;
        readonly XlBordersIndex _i;
        internal Border(XR r, XlBordersIndex i) { _r = r; _i = i; }

        IEnumerable<(int, int, int)> Slots()
        {
            foreach (Rect a in _r.List)
            {
                Rect f = a;
                if ((long)f.Rows * f.Cols > 100000) f = _r.InUse(f);
                switch (_i)
                {
                    case XlBordersIndex.xlEdgeTop: for (int c = f.C1; c <= f.C2; c++) yield return (f.R1, c, 0); break;
                    case XlBordersIndex.xlEdgeBottom: for (int c = f.C1; c <= f.C2; c++) yield return (f.R2 + 1, c, 0); break;
                    case XlBordersIndex.xlEdgeLeft: for (int r = f.R1; r <= f.R2; r++) yield return (r, f.C1, 1); break;
                    case XlBordersIndex.xlEdgeRight: for (int r = f.R1; r <= f.R2; r++) yield return (r, f.C2 + 1, 1); break;
                    case XlBordersIndex.xlInsideHorizontal: for (int r = f.R1 + 1; r <= f.R2; r++) for (int c = f.C1; c <= f.C2; c++) yield return (r, c, 0); break;
                    case XlBordersIndex.xlInsideVertical: for (int r = f.R1; r <= f.R2; r++) for (int c = f.C1 + 1; c <= f.C2; c++) yield return (r, c, 1); break;
                }
            }
        }

        static Edge Get(Fmt f, int k) => k == 0 ? f.Top : f.Left;
        static void Put(Fmt f, int k, Edge e) { if (k == 0) f.Top = e; else f.Left = e; }

        IEnumerable<Edge> Edges() => Slots().Where(s => s.Item1 <= Rect.MaxRow && s.Item2 <= Rect.MaxCol).Select(s => { var c = _r.Ws.Get(s.Item1, s.Item2); return c == null ? null : Get(c.F, s.Item3); });

        void Set(Action<Edge> a, bool clear = false)
        {
            foreach (var s in Slots().Where(s => s.Item1 <= Rect.MaxRow && s.Item2 <= Rect.MaxCol).ToList())
            {
                var c = _r.Ws.Get(s.Item1, s.Item2, !clear);
                if (c == null) continue;
                if (clear) { Put(c.F, s.Item3, null); continue; }
                var e = Get(c.F, s.Item3);
                if (e == null) Put(c.F, s.Item3, e = new Edge());
                a(e);
            }
        }

        public dynamic LineStyle
        {
            get => XR.Same(Edges().Select(e => (object)(e?.LineStyle ?? (int)XlLineStyle.xlLineStyleNone)));
            set { int v = Convert.ToInt32(value); if (v == (int)XlLineStyle.xlLineStyleNone) Set(null, true); else Set(e => e.LineStyle = v); }
        }
        public dynamic Weight { get => XR.Same(Edges().Select(e => (object)(e?.Weight ?? (int)XlBorderWeight.xlThin))); set => Set(e => e.Weight = Convert.ToInt32(value)); }
        public dynamic ColorIndex
        {
            get => XR.Same(Edges().Select(e => (object)(e == null ? (int)XlColorIndex.xlColorIndexNone : e.Color == null ? (int)XlColorIndex.xlColorIndexAutomatic : Palette.Index(_r.Ws.Wb, e.Color.Value))));
            set { int v = Convert.ToInt32(value); if (v == (int)XlColorIndex.xlColorIndexNone) Set(null, true); else Set(e => e.Color = Palette.FromIndex(_r.Ws.Wb, v)); }
        }
    }

    public class Comment
    {
        internal string Body;
        internal Cell Cell;
        internal Comment(string text) { Body = text; }
        public bool Visible { get; set; }
        public dynamic Shape { get; } = new CommentShape();
        public string Text() => Body;
        public void Delete() { if (Cell != null) Cell.Comment = null; }
    }

    public class CommentShape
    {
        public double Width { get; set; } = 96;
        /// <summary>
        /// RelativeToOriginalSize and Scale are ignored, so the factor always multiplies the
        /// current width, as Excel does only when RelativeToOriginalSize is false.
        /// </summary>
        public void ScaleWidth(float Factor, object RelativeToOriginalSize, object Scale = null) => Width *= Factor;
    }

    public class FormatConditions
    {
        readonly XR _r;
        internal FormatConditions(XR r) { _r = r; }

        /// <summary>
        /// Operator and Formula1 are dropped and the returned condition is stored nowhere, so its
        /// Font and Interior settings never reach the range's cells; in Excel, Add keeps a live
        /// condition on the range.
        /// </summary>
        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null) => new FormatCondition(_r);
    }

    public class FormatCondition
    {
        readonly Fmt _f = new Fmt();
        readonly Workbook _wb;
        internal FormatCondition(XR r) { _wb = r.Ws.Wb; }
        public Font Font => new Font(_wb, () => new[] { _f }, a => a(_f));
        public Interior Interior => new Interior(_wb, () => new[] { _f }, a => a(_f));
    }

    // A worksheet's sort settings (Excel 2007 and later): fields, range, header; Apply sorts.
    public class Sort
    {
        XR _range;
        public SortFields SortFields { get; } = new SortFields();
        public XlYesNoGuess Header { get; set; } = XlYesNoGuess.xlNo;
        public bool MatchCase { get; set; }
        public XlSortOrientation Orientation { get; set; } = XlSortOrientation.xlSortColumns;
        public XlSortMethod SortMethod { get; set; }
        public void SetRange(XR Rng) => _range = Rng;
        /// <summary>
        /// MatchCase, Orientation and SortMethod are stored, but Apply passes none of them on,
        /// unlike Excel's Apply, which uses all three.
        /// </summary>
        public void Apply() => _range.SortBy(SortFields.List.Select(f => f.Key).ToList(), Header);
    }

    public class SortFields
    {
        internal readonly List<SortField> List = new List<SortField>();
        public void Clear() => List.Clear();
        /// <summary>
        /// SortOn, Order, CustomOrder and DataOption are ignored, so a field names only its key; in
        /// Excel an xlDescending field sorts the other way.
        /// </summary>
        public SortField Add(XR Key, object SortOn = null, object Order = null, object CustomOrder = null, object DataOption = null)
        {
            var f = new SortField { Key = Key };
            List.Add(f);
            return f;
        }
    }

    public class SortField
    {
        public XR Key { get; internal set; }
    }
}
