/*
 * Exposes C# functions to native callers through exported entry points; each converts incoming
 * string pointers with the platform default character set and returns its result as newly
 * allocated unmanaged memory that the caller must free. Most HTTP entry points first post
 * URL-encoded name and password to a login URL through HttpPost, then reuse the same
 * CookieContainer so the login session cookie goes with the following GET, POST, binary download
 * or multipart upload. Failures are mostly reported as text in the returned string. UploadFiles
 * streams one or more files as multipart form data without any login.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

using System.Runtime.InteropServices;

namespace JSHIS_DLL
{
    public class NativeBridge
    {
        [UnmanagedCallersOnly(EntryPoint = "ConvertUtf8")]
        public static IntPtr ConvertUtf8(IntPtr stringUTF8)
        {
            // Decoding follows the platform default: UTF-8 on Unix-like systems, UTF-16 on
            // Windows.
            string text = Marshal.PtrToStringAuto(stringUTF8);
            Console.WriteLine(text);

            // A new allocation is made on every call, so the native side owns the returned pointer
            // even though the text is only echoed back.
            return Marshal.StringToHGlobalAuto(text);
        }

        [UnmanagedCallersOnly(EntryPoint = "ParseJsonOffices")]
        public static IntPtr ParseJsonOffices(IntPtr stringOffices)
        {
            string json;
            json = Marshal.PtrToStringAuto(stringOffices);
            Console.WriteLine(json);

            // Deserializing JSON
            foreach (var jd in JsonSerializer.Deserialize<Data[]>(json))
            {
                // Each element of the top-level JSON array is only printed; a record missing cd or
                // nm leaves that property null, which concatenation prints as empty.
                Console.WriteLine("jsonData.cd = " + jd.Code);
                Console.WriteLine("jsonData.nm = " + jd.Name);
            }

            // The status string is constant and does not depend on how many records were read.
            return Marshal.StringToHGlobalAuto("Completed");
        }

        [UnmanagedCallersOnly(EntryPoint = "HttpZENVELIAGet")]
        public static IntPtr HttpZENVELIAGet(IntPtr stringUser, IntPtr stringPassword, IntPtr stringLogin, IntPtr stringURL)
        {
            Console.WriteLine("2019.12.22-02");
            string response = "";
            string user; string password; string loginUrl; string url;
            user = Marshal.PtrToStringAuto(stringUser);
            password = Marshal.PtrToStringAuto(stringPassword);
            loginUrl = Marshal.PtrToStringAuto(stringLogin);
            url = Marshal.PtrToStringAuto(stringURL);

            CookieContainer cookie = new CookieContainer();

            // EscapeDataString percent-encodes the values, so a password such as a&b=c is sent as
            // a%26b%3Dc and cannot split the form fields; a null user or password is sent as
            // empty.
            string postStr = "name=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
            // The login POST fills the container with any session cookie; its response is what the
            // caller gets when no follow-up URL is given.
            response = HttpPost(cookie, loginUrl, postStr);

            if (url.Length > 0)
            {
                // The GET reuses the same container so the login cookies are sent, and its text,
                // including any "Unable to get response" message, replaces the login response.
                response = HttpGet(cookie, url);
            }

            return Marshal.StringToHGlobalAuto(response);
        }

        [UnmanagedCallersOnly(EntryPoint = "HttpZENVELIAUploadFileAndJsonString")]
        public static IntPtr HttpZENVELIAUploadFileAndJsonString(IntPtr stringUser, IntPtr stringPassword, IntPtr stringLogin, IntPtr stringURL, IntPtr stringFilePath, IntPtr stringPostData, IntPtr stringNodeData)
        {
            string user = Marshal.PtrToStringAuto(stringUser);
            string password = Marshal.PtrToStringAuto(stringPassword);
            string loginUrl = Marshal.PtrToStringAuto(stringLogin);
            string url = Marshal.PtrToStringAuto(stringURL);
            string postData = Marshal.PtrToStringAuto(stringPostData);
            string nodeData = Marshal.PtrToStringAuto(stringNodeData);
            string filePath = Marshal.PtrToStringAuto(stringFilePath);

            // Name of the form part that carries the generated JSON.
            string formName = "geophys";
            string json = "{";

            // Every parameter but the last becomes a JSON member; numbers stay unquoted.
            string[] parameters = postData.Split('&');
            int parameterCount = parameters.Length;
            string[] pair;
            // The loop stops before the last parameter, which is reserved for the node count. For
            // postData a=1&b=x&n=2, a becomes "a":1, b becomes "b":"x", and n is read below.
            for (int i = 0; i < parameterCount - 1; i++)
            {
                pair = parameters[i].Split('=');
                // Parameters without '=' are skipped; for k=v=w only v is used, because Split('=')
                // yields three pieces and only the second is read.
                if (pair.Length >= 2)
                {
                    // decimal.TryParse uses the current culture; accepted values are written as
                    // bare JSON numbers, others are quoted, and both are inserted verbatim. Every
                    // member ends with a comma, which is always followed by the nodes member
                    // appended below.
                    if (decimal.TryParse(pair[1], out _))
                    {
                        json = json + "\"" + pair[0] + "\":" + pair[1] + ",";
                    }
                    else
                    {
                        json = json + "\"" + pair[0] + "\":\"" + pair[1] + "\",";
                    }
                }
            }

            // The last parameter holds the number of coordinate nodes.
            pair = parameters[parameterCount - 1].Split('=');
            // int.Parse throws if the last parameter has no '=' or its value is not an integer.
            int nodeCount = int.Parse(pair[1]);
            // A zero or negative count returns before any network traffic.
            if (nodeCount <= 0)
            {
                return Marshal.StringToHGlobalAuto("Unable to find coordinate information");
            }

            string[] nodes = nodeData.Split('&');
            // Fewer '&'-separated entries than nodeCount are rejected; extra entries are ignored.
            if (nodes.Length < nodeCount)
            {
                return Marshal.StringToHGlobalAuto("Unable to find coordinate information");
            }

            // Each node is given as "latitude,longitude".
            json += "\"nodes\": [";
            for (int i = 0; i < nodeCount; i++)
            {
                pair = nodes[i].Split(',');
                if (pair.Length >= 2)
                {
                    // Input order is latitude then longitude, and output names them explicitly as
                    // raw text: "35.6,139.7" becomes { "longitude": 139.7,"latitude": 35.6}. A
                    // node without a comma adds nothing, but its separator is still written.
                    json = json + "{ \"longitude\": " + pair[1] + ",\"latitude\": " + pair[0] + "}";
                }

                // A comma goes between nodes and a bracket after the last; since nodeCount is at
                // least 1 here, the array is always closed.
                if (i < nodeCount - 1)
                {
                    json += ",";
                }
                else
                {
                    json += "]";
                }
            }
            json += "}";
            Console.WriteLine(json);

            // Log in first so that the session cookie is available.
            string loginStr = "name=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
            Encoding encoding = Encoding.UTF8;
            CookieContainer cookie = new CookieContainer();
            string loginResponse = HttpPost(cookie, loginUrl, loginStr);
            Console.WriteLine(loginResponse);
            // HttpPost reports its own failures as text beginning with "Unable", so a login
            // response containing that word stops the upload before any file is read.
            if (loginResponse.Contains("Unable"))
            {
                return Marshal.StringToHGlobalAuto("Unable to confirm user account");
            }

            // The boundary is the millisecond tick count as decimal digits; multipart bodies
            // require that it not occur inside any part.
            string boundary = Environment.TickCount.ToString();
            byte[] boundaryBytes = encoding.GetBytes("--" + boundary);
            byte[] crlfBytes = encoding.GetBytes("\r\n");
            string response = "";

            Console.WriteLine("Start to create request");
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.CookieContainer = cookie;
            webRequest.Method = "POST";
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            Console.WriteLine("Start to request stream");
            // The exact body length must be set before GetRequestStream, and the bytes written
            // later must add up to it.
            webRequest.ContentLength = 0;

            // File part: boundary, header, file content and line breaks.
            string fileHeader = "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";
            byte[] fileHeaderBytes = encoding.GetBytes(fileHeader);
            // Counts the file part (opening boundary, CRLF, header, file bytes, CRLF) plus the
            // closing boundary written at the very end. With a 10-digit boundary, boundaryBytes is
            // 12, so this adds header + file + 24 + 4.
            webRequest.ContentLength += fileHeaderBytes.Length + new FileInfo(filePath).Length + boundaryBytes.Length * 2 + crlfBytes.Length * 2;

            // JSON part with its own boundary line.
            string jsonPart = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, formName, json);
            Console.WriteLine(jsonPart);
            byte[] jsonPartBytes = encoding.GetBytes(jsonPart);
            webRequest.ContentLength += jsonPartBytes.Length;

            try
            {
                // Writes must follow the order counted above: boundary, CRLF, file header, file
                // bytes, CRLF, JSON part, closing boundary.
                Stream requestStream = webRequest.GetRequestStream();
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    requestStream.Write(crlfBytes, 0, crlfBytes.Length);
                    requestStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                    byte[] buffer = new byte[4096];
                    int readByte = 0;
                    // The file is copied in 4 KB chunks until Read returns 0, so files of any size
                    // pass without being loaded whole.
                    while ((readByte = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, readByte);
                    }

                    requestStream.Write(crlfBytes, 0, crlfBytes.Length);
                }

                requestStream.Write(jsonPartBytes, 0, jsonPartBytes.Length);
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            }
            catch (Exception)
            {
                // Any failure while opening the request stream or the file becomes this message,
                // and no response is requested.
                return Marshal.StringToHGlobalAuto("Error in uploading a file");
            }

            // Get HttpWebResponse.
            using (StreamReader sr = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                response = sr.ReadToEnd();
                sr.Close();
            }

            string result = Regex.Unescape(response);
            Console.WriteLine(result);

            return Marshal.StringToHGlobalAuto(result);
        }

        [UnmanagedCallersOnly(EntryPoint = "HttpZENVELIAGetBinary")]
        public static IntPtr HttpZENVELIAGetBinary(IntPtr stringUser, IntPtr stringPassword, IntPtr stringLogin, IntPtr stringURL, IntPtr stringPathName)
        {
            Console.WriteLine("2019.12.22-02");
            string response = "";
            string user; string password; string loginUrl; string url;
            user = Marshal.PtrToStringAuto(stringUser);
            password = Marshal.PtrToStringAuto(stringPassword);
            loginUrl = Marshal.PtrToStringAuto(stringLogin);
            url = Marshal.PtrToStringAuto(stringURL);
            string pathName = Marshal.PtrToStringAuto(stringPathName);

            CookieContainer cookie = new CookieContainer();

            string postStr = "name=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
            // The login response is kept only in this variable; a login-only call returns an empty
            // string instead of it.
            response = HttpPost(cookie, loginUrl, postStr);

            if (url.Length <= 0)
            {
                return Marshal.StringToHGlobalAuto("");
            }

            byte[] data;
            try
            {
                // Only WebException is turned into text; on success the bytes go to the file and
                // the path is returned, so callers tell outcomes apart by the "Unable to get
                // response" prefix.
                data = HttpGetBinary(cookie, url);
            }
            catch (WebException ex)
            {
                return Marshal.StringToHGlobalAuto("Unable to get response: " + ex.Message);
            }

            // FileMode.Create replaces any existing file at pathName.
            BinaryWriter bw = new BinaryWriter(new FileStream(pathName, FileMode.Create));//出力ファイルを開く
            try
            {
                bw.Write(data);         //byte配列をファイルに書き出し
            }
            finally
            {
                bw.Close();             //出力ファイルを閉じる
            }

            // On success the caller gets back the path it passed in.
            return Marshal.StringToHGlobalAuto(pathName);
        }

        [UnmanagedCallersOnly(EntryPoint = "HttpZENVELIAPost")]
        public static IntPtr HttpZENVELIAPost(IntPtr stringUser, IntPtr stringPassword, IntPtr stringLogin, IntPtr stringURL, IntPtr stringPostData)
        {
            Console.WriteLine("2019.12.22-02");
            string response = "";
            string user; string password; string loginUrl; string url; string postStr;
            user = Marshal.PtrToStringAuto(stringUser);
            password = Marshal.PtrToStringAuto(stringPassword);
            loginUrl = Marshal.PtrToStringAuto(stringLogin);
            url = Marshal.PtrToStringAuto(stringURL);
            postStr = Marshal.PtrToStringAuto(stringPostData);

            CookieContainer cookie = new CookieContainer();

            string loginStr = "name=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? "");
            response = HttpPost(cookie, loginUrl, loginStr);

            if (url.Length > 0)
            {
                // postStr is sent unchanged, so it must already be URL-encoded form data matching
                // the content type HttpPost sets.
                response = HttpPost(cookie, url, postStr);
            }

            return Marshal.StringToHGlobalAuto(response);
        }

        #region Http communication method

        /// <summary>
        /// Sends postStr as a form POST using the caller's cookie container and returns the
        /// response text after Regex.Unescape. Send failures return "Unable to send request." and
        /// response failures "Unable to get response: " plus the exception message, so errors are
        /// detected by text.
        /// </summary>
        static string HttpPost(CookieContainer cookie, string url, string postStr)
        {
            string response = "";

            StreamWriter req = null;

            // Create HttpWebRequest.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.CookieContainer = cookie;
            // These ServicePointManager settings are process-wide statics, so they also apply to
            // requests made later by other methods in the process.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Converts the string to a byte array.
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;

            // Sets the necessary properties of HttpWebRequest.
            webRequest.Method = "POST";
            // ContentLength is the UTF-8 byte count, not the character count: a raw é counts 2
            // bytes. StreamWriter's default UTF-8 encoding writes no byte-order mark, so the
            // written bytes match this length.
            webRequest.ContentLength = encoding.GetBytes(postStr).Length;
            webRequest.ContentType = "application/x-www-form-urlencoded";


            try
            {
                // Get the RequestStream.
                webRequest.GetRequestStream();
                req = new StreamWriter(webRequest.GetRequestStream());
                req.Write(postStr);
            }
            catch (Exception)
            {
                Console.WriteLine("Error");
                return "Unable to send request.";
            }
            finally
            {
                // Closing the writer flushes the body and closes the request stream, which has to
                // happen before GetResponse.
                if (req != null) req.Close();
            }

            // Get HttpWebResponse.
            try
            {
                using (StreamReader sr = new StreamReader(webRequest.GetResponse().GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (WebException ex)
            {
                return "Unable to get response: " + ex.Message;
            }

            return Regex.Unescape(response);
        }

        /// <summary>
        /// Works like HttpPost but issues a GET with no body, returning unescaped text or an
        /// "Unable to get response" message.
        /// </summary>
        private static string HttpGet(CookieContainer cookie, string url)
        {
            string response = "";
            string postStr = "";

            // Create HttpWebRequest.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.CookieContainer = cookie;
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Sets the necessary properties of HttpWebRequest.
            webRequest.Method = "GET";
            webRequest.ContentLength = postStr.Length;
            webRequest.ContentType = "application/x-www-form-urlencoded";


            try
            {
                // Get the RequestStream.
                new StreamWriter(webRequest.GetRequestStream());
            }
            catch (Exception)
            {

            }

            // Get HttpWebResponse.
            try
            {
                using (StreamReader sr = new StreamReader(webRequest.GetResponse().GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (WebException ex)
            {
                return "Unable to get response: " + ex.Message;
            }

            return Regex.Unescape(response);
        }

        /// <summary>
        /// Returns the raw response bytes without unescaping; unlike the string helpers it lets
        /// WebException reach the caller, which turns it into text. It sets no TLS option itself
        /// and relies on the process-wide setting made by HttpPost, which its caller runs first.
        /// </summary>
        private static byte[] HttpGetBinary(CookieContainer cookie, string url)
        {
            byte[] response;
            string postStr = "";

            // Create HttpWebRequest.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.CookieContainer = cookie;

            // Sets the necessary properties of HttpWebRequest.
            webRequest.Method = "GET";
            webRequest.ContentLength = postStr.Length;
            webRequest.ContentType = "application/x-www-form-urlencoded";

            try
            {
                // Get the RequestStream.
                new StreamWriter(webRequest.GetRequestStream());
            }
            catch (Exception)
            {

            }

            // Get HttpWebResponse.
            using (WebResponse wResponse = webRequest.GetResponse())
            {
                using (Stream stream = wResponse.GetResponseStream())
                {
                    response = ReadBinaryData(stream);
                }
            }

            Console.WriteLine(response);

            return response;
        }

        /// <summary>
        /// Reads until Read returns 0, in chunks of at most 32768 bytes, because a response
        /// stream's length need not be known; a 70,000-byte body needs at least three data reads
        /// plus the final zero read.
        /// </summary>
        public static byte[] ReadBinaryData(Stream st)
        {
            byte[] buffer = new byte[32768];
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = st.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }

        #endregion

        [UnmanagedCallersOnly(EntryPoint = "HttpRequest")]
        public static IntPtr HttpRequest(IntPtr stringPtr)
        {
            string response;

            string url = Marshal.PtrToStringAuto(stringPtr);
            Console.WriteLine(url);

            // A plain GET with no cookies or login; a WebException's message is returned in place
            // of the body, and both reach the caller as ordinary text.
            var webClient = new System.Net.WebClient();
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                response = webClient.DownloadString(url); //Get
            }
            catch (WebException ex)
            {
                response = ex.Message;
            }

            Console.WriteLine(response);

            return Marshal.StringToHGlobalAuto(response);
        }


        [UnmanagedCallersOnly(EntryPoint = "Count")]
        public static int Count(IntPtr stringPtr)
        {
            string text = Marshal.PtrToStringAuto(stringPtr);

            // Counts UTF-16 code units of the decoded string and gives 0 for a null pointer; a
            // character outside the Basic Multilingual Plane counts as 2.
            return (text?.Length ?? 0);
        }

        [UnmanagedCallersOnly(EntryPoint = "Through")]
        public static IntPtr Through(IntPtr stringPtr)
        {
            string text = Marshal.PtrToStringAuto(stringPtr);

            // Returns a new unmanaged copy of the input, which the caller frees like every
            // returned string.
            return Marshal.StringToHGlobalAuto(text);
        }

        [UnmanagedCallersOnly(EntryPoint = "GetString")]
        public static IntPtr GetString()
        {
            // A fresh allocation is made on each call.
            return Marshal.StringToHGlobalAuto("Hello from C# DLL");
        }

        [UnmanagedCallersOnly(EntryPoint = "UploadSingleFile")]
        public static IntPtr UploadSingleFile(IntPtr stringUrl, IntPtr stringFile1)
        {
            Console.WriteLine("Hello from UploadTwoFiles");
            string url = Marshal.PtrToStringAuto(stringUrl);
            Console.WriteLine(url);

            string file1 = Marshal.PtrToStringAuto(stringFile1);
            Console.WriteLine(file1);

            // List to store multiple file paths
            System.Collections.Generic.List<string> filePaths = new System.Collections.Generic.List<string>();
            // One path becomes the only part, named file1, with no check for an empty path.
            filePaths.Add(file1);

            string response = UploadFiles(url, filePaths);
            Console.WriteLine(response);

            return Marshal.StringToHGlobalAuto(response);
        }

        [UnmanagedCallersOnly(EntryPoint = "UploadTwoFiles")]
        public static IntPtr UploadTwoFiles(IntPtr stringUrl, IntPtr stringFile1, IntPtr stringFile2)
        {
            Console.WriteLine("Hello from UploadTwoFiles");
            string url = Marshal.PtrToStringAuto(stringUrl);
            Console.WriteLine(url);

            string file1 = Marshal.PtrToStringAuto(stringFile1);
            Console.WriteLine(file1);

            string file2 = Marshal.PtrToStringAuto(stringFile2);
            Console.WriteLine(file2);

            // List to store multiple file paths
            System.Collections.Generic.List<string> filePaths = new System.Collections.Generic.List<string>();
            filePaths.Add(file1);
            // An empty second path is dropped, so the request then carries a single part named
            // file1.
            if (file2.Length > 0)
            {
                filePaths.Add(file2);
            }

            string response = UploadFiles(url, filePaths);
            Console.WriteLine(response);

            return Marshal.StringToHGlobalAuto(response);
        }

        /// <summary>
        /// Posts each file as a multipart part named file1, file2 and so on in list order, with no
        /// cookies or login, and returns the response body decoded as UTF-8.
        /// </summary>
        private static string UploadFiles(string url, System.Collections.Generic.List<string> files)
        {
            // Use tick count only as boundary
            string boundary = System.Environment.TickCount.ToString();

            // UTF8
            Encoding encoding = Encoding.UTF8;

            // WebRequest.Create
            WebRequest webRequest = WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            // Making boundaries and strings for each file
            byte[] boundarybytes = encoding.GetBytes("--" + boundary);
            byte[] crlfbytes = encoding.GetBytes("\r\n");

            System.Collections.Generic.List<byte[]> filepartheaderbytes = new System.Collections.Generic.List<byte[]>();

            long allContentLength = 0;
            for (int i = 0; i < files.Count; i++)
            {
                string formdataTemplate = "Content-Disposition: form-data; name=\"file" + (i + 1).ToString() + "\";" +
                        " filename=\""+ System.IO.Path.GetFileName(files[i]) + "\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";

                // Make a string of each file divided by boundary and convert it to byte type
                filepartheaderbytes.Add(encoding.GetBytes(formdataTemplate));

                // Add boundary and data size of each file
                allContentLength += filepartheaderbytes[i].Length + new System.IO.FileInfo(files[i]).Length;
            }

            // Calculate the total size of the send request. Headers + files + (boundary + two line breaks) * number of files + last boundary
            webRequest.ContentLength = allContentLength + (boundarybytes.Length + crlfbytes.Length + crlfbytes.Length) * files.Count + boundarybytes.Length;

            // Get RequestStream
            using (Stream st = webRequest.GetRequestStream())
            {
                string result;
                // Each iteration writes boundary, CRLF, header, content and CRLF, the same pieces
                // and order counted in ContentLength.
                for (int i = 0; i < files.Count; i++)
                {
                    // FileStream
                    using (FileStream fs = new FileStream(files[i], FileMode.Open, FileAccess.Read))
                    {
                        // Write a new boundary string and a carriage return.
                        st.Write(boundarybytes, 0, boundarybytes.Length);
                        st.Write(crlfbytes, 0, crlfbytes.Length);

                        // Writes a string of header information such as Content-Disposition and a carriage return to the stream.
                        st.Write(filepartheaderbytes[i], 0, filepartheaderbytes[i].Length);

                        // File Transfer
                        byte[] buffer = new byte[4096];
                        int readByte = 0;
                        while ((readByte = fs.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            st.Write(buffer, 0, readByte);
                        }

                        // Send the carriage return that acts as a file termination
                        st.Write(crlfbytes, 0, crlfbytes.Length);
                    }
                }

                // Send a transfer request data and end character for the last boundary
                st.Write(boundarybytes, 0, boundarybytes.Length);

                // Get WebResponse
                Stream responseStream = webRequest.GetResponse().GetResponseStream();
                // The response is decoded as UTF-8 and returned without Regex.Unescape, unlike the
                // helpers used after login.
                StreamReader streamReader = new StreamReader(responseStream, encoding);

                result = streamReader.ReadToEnd();

                streamReader.Close();
                responseStream.Close();

                Console.WriteLine(result);

                return result;
            }


        }



    }
}
