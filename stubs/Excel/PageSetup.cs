// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
    public enum XlFixedFormatType { xlTypePDF = 0 }

    [JsonObject(MemberSerialization.OptIn)]
    public class PageSetup
    {
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))] public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
        [JsonProperty] public string PrintArea { get; set; } = "";
        [JsonProperty] public object Zoom { get; set; } = 100;
        [JsonProperty] public object FitToPagesTall { get; set; } = 1;
        [JsonProperty] public object FitToPagesWide { get; set; } = 1;
        [JsonProperty] public bool CenterHorizontally { get; set; }
    }

    public partial class Worksheet
    {
        [JsonProperty("PageSetup", NullValueHandling = NullValueHandling.Ignore)] private PageSetup _pageSetup;

        public PageSetup PageSetup => _pageSetup ?? (_pageSetup = new PageSetup());

        // No renderer: the file gets the cell texts of the print area (or the used range), a line a row, tab between cells.
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object IgnorePrintAreas = null, object OpenAfterPublish = null)
        {
            string file = Convert.ToString(Filename);
            if (Path.GetExtension(file) == "") file += ".pdf";
            bool printArea = !string.IsNullOrEmpty(PageSetup.PrintArea);
            var text = new StringBuilder();
            foreach (string address in printArea ? PageSetup.PrintArea.Split(',') : new[] { UsedRange.get_Address() })
            {
                Range area = get_Range(address);
                for (int r = 1; r <= area.Rows.Count; r++)
                    text.AppendLine(string.Join("\t", Enumerable.Range(1, area.Columns.Count).Select(c => Convert.ToString(((Range)area.Cells[r, c]).Text))));
            }
            File.WriteAllText(file, text.ToString());
        }
    }
}
