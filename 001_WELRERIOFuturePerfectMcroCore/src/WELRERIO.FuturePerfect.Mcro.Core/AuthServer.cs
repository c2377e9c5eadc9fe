/*
 * Queries a remote authentication server and exposes the parsed reply through read-only
 * properties. GetKeyFromServer builds a query string from the client code, either a GUID or a
 * UID/PWD pair, and the version numbers reported by Versions. It sends the request with up to two
 * proxy attempts and stores the reply time, expiry, GUID and error code in shared fields. The
 * properties return those values only while _respOk is set, so callers run GetKeyFromServer first
 * and read ECode to tell success from failure. ModeDebug must be set before the call, because it
 * turns off encoding for both the request and the reply.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Microsoft.Office.Interop.Excel;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class AuthServer
    {
        private const string GPfmurl = "https://auth-server.example/post.aspx";
        private const string Classname = "AuthServer";
        private Application App;
        private bool _debugMode;
        private DateTime _respTime;
        /// <summary>
        /// Set once the call reaches a definite outcome, including error outcomes, so that ECode
        /// and EMessage expose the result; it stays false when the call is rejected before sending
        /// or the reply is empty, and ECode then reads 999.
        /// </summary>
        private bool _respOk;
        private HttpStatusCode _respStatus;
        private int _respECode;
        private string _respEMsg;
        private string _respExpDate;
        private string _respGuid;

        #region constructor
        internal AuthServer(Application a)
        {
            App = a;
            if (App == null) Common.FpcErrMsg(Classname, "", 1);
            _respTime = new DateTime();
        }
        #endregion

        #region GetKeyFromServer
        internal bool GetKeyFromServer(string guid = null, string clientCode = null, string uid = null, string pwd = null)
        {
            // Reset before anything else so a failed call never leaves the previous call's GUID or
            // expiry readable through the properties.
            _respOk = false;
            _respExpDate = "01/01/2000";
            _respGuid = "";
            // At least one of guid or uid must be passed; pwd is checked later, and only on the
            // UID path.
            if (uid == null && guid == null)
            {
                Common.FpcErrMsg(Classname, "neither GUID nor UID/PWD were provided to GetKey", -1);
                return false;
            }
            if (clientCode == null || String.IsNullOrEmpty(clientCode))
            {
                Common.FpcErrMsg(Classname, "Client Code not provided to GetKey", -1);
                return false;
            }
            Versions vers = new Versions(App);
            string qstring = "a=" + clientCode;
            // A non-empty GUID takes precedence, so when both GUID and UID are given only the GUID
            // is sent; outside debug mode each credential goes through Common.FpcRc4 and then
            // Common.FpcAscEncode, and the reply is decoded in the reverse order.
            if (guid != null && !String.IsNullOrEmpty(guid))
                qstring += _debugMode ? "&b=" + guid : "&b=" + Common.FpcAscEncode(Common.FpcRc4(guid));                
            else
            {
                if (uid == null || pwd == null)
                {
                    Common.FpcErrMsg(Classname, "UID and PWD were not provided to GetKey", -1);
                    return false;
                }
                qstring += _debugMode ? "&b=" + uid + "&c=" + pwd :
                    "&b=" + Common.FpcAscEncode(Common.FpcRc4(uid)) + "&c=" + Common.FpcAscEncode(Common.FpcRc4(pwd));
            }
            // Version tag, e.g. DLL 12, Excel 16 and model 3 give e=D12E16M3.
            string w = "D" + vers.VersionDLLRaw + "E" + vers.VersionExcel + "M" + vers.VersionModel;
            qstring += "&e=" + w;
            if (_debugMode) qstring += "&d=Clear";
            string final = GPfmurl + "?" + qstring;
            string resp;
            try
            {
                HttpWebResponse respGuid = null;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(final);
                // Attempt 1 uses the default proxy with the current user's credentials; if it
                // throws, attempt 2 rebuilds the request and bypasses the proxy. retry is cleared
                // before each try, so a successful GetResponse ends the loop.
                int proxyTry = 1;
                var retry = true;
                bool proxyFound = true;
                while (proxyTry <= 2 && retry)
                {
                    try
                    {
                        retry = false;
                        switch (proxyTry)
                        {
                            case 1:
                                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                                break;
                            case 2:
                                request = (HttpWebRequest)WebRequest.Create(final);
                                request.Proxy = null;
                                break;
                        }
                        proxyTry++;
                        proxyFound = true;
                        respGuid = (HttpWebResponse)request.GetResponse();
                    }
                    catch
                    {
                        retry = true;
                        proxyFound = false;
                    }
                }
                // proxyFound is true only when the last attempt's GetResponse returned; if both
                // attempts fail the result is code 2000, and _respOk is set so that ECode reports
                // it.
                if (!proxyFound)
                {
                    _respECode = 2000;
                    _respEMsg = "Unrecognized error trying to contact the authentication server";
                    _respOk = true;
                    return false;
                }
                _respStatus = respGuid.StatusCode;
                if (_respStatus != HttpStatusCode.OK)
                {
                    // A non-OK status maps into the 1000 range, e.g. 202 Accepted gives ECode
                    // 1202.
                    _respECode = 1000 + Convert.ToInt32(_respStatus);
                    _respEMsg = "Error " + _respStatus + " contacting WELRERIO Future Perfect authentication server";
                    _respOk = true;
                    return false;
                }
                Stream resps = respGuid.GetResponseStream();
                if (resps != null)
                {
                    var srdr = new StreamReader(resps);
                    resp = srdr.ReadToEnd();
                    if (!_debugMode) resp = Common.FpcRc4(Common.FpcAscDecode(resp));
                    // An empty reply returns with _respOk still false, so ECode reads 999.
                    if (resp.Length < 1) return false;
                    // Reply fields are pipe-separated: time|0|expiry|guid on success, or
                    // time|code|message on failure.
                    string[] parts = resp.Split('|');
                    if (parts.GetUpperBound(0) < 1)
                    {
                        Common.FpcErrMsg(Classname, "unexpected response string from Server: " + resp, -1);
                        return false;
                    }
                    _respTime = Convert.ToDateTime(parts[0]);
                    if (parts[1] == "0")
                    {
                        _respExpDate = parts[2];
                        _respGuid = parts[3];
                        _respECode = 0;
                        _respEMsg = "";
                    }
                    else
                    {
                        _respEMsg = parts[2];
                        // Server codes are negated so they stay apart from the positive local
                        // codes, e.g. a field of 5 gives ECode -5.
                        _respECode = -Convert.ToInt32(parts[1]);
                    }
                    _respOk = true;
                    srdr.Close();
                }
                if (resps != null)
                    resps.Close();
                respGuid.Close();                
                return true;
            }
            catch
            {
                // Any other exception, such as an unparsable time field, is reported as code 2000.
                _respECode = 2000;
                _respEMsg = "Unrecognized error trying to contact the authentication server";
                _respOk = true;
                return false;
            }
        }
        #endregion

        #region attributes
        internal DateTime ServerTime
        {
            // Converts the stored reply time through Common.FpcGetLocalTime; without a definite
            // outcome it returns a fixed value parsed from a constant string.
            get { return _respOk ? Common.FpcGetLocalTime(_respTime) : Convert.ToDateTime("01/01/2000"); }
        }

        internal string Guid
        {
            get { return _respOk ? _respGuid : ""; }
        }
        internal string Expiration
        {
            get { return _respOk ? _respExpDate : ""; }
        }

        internal HttpStatusCode RqstStatus
        {
            get { return _respStatus; }
        }

        internal int ECode
        {
            // 0 is success, negative values come from the server, 1000 and up from the HTTP
            // status, 2000 from connection or parsing failures, and 999 means no outcome was
            // recorded.
            get { return _respOk ? _respECode : 999; }
        }
        internal string EMessage
        {
            get { return _respOk ? _respEMsg : ""; }
        }

        internal bool ModeDebug
        {
            get { return _debugMode; }
            set { _debugMode = value; }
        }
        #endregion
    }
}
