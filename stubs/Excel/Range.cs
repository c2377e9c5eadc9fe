// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Range : IEnumerable
    {
        internal enum Kind { Cells, Rows, Columns }
        internal readonly Worksheet Ws;
        internal readonly List<Rect> List;
        internal readonly Kind K;

        internal Range(Worksheet ws, Rect r, Kind k = Kind.Cells) : this(ws, new List<Rect> { r }, k) { }
        internal Range(Worksheet ws, List<Rect> areas, Kind k = Kind.Cells) { Ws = ws; List = areas; K = k; ws?.Track(areas); }

        internal static bool Missing(object o) => o == null || o is System.Reflection.Missing;
        internal Rect First => List[0];

        // Range(Cell1, Cell2): an address or name, or the box spanning two ranges.
        internal static Range Make(Worksheet ws, object a, object b)
        {
            Range ra = a as Range ?? Ref.Parse(ws.Wb, ws, Convert.ToString(a));
            if (ra == null) throw new System.Runtime.InteropServices.COMException("Method 'Range' of object '_Worksheet' failed");
            if (Missing(b)) return ra;
            Range rb = b as Range ?? Ref.Parse(ws.Wb, ws, Convert.ToString(b));
            var all = ra.List.Concat(rb.List).ToList();
            return new Range(ra.Ws, new Rect(all.Min(x => x.R1), all.Min(x => x.C1), all.Max(x => x.R2), all.Max(x => x.C2)));
        }

        internal static Range Join(Range a, Range b) => new Range(a.Ws, a.List.Concat(b.List).ToList());

        public Worksheet Worksheet => Ws;
        public Application Application => Ws.Application;
        public int Row => First.R1;
        public int Column => First.C1;
        public Range Cells => new Range(Ws, List);
        public Range Rows => new Range(Ws, List, Kind.Rows);
        public Range Columns => new Range(Ws, List, Kind.Columns);
        public Range EntireRow => new Range(Ws, List.Select(r => new Rect(r.R1, 1, r.R2, Rect.MaxCol)).ToList(), Kind.Rows);
        public Range EntireColumn => new Range(Ws, List.Select(r => new Rect(1, r.C1, Rect.MaxRow, r.C2)).ToList(), Kind.Columns);
        public Areas Areas => new Areas(this);

        public int Count => K == Kind.Rows ? First.Rows : K == Kind.Columns ? First.Cols : (int)Math.Min(int.MaxValue, List.Sum(r => (long)r.Rows * r.Cols));

        public dynamic this[object RowIndex, object ColumnIndex = null] => ItemAt(RowIndex, ColumnIndex);

        internal Range ItemAt(object RowIndex, object ColumnIndex)
        {
            Rect f = First;
            if (Missing(ColumnIndex))
            {
                if (K == Kind.Rows) { int i = Within(f.R1 + Convert.ToInt32(RowIndex) - 1, Rect.MaxRow); return new Range(Ws, new Rect(i, f.C1, i, f.C2), Kind.Rows); }
                if (K == Kind.Columns)
                {
                    if (RowIndex is string s) return new Range(Ws, Ref.Parse(Ws.Wb, Ws, s.Contains(":") ? s : s + ":" + s).First, Kind.Columns);
                    int i = Within(f.C1 + Convert.ToInt32(RowIndex) - 1, Rect.MaxCol);
                    return new Range(Ws, new Rect(f.R1, i, f.R2, i), Kind.Columns);
                }
                int n = Convert.ToInt32(RowIndex) - 1;
                return Cell(f.R1 + n / f.Cols, f.C1 + n % f.Cols);
            }
            int c = ColumnIndex is string cs ? Ref.ColNumber(cs) : Convert.ToInt32(ColumnIndex);
            return Cell(f.R1 + Convert.ToInt32(RowIndex) - 1, f.C1 + c - 1);
        }

        Range Cell(int r, int c) => new Range(Ws, new Rect(Within(r, Rect.MaxRow), Within(c, Rect.MaxCol), r, c));

        static int Within(int i, int max) => i >= 1 && i <= max ? i
            : throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");

        public Indexer<Range> Offset => new Indexer<Range>((r, c) => get_Offset(r, c));
        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = Missing(RowOffset) ? 0 : Convert.ToInt32(RowOffset), dc = Missing(ColumnOffset) ? 0 : Convert.ToInt32(ColumnOffset);
            // Any offset is accepted here, even one that moves the range off the sheet. Excel
            // raises error 1004 for that.
            return new Range(Ws, List.Select(r => new Rect(r.R1 + dr, r.C1 + dc, r.R2 + dr, r.C2 + dc)).ToList());
        }

        public Indexer<Range> Resize => new Indexer<Range>((r, c) => get_Resize(r, c));
        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            Rect f = First;
            int rows = Missing(RowSize) ? f.Rows : Convert.ToInt32(RowSize), cols = Missing(ColumnSize) ? f.Cols : Convert.ToInt32(ColumnSize);
            return new Range(Ws, new Rect(f.R1, f.C1, f.R1 + rows - 1, f.C1 + cols - 1));
        }

        public Indexer<string> Address => new Indexer<string>((r, c) => get_Address(r, c));
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1)
        {
            bool ar = Missing(RowAbsolute) || Convert.ToBoolean(RowAbsolute), ac = Missing(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            return string.Join(",", List.Select(r => Ref.Address(r, ar, ac)));
        }

        // Every cell position of the range; for very large ranges, only the cells that hold something.
        internal IEnumerable<(int, int)> Positions()
        {
            foreach (Rect r in List)
            {
                if ((long)r.Rows * r.Cols <= 100000)
                {
                    for (int i = r.R1; i <= r.R2; i++)
                        for (int j = r.C1; j <= r.C2; j++) yield return (i, j);
                }
                else foreach (var k in Ws.Map.Keys.Where(k => r.Contains(k.Item1, k.Item2)).OrderBy(k => k.Item1).ThenBy(k => k.Item2).ToList()) yield return k;
            }
        }

        internal IEnumerable<Fmt> Formats() => Positions().Select(p => Ws.Get(p.Item1, p.Item2)?.F ?? Fmt.Default);
        internal void Format(Action<Fmt> a) { foreach (var p in Positions().ToList()) a(Ws.Get(p.Item1, p.Item2, true).F); }

        internal static dynamic Same(IEnumerable<object> xs)
        {
            object first = null;
            bool any = false;
            foreach (object x in xs)
            {
                if (!any) { first = x; any = true; }
                else if (!Equals(first, x)) return null;
            }
            return first;
        }

        IEnumerable<Range> Lines(bool rows) => List.SelectMany(r => rows
            ? Enumerable.Range(r.R1, r.Rows).Select(i => new Range(Ws, new Rect(i, r.C1, i, r.C2), Kind.Rows))
            : Enumerable.Range(r.C1, r.Cols).Select(i => new Range(Ws, new Rect(r.R1, i, r.R2, i), Kind.Columns)));

        public IEnumerator GetEnumerator() => (K == Kind.Cells ? Positions().Select(p => Cell(p.Item1, p.Item2)) : Lines(K == Kind.Rows)).GetEnumerator();

        // ---- values and formulas

        internal static object Normalize(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s:
                    if (s.Length == 0) return null;
                    // Only invariant-culture numbers are converted in this stub. Excel also turns
                    // strings that look like dates, times, percentages or currency into values,
                    // using the user's locale.
                    if (s[0] == '\'') return s.Substring(1); // a leading apostrophe makes the rest text
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                    return s;
                case bool _: case double _: case DateTime _: return v;
                case System.Reflection.Missing _: return null;
                default: return v is IConvertible && !(v is char) ? Convert.ToDouble(v) : (object)Convert.ToString(v);
            }
        }

        void SetOne(int r, int c, object v)
        {
            var cell = Ws.Get(r, c, v != null);
            if (cell == null) return;
            cell.IsArray = false;
            // A formula is stored but never calculated, so reading Value from a formula cell gives
            // null here. Excel returns the computed result.
            if (v is string s && s.StartsWith("=") && s.Length > 1) { cell.Formula = s; cell.Value = null; }
            else { cell.Formula = null; cell.Value = Normalize(v); }
        }

        object GetOne(int r, int c) => Ws.Get(r, c)?.Value;

        internal object Grid(Func<int, int, object> one)
        {
            Rect f = First;
            if (f.Rows == 1 && f.Cols == 1) return one(f.R1, f.C1);
            var a = (object[,])Array.CreateInstance(typeof(object), new[] { f.Rows, f.Cols }, new[] { 1, 1 });
            for (int i = 0; i < f.Rows; i++)
                for (int j = 0; j < f.Cols; j++) a[i + 1, j + 1] = one(f.R1 + i, f.C1 + j);
            return a;
        }

        internal void Fill(object v, Action<int, int, object> one)
        {
            if (v is Array arr && arr.Rank == 2)
            {
                Rect f = First;
                int lr = arr.GetLowerBound(0), lc = arr.GetLowerBound(1);
                for (int i = 0; i < f.Rows && i < arr.GetLength(0); i++)
                    for (int j = 0; j < f.Cols && j < arr.GetLength(1); j++) one(f.R1 + i, f.C1 + j, arr.GetValue(lr + i, lc + j));
            }
            else if (v is Array a1 && a1.Rank == 1)
            {
                Rect f = First;
                for (int j = 0; j < f.Cols && j < a1.Length; j++) one(f.R1, f.C1 + j, a1.GetValue(a1.GetLowerBound(0) + j));
            }
            else foreach (var p in Positions().ToList()) one(p.Item1, p.Item2, v);
        }

        public dynamic Value { get => Grid(GetOne); set => Fill((object)value, SetOne); }
        public dynamic get_Value(object RangeValueDataType = null) => Value;
        public void set_Value(object RangeValueDataType = null, object RHS = null) => Value = RHS;
        /// <summary>
        /// When the cells' texts differ, this stub returns "". Excel returns null for a multi-cell
        /// range whose texts are not all the same.
        /// </summary>
        public dynamic Text => Grid((r, c) => Ref.Text(GetOne(r, c))) is string s ? s : Same(Positions().Select(p => (object)Ref.Text(GetOne(p.Item1, p.Item2)))) ?? "";

        object FormulaOne(int r, int c)
        {
            var cell = Ws.Get(r, c);
            return cell?.Formula ?? (cell?.Value == null ? "" : cell.Value is double d ? d.ToString(CultureInfo.InvariantCulture) : Ref.Text(cell.Value));
        }

        public dynamic Formula { get => Grid(FormulaOne); set => Fill((object)value, SetOne); }
        // An array formula is entered in R1C1 style, as the code writes it.
        public dynamic FormulaArray
        {
            get => Formula;
            set => Fill((object)value, (r, c, v) => { SetOne(r, c, v is string s ? Ref.FromR1C1(s, r, c) : v); if (Ws.Get(r, c)?.Formula is string) Ws.Get(r, c).IsArray = true; });
        }
        public dynamic FormulaR1C1
        {
            get => Grid((r, c) => Ref.ToR1C1((string)FormulaOne(r, c), r, c));
            set => Fill((object)value, (r, c, v) => SetOne(r, c, v is string s ? Ref.FromR1C1(s, r, c) : v));
        }
        public dynamic HasFormula => Same(Positions().Select(p => (object)(Ws.Get(p.Item1, p.Item2)?.Formula != null)));
        public dynamic HasArray => Same(Positions().Select(p => (object)(Ws.Get(p.Item1, p.Item2)?.IsArray == true)));

        // ---- formats

        public Interior Interior => new Interior(Ws.Wb, Formats, Format);
        public Font Font => new Font(Ws.Wb, Formats, Format);
        public Borders Borders => new Borders(this);
        public dynamic Locked { get => Same(Formats().Select(f => (object)f.Locked)); set => Format(f => f.Locked = Convert.ToBoolean(value)); }
        public dynamic HorizontalAlignment { get => Same(Formats().Select(f => f.HAlign)); set => Format(f => f.HAlign = Convert.ToInt32(value)); }
        public dynamic WrapText { get => Same(Formats().Select(f => (object)f.WrapText)); set => Format(f => f.WrapText = Convert.ToBoolean(value)); }
        public FormatConditions FormatConditions => new FormatConditions(this);

        // ---- rows and columns

        bool RowsMode => K == Kind.Rows || (K == Kind.Cells && !First.WholeCols);
        IEnumerable<int> LineIndexes(bool rows) => List.SelectMany(r => rows ? Enumerable.Range(r.R1, r.Rows) : Enumerable.Range(r.C1, r.Cols)).Distinct();

        dynamic LineGet(bool rows, Func<LineInfo, object> get) => Same(LineIndexes(rows).Select(i => get(Ws.Line(rows, i))));
        void LineSet(bool rows, Action<LineInfo> set) { foreach (int i in LineIndexes(rows).ToList()) set(Ws.Line(rows, i, true)); }

        public dynamic Hidden
        {
            get => LineGet(RowsMode, l => l?.Hidden == true);
            set => LineSet(RowsMode, l => l.Hidden = Convert.ToBoolean(value));
        }

        public dynamic OutlineLevel
        {
            get => LineGet(RowsMode, l => l?.OutlineLevel ?? 1);
            set => LineSet(RowsMode, l => l.OutlineLevel = Convert.ToInt32(value));
        }

        internal double RowHeightOf(int i) => Ws.Line(true, i)?.Hidden == true ? 0 : Ws.Line(true, i)?.Height ?? 15;
        internal double ColWidthOf(int i) => Ws.Line(false, i)?.Hidden == true ? 0 : ((Ws.Line(false, i)?.Width ?? 8.43) * 7 + 5) * 0.75;

        public dynamic RowHeight
        {
            get => LineGet(true, l => l?.Height ?? 15.0);
            set => LineSet(true, l => l.Height = Convert.ToDouble(value));
        }

        public dynamic ColumnWidth
        {
            get => LineGet(false, l => l?.Width ?? 8.43);
            set => LineSet(false, l => l.Width = Convert.ToDouble(value));
        }

        public dynamic Left => Enumerable.Range(1, First.C1 - 1).Sum(ColWidthOf);
        public dynamic Top => Enumerable.Range(1, First.R1 - 1).Sum(RowHeightOf);
        public dynamic Width => Enumerable.Range(First.C1, First.Cols).Sum(ColWidthOf);
        public dynamic Height => Enumerable.Range(First.R1, First.Rows).Sum(RowHeightOf);

        /// <summary>
        /// This body is empty. Excel splits merged areas back into single cells.
        /// </summary>
        public void UnMerge() { }

        // ---- names and comments

        public dynamic Name
        {
            get
            {
                foreach (DefinedName n in Ws.Wb.Names.List)
                    if (n.Sheet == Ws && n.Areas != null && n.Areas.Count == List.Count && n.Areas.Zip(List, (a, b) => a.Equals(b)).All(x => x)) return n;
                throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");
            }
            set => Ws.Wb.Names.Add(Convert.ToString(value), "=" + Ref.SheetPrefix(Ws.Name) + get_Address());
        }

        public Comment Comment => Ws.Get(Row, Column)?.Comment;

        public Comment AddComment(object Text)
        {
            var cell = Ws.Get(Row, Column, true);
            if (cell.Comment != null) throw new System.Runtime.InteropServices.COMException("Exception from HRESULT: 0x800A03EC");
            cell.Comment = new Comment(Convert.ToString(Text));
            cell.Comment.Cell = cell;
            return cell.Comment;
        }

        // Writes the workbook's names and what they refer to in two columns from this cell.
        public void ListNames()
        {
            int i = 0;
            foreach (Name n in Ws.Wb.Names.List.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase))
            {
                SetOne(Row + i, Column, n.Name);
                var c = Ws.Get(Row + i, Column + 1, true);
                c.Formula = null; c.Value = n.RefersTo;
                i++;
            }
        }

        // ---- clearing

        public dynamic Clear() { foreach (var p in Positions().ToList()) Ws.Map.Remove(p); return true; }

        public dynamic ClearContents()
        {
            foreach (var p in Positions().ToList()) { var c = Ws.Get(p.Item1, p.Item2); if (c != null) c.ClearValue(); }
            return true;
        }

        public dynamic ClearFormats()
        {
            foreach (var p in Positions().ToList()) { var c = Ws.Get(p.Item1, p.Item2); if (c != null) c.F = new Fmt(); }
            return true;
        }

        // ---- selection

        public dynamic Select()
        {
            Ws.Activate();
            if (Application != null) Application.SelectedObject = null;
            Ws.Sel = this;
            if (Ws.Active == null || !List.Any(r => r.Contains(Ws.Active.Row, Ws.Active.Column))) Ws.Active = Cell(Row, Column);
            return true;
        }

        public dynamic Activate()
        {
            Ws.Activate();
            if (Ws.Sel == null || !Ws.Sel.List.Any(r => r.Contains(Row, Column))) Ws.Sel = this;
            Ws.Active = Cell(Row, Column);
            return true;
        }

        // ---- insert and delete

        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            var app = Application;
            Range clip = app?.Clip;
            Rect f = First;
            if (clip != null)
            {
                Rect c = clip.First;
                f = new Rect(f.R1, f.C1, f.R1 + c.Rows - 1, f.C1 + c.Cols - 1);
                if (c.WholeCols) f = new Rect(1, f.C1, Rect.MaxRow, f.C2);
                if (c.WholeRows) f = new Rect(f.R1, 1, f.R2, Rect.MaxCol);
            }
            ShiftCells(f, Shift, (int)XlInsertShiftDirection.xlShiftDown, true);
            // The selection stays on the inserted cells, as in Excel.
            if (ReferenceEquals(Ws.Sel, this)) Ws.Sel = new Range(Ws, f, K);
            if (clip != null)
            {
                new Range(Ws, f).PasteSpecial();
                app.CutCopyMode = 0;
            }
            return true;
        }

        // Cells of f are inserted or deleted: rows move when the range is rows, or Shift is the vertical direction; otherwise columns.
        void ShiftCells(Rect f, object Shift, int vertical, bool insert)
        {
            // With Shift omitted, a plain cell range shifts columns (cells move right) in this
            // stub. Excel picks the direction from the shape of the range.
            if (K == Kind.Rows || f.WholeRows || (!f.WholeCols && K != Kind.Columns && Convert.ToInt32(Shift) == vertical)) Ws.Shift(true, insert, f.R1, f.Rows, f.C1, f.C2);
            else Ws.Shift(false, insert, f.C1, f.Cols, f.R1, f.R2);
        }

        public dynamic Delete(object Shift = null)
        {
            foreach (Rect f in List.OrderByDescending(r => r.R1).ThenByDescending(r => r.C1).ToList())
            {
                ShiftCells(f, Shift, (int)XlDeleteShiftDirection.xlShiftUp, false);
            }
            // Deleting cells ends copy mode, as in Excel.
            if (Application != null) Application.CutCopyMode = 0;
            return true;
        }

        // ---- clipboard

        public dynamic Copy(object Destination = null)
        {
            // Destination is not read, so nothing is written until PasteSpecial or Insert. Excel
            // copies straight to Destination when one is given.
            Application.Clip = this;
            return true;
        }

        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null)
        {
            Range clip = Application.Clip ?? throw new System.Runtime.InteropServices.COMException("PasteSpecial method of Range class failed");
            // Operation and Transpose are not read here. Excel applies the arithmetic operation
            // and transposes the block when asked.
            PasteFrom(clip, this, Paste, !Missing(SkipBlanks) && Convert.ToBoolean(SkipBlanks));
            return true;
        }

        static void PasteFrom(Range src, Range dst, XlPasteType type, bool skipBlanks)
        {
            Rect s = src.First, d = dst.First;
            int rows = s.WholeCols ? Rect.MaxRow : s.Rows, cols = s.WholeRows ? Rect.MaxCol : s.Cols;
            // A destination that is a multiple of the source is filled with copies; otherwise the copy goes at its top-left cell.
            int nr = !s.WholeCols && d.Rows % rows == 0 ? d.Rows / rows : 1, nc = !s.WholeRows && d.Cols % cols == 0 ? d.Cols / cols : 1;
            var snap = src.Ws.Map.Where(kv => s.Contains(kv.Key.Item1, kv.Key.Item2)).ToDictionary(kv => kv.Key, kv => kv.Value.Clone());
            var lines = s.WholeCols ? src.Ws.ColInfo.Where(kv => kv.Key >= s.C1 && kv.Key <= s.C2).ToDictionary(kv => kv.Key, kv => kv.Value.Clone()) : null;
            bool values = type != XlPasteType.xlPasteFormats && type != XlPasteType.xlPasteComments && type != XlPasteType.xlPasteValidation;
            bool formulas = type == XlPasteType.xlPasteAll || type == XlPasteType.xlPasteFormulas;
            bool formats = type == XlPasteType.xlPasteAll || type == XlPasteType.xlPasteFormats;
            bool comments = type == XlPasteType.xlPasteAll || type == XlPasteType.xlPasteComments;
            if (!values && !formats && !comments) return;
            for (int i = 0; i < nr; i++)
                for (int j = 0; j < nc; j++)
                {
                    int dr = d.R1 + i * rows - s.R1, dc = d.C1 + j * cols - s.C1;
                    var target = new Rect(s.R1 + dr, s.C1 + dc, Math.Min(Rect.MaxRow, s.R2 + dr), Math.Min(Rect.MaxCol, s.C2 + dc));
                    if (!skipBlanks)
                        foreach (var k in dst.Ws.Map.Keys.Where(k => target.Contains(k.Item1, k.Item2) && !snap.ContainsKey((k.Item1 - dr, k.Item2 - dc))).ToList())
                        {
                            var c = dst.Ws.Map[k];
                            if (values) c.ClearValue();
                            if (formats) c.F = new Fmt();
                            if (comments) c.Comment = null;
                        }
                    foreach (var kv in snap)
                    {
                        int r = kv.Key.Item1 + dr, c = kv.Key.Item2 + dc;
                        if (r > Rect.MaxRow || c > Rect.MaxCol) continue;
                        Cell from = kv.Value;
                        if (skipBlanks && from.Value == null && from.Formula == null) continue;
                        Cell to = dst.Ws.Get(r, c, true);
                        if (values)
                        {
                            // With xlPasteValues, formulas is false, so a formula cell pastes its
                            // stored Value. That Value is null because nothing is calculated,
                            // whereas Excel pastes the computed result.
                            to.Formula = formulas && from.Formula != null ? Ref.Shift(from.Formula, dr, dc) : null;
                            to.IsArray = to.Formula != null && from.IsArray;
                            to.Value = from.Value;
                        }
                        if (formats) to.F = from.F.Clone();
                        if (comments) to.Comment = from.Comment;
                    }
                    if (formats && lines != null)
                        foreach (var kv in lines) dst.Ws.ColInfo[kv.Key + dc] = kv.Value.Clone();
                }
        }

        // ---- find and sort

        // The code searches for "*" backwards from the first cell: the last cell (by rows or by columns) that holds something.
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            XlSearchDirection SearchDirection = XlSearchDirection.xlPrevious, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // What, After, LookIn, LookAt, SearchDirection and MatchCase are never read. The
            // result is always the last occupied cell in row or column order, while Excel looks
            // for What.
            bool byCols = !Missing(SearchOrder) && Convert.ToInt32(SearchOrder) == (int)XlSearchOrder.xlByColumns;
            Func<(int, int), (int, int)> order = k => byCols ? (k.Item2, k.Item1) : k;
            var hits = Ws.Map.Where(kv => List.Any(r => r.Contains(kv.Key.Item1, kv.Key.Item2)))
                .Where(kv => kv.Value.Formula != null || kv.Value.Value != null)
                .Select(kv => kv.Key).OrderBy(k => order(k)).ToList();
            if (hits.Count == 0) return null;
            (int, int) hit = hits.Last();
            return Cell(hit.Item1, hit.Item2);
        }

        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null,
            XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending,
            XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null,
            XlSortOrientation Orientation = XlSortOrientation.xlSortColumns, XlSortMethod SortMethod = XlSortMethod.xlPinYin,
            XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal,
            XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal)
        {
            // Order1, Order2, Key3, Orientation and the data options are not passed on, so rows
            // always sort ascending by Key1 and then Key2. Excel honours each order, and Key2 must
            // not be null here because its Column is read.
            SortBy(new List<Range> { (Range)Key1, (Range)Key2 }, Header);
            return true;
        }

        // Sorts the rows of the range by the keys' columns; blanks go last.
        internal void SortBy(List<Range> keys, XlYesNoGuess header)
        {
            Rect f = First;
            if (f.WholeCols || f.WholeRows) f = InUse(f);
            var ks = keys.Select(k => k.Column).ToList();
            int a1 = f.R1, a2 = f.R2, b1 = f.C1, b2 = f.C2;
            if (header == XlYesNoGuess.xlGuess && GuessHeader(ks[0], a1)) a1++;
            var lines = Enumerable.Range(a1, Math.Max(0, a2 - a1 + 1)).Select(a => Enumerable.Range(b1, b2 - b1 + 1).Select(b => Ws.Get(a, b)).ToArray()).ToList();
            Comparison<Cell[]> cmp = (x, y) =>
            {
                foreach (int k in ks)
                {
                    object vx = x[k - b1]?.Value, vy = y[k - b1]?.Value;
                    if (vx == null || vy == null) { if (vx != vy) return vx == null ? 1 : -1; continue; }
                    int c = Compare(vx, vy);
                    if (c != 0) return c;
                }
                return 0;
            };
            var sorted = lines.Select((l, i) => (l, i)).OrderBy(t => t, Comparer<(Cell[], int)>.Create((x, y) => { int c = cmp(x.Item1, y.Item1); return c != 0 ? c : x.Item2.CompareTo(y.Item2); })).Select(t => t.Item1).ToList();
            for (int i = 0; i < sorted.Count; i++)
                for (int j = 0; j <= b2 - b1; j++)
                {
                    var k = (a1 + i, b1 + j);
                    if (sorted[i][j] == null) Ws.Map.Remove(k); else Ws.Map[k] = sorted[i][j];
                }
        }

        internal Rect InUse(Rect f)
        {
            var u = Ws.UsedRange.First;
            return new Rect(Math.Max(f.R1, u.R1), Math.Max(f.C1, u.C1), Math.Min(f.R2, u.R2), Math.Min(f.C2, u.C2));
        }

        bool GuessHeader(int keyLine, int a1)
        {
            var h = Ws.Get(a1, keyLine);
            var n = Ws.Get(a1 + 1, keyLine);
            return h?.F.Bold == true && n?.F.Bold != true || h?.Value is string && n?.Value != null && !(n.Value is string);
        }

        static int Compare(object x, object y)
        {
            int rank(object v) => v is double || v is DateTime ? 0 : v is string ? 1 : v is bool ? 2 : 3;
            if (rank(x) != rank(y)) return rank(x).CompareTo(rank(y));
            if (x is string sx) return string.Compare(sx, (string)y, StringComparison.OrdinalIgnoreCase);
            return ((IComparable)x).CompareTo(y);
        }
    }

    public class Areas : IEnumerable
    {
        readonly Range _r;
        internal Areas(Range r) { _r = r; }
        public int Count => _r.List.Count;
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Range this[int Index] => new Range(_r.Ws, _r.List[Index - 1]);
        public Indexer<Range> Item => new Indexer<Range>((i, _) => this[Convert.ToInt32(i)]);
        public IEnumerator GetEnumerator() => _r.List.Select(a => new Range(_r.Ws, a)).GetEnumerator();
    }
}
