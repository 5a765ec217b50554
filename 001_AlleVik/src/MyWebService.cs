/*
 * Sends synchronous GET, POST and PUT requests with HttpWebRequest. Bearer token and OData 4.0
 * headers are added only when a token is given. Each call sets process-wide ServicePointManager
 * options before its request. None of the methods throws: errors are logged and reported through
 * the return value, which is "" for GET and POST and null for PUT.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace AlleVik
{
    //HTTP请求
    static class MyWebService
    {
        public static string HttpGet(string url, string token)
        {
            string responseText = "";
            try
            {
                // These ServicePointManager settings are static, so they apply to every later
                // request in the process, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "get";
                // 60000 ms, or 60 seconds.
                request.Timeout = 60000;
                ServicePointManager.DefaultConnectionLimit = 50;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers["Authorization"] = "Bearer " + token;
                    request.Headers.Add("OData-MaxVersion", "4.0");
                    request.Headers.Add("OData-Version", "4.0");
                }
                LogHelper.Log(string.Format("{0} Get Requestion url: {1}. ", DateTime.Now.ToString(), url), false);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws WebException for error statuses, so those reach the
                    // catch. This check also turns other success codes, such as 204, into an empty
                    // result.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            responseText = new StreamReader(stream).ReadToEnd();
                            LogHelper.Log(string.Format("{0} Get Response Text: {1}. ", DateTime.Now.ToString(), responseText), false);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // An error status comes with its response, which is closed to let its connection go.
                (err as WebException)?.Response?.Close();
                LogHelper.Log(string.Format("{0} Error: An exception occurred when GET. Reason: {1}", DateTime.Now.ToString(), err.Message), false);
            }
            return responseText;
        }

        public static string HttpPost(string url, string httpbody, string token)
        {
            string responseText = "";
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Accept = "application/json";
                request.Method = "POST";
                request.Timeout = 60000;
                ServicePointManager.DefaultConnectionLimit = 50;
                if (!string.IsNullOrEmpty(token))
                {
                    request.ContentType = "application/json; charset=UTF-8";
                    request.Headers["Authorization"] = "Bearer " + token;
                    request.Headers.Add("OData-MaxVersion", "4.0");
                    request.Headers.Add("OData-Version", "4.0");
                    request.Headers.Add("Prefer", "return=representation");
                }
                else
                {
                    request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                }
                LogHelper.Log(string.Format("{0} Post Request Body: {1}. ", DateTime.Now.ToString(), httpbody), false);
                byte[] data = Encoding.UTF8.GetBytes(httpbody);
                // ContentLength is the UTF-8 byte count, not the character count, so "é" counts as
                // 2. It must be set before GetRequestStream.
                request.ContentLength = data.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                // The body of any non-error status is returned, even when empty. An empty result
                // therefore looks the same for a failure and for an empty success.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        responseText = new StreamReader(stream).ReadToEnd();
                    }
                    LogHelper.Log(string.Format("{0} Post Response Text: {1}. ", DateTime.Now.ToString(), responseText), false);
                }
            }
            catch (Exception err)
            {
                (err as WebException)?.Response?.Close();
                LogHelper.Log(string.Format("{0} Error: An exception occurred when POST. Reason: {1}", DateTime.Now.ToString(), err.Message), false);
            }
            return responseText;
        }

        public static string HttpPut(string url, string httpbody, string token)
        {
            // Starts as null, so only a request that reaches the response read changes it.
            string responseText = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Accept = "application/json";
                request.Method = "PUT";
                request.Timeout = 60000;
                ServicePointManager.DefaultConnectionLimit = 50;
                if (!string.IsNullOrEmpty(token))
                {
                    request.ContentType = "application/json; charset=UTF-8";
                    request.Headers["Authorization"] = "Bearer " + token;
                    request.Headers.Add("OData-MaxVersion", "4.0");
                    request.Headers.Add("OData-Version", "4.0");
                    // Even with return=representation a successful single-property PUT may come
                    // back with no content.
                    request.Headers.Add("Prefer", "return=representation");
                }
                else
                {
                    request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                }
                LogHelper.Log(string.Format("{0} Put Request Body: {1}. ", DateTime.Now.ToString(), httpbody), false);
                byte[] data = Encoding.UTF8.GetBytes(httpbody);
                request.ContentLength = data.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }
                LogHelper.Log(string.Format("{0} Notice: ----Put response before ----. ", DateTime.Now.ToString()), false);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        responseText = new StreamReader(stream).ReadToEnd();
                    }
                    LogHelper.Log(string.Format("{0} Put Response Text: {1}. ", DateTime.Now.ToString(), responseText), false);
                }
            }
            catch (Exception err)
            {
                (err as WebException)?.Response?.Close();
                LogHelper.Log(string.Format("{0} Error: An exception occurred when PUT. Reason: {1}", DateTime.Now.ToString(), err.Message), false);
            }
            // Never throws; null means the PUT failed, an empty string a success with no content.
            return responseText;
        }
    }
}
