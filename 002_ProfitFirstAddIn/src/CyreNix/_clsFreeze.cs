/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("045629B1-4855-4677-81CA-1FDACB07B8B2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsFreeze
   {
   }
}
