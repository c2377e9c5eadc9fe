/*
 * Registers a COM class under a fixed GUID and ProgId that exposes only _clsRatiosCompDataSet,
 * with an empty constructor.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("adc65679-4e33-4a49-90a6-44f4eb60e0e5"), ProgId("CyreNix.clsRatiosCompDataSet"), ClassInterface(ClassInterfaceType.None)]
	public class clsRatiosCompDataSet : _clsRatiosCompDataSet
	{
        public clsRatiosCompDataSet()
        {
		

		}

        	
	}
}
