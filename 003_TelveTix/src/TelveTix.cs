/*
 * Exposes asynchronous entry points, taking an object or an object array, that drive a local HTTP
 * endpoint on port 2345 and add or remove an add-in through the Windows registry. The contact and
 * call methods cut the caller number down to its last digits, fill placeholders in a single-quoted
 * request body, escape each value with Escape and post it through SendRequest. Only the folder
 * listing and the contact lookup wait for a reply; the rest are sent without waiting. Each network
 * method first awaits a plain GET on the endpoint, so a failure there faults the returned task
 * before anything is posted. Every step is logged through LogHelper, whose SetLogPath also picks
 * the folder where the registry file is written, so it has to run before AddRegedit or DelRegedit
 * for them to use that folder.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;

namespace TelveTix
{
    public class TelveTix
    {
        /// <summary>
        /// Returns the response body only when getResponse is true and the status is OK; empty
        /// input, a non-OK status and any exception all give null. Without getResponse the
        /// response is closed when it comes, without waiting for it, so its connection is let go.
        /// </summary>
        static private string SendRequest(string jsonInputData, bool getResponse)
        {
            if (String.IsNullOrEmpty(jsonInputData))
            {
                LogHelper.Log(String.Format("{0} Error: SendRequest parameters no exited.", DateTime.Now.ToString()), false);
                return null;
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:2345/talbefen/plugin/");
                request.Method = "POST";
                request.ContentType = "application/json";

                // The length header is the byte count from Encoding.Default, not the character
                // count, so it stays correct when a character takes more than one byte.
                byte[] byteArray = Encoding.Default.GetBytes(jsonInputData);
                request.ContentLength = byteArray.Length;

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();

                if (getResponse)
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // Error if HTTP status code is not OK
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            LogHelper.Log(String.Format("{0} Error: SendRequest response httpstatuscode {1}.", DateTime.Now.ToString(), response.StatusCode.ToString()), false);
                            return null;
                        }
                        using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                        using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), Encoding.Default))
                        {
                            // The body is decoded with Encoding.Default, the same encoding used
                            // for the request bytes.
                            return sr.ReadToEnd();
                        }
                    }
                }
                else
                {
                    request.GetResponseAsync().ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) t.Result.Close(); });
                    return null;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Escapes backslashes and single quotes, so a value stays one string in the single-quoted
        /// request.
        /// </summary>
        static private string Escape(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash put in front of
            // a quote is not doubled again: O'Ne\il becomes O\'Ne\\il.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        static private DateTime? convertToDateTime(string s)
        {
            // Only the exact form yyyy-MM-dd HH:mm:ss parses, with two-digit fields and a 24-hour
            // clock; a missing seconds part, a T separator or null all fail here, log an error and
            // return null.
            if (DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            LogHelper.Log(String.Format("{0} Error: Datetime format mismatch.", DateTime.Now.ToString()), false);
            return null;
        }

        /// <summary>
        /// Only a type equal to Inbound, ignoring case, takes the inbound wording; every other
        /// type, empty included, is written as outbound. Any state but Answered gives the missed or
        /// not answered line with no duration. Minutes are rounded up: a call from 10:00:00 to
        /// 10:02:05 lasts about 2.08 minutes and shows as 3. The start time is formatted in the
        /// current culture.
        /// </summary>
        static private string CallLog(string contactNumber, string callType, string callState, DateTime callStart, DateTime callEnd)
        {
            if (!String.Equals(callType, "Inbound", StringComparison.CurrentCultureIgnoreCase))
            {
                if (String.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase))
                {
                    return String.Format("{1}: Outbound call to number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes));
                }
                else
                {
                    return String.Format("{1}: Not answered outbound call to number {0}\r\n", contactNumber, callStart);
                }
            }
            else
            {
                if (String.Equals(callState, "Answered", StringComparison.CurrentCultureIgnoreCase))
                {
                    return String.Format("{1}: Inbound call from number {0} ({2} minutes)\r\n", contactNumber, callStart, Math.Ceiling((callEnd - callStart).TotalMinutes));
                }
                else
                {
                    return String.Format("{1}: Missed inbound call from number {0}\r\n", contactNumber, callStart);
                }
            }
        }

        /// <summary>
        /// Writes a UTF-16 .reg file named WelraTor.reg into LogHelper.usePath, replacing any
        /// earlier one, and returns its path, or an empty string after a failure. With add false
        /// the key name gets a leading minus, which in the .reg format deletes the key rather than
        /// setting its values. The manifest path is built from the working directory with each
        /// backslash doubled, as .reg string values require.
        /// </summary>
        static private string NewRegedit(bool add)
        {
            try
            {
                string dirStrs = Environment.CurrentDirectory;
                string regPath = LogHelper.usePath +"\\WelraTor.reg";
                StreamWriter sw = new StreamWriter(regPath, false, Encoding.Unicode);
                sw.Write("Windows Registry Editor Version 5.00\r\n\r\n");
                sw.Write(String.Format("[{0}HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\Outlook\\Addins\\WelraTor]\r\n", add?"":"-"));
                sw.Write("\"Description\"=\"WelraTor\"\r\n");
                sw.Write("\"FriendlyName\"=\"WelraTor\"\r\n");
                sw.Write("\"Manifest\"=\"" + dirStrs.Replace("\\", "\\\\") + "\\\\resources\\\\dll\\\\win32\\\\outlook\\\\WelraTor.vsto|vstolocal\"\r\n");
                sw.Write("\"LoadBehavior\"=dword:00000003\r\n");
                sw.Flush();
                sw.Close();
                return regPath;
            }
            catch
            {
                LogHelper.Log(String.Format("{0} Error: Write regedit an exception occurs.", DateTime.Now.ToString()), false);
                return String.Empty;
            }
        }

        /// <summary>
        /// A folder that does not exist is ignored and the earlier path stays; the debug line then
        /// goes to whichever folder is in force.
        /// </summary>
        public async Task<object> SetLogPath(object input)
        {
            string logPath = input.ToString();
            LogHelper.SetLogPath(logPath);
            LogHelper.Log(String.Format("{0} Debug: Set plugin log path {1} .", DateTime.Now.ToString(), logPath), true);
            return null;
        }

        public async Task<object> AddRegedit(object input)
        {
            LogHelper.Log(String.Format("{0} Notice: Add regedit.", DateTime.Now.ToString()), false);
            string path = NewRegedit(true);
            LogHelper.Log(String.Format("{0} Debug: Add regedit file path [{1}].", DateTime.Now.ToString(), path), true);
            // An empty path from a failed write fails File.Exists, so regedit is not started. The
            // path is quoted so a folder with spaces stays one argument, and /s imports without a
            // prompt. Process.Start does not wait for the import, so the 0 returned says nothing
            // about whether it worked.
            if (File.Exists(path))
            {
                try
                {
                    path = "\"" + path + "\"";
                    Process.Start(@"regedit", String.Format(@" /s {0}", path));
                }
                catch
                {
                    LogHelper.Log(String.Format("{0} Error: Add regedit an exception occurs.", DateTime.Now.ToString()), false);
                }
            }
            return 0;
        }

        public async Task<object> DelRegedit(object input)
        {
            LogHelper.Log(String.Format("{0} Notice: Delete regedit.", DateTime.Now.ToString()), false);
            // Same steps as AddRegedit, but the file written removes the add-in key instead of
            // adding it.
            string path = NewRegedit(false);
            LogHelper.Log(String.Format("{0} Debug: Delete regedit file path [{1}].", DateTime.Now.ToString(), path), true);
            if (File.Exists(path))
            {
                try
                {
                    path = "\"" + path + "\"";
                    Process.Start(@"regedit", String.Format(@" /s {0}", path));
                }
                catch
                {
                    LogHelper.Log(String.Format("{0} Notice: Delete regedit an exception occurs.", DateTime.Now.ToString()), false);
                }
            }
            return 0;
        }


        public async Task<object> GetFolders(object input)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                await httpClient.GetStringAsync("http://127.0.0.1:2345/talbefen/plugin");
            }

            LogHelper.Log(String.Format("{0} Notice: Get folders.", DateTime.Now.ToString()), false);
            // Returns the reply body as a string, or null when the post fails, gets a non-OK
            // status or throws.
            return SendRequest("{\'client_id\':\'TALBEFEN\',\'operate\':\'getfolders\'}", true);
        }

        public async Task<object> ShowContact(object[] input)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                await httpClient.GetStringAsync("http://127.0.0.1:2345/talbefen/plugin");
            }

            // Input order is call number, digits to match, then the use path passed on; a
            // non-numeric second item makes int.Parse throw and faults the task.
            string callNumber = input[0].ToString();
            int contactMatchLen = int.Parse(input[1].ToString());
            string usePath = input[2].ToString();

            // Only the last contactMatchLen characters are kept: 00441234567890 with 9 gives
            // 234567890. A shorter number is kept whole, and 0 gives an empty string.
            string contactNumber = (callNumber.Length > contactMatchLen) ?
                callNumber.Substring(callNumber.Length - contactMatchLen) : callNumber;

            LogHelper.Log(String.Format("{0} Notice: Open contact {1}.", DateTime.Now.ToString(), callNumber), false);

            // The find step must echo back the same contact number; any other reply, including null
            // from a failure, means the contact is treated as not found and -1 is returned.
            if (!String.Equals(SendRequest("{\'client_id\':\'TALBEFEN\',\'operate\':\'findcontact\',\'contact_number\':\'[CALLERID]\',\'use_path\':\'[USEPATH]\'}".Replace("[CALLERID]", Escape(contactNumber)).Replace("[USEPATH]", Escape(usePath)), true), contactNumber))
            {
                LogHelper.Log(String.Format("{0} Warning: Not find/open contact {1}.", DateTime.Now.ToString(), callNumber), false);
                return -1;
            }
            // The open request is not awaited, so 0 means only that the lookup matched, not that
            // the contact was opened.
            SendRequest("{\'client_id\':\'TALBEFEN\',\'operate\':\'opencontact\',\'contact_number\':\'[CALLERID]\',\'use_path\':\'[USEPATH]\'}".Replace("[CALLERID]", Escape(contactNumber)).Replace("[USEPATH]", Escape(usePath)), false);
            return 0;
        }

        public async Task<object> CreateContact(object[] input)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                await httpClient.GetStringAsync("http://127.0.0.1:2345/talbefen/plugin");
            }

            string callNumber = input[0].ToString();
            int contactMatchLen = int.Parse(input[1].ToString());
            string usePath = input[2].ToString();

            string contactNumber = (callNumber.Length > contactMatchLen) ?
                callNumber.Substring(callNumber.Length - contactMatchLen) : callNumber;

            string data = "{\'client_id\':\'TALBEFEN\',\'operate\':\'newcontact\',\'contact_number\':\'[CALLERID]\',\'call_log\':\'[CALLLOG]\',\'use_path\':\'[USEPATH]\'}".Replace("[CALLERID]", Escape(contactNumber)).Replace("[USEPATH]", Escape(usePath));

            LogHelper.Log(String.Format("{0} Notice: Create new contact {1}.", DateTime.Now.ToString(), callNumber), false);

            // Sent without waiting for a reply, so 0 comes back whether or not the contact was
            // made.
            SendRequest(data, false);

            return 0;
        }

        public async Task<object> StoreCallInformation(object[] input)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                await httpClient.GetStringAsync("http://127.0.0.1:2345/talbefen/plugin");
            }

            string callNumber = input[0].ToString();
            int contactMatchLen = int.Parse(input[1].ToString());
            string callType = input[2].ToString();
            string callState = input[3].ToString();
            // Input order here is call number, match length, type, state, start, end, then the use
            // path as the seventh item.
            DateTime? callStart = convertToDateTime(input[4].ToString());
            DateTime? callEnd = convertToDateTime(input[5].ToString());
            // If either time fails to parse, both become the current time, so the duration shows
            // as 0 minutes, or 1 if the clock moves between the two reads.
            DateTime start = (callStart == null || callEnd == null) ? DateTime.Now : (DateTime)callStart;
            DateTime end = (callStart == null || callEnd == null) ? DateTime.Now : (DateTime)callEnd;
            string usePath = input[6].ToString();

            string contactNumber = (callNumber.Length > contactMatchLen) ?
                callNumber.Substring(callNumber.Length - contactMatchLen) : callNumber;
            // The readable log line uses the full call number, while the contact_number field
            // carries the trimmed one.
            string callLog = CallLog(callNumber, callType, callState, start, end);

            string data = "{\'client_id\':\'TALBEFEN\',\'operate\':\'calllog\',\'contact_number\':\'[CALLERID]\',\'call_log\':\'[CALLLOG]\',\'use_path\':\'[USEPATH]\'}".Replace("[CALLERID]", Escape(contactNumber)).Replace("[CALLLOG]", Escape(callLog)).Replace("[USEPATH]", Escape(usePath));

            LogHelper.Log(String.Format("{0} Notice: Store contact {1} call information.", DateTime.Now.ToString(), callNumber), false);

            // Posted without waiting for a reply; 0 is returned whatever the outcome.
            SendRequest(data, false);
            return 0;
        }

    }
}
