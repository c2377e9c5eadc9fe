using System;

using System.Runtime.InteropServices;
using XL = Microsoft.Office.Interop.Excel;

namespace CyreNix
{
	[ProgId("CyreNix.clsNameManagement"), ClassInterface(ClassInterfaceType.None), Guid("6fe94cd1-df75-493a-ba89-9278a0ae8672")]
	public class clsNameManagement: _clsNameManagement
	{
        /// stub for Robot Script interface
        bool _clsNameManagement.findName(ref XL.Worksheet sh, ref string prefix, ref int row)
        {
            throw new NotSupportedException();
        }
	}
}
