/*
 * Declares a dual COM interface with one method that looks up a name on a worksheet by prefix and
 * row.
 */
using System.Runtime.InteropServices;
using XL = Microsoft.Office.Interop.Excel;

namespace CyreNix
{
   [Guid("68BEBB0D-E175-4CC5-9C5F-7C0FAC00AC7A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsNameManagement
   {
      [DispId(0x60030004)]
      bool findName(ref XL.Worksheet sh, ref string prefix, ref int row);
   }
}
