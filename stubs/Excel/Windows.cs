// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Newtonsoft.Json;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Models a workbook's windows, each keeping its own scroll position, frozen panes and
    /// selection per sheet, with the front window at the head of the workbook's list and a fixed
    /// screen size. XlWindowState lacks Excel's xlMinimized here.
    /// </summary>
    public enum XlWindowState { xlMaximized = -4137, xlNormal = -4143 }

    // What a window shows of one sheet: scroll position, frozen rows and columns, and (while another window is active) the selection.
    [JsonObject(MemberSerialization.OptIn)]
    internal class View
    {
        [JsonProperty] public int ScrollRow = 1, ScrollColumn = 1;
        [JsonProperty] public int FrozenRows, FrozenColumns, TopRow = 1, LeftColumn = 1;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string Selection;
        public Range Sel, Active;
        public View Clone() => (View)MemberwiseClone();
    }

    /// <summary>
    /// Windows offers only Count and enumeration here, with no Item as in Excel.
    /// </summary>
    public class Windows : IEnumerable
    {
        private readonly List<Window> _list;
        internal Windows(IEnumerable<Window> list) { _list = list.ToList(); }

        public int Count => _list.Count;
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public class Window
    {
        private readonly Workbook _wb;
        private readonly Dictionary<Worksheet, View> _views = new Dictionary<Worksheet, View>();
        private Worksheet _sheet;
        private double _top, _left, _width = 800, _height = 500;
        private int _number;

        internal Window(Workbook wb, int number) { _wb = wb; _number = number; }

        public Application Application => _wb.Application;
        public int WindowNumber => _number;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlMaximized;

        public double Top { get => WindowState == XlWindowState.xlMaximized ? 0 : _top; set => _top = value; }
        public double Left { get => WindowState == XlWindowState.xlMaximized ? 0 : _left; set => _left = value; }
        public double Width { get => WindowState == XlWindowState.xlMaximized ? Application.UsableWidth : _width; set => _width = value; }
        public double Height { get => WindowState == XlWindowState.xlMaximized ? Application.UsableHeight : _height; set => _height = value; }

        private bool Front => _wb.WindowList[0] == this;
        public dynamic ActiveSheet => Front ? _wb.ActiveSheetObj : _sheet;
        public Range ActiveCell
        {
            get
            {
                Worksheet s = ActiveSheet;
                return (Front ? s.Active : ViewOf(s).Active) ?? (Range)s.Cells[1, 1];
            }
        }

        private View Current => ViewOf((Worksheet)ActiveSheet);

        internal View ViewOf(Worksheet s)
        {
            if (_number == 1) return s.WindowView ?? (s.WindowView = new View());
            if (!_views.TryGetValue(s, out View v)) _views[s] = v = new View();
            return v;
        }

        public int ScrollRow { get => Current.ScrollRow; set => Current.ScrollRow = Math.Max(1, value); }
        public int ScrollColumn { get => Current.ScrollColumn; set => Current.ScrollColumn = Math.Max(1, value); }

        // Freezing keeps the rows above and the columns left of the active cell in view.
        public bool FreezePanes
        {
            get => Current.FrozenRows > 0 || Current.FrozenColumns > 0;
            set
            {
                View v = Current;
                if (value == (v.FrozenRows > 0 || v.FrozenColumns > 0)) return;
                if (value)
                {
                    Range c = ActiveCell;
                    v.FrozenRows = Math.Max(0, c.Row - v.ScrollRow);
                    v.FrozenColumns = Math.Max(0, c.Column - v.ScrollColumn);
                    v.TopRow = v.ScrollRow;
                    v.LeftColumn = v.ScrollColumn;
                    v.ScrollRow += v.FrozenRows;
                    v.ScrollColumn += v.FrozenColumns;
                }
                else
                {
                    v.ScrollRow = v.TopRow;
                    v.ScrollColumn = v.LeftColumn;
                    v.FrozenRows = v.FrozenColumns = 0;
                }
            }
        }

        public Panes Panes => new Panes(Current);

        // The cells that fit in the window from its scroll position.
        public Range VisibleRange
        {
            get
            {
                Worksheet s = ActiveSheet;
                View v = Current;
                int r = v.ScrollRow, c = v.ScrollColumn;
                for (double h = Convert.ToDouble(((Range)s.Cells[r, 1]).Height); r < 1048576 && h < Height; h += Convert.ToDouble(((Range)s.Cells[++r, 1]).Height)) { }
                for (double w = Convert.ToDouble(((Range)s.Cells[1, c]).Width); c < 16384 && w < Width; w += Convert.ToDouble(((Range)s.Cells[1, ++c]).Width)) { }
                return s.get_Range(s.Cells[v.ScrollRow, v.ScrollColumn], s.Cells[r, c]);
            }
        }

        // The window comes to the front of its workbook; the sheets' selections follow it.
        public void Activate()
        {
            Window front = _wb.WindowList[0];
            if (front != this)
            {
                front._sheet = _wb.ActiveSheetObj;
                foreach (Worksheet s in _wb.Sheets.List)
                {
                    View v = front.ViewOf(s);
                    v.Sel = s.Sel;
                    v.Active = s.Active;
                }
                _wb.WindowList.Remove(this);
                _wb.WindowList.Insert(0, this);
                foreach (Worksheet s in _wb.Sheets.List)
                {
                    View v = ViewOf(s);
                    if (v.Active == null) continue;
                    s.Sel = v.Sel;
                    s.Active = v.Active;
                }
                if (_sheet != null) _wb.ActiveSheetObj = _sheet;
            }
            _wb.Activate();
        }

        // Closing the last window closes the workbook; the others are numbered again from 1.
        public bool Close()
        {
            if (_wb.WindowList.Count == 1) return _wb.Close();
            if (Front) _wb.WindowList[1].Activate();
            _wb.WindowList.Remove(this);
            int n = 1;
            foreach (Window w in _wb.WindowList.OrderBy(x => x._number).ToList())
            {
                if (n == 1 && w._number != 1)
                    foreach (var kv in w._views) kv.Key.WindowView = kv.Value;
                w._number = n++;
            }
            return true;
        }

        internal Window Copy(int number)
        {
            var w = new Window(_wb, number) { WindowState = WindowState, _top = _top, _left = _left, _width = _width, _height = _height, _sheet = _wb.ActiveSheetObj };
            foreach (Worksheet s in _wb.Sheets.List)
            {
                View v = ViewOf(s).Clone();
                if (Front) { v.Sel = s.Sel; v.Active = s.Active; }
                w._views[s] = v;
            }
            return w;
        }
    }

    public class Panes
    {
        private readonly View _view;
        internal Panes(View view) { _view = view; }

        public int Count => (_view.FrozenRows > 0 ? 2 : 1) * (_view.FrozenColumns > 0 ? 2 : 1);
        public Pane this[int Index] => new Pane(_view, _view.FrozenColumns > 0 && (Index - 1) % 2 == 0);
    }

    // A frozen pane keeps its own scroll position; the last pane scrolls with the window.
    public class Pane
    {
        private readonly View _view;
        private readonly bool _left;
        internal Pane(View view, bool left) { _view = view; _left = left; }

        public int ScrollColumn { get => _left ? _view.LeftColumn : _view.ScrollColumn; set { if (_left) _view.LeftColumn = value; else _view.ScrollColumn = value; } }
    }

    public partial class Worksheet
    {
        [JsonProperty("Window", NullValueHandling = NullValueHandling.Ignore)] internal View WindowView;
    }

    public partial class Workbook
    {
        private List<Window> _windows;
        internal List<Window> WindowList => _windows ?? (_windows = new List<Window> { new Window(this, 1) });

        public Windows Windows => new Windows(WindowList);

        public Window NewWindow()
        {
            Window w = WindowList[0].Copy(WindowList.Max(x => x.WindowNumber) + 1);
            WindowList.Add(w);
            w.Activate();
            return w;
        }
    }

    public partial class Application
    {
        /// <summary>
        /// Screen size is fixed here: UsableWidth is always 1440, and UsableHeight is 900 in full
        /// screen or 750 otherwise. Excel reports the space actually available.
        /// </summary>
        private const double ScreenWidth = 1440, ScreenHeight = 900, Chrome = 150;
        private CommandBars _commandBars;
        internal object SelectedObject;

        public Window ActiveWindow => ActiveWorkbook?.WindowList[0];
        public bool DisplayFullScreen { get; set; }
        public bool EnableAnimations { get; set; } = true;
        public double UsableWidth => ScreenWidth;
        public double UsableHeight => ScreenHeight - (DisplayFullScreen ? 0 : Chrome);
        public CommandBars CommandBars => _commandBars ?? (_commandBars = new CommandBars());
    }
}
