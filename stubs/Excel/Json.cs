// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
// A workbook file is JSON: { "ActiveSheet", "Properties", "Names", "Sheets": [ { "Name", "Visible", "Protected", "Cells", "Rows", "Columns" } ] }.
// A cell is a scalar (a string starting with "=" is a formula) or an object with Formula, Value and its formats.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Office.Interop.Excel
{
    internal static class Json
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        /// <summary>
        /// Unlike Excel, which opens its own workbook file formats, this stub reads only the JSON
        /// layout described above, and text in any other form fails to deserialise.
        /// </summary>
        public static Workbook Load(Application app, string path)
        {
            var wb = JsonConvert.DeserializeObject<Workbook>(File.ReadAllText(path), Settings);
            wb.Loaded(app, path);
            return wb;
        }

        /// <summary>
        /// The workbook is always written as JSON, whatever the file name's extension, whereas
        /// Excel writes a workbook file format.
        /// </summary>
        public static void Save(Workbook wb, string path) => File.WriteAllText(path, JsonConvert.SerializeObject(wb, Settings));

        static object ValueFrom(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Integer: case JTokenType.Float: return t.Value<double>();
                case JTokenType.Boolean: return t.Value<bool>();
                case JTokenType.Date: return t.Value<DateTime>();
                case JTokenType.String: string s = t.Value<string>(); return Ref.Errors.TryGetValue(s, out int e) ? e : (object)(s.Length == 0 ? null : s);
                default: return null;
            }
        }

        static JToken ValueTo(object v) => v is int e ? new JValue(Ref.Text(e)) : new JValue(v);

        static Edge EdgeFrom(Workbook wb, JToken t)
        {
            var e = new Edge();
            if (t["LineStyle"] != null) e.LineStyle = t.Value<int>("LineStyle");
            if (t["Weight"] != null) e.Weight = t.Value<int>("Weight");
            e.Color = ColorFrom(wb, t, "", e.Color);
            return e;
        }

        static JToken EdgeTo(Workbook wb, Edge e)
        {
            var o = new JObject { ["LineStyle"] = e.LineStyle };
            if (e.Weight != (int)XlBorderWeight.xlThin) o["Weight"] = e.Weight;
            Color(wb, o, "", e.Color);
            return o;
        }

        static void Color(Workbook wb, JObject o, string prefix, int? c)
        {
            if (c == null) return;
            int i = Palette.Index(wb, c.Value);
            if (Palette.Color(wb, i) == c.Value) o[prefix + "ColorIndex"] = i; else o[prefix + "Color"] = c.Value;
        }

        static int? ColorFrom(Workbook wb, JToken o, string prefix, int? c) =>
            o[prefix + "ColorIndex"] != null ? Palette.FromIndex(wb, o.Value<int>(prefix + "ColorIndex")) : o[prefix + "Color"] != null ? o.Value<int>(prefix + "Color") : c;

        public static void CellFromJson(Workbook wb, Worksheet ws, int r, int c, JToken t)
        {
            var cell = ws.Get(r, c, true);
            if (t.Type != JTokenType.Object)
            {
                if (t.Type == JTokenType.String && t.Value<string>().StartsWith("=")) cell.Formula = t.Value<string>();
                else cell.Value = ValueFrom(t);
                return;
            }
            var o = (JObject)t;
            var f = cell.F;
            if (o["Formula"] != null) cell.Formula = o.Value<string>("Formula");
            if (o["Array"] != null) cell.IsArray = o.Value<bool>("Array");
            if (o["Value"] != null) cell.Value = ValueFrom(o["Value"]);
            f.Fill = ColorFrom(wb, o, "", f.Fill);
            f.Pattern = f.Fill == null ? (int)Constants.xlNone : (int)Constants.xlSolid;
            if (o["Locked"] != null) f.Locked = o.Value<bool>("Locked");
            if (o["Bold"] != null) f.Bold = o.Value<bool>("Bold");
            if (o["Italic"] != null) f.Italic = o.Value<bool>("Italic");
            f.FontColor = ColorFrom(wb, o, "Font", f.FontColor);
            if (o["FontSize"] != null) f.FontSize = o.Value<double>("FontSize");
            if (o["HorizontalAlignment"] != null) f.HAlign = o.Value<int>("HorizontalAlignment");
            if (o["Comment"] != null) cell.Comment = new Comment(o.Value<string>("Comment")) { Cell = cell };
            if (o["Borders"] is JObject b)
            {
                // Top and Left belong to the cell; Bottom and Right are the top and left of the neighbouring cells.
                if (b["Top"] != null) f.Top = EdgeFrom(wb, b["Top"]);
                if (b["Left"] != null) f.Left = EdgeFrom(wb, b["Left"]);
                if (b["Bottom"] != null && r < Rect.MaxRow) ws.Get(r + 1, c, true).F.Top = EdgeFrom(wb, b["Bottom"]);
                if (b["Right"] != null && c < Rect.MaxCol) ws.Get(r, c + 1, true).F.Left = EdgeFrom(wb, b["Right"]);
            }
        }

        public static JToken CellToJson(Workbook wb, Cell cell)
        {
            var f = cell.F;
            var d = Fmt.Default;
            var o = new JObject();
            if (cell.Formula != null) o["Formula"] = cell.Formula;
            if (cell.IsArray) o["Array"] = true;
            if (cell.Value != null) o["Value"] = ValueTo(cell.Value);
            Color(wb, o, "", f.Fill);
            if (f.Locked != d.Locked) o["Locked"] = f.Locked;
            if (f.Bold) o["Bold"] = true;
            if (f.Italic) o["Italic"] = true;
            Color(wb, o, "Font", f.FontColor);
            if (f.FontSize != d.FontSize) o["FontSize"] = f.FontSize;
            if (!Equals(f.HAlign, d.HAlign)) o["HorizontalAlignment"] = Convert.ToInt32(f.HAlign);
            if (cell.Comment != null) o["Comment"] = cell.Comment.Body;
            var b = new JObject();
            if (f.Top != null) b["Top"] = EdgeTo(wb, f.Top);
            if (f.Left != null) b["Left"] = EdgeTo(wb, f.Left);
            if (b.Count > 0) o["Borders"] = b;
            if (o.Count == 0) return null;
            if (o.Count == 1 && o["Value"] != null && !(cell.Value is string s && s.StartsWith("="))) return o["Value"];
            if (o.Count == 1 && o["Formula"] != null) return o["Formula"];
            return o;
        }
    }
}
