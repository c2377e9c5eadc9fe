// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoShapeType { msoFormControl = 8, msoOLEControlObject = 12 }
    public enum MsoAutoShapeType { msoShapeMixed = -2, msoShapeRectangle = 1 }
    public enum MsoTriState { msoFalse = 0 }
    public enum MsoScaleFrom { msoScaleFromTopLeft = 0 }
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoDocProperties { msoPropertyTypeString = 4 }
    public enum XlConstants { }

    public class DocumentProperties : IEnumerable
    {
        internal readonly IDictionary<string, object> Store;
        internal DocumentProperties(IDictionary<string, object> store) { Store = store; }

        public DocumentProperty this[object Index]
        {
            get
            {
                // Only a name works as the index here, compared without regard to case. Office
                // also accepts a position number, but the cast to string makes a number fail in
                // this stub.
                string name = Store.Keys.FirstOrDefault(k => string.Equals(k, (string)Index, StringComparison.OrdinalIgnoreCase));
                if (name == null) throw new System.Runtime.InteropServices.COMException("Invalid procedure call or argument");
                return new DocumentProperty(this, name);
            }
        }

        /// <summary>
        /// LinkToContent, LinkSource and Type are not read, so Value is stored exactly as given.
        /// Office uses Type to set the property's kind.
        /// </summary>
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
        public CommandBar ActiveMenuBar { get; } = new CommandBar(
            "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Data", "&Window", "&Help");
    }

    public class CommandBar
    {
        internal CommandBar(params string[] menus)
        {
            Controls = new CommandBarControls();
            foreach (string m in menus) Controls.Add(MsoControlType.msoControlPopup).Caption = m;
        }

        public CommandBarControls Controls { get; }

        /// <summary>
        /// This stub compares only Tag, and only among the top-level controls. Office also matches
        /// by Type and Id, and with Recursive it searches inside popups.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
            => Controls.Items.FirstOrDefault(c => (string)Tag == c.Tag);
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> Items = new List<CommandBarControl>();

        public int Count => Items.Count;
        public CommandBarControl this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl c = Type is MsoControlType t && t == MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            c.Parent = this;
            int at = Before is int b && b >= 1 && b <= Items.Count ? b - 1 : Items.Count;
            Items.Insert(at, c);
            return c;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class CommandBarControl
    {
        internal CommandBarControls Parent;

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
