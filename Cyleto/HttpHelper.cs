/*
 * Static helpers that talk to a remote HTTP service: form-encoded POSTs, GETs, an avatar image
 * download and a TLS 1.2 probe. Several network methods branch on
 * AssemblyInfoHelpBase.IsWindowsXP(): when it returns true they run the executable at
 * AssemblyInfoHelpBase.ServiceExEPath with a verb (post, get or phone) plus arguments and return
 * its UTF-8 standard output, otherwise they use HttpWebRequest directly. ToFormUrlEncodedString
 * and CreatePostHttpResponse build the same key=value&key=value body, and Get and GetDateTimestamp
 * reuse CreatePostHttpResponse for GET. ServicePointManager.SecurityProtocol is process-wide:
 * PostFormUrlEncoded sets TLS 1.0–1.2 and IsTls12 narrows it to TLS 1.2, so whichever ran last
 * governs later requests. Many methods catch failures and return an empty, null or fallback value
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;

namespace Cyleto
{
    /// <summary>
    /// Stateless apart from the process-wide ServicePointManager settings; every member is static.
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Sent only by CreatePostHttpResponse; the other request paths leave the user agent unset.
        /// </summary>
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// 将参数转换为 application/x-www-form-urlencoded 格式的字符串。
        /// </summary>
        /// <param name="parameters">参数字典。</param>
        /// <returns>转换后的字符串。</returns>
        public static string ToFormUrlEncodedString(Dictionary<string, string> parameters)
        {
            // Escapes both keys and values, e.g. {"a":"x y","b":"1&2"} becomes "a=x%20y&b=1%262";
            // an empty dictionary yields "", and a null key or value makes Uri.EscapeDataString
            // throw.
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in parameters)
            {
                // The separator goes before every pair except the first, so there is no leading or
                // trailing '&'.
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.AppendFormat("{0}={1}", Uri.EscapeDataString(item.Key), Uri.EscapeDataString(item.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 发送 POST 请求，并以 application/x-www-form-urlencoded 格式发送数据。
        /// </summary>
        /// <param name="url">请求的 URL。</param>
        /// <param name="postData">要发送的数据，应为 application/x-www-form-urlencoded 格式的字符串。</param>
        /// <param name="headers">要添加到请求中的标头集合。</param>
        /// <returns>服务器响应的字符串。</returns>
        public static string PostFormUrlEncoded(string url, string postData, WebHeaderCollection headers = null)
        {
            // A WebException carrying a server response returns that response's body, one without
            // a response is logged and rethrown, and any other exception is logged and yields an
            // empty string.
            try
            {
                // 启用所有TLS协议
                try
                {
                    // Affects every later HttpWebRequest in the process, not just this call.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                catch
                {
                    // Reached only if assigning the combined flags throws; TLS 1.0 is then the
                    // sole protocol.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls; // 禁用SSL 3.0
                }
                // The protocol setting above runs on both branches even though only the
                // HttpWebRequest branch uses it.
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    // Each key=value pair becomes its own command-line argument, e.g. "a=1&b=2"
                    // gives "post <url> a=1 b=2"; headers are not passed to the child process.
                    var argspost = postData.Replace('&', ' ');
                    var arguments = "post " + url + " " + argspost;
                    using (var MyProcess = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = AssemblyInfoHelpBase.ServiceExEPath,
                            Arguments = arguments ?? "",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true,
                            StandardOutputEncoding = Encoding.UTF8
                        }
                    })
                    {
                        // Start throws if the executable is missing; the general catch below then
                        // logs it and returns an empty string.
                        MyProcess.Start();
                        // Standard output is read to the end before waiting, so a child that
                        // writes more than the pipe buffer cannot block while this thread waits
                        // for it to exit.
                        var output = MyProcess.StandardOutput.ReadToEnd();
                        MyProcess.WaitForExit();
                        return output;
                    }


                }
                else
                {
                    // Throws UriFormatException or NotSupportedException for a malformed or
                    // non-HTTP URL, which the general catch turns into an empty string.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // Both timeouts are in milliseconds, so 30 seconds each.
                    request.Timeout = 30000; // 设置超时时间
                    request.ReadWriteTimeout = 30000; // 设置读写超时时间

                    // 将参数转换为 UTF-8 编码的字节
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    // Uses the encoded byte count, not the character count; "é" is one character
                    // but two UTF-8 bytes.
                    request.ContentLength = byteArray.Length;

                    // 设置自定义标头
                    if (headers != null)
                    {
                        // Headers must be added before GetRequestStream, because HttpWebRequest
                        // rejects header changes once the request stream is opened.
                        request.Headers.Add(headers);
                    }

                    // 将 POST 数据写入到请求流中
                    using (Stream dataStream = request.GetRequestStream())
                    {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                    }

                    // 获取响应并读取响应内容
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // GetResponse throws WebException for non-success status codes, so this
                        // branch only sees successful responses.
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }

            }
            catch (WebException webEx)
            {
                // 处理 Web 异常：有错误响应时返回响应内容
                using (HttpWebResponse errorResponse = webEx.Response as HttpWebResponse)
                {
                    // An HTTP error status such as 404 or 500 lands here with a response, and its
                    // body is returned exactly like a success body, so callers cannot tell the two
                    // apart from the string alone.
                    if (errorResponse != null)
                    {
                        using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                // Only connection-level failures without any response reach this log and rethrow.
                LogHelpBase.LogException(webEx, "WebException_log");
                throw;
            }
            catch (Exception ex)
            {
                // 处理一般异常并记录错误
                LogHelpBase.LogException(ex, "error_log");
                // Returns "" rather than null, unlike SendPhonePostRequest.
                return string.Empty;
            }
        }

        /// <summary>
        /// 发送POST请求至指定的URL，带有电话号码和验证码参数。
        /// </summary>
        /// <param name="phone">电话号码。</param>
        /// <param name="code">验证码。</param>
        /// <returns>服务器响应的数据，如果请求失败则返回null。</returns>
        public static string SendPhonePostRequest(string phone, string code)
        {
            // Any exception, including a null response from CreatePostHttpResponse making
            // GetResponseStream throw, ends in a logged null return.
            try
            {
                // 检查是否是Windows XP系统
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    // 构造进程参数
                    var arguments = "phone " + phone + " " + code;
                    // Phone and code are passed as separate arguments without quoting, so a space
                    // inside either would split it further.
                    using (var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = AssemblyInfoHelpBase.ServiceExEPath,
                        Arguments = arguments ?? "",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        StandardOutputEncoding = Encoding.UTF8
                    }))
                    {
                        // Output is returned untrimmed, trailing newline included.
                        string result = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        return result;
                    }
                }

                // The fixed pdfkey value travels as a third form field alongside phone and code.
                IDictionary<string, string> parameters = new Dictionary<string, string>
            {
                    { "phone", phone },
                    { "code", code },
                    { "pdfkey", "lanronor" }
            };
                using HttpWebResponse response = CreatePostHttpResponse("http://www.api-service.example/lanronor_qq/PostIPhone.ashx", parameters, Encoding.UTF8);
                // The reader and stream are not disposed here; disposing the response at the end
                // of the using scope releases the connection.
                Stream stream = response.GetResponseStream();
                return new StreamReader(stream).ReadToEnd();
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
                return null;
            }
        }

        /// <summary>
        /// The caller owns the returned response and must dispose it; null means GetResponse failed
        /// and the error was already shown to the user.
        /// </summary>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters, Encoding charset, string method = "POST")
        {

            HttpWebRequest request = null;
            request = WebRequest.Create(url) as HttpWebRequest;
            // Forces HTTP/1.0 for every request built here, whatever the method.
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = method;
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = DefaultUserAgent;

            //如果需要POST数据 
            if (!(parameters == null || parameters.Count == 0))
            {
                // Builds the same body as ToFormUrlEncodedString, e.g. {"phone":"1","code":"2"}
                // gives "phone=1&code=2".
                StringBuilder buffer = new StringBuilder();
                int i = 0;
                foreach (string key in parameters.Keys)
                {
                    // The counter only decides whether a '&' prefix is needed; dictionary
                    // enumeration order sets the field order.
                    if (i > 0)
                    {
                        buffer.AppendFormat("&{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(parameters[key]));
                    }
                    else
                    {
                        buffer.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(parameters[key]));
                    }
                    i++;
                }
                // The charset governs only the body bytes; ContentLength is left for
                // HttpWebRequest to fill from the written stream.
                byte[] data = charset.GetBytes(buffer.ToString());
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            // Exceptions before this point, such as a bad URL or a body on a GET request,
            // propagate to the caller instead of being shown.
            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;


            }
            catch (Exception e)
            {
                // Any failure, including a WebException for an error status, is shown in a
                // blocking message box and the response stays null.
                MessageBox.Show(e.Message);
            }
            // Null here means the error was already displayed.
            return response;
        }

        /// <summary>
        /// 从给定的URL下载图像文件到本地指定文件夹，并返回文件路径。
        /// </summary>
        /// <param name="imageUrl">图像文件的URL地址。</param>
        /// <param name="openId">下载文件的名称。</param>
        /// <returns>下载的文件路径。</returns>
        public static string DownloadFile(Uri imageUrl, string openId)
        {
            // Any exception, including WebException for 4xx or 5xx statuses, is logged and yields
            // an empty string.
            try
            {
                // 创建图像文件夹
                string fileDirectory = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AssemblyInfoHelpBase.LocalData, "LogoAvatar");
                // Files go under LocalApplicationData\<AssemblyInfoHelpBase.LocalData>\LogoAvatar,
                // one per openId.
                if (!FileHelpBase.DirectoryExists(fileDirectory))
                {
                    FileHelpBase.CreateDirectory(fileDirectory);
                }

                // 创建本地文件的完整路径
                fileDirectory = Path.Combine(fileDirectory, openId + ".png");
                // An existing file is returned without any network request, so a stale avatar is
                // never refreshed here.
                if (FileHelpBase.FileExists(fileDirectory))
                {
                    return fileDirectory;
                }

                // 创建HTTP请求
                var request = (HttpWebRequest)WebRequest.Create(imageUrl);
                request.Method = "GET";

                // FileMode.Create below truncates any partial file at the same path.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // A non-OK status that does not throw, such as a 2xx other than 200, skips the
                    // write and only prints to the console.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        using (FileStream fileStream = new FileStream(fileDirectory, FileMode.Create))
                        {
                            responseStream.CopyTo(fileStream);
                        }

                        Console.WriteLine("图片下载成功！");
                    }
                    else
                    {
                        Console.WriteLine("图片下载失败，状态码：" + response.StatusCode);
                    }
                }
                // Reached for OK and non-OK statuses alike; after a non-OK status nothing was
                // written at this path.
                return fileDirectory;
            }
            catch (Exception ex)
            {
                // 记录异常信息
                LogHelpBase.LogException(ex, "error_log");
                // The empty string is the only failure signal callers receive.
                return string.Empty;
            }
        }

        /// <summary>
        /// 发送GET请求至指定的URL，并返回服务器响应的数据。
        /// </summary>
        /// <param name="url">请求的URL。</param>
        /// <returns>服务器响应的数据，如果请求失败则返回空字符串。</returns>
        public static string Get(string url, WebHeaderCollection headers = null)
        {
            // The headers argument is not forwarded to CreatePostHttpResponse.
            try
            {
                // Passing null parameters keeps CreatePostHttpResponse from opening a request
                // body, which GET does not allow.
                using var response = CreatePostHttpResponse(url, null, Encoding.UTF8, "GET");
                // Null means CreatePostHttpResponse already showed the error in a message box.
                if (response == null)
                    return "";
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch (WebException webEx)
            {
                LogHelpBase.LogException(webEx, "error_log");
                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
                return string.Empty;
            }
        }

        /// <summary>
        /// 发送 GET 请求到服务器
        /// </summary>
        /// <returns></returns>
        public static string Post360SEMOcpc()
        {
            // Stays "" unless a branch finishes, so any failure returns an empty string.
            string result = "";
            try
            {
                var readby = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by");
                var readqh = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC");
                // The ini values are concatenated into the query string without escaping.
                var Url = "http://www.api-service.example/Post360SEM.ashx?key=" + "lanronor" + "&ptype=" + AssemblyInfoHelpBase.Ptype + "&qhclickid=" + readqh + "&by=" + readby;
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    // The literal "null" fills the third argument slot that the post verb uses for
                    // form data.
                    var arguments = "get " + Url + " " + "null";
                    using (var MyProcess = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = AssemblyInfoHelpBase.ServiceExEPath,
                        Arguments = arguments ?? "",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        StandardOutputEncoding = Encoding.UTF8
                    }))
                    {
                        // Read fully before WaitForExit so a large output cannot stall the child.
                        var output = MyProcess.StandardOutput.ReadToEnd();
                        MyProcess.WaitForExit();
                        result = output;
                    }
                }
                else
                {
                    //创建请求
                    WebRequest request = WebRequest.Create(Url);

                    //获取相应数据流
                    var response = request.GetResponse();
                    // The response itself is never disposed here; only the reader is closed.
                    var stream_receive = response.GetResponseStream();


                    //关联一个流读取器，以编码方式为utf-8
                    var streamReader = new StreamReader(stream_receive, Encoding.UTF8);
                    //从字符读取器中读取接口返回的全部文本内容
                    result = streamReader.ReadToEnd();
                    streamReader.Close();
                }
                // The catch below swallows every exception without logging, and the method falls
                // through to return result.
                return result;
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Returns "" when the request fails; the XP branch trims its output while the direct
        /// request returns the body untrimmed.
        /// </summary>
        public static string GetExpireDate(string uid,string ptype)
        {
            string result = "";
            // uid and ptype are appended without escaping.
            var Url = "http://www.api-service.example/newproject/GetExpireDate.ashx?key=" + "YOUR_EXPIRE_KEY" + "&uid=" + uid + "&ptype=" + ptype;
            try
            {
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    var aa = "get " + Url + " " + "null";
                    using (var MyProcess = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = AssemblyInfoHelpBase.ServiceExEPath,
                        Arguments = aa ?? "",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        StandardOutputEncoding = Encoding.UTF8
                    }))
                    {
                        var revicePerson = MyProcess.StandardOutput.ReadToEnd();
                        MyProcess.WaitForExit();
                        // Trimming removes the child's trailing newline so callers get the bare
                        // value.
                        result = revicePerson.Trim();
                    }
                }
                else
                {
                    //获取相应数据流
                    WebRequest request = WebRequest.Create(Url);
                    // A WebException for an error status skips the assignment, leaving result as
                    // "".
                    var response = request.GetResponse();

                    var stream_receive = response.GetResponseStream();
                    //关联一个流读取器，以编码方式为utf-8
                    var streamReader = new StreamReader(stream_receive, Encoding.UTF8);
                    //从字符读取器中读取接口返回的全部文本内容
                    result = streamReader.ReadToEnd();
                    streamReader.Close();

                }


                return result;
            }
            catch
            {

            }
            return result;
        }


        /// <summary>
        /// 检测能否通过 TLS 1.2 建立连接，连接失败返回false
        /// </summary>
        /// <returns></returns>
        public static bool IsTls12()
        {
            // Returns true only when the HTTPS download completes with TLS 1.2 as the sole enabled
            // protocol.
            try
            {
                // 显式请求 TLS 1.2 支持
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The protocol setting above is left in place afterwards, so later requests also
                // use TLS 1.2 only until something resets it.
                using (var httpClient = new WebClient())
                {
                    // 尝试建立连接
                    var response = httpClient.DownloadString("https://www.howsmyssl.com/a/check");

                    Console.WriteLine("TLS 1.2 连接成功");
                    // The downloaded body is ignored; reaching this line is the success signal.
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, network or TLS, reads as no TLS 1.2 support.
                return false;
            }
        }

        /// <summary>
        /// 获取当前的UTC时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetCurrentTime()
        {
            // UTC from the local clock; no network call.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the string from PostFormUrlEncoded, typed as object: the server body, an error
        /// body or "".
        /// </summary>
        public static object GetIsoccupy(string openid, string username, string logintype)
        {

            // A null here, or in any other field, makes Uri.EscapeDataString throw inside
            // ToFormUrlEncodedString, before PostFormUrlEncoded's error handling applies.
            var readby = AssemblyInfoHelpBase.ConfigurationIni.Read_ini("by");

            // Seven fields are sent, including the device code from AssemblyInfoHelpBase and the
            // key.
            Dictionary<string, string> postData = new Dictionary<string, string>()
                    {
                        { "openid",openid },
                        { "code", AssemblyInfoHelpBase.DeviceCode },
                        { "username", username },
                        { "logintype", logintype },
                        { "key", "YOUR_API_KEY" },
                        { "by", readby },
                        { "ptype", AssemblyInfoHelpBase.Ptype }
                    };

            // 将字典转换为 application/x-www-form-urlencoded 格式的字符串
            string postDataString = ToFormUrlEncodedString(postData);

            // 发送 POST 请求
            var ret = PostFormUrlEncoded("http://www.api-service.example/newproject/getisocupy.ashx", postDataString, null);

            // A WebException without a response is rethrown by PostFormUrlEncoded and propagates
            // from here.
            return ret;
        }


        /// <summary>
        /// Returns the server's timestamp when the body parses as a long, otherwise the fixed
        /// constant below.
        /// </summary>
        public static long GetDateTimestamp()
        {

            // 这里是固定值;
            // 返回一个唯一标识
            string datetimestamp = Get("http://www.api-service.example/newproject/getdatetimestamp.ashx?key=YOUR_API_KEY");
            // Fallback used when Get returns "" on failure or a non-numeric body.
            long _datetimestamp = 1753872481120;
            try
            {
                // TryParse rejects surrounding whitespace other than the default allowed, decimals
                // and values beyond the long range, all of which fall back.
                if (!long.TryParse(datetimestamp, out long parsedTimestamp))
                {
                    throw new Exception();
                }
                _datetimestamp = parsedTimestamp;

                // Parsed server value; no range check is applied.
                return _datetimestamp;
            }
            catch (Exception)
            {
                // Reached through the thrown exception above when parsing fails.
                return _datetimestamp;
            }
        }

    }
}
