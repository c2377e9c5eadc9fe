/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("4B41AF98-0BF0-4F3D-A949-91FF767036E1"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsDashboard
   {
   }
}
