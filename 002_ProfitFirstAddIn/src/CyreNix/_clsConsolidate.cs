/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("228852D1-7F17-4027-BFE2-A22AD10D1A7D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsConsolidate
   {
   }
}
