/*
 * Registers a COM-creatable class under a fixed GUID and ProgId that exposes only _clsAuthServer
 * and does no work when constructed.
 */
using System;

using System.Runtime.InteropServices;

namespace CyreNix
{
	[Guid("ee1bdf6c-f3b9-4b83-9824-570ac80bda6f"), ProgId("CyreNix.clsAuthServer"), ClassInterface(ClassInterfaceType.None)]
	public class clsAuthServer : _clsAuthServer
	{
        #region clsAuthServer constructor region

        public clsAuthServer()
        {

		}

        #endregion



      

	}
}
