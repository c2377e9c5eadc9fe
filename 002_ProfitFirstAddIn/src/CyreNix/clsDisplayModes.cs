/*
 * Registers a COM class under a fixed GUID and ProgId that exposes only _clsDisplayModes, with an
 * empty constructor.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("f926dbff-aeff-4232-a55f-37beb49f4379"), ProgId("CyreNix.clsDisplayModes"), ClassInterface(ClassInterfaceType.None)]
	public class clsDisplayModes : _clsDisplayModes
	{
        public clsDisplayModes()
        {
		}
    }
}
