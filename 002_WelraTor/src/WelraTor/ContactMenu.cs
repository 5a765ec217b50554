/*
 * Implements an Outlook contact ribbon that dials a selected contact's numbers through a service
 * on the local machine. Office calls GetCustomUI for the embedded ribbon XML, Ribbon_Load with the
 * ribbon object, GetCallButtonVisible so that only buttons whose number is set are shown, and
 * CallWithLinkus when a button is clicked. Both button callbacks read the first item of the active
 * explorer's selection and map the control's Id to one phone property. A click hands the number to
 * CallWithLinkusApiAsync, which gets a token from GetAccessTokenAsync and posts the token and
 * number to the local HTTPS call endpoint. The token pair is kept in _linker between calls, and
 * errors are swallowed at every level.
 */
using Microsoft.Office.Core;
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows.Forms;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;

namespace WelraTor
{
    /// <summary>
    /// ComVisible lets Office reach this class and its public callbacks through COM, both via
    /// IRibbonExtensibility and by callback name.
    /// </summary>
    [ComVisible(true)]

    public class ContactMenu : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// The token pair shared across calls. An empty refreshtoken is what sends
        /// GetAccessTokenAsync down the authorization branch instead of the refresh branch.
        /// </summary>
        LinkInfo _linker = new LinkInfo();

        /// <summary>
        /// Set by Ribbon_Load with the ribbon object Office supplies.
        /// </summary>
        private Microsoft.Office.Core.IRibbonUI ribbon;


        public ContactMenu()
        {
        }

        /// <summary>
        /// Certificate check installed on ServicePointManager before each HTTPS request. That
        /// property is static, so once set, the callback applies to every HttpWebRequest the app
        /// domain makes.
        /// </summary>
        private static bool CheckValidationResult(object sender,
                               X509Certificate certificate,
                               X509Chain chain,
                               SslPolicyErrors errors)
        {
            HttpWebRequest request = sender as HttpWebRequest;
            return errors == SslPolicyErrors.None || (request != null && request.RequestUri.IsLoopback);
        }

        /// <summary>
        /// Returns the access token, or null. With no refresh token, it posts to /authorized
        /// without a body and stores the returned token pair. With a refresh token and refresh
        /// true, it posts that token to /authorized/refreshcode and keeps the new access token.
        /// With a refresh token and refresh false, it sends nothing and returns the cached token.
        /// </summary>
        async private Task<string> GetAccessTokenAsync(bool refresh)
        {
            using (HttpClient check = new HttpClient())
            {
                // A reachability probe of the local service on port 2345; the reply text is
                // discarded. The probe sits outside the try, so a refused connection or an error
                // status faults the returned task without resetting _linker, and
                // CallWithLinkusApiAsync's catch absorbs it.
                await check.GetStringAsync("http://127.0.0.1:2345/talbefen/plugin");
            }

            try
            {
                ResponseInfo response = new ResponseInfo();
                // A null or empty refresh token means either that no authorization has happened
                // yet or that the catch below dropped the last one.
                if (string.IsNullOrEmpty(_linker.refreshtoken))
                {
                    string url = "https://localhost:3001/pcapi/v1/authorized";
                    // The callback has to be in place before the request opens its connection, or
                    // the localhost certificate is checked without it.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/json";

                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        // Error statuses already make GetResponse throw a WebException into the
                        // catch. This check returns null for any other status that is not 200.
                        if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                        {
                            return null;
                        }

                        using (HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(dataResponse.GetResponseStream(), Encoding.Default))
                            {
                                // Json.NET maps the reply onto ResponseInfo, and its data object
                                // becomes the new token pair. For example,
                                // {"code":"0","data":{"token":"t1","refreshtoken":"r1"}} leaves
                                // token t1 and refreshtoken r1 in _linker.
                                response = JsonConvert.DeserializeObject<ResponseInfo>(sr.ReadToEnd());
                                _linker = response.data;
                            }
                        }
                    }
                }
                else
                {
                    // With refresh false, no request is made and the access token cached from an
                    // earlier call is returned as is.
                    if (refresh)
                    {                        
                        // The refresh token is spliced into the JSON text as it stands; for
                        // example, r1 gives {"authorizedcode":"r1"}.
                        string param = "{\"authorizedcode\":\"[RTOKEN]\"}".Replace("[RTOKEN]", _linker.refreshtoken);
                        string url = "https://localhost:3001/pcapi/v1/authorized/refreshcode";
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "application/json";
                        // Encoding.Default is the system ANSI code page. The byte count, not the
                        // string length, goes into ContentLength.
                        byte[] bufferData = Encoding.Default.GetBytes(param);
                        // HttpWebRequest refuses a ContentLength change once the request stream is
                        // open, so the length is set first.
                        httpWebRequest.ContentLength = bufferData.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(bufferData, 0, bufferData.Length);
                        // Closing the stream ends the body so that GetResponse can complete the
                        // request.
                        requestStream.Close();
                        
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                        {
                            if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                            {
                                return null;
                            }

                            using (HttpWebResponse dataResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                            {
                                using (StreamReader sr = new StreamReader(dataResponse.GetResponseStream(), Encoding.Default))
                                {
                                    response = JsonConvert.DeserializeObject<ResponseInfo>(sr.ReadToEnd());
                                    // Only the access token changes. The refresh token from the
                                    // first authorization stays in _linker for later refreshes.
                                    _linker.token = response.data.token;
                                }
                            }
                        }
                    }
                }

                return _linker.token;
            }
            catch
            {
                // A rejected refresh or authorization drops the token pair, so the next call
                // authorizes from scratch.
                _linker = new LinkInfo();
                return null;
            }
        }

        /// <summary>
        /// Dials one number. It gets a fresh token, posts the token and number to /accessed/call,
        /// and ignores the reply body. Every failure, including one from the probe in
        /// GetAccessTokenAsync, ends in the empty catch, so the caller learns nothing of the
        /// outcome.
        /// </summary>
        async private Task CallWithLinkusApiAsync(string number)
        {
            try
            {
                // refresh is true, so once a refresh token exists, every dial costs one refresh
                // round trip before the call request is sent.
                var token = await GetAccessTokenAsync(true);
                // Without a token nothing is dialled.
                if (string.IsNullOrEmpty(token))
                {
                    return;
                }

                // For example, token t1 and number 555 give {"token":"t1","num":"555"}.
                string param = "{\"token\":\"[TOKEN]\",\"num\":\"[NUMBER]\"}".Replace("[TOKEN]", token).Replace("[NUMBER]", number);
                string url = "https://localhost:3001/pcapi/v1/accessed/call";
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                byte[] bufferData = Encoding.Default.GetBytes(param);
                httpWebRequest.ContentLength = bufferData.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bufferData, 0, bufferData.Length);
                requestStream.Close();
                // Closing the response lets its connection go for the next dial.
                httpWebRequest.GetResponse().Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Click callback shared by all the call buttons. It takes the first selected item and, if
        /// that item is a contact, reads the phone property matching control.Id. An Id that matches
        /// no branch, or an empty number, means nothing is sent. An empty selection or a missing
        /// explorer throws, and the exception is swallowed.
        /// </summary>
        public void CallWithLinkus(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                // Index 1 is the first selected item; when several items are selected, the rest
                // are ignored.
                var selectItem = Globals.ThisAddIn.Application.ActiveExplorer().Selection[1];
                // The is test queries the COM object for ContactItem, so mail, meetings and other
                // item kinds stop here.
                if (selectItem is Microsoft.Office.Interop.Outlook.ContactItem)
                {

                    string number = null;
                    var contactItem = selectItem as Microsoft.Office.Interop.Outlook.ContactItem;
                    // Each Id must equal a button id in the XML that GetCustomUI returns.
                    // GetCallButtonVisible carries the same list of Ids, so both methods must
                    // change together.
                    if (control.Id == "CallBusiness")
                    {
                        number = contactItem.BusinessTelephoneNumber;
                    }
                    else if (control.Id == "CallBusiness2")
                    {
                        number = contactItem.Business2TelephoneNumber;
                    }
                    else if (control.Id == "CallAssistant")
                    {
                        number = contactItem.AssistantTelephoneNumber;
                    }
                    else if (control.Id == "CallCallback")
                    {
                        number = contactItem.CallbackTelephoneNumber;
                    }
                    else if (control.Id == "CallCar")
                    {
                        number = contactItem.CarTelephoneNumber;
                    }
                    else if (control.Id == "CallCompanyMain")
                    {
                        number = contactItem.CompanyMainTelephoneNumber;
                    }
                    else if (control.Id == "CallGovernmentID")
                    {
                        number = contactItem.GovernmentIDNumber;
                    }
                    else if (control.Id == "CallHome2")
                    {
                        number = contactItem.Home2TelephoneNumber;
                    }
                    else if (control.Id == "CallHomeFax")
                    {
                        number = contactItem.HomeFaxNumber;
                    }
                    else if (control.Id == "CallHome")
                    {
                        number = contactItem.HomeTelephoneNumber;
                    }
                    else if (control.Id == "CallISDN")
                    {
                        number = contactItem.ISDNNumber;
                    }
                    else if (control.Id == "CallMobile")
                    {
                        number = contactItem.MobileTelephoneNumber;
                    }
                    else if (control.Id == "CallOrganizational")
                    {
                        number = contactItem.OrganizationalIDNumber;
                    }
                    else if (control.Id == "CallOtherFax")
                    {
                        number = contactItem.OtherFaxNumber;
                    }
                    else if (control.Id == "CallOther")
                    {
                        number = contactItem.OtherTelephoneNumber;
                    }
                    else if (control.Id == "CallPager")
                    {
                        number = contactItem.PagerNumber;
                    }
                    else if (control.Id == "CallPrimary")
                    {
                        number = contactItem.PrimaryTelephoneNumber;
                    }
                    else if (control.Id == "CallRadio")
                    {
                        number = contactItem.RadioTelephoneNumber;
                    }
                    else if (control.Id == "CallTelex")
                    {
                        number = contactItem.TelexNumber;
                    }
                    else if (control.Id == "CallTTYTDD")
                    {
                        number = contactItem.TTYTDDTelephoneNumber;
                    }

                    if (!string.IsNullOrEmpty(number))
                    {
                        // Not awaited: the callback returns to Office at once while the HTTP work
                        // carries on by itself, and any exceptions it raises stay inside its own
                        // catch.
                        CallWithLinkusApiAsync(number);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Visibility callback. It returns true only when the selected item is a contact and the
        /// property tied to control.Id holds a non-empty number. Any exception, such as having no
        /// selection, yields false. Example: for Id CallMobile with an empty MobileTelephoneNumber,
        /// that branch fails, no other branch matches the Id, and the method returns false.
        /// </summary>
        public bool GetCallButtonVisible(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                // Uses the same lookup as CallWithLinkus, taking index 1 as the first selected
                // item.
                var selectItem = Globals.ThisAddIn.Application.ActiveExplorer().Selection[1];
                if (selectItem is Microsoft.Office.Interop.Outlook.ContactItem)
                {
                    var contactItem = selectItem as Microsoft.Office.Interop.Outlook.ContactItem;
                    if (control.Id == "CallAssistant" && !string.IsNullOrEmpty(contactItem.AssistantTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallBusiness" && !string.IsNullOrEmpty(contactItem.BusinessTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallBusiness2" && !string.IsNullOrEmpty(contactItem.Business2TelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallCallback" && !string.IsNullOrEmpty(contactItem.CallbackTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallCar" && !string.IsNullOrEmpty(contactItem.CarTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallCompanyMain" && !string.IsNullOrEmpty(contactItem.CompanyMainTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallGovernmentID" && !string.IsNullOrEmpty(contactItem.GovernmentIDNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallHome2" && !string.IsNullOrEmpty(contactItem.Home2TelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallHomeFax" && !string.IsNullOrEmpty(contactItem.HomeFaxNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallHome" && !string.IsNullOrEmpty(contactItem.HomeTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallISDN" && !string.IsNullOrEmpty(contactItem.ISDNNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallMobile" && !string.IsNullOrEmpty(contactItem.MobileTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallOrganizational" && !string.IsNullOrEmpty(contactItem.OrganizationalIDNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallOtherFax" && !string.IsNullOrEmpty(contactItem.OtherFaxNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallOther" && !string.IsNullOrEmpty(contactItem.OtherTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallPager" && !string.IsNullOrEmpty(contactItem.PagerNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallPrimary" && !string.IsNullOrEmpty(contactItem.PrimaryTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallRadio" && !string.IsNullOrEmpty(contactItem.RadioTelephoneNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallTelex" && !string.IsNullOrEmpty(contactItem.TelexNumber))
                    {
                        return true;
                    }
                    else if (control.Id == "CallTTYTDD" && !string.IsNullOrEmpty(contactItem.TTYTDDTelephoneNumber))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        #region IRibbonExtensibility 

        /// <summary>
        /// ribbonID is ignored, so every ribbon Office asks about gets the same XML.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            // The name includes the namespace prefix of the embedded resource. A null result means
            // no resource of that name exists.
            return GetResourceText("WelraTor.ContactMenu.xml");
        }

        #endregion

        #region Ribbon 

        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            // Stored so that the ribbon object outlives the load callback.
            this.ribbon = ribbonUI;
        }

        #endregion

        #region 

        /// <summary>
        /// Matches the resource name case-insensitively against the manifest names, which carry the
        /// namespace prefix, as in WelraTor.ContactMenu.xml. Returns null when nothing matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // The comparison is ordinal and ignores case, so names that differ only in letter
                // case match and no culture rules apply.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The using disposes the reader, and the resource stream beneath it, once the
                    // text has been read.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }        

        #endregion
    }
}
