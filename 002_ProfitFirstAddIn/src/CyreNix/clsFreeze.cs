/*
 * Registers a COM class with a fixed GUID and ProgId that exposes only _clsFreeze and sets nothing
 * up.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("be7bf874-071c-4752-ad9e-753975ca0476"), ProgId("CyreNix.clsFreeze"), ClassInterface(ClassInterfaceType.None)]
	public class clsFreeze : _clsFreeze
	{

        public clsFreeze()
        {
		}
	}
}
