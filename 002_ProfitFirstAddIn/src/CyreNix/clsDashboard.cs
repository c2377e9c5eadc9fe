/*
 * Registers a COM class with a fixed GUID and ProgId that exposes only _clsDashboard and sets
 * nothing up.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("277f4d8a-718b-4f60-971d-b38ccaab60b9"), ProgId("CyreNix.clsDashboard"), ClassInterface(ClassInterfaceType.None)]
	public class clsDashboard : _clsDashboard
	{

        public clsDashboard()
        {
		
		
		}
		
		
		
     }
}
