/*
 * Answers a single name lookup by loading the core assembly from the add-in folder and delegating
 * to a newly built name-management object.
 */
using System;
using System.Reflection;

using System.Runtime.InteropServices;
using WELRERIO.FuturePerfect.Mcro.Interfaces;
using XL = Microsoft.Office.Interop.Excel;

namespace CyreNix
{
	[ProgId("CyreNix.clsNameManagement"), ClassInterface(ClassInterfaceType.None), Guid("6fe94cd1-df75-493a-ba89-9278a0ae8672")]
	public class clsNameManagement: _clsNameManagement
	{
        /// for the Robot Script interface
        bool _clsNameManagement.findName(ref XL.Worksheet sh, ref string prefix, ref int row)
        {
            var vType = Assembly.LoadFile(clsInterface.GetAssemblyFilePath(clsInterface.CoreAssemblyName)).GetType("WELRERIO.FuturePerfect.Mcro.Core.NameManagement", true, true);
            // The binding flags include NonPublic so a non-public constructor is reached; the
            // worksheet's application is its only argument, and a new object is built on each
            // call.
            var vCore = (INameManagement)Activator.CreateInstance(vType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { sh.Application }, null);
            return vCore.findName(sh, prefix, row);
        }
	}
}
