// Runs jobs the way the program does: the sample model opened in the Excel stand-in, every call through CyreNix.clsInterface.
using System.IO;
using System.Reflection;
using CyreNix;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FuturePerfect.Tests
{
    public sealed class Host
    {
        /// <summary>
        /// Root is the parent of the folder that holds the test assembly, and model files are
        /// looked up in its example folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ".."));
        public readonly XL.Application App = new XL.Application();
        private readonly _clsInterface _fp = new clsInterface();
        public readonly Dialogs Dialogs = new Dialogs();

        /// <summary>
        /// With no arguments the sample model.json is opened. Several models can be opened, and the
        /// first one is activated so that Book and Sheet refer to it.
        /// </summary>
        public Host(params string[] models)
        {
            if (models.Length == 0) models = new[] { "model.json" };
            foreach (var m in models) App.Workbooks.Open(Path.Combine(Root, "example", m));
            App.Workbooks[1].Activate();
        }

        public XL.Workbook Book => App.ActiveWorkbook;
        public XL.Worksheet Sheet(string name) => (XL.Worksheet)Book.Sheets[name];
        public int RC => _fp.RC;
        public string Message => _fp.Message;

        /// <summary>Process(app, fn, args) as a macro calls it; returns Results(1)</summary>
        public object Call(string fn, params object[] args)
        {
            var app = App;
            // An empty argument list is passed as null rather than as an empty array.
            object a = args.Length == 0 ? null : args;
            // Process takes its arguments by ref, hence the local copies of App and fn.
            _fp.Process(ref app, ref fn, ref a);
            // Call returns result slot 1, and Results(short) lets a test read any other slot.
            short one = 1;
            return _fp.Results(ref one);
        }

        public object Results(short i) => _fp.Results(ref i);
    }
}
