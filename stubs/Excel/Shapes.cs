// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using XR = Microsoft.Office.Interop.Excel.Range;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps a sheet's shapes, OLE controls and chart objects in lists on the worksheet, each
    /// placed by its top-left cell plus an offset, and restores their links back to the sheet after
    /// loading. Only xlSpinner is defined in XlFormControl here, whereas Excel's enum also lists
    /// its other form controls, such as buttons, check boxes and scroll bars.
    /// </summary>
    public enum XlFormControl { xlSpinner = 9 }

    // An object placed on a sheet: its top-left cell (which moves with inserted and deleted rows and columns) and its offset and size in points.
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SheetObject
    {
        internal Worksheet Sheet;
        [JsonProperty(Order = -2)] public string Name { get; set; }
        [JsonProperty("Row")] internal int Row = 1;
        [JsonProperty("Column")] internal int Column = 1;
        [JsonProperty("OffsetLeft")] internal double OffsetLeft;
        [JsonProperty("OffsetTop")] internal double OffsetTop;
        [JsonProperty("Width")] internal double W;
        [JsonProperty("Height")] internal double H;

        public Range TopLeftCell => (Range)Sheet.Cells[Row, Column];

        internal double GetLeft() => Convert.ToDouble(TopLeftCell.Left) + OffsetLeft;
        internal double GetTop() => Convert.ToDouble(TopLeftCell.Top) + OffsetTop;

        // The line (column or row) that holds position v, and v's offset into it.
        static (int, double) Locate(double v, int max, Func<int, double> size)
        {
            double x = 0;
            int c = 1;
            for (double w; c < max && v + 0.001 >= x + (w = size(c)); c++) x += w;
            return (c, Math.Max(0, v - x));
        }

        internal void SetLeft(double v) => (Column, OffsetLeft) = Locate(v, Rect.MaxCol, c => Convert.ToDouble(((Range)Sheet.Cells[1, c]).Width));
        internal void SetTop(double v) => (Row, OffsetTop) = Locate(v, Rect.MaxRow, r => Convert.ToDouble(((Range)Sheet.Cells[r, 1]).Height));
    }

    public class Shapes : IEnumerable
    {
        private readonly Worksheet _sheet;
        internal Shapes(Worksheet sheet) { _sheet = sheet; }

        public Application Application => _sheet.Application;
        public int Count => _sheet.ShapeList.Count;
        /// <summary>
        /// The index is cast to string, so a numeric position throws here, unlike Excel's
        /// Shapes.Item, which accepts a position as well as a name.
        /// </summary>
        public Shape Item(object Index) => _sheet.ShapeList.First(x => string.Equals(x.Name, (string)Index, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => _sheet.ShapeList.ToList().GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Shape : SheetObject
    {
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))] public MsoShapeType Type { get; set; } = MsoShapeType.msoFormControl;
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))] public XlFormControl FormControlType { get; set; }
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))] public MsoAutoShapeType AutoShapeType { get; set; } = MsoAutoShapeType.msoShapeMixed;
        [JsonProperty("ProgId")] internal string ProgId;
        [JsonProperty] public ControlFormat ControlFormat { get; private set; } = new ControlFormat();

        /// <summary>
        /// Left, Top, Width and Height are read-only here, whereas Excel lets these Shape
        /// properties be set.
        /// </summary>
        public float Left => (float)GetLeft();
        public float Top => (float)GetTop();
        public float Width => (float)W;
        public float Height => (float)H;
        public OLEFormat OLEFormat => new OLEFormat(this);

        public void Delete() => Sheet.ShapeList.Remove(this);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ControlFormat
    {
        internal Shape Shape;
        private int _value;

        [JsonProperty] public string LinkedCell { get; set; } = "";
        [JsonProperty] public int Min { get; set; }
        [JsonProperty] public int Max { get; set; } = 100;
        [JsonProperty] public int SmallChange { get; set; } = 1;

        // A linked control shows its linked cell's value; writing the value writes the cell.
        [JsonProperty]
        public int Value
        {
            get
            {
                object v = (Linked() as Range)?.Value;
                return double.TryParse(Convert.ToString(v), out double d) ? (int)d : _value;
            }
            set
            {
                _value = value;
                if (Linked() is Range r) r.Value = value;
            }
        }

        private Range Linked() => Shape?.Sheet == null || string.IsNullOrEmpty(LinkedCell) || LinkedCell.Contains("#REF") ? null : Shape.Sheet.get_Range(LinkedCell);
    }

    public class OLEFormat
    {
        private readonly Shape _shape;
        internal OLEFormat(Shape shape) { _shape = shape; }

        public string progID => _shape.ProgId;
    }

    public class OLEObjects
    {
        private readonly Worksheet _sheet;
        internal OLEObjects(Worksheet sheet) { _sheet = sheet; }

        private IEnumerable<OLEObject> All => _sheet.ShapeList.Where(s => s.Type == MsoShapeType.msoOLEControlObject).Select(s => new OLEObject(s)).ToList();

        internal OLEObject Item(object Index) => Index is string s ? All.First(o => string.Equals(o.Shape.Name, s, StringComparison.OrdinalIgnoreCase)) : All.ElementAt(Convert.ToInt32(Index) - 1);

        /// <summary>
        /// Only ClassType, Left, Top, Width and Height are used here; Filename, Link, DisplayAsIcon
        /// and the icon arguments are ignored, unlike Excel's OLEObjects.Add.
        /// </summary>
        public OLEObject Add(object ClassType = null, object Filename = null, object Link = null, object DisplayAsIcon = null, object IconFileName = null,
            object IconIndex = null, object IconLabel = null, object Left = null, object Top = null, object Width = null, object Height = null)
        {
            string progId = Convert.ToString(ClassType);
            string stem = progId.Split('.').Length == 3 ? progId.Split('.')[1] : "Object";
            string name = Ref.NewName(stem, x => _sheet.ShapeList.Any(s => string.Equals(s.Name, x, StringComparison.OrdinalIgnoreCase)));
            var shape = new Shape { Sheet = _sheet, Name = name, Type = MsoShapeType.msoOLEControlObject, AutoShapeType = MsoAutoShapeType.msoShapeRectangle, ProgId = progId };
            shape.ControlFormat.Shape = shape;
            shape.SetLeft(Convert.ToDouble(Left));
            shape.SetTop(Convert.ToDouble(Top));
            shape.W = Convert.ToDouble(Width);
            shape.H = Convert.ToDouble(Height);
            _sheet.ShapeList.Add(shape);
            return new OLEObject(shape);
        }
    }

    // An ActiveX control seen as an OLE object: the same shape that Shapes holds.
    public class OLEObject
    {
        internal readonly Shape Shape;
        internal OLEObject(Shape shape) { Shape = shape; }

        public string progID => Shape.ProgId;
        public string LinkedCell { get => Shape.ControlFormat.LinkedCell; set => Shape.ControlFormat.LinkedCell = value; }
        /// <summary>
        /// Object gives the shape's ControlFormat here, whereas Excel gives the ActiveX control's
        /// own object.
        /// </summary>
        public dynamic Object => Shape.ControlFormat;
        public Range TopLeftCell => Shape.TopLeftCell;
    }

    public partial class Worksheet
    {
        [JsonProperty("Shapes")] internal List<Shape> ShapeList = new List<Shape>();
        [JsonProperty("ChartObjects")] internal List<ChartObject> ChartList = new List<ChartObject>();

        public Shapes Shapes => new Shapes(this);

        public dynamic OLEObjects(object Index = null)
        {
            var all = new OLEObjects(this);
            return XR.Missing(Index) ? (object)all : all.Item(Index);
        }

        public dynamic ChartObjects(object Index = null)
        {
            var all = new ChartObjects(this);
            return XR.Missing(Index) ? (object)all : all.Item(Index);
        }

        partial void OnLoaded()
        {
            foreach (Shape s in ShapeList) { s.Sheet = this; s.ControlFormat.Shape = s; }
            foreach (ChartObject c in ChartList)
            {
                c.Sheet = this;
                c.Chart.Owner = c;
                foreach (Series x in c.Chart.SeriesList) x.Chart = c.Chart;
            }
        }

        // For the core's Insert and Delete: rows (or columns) first..last of columns (or rows) from..to were inserted (or deleted).
        // Objects move with whole rows and columns; linked cells move like any reference.
        internal void ShiftObjects(bool rows, bool insert, int first, int last, int from, int to, bool whole)
        {
            int n = last - first + 1;
            if (whole)
                foreach (SheetObject o in ShapeList.Cast<SheetObject>().Concat(ChartList))
                {
                    int at = rows ? o.Row : o.Column;
                    at = insert ? (at >= first ? at + n : at) : (at > last ? at - n : Math.Min(at, first));
                    if (rows) o.Row = at; else o.Column = at;
                }
            foreach (Worksheet ws in Wb.Sheets.List)
                foreach (Shape s in ws.ShapeList.Where(x => !string.IsNullOrEmpty(x.ControlFormat.LinkedCell)))
                    s.ControlFormat.LinkedCell = Ref.Rewrite("=" + s.ControlFormat.LinkedCell, (sheet, v, abs) =>
                    {
                        int at = rows ? v[0] : v[1], across = rows ? v[1] : v[0];
                        if (!string.Equals(sheet ?? ws.Name, Name, StringComparison.OrdinalIgnoreCase) || across < from || across > to || at < first) return v;
                        if (!insert && at <= last) return null;
                        at += insert ? n : -n;
                        return rows ? new[] { at, v[1], at, v[3] } : new[] { v[0], at, v[2], at };
                    }).Substring(1);
        }
    }
}
