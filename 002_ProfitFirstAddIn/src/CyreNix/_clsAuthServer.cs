/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("5891E733-973B-4DF7-BE08-43752B02A9DB"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsAuthServer
   {
   }
}
