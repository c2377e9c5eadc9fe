/*
 * Registers a COM-creatable class under a fixed GUID and ProgId; its constructor does nothing and
 * only _clsChartListControl is exposed.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("e479d280-fcb9-498e-8a1c-a4d3ef0092a3"), ProgId("CyreNix.clsChartListControl"), ClassInterface(ClassInterfaceType.None)]
	public class clsChartListControl : _clsChartListControl
	{
        public clsChartListControl()
        {
		
		
		}
		
		
        
	}
}
