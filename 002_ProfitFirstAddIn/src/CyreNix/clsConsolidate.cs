/*
 * Registers a COM class under a fixed GUID and ProgId that exposes only _clsConsolidate, with an
 * empty constructor.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
    [Guid("915c6c65-3973-4aee-9586-bbba46d30ec4"), ProgId("CyreNix.clsConsolidate"), ClassInterface(ClassInterfaceType.None)]
	public class clsConsolidate : _clsConsolidate
	{
        public clsConsolidate()
        {
            
        }
	}
}
