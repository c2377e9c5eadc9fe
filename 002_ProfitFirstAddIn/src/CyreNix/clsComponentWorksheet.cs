/*
 * Registers a COM class with a fixed GUID and ProgId that exposes only _clsComponentWorksheet and
 * has an empty constructor.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("d0c63583-72bd-4fa0-af38-871d5973c55c"), ProgId("CyreNix.clsComponentWorksheet"), ClassInterface(ClassInterfaceType.None)]
	public class clsComponentWorksheet : _clsComponentWorksheet
	{
        public clsComponentWorksheet()
        {
            
        }
    }
}
