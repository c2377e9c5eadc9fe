/*
 * Keeps licence keys for an Excel workbook at two levels. The model key is stored encoded in the
 * active workbook's FuturePerfectKey custom property as "client|MM/dd/yyyy". The local key is a
 * file under the application-data folder that holds settings and a list of guid/client entries,
 * each with an expiry date and a manual-override date. The constructor loads or creates the model
 * key, then GetLocalKey loads or recreates the local file, then GetSuperKey checks a user file.
 * Lookups record the matched entry in _lkLastIndex, which the expiration properties read back.
 * SetLocalKey and DeleteLocalKey rewrite the whole local file, while setters such as
 * AnticipationDays change memory only until the next such write.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;
using WELRERIO.FuturePerfect.Mcro.Core;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class KeyManager
    {
        private const string Classname = "KeyManager";
        /// <summary>
        /// Default number of days before local expiry at which IsLocalUpdateNeeded starts returning
        /// true. It is used when the stored value is missing or a caller sets zero or less.
        /// </summary>
        private const int DEFSERVERLEAD = 7;
        private const string LOCALKEYFILENAME = "FuturePerfectLocalKey";
        private const string SUPERUSERFILENAME = "FuturePerfectUser";
        private const string PFMDIRNAME = "WELRERIO";
        private Microsoft.Office.Interop.Excel.Application App;
        private string _mkClientCode;
        /// <summary>
        /// Defaults to 01/01/2000 in the constructor, so a workbook without a key reads as expired.
        /// </summary>
        private DateTime _mkExpDate;

        /// <summary>
        /// Stamped on every local file write and compared with the clock by IsClockOk.
        /// </summary>
        private DateTime _lkLastAccessTime;
        private string _lkLastOverrideKey;
        private string _lkLastUserId;
        private int _lkServerInqLead;
        private int _lkCount;
        /// <summary>
        /// The four _lk arrays are parallel and 1-based: entry n lives at index n in each, for n
        /// from 1 to _lkCount, and slot 0 is never filled.
        /// </summary>
        private string[] _lkGuiDs;
        private string[] _lkCCs;
        private DateTime[] _lkExpDates;
        private DateTime[] _lkManDates;
        /// <summary>
        /// Index of the entry last matched or written, where 0 means none; LocalKeyExpiration and
        /// ManualKeyExpiration return "" while it is 0.
        /// </summary>
        private int _lkLastIndex;
        /// <summary>
        /// Set only by GetSuperKey and never cleared afterwards.
        /// </summary>
        private bool _lkSuperUser;

        private string _welrerioPath;
        private string _lkFileName;
        private string _skFileName;

        /// <summary>
        /// With a null Application only the error helper runs, so every other field keeps its
        /// default and the local and super-user files are never read.
        /// </summary>
        internal KeyManager(Microsoft.Office.Interop.Excel.Application Application)
        {
            string oKey;
            App = Application;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
            else
            {
                _lkSuperUser = false;
                _mkClientCode = "";
                _mkExpDate = Convert.ToDateTime("01/01/2000");
                try
                {
                    // Any failure here, such as no active workbook or a missing property, falls
                    // through as null and takes the branch that creates the property.
                    oKey = ((DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FuturePerfectKey"].Value.ToString();
                }
                catch
                {
                    oKey = null;
                }

                try
                {
                    if (!string.IsNullOrEmpty(oKey))
                    {
                        // Decoding runs the same two helpers in the reverse order of encoding.
                        // Missing fields keep the defaults set just above, so a decoded "ABC" with
                        // no "|" keeps the 01/01/2000 expiry.
                        oKey = Common.FpcRc4(Common.FpcAscDecode(oKey));
                        var parts = oKey.Split(Convert.ToChar("|"));
                        if (!(parts.GetUpperBound(0) < 0))
                            _mkClientCode = parts[0].Trim();
                        if (!(parts.GetUpperBound(0) < 1))
                            _mkExpDate = Convert.ToDateTime(parts[1]);
                    }
                    else
                    {
                        // Writes the default key (empty client, 01/01/2000) so the property
                        // setters below can later assign to an existing property. Errors in this
                        // whole block are swallowed.
                        var docProperties = App.ActiveWorkbook.CustomDocumentProperties as DocumentProperties;
                        var name = "FuturePerfectKey";
                        var linkToContent = false;
                        const Microsoft.Office.Core.MsoDocProperties type = Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString;
                        var value = Common.FpcAscEncode(Common.FpcRc4(_mkClientCode + "|" + string.Format("{0:MM/dd/yyyy}", _mkExpDate)));

                        // Any earlier property with this name is deleted before Add, so the
                        // workbook ends up with only one.
                        if (ReadDocumentProperty(name) != null)
                        {
                            docProperties[name].Delete();
                        }
                        docProperties.Add(name, linkToContent, type, value, Missing.Value);
                    }
                }
                catch { }
                _lkGuiDs = new string[5];
                _lkCCs = new string[5];
                _lkExpDates = new DateTime[5];
                _lkManDates = new DateTime[5];
                _lkLastIndex = 0;
                // Default override key, replaced by the value stored in the local file if
                // GetLocalKey reads one.
                _lkLastOverrideKey = "2468";
                // GetLocalKey must run after the arrays are allocated, because DeSerialize writes
                // into them.
                GetLocalKey();
                GetSuperKey();
            }
        }

        /// <summary>
        /// Scans the custom properties by name instead of indexing, so a missing property yields
        /// null rather than an exception. A missing workbook also yields null.
        /// </summary>
        private string ReadDocumentProperty(string propertyName)
        {
            DocumentProperties docProperties;
            try
            {
                docProperties = App.ActiveWorkbook.CustomDocumentProperties as DocumentProperties;
            }
            catch
            {
                docProperties = null;
            }
            if (docProperties != null)
            {
                foreach (DocumentProperty prop in docProperties)
                {
                    if (prop.Name == propertyName)
                    {
                        return (prop.Value).ToString();
                    }
                }
            }
            return null;
        }

        internal string ModelKeyClientCode
        {
            get { return _mkClientCode; }
            // The client code is upper-cased before storage, matching the upper-casing the local
            // key lookups apply. The whole key is re-encoded with the current expiry and
            // overwritten in the workbook.
            set
            {
                _mkClientCode = value.ToUpper();
                string oKey = _mkClientCode + "|" + string.Format("{0:MM/dd/yyyy}", _mkExpDate);
                oKey = Common.FpcAscEncode(Common.FpcRc4(oKey));
                ((DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FuturePerfectKey"].Value = oKey;
            }
        }

        internal string ModelKeyExpiration
        {
            get { return string.Format("{0:MM/dd/yyyy}", _mkExpDate); }
            // If the text does not parse, Convert throws before assignment, so _mkExpDate and the
            // workbook property stay unchanged and the error is swallowed.
            set
            {
                try
                {
                    _mkExpDate = Convert.ToDateTime(value);
                    string oKey = _mkClientCode + "|" + string.Format("{0:MM/dd/yyyy}", _mkExpDate);
                    oKey = Common.FpcAscEncode(Common.FpcRc4(oKey));
                    ((DocumentProperties)App.ActiveWorkbook.CustomDocumentProperties)["FuturePerfectKey"].Value = oKey;
                }
                catch { }
            }
        }

        internal int AnticipationDays
        {
            get { return _lkServerInqLead; }
            // Zero or negative input falls back to DEFSERVERLEAD, for example setting -3 stores 7.
            set { _lkServerInqLead = value <= 0 ? DEFSERVERLEAD : value; }
        }

        internal string LastOverrideKey
        {
            get { return _lkLastOverrideKey; }
            // Left-pads with zeros and keeps the last four characters. For example "7" becomes
            // "0007", and "12345" becomes "2345".
            set
            {
                string sKey = "0000" + value;
                _lkLastOverrideKey = sKey.Substring(sKey.Length - 4);
            }
        }

        internal string LastUserId
        {
            get { return _lkLastUserId; }
            set { _lkLastUserId = value; }
        }

        internal string LocalKeyExpiration
        {
            // Uses the entry selected by the last lookup or write, formatted as MM/dd/yyyy.
            get { return _lkLastIndex <= 0 ? "" : string.Format("{0:MM/dd/yyyy}", _lkExpDates[_lkLastIndex]); }
        }

        internal string ManualKeyExpiration
        {
            get { return _lkLastIndex <= 0 ? "" : string.Format("{0:MM/dd/yyyy}", _lkManDates[_lkLastIndex]); }
        }

        internal DateTime LastAccessTime
        {
            get { return _lkLastAccessTime; }
        }

        internal int LicenseCount
        {
            get { return _lkCount; }
        }

        /// <summary>
        /// Returns "" outside the array bounds. Index 0 is in bounds but never filled, so it
        /// returns null. Guid, Cc, ExpDate and ManDate all follow this pattern.
        /// </summary>
        internal string Guid(int i)
        {
            string functionReturnValue;
            if (i >= _lkGuiDs.GetLowerBound(0) && i <= _lkGuiDs.GetUpperBound(0))
                functionReturnValue = _lkGuiDs[i];
            else
                functionReturnValue = "";
            return functionReturnValue;
        }

        internal string Cc(int i)
        {
            string functionReturnValue;
            if (i >= _lkCCs.GetLowerBound(0) && i <= _lkCCs.GetUpperBound(0))
                functionReturnValue = _lkCCs[i];
            else
                functionReturnValue = "";
            return functionReturnValue;
        }

        internal string ExpDate(int i)
        {
            string functionReturnValue;
            // Unlike the expiration properties, this uses the culture's default DateTime text,
            // time included.
            if (i >= _lkExpDates.GetLowerBound(0) && i <= _lkExpDates.GetUpperBound(0))
                functionReturnValue = Convert.ToString(_lkExpDates[i]);
            else
                functionReturnValue = "";
            return functionReturnValue;
        }

        internal string ManDate(int i)
        {
            string functionReturnValue;
            if (i >= _lkManDates.GetLowerBound(0) && i <= _lkManDates.GetUpperBound(0))
                functionReturnValue = Convert.ToString(_lkManDates[i]);
            else
                functionReturnValue = "";
            return functionReturnValue;
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero, so a key stays valid for almost a day past its
        /// expiry. For example, expiry at 00:00 and now at 15:00 the same day gives -15 hours and
        /// Days 0, which is still valid.
        /// </summary>
        internal bool IsModelKeyLicenseValid()
        {
            DateTime now = DateTime.Now;
            if ((_mkExpDate - now).Days < 0)
                return false;
            return true;
        }

        internal bool IsSuperUser()
        {
            return _lkSuperUser;
        }

        /// <summary>
        /// Fails when the last recorded write time is later than the current clock. For example,
        /// after the system clock is set back an hour, TotalMinutes is about +60.
        /// </summary>
        internal bool IsClockOk()
        {
            DateTime now = DateTime.Now;
            if ((_lkLastAccessTime - now).TotalMinutes > 0.0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the guid of the first entry whose client code matches without regard to case,
        /// and selects it in _lkLastIndex. It returns "" if there is no match or the guid is empty.
        /// </summary>
        internal string GetGuidForClient(string clientCode)
        {
            string guid = "";
            for (int i = 1; i <= _lkCount; i++)
            {
                if (_lkCCs[i] == clientCode.ToUpper())
                {
                    _lkLastIndex = i;
                    if (!string.IsNullOrEmpty(_lkGuiDs[i]))
                    {
                        guid = _lkGuiDs[i];
                    }
                    break;
                }
            }
            return guid;
        }

        /// <summary>
        /// Only the first entry for the client is examined. A manual-override date not yet past
        /// makes it valid for any guid. Otherwise the guid must match and the expiry must not be
        /// past. A found entry that fails both tests is selected in _lkLastIndex, and false is
        /// returned.
        /// </summary>
        internal bool IsLocalKeyLicenseValid(string guid, string clientCode)
        {
            for (int i = 1; i <= _lkCount; i++)
            {
                if (_lkCCs[i] == clientCode.ToUpper())
                {
                    DateTime now = DateTime.Now;
                    var timeSpan = _lkExpDates[i] - now;
                    // TotalDays keeps the fraction, so a date that passed even a minute ago counts
                    // as past here, unlike IsModelKeyLicenseValid.
                    if ((_lkManDates[i] - now).TotalDays >= 0)
                        return true;
                    // valid via manual override
                    if (_lkGuiDs[i] == guid && timeSpan.TotalDays >= 0)
                        return true;
                    // valid via local key
                    _lkLastIndex = i;
                    // same client in list but expired
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when an entry matches both guid and client and has more than
        /// _lkServerInqLead whole days left. With lead 7, an expiry 10 days out gives false, while
        /// 5 days out or no matching entry gives true.
        /// </summary>
        internal bool IsLocalUpdateNeeded(string guid, string clientCode)
        {
            for (int i = 1; i <= _lkCount; i++)
            {
                if (_lkGuiDs[i] == guid && _lkCCs[i] == clientCode.ToUpper())
                {
                    if ((_lkExpDates[i] - DateTime.Now).Days > _lkServerInqLead)
                        return false;
                    _lkLastIndex = i;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts or updates the entry keyed by guid and client code, then rewrites the local
        /// file. An empty client code returns with nothing changed. Empty or null date arguments
        /// leave the existing date alone, or 01/01/2000 for a new entry.
        /// </summary>
        internal void SetLocalKey(string guid, string clientCode, string expiration = "", string manual = "")
        {
            int i;
            // Starts as the next free slot, and is replaced by the matching index if the entry
            // already exists.
            int l = _lkCount + 1;
            bool isNew = true;
            if (clientCode.Length < 1)
                return;
            clientCode = clientCode.ToUpper();
            for (i = 1; i <= _lkCount; i++)
            {
                if (_lkGuiDs[i] == guid && _lkCCs[i] == clientCode)
                {
                    l = i;
                    isNew = false;
                    break;
                }
            }
            if (l > _lkCount)
                _lkCount = l;
            // Grows the arrays so that index l fits. For example, with the initial length 5
            // (indices 0 to 4), the fifth entry (l = 5) resizes _lkGuiDs to length 9.
            if (l > _lkGuiDs.GetUpperBound(0))
            {
                Array.Resize(ref _lkGuiDs, _lkGuiDs.GetUpperBound(0) + 5);
                Array.Resize(ref _lkCCs, _lkGuiDs.GetUpperBound(0) + 5);
                Array.Resize(ref _lkExpDates, _lkGuiDs.GetUpperBound(0) + 5);
                Array.Resize(ref _lkManDates, _lkGuiDs.GetUpperBound(0) + 5);
            }
            if (isNew)
            {
                _lkGuiDs[l] = guid;
                _lkCCs[l] = clientCode;
                _lkExpDates[l] = Convert.ToDateTime("01/01/2000");
                _lkManDates[l] = Convert.ToDateTime("01/01/2000");
            }
            if (expiration != null && !string.IsNullOrEmpty(expiration))
            {
                // Convert.ToDateTime throws on text it cannot parse. It runs after _lkCount has
                // already been raised and before the file is written.
                _lkExpDates[l] = Convert.ToDateTime(expiration);
            }
            if (manual != null && !string.IsNullOrEmpty(manual))
            {
                _lkManDates[l] = Convert.ToDateTime(manual);
            }
            _lkLastIndex = l;
            UpdateLocalKeyFile();
        }

        /// <summary>
        /// Removes the entry matching guid and client by shifting later entries down one slot. For
        /// example, with 3 entries, deleting entry 2 copies entry 3 into slot 2 and sets the count
        /// to 2. A miss or an empty client code changes nothing.
        /// </summary>
        internal void DeleteLocalKey(string guid, string clientCode)
        {
            int i, l = 0;
            if (clientCode.Length < 1)
                return;
            clientCode = clientCode.ToUpper();
            for (i = 1; i <= _lkCount; i++)
            {
                if (_lkGuiDs[i] == guid && _lkCCs[i] == clientCode)
                {
                    l = i;
                    break;
                }
            }
            if (l == 0)
                return;
            if (l < _lkCount)
            {
                for (i = l; i <= _lkCount - 1; i++)
                {
                    _lkGuiDs[i] = _lkGuiDs[i + 1];
                    _lkCCs[i] = _lkCCs[i + 1];
                    _lkExpDates[i] = _lkExpDates[i + 1];
                    _lkManDates[i] = _lkManDates[i + 1];
                }
            }
            _lkCount--;
            // The selection is cleared because the shift may have moved a different entry into the
            // selected index.
            _lkLastIndex = 0;
            UpdateLocalKeyFile();
        }

        /// <summary>
        /// Overwrites the whole file with the encoded serialized state, after stamping the access
        /// time so that IsClockOk compares against this write. It does nothing if no path was
        /// resolved, and shows errors in a message box.
        /// </summary>
        internal void UpdateLocalKeyFile()
        {
            if (!string.IsNullOrEmpty(_lkFileName))
            {
                var fileOk = true;
                try
                {
                    _lkLastAccessTime = DateTime.Now;
                    string oKey = Serialize();
                    oKey = Common.FpcAscEncode(Common.FpcRc4(oKey));
                    TextWriter writer;
                    try
                    {
                        writer = new StreamWriter(_lkFileName, false);
                    }
                    catch (Exception ex)
                    {
                        fileOk = false;
                        writer = null;
                        System.Windows.Forms.MessageBox.Show("File error A#" + ex.Message);
                    }
                    if (fileOk)
                    {
                        writer.Write(oKey);
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("File error A#" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Resets _lkFileName first, so a failure leaves it empty and the readers and writers skip
        /// file work. _skFileName is not reset and may keep an earlier value.
        /// </summary>
        private void GetLocalKeyFilePath()
        {
            _lkFileName = "";
            try
            {
                string wFilePath = Common.FpcGetApplicationDataFolder();
                _welrerioPath = wFilePath + Path.DirectorySeparatorChar + "WELRERIO";
                if (!Directory.Exists(_welrerioPath))
                    Directory.CreateDirectory(_welrerioPath);
                _lkFileName = _welrerioPath + Path.DirectorySeparatorChar + "FuturePerfectLocalKey";
                _skFileName = _welrerioPath + Path.DirectorySeparatorChar + "FuturePerfectUser";
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Error getting local key file path");
            }
        }

        /// <summary>
        /// Reads the first line of the user file and decodes it. It sets super-user status when the
        /// decoded text appears anywhere in the user file's full path, ignoring case. A missing or
        /// unreadable file leaves the status false without a message.
        /// </summary>
        private void GetSuperKey()
        {
            GetLocalKeyFilePath();
            if (!string.IsNullOrEmpty(_skFileName))
            {
                try
                {
                    string sKey;
                    var fileOk = true;
                    TextReader reader;
                    try
                    {
                        reader = new StreamReader(_skFileName);
                    }
                    catch
                    {
                        reader = null;
                        fileOk = false;
                    }
                    if (fileOk)
                    {
                        sKey = reader.ReadLine();
                        if (!string.IsNullOrEmpty(sKey))
                        {
                            sKey = Common.FpcRc4(Common.FpcAscDecode(sKey));
                            if (sKey.Length > 0 && _skFileName.Length > 0)
                            {
                                if (_skFileName.IndexOf(sKey, StringComparison.OrdinalIgnoreCase) >= 0)
                                    _lkSuperUser = true;
                            }
                        }
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("File error on User File " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads the local key file. If the file cannot be opened or its first line is empty, it
        /// resets to zero entries with the default lead and writes a fresh file. An exception from
        /// DeSerialize goes to the outer handler, shows a message, and skips the rewrite.
        /// </summary>
        private void GetLocalKey()
        {
            GetLocalKeyFilePath();
            if (!string.IsNullOrEmpty(_lkFileName))
            {
                try
                {
                    string sKey, sKeyDecoded;
                    var fileOk = true;
                    var reCreate = true;
                    TextReader reader = null;
                    try
                    {
                        reader = new StreamReader(_lkFileName);
                    }
                    catch
                    {
                        fileOk = false;
                    }
                    if (fileOk)
                    {
                        sKey = reader.ReadLine();
                        if (!string.IsNullOrEmpty(sKey))
                        {
                            sKeyDecoded = Common.FpcRc4(Common.FpcAscDecode(sKey));
                            DeSerialize(sKeyDecoded);
                            reCreate = false;
                        }
                        reader.Close();
                    }
                    if (reCreate)
                    {
                        _lkCount = 0;
                        _lkLastAccessTime = DateTime.Now;
                        _lkServerInqLead = DEFSERVERLEAD;
                        sKeyDecoded = Serialize();
                        sKey = Common.FpcAscEncode(Common.FpcRc4(sKeyDecoded));
                        fileOk = true;
                        TextWriter writer = null;
                        try
                        {
                            writer = new StreamWriter(_lkFileName);
                        }
                        catch
                        {
                            fileOk = false;
                        }
                        if (fileOk)
                        {
                            writer.Write(sKey);
                            writer.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("File error B#" + ex.Message);
                }
            }
        }

        private string Serialize()
        {
            // The layout is access time|lead|override key|user id, followed by one
            // "|guid$client$expiry$manual" field per entry. For example, one entry gives
            // "01/02/2024 10:00:00|7|2468||G$ABC$03/01/2024$01/01/2000".
            string s = string.Format("{0:MM/dd/yyyy HH:mm:ss}", _lkLastAccessTime) + "|" + Convert.ToString(_lkServerInqLead);
            s += "|" + _lkLastOverrideKey;
            s += "|" + _lkLastUserId;
            for (int i = 1; i <= _lkCount; i++)
            {
                s += "|";
                s += _lkGuiDs[i] + "$";
                s += _lkCCs[i] + "$";
                s += string.Format("{0:MM/dd/yyyy}", _lkExpDates[i]) + "$";
                s += string.Format("{0:MM/dd/yyyy}", _lkManDates[i]);
            }
            return s;
        }

        /// <summary>
        /// Parses the Serialize layout. Only the access time is required, and the lead, override
        /// key and user id fall back to 7, "0000" and "" when their fields are missing. Every field
        /// after the user id becomes an entry, so an entry's guid, client or dates cannot contain
        /// "|" or "$".
        /// </summary>
        private void DeSerialize(string s)
        {
            var r = s;
            string[] serializedArr, arr;
            int i, l, u;
            serializedArr = r.Split(Convert.ToChar("|"));
            l = serializedArr.GetLowerBound(0);
            u = serializedArr.GetUpperBound(0);
            _lkLastAccessTime = Convert.ToDateTime(serializedArr[l]);
            l++;
            _lkServerInqLead = DEFSERVERLEAD;
            if (l <= u)
            {
                _lkServerInqLead = Convert.ToInt32(serializedArr[l]);
                l++;
            }
            _lkLastOverrideKey = "0000";
            if (l <= u)
            {
                _lkLastOverrideKey = serializedArr[l];
                l++;
            }
            _lkLastUserId = "";
            if (l <= u)
            {
                _lkLastUserId = serializedArr[l];
                l++;
            }
            _lkCount = 0;
            for (i = l; i <= u; i++)
            {
                var s1 = serializedArr[i];
                arr = s1.Split(Convert.ToChar("$"));
                _lkCount++;
                // Uses the same growth step as SetLocalKey, so the arrays always have room for the
                // slot at index _lkCount.
                if (_lkCount > _lkGuiDs.GetUpperBound(0))
                {
                    Array.Resize(ref _lkGuiDs, _lkGuiDs.GetUpperBound(0) + 5);
                    Array.Resize(ref _lkCCs, _lkGuiDs.GetUpperBound(0) + 5);
                    Array.Resize(ref _lkExpDates, _lkGuiDs.GetUpperBound(0) + 5);
                    Array.Resize(ref _lkManDates, _lkGuiDs.GetUpperBound(0) + 5);
                }
                // The guid is taken only when the field has at least two "$" parts, so a bare
                // "abc" entry gets " " as its guid.
                if (arr.GetUpperBound(0) > 0)
                    _lkGuiDs[_lkCount] = arr[0];
                else
                    _lkGuiDs[_lkCount] = " ";
                if (!(arr.GetUpperBound(0) < 1))
                    _lkCCs[_lkCount] = arr[1];
                else
                    _lkCCs[_lkCount] = " ";
                // Missing dates default to 01/01/2000, which makes the entry read as expired.
                if (!(arr.GetUpperBound(0) < 2))
                    _lkExpDates[_lkCount] = Convert.ToDateTime(arr[2]);
                else
                    _lkExpDates[_lkCount] = Convert.ToDateTime("01/01/2000");
                if (!(arr.GetUpperBound(0) < 3))
                    _lkManDates[_lkCount] = Convert.ToDateTime(arr[3]);
                else
                    _lkManDates[_lkCount] = Convert.ToDateTime("01/01/2000");
            }
        }

        /// <summary>
        /// Asks for a Windows user name and writes it encoded to a file in the WELRERIO folder.
        /// With the box checked, the file is the FuturePerfectUser file that GetSuperKey reads.
        /// Otherwise it is "User_" plus the name. Cancel or an empty name writes nothing, and a
        /// file that cannot be opened is skipped silently.
        /// </summary>
        internal void CreateSuperUserKeyFile()
        {
            string sKey, sName, sPath;
            var fileOk = true;

            FrmInputMessage frm = new FrmInputMessage(true, "SuperUser on this machine");
            frm.PromptMessage("Enter the exact Windows user name\n\nNote: If this file is meant for this machine, \ncheck the box below.");
            var frmShowDialog = frm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel;
            if (frmShowDialog)
            {
                frm.Dispose();
                frm = null;
            }
            else
            {
                sName = frm.GetUserInput;
                if (!string.IsNullOrEmpty(sName))
                {
                    sKey = Common.FpcAscEncode(Common.FpcRc4(sName));
                    // Called to fill _welrerioPath, which the constructor's earlier calls already
                    // set unless the path lookup failed.
                    GetLocalKeyFilePath();
                    if (frm.IsCheckBoxChecked)
                        sPath = _welrerioPath + Path.DirectorySeparatorChar + "FuturePerfectUser";
                    else
                        sPath = _welrerioPath + Path.DirectorySeparatorChar + "User_" + sName;

                    fileOk = true;
                    TextWriter writer = null;
                    try
                    {
                        writer = new StreamWriter(sPath);
                    }
                    catch
                    {
                        fileOk = false;
                    }
                    if (fileOk)
                    {
                        writer.Write(sKey);
                        writer.Close();
                    }
                }
                frm.Dispose();
                frm = null;
            }
        }
    }
}
