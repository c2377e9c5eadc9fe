/*
 * Loads a core assembly from this add-in's own folder, creates its interface type by name, and
 * forwards each COM call to that instance. While the object lives, an AssemblyResolve handler
 * serves the core's dependencies from the same folder. Each forwarding member returns 0 or null
 * once the core is gone, and Dispose unhooks the handler and drops the core.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using WELRERIO.FuturePerfect.Mcro.Interfaces;
using XL = Microsoft.Office.Interop.Excel;

namespace CyreNix
{
    [ProgId("CyreNix.clsInterface"), ClassInterface(ClassInterfaceType.None), Guid("1db24053-aae3-47ba-8e9b-597f5af832d0")]
    public class clsInterface : _clsInterface, IDisposable
    {
      internal const string CoreAssemblyName = "WELRERIO.FuturePerfect.Mcro.Core.dll";
      private const string CoreInterfaceName = "WELRERIO.FuturePerfect.Mcro.Core.Interface";
      private const bool LoadCore = true;
      private IInterface _core;       

      public clsInterface()
      {
         // Adding handler for AssemblyResolve
         AppDomain.CurrentDomain.AssemblyResolve += (OnCurrentDomainAssemblyResolve);

         try
         {
            var vAssembly = Assembly.LoadFile(GetAssemblyFilePath(CoreAssemblyName));
            // Throws if the type is missing and matches its name without regard to case.
            var vType = vAssembly.GetType(CoreInterfaceName, true, true);
            _core = (IInterface)Activator.CreateInstance(vType);
         }
         catch (Exception vException)
         {
            // On any failure the resolve handler is removed before the exception reaches the COM
            // caller.
            Dispose();
            throw (vException);
         }
      }

      internal static string GetAssemblyFilePath(string assemblyFileName)
      {
         return Path.Combine(GetAssemblyFolderPath(), assemblyFileName);
      }

      private static string GetAssemblyFolderPath()
      {
         return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      }

      void _clsInterface.Process(ref XL.Application App, ref string fn, ref object args)
      {
         if (_core != null)
         {
            // args arrives as a COM variant; if it is not an object array, the core receives null.
            _core.Process(App, fn, args as object[]);
         }
      }
     
      short _clsInterface.RC
      {
         get
         {
            if (_core != null)
            {
               return (short)_core.RC;
            }
            return 0;
         }
      }
     
      string _clsInterface.Message
      {
         get
         {
            if (_core != null)
            {
               return _core.Message;
            }
            return null;
         }
      }
     
      object _clsInterface.Results(ref Int16 i)
      {
         if (_core != null)
         {
            return _core.Results(i);
         }
         return null;
      }

      ~clsInterface()
      {
         Dispose();
      }

      public void Dispose()
      {
         AppDomain.CurrentDomain.AssemblyResolve -= (OnCurrentDomainAssemblyResolve);
         _core = null;
         GC.SuppressFinalize(this);
         GC.Collect();
         GC.WaitForPendingFinalizers();
      }

      private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
      {
         // Only the simple name before the first comma is used, so a request for "Foo, Version=…"
         // looks for Foo.dll here.
         var vPath = GetAssemblyFilePath(args.Name.Split(',')[0] + ".dll");
         return File.Exists(vPath) ? Assembly.LoadFile(vPath) : null;      // not in this folder: let the runtime go on looking
      }
   }
}
