/*
 * Caches per-sheet row indexes for one workbook and turns lookups into formulas that add up
 * references to it. BuildIndex creates or reuses a ComponentWorksheet for a sheet name and indexes
 * it, reporting cancellation through the shared progress form. BuildFormula then finds rows by key
 * or by a defined name and appends one reference per match, taking the column from the fiscal-year
 * mapping read in the constructor. _oCurSheet acts as a current-sheet cursor that SetSheet moves;
 * BuildFormula only borrows it and puts it back. A sheet is found by BuildFormula only after
 * BuildIndex has added it.
 */
using System;
using System.Collections.Generic;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;
using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// used to cache data for Optimize Formulas processing to speed up multi-sheet multi-row build form
    /// </summary>
    public class ComponentWorkbook
    {
        private const string Classname = "ComponentWorkbook";
        private Application App;
        private Workbook wkb;
        /// <summary>
        /// Holds the first _shCount cached sheets; each new sheet grows it by one element.
        /// </summary>
        private ComponentWorksheet[] _oSheet;
        private ComponentWorksheet _oCurSheet;
        private int _shCount;
        private FrmProgressBar frmProgress;
        private bool _wasCanc;

        #region constructor
        internal ComponentWorkbook(Application a, Workbook w, FrmProgressBar f)
        {
            App = a;
            wkb = w;
            frmProgress = f;
            _shCount = 0;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
                return;
            }
            if (w == null)
            {
                Common.FpcErrMsg(Classname, "", 2);
                return;
            }
            if (f == null) Common.FpcErrMsg(Classname, "", 2);
            // The fiscal-year map is read only here, and the early returns above skip reading it.
            FiscalYearToColumnMapping = Common.FpcRetrieveFiscalYearToColumnMapping(Workbook);
        }
        #endregion

        internal string Name => wkb != null ? wkb.Name : "";
        internal Workbook Workbook => wkb;
        internal bool WasCancelled => _wasCanc;
        private Dictionary<string, int> FiscalYearToColumnMapping { get; set; }

        #region BuildIndex
        internal void BuildIndex(string sheetName)
        {
            ComponentWorksheet oSheet;
            Worksheet tSheet = null;
            int _sheetIndex = -1;
            // Reset on each call so WasCancelled reflects only the latest indexing.
            _wasCanc = false;
            frmProgress.MsgText = "Indexing " + wkb.Name + "!" + sheetName;
            if (_shCount > 0)
            {
                for (int i = 0; i < _shCount; i++)
                {
                    // Name matching here is exact and case-sensitive, unlike SetSheet.
                    if (!sheetName.Equals(_oSheet[i].Name)) continue;
                    _sheetIndex = i;
                    break;
                }
            }
            if (_sheetIndex > -1) // sheet already in the collection
                oSheet = _oSheet[_sheetIndex];
            else             // add new sheet to collection
            {
                try
                {
                    // Looking up an unknown sheet name throws; the catch leaves tSheet null so the
                    // method returns without indexing.
                    tSheet = (Worksheet) wkb.Worksheets[sheetName];
                }
                catch
                {
                    // ignore if can't find sheet
                }
                if (tSheet == null) oSheet = null;
                else
                {
                    // Array.Resize allocates a one-element array while _oSheet is still null.
                    Array.Resize(ref _oSheet, _shCount + 1);
                    _oSheet[_shCount] = new ComponentWorksheet(App, tSheet, frmProgress);
                    oSheet = _oSheet[_shCount];
                    _shCount++;
                }
            }
            if (oSheet == null) return;
            // Indexing runs again even for a sheet that was already cached.
            oSheet.BuildIndex();
            _wasCanc = oSheet.WasCancelled;
        }
        #endregion
        #region SetSheet
        internal bool SetSheet(string sheetName)
        {
            if (_shCount <= 0) return false;
            for (int i = 0; i < _shCount; i++)
            {
                // The match ignores case; when nothing matches, the current sheet is left
                // unchanged.
                if (!(_oSheet[i].Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase))) continue;
                _oCurSheet = _oSheet[i];
                return true;
            }
            return false;
        }
        #endregion

        #region BuildFormula
        internal void BuildFormula(string searchKey, string kind, string sheetName, string fiscalYear, ref string formula, out string eMsg)
        {
            int[] rows = null;
            Range namedRange = null;
            ComponentWorksheet oWorkSheet = null;
            eMsg = string.Empty;
            if (IsSheet(sheetName))
                oWorkSheet = _oCurSheet;
            else
            {
                // Saves and restores the cursor so that looking up another sheet does not change
                // which sheet later calls treat as current.
                ComponentWorksheet oOldSheet = _oCurSheet;
                if (SetSheet(sheetName))
                    oWorkSheet = _oCurSheet;
                else
                    eMsg = eMsg + "Sheet " + sheetName + " not found or not flagged in workbook " + Name + "\n";
                _oCurSheet = oOldSheet;
            }
            if (oWorkSheet == null) return;
            // An unknown fiscal year returns silently, leaving both formula and eMsg unchanged.
            if (!FiscalYearToColumnMapping.TryGetValue(fiscalYear, out var col))
            {
                return;
            }
            // For kind name, the defined name's own sheet and row are used and only the column
            // comes from the fiscal year; the cached sheet serves only to confirm the sheet
            // exists.
            if (kind.Equals("name", StringComparison.OrdinalIgnoreCase))
            {
                bool boolFind = true;
                try
                {
                    namedRange = wkb.Names.Item(searchKey, Type.Missing, Type.Missing).RefersToRange;
                }
                catch
                {
                    boolFind = false;
                }
                if (boolFind)
                {
                    // With the name on row 12 of sheet S in workbook W and fiscal-year column F,
                    // this appends '[W]S'!F12.
                    string ss = "'[" + wkb.Name + "]" + namedRange.Worksheet.Name + "'!" + Common.FpcColumnString(col) + namedRange.Row;
                    AddToFormula(ref formula, ss);
                }
                else eMsg = eMsg + "No such name in workbook " + Name + "\n";
                return;
            }
            // Each matching row adds one term, e.g. rows 4 and 9 turn an empty formula into
            // ='[W]S'!F4+'[W]S'!F9.
            if (oWorkSheet.FindRows(searchKey, kind, ref rows))
            {
                for (int j = rows.GetLowerBound(0); j <= rows.GetUpperBound(0); j++)
                {
                    string ss = "'[" + wkb.Name + "]" + oWorkSheet.Name + "'!" + Common.FpcColumnString(col) + rows[j];
                    AddToFormula(ref formula, ss);
                }
            }


            else
                eMsg = eMsg + "No corresponding row in workbook " + Name + "\n";
        }

        /// <summary>
        /// add input string to formula and handle leading = logic
        /// </summary>
        /// <param name="formula">string to which to append, gets rewritten with string-extended version</param>
        /// <param name="newString">additional string either starting with = (if first string) or + (otherwise)</param>
        private void AddToFormula(ref string formula, string newString)
        {
            if (formula.Length > 0) formula = formula + "+"; else formula = "=";
            formula = formula + newString;
        }
        #endregion

        private bool IsSheet(string name)
        {
            if (_oCurSheet == null) return false;
            // The comparison is case-sensitive, so a name that differs only in case goes on to
            // SetSheet.
            return name == _oCurSheet.Name;
        }
    }
}
