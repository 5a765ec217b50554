/*
 * Reads and updates contacts through the CRM Web API, using the resource URL and token from the
 * AuthJson it is given. FindContact finds a contact by telephone1 or mobilephone and returns the
 * first match as "contactid&description". ShowContact turns the id into a record-form URL,
 * creating a contact when allowed. StoreCallInformation adds a call summary to the front of the
 * description with a PUT. All HTTP goes through MyWebService, and failures are logged and returned
 * as empty strings or false rather than thrown.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlleVik
{
    /// <summary>
    ///
    /// 类说明：对联系人进行显示和状态更改的操作
    /// 
    /// </summary>
    class ContactOperation
    {
        /// <summary>
        /// The constructor replaces this with the caller's own object rather than a copy, so later
        /// changes by AlleVik are visible here.
        /// </summary>
        private AuthJson authInfo = new AuthJson();
        //初始化身份验证信息
        public ContactOperation(AuthJson _authInfo)
        {
            authInfo = _authInfo;
        }
        //查询对应描述
        private string FindContact(string contactNumber)
        {
            try
            {
                // Single quotes are doubled to escape them inside the OData string literal, and
                // then the value is URL-escaped. For example, 12'3 becomes 12''3 before escaping.
                string filterValue = Uri.EscapeDataString((contactNumber ?? string.Empty).Replace("'", "''"));
                // Both [num] placeholders receive the same value, so one number is matched against
                // either phone column.
                string httpresponse = MyWebService.HttpGet(authInfo.resource + "/api/data/v8.2/contacts?$select=fullname,telephone1,description&$filter=telephone1 eq '[num]' or mobilephone eq '[num]'".Replace("[num]", filterValue), authInfo.accessToken);
                // HttpGet returns "" on any failure. Parsing or indexing that text then throws,
                // and the catch returns an empty string.
                JObject jb = JsonConvert.DeserializeObject<JObject>(httpresponse);
                // No match appears as an empty "value" array. When several contacts match, only
                // the first is used.
                if (jb["value"].ToString() == "[]")
                {
                    LogHelper.Log(string.Format("{0} Warning: Not find contact [{1}].", DateTime.Now.ToString(), contactNumber), false);
                    return string.Empty;
                }
                string contactId = jb["value"][0]["contactid"].ToString();
                string description = jb["value"][0]["description"].ToString();
                // Callers split at the first '&', so any '&' inside the description stays in the
                // description part.
                return contactId + "&" + description;
            }
            catch (Exception err)
            {
                LogHelper.Log(string.Format("{0} Error: Find contact [{1}] an exception occurs. Reason: {2}", DateTime.Now.ToString(), contactNumber, err.Message), false);
            }
            return string.Empty;
        }

        //创建联系人
        private string CreateNewContact(string contactNumber)
        {
            LogHelper.Log(string.Format("{0} Notice: Create new contact {1}.", DateTime.Now.ToString(), contactNumber), false);
            try
            {
                // The last name is a placeholder. The number goes in mobilephone, which
                // FindContact also searches, so a later lookup finds this contact.
                NewContactJson newcontact = new NewContactJson()
                {
                    lastname = "Edit Last Name",
                    mobilephone = string.Format("{0}", contactNumber)
                };
                string httpbody = JsonConvert.SerializeObject(newcontact);
                // With a token, HttpPost sends Prefer: return=representation, so the created
                // record's contactid comes back in the body. An empty response means the POST
                // failed.
                string httpresponse = MyWebService.HttpPost(authInfo.resource + "/api/data/v8.2/contacts?$select=fullname", httpbody, authInfo.accessToken);
                LogHelper.Log(string.Format("{0} Notice: Create new contact httpreponse: {1} .", DateTime.Now.ToString(), httpresponse), false);
                if (!string.IsNullOrEmpty(httpresponse))
                {
                    JObject jb = JsonConvert.DeserializeObject<JObject>(httpresponse);
                    return jb["contactid"].ToString();
                }
            }
            catch (Exception err)
            {
                LogHelper.Log(string.Format("{0} Error: Create new contact [{1}] an exception occurs. Reason: {2}", DateTime.Now.ToString(), contactNumber, err.Message), false);
            }
            return string.Empty;
        }
        //打开联系人
        public string ShowContact(string contactNumber, bool createIfNotFound)
        {
            string contactId = "";
            LogHelper.Log(string.Format("{0} Notice: open contact {1}.", DateTime.Now.ToString(), contactNumber), false);
            //查询
            string contactInfo = FindContact(contactNumber);
            if (!string.IsNullOrEmpty(contactInfo))
            {
                // The contact id is the text before the first '&'.
                contactId = contactInfo.Substring(0, contactInfo.IndexOf('&'));
            }
            //如果未找到
            if (string.IsNullOrEmpty(contactInfo))
            {
                if (createIfNotFound)//创建
                {
                    contactId = CreateNewContact(contactNumber);
                }
                else
                {
                    LogHelper.Log(string.Format("{0} Error: Open contact {1} failed.", DateTime.Now.ToString(), contactNumber), false);
                    return string.Empty;
                }
            }
            // contactId is empty when creating the contact failed. The URL opens the contact form
            // with the navigation and command bars hidden.
            if (!string.IsNullOrEmpty(contactId))
            {
                return authInfo.resource + "/main.aspx?navbar=off&cmdbar=false&pagetype=entityrecord&etn=contact&id=" + contactId;
            }
            else
            {
                LogHelper.Log(string.Format("{0} Error: Create contact {1} failed.", DateTime.Now.ToString(), contactNumber), false);
                return string.Empty;
            }
        }

        //保存通话记录到描述中
        public bool StoreCallInformation(string contactNumber, string callType, string callState, DateTime callStart, DateTime callEnd)
        {
            LogHelper.Log(string.Format("{0} Notice: Store contact [{1}] call info.", DateTime.Now.ToString(), contactNumber), false);
            // Only existing contacts are updated. This method never creates one.
            string contactInfo = FindContact(contactNumber);
            DescriptionJson descJson = new DescriptionJson();
            if (string.IsNullOrEmpty(contactInfo))
            {
                LogHelper.Log(string.Format("{0} Warning: Not find contact {1} before store call info.", DateTime.Now.ToString(), contactNumber), false);
                return false;
            }
            string contactId = contactInfo.Substring(0, contactInfo.IndexOf('&'));
            // The existing description goes after the new line, so entries run newest first.
            string description = contactInfo.Substring(contactInfo.IndexOf('&') + 1);
            try
            {
                string callInfo = string.Empty;
                // Any call type other than "Inbound" (ignoring case) counts as outbound. Any state
                // other than "Answered" is treated as missed or not answered. Duration is rounded
                // up to whole minutes: 2 min 10 s gives 3, and equal times give 0.
                if (string.Equals(callType, "Inbound", StringComparison.CurrentCultureIgnoreCase))
                {
                    callInfo = string.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase) ? string.Format("{1}: Inbound call from number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes)) : string.Format("{1}: Missed inbound call from number {0}\r\n", contactNumber, callStart);
                }
                else
                {
                    callInfo = string.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase) ? string.Format("{1}: Outbound call to number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes)) : string.Format("{1}: Not answered outbound call to number {0}\r\n", contactNumber, callStart);
                }
                // A PUT to a single property's path replaces only that column, with the new text
                // sent as "value".
                string httprequest = authInfo.resource + string.Format("/api/data/v8.2/contacts({0})/description", contactId);
                descJson.value = callInfo + description;
                string httpbody = JsonConvert.SerializeObject(descJson);
                string httpresponse = MyWebService.HttpPut(httprequest, httpbody, authInfo.accessToken);
                // Any response counts as success, an empty one too; a failed PUT returns null.
                if (httpresponse != null)
                {
                    return true;
                }
            }
            catch (Exception err)
            {
                LogHelper.Log(string.Format("{0} Error: Store contact [{1}] call info an exception occurs. Reason:{2}", DateTime.Now.ToString(), contactNumber, err.Message), false);
            }
            return false;
        }
    }
}
