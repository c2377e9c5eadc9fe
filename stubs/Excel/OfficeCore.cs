// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoShapeType { msoAutoShape = 1, msoFormControl = 8, msoOLEControlObject = 12 }
    public enum MsoAutoShapeType { msoShapeMixed = -2, msoShapeRectangle = 1, msoShapeNotPrimitive = 138 }
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoScaleFrom { msoScaleFromTopLeft = 0, msoScaleFromMiddle = 1, msoScaleFromBottomRight = 2 }
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
    public enum XlConstants { xlNone = -4142 }

    public class DocumentProperties : IEnumerable
    {
        internal readonly IDictionary<string, object> Store;
        internal DocumentProperties(IDictionary<string, object> store) { Store = store; }

        public int Count => Store.Count;

        public DocumentProperty this[object Index]
        {
            get
            {
                string name = Index is string s ? Store.Keys.FirstOrDefault(k => string.Equals(k, s, StringComparison.OrdinalIgnoreCase))
                    : Store.Keys.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (name == null) throw new System.Runtime.InteropServices.COMException("Invalid procedure call or argument");
                return new DocumentProperty(this, name);
            }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (Store.Keys.Any(k => string.Equals(k, Name, StringComparison.OrdinalIgnoreCase)))
                throw new System.Runtime.InteropServices.COMException("Invalid procedure call or argument");
            Store[Name] = Value;
            return new DocumentProperty(this, Name);
        }

        public IEnumerator GetEnumerator() => Store.Keys.ToList().Select(k => new DocumentProperty(this, k)).GetEnumerator();
    }

    public class DocumentProperty
    {
        private readonly DocumentProperties _parent;
        internal DocumentProperty(DocumentProperties parent, string name) { _parent = parent; Name = name; }

        public string Name { get; }
        public object Value { get => _parent.Store[Name]; set => _parent.Store[Name] = value; }
        public void Delete() => _parent.Store.Remove(Name);
    }

    public class CommandBars
    {
        public CommandBar ActiveMenuBar { get; } = new CommandBar("Worksheet Menu Bar",
            "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Data", "&Window", "&Help");
    }

    public class CommandBar
    {
        internal CommandBar(string name, params string[] menus)
        {
            Name = name;
            Controls = new CommandBarControls();
            foreach (string m in menus) Controls.Add(MsoControlType.msoControlPopup).Caption = m;
        }

        public string Name { get; }
        public CommandBarControls Controls { get; }

        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
            => Controls.Find(c => (!(Tag is string t) || t == c.Tag) && (!(Type is MsoControlType k) || c.Type == k)
                && (!(Visible is bool v) || !v || c.Visible), Recursive is bool r && r);
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        public int Count => Items.Count;
        public CommandBarControl this[object Index] => Index is string s ? Items.First(c => c.Caption == s) : Items[Convert.ToInt32(Index) - 1];

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl c = Type is MsoControlType t && t == MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            c.Parent = this;
            int at = Before is int b && b >= 1 && b <= Items.Count ? b - 1 : Items.Count;
            Items.Insert(at, c);
            return c;
        }

        internal CommandBarControl Find(Func<CommandBarControl, bool> match, bool recursive)
        {
            foreach (CommandBarControl c in Items)
            {
                if (match(c)) return c;
                if (recursive && c is CommandBarPopup p && p.Controls.Find(match, true) is CommandBarControl f) return f;
            }
            return null;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class CommandBarControl
    {
        internal CommandBarControls Parent;

        public virtual MsoControlType Type => MsoControlType.msoControlButton;
        public string Caption { get; set; } = "";
        public string Tag { get; set; } = "";
        public string OnAction { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public int Index => Parent.Items.IndexOf(this) + 1;
        public void Delete() => Parent.Items.Remove(this);
    }

    public class CommandBarPopup : CommandBarControl
    {
        public override MsoControlType Type => MsoControlType.msoControlPopup;
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarButton : CommandBarControl
    {
        public int FaceId { get; set; }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public partial class Workbook
    {
        public dynamic CustomDocumentProperties => new Microsoft.Office.Core.DocumentProperties(Properties);
    }
}
