/*
 * Declares an empty dual COM interface under a fixed GUID, with no members.
 */
using System.Runtime.InteropServices;

namespace CyreNix
{
   [Guid("C570C257-9064-44F6-9F1F-28241BB2F51D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsRatiosCompDataSet
   {
   }
}
