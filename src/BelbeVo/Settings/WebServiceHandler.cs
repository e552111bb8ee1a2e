/*
 * Wraps one shared SOAP service proxy and turns each of its calls into a result that user code can
 * show, usually a value plus a status string. GetInstance creates the handler and its proxy once,
 * and every method then goes through that proxy. Network failures (WebException) become fixed
 * connection messages, and SOAP faults go through parseSoapException to become readable text. Some
 * methods instead swallow failures and return an empty string, -1, null or an empty list, while a
 * few let exceptions reach the caller. Contact methods copy fields to and from the service's
 * contact type; addWelvotecContact stores the server id that updateWelvotecContact and
 * deleteWelvotecContact later send.
 */
using System;
using System.Net;
using System.Collections;
using BelbeVo.Entities;
using BelbeVo.com.welvotec.www;
using BelbeVo.Debug;
using System.Web.Services.Protocols;

namespace BelbeVo.Settings
{
    /// <summary>
    /// Summary:    Web service handler
    /// </summary>
    public class WebServiceHandler
    {
        /// <summary>
        /// Stays null until the first GetInstance call.
        /// </summary>
        private static WebServiceHandler instance=null;

        /// <summary>
        /// Used by every call, and passed as the async state object by the Begin wrappers.
        /// </summary>
        private ServiceService welvotec;
        private MyDebug D;
        
        private WebServiceHandler()
        {
            welvotec = new ServiceService();
            D = MyDebug.GetInstance();
        }

        /// <summary>
        /// Builds the handler on the first call and returns that same object afterwards, so all
        /// callers share one proxy.
        /// </summary>
        public static WebServiceHandler GetInstance()
        {
            if (instance == null) instance = new WebServiceHandler();
            return instance;
        }

        /// <summary>
        /// Service fault codes not listed here map to a general failure text.
        /// </summary>
        private string parseSoapException(string message)
        {
            // Matches the fault message exactly and is case-sensitive. For example,
            // "com.welvotec.NoCredits" gives "Out of credits.", while an unknown message "X" falls
            // through and gives "Service error: X".
            switch (message)
            {
                case "com.welvotec.SystemFailure":
                    return "System failure, try again later.";
                case "com.welvotec.InvalidPhoneNumber":
                    return "Invalid number, please try again.";
                case "com.welvotec.DuplicateUser":
                    return "This address is already registered!";
                case "com.welvotec.DuplicateSIP":
                    return "This number is already registered.";
                case "com.welvotec.InvalidEmail":
                    return "Invalid email format.";
                case "com.welvotec.PermissionDenied":
                    return "Wrong pin or password.";
                case "com.welvotec.NoCredits":
                    return "Out of credits.";
                case "com.welvotec.Disabled":
                    return "Account disabled.";
                case "com.welvotec.InvalidNumber":
                    return "Invalid number format.";
                case "com.welvotec.InvalidSIP":
                    return "Invalid SIP format.";
                case "com.welvotec.InvalidInput":
                    return "You have entered some invalid data.";
            }
            return "Service error: " + message;
        }

        public bool Login(string pin,string password,ref string status)
        {            
            // Set before the null checks, so a null pin or password returns false with "Error" as
            // the status.
            status = "Error";
            if (pin == null || password == null || status==null)
                return false;
            bool ret = false;
            try
            {
                // True clears status to empty, which signals success. False from the service gives
                // the wrong-credentials text. Any caught exception leaves ret false.
                ret = welvotec.validateAccount(pin, password);
                if (!ret) status = "Wrong pin or password";
                else status = string.Empty;
            }
            catch (WebException)
            {
                status = "Connect error, check your network.";
            }
            catch (SoapException exp)
            {
                status = parseSoapException(exp.Message);
            }
            catch (Exception)
            {
                // Catch-all, so no exception escapes Login.
                status = "Internal error";
            }
            return ret;
        }

        public void InitializeCall(string number,string cMode, ref string status)
        {
            number = number.Replace("\n", "").ToLower();
            number = number.Replace("\r", "");
            if (number.IndexOf("sip:") == -1)
                if (number.IndexOf(".") != -1 || number.IndexOf("@") != -1)
                    number = "sip:" + number;
            D.Write("NUMBER: " + number);
            
            // A null cMode would throw here; an empty one is left as it is.
            if (cMode.Length < 1) cMode = string.Empty;
            try
            {
                // cMode is appended to the pin, so pin "1234" with cMode "X" sends "1234X". Status
                // is changed only on failure, and exceptions other than the two caught ones
                // propagate.
                welvotec.dial(WelvotecRegistrySetting.Pin+cMode, WelvotecRegistrySetting.Password, number);
            }
            catch (WebException)
            {
                status = "No Network.";
            }
            catch (SoapException s)
            {
                status = parseSoapException(s.Message);
            }
        }

        public string Register(string email, string mobile, string landline, string sip, int defNumber, bool wantSMS, ref string status)
        {
            // A null status returns empty at once, before any call is made.
            if (status == null) return string.Empty;
            if (landline == null) landline = "";
            // Without a mobile number the SMS option is forced off.
            if (mobile == null) { mobile = ""; wantSMS = false; }
            if (sip == null) sip = "";
            Console.WriteLine("User want sms? " + wantSMS.ToString()+" NOT YET SUPPORTED IN REGISTER WEB SERVICE!" );

            try
            {
                // Returns the service's string. If either caught exception occurs, status is set
                // and the method falls through to return empty.
                return welvotec.register(email, mobile, landline, sip, defNumber, wantSMS, "WelvotecIP");
            }
            catch (WebException)
            {
                status = "Could not connect to server, check your network.";
            }
            catch (SoapException s)
            {
                status = parseSoapException(s.Message);
            }
            return string.Empty;
        }

        public string getMyPublicIP()
        {
            string ret = string.Empty;
            try
            {
                // On failure the returned string holds error text instead of an address, so
                // callers get both kinds of result through the same value.
                ret = welvotec.getIP();
            }
            catch (WebException)
            {
                ret = "Could not connect to server, check your network.";
            }
            catch (SoapException s)
            {
                ret = parseSoapException(s.Message);
            }
            return ret;
        }

        public string getAccountSIPNumber(string pin, string pw)
        {
            string ret = string.Empty;
            try
            {
                // Both caught failures leave the empty string as the result.
                ret = welvotec.getAccountSipNumber(pin, pw);
            }
            catch (WebException){}
            catch (SoapException){}
            return ret;
        }

        public ArrayList getAccountContacts(string pin, string pw)
        {
            ArrayList list = new ArrayList();
            com.welvotec.www.WelvotecContact[] con=null;

            try { 
                // A failed call leaves con null, so the next check returns the empty list.
                con = welvotec.getWelvotecContacts(pin, pw); 
            }
            catch (WebException){}
            catch (SoapException){}
            
            if (con == null) return list;

            //parse...
            foreach (com.welvotec.www.WelvotecContact c in con)
            {
                // number1, number2 and number3 go to the Contact constructor in that order, always
                // with false.
                list.Add(new Contact(c.name, c.number1, c.number2, c.number3,c.id,false,c.modified));
            }
            return list;
        }

        public int addWelvotecContact(string pin, string pw, Contact contact)
        {
            // Stays -1 if the call fails.
            int ret=-1;
            com.welvotec.www.WelvotecContact c = new com.welvotec.www.WelvotecContact();
            c.name = contact.Name;
            // Landline, mobile and IP number go to number1, number2 and number3;
            // updateWelvotecContact uses the same mapping.
            c.number1 = contact.Landline;
            c.number2 = contact.Mobile;
            c.number3 = contact.IPNumber;
            c.modified = contact.LastModified;
            
            try { 
                ret = welvotec.addWelvotecContact(pin, pw, c); 
            }
            catch (WebException){}
            catch (SoapException){}
            // Written even on failure, so the contact then carries -1 as its server id.
            contact.ServerID = ret;
            return ret;
        }

        public void updateWelvotecContact(string pin, string pw, Contact contact)
        {
            com.welvotec.www.WelvotecContact c = new com.welvotec.www.WelvotecContact();
            c.name=contact.Name;
            c.number1 = contact.Landline;
            c.number2 = contact.Mobile;
            c.number3 = contact.IPNumber;
            c.modified = contact.LastModified;
            // The server record is found by this id, which addWelvotecContact sets.
            c.id = contact.ServerID;
            try
            {
                // Failures are ignored, and the caller gets no sign of them.
                welvotec.updateWelvotecContact(pin, pw, c);
            }
            catch (WebException){}
            catch (SoapException){}
        }
        
        public void deleteWelvotecContact(string pin, string pw, Contact contact)
        {
            try
            {
                // Deletes by the server id, which is -1 if the add had failed.
                welvotec.deleteAccountContact(pin, pw, contact.ServerID);
            }
            catch (WebException){}
            catch (SoapException){}
        }

        [Obsolete("This method is obsolete, use AsyncGetBalance")]
        public int GetBalance(string pin,string password,string currency, ref string status)
        {
            // Returns -1 on null input. The same -1 is returned after a caught failure, with
            // status explaining why.
            if (pin == null || password == null || status == null)
                return -1;
            try
            {
                // Integer division truncates, so 1550 credits returns 15.
                return welvotec.getCredits(pin, password) / 100;
            
            }
            catch (WebException)
            {
                status = "Could not connect to server, check your network.";
            }
            catch (SoapException s)
            {
                status = parseSoapException(s.Message);
            }
            return -1;
        }

        public IAsyncResult AsyncDial(string number, AsyncCallback callback)
        {
            // Uses the stored pin without any call mode. The proxy is the result's AsyncState, so
            // the callback can reach it to finish the call.
            return welvotec.Begindial(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password,number,
                callback, welvotec);
        }

        public IAsyncResult AsyncGetBalance(string pin, string password, string currency, AsyncCallback callback)
        {
            try
            {
                // Returns null when starting the call throws one of the two caught exceptions.
                return welvotec.BegingetCredits(pin, password,
                    callback, welvotec);
            }
            catch (WebException){ }
            catch (SoapException){ }
            return null;
        }

        public double GetExchangeRate(string pin, string password, string currency)
        {
            try
            {
                // Any exception turns into -1.
                return welvotec.getExchangeRate(pin, password, currency);
            }
            catch (Exception) { return -1; }
        }

        public IAsyncResult AsyncGetExchangeRate(string pin, string password, string currency, AsyncCallback callback)
        {
            return welvotec.BegingetExchangeRate(pin, password, currency,
                callback, welvotec);
        }

        public com.welvotec.www.WelvotecAccountSettings GetAccountInfo(string pin, string password)
        {
            // Nothing is caught, so service failures reach the caller.
            return welvotec.getAccountSettings(pin, password);    
        }

        public bool SaveAccountInfo(string pin,string password,com.welvotec.www.WelvotecAccountSettings account)
        {
            welvotec.updateAccountSettings(pin, password, account);
            // True is returned whenever the update call returns without throwing.
            return true;
        }

        public bool UpdatePassword(string pin, string password, string newPassword)
        {
            welvotec.updatePassword(pin, password, newPassword);
            // As with SaveAccountInfo, failures propagate and true means the call returned.
            return true;
        }

        /// <summary>
        /// True when the service took the message; on failure status tells why.
        /// </summary>
        public bool SendSMS(string pin, string password, SMS sms, ref string status)
        {
            try
            {
                // Status is left untouched on success; only the two caught failure types set it.
                welvotec.sendSMS(pin, password, sms.Reciever, sms.Body, sms.ReplyTo);
                return true;
            }
            catch (WebException)
            {
                status = "Could not connect to server, check your network.";
            }
            catch (SoapException s)
            {
                status = parseSoapException(s.Message);
            }
            return false;
        }
    }
}
