/*
 * Decides whether the Excel model may open by checking its license, and provides the dialogs for
 * changing the client code and showing license details. Validate drives the flow. It reads the
 * client code and cached key through KeyManager and asks AuthServer for a key when the cached one
 * is missing or due for update. When the server gives no response, it falls back to a stored or
 * manually entered key. Each path that grants access first passes CheckClockValidity, which
 * compares local time with the server time held in _serverTime and may demand an override
 * password. The fields carry values between these steps during one Validate call.
 */
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class Validation
    {
        // ReSharper disable once InconsistentNaming
        private const string Classname = "Validation";
        private Excel.Application App;
        private KeyManager oKey;
        private AuthServer _oServer;
        private DateTime _serverTime;
        private string _myCc;
        private string _myGuid;
        private string _myUid;
        private string _myPwd;
        private string _myExpiration;
        /// <summary>
        /// When both saved fields are non-empty, GetNewUidPwd reuses them instead of showing the
        /// login form. Validate clears them at its start and after an invalid-credentials reply.
        /// </summary>
        private string _saveUid;
        private string _savePwd;

        /// <summary>
        /// oKey is only created when an application is given; with a null application an error is
        /// reported instead.
        /// </summary>
        internal Validation(Excel.Application a)
        {
            App = a;
            if (App == null)
            {
                Common.FpcErrMsg(Classname, "", 1);
            }
            else
                oKey = new KeyManager(App);
        }
        // ReSharper disable once InconsistentNaming
        private enum ECodes
        {
            AUTHSRVR_OK,
            AUTHSRVR_LICENSE_INVALID,
            AUTHSRVR_CLIENTCODE_INVALID,
            AUTHSRVR_PASSWORD_RESET,
            AUTHSRVR_UIDPASSWORD_INVALID
        };

        /// <summary>
        /// Returns true when the model may open. An outer loop settles the client code, and an
        /// inner loop settles the key and credentials. The result then depends on whether the
        /// server answered, as recorded in bApiCall.
        /// </summary>
        internal bool Validate()
        {
            bool iRetVal = false;

            _oServer = new AuthServer(App);
            string strMsg;
            bool bApiCall = false;
            bool bFirstPass = true;
            bool bServerTimeChecked;
            bool bBadCC = false;

            // 01/01/2000 acts as a sentinel: CheckClockValidity treats a server time at or before
            // it as unknown and asks the server itself.
            _serverTime = Convert.ToDateTime("01/01/2000");

            // SuperUser access never times out
            if (oKey.IsSuperUser())
            {
                return true;
            }

            _saveUid = "";
            _savePwd = "";

            // Repeats only when the server reports an invalid client code, which sets bBadCC so
            // the client code form is shown even if a code is stored.
            while (bFirstPass)
            {
                bFirstPass = false;

                _myCc = oKey.ModelKeyClientCode;
                if (_myCc.Length <= 0 || bBadCC)
                {
                    bBadCC = false;
                    if (GetNewClientCode())
                    {
                        _myCc = oKey.ModelKeyClientCode;
                    }
                    else
                    {
                        MessageBox.Show("You may not open WELRERIO Future Perfect without a valid Client Code", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return iRetVal;
                    }
                }

                bServerTimeChecked = true;
                strMsg = "Please enter your UserID and Password below.";
                // Repeats while the server rejects the credentials or reports a password reset.
                // Each repeat deletes the local key, so the next pass finds no GUID and shows the
                // login form with the new message.
                while (bServerTimeChecked)
                {
                    bServerTimeChecked = false;
                    _myGuid = oKey.GetGuidForClient(_myCc);
                    if (!string.IsNullOrEmpty(_myGuid))
                    {
                        // A cached key that is valid and not due for update ends validation
                        // without contacting the server; only the clock check decides the outcome.
                        if (oKey.IsLocalKeyLicenseValid(_myGuid, _myCc) && !oKey.IsLocalUpdateNeeded(_myGuid, _myCc))
                        {
                            if (CheckClockValidity())
                            {
                                oKey.ModelKeyExpiration = oKey.LocalKeyExpiration;
                                oKey.UpdateLocalKeyFile();
                                iRetVal = true;
                                return iRetVal;
                            }
                            else
                            {
                                return iRetVal;
                            }
                        }
                    }

                    // Without a GUID for this client code the user must log in and the server is
                    // queried by credentials; with one, the server is queried by GUID alone.
                    if (string.IsNullOrEmpty(_myGuid))
                    {
                        if (GetNewUidPwd(strMsg))
                        {
                            oKey.UpdateLocalKeyFile();
                            bApiCall = _oServer.GetKeyFromServer(null, _myCc, _myUid, _myPwd);
                        }
                        else
                        {
                            MessageBox.Show("You have chosen not to enter a valid userid and password.\r\n\r\nYou may not open WELRERIO Future Perfect", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return iRetVal;
                        }
                    }
                    else
                    {
                        bApiCall = _oServer.GetKeyFromServer(_myGuid, _myCc, null, null);
                    }

                    // Copied after every call, whatever its result, so CheckClockValidity can
                    // compare against it without a second request.
                    _serverTime = _oServer.ServerTime;

                    if (bApiCall && _oServer.ECode == (int)ECodes.AUTHSRVR_UIDPASSWORD_INVALID)
                    {
                        strMsg = "You entered an invalid UserID and/or Password.  Please re-enter below.";
                        _saveUid = "";
                        _savePwd = "";
                        oKey.DeleteLocalKey(_myGuid, _myCc);
                        bServerTimeChecked = true;

                    }
                    else if (bApiCall && _oServer.ECode == (int)ECodes.AUTHSRVR_PASSWORD_RESET)
                    {
                        strMsg = "You have reset your password since your last use of WELRERIO Future Perfect. \r\n\r\nPlease enter your UserID and Password";
                        bServerTimeChecked = true;
                        oKey.DeleteLocalKey(_myGuid, _myCc);

                    }
                }

                
                //Check server response
                if (bApiCall && _oServer.ECode == (int)ECodes.AUTHSRVR_CLIENTCODE_INVALID)
                {
                    // Setting both flags sends the outer loop back to the client code prompt.
                    bBadCC = true;
                    bFirstPass = true;
                }
            } ///  while (bFirstPass)

            // No server response: access is granted from a valid local or model key, otherwise a
            // manual key must be entered.
            if (!bApiCall)
            {
                if (oKey.IsLocalKeyLicenseValid(_myGuid, _myCc) || oKey.IsModelKeyLicenseValid())
                {
                    if (CheckClockValidity())
                    {
                        oKey.ModelKeyExpiration = oKey.LocalKeyExpiration;
                        oKey.UpdateLocalKeyFile();

                        iRetVal = true;
                        return iRetVal;

                    }
                    return iRetVal;

                }
                else
                {
                    // Leaves only when a stored manual key makes the local key valid; cancelling
                    // the manual key form returns false instead.
                    while (!oKey.IsLocalKeyLicenseValid(_myGuid, _myCc))
                    {
                        
                        
                        if (!GetManualKey(_myCc))
                        {
                            MessageBox.Show("Since you don't have a valid license, you may not open WELRERIO Future Perfect.", "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                    }
                    if (CheckClockValidity())
                    {
                        oKey.ModelKeyExpiration = oKey.LocalKeyExpiration;
                        oKey.UpdateLocalKeyFile();

                        return true;
                    }

                    return false;
                }


            }
            else
            {
                // We received a response from the API, so we know it was reachable.
                // We can now deal with whatever came back from it.
                // Note that invalid UID/PWD aren't processed here,
                // since the previous while loop catches them and lets the user re-enter them.
                if (_oServer.ECode == (int)ECodes.AUTHSRVR_OK)
                {
                    // On success the server's GUID and expiration are stored with SetLocalKey, but
                    // only after the clock check passes.
                    _myGuid = _oServer.Guid;
                    _myExpiration = _oServer.Expiration;
                    if (CheckClockValidity())
                    {
                        oKey.SetLocalKey(_myGuid, _myCc, _myExpiration, "");
                        oKey.ModelKeyExpiration = oKey.LocalKeyExpiration;

                        return true;
                    }

                    return false;
                }
                else
                {
                    // Any other server code sets the model expiration to today's date in
                    // MM/dd/yyyy form before refusing access.
                    oKey.ModelKeyExpiration = string.Format("{0:MM/dd/yyyy}", DateTime.Now);

                    MessageBox.Show("The WELRERIO License Authentication Server has said your WELRERIO Future Perfect license is invalid with the following information: \r\n\r\n" + _oServer.EMessage, "WELRERIO Future Perfect", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    
                    return false;
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private bool CheckClockValidity()
        {
            // Passes at once when KeyManager reports the clock as fine. Otherwise it passes when
            // local time and server time differ by at most Globals.TIMEVARIANCE hours in either
            // direction. Failing that, it asks for an override password derived from
            // LastOverrideKey.
            var oClockOve = new FrmClockOverride();

            bool retval;

            if (oKey.IsClockOk())
            {
                retval = true;
            }
            else
            {
                string msg;
                string oldKey;
                string encrKey;
                string encrKeyDisp;
                string newKey;
                string newKeyDisp;
                bool bOk2;

                // With the sentinel server time, a request with "x" values is made just to learn
                // the server time. bOk2 records whether the server answered and picks the message.
                // If there is no answer, the sentinel stays, so the time difference is large and
                // an override is required.
                if (_serverTime <= Convert.ToDateTime("01/01/2000"))
                {
                    bOk2 = _oServer.GetKeyFromServer("x", "x", null, null);
                    if (bOk2) _serverTime = _oServer.ServerTime;
                }
                else
                {
                    bOk2 = true;
                }

                DateTime localTime = DateTime.Now;
                DateTime serverTime = _serverTime;
                TimeSpan ts = localTime - serverTime;

                if (Math.Abs(ts.TotalHours) <= Globals.TIMEVARIANCE)
                {
                    retval = true;
                }
                else
                {
                    oldKey = oKey.LastOverrideKey;
                    encrKey = Common.FpcRc4(oldKey);
                    try
                    {
                        // The code shown to the user is the first four and last four characters of
                        // the hex-encoded FpcRc4 result, joined by a dash. Any exception here,
                        // such as a hex string shorter than four characters, ends the check as
                        // failed.
                        encrKeyDisp = Common.FpcHexEncode(encrKey).Substring(0, 4) + "-" +
                                   Common.FpcHexEncode(encrKey).Substring(Common.FpcHexEncode(encrKey).Length - 4);

                    }
                    catch (Exception)
                    {
                        MessageBox.Show(
                            "There was a problem generating a manual override code during clock validation check. Contact WELRERIO if the problem persists.");
                        retval = false;
                        return retval;
                    }
                    
                    // "{00000}" is just placeholder 0, so this is the plain integer text, and only
                    // its last four characters are kept. For example, old key 1234 gives 5555 and
                    // "5555"; 9000 gives 13321 and "3321". The expected password is FpcHexEncode
                    // of FpcRc4 of that text.
                    newKey = string.Format("{00000}", Convert.ToInt32(oldKey) + 4321);
                    newKey = newKey.Substring(newKey.Length - 4);
                    newKeyDisp = Common.FpcHexEncode(Common.FpcRc4(newKey));

                    if (bOk2)
                    {
                        msg =
                            "Your computer's clock has been set back and is not close enough to the correct time to allow license validation. To correct the problem, either 1) Click Cancel, then correct your clock, and re-open Future Perfect, or 2) Contact the WELRERIO Help Desk to receive an Override Password to enter below.";
                    }
                    else
                    {
                        msg =
                            "Your computer's clock has been set back and we can not automatically access the WELRERIO authentication server to validate the new setting. To correct the problem, either 1) Click Cancel, then correct your clock, and re-open Future Perfect, or 2) Contact the WELRERIO Help Desk to receive an Override Password to enter below.";
                    }


                    // Shows the form until the user cancels or enters the matching password. After
                    // a wrong entry the code is appended again to the retry text. On a match the
                    // new key becomes LastOverrideKey and is saved, so the next override needs a
                    // different password.
                    do
                    {
                        msg += "  WELRERIO will ask you to provide the following code: " + encrKeyDisp;
                        oClockOve.Msg = msg;
                        oClockOve.ShowForm();
                        if (oClockOve.IsCancel())
                        {
                            oClockOve.Dispose();
                            oClockOve = null;
                            retval = false;
                            break;
                        }
                        else
                        {
                            if (newKeyDisp == oClockOve.OverridePwd())
                            {
                                oClockOve.Dispose();
                                oClockOve = null;
                                oKey.LastOverrideKey = newKey;
                                oKey.UpdateLocalKeyFile();

                                retval = true;
                                break;
                            }
                            else
                            {
                                msg =
                                    "The override password which you have entered is not valid. Please try again. ";
                            }
                        }
                    } while (true);

                }
            }
            return retval;
        }

        // ReSharper disable once InconsistentNaming
        private bool GetNewClientCode()
        {
            // Returns true only when the user confirms with Go. The new code is written to
            // oKey.ModelKeyClientCode, where Validate reads it back; a form closed neither by
            // Cancel nor by Go gives false.
            bool bval = false;
            var oCc = new FrmClientCode();
            
            oCc.ShowForm();
            oCc.HideForm();
            if (oCc.IsCancel())
            {
                oCc.Dispose();
                oCc = null;

                return bval;
            }
            if (oCc.IsGo())
            {
                string strCc = oCc.ClientCode();

                oKey.ModelKeyClientCode = strCc;
                bval = true;
                
                

            }
            oCc.Dispose();
            oCc = null;

            return bval;
        }

        // ReSharper disable once InconsistentNaming
        private bool GetNewUidPwd(string msg = "")
        {
            // Stored credentials skip the form. Otherwise the login form is prefilled with
            // LastUserId. On Go the entries go into _myUid and _myPwd for the server call, and the
            // user ID is remembered.
            bool bval = true;
            var oUid = new FrmLogin();

            _myUid = _saveUid;
            _myPwd = _savePwd;
            if (!String.IsNullOrEmpty(_myUid) && !string.IsNullOrEmpty(_myPwd)) return bval;
            
            bval = false;
            
            if (msg != null && !String.IsNullOrEmpty(msg))
            {
                oUid.Msg = msg;
            }

            oUid.UID = oKey.LastUserId;
            
            oUid.ShowForm();
            if (oUid.IsCancel())
            {
                oUid.Dispose();
                oUid = null;
                return bval;
            }
            
            if (oUid.IsGo())
            {
                _myPwd = oUid.Pwd;
                _myUid = oUid.UID;
                oKey.LastUserId = _myUid;
                bval = true;

            }
            oUid.Dispose();
            oUid = null;

            return bval;
        }

        /// <summary>
        /// Loops on the manual key form until a key decodes to a parseable date or the user cancels
        /// (false). The date is stored as the manual expiration with SetLocalKey, and then true is
        /// returned.
        /// </summary>
        private bool GetManualKey(string cc)
        {
            bool bval = false;
            var oMan = new FrmManualKey();
            
            string msg = "";
            string strExp = null;
            string manUid;
            string manMonthStr;
            string manDayStr;
            string manYearStr;
            bool bval2 = true;


            int iCcAdd = 0;
            int iCcCountr = 0;

            while (iCcCountr < cc.Length)
            {
                try
                {
                    // Adds each character's code, so "AB" gives 65 + 66 = 131.
                    iCcAdd += Convert.ToInt32(Convert.ToChar(cc.Substring(iCcCountr, 1)));
                }
                catch
                {
                }
                iCcCountr++;
            }

            // Gives a rotation of 1 to 6. For example, 131 % 6 = 5 gives 1, and a sum divisible by
            // 6 gives 6, where Substring(6) is empty and the key stays unrotated.
            iCcAdd = 6 - (iCcAdd % 6);

            while (bval2)
            {
                oMan.SetMsg(msg);
                oMan.ShowForm();
                if (oMan.IsCancel())
                {
                    oMan.Dispose();
                    oMan = null;
                    return bval;
                }
                else if (oMan.IsGo())
                {
                    // The entered hex is decoded and passed through FpcRc4; only a six-character
                    // result is accepted.
                    manUid = Common.FpcRc4(Common.FpcHexDecode(oMan.ManualKey()));
                    if (manUid.Length != 6)
                    {
                        msg = "Key must be 12 characters: 6-6";

                    }
                    else
                    {
                        try
                        {
                            // Rotates left by iCcAdd. With 4, "abcdef" becomes "ef" + "abcd" =
                            // "efabcd".
                            manUid = manUid.Substring(iCcAdd) + manUid.Substring(0, iCcAdd);

                            // The characters at positions 1, 3 and 5 give month, day and year as
                            // their character codes. "{00}" is placeholder 0, so there is no zero
                            // padding: codes 3, 15 and 30 form "3/15/2030". An exception leaves
                            // msg unchanged and shows the form again.
                            manMonthStr = Convert.ToString(Convert.ToInt32(Convert.ToChar(manUid.Substring(1, 1))));
                            manDayStr = Convert.ToString(Convert.ToInt32(Convert.ToChar(manUid.Substring(3, 1))));
                            manYearStr = Convert.ToString(Convert.ToInt32(Convert.ToChar(manUid.Substring(5, 1))));
                            strExp = string.Format("{00}",manMonthStr)  + "/" + string.Format("{00}",manDayStr) + "/20" + string.Format("{00}",manYearStr);

                            DateTime dateTest;
                            if (!DateTime.TryParse(strExp, out dateTest))
                            {
                                msg = "Key is not valid";
                            }
                            else
                            {
                                bval2 = false;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            

            // Uses the _myGuid and _myCc fields rather than cc; Validate passes _myCc as cc, so
            // there they agree.
            oKey.SetLocalKey(_myGuid, _myCc, "", strExp);

            
            oMan.Dispose();
            oMan = null;

            return true;
        }

        // ReSharper disable once InconsistentNaming
        internal void SetClientCode()
        {
            
            // Uses its own KeyManager instance, not the oKey field. Cancel leaves everything
            // unchanged. Blank input needs a further confirmation and clears the code. The model
            // expiration is reset to the 01/01/2000 sentinel whenever a code is stored.
            var oKey = new KeyManager(App);
            var oCc = new FrmInputMessage(false, "");
            string strCc = "Client Code is presently: " + oKey.ModelKeyClientCode +
                           "\r\nEnter new Client Code for this model.\r\nLeave blank to clear the code.";
            oCc.PromptMessage(strCc);

            bool bChoice = (DialogResult.Cancel == oCc.ShowDialog());
            if (bChoice)
            {
                oCc.Dispose();
                oCc = null;

                return;
            }
            string strRc = oCc.GetUserInput;

            if (string.IsNullOrEmpty(strRc))
            {
                DialogResult result = MessageBox.Show("You are going to reset the client code.  Is that what you want?", "WELRERIO Future Perfect", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel) return;
            }

            oKey.ModelKeyClientCode = strRc;
            oKey.ModelKeyExpiration = "01/01/2000";
            oCc.Dispose();
            oCc = null;

        }

        // ReSharper disable once InconsistentNaming
        internal void LicenseInfo()
        {
            // Builds one text with the model key, the local key details and every stored license,
            // and shows it in a message box.
            var oKey = new KeyManager(App);

            string strMsg;
            if (oKey.IsSuperUser())
            {
                strMsg = "SuperUser authority is on\r\n\r\n";
            }
            else
            {
                strMsg = "";
            }

            strMsg += "Model Key:\r\n";
            strMsg += "   Client Code: " + oKey.ModelKeyClientCode + "\r\n";
            strMsg += "   Model Key Expiration: " + oKey.ModelKeyExpiration + "\r\n\r\n";
            strMsg += "Local Key:\r\n";
            strMsg += "   Last Access: " + string.Format("{0:MM/dd/yyyy HH:mm:ss}", oKey.LastAccessTime) + "\r\n";
            strMsg += "   Server Lag: " + oKey.AnticipationDays + "\r\n";
            strMsg += "   Last Override Key: " + oKey.LastOverrideKey + "\r\n";
            strMsg += "   Last UserID: " + oKey.LastUserId + "\r\n";

            int k;
            int j = oKey.LicenseCount;
            if (j > 0)
            {
                strMsg += "\r\n ";
                if (j > 1)
                {
                    strMsg += Convert.ToString(j) + " licenses";
                }
                else
                {
                    strMsg += "1 license";
                }

                strMsg += " in this file:\r\n\r\n";
                k = 1;
                // Licenses are indexed from 1 to LicenseCount inclusive.
                while (!(k > j))
                {
                    strMsg += "   Client Code: " + oKey.Cc(k) + "\r\n";
                    strMsg += "      GUID: " + oKey.Guid(k) + "\r\n";
                    strMsg += "      Expiration: " + oKey.ExpDate(k) + "\r\n";
                    strMsg += "      Manual: " + oKey.ManDate(k) + "\r\n\r\n";
                    k++;
                }
            }
            MessageBox.Show(strMsg, "WELRERIO Future Perfect",
                MessageBoxButtons.OK);
        }

        // ReSharper disable once InconsistentNaming
        internal void About()
        {
            // Fills the about form with version, client code and expiration data; the unhide
            // button is visible only for a superuser.
            var oAbout = new FrmAbout(App);
            var oKey = new KeyManager(App);
            var oVersions = new Versions(App);

            string strCc;
            string strGuid=null;

            oAbout.lblVersion.Text = "Version " + oVersions.VersionModel;
            if (oKey.IsSuperUser())
            {
                oAbout.frmLicense.Text = "License Information -- you are currently running as SuperUser";
                oAbout.butUnhide.Visible = true;
            }
            else
            {
                oAbout.butUnhide.Visible = false;
            }
            
            
            strCc = oKey.ModelKeyClientCode;
            oAbout.lblCCdata.Text = strCc;            
            oAbout.lblModelKeydata.Text = oKey.ModelKeyExpiration;

            strGuid = oKey.GetGuidForClient(strCc);
            oAbout.lblLocalKeydata.Text = oKey.LocalKeyExpiration;                        
            
            oAbout.lblManualKeydata.Text = oKey.ManualKeyExpiration;            

            oAbout.lblDLLdata.Text = oVersions.VersionDLLRaw;
            oAbout.lblDLLBuildData.Text = oVersions.GetDLLBuildDate;
            
            oAbout.StartPosition = FormStartPosition.CenterScreen;

            oAbout.ShowForm();
            oAbout.Dispose();
            oAbout = null;
        }
    }
}
