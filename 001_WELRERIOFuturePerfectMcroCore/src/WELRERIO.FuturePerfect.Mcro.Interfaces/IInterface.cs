using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Interfaces
{
    /// <summary>
    /// The core's entry point, as CyreNix.clsInterface hands every call from Excel's macros to it
    /// </summary>
    public interface IInterface
    {
        void Process(Application a, string fn, object[] args = null);
        int RC { get; }
        string Message { get; }
        object Results(int i);
    }
}
