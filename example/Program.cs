// Host example: plays Excel's and VBA's part. It opens the model workbooks in the Excel stand-in,
// creates CyreNix.clsInterface as the model's macros do, and hands it one call a line from standard input:
//   fn [arg ...]      e.g. "caseName Case 2"  ("" alone is the empty function name)
// printing RC, Message and Results(1) for each. What a person would do in Excel first is given as options:
// --select RANGE (a click on a cell or sheet), --copy RANGE (Ctrl+C), --series SHEET!CHART (a click on the chart's
// first series), --caller SHAPE (a click on that spinner: Application.Caller); --save writes the active workbook at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using CyreNix;
using XL = Microsoft.Office.Interop.Excel;

static class Program
{
    [STAThread]
    static int Main(string[] argv)
    {
        var files = new List<string>();
        string save = null, caller = null, copy = null, select = null, series = null;
        for (int i = 0; i < argv.Length; i++)
        {
            if (argv[i] == "--save" && i + 1 < argv.Length) save = argv[++i];
            else if (argv[i] == "--caller" && i + 1 < argv.Length) caller = argv[++i];
            else if (argv[i] == "--copy" && i + 1 < argv.Length) copy = argv[++i];
            else if (argv[i] == "--select" && i + 1 < argv.Length) select = argv[++i];
            else if (argv[i] == "--series" && i + 1 < argv.Length) series = argv[++i];
            else files.Add(argv[i]);
        }
        if (files.Count == 0)
        {
            Console.Error.WriteLine("usage: FuturePerfectHost.exe MODEL.json [MORE.json ...] [--save OUT.json] [--caller SHAPE] [--select RANGE] [--copy RANGE] [--series SHEET!CHART]");
            return 2;
        }

        var app = new XL.Application();
        foreach (var f in files) app.Workbooks.Open(f);
        app.Workbooks[1].Activate();
        app.Caller = caller;
        if (copy != null) app.get_Range(copy).Copy();
        if (select != null) app.get_Range(select).Select();
        if (series != null)
        {
            var p = series.Split('!');
            ((XL.Series)((XL.ChartObject)((XL.Worksheet)app.ActiveWorkbook.Sheets[p[0]]).ChartObjects(p[1])).Chart.SeriesCollection(1)).Select();
        }

        _clsInterface fp = new clsInterface();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            string fn = words[0] == "\"\"" ? "" : words[0];
            object args = words.Length > 1 ? words.Skip(1).Cast<object>().ToArray() : null;
            try
            {
                fp.Process(ref app, ref fn, ref args);
                short one = 1;
                var result = fp.Results(ref one);
                var text = result is Array a ? string.Join(",", a.Cast<object>()) : Convert.ToString(result);
                Console.WriteLine("{0}: RC {1} | {2} | {3}", words[0], fp.RC, fp.Message, text);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: error {1}", words[0], e.Message);
            }
        }
        if (save != null) app.ActiveWorkbook.SaveAs(save);
        return 0;
    }
}
