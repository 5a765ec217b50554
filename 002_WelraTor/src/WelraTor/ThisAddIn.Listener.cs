/*
 * Runs a local HTTP endpoint inside Outlook that takes JSON requests and uses them to list contact
 * folders, look up, open or create a contact by phone number, or prepend call notes to a contact.
 * StartListening opens the listener and starts an asynchronous accept loop, and GetContextCallBack
 * re-arms that loop before passing each request to HandleRequest. HandleRequest parses the body
 * with GetRequestParameter, checks the client id, dispatches on the operation and writes a 200
 * reply. Folders are chosen by a "use path" string in which each folder path is followed by a
 * backslash and semicolon, the same format GetFolders returns. Exceptions are caught and discarded
 * at every level.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;

namespace WelraTor
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Shared by the accept loop; GetContextCallBack reassigns it from the async state on each
        /// request.
        /// </summary>
        private HttpListener _listener;

        /// <summary>
        /// Binds only to the loopback address on port 2345 under one fixed path; if creating or
        /// starting the listener throws, the add-in simply has no endpoint and no error is
        /// reported.
        /// </summary>
        private void StartListening()
        {
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:2345/talbefen/plugin/");
                _listener.Start();
                // Starts the first accept; each later accept is issued from the callback.
                _listener.BeginGetContext(GetContextCallBack, _listener);
            }
            catch { }
        }

        /// <summary>
        /// Returns null when there is no body, when the content type doesn't start with
        /// application/json, or when reading or deserializing throws; a request with no
        /// Content-Type header also throws inside the try and yields null.
        /// </summary>
        private RequestParameter GetRequestParameter(HttpListenerContext context)
        {
            if (!context.Request.HasEntityBody)
            {
                return null;
            }
            try
            {
                var requestStream = context.Request.InputStream;
                // The body is decoded with the encoding the request itself declares.
                var requestReader = new StreamReader(requestStream, context.Request.ContentEncoding);

                RequestParameter requestParameter = null;
                if (context.Request.ContentType.StartsWith("application/json"))
                {
                    requestParameter = JsonConvert.DeserializeObject<RequestParameter>(requestReader.ReadToEnd());
                }

                requestStream.Close();
                requestReader.Close();

                return requestParameter;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Only requests whose client_id is "TALBEFEN" are dispatched; other requests and unknown
        /// operations still get the default reply. Only getfolders and findcontact produce a result
        /// string, while the other operations act inside Outlook and reply with the fixed text.
        /// </summary>
        private void HandleRequest(HttpListenerContext context)
        {
            try
            {
                string responseString = null;

                var requestParameter = GetRequestParameter(context);
                if (requestParameter != null && requestParameter.client_id == "TALBEFEN")
                {
                    switch (requestParameter.operate)
                    {
                        case "getfolders":
                            responseString = GetFolders();
                            break;
                        case "findcontact":
                            responseString = GetContact(requestParameter.contact_number, requestParameter.use_path);
                            break;
                        case "opencontact":
                            ShowContact(requestParameter.contact_number, requestParameter.use_path);
                            break;
                        case "newcontact":
                            AddContact(requestParameter.contact_number, requestParameter.use_path);
                            break;
                        case "calllog":
                            this.StoreCallInformation(requestParameter.contact_number, requestParameter.call_log, requestParameter.use_path);
                            break;
                        default:
                            break;
                    }
                }

                var response = context.Response;
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                // A null or empty result, such as findcontact with no match, is replaced by the
                // fixed text, and the status is 200 either way.
                if (string.IsNullOrEmpty(responseString))
                {
                    responseString = "Talbefen Outlook Add - In";
                }
                // The reply is encoded with the machine's default encoding, and ContentLength64 is
                // set from that byte count before the body is written.
                byte[] buffer = Encoding.Default.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                Stream responseOutput = response.OutputStream;
                responseOutput.Write(buffer, 0, buffer.Length);
                responseOutput.Close();
            }
            catch { }
        }

        /// <summary>
        /// The next BeginGetContext is issued before HandleRequest runs, so a request that blocks,
        /// such as one showing a modal contact window, doesn't stop later connections from being
        /// accepted. If EndGetContext throws, no new accept is started and the loop ends.
        /// </summary>
        private void GetContextCallBack(IAsyncResult ar)
        {
            try
            {
                _listener = ar.AsyncState as HttpListener;
                HttpListenerContext context = _listener.EndGetContext(ar);

                _listener.BeginGetContext(GetContextCallBack, _listener);

                HandleRequest(context);
            }
            catch { }
        }

        /// <summary>
        /// Lists the default Contacts folder, then each direct subfolder shown as an Outlook
        /// address book, each path followed by "\;". For a Contacts folder at path P with an
        /// address-book subfolder P\Work, the result is "P\;P\Work\;". Nested subfolders are not
        /// visited, and an error returns null.
        /// </summary>
        private string GetFolders()
        {
            try
            {
                StringBuilder strFolders = new StringBuilder();
                Outlook.MAPIFolder folder = Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                strFolders.Append(folder.FolderPath + "\\;");

                foreach (Outlook.MAPIFolder subFolder in folder.Folders)
                {
                    // Searching the text built so far keeps any path from being listed twice.
                    if (subFolder.ShowAsOutlookAB && !strFolders.ToString().Contains(subFolder.FolderPath + "\\;"))
                    {
                        strFolders.Append(subFolder.FolderPath + "\\;");
                    }
                }
                return strFolders.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null without searching when usePath is null or empty. Otherwise it searches the
        /// default Contacts folder if its path appears in usePath, then each address-book subfolder
        /// that appears there, and returns the first item Find matches. Matching is exact text
        /// equality, so the number must be formatted as it is stored.
        /// </summary>
        private Outlook.ContactItem FindContact(string contactNumber, string usePath)
        {
            if (string.IsNullOrEmpty(usePath))
                return null;
            try
            {
                Outlook.Items outlookItems;
                Outlook.ContactItem contactItem;

                // Doubling single quotes stops an apostrophe from ending the quoted value in the
                // filter, so O'1 becomes O''1.
                contactNumber = contactNumber == null ? null : contactNumber.Replace("'", "''");

                // The same value is compared against every listed phone, fax, pager, ID and telex
                // field, joined with or; a null number concatenates as empty text, so the fields
                // are compared with ''.
                string findString = "[BusinessTelephoneNumber]='"+contactNumber+ "'"+
                                    "\r\nor[Business2TelephoneNumber]='" + contactNumber + "'or[AssistantTelephoneNumber]='" + contactNumber + "'" +
                                    "or[CallbackTelephoneNumber]='" + contactNumber + "'" +
                                    "\r\nor[CarTelephoneNumber]='" + contactNumber + "'or[CompanyMainTelephoneNumber]='" + contactNumber + "'" +
                                    "or[GovernmentIDNumber]='" + contactNumber + "'or[HomeTelephoneNumber]='" + contactNumber + "'" +
                                    "\r\nor[Home2TelephoneNumber]='" + contactNumber + "'or[HomeFaxNumber]='" + contactNumber + "'" +
                                    "or[ISDNNumber]='" + contactNumber + "'or[MobileTelephoneNumber]='" + contactNumber + "'" +
                                    "\r\nor[OrganizationalIDNumber]='" + contactNumber + "'or[OtherFaxNumber]='" + contactNumber + "'" +
                                    "or[OtherTelephoneNumber]='" + contactNumber + "'" +
                                    "or[PagerNumber]='" + contactNumber + "'" +
                                    "\r\nor[PrimaryTelephoneNumber]='" + contactNumber + "'or[RadioTelephoneNumber]='" + contactNumber + "'" +
                                    "or[TelexNumber]='" + contactNumber + "'" +
                                    "or[TTYTDDTelephoneNumber]='" + contactNumber + "'";

                Outlook.MAPIFolder folder = Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                // Membership is a substring test for the folder path plus "\;", so usePath may
                // list several folders.
                if (usePath.Contains(folder.FolderPath + "\\;"))
                {
                    outlookItems = folder.Items;
                    contactItem = (Outlook.ContactItem)outlookItems.Find(findString);

                    if (contactItem != null)
                        return contactItem;
                }

                foreach (Outlook.MAPIFolder subFolder in folder.Folders)
                {
                    if (subFolder.ShowAsOutlookAB && usePath.Contains(subFolder.FolderPath + "\\;"))
                    {
                        outlookItems = subFolder.Items;
                        contactItem = (Outlook.ContactItem)outlookItems.Find(findString);
                        if (contactItem != null)
                            return contactItem;
                    }
                }

                return null;
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Echoes the requested number back when a contact matches and returns null otherwise, so
        /// the findcontact reply is either the number or the fixed text.
        /// </summary>
        private string GetContact(string contactNumber, string usePath)
        {
            try
            {
                Outlook.ContactItem contactItem = FindContact(contactNumber, usePath);
                return contactItem == null ? null : contactNumber; 
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Display(true) opens the contact modally, so this call blocks until the window is closed.
        /// </summary>
        private void ShowContact(string contactNumber, string usePath)
        {
            try
            {
                Outlook.ContactItem contactItem = FindContact(contactNumber, usePath);
                if (contactItem != null)
                {
                    contactItem.Display(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Unlike FindContact, the folder is chosen by exact equality, so usePath must name exactly
        /// one folder, such as "P\;". A list of several folders matches none of them.
        /// </summary>
        private void AddContact(string contactNumber, string usePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(usePath))
                {
                    Outlook.MAPIFolder folder = Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                    if (usePath.Equals(folder.FolderPath + "\\;"))
                    {
                        Outlook.ContactItem contact = folder.Items.Add(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;
                        contact.BusinessTelephoneNumber = contactNumber;
                        contact.Display(true);
                        return;
                    }

                    foreach (Outlook.MAPIFolder subFolder in folder.Folders)
                    {
                        if (subFolder.ShowAsOutlookAB && usePath.Equals(subFolder.FolderPath + "\\;"))
                        {
                            Outlook.ContactItem contact = subFolder.Items.Add(Outlook.OlItemType.olContactItem) as Outlook.ContactItem;
                            contact.BusinessTelephoneNumber = contactNumber;
                            contact.Display(true);
                            return;
                        }
                    }
                }
                // Reached when usePath is empty or names no single matching folder; the item comes
                // from Application.CreateItem rather than from a folder's Items.
                Outlook.ContactItem contactItem = (Outlook.ContactItem)Application.CreateItem(Outlook.OlItemType.olContactItem);
                contactItem.BusinessTelephoneNumber = contactNumber;
                contactItem.Display(true);
            }
            catch { }
        }

        /// <summary>
        /// Puts the call log text in front of the matching contact's existing body and saves it, so
        /// each new entry sits above earlier ones; when no contact matches, nothing is written.
        /// </summary>
        private void StoreCallInformation(string contactNumber, string callLog, string usePath)
        {
            try
            {
                Outlook.ContactItem contactItem = FindContact(contactNumber, usePath);
                if (contactItem != null)
                {
                    var body = contactItem.Body;
                    contactItem.Body = callLog + body;
                    contactItem.Save();
                }
            }
            catch { }
        }
    }
}
