using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Interfaces
{
    /// <summary>
    /// Name lookup for CyreNix.clsNameManagement (robot scripts)
    /// </summary>
    public interface INameManagement
    {
        /// <summary>
        /// Implemented by WELRERIO.FuturePerfect.Mcro.Core.NameManagement, which
        /// CyreNix.clsNameManagement creates by type name.
        /// </summary>
        bool findName(Worksheet sh, string prefix, int row);
    }
}
