/*
 * Reports version text for Excel, this DLL and the active workbook's model. The model version is
 * read from the workbook's FuturePerfectVersion custom property, cached in _mv and split into
 * parts. Missing parts default to 6, 0 and 0.
 */
using System;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Versions
    {
        // ReSharper disable once InconsistentNaming
        private const string Classname = "clsVersions";
        private Excel.Application App;
        private string _mv;
        private int _mvMajor;
        private int _mvMinor;
        private int _mvRelease;

        internal Versions(Excel.Application a)
        {
            _mv = "";
            App = a;
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
        }

        internal string VersionExcel
        {
            get
            {
                return System.Convert.ToString(App.Version);
            }
        }
        internal string VersionDLL
        {
            get
            {
                return "Future Perfect DLL version being used: " + VersionDLLRaw;
            }
        }
        internal string VersionDLLRaw
        { get { return Common.FpcGetDllVersion(); }
        }
        internal string VersionModel
        {
            get
            {
                GetVModel();
                return _mv;
            }
        }
        internal int VersionModelMajor
        {
            get
            {
                GetVModel();
                return _mvMajor;
            }
        }
        internal int VersionModelMinor
        {
            get
            {
                GetVModel();
                return _mvMinor;
            }
        }
        internal int VersionModelRelease
        {
            get
            {
                GetVModel();
                return _mvRelease;
            }
        }

        /// <summary>
        /// Reads the property only while _mv is empty. When the property is missing, every call
        /// retries and resets the defaults. For example, "7.2" gives major 7, minor 2 and release
        /// 0.
        /// </summary>
        private void GetVModel()
        {
            if (string.IsNullOrEmpty(_mv))
            {
                _mvMajor = 6;
                _mvMinor = 0;
                _mvRelease = 0;
                try
                {
                    // Any failure, such as no active workbook or a missing property, is swallowed
                    // and leaves _mv empty.
                    _mv = ((Microsoft.Office.Core.DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FuturePerfectVersion"].Value.ToString();
                }
                catch
                {
                }
                if (!String.IsNullOrEmpty(_mv))
                {
                    var iArray = _mv.Split('.');
                    if (iArray.GetUpperBound(0) >= 0)
                        _mvMajor = Convert.ToInt32(iArray[0].Trim());
                    if (iArray.GetUpperBound(0) >= 1)
                        _mvMinor = Convert.ToInt32(iArray[1].Trim());
                    if (iArray.GetUpperBound(0) >= 2)
                        _mvRelease = Convert.ToInt32(iArray[2].Trim());
                }
            }
        }
        internal string GetDLLBuildDate
        {
            get
            {
                try
                {
                    // Uses the file creation time of the executing assembly in the "g" general
                    // short format; any failure returns the fixed message.
                    return string.Format("{0:g}", File.GetCreationTime(Common.GetExecutingAssembly().Location));
                }
                catch
                {
                    return "No build date information available for DLL";
                }
            }
        }
    }
}
