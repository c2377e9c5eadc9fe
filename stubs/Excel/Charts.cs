// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Microsoft.Office.Interop.Excel
{
    public class ChartObjects
    {
        private readonly Worksheet _sheet;
        internal ChartObjects(Worksheet sheet) { _sheet = sheet; }

        public int Count => _sheet.ChartList.Count;
        /// <summary>
        /// An unknown chart name makes First throw InvalidOperationException here, where Excel
        /// raises a COMException.
        /// </summary>
        internal ChartObject Item(object Index) => Index is string s ? _sheet.ChartList.First(c => string.Equals(c.Name, s, StringComparison.OrdinalIgnoreCase)) : _sheet.ChartList[Convert.ToInt32(Index) - 1];
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ChartObject : SheetObject
    {
        [JsonProperty] public Chart Chart { get; private set; } = new Chart();

        public double Left => GetLeft();
        public double Top => GetTop();
        public double Width => W;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Chart
    {
        internal ChartObject Owner;
        [JsonProperty] public ChartTitle ChartTitle { get; set; }
        [JsonProperty("Series")] internal List<Series> SeriesList = new List<Series>();

        /// <summary>
        /// A series name fails to convert to a number here, while Excel's SeriesCollection also
        /// accepts names.
        /// </summary>
        public Series SeriesCollection(object Index) => SeriesList[Convert.ToInt32(Index) - 1];
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ChartTitle
    {
        [JsonProperty] public string Caption { get; set; } = "";
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Series
    {
        internal Chart Chart;
        private string _formula = "";

        // The series becomes the application's selection.
        public void Select(object Replace = null) => Chart.Owner.Sheet.Application.SelectedObject = this;

        [JsonProperty] public string Name { get; set; } = "";

        [JsonProperty]
        public string Formula
        {
            get => _formula;
            set
            {
                if (!value.StartsWith("=SERIES(", StringComparison.OrdinalIgnoreCase) || !value.EndsWith(")")) throw new System.Runtime.InteropServices.COMException("Unable to set the Formula property of the Series class");
                _formula = value;
            }
        }
    }
}
