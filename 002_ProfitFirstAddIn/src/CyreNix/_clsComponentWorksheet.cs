/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("46284F67-1858-4297-BDB4-C4555AD65452"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsComponentWorksheet
   {
   }
}
