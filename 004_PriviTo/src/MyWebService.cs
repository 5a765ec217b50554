/*
 * Sends HTTP GET and POST requests with an optional bearer token and returns the response body as
 * text, logging each step through LogHelper. Each call first sets process-wide ServicePointManager
 * options and then builds its own HttpWebRequest. Web failures are caught rather than thrown. GET
 * then yields an empty string, while POST yields the status code only when it equals expirecode
 * and an empty string otherwise. The shorter overloads pass a null token.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PriviTo
{
    internal static class MyWebService
    {
        /// <summary>
        /// HttpPost compares this against the three characters cut from a failed request's message,
        /// and returns it to the caller instead of an empty string.
        /// </summary>
        public static string expirecode = "400";

        /// <summary>
        /// Returns the body only for a 200 response. Any other success status, or a WebException,
        /// leaves an empty string, which callers cannot tell apart from an empty body. Exceptions
        /// other than WebException propagate.
        /// </summary>
        public static string HttpGet(string url, string token)
        {
            string result = "";
            
            try
            {
                // This is a process-wide setting, so it affects every later request in the
                // process, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                LogHelper.Log(string.Format("{0} Get requestion url: {1}. ", DateTime.Now.ToString(), url), false);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Method = "get";
                // The timeout is in milliseconds, so 60 seconds for obtaining the response.
                httpWebRequest.Timeout = 60000;
                ServicePointManager.DefaultConnectionLimit = 50;

                // A null or empty token sends no Authorization header.
                if (!string.IsNullOrEmpty(token))
                {
                    httpWebRequest.Headers["Authorization"] = "Bearer " + token;
                }
                
                LogHelper.Log(string.Format("{0} Notice: ----Get response before ----. ", DateTime.Now.ToString()), false);
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    LogHelper.Log(string.Format("{0} Notice: ----Get response after ----. ", DateTime.Now.ToString()), false);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            LogHelper.Log(string.Format("{0} Notice: ----Get response Stream after ----. ", DateTime.Now.ToString()), false);
                            StreamReader sr = new StreamReader(stream);
                            result = sr.ReadToEnd();
                            LogHelper.Log(string.Format("{0} Get Response Text: {1}. ", DateTime.Now.ToString(), result), false);
                        }
                    }
                }
            }
            catch (WebException we)
            {
                // An error status comes with its response, which is closed to let its connection go.
                we.Response?.Close();
                // Takes the three characters after the first parenthesis, so "The remote server
                // returned an error: (404) Not Found." yields "404". Here it is only logged.
                string errorMessage = we.Message.Substring(we.Message.IndexOf("(") + 1, 3);
                LogHelper.Log(string.Format("{0} Error: An exception occurred when GET. Reason: {1} statuscode:{2}"
                , DateTime.Now.ToString(), we.Message, errorMessage), false);
                return "";
            }

            return result;
        }

        public static string HttpGet(string url)
        {
            return HttpGet(url, null);
        }


        /// <summary>
        /// Without a token, the body is sent form-encoded and masked in the log; with one, it is
        /// sent as JSON with a bearer header. Returns the response text, the status text when it
        /// matches expirecode, or an empty string on other web failures.
        /// </summary>
        public static string HttpPost(string url, string httpbody, string token)
        {
            string result = "";
            
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 60000;

                if (!string.IsNullOrEmpty(token))
                {
                    httpWebRequest.ContentType = "application/json;";
                    httpWebRequest.Headers["Authorization"] = "Bearer " + token;
                }
                else
                {
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                }

                LogHelper.Log(string.Format("{0} Post Request Url: {1}. ", DateTime.Now.ToString(), url), false);
                LogHelper.Log(string.Format("{0} Post Request Body: {1}. ", DateTime.Now.ToString(),
                    string.IsNullOrEmpty(token) ? "***" : httpbody), false);

                // ContentLength counts UTF-8 bytes, not characters, so "é" adds 2. It has to be
                // set before the request stream is opened.
                byte[] bytes = Encoding.UTF8.GetBytes(httpbody);

                httpWebRequest.ContentLength = bytes.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                
                // Unlike HttpGet, the body is read whatever the success status is.
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        StreamReader sr = new StreamReader(stream);
                        result = sr.ReadToEnd();
                    }
                    // Masked like the body: without a token this is the sign-in, which answers
                    // with the tokens.
                    LogHelper.Log(string.Format("{0} Post Response Text: {1}. ", DateTime.Now.ToString(),
                        string.IsNullOrEmpty(token) ? "***" : result), false);
                }
            }
            catch (WebException we)
            {
                we.Response?.Close();
                string errorMessage = we.Message.Substring(we.Message.IndexOf("(") + 1, 3);
                LogHelper.Log(string.Format("{0} Error: An exception occurred when POST. Reason: {1}, statuscode: {2}",
                    DateTime.Now.ToString(), we.Message, errorMessage), false);
                // A "(400)" error, for example, returns "400". Any other code falls through to
                // return the result, which is still empty.
                if (errorMessage == expirecode)
                {
                    return errorMessage;
                }
            }

            return result;
        }

        /// <summary>
        /// With a null token, the body is sent form-encoded and both the body and the response are
        /// masked in the log.
        /// </summary>
        public static string HttpPost(string url, string httpbody)
        {
            return HttpPost(url, httpbody, null);
        }
    }
}
