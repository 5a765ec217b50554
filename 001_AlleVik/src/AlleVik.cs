/*
 * Connects host calls to a CRM Web API. The host supplies each call's arguments as an object
 * array, and each call returns a string code as its task result. SetParams or AccessToken stores
 * the resource URL and app id in static state, and AccessToken also signs in through ADAL.
 * ShowContact and StoreCallInformation each await a GET of checkUrl, refresh the token once its
 * expiry has passed, and then use ContactOperation. ShowContact opens a contact's record in a
 * browser. StoreCallInformation adds a line about the call to the contact's description. Every
 * instance shares the one token and expiry, because all state is static.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace AlleVik
{
    /*
     1.先加载配置文件中的webobject配置入口点Entry，并将配置文件【YsDynamicsCRM】复制到输出路径。
     2.节点名称<dynamic:namespace>.<classname>：AlleVik是CS文件名+类名
     3.C#类中不可有任何包含…/bin/…路径的文件，否则会抛出文件重复错误导致载入失败。
     */

    public class AlleVik
    {
        public AlleVik()
        {
        }
        /// <summary>
        /// These codes are returned as the task result: "401" means no resource and app id are
        /// stored, "402" means an argument is empty and "404" means sign-in failed. AccessToken
        /// returns "" only when it gets a token. ShowContact and StoreCallInformation return ""
        /// whether or not the CRM work succeeded.
        /// </summary>
        private readonly string needParams = "401";
        private readonly string errorParams = "402";
        private readonly string authFailed = "404";

        /// <summary>
        /// Static, so every instance shares one token and one resource/app id pair.
        /// ContactOperation is handed this same object.
        /// </summary>
        private static AuthJson authInfo = new AuthJson();

        private static string appId = "";
        private static string resource = "";

        /// <summary>
        /// Stays at default(DateTime), the earliest value, until a sign-in succeeds. The first CRM
        /// call before that always compares as expired and refreshes.
        /// </summary>
        private static DateTime expiresOn;

        /// <summary>
        /// Fetched before each call to the CRM; ALLEVIK_CHECK_URL points it elsewhere.
        /// </summary>
        private static readonly string checkUrl = Environment.GetEnvironmentVariable("ALLEVIK_CHECK_URL") ?? "https://www.baidu.com";

        /// <summary>
        /// Launch link in browser
        /// </summary>
        private static bool LaunchUrl(string url, string customBrowserPath)
        {
            // An empty URL is what ContactOperation.ShowContact returns when no contact is found
            // or created. Otherwise the URL opens in its default handler, or is passed as the
            // argument to the given browser executable.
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

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static DateTime? convertToDateTime(string s)
        {
            // The text must match this pattern exactly, parsed with the current culture. Anything
            // else, such as a value without seconds, gives null.
            DateTime result;
            if (DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Token刷新
        /// </summary>
        /// <param name="_resource"></param>
        /// <param name="_appId"></param>
        private void RefreshToken(string _resource, string _appId)
        {
            string redirectUri = "https://localhost/api/oauth2crm";
            // Only AdalException is caught. In that case the token and expiry keep their previous
            // values. Any other exception goes to the caller's catch.
            try
            {
                // The caller compares this value against DateTime.Now converted to UTC.
                AuthenticationResult result = new AuthenticationContext("https://login.windows.net/common", false).AcquireToken(_resource, _appId, new Uri(redirectUri));
                authInfo.accessToken = result.AccessToken;//保存token
                expiresOn = result.ExpiresOn.DateTime; //保存到期时间
            }
            catch (AdalException adalEx)
            {
                LogHelper.Log(string.Format("{0} Warning: RefreshToken an exception occurs. Reason: {1}", DateTime.Now.ToString(), adalEx.Message), false);
            }
        }

        //配置日志保存路径
        public async Task<object> SetLogPath(object input)
        {
            // Throws if input is null. LogHelper.SetLogPath ignores a path that is not an existing
            // directory.
            LogHelper.SetLogPath(input.ToString());
            return null;
        }

        //设置参数
        public async Task<object> SetParams(object[] input)
        {
            // The first argument is the resource URL and the second the app id. Any empty argument
            // makes the result false and stores nothing. Fewer than two arguments throw at the
            // index below, which faults the task. Unlike AccessToken, this method keeps a trailing
            // '/' on the resource.
            for (int i = 0; i < input.Length; i++)
            {
                string s = input[i].ToString();
                LogHelper.Log(string.Format("{0} Fun[SetParams]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                if (string.IsNullOrEmpty(s))
                {
                    LogHelper.Log(string.Format("{0} Fun[SetParams]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                    return false;
                }
            }
            resource = input[0].ToString();
            appId = input[1].ToString();
            authInfo.SetAuthInfo(resource, appId);
            return true;
        }

        //设置并获取认证码
        //如要求参数一旦确定便不再更改
        public async Task<object> AccessToken(object[] input)
        {
            // Same arguments as SetParams. Here an empty one gives "402". A null element throws
            // from ToString, which faults the task.
            for (int i = 0; i < input.Length; i++)
            {
                string s = input[i].ToString();
                LogHelper.Log(string.Format("{0} Fun[AccessToken]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                if (string.IsNullOrEmpty(s))
                {
                    LogHelper.Log(string.Format("{0} Fun[AccessToken]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                    return errorParams;
                }
            }

            string ret = authFailed;
            //await await 耗时 发现不会阻塞同时执行多个异步方法
            using (HttpClient hc = new HttpClient())
            {
                // If this GET fails, the exception faults the returned task before any stored
                // sign-in data is touched.
                await hc.GetStringAsync(checkUrl);
            }
            LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

            // Cleared before signing in, so a failed sign-in leaves accessToken empty and the
            // result stays "404". Resource and app id are still stored below in that case.
            authInfo.ClearAuthInfo();
            try
            {
                resource = input[0].ToString();
                appId = input[1].ToString();
                RefreshToken(resource, appId);
                if (!string.IsNullOrEmpty(authInfo.accessToken))
                {
                    LogHelper.Log(string.Format("{0} AccessToken success. ", DateTime.Now.ToString()), false);
                    ret = "";//授权成功
                }
                //去掉输入的resource值后面的'/'
                string t_resource = resource.Substring(0, resource.EndsWith("/") ? resource.Length - 1 : resource.Length);
                authInfo.SetAuthInfo(t_resource, appId);
            }
            catch (Exception e)
            {
                LogHelper.Log(string.Format("{0} Error: Authentication an exception occurs. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
                return authFailed;
            }
            LogHelper.Log(string.Format("{0} Fun[AccessToken]: ret = {1}.", DateTime.Now.ToString(), ret), false);
            return ret;
        }

        //清空认证码
        public async Task<object> ClearToken()
        {
            authInfo.ClearAuthInfo();
            // The expiry goes with the token, so the next call signs in again.
            expiresOn = DateTime.MinValue;
            return null;
        }

        //显示联系人界面
        public async Task<object> ShowContact(object[] input)
        {
            // The arguments are caller number, digit count, auto-create flag and browser path. The
            // flag is an integer, and any value above 0 means create. Only the browser path (index
            // 3) may be empty, which leaves the URL to its default handler.
            for (int i = 0; i < input.Length; i++)
            {
                string s = input[i].ToString();
                LogHelper.Log(string.Format("{0} Fun[ShowContact]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                if (string.IsNullOrEmpty(s) && i != 3)
                {
                    LogHelper.Log(string.Format("{0} Fun[ShowContact]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                    return errorParams;
                }
            }

            // Needs a prior SetParams or AccessToken. ClearToken empties these fields, so this
            // check fails again afterwards.
            if (string.IsNullOrEmpty(authInfo.resource) || string.IsNullOrEmpty(authInfo.appId))
            {
                LogHelper.Log(string.Format("{0} Fun[ShowContact] need params, please use Fun[SetParams].", DateTime.Now.ToString()), false);
                return needParams;
            }

            //await await 耗时 发现不会阻塞同时执行多个异步方法
            using (HttpClient hc = new HttpClient())
            {
                await hc.GetStringAsync(checkUrl);
            }
            LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

            try
            {
                // A non-integer count or flag throws FormatException, which the catch logs before
                // returning "". The number is cut to its last phoneNumberBitDigits characters, so
                // "013812345678" with 8 gives "12345678". A shorter number is kept whole, and a
                // count of 0 gives an empty string.
                string callerID = input[0].ToString();
                int phoneNumberBitDigits = int.Parse(input[1].ToString());
                bool autoCreateContact = int.Parse(input[2].ToString()) > 0;
                string urlBrowserPath = input[3].ToString();

                //号码默认取L位，不足则全部
                string phoneNumberDigits = callerID.Length > phoneNumberBitDigits ? callerID.Substring(callerID.Length - phoneNumberBitDigits) : callerID;

                string nT = DateTime.Now.ToUniversalTime().ToString();
                LogHelper.Log(string.Format("{0} Fun[ShowContact] expiresOn: {1}.", DateTime.Now.ToString(), expiresOn), false);
                LogHelper.Log(string.Format("{0} Fun[ShowContact] now: {1}.", DateTime.Now.ToString(), nT), false);
                // Refreshes once UTC now reaches the stored expiry, including the MinValue set by
                // ClearToken. If the refresh fails, the old token stays, and ContactOperation
                // calls the CRM with it.
                if (string.IsNullOrEmpty(expiresOn.ToString()) || (DateTime.Now.ToUniversalTime().CompareTo(expiresOn) >= 0))
                {
                    RefreshToken(authInfo.resource, authInfo.appId);
                    LogHelper.Log(string.Format("{0} Fun[ShowContact] RefreshToken success. ", DateTime.Now.ToString()), false);
                }
                // Gets the shared authInfo object, so it sees any token just refreshed.
                ContactOperation contactHelper = new ContactOperation(authInfo);
                if (contactHelper != null)
                {
                    // Neither the URL nor LaunchUrl's result is checked, so the task result is ""
                    // either way.
                    LaunchUrl(contactHelper.ShowContact(phoneNumberDigits, autoCreateContact), urlBrowserPath);//打开联系人窗口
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

        //保存通话信息
        public async Task<object> StoreCallInformation(object[] input)
        {
            //输入数据校验
            for (int i = 0; i < input.Length; i++)
            {
                // All six arguments are required: number, digit count, call type, call state, and
                // start and end times as "yyyy-MM-dd HH:mm:ss".
                string s = input[i].ToString();
                LogHelper.Log(string.Format("{0} Fun[ShowContact]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                if (string.IsNullOrEmpty(s))
                {
                    LogHelper.Log(string.Format("{0} Fun[StoreCallInformation]: input[{1}] = {2}.", DateTime.Now.ToString(), i, input[i]), false);
                    return errorParams;
                }
            }
            //授权信息校验
            if (string.IsNullOrEmpty(authInfo.resource) || string.IsNullOrEmpty(authInfo.appId))
            {
                LogHelper.Log(string.Format("{0} Fun[ShowContact] need params, please use Fun[SetParams].", DateTime.Now.ToString()), false);
                return needParams;
            }

            //await await 耗时 发现不会阻塞同时执行多个异步方法
            using (HttpClient hc = new HttpClient())
            {
                await hc.GetStringAsync(checkUrl);
            }
            LogHelper.Log(string.Format("{0} Notice: ----async end.---- ", DateTime.Now.ToString()), false);

            try
            {
                string phoneNumber = input[0].ToString();
                int phoneNumberBitDigits = int.Parse(input[1].ToString());
                string callType = input[2].ToString();
                string callState = input[3].ToString();
                DateTime? callStart = convertToDateTime(input[4].ToString());
                DateTime? callEnd = convertToDateTime(input[5].ToString());
                // If either time fails to parse, both become the current time, so an answered call
                // is recorded as 0 minutes. The non-short-circuit | tests both values but gives
                // the same result as ||.
                DateTime beginCallTime = (callStart == null | callEnd == null) ? DateTime.Now : callStart.Value;
                DateTime endCallTime = (callStart == null | callEnd == null) ? DateTime.Now : callEnd.Value;
                //号码默认取L位，不足则全部
                string phoneNumberDigits = phoneNumber.Length > phoneNumberBitDigits ? phoneNumber.Substring(phoneNumber.Length - phoneNumberBitDigits) : phoneNumber;

                string nT = DateTime.Now.ToUniversalTime().ToString();
                LogHelper.Log(string.Format("{0} Fun[StoreCallInformation] expiresOn: {1}.", DateTime.Now.ToString(), expiresOn), false);
                LogHelper.Log(string.Format("{0} Fun[StoreCallInformation] now: {1}.", DateTime.Now.ToString(), nT), false);
                if (string.IsNullOrEmpty(expiresOn.ToString()) || (DateTime.Now.ToUniversalTime().CompareTo(expiresOn) >= 0))
                {
                    RefreshToken(authInfo.resource, authInfo.appId);
                    LogHelper.Log(string.Format("{0} Fun[StoreCallInformation] RefreshToken success. ", DateTime.Now.ToString()), false);
                }
                ContactOperation contactHelper = new ContactOperation(authInfo);
                if (contactHelper != null)
                {
                    // The bool result is ignored. A missing contact or a failed PUT shows only in
                    // the log.
                    contactHelper.StoreCallInformation(phoneNumberDigits, callType, callState, beginCallTime, endCallTime);
                }
                else
                {
                    LogHelper.Log(string.Format("{0} Out of memory: new ContactOperation failed.", DateTime.Now.ToString()), false);
                }

            }
            catch (Exception e)
            {
                LogHelper.Log(string.Format("{0} Error: StoreCallInformation an exception occurs. Reason: {1}", DateTime.Now.ToString(), e.Message), false);
                return "";
            }
            return "";
        }
    }
}
