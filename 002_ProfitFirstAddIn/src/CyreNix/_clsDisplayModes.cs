/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("5E869DE2-EC07-465E-8822-FC2489E934C6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsDisplayModes
   {
   }
}
