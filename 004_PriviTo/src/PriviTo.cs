using System;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace PriviTo
{
	public class PriviTo
	{
		private readonly string needParams = "401";
		private readonly string errorParams = "402";

		private static string clientId = "";
		private static string clientSecret = "";
		private static string redirectUri = "";
		private static string DESKey = "";
		private static string refreshToken = "";

		private static AuthJson authInfo = new AuthJson();

		// Login host, https://login.salesforce.com or https://test.salesforce.com; PRIVITO_LOGIN_URL sets it.
		private static readonly string loginHost = Environment.GetEnvironmentVariable("PRIVITO_LOGIN_URL") ?? "https://login.salesforce.com";

		private static bool LaunchUrl(string url, string customBrowserPath)
		{
			if (string.IsNullOrEmpty(url))
			{
				LogHelper.Log(string.Format("{0} Error: Launch url failed.", DateTime.Now.ToString()), false);
				return false;
			}

			if (string.IsNullOrEmpty(customBrowserPath))
			{
				Process.Start(url);
			}
			else
			{
				Process.Start(customBrowserPath, url);
			}
			return true;
		}

		private static DateTime? convertToDateTime(string s)
		{
			DateTime dt;
			if (DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dt))
				return dt;
			else return null;
		}

		//安装DES加密算法进行加密
		private string DESEncrypt(string value, string _deskey = null)
		{
			if (string.IsNullOrEmpty(_deskey))
			{
				_deskey = DESKey;
			}

			byte[] keyBytes = Encoding.UTF8.GetBytes(_deskey);
			byte[] valueBytes = Encoding.UTF8.GetBytes(value);
			System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
			des.Key = keyBytes;
			des.Mode = System.Security.Cryptography.CipherMode.ECB;
			des.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

			System.Security.Cryptography.ICryptoTransform ct = des.CreateEncryptor();
			byte[] DesEnBytes = ct.TransformFinalBlock(valueBytes, 0, valueBytes.Length);
			return Convert.ToBase64String(DesEnBytes, 0, DesEnBytes.Length);
		}

		//安装DES加密算法进行解密
		private string DESDecrypt(string value, string _deskey = null)
		{
			try
			{
				if (string.IsNullOrEmpty(_deskey))
				{
					_deskey = DESKey;
				}

				byte[] keyBytes = Encoding.UTF8.GetBytes(_deskey);
				byte[] valueBytes = Convert.FromBase64String(value);

				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				des.Key = keyBytes;
				des.Mode = System.Security.Cryptography.CipherMode.ECB;
				des.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

				System.Security.Cryptography.ICryptoTransform ct = des.CreateDecryptor();
				byte[] decBytes = ct.TransformFinalBlock(valueBytes, 0, valueBytes.Length);
				return Encoding.UTF8.GetString(decBytes);
			}
			catch
			{
				return string.Empty;
			}
		}

		private bool RefreshAccessToken()
		{
			try
			{
				//方法：POST
				//地址：http://login.salesforce.com/services/oauth2/token 或 https://test.salesforce.com/services/oauth2/token
				//数据格式：grant_type=refresh_token&client_id= REPLACE_WITH_client_id &client_secret= REPLACE_WITH_client_secret&refresh_token= REPLACE_WITH_refresh_token
				var authUrl = loginHost + "/services/oauth2/token";
				var parameter = string.Format("grant_type=refresh_token&client_id={0}&client_secret={1}&refresh_token={2}", clientId, clientSecret, authInfo.refresh_token);
				LogHelper.Log(string.Format("{0} refreshToken requested. ", DateTime.Now.ToString()), false);

				var retString = MyWebService.HttpPost(authUrl, parameter);
				if (!string.IsNullOrEmpty(retString))
				{
					LogHelper.Log(string.Format("{0} refresh AcccessToken response received. ", DateTime.Now.ToString()), false);
					RefreshTokenJson jsonResult = JsonConvert.DeserializeObject<RefreshTokenJson>(retString);
					authInfo.access_token = jsonResult.access_token;
					authInfo.instance_url = jsonResult.instance_url;
				}

				return true;
			}
			catch (Exception ex)
			{
				LogHelper.Log(string.Format("{0} Error: New auth an exception occurs. Reason: {1}", DateTime.Now.ToString(), ex.Message), false);
			}

			return false;
		}

		private string GetToken(string url, string code)
		{
			string ret = "";

			var para = string.Format("grant_type=authorization_code&code={0}&client_id={1}&client_secret={2}&redirect_uri={3}",
				code, clientId, clientSecret, redirectUri);

			var retString = MyWebService.HttpPost(url, para);

			if (string.IsNullOrEmpty(retString))
			{
				return ret;
			}
			else if (retString == MyWebService.expirecode)
			{
				return MyWebService.expirecode;
			}

			try
			{
				//解析json
				authInfo = JsonConvert.DeserializeObject<AuthJson>(retString);

				if (!string.IsNullOrEmpty(authInfo.access_token))
				{
					LogHelper.Log(string.Format("{0} Notice: get AccessToken. ", DateTime.Now.ToString()), false);

					ContactOperation contactHelper = new ContactOperation(authInfo);
					if (contactHelper != null)
					{
						ContactOperation.version = contactHelper.GetVersion();
						LogHelper.Log(string.Format("{0} Notice: get version [V{1}]. ", DateTime.Now.ToString(), ContactOperation.version), false);

						if (!string.IsNullOrEmpty(ContactOperation.version))
						{
							ret = authInfo.access_token;
						}
					}
					else
					{
						LogHelper.Log(string.Format("{0} Out of memory: new ContactOperation failed.", DateTime.Now.ToString()), false);
					}
				}
				else
				{
					LogHelper.Log(string.Format("{0} Warning: New GetToken response failed.", DateTime.Now.ToString()), false);
				}
			}
			catch (Exception ex)
			{
				ret = "";
				LogHelper.Log(string.Format("{0} Error: An exception occurs when GetToken. Reason: {1}", DateTime.Now.ToString(), ex.Message), false);
			}

			return ret;
		}

		public async Task<object> SetLogPath(object input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

			string logPath = input.ToString();
			LogHelper.Log(string.Format("{0} Debug:  logPath = {1}", DateTime.Now.ToString(), logPath), false);
			LogHelper.SetLogPath(logPath);

			return null;
		}

		public async Task<object> GetCode(object[] input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

			for (int i = 0; i < input.Length; ++i)
			{
				var temp = input[i].ToString();
				LogHelper.Log(string.Format("{0} Fun[GetCode]: input[{1}] length = {2}.", DateTime.Now.ToString(), i, temp.Length), false);
				if (string.IsNullOrEmpty(temp) && i != 0)
				{
					LogHelper.Log(string.Format("{0} Fun[GetCode]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
					return false;
				}
			}

			bool ret = true;
			try
			{
				var browserPath = input[0].ToString();
				clientId = input[1].ToString();
				clientSecret = input[2].ToString();
				redirectUri = input[3].ToString();

				LogHelper.Log(string.Format("{0} Notice:The clientSecret length = {1}", DateTime.Now.ToString(), clientSecret.Length), false);
				if (clientSecret.Length < 8)
				{
					LogHelper.Log(string.Format("{0} Error:The length of ClientSecret is at least 8，please checked.", DateTime.Now.ToString()), false);
					return false;
				}
				DESKey = clientSecret.Substring(0, 8);

				var loginUrl = loginHost + "/services/oauth2/authorize";
				var url = string.Format("{0}?response_type=code&client_id={1}&redirect_uri={2}", loginUrl, clientId, redirectUri);

				LogHelper.Log(string.Format("{0} Getcode success.", DateTime.Now.ToString()), false);
				LaunchUrl(url, browserPath);
			}
			catch (Exception e)
			{
				ret = false;
				LogHelper.Log(string.Format("{0} Error: GetCode an exception occurs. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
			}
			return ret;
		}

		public async Task<object> SetParams(object[] input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);

			for (int i = 0; i < input.Length; ++i)
			{
				var temp = input[i].ToString();
				LogHelper.Log(string.Format("{0} Fun[SetParams]: input[{1}] length = {2}.", DateTime.Now.ToString(), i, temp.Length), false);
				if (string.IsNullOrEmpty(temp))
				{
					LogHelper.Log(string.Format("{0} Fun[SetParams]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
					return false;
				}
			}

			clientId = input[0].ToString();
			clientSecret = input[1].ToString();
			redirectUri = input[2].ToString();
			return true;
		}

		public async Task<object> AccessToken(object[] input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

			if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret) || string.IsNullOrEmpty(redirectUri))
			{
				LogHelper.Log(string.Format("{0} Fun[ShowContact] need params, please use Fun[SetParams].", DateTime.Now.ToString()), false);
				return needParams;
			}

			for (int i = 0; i < input.Length; ++i)
			{
				var temp = input[i].ToString();
				LogHelper.Log(string.Format("{0} Fun[AccessToken]: input[{1}] length = {2}.", DateTime.Now.ToString(), i, temp.Length), false);
				if (string.IsNullOrEmpty(temp))
				{
					LogHelper.Log(string.Format("{0} Fun[AccessToken]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
					return errorParams;
				}
			}

			var ret = "";
			var url = loginHost + "/services/oauth2/token";
			try
			{
				//post请求获取access_token...
				var code = input[0].ToString();
				var token = GetToken(url, code);

				if (token == MyWebService.expirecode)
				{
					return MyWebService.expirecode;
				}

				if (!string.IsNullOrEmpty(token))
				{
					ret = DESEncrypt(authInfo.refresh_token);
					LogHelper.Log(string.Format("{0} Notice: AccessToken success ", DateTime.Now.ToString()), false);
				}
			}
			catch (Exception e)
			{
				LogHelper.Log(string.Format("{0} Error: An exception occurs when AccessToken. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
				return "";
			}
			return ret;
		}

		public async Task<object> ClearToken()
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			authInfo.ClearAuth();
			return null;
		}


		public async Task<object> ShowContact(object[] input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

			for (int i = 0; i < input.Length; ++i)
			{
				var temp = input[i].ToString();
				LogHelper.Log(string.Format("{0} Fun[ShowContact]: input[{1}] length = {2}.", DateTime.Now.ToString(), i, temp.Length), false);
				if (string.IsNullOrEmpty(temp) && i != 3)
				{
					LogHelper.Log(string.Format("{0} Fun[ShowContact]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
					return errorParams;
				}
			}

			if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
			{
				LogHelper.Log(string.Format("{0} Fun[ShowContact] need params, please use Fun[SetParams].", DateTime.Now.ToString()), false);
				return needParams;
			}

			try
			{
				var contactNumber = input[0].ToString();
				int maxCompareLength = int.Parse(input[1].ToString());
				bool createIfNotFound = int.Parse(input[2].ToString()) > 0;
				var browserPath = input[3].ToString();
				var refreshToken = input[4].ToString();

				if (clientSecret.Length < 8)
				{
					LogHelper.Log(string.Format("{0} The length of ClientSecret is at least 8，please checked.", DateTime.Now.ToString()), false);
					return errorParams;
				}
				DESKey = clientSecret.Substring(0, 8);

				LogHelper.Log(string.Format("{0} refresh_token before DESDecrypt received.", DateTime.Now.ToString()), false);
				authInfo.refresh_token = DESDecrypt(refreshToken);
				var realNumber = contactNumber.Length > maxCompareLength ? contactNumber.Substring(contactNumber.Length - maxCompareLength) : contactNumber;
				RefreshAccessToken();
				ContactOperation contactHelper = new ContactOperation(authInfo);
				if (contactHelper != null)
				{
					var url = contactHelper.ShowContact(realNumber, createIfNotFound);
					LaunchUrl(url, browserPath);
				}
				else
				{
					LogHelper.Log(string.Format("{0} Out of memory: new ContactOperation failed.", DateTime.Now.ToString()), false);
				}
			}
			catch (Exception e)
			{
				LogHelper.Log(string.Format("{0} Error: New ShowContact an exception occurs. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
				return "";
			}
			return "";
		}

		public async Task<object> StoreCallInformation(object[] input)
		{
			System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
			ping.SendAsync("127.0.0.1", null);
			LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

			for (int i = 0; i < input.Length; ++i)
			{
				var temp = input[i].ToString();
				LogHelper.Log(string.Format("{0} Fun[StoreCallInformation]: input[{1}] length = {2}.", DateTime.Now.ToString(), i, temp.Length), false);
				if (string.IsNullOrEmpty(temp))
				{
					LogHelper.Log(string.Format("{0} Fun[StoreCallInformation]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
					return errorParams;
				}
			}

			if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
			{
				LogHelper.Log(string.Format("{0} Fun[StoreCallInformation] need params, please use Fun[SetParams].", DateTime.Now.ToString()), false);
				return needParams;
			}

			try
			{
				var contactNumber = input[0].ToString();
				int maxCompareLength = int.Parse(input[1].ToString());
				string callType = input[2].ToString();
				string callState = input[3].ToString();
				DateTime? tmpStart = convertToDateTime(input[4].ToString());
				DateTime? tmpEnd = convertToDateTime(input[5].ToString());
				DateTime callStart = (tmpStart.HasValue && tmpEnd.HasValue) ? tmpStart.Value : DateTime.Now;
				DateTime callEnd = (tmpStart.HasValue && tmpEnd.HasValue) ? tmpEnd.Value : DateTime.Now;
				var realNumber = contactNumber.Length > maxCompareLength ? contactNumber.Substring(contactNumber.Length - maxCompareLength) : contactNumber;
				var refreshToken = input[6].ToString();

				if (clientSecret.Length < 8)
				{
					LogHelper.Log(string.Format("{0} Error: The length of ClientSecret is at least 8，please checked.", DateTime.Now.ToString()), false);
					return errorParams;
				}
				DESKey = clientSecret.Substring(0, 8);

				if (!string.IsNullOrEmpty(refreshToken))
				{
					LogHelper.Log(string.Format("{0} refresh_token before DESDecrypt received.", DateTime.Now.ToString()), false);
					authInfo.refresh_token = DESDecrypt(refreshToken);
				}
				RefreshAccessToken();
				ContactOperation contactHelper = new ContactOperation(authInfo);
				if (contactHelper != null)
				{
					contactHelper.StoreCallInformation(realNumber, callType, callState, callStart, callEnd);
				}
				else
				{
					LogHelper.Log(string.Format("{0} Out of memory: new ContactOperation failed.", DateTime.Now.ToString()), false);
				}
			}
			catch (Exception e)
			{
				LogHelper.Log(string.Format("{0} Error: New StoreCallInformation an exception occurs. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
				return "";
			}

			return "";
		}
	}
}
