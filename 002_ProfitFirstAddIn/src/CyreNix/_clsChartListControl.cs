/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("418E4044-EC37-4EFB-AB31-B399DD1B491F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsChartListControl
   {
   }
}
