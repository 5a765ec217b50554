using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriviTo
{
	class ContactOperation
	{
		public static string version = "";

		private AuthJson authInfo = new AuthJson();

		public ContactOperation(AuthJson _authInfo)
		{
			authInfo = _authInfo;
		}

		public string GetVersion()
		{
			//*你可能会得到一个类似[{"url":"/services/data/v38.0/","label":"Winter '16","version":"38.0"}]的返回内容。
			//每次得到的内容会有不同，因为这些默认的地址与版本号会随着salesforce功能的更新而改变。
			try
			{
				string baseUrl = authInfo.instance_url + "/services/data";
				var retString = MyWebService.HttpGet(baseUrl);
				if (!string.IsNullOrEmpty(retString))
				{
					var objList = (JArray)JsonConvert.DeserializeObject(retString);

					int count = objList.Count;
					version = objList[count - 1]["version"].ToString();
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(string.Format("{0} Error: GetVersion an exception occurs. Reason: {1}", DateTime.Now.ToString(), ex.Message), false);
			}

			return version;
		}

		private string FindContact(string contactNumber)
		{
			try
			{
				var safeNumber = Uri.EscapeDataString((contactNumber ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'"));
				var queryUrl = authInfo.instance_url + string.Format("/services/data/v{0}/query/?q=select name,phone,description from Contact where phone like '%25{1}%25' or mobilephone like '%25{2}%25'", version, safeNumber, safeNumber);
				var retStr = MyWebService.HttpGet(queryUrl, authInfo.access_token);
				if (!string.IsNullOrEmpty(retStr))
				{
					var obj = (JObject)JsonConvert.DeserializeObject(retStr);

					var totalSize = obj["totalSize"].ToString();
					var done = obj["done"].ToString();

					if (totalSize == "0")
					{
						LogHelper.Log(string.Format("{0} Warning: Not find contact [{1}].", DateTime.Now.ToString(), contactNumber), false);
						return string.Empty;
					}

					var length = obj["records"][0]["attributes"]["url"].ToString().LastIndexOf('/') + 1;
					var id = obj["records"][0]["attributes"]["url"].ToString().Substring(length);

					var description = obj["records"][0]["Description"].ToString();
					return id + "&" + description;
				}
			}
			catch (WebException ex)
			{
				LogHelper.Log(string.Format("{0} Error: Find contact [{1}] an exception occurs. Reason: {2}", DateTime.Now.ToString(), contactNumber, ex.Message), false);
			}

			return string.Empty;
		}

		public string CreateNewContact(string contactNumber)
		{
			try
			{
				var createUrl = authInfo.instance_url + "/services/data/v[version]/sobjects/contact/".Replace("[version]", version);
				NewContactJson newContact = new NewContactJson() { lastname = "Edit Last Name", mobilephone = string.Format("{0}", contactNumber) };
				string body = JsonConvert.SerializeObject(newContact);

				var retStr = MyWebService.HttpPost(createUrl, body, authInfo.access_token);
				LogHelper.Log(string.Format("{0} Notice: Create new contact httpreponse: {1} .", DateTime.Now.ToString(), retStr), false);

				if (!string.IsNullOrEmpty(retStr) && retStr != MyWebService.expirecode)
				{
					var obj = (JObject)JsonConvert.DeserializeObject(retStr);
					var isSuccess = obj["success"].ToString();
					var id = obj["id"].ToString();

					if (String.Equals(isSuccess, "true", StringComparison.OrdinalIgnoreCase))
					{
						LogHelper.Log(string.Format("{0} Notice: Create new contact {1} success.", DateTime.Now.ToString(), contactNumber), false);
						return id;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(string.Format("{0} Error: Create new contact [{1}] an exception occurs. Reason: {2}", DateTime.Now.ToString(), contactNumber, ex.Message), false);
			}
			return string.Empty;
		}

		public string ShowContact(string contactNumber, bool createIfNotFound)
		{
			if (string.IsNullOrEmpty(contactNumber))
			{
				LogHelper.Log(string.Format("{0} Error: Contact is empty.", DateTime.Now.ToString(), contactNumber), false);

				return null;
			}

			if (string.IsNullOrEmpty(version))
			{
				GetVersion();
			}

			string id = "";

			LogHelper.Log(string.Format("{0} Notice: open contact {1}.", DateTime.Now.ToString(), contactNumber), false);
			var ret = FindContact(contactNumber);
			if (!string.IsNullOrEmpty(ret))
			{
				id = ret.Substring(0, ret.IndexOf('&'));
			}

			if (string.IsNullOrEmpty(ret))
			{
				if (createIfNotFound)
				{
					id = CreateNewContact(contactNumber);
				}
				else
				{
					LogHelper.Log(string.Format("{0} Error: Open contact {1} failed.", DateTime.Now.ToString(), contactNumber), false);
					return string.Empty;
				}
			}

			if (!string.IsNullOrEmpty(id))
			{
				var serverUrl = authInfo.instance_url;
				var viewUrl = serverUrl.Substring(0, serverUrl.IndexOf("/", 8) == -1 ? serverUrl.Length : serverUrl.IndexOf("/", 8)).Replace("-api.salesforce.com", ".salesforce.com") + "/" + id;
				return viewUrl+"/e";
			}
			else
			{
				LogHelper.Log(string.Format("{0} Error: Create contact {1} failed.", DateTime.Now.ToString(), contactNumber), false);
				return string.Empty;
			}
		}

		public bool StoreCallInformation(string contactNumber, string callType, string callState, DateTime callStart, DateTime callEnd)
		{
			LogHelper.Log(string.Format("{0} Notice: Store contact [{1}] call info.", DateTime.Now.ToString(), contactNumber), false);

			if (string.IsNullOrEmpty(version))
			{
				GetVersion();
			}

			#region //find
			var ret = FindContact(contactNumber);
			DescriptionJson descJson = new DescriptionJson();
			if (string.IsNullOrEmpty(ret))
			{
				LogHelper.Log(string.Format("{0} Warning: Not find contact {1} before store call info.", DateTime.Now.ToString(), contactNumber), false);
			}
			else
			{
				var id = ret.Substring(0, ret.IndexOf('&'));
				var description = ret.Substring(ret.IndexOf('&') + 1);

				try
				{
					var info = (string.Equals(callType, "Inbound", StringComparison.CurrentCultureIgnoreCase)) ?
						((string.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase)) ?
						string.Format("{1}: Inbound call from number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes)) :
						string.Format("{1}: Missed inbound call from number {0}\r\n", contactNumber, callStart)) :
						(string.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase) ?
						string.Format("{1}: Outbound call to number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes)) :
						string.Format("{1}: Not answered outbound call to number {0}\r\n", contactNumber, callStart));

					//store
					var storeUrl = authInfo.instance_url + string.Format("/services/data/v{0}/sobjects/contact/{1}?_HttpMethod=PATCH", version, id);
					descJson.Description = info + description;
					var jsonBody = JsonConvert.SerializeObject(descJson);
					MyWebService.HttpPost(storeUrl, jsonBody, authInfo.access_token);
					return true;
				}
				catch (Exception ex)
				{
					LogHelper.Log(string.Format("{0} Error: Store contact [{1}] call info an exception occurs. Reason:{2}", DateTime.Now.ToString(), contactNumber, ex.Message), false);
				}
			}
			return false;
			#endregion
		}
	}
}
