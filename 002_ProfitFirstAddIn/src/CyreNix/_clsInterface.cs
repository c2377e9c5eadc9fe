/*
 * Declares a dual COM interface through which a script runs a named process against an Excel
 * application, then reads a return code, message and indexed results.
 */
using System.Runtime.InteropServices;
using XL = Microsoft.Office.Interop.Excel;

namespace CyreNix
{
   [Guid("3B99075F-90A8-407C-BD1F-5744F5D5BD45"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface _clsInterface
   {
      [DispId(0x60030004)]
      //Set restup to default param to interface for RobotScript
      void Process(ref XL.Application App, ref string fn, [Optional] ref object args);
      [DispId(0x68030002)]
      short RC { get; }
      [DispId(0x68030001)]
      string Message { get; }
      [DispId(0x68030000)]
      object Results(ref short i);
   }
}
