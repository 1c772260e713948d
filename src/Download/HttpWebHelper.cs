/*
 * Builds browser-like HTTP requests, sends them with form or query parameters and cookies, and
 * turns responses into decoded text, raw bytes or cookie collections. The generic
 * CreateHttpWebRequest<T, U> sets headers and attaches cookies according to its type argument U.
 * GetWebResponse<T> then turns the parameters into a url-encoded string, writes them as the body
 * for POST, and returns the response. Text decoding takes its charset from a content type, from
 * the bytes themselves, or from the response's character set. The class keeps no state between
 * calls.
 */
namespace MIVETRO.Web.Download
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Net.Cache;
    using System.Reflection;
    using System.Text;
    using System.Web;

    public static class HttpWebHelper
    {
        /// <summary>
        /// Reads the non-public InnerCollection property of WebHeaderCollection by reflection. It
        /// then writes the value straight into that underlying NameValueCollection instead of going
        /// through the header collection's own methods. If the property is not found, nothing is
        /// set and no error is raised.
        /// </summary>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            PropertyInfo propertyInfo = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.NonPublic | BindingFlags.Instance);
            if (propertyInfo != null)
            {
                object obj = propertyInfo.GetValue(header, null);
                (obj as NameValueCollection)[name] = value;
            }
        }

        /// <summary>
        /// Takes the charset from a case-insensitive charset= marker in the content type, keeping
        /// everything after the marker; "text/html; charset=utf-8" gives "utf-8". Only if that
        /// yields nothing are the bytes read as ASCII and searched for the same marker, so data
        /// must not be null in that case. No charset, or a name the platform does not know, returns
        /// Encoding.Default.
        /// </summary>
        public static Encoding GetEncoding(string contentType, byte[] data)
        {
            string charset = null;
            if (!string.IsNullOrEmpty(contentType))
            {
                int index = contentType.ToLower().IndexOf("charset=");
                if (index != -1)
                {
                    charset = contentType.Substring(index + 8);
                }
            }
            if (string.IsNullOrEmpty(charset))
            {
                string text = Encoding.ASCII.GetString(data);
                if (text != null)
                {
                    int index = text.ToLower().IndexOf("charset=");
                    if (index != -1)
                    {
                        // Ends at the first quote after the marker's first character, so a quote
                        // opening the value is passed over. The quotes are included in the
                        // substring and then trimmed off. For content="text/html; charset=gb2312"
                        // and for charset="gb2312" this gives "gb2312".
                        int i = text.IndexOfAny(new char[] { '\'', '"' }, Math.Min(index + 9, text.Length));
                        if (i != -1)
                        {
                            int j = index + 8;
                            charset = text.Substring(j, i - j + 1);
                            char[] charArray = new char[] { '>', '"', '\'' };
                            charset = charset.Trim(charArray);
                        }
                    }
                }
            }
            Encoding defaultEncoding = Encoding.Default;
            if (charset != null)
            {
                // An unknown charset name makes Encoding.GetEncoding throw; swallowing it leaves
                // Encoding.Default as the result.
                try
                {
                    defaultEncoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                }
            }
            return defaultEncoding;
        }

        /// <summary>
        /// Matches a response character set name case-insensitively. gbk maps to code page 936, and
        /// null, empty or any unlisted name falls back to gb2312.
        /// </summary>
        internal static Encoding GetEncoding(string characterSet)
        {
            switch ((characterSet ?? string.Empty).ToLower())
            {
                case "utf-8":
                    return Encoding.GetEncoding("utf-8");
                case "gb2312":
                    return Encoding.GetEncoding("gb2312");
                case "iso-8859-1":
                    return Encoding.GetEncoding("iso-8859-1");
                case "gbk":
                    return Encoding.GetEncoding(936);
                case "big5-hkscs":
                    return Encoding.GetEncoding("big5-hkscs");
                default:
                    return Encoding.GetEncoding("gb2312");
            }
        }

        /// <summary>
        /// Encoding.Default, compared by reference, means "not chosen" and triggers detection from
        /// the content type and the bytes; any other encoding is used as given.
        /// </summary>
        private static string GetString(byte[] data, Encoding encoding, string contentType)
        {
            Encoding realEncoding = encoding;
            if (realEncoding == Encoding.Default)
            {
                realEncoding = GetEncoding(contentType, data);
            }
            return GetString(data, realEncoding);
        }

        /// <summary>
        /// This StreamReader constructor still detects a byte order mark, which then overrides the
        /// encoding passed in.
        /// </summary>
        public static string GetString(byte[] data, Encoding encoding)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (StreamReader sr = new StreamReader(ms, encoding))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the whole body as text, wrapping the stream in a gzip or deflate decompressor when
        /// Content-Encoding is exactly one of those lowercase values. A null encoding is replaced
        /// by mapping the response's character set through GetEncoding(string). Any failure is
        /// rethrown as a plain Exception carrying code 966 and the inner message only.
        /// </summary>
        internal static string GetContent(HttpWebResponse hres, Encoding encoding)
        {
            string content;
            try
            {
                Stream stream;
                switch (hres.ContentEncoding)
                {
                    case "gzip":
                        stream = new GZipStream(hres.GetResponseStream(), CompressionMode.Decompress);
                        break;

                    case "deflate":
                        stream = new DeflateStream(hres.GetResponseStream(), CompressionMode.Decompress);
                        break;

                    default:
                        stream = hres.GetResponseStream();
                        break;
                }
                if (encoding == null)
                {
                    encoding = GetEncoding(hres.CharacterSet);
                }
                using (StreamReader sr = new StreamReader(stream, encoding))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(" 错误标识码:{0}. ToolPUB.DownloadHelper.GetContent：{1}.", 966, e.Message));
            }
            return content;
        }

        /// <summary>
        /// Url-encodes each key and value and joins the pairs with '&amp;' in the dictionary's
        /// enumeration order; for a = "1 2" and b = "x" it gives "a=1+2&amp;b=x". A null or empty
        /// dictionary gives an empty string. Failures are rethrown with code 960 and the parameter
        /// count, 0 for a null dictionary.
        /// </summary>
        private static string GetRequestPars(Dictionary<string, string> pars)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                if (pars != null)
                {
                    foreach (KeyValuePair<string, string> p in pars)
                    {
                        sb.AppendFormat("{0}={1}&", HttpUtility.UrlEncode(p.Key), HttpUtility.UrlEncode(p.Value));
                    }
                    if (sb.Length > 0)
                    {
                        sb = new StringBuilder(sb.ToString(0, sb.Length - 1));
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(" 错误标识码:{0}. 请求url的相应参数处理失败 {1}. 参数个数：{2}", 960, ex.Message, pars == null ? 0 : pars.Count));
            }
        }

        private static string GetMethodName(REQMethod method)
        {
            if (method == REQMethod.Get)
            {
                return "GET";
            }
            if (method == REQMethod.Post)
            {
                return "POST";
            }
            return "GET";
        }

        /// <summary>
        /// Sets a 60 second timeout and browser-like headers. For GET, parameters are added to the
        /// URL as "?" plus the text only when T is exactly string and the text is non-empty. A
        /// dictionary given for a GET is not added here.
        /// </summary>
        private static HttpWebRequest CreateHttpWebRequest<T>(REQMethod method, string url, T pars, string host, string referer)
        {
            if (method == REQMethod.Get && pars != null && typeof(T) == typeof(string) && !string.IsNullOrEmpty(pars.ToString()))
            {
                url = url + "?" + pars.ToString();
            }

            HttpWebRequest hreq = WebRequest.Create(url) as HttpWebRequest;
            hreq.Method = GetMethodName(method);
            hreq.Timeout = 60000;//1min
            hreq.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            // AutomaticDecompression is not set here, so compressed bodies arrive as sent, and
            // GetContent unpacks them by their Content-Encoding value.
            hreq.Headers.Add("Accept-Encoding:gzip,deflate");
            hreq.Headers.Add("Accept-Language:zh-cn,zh;q=0.8,en-us;q=0.5,en;q=0.3");
            hreq.ContentType = "*/*";
            // Host changes only the header sent; the connection still goes to the URL's host.
            if (!string.IsNullOrEmpty(host))
                hreq.Host = host;
            if (!string.IsNullOrEmpty(referer))
                hreq.Referer = referer;
            hreq.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.2; zh-CN; rv:1.9.0.10) Gecko/2009042316 Firefox/3.0.10";
            return hreq;
        }

        public static HttpWebRequest CreateHttpWebRequest(string url)
        {
            return CreateHttpWebRequest(url, null, "get");
        }

        /// <summary>
        /// Simpler than the generic builder: it keeps the default timeout, sends no compression
        /// header, uses a fixed Referer and passes the method string as given. A fresh
        /// CookieContainer is always attached, so response cookies are captured even when none are
        /// sent.
        /// </summary>
        public static HttpWebRequest CreateHttpWebRequest(string url, CookieCollection cookies, string method)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.2; zh-CN; rv:1.9.0.10) Gecko/2009042316 Firefox/3.0.10";
            request.Accept = "*/*";
            request.ContentType = "*/*";
            request.Referer = "http://www.java.com.cn";
            request.Method = method;
            request.CookieContainer = new CookieContainer();
            if (cookies != null)
            {
                request.CookieContainer.Add(cookies);
            }
            return request;
        }

        /// <summary>
        /// Always installs a new container, dropping any cookies already held for this request.
        /// Each cookie needs a domain for the container to accept it, which is why
        /// GetCookieFromString fills in a default domain.
        /// </summary>
        private static void AddCookies(ref HttpWebRequest hreq, CookieCollection cookies)
        {
            hreq.CookieContainer = new CookieContainer();
            if (cookies != null)
            {
                hreq.CookieContainer.Add(cookies);
            }
        }

        /// <summary>
        /// Shares the caller's container, so cookies set by the response land in it and reach later
        /// requests that use it.
        /// </summary>
        private static void AddCookies(ref HttpWebRequest hreq, CookieContainer ccs)
        {
            hreq.CookieContainer = ccs;
        }

        /// <summary>
        /// Sets a raw header such as "a=1; b=2", replacing any earlier Cookie header; null or empty
        /// strings leave it unset.
        /// </summary>
        private static void AddCookies(ref HttpWebRequest hreq, string _cookie)
        {
            if (!string.IsNullOrEmpty(_cookie))
            {
                hreq.Headers.Set("Cookie", _cookie);
            }
        }

        /// <summary>
        /// Dispatches on the type argument U, not on the runtime type of cookies. Only
        /// CookieCollection, CookieContainer and string attach anything, so with U as object, as
        /// GetLogInSuccessCookies uses it, nothing is added.
        /// </summary>
        internal static HttpWebRequest CreateHttpWebRequest<T, U>(REQMethod method, string url, T pars, U cookies, string host, string referer)
        {
            HttpWebRequest hreq = CreateHttpWebRequest<T>(method, url, pars, host, referer);
            if (cookies != null)
            {
                if (typeof(U) == typeof(CookieCollection))
                {
                    AddCookies(ref hreq, cookies as CookieCollection);
                }
                else if (typeof(U) == typeof(CookieContainer))
                {
                    AddCookies(ref hreq, cookies as CookieContainer);
                }
                else if (typeof(U) == typeof(string))
                {
                    AddCookies(ref hreq, cookies as string);
                }
            }
            return hreq;
        }

        /// <summary>
        /// Chooses by the type argument T. A Dictionary&lt;string, string&gt; is url-encoded, a
        /// string is sent as it is (null becomes empty through Convert.ToString), and object sends
        /// no parameters. Any other T returns null without sending the request.
        /// </summary>
        internal static HttpWebResponse GetWebResponse<T>(HttpWebRequest request, T pars)
        {
            if (typeof(T) == typeof(Dictionary<string, string>))
            {
                return GetWebResponse(request, GetRequestPars(pars as Dictionary<string, string>));
            }
            else if (typeof(T) == typeof(string))
            {
                return GetWebResponse(request, Convert.ToString(pars));
            }
            else if (typeof(T) == typeof(object))
            {
                return GetWebResponse(request, string.Empty);
            }
            return null;
        }

        /// <summary>
        /// ser records the step reached and is appended to code 961 in the error message: "B" while
        /// writing the body, "C" while waiting for the response, with "W" or "G" added by the inner
        /// handlers. A 404 carrying a response is the only failure turned into a null return; every
        /// other failure is rethrown wrapped with the URL.
        /// </summary>
        private static HttpWebResponse GetWebResponse(HttpWebRequest request, string pars)
        {
            string ser = "A";
            try
            {
                request.ContentType = "application/x-www-form-urlencoded";
                // A POST with an empty parameter string sends no body. Encoding.ASCII turns any
                // non-ASCII character into '?', while output from GetRequestPars is already pure
                // ASCII.
                if (request.Method.ToLower() == "post" && pars.Length > 0)
                {
                    ser = "B";
                    byte[] data = Encoding.ASCII.GetBytes(pars);
                    request.ContentLength = data.Length;
                    Stream stream = request.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                try
                {
                    ser = "C";
                    WebResponse response = request.GetResponse();
                    ser = "D";
                    if (response == null)
                    {
                        ser = "E";
                        throw new WebException("request 请求失败，返回NULL.");
                    }
                    ser += "F";
                    return response as HttpWebResponse;
                }
                catch (NullReferenceException ex)
                {
                    ser += "G";
                    throw ex;
                }
                catch (WebException ex)
                {
                    ser += "W";
                    HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                    if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        // Closing the error response frees its connection before null is returned.
                        errorResponse.Close();
                        return null;
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception e)
            {
                // The outer catch also wraps exceptions rethrown above, so a 500 response surfaces
                // as one Exception whose message carries 961-CW, the URL and the inner message.
                throw new Exception(string.Format(" 错误标识码:{0}-{3}. 从路径{1}下载网页内容失败:{2}.", 961, request.RequestUri.ToString(), e.Message, ser));
            }
        }

        public static HttpWebResponse GetWebResponse(HttpWebRequest request, Dictionary<string, string> pars)
        {
            return GetWebResponse(request, GetRequestPars(pars));
        }

        /// <summary>
        /// Splits a Cookie-style header such as "a=1; b=2" at ';' and trims each part. Each part
        /// becomes one cookie, with defaultDomain used where the part names no domain. A null
        /// header leaves cookieCol null rather than empty, and parts that yield no name are
        /// skipped.
        /// </summary>
        public static void AddCookieWithCookieHead(out CookieCollection cookieCol, string cookieHead, string defaultDomain)
        {
            cookieCol = null;
            if (cookieHead == null)
            {
                return;
            }
            cookieCol = new CookieCollection();
            string[] cookiesByHead = cookieHead.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < cookiesByHead.Length; i++)
            {
                Cookie c = GetCookieFromString(cookiesByHead[i].Trim(), defaultDomain);
                if (c != null)
                {
                    cookieCol.Add(c);
                }
            }
        }

        /// <summary>
        /// A part that has a comma after its first character and more than one '=' is split at
        /// commas; otherwise it is kept whole. For "path=/,sid=ab" the '=' signs sit at 4 and 9, so
        /// it splits, "path=/" is dropped and sid=ab remains. A key repeated within one part makes
        /// Hashtable.Add throw.
        /// </summary>
        private static Cookie GetCookieFromString(string cookieString, string defaultDomain)
        {
            string[] sArray;
            if (cookieString.IndexOf(',') > 0 && cookieString.IndexOf('=') != cookieString.LastIndexOf('='))
            {
                sArray = cookieString.Split(new char[] { ',' });
            }
            else
            {
                sArray = new string[] { cookieString };
            }
            Hashtable ht = new Hashtable();
            for (int i = 0; i < sArray.Length; i++)
            {
                string sItem = sArray[i].Trim();
                if (sItem.ToLower() == "path=/")
                {
                    continue;
                }
                // idx > 0 ignores pieces with no '=' or a leading '='. Only the first '=' splits,
                // so "t=a=b" gives key t and value "a=b".
                int idx = sItem.IndexOf("=");
                if (idx > 0)
                {
                    ht.Add(sItem.Substring(0, idx), sItem.Substring(idx + 1));
                }
            }
            Cookie c = new Cookie();
            // Every key is applied, so a path, expires or domain key does not hide the name/value
            // pair beside it. Hashtable order does not follow the input, so of two pairs the last
            // enumerated one wins.
            foreach (object ok in ht.Keys)
            {
                // The path, expires and domain keys are matched case-sensitively, so "Path" or
                // "Domain" would be taken as the cookie's name.
                if (ok.ToString() == "path")
                {
                    c.Path = ht[ok].ToString();
                }
                else if (ok.ToString() == "expires")
                {
                    continue;
                }
                else if (ok.ToString() == "domain")
                {
                    c.Domain = ht[ok].ToString();
                }
                else
                {
                    string str = ok.ToString();
                    // For an unsplit part such as "HttpOnly, sid=ab" the key is "HttpOnly, sid".
                    // It starts with httponly and is longer than 9 characters, so dropping those 9
                    // and trimming leaves "sid".
                    if (str.IndexOf(",") > 0 && str.Trim().ToLower().IndexOf("httponly") == 0)
                    {
                        if (str.Trim().Length > 9)
                        {
                            str = str.Trim().Substring(9).Trim();
                        }
                        else
                        {
                            str = string.Empty;
                        }
                    }
                    c.Name = str;
                    // Commas are escaped as %2C so the value carries no bare comma, which cookie
                    // values may not contain unquoted.
                    c.Value = ht[ok].ToString().Replace(",", "%2C");
                }
            }
            if (c.Name == "")
            {
                return null;
            }
            // Removes the nine characters of a leading "httponly " from a name that still begins
            // with them.
            if (c.Name.Trim().ToLower().IndexOf("httponly ") == 0)
            {
                c.Name = c.Name.Trim().Substring(9).Trim();
            }
            if (c.Domain == "")
            {
                c.Domain = defaultDomain;
            }
            return c;
        }

        /// <summary>
        /// Escapes only '/', ',' and '+'; "a/b,c+d" becomes "a%2Fb%2Cc%2Bd". Every other character,
        /// including '%', is left unchanged.
        /// </summary>
        public static string Formate(string parameters)
        {
            parameters = parameters.Replace("/", "%2F");
            parameters = parameters.Replace(",", "%2C");
            return parameters.Replace("+", "%2B");
        }

        /// <summary>
        /// Sends the login keys once and returns the cookies the response set. Pairs are joined as
        /// key=value&amp; with no url-encoding, so keys and values must already be encoded. A
        /// method of "get" (any case) puts them in the query, while "post" writes them as a form
        /// body.
        /// </summary>
        public static CookieCollection GetLogInSuccessCookies(string loginUrl, string method, Dictionary<string, string> loginKeys)
        {
            CookieCollection requireCookies = null;
            HttpWebRequest login_request = null;
            StringBuilder sb = new StringBuilder();

            if (loginKeys != null)
            {
                foreach (KeyValuePair<string, string> kvp in loginKeys)
                {
                    sb.AppendFormat("{0}={1}&", kvp.Key, kvp.Value);
                }
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }
            }

            if (method.ToLower() == "get")
            {
                login_request = HttpWebHelper.CreateHttpWebRequest<object, object>(REQMethod.Get, loginUrl + "?" + sb.ToString(), null, null, null, null);
                login_request.AllowAutoRedirect = true;
            }
            if (method.ToLower() == "post")
            {
                login_request = HttpWebHelper.CreateHttpWebRequest<object, object>(REQMethod.Post, loginUrl, null, null, null, null);
                login_request.AllowAutoRedirect = true;
                login_request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.ASCII.GetBytes(sb.ToString());
                login_request.ContentLength = data.Length;
                Stream stream = login_request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            // Without a container the framework parses no Set-Cookie into Cookies.
            login_request.CookieContainer = new CookieContainer();
            // Errors from GetResponse, HTTP error statuses included, are not caught here and reach
            // the caller.
            HttpWebResponse login_response = login_request.GetResponse() as HttpWebResponse;
            requireCookies = login_response.Cookies;
            login_response.Close();

            return requireCookies;
        }

        /// <summary>
        /// 模拟登陆
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <returns>Set-Cookies cookies</returns>
        public static CookieContainer GetCookieLogin_test(string sourceUrl)
        {
            // Failing to create the request or to get a response, including an HTTP error status,
            // returns null instead of throwing.
            CookieContainer cookieLogin = new CookieContainer();
            HttpWebRequest cpReq;
            try
            {
                cpReq = (HttpWebRequest)HttpWebRequest.Create(sourceUrl);
            }
            catch
            {
                return null;
            }
            cpReq.Method = "GET";
            cpReq.ContentType = "application/x-www-form-urlencoded";
            cpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
            cpReq.CookieContainer = cookieLogin;
            HttpWebResponse crsp;
            try
            {
                crsp = (HttpWebResponse)cpReq.GetResponse();
            }
            catch
            {
                return null;
            }
            cookieLogin.Add(crsp.Cookies);
            crsp.Close();
            return cookieLogin;
        }

        /// <summary>
        /// Fetches the URL with a 10 second timeout and returns the raw Set-Cookie header, or null
        /// when there is none. The body is read and decoded but not returned.
        /// </summary>
        internal static string GetCookie_test(string url)
        {
            string strUrl = string.Format(url);
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(strUrl);
            req.Method = "GET";
            req.Headers.Set("Accept-Language", "zh-cn");
            req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 10000;
            req.AllowAutoRedirect = true;

            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            Stream st = res.GetResponseStream();

            Encoding encode;
            // Unlike GetEncoding(string), only utf-8 is told apart from the gb2312 fallback.
            switch (res.CharacterSet.ToLower())
            {
                case "utf-8":
                    encode = Encoding.GetEncoding("utf-8");
                    break;
                case "gb2312":
                    encode = Encoding.GetEncoding("gb2312");
                    break;
                default:
                    encode = Encoding.GetEncoding("gb2312");
                    break;
            }

            StreamReader sr = new StreamReader(st, encode);
            string result = sr.ReadToEnd();
            // Several Set-Cookie headers come back joined by commas in this one string.
            // AddCookieWithCookieHead can take that apart: "s=1; path=/, b=2" yields cookies s and
            // b.
            string cookieHeader = res.Headers["Set-Cookie"];
            sr.Close();
            res.Close();

            return cookieHeader;
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="data">请求包</param>
        /// <param name="urlStr">请求URL</param>
        public static byte[] SendRequest(byte[] data, string urlStr)
        {
            // POSTs the bytes as text/xml with a 2 second timeout and no caching, and returns the
            // whole response body. A failure in writing, in reading, or on null data is logged and
            // returns null. Expect100Continue is turned off on the service point, which is shared
            // by requests to the same host, so the body goes out without waiting for an interim
            // 100 reply.
            try
            {
                Stream reqStrm = null;
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(urlStr);
                req.Method = "POST";
                req.ContentType = "text/xml";
                req.Accept = "*/*";
                req.Timeout = 2000;
                req.UserAgent = "Mozilla-Firefox-Spider(Wenanry)";
                req.ContentLength = data.Length;
                req.ServicePoint.Expect100Continue = false;
                req.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                try
                {
                    //发送请求
                    reqStrm = req.GetRequestStream();
                    reqStrm.Write(data, 0, data.Length);
                    reqStrm.Close();
                }
                catch (System.Net.WebException ex2)
                {
                    MIVETRO.Log.LogHelper.WriteLog(MIVETRO.Log.LogType.Crawler, null, ex2.Message, false, true, false);
                    if (reqStrm != null) reqStrm.Close();
                    reqStrm = null;
                    req = null;
                    return null;
                }
                catch (Exception ex)
                {
                    MIVETRO.Log.LogHelper.WriteLog(MIVETRO.Log.LogType.Crawler, null, ex.Message, false, true, false);
                    if (reqStrm != null) reqStrm.Close();
                    req = null;
                    return null;
                }
                // The body is copied in 256-byte chunks until Read returns 0.
                byte[] buff = new byte[256];

                Stream response = null;
                try
                {
                    response = req.GetResponse().GetResponseStream();
                    MemoryStream ms = new MemoryStream();
                    int count = response.Read(buff, 0, buff.Length);
                    while (count > 0)
                    {
                        ms.Write(buff, 0, count);
                        count = response.Read(buff, 0, buff.Length);
                    }
                    response.Close();
                    return ms.ToArray();
                }
                catch (Exception ex)
                {
                    MIVETRO.Log.LogHelper.WriteLog(MIVETRO.Log.LogType.Crawler, null, ex.Message, false, true, false);
                    if (response != null) response.Close();
                    req = null;
                    return null;
                }
            }
            catch (Exception ex)
            {
                MIVETRO.Log.LogHelper.WriteLog(MIVETRO.Log.LogType.Crawler, null, ex.Message, false, true, false);
            }
            return null;
        }

        public static string GetString(string contentType, byte[] data)
        {
            return GetString(contentType, data, Encoding.Default);
        }

        /// <summary>
        /// An encoding other than Encoding.Default is used unchanged; Encoding.Default triggers
        /// detection from the content type and the bytes.
        /// </summary>
        public static string GetString(string contentType, byte[] data, Encoding encoding)
        {
            Encoding realEncoding = encoding;
            if (realEncoding == Encoding.Default)
            {
                realEncoding = GetEncoding(contentType, data);
            }
            return new System.IO.StreamReader(new System.IO.MemoryStream(data), realEncoding).ReadToEnd();
        }

        /// <summary>
        /// Copies the body in 256-byte chunks as received, with no decompression here. It closes
        /// the response stream but not the response object.
        /// </summary>
        public static byte[] GetBytes(HttpWebResponse res)
        {
            MemoryStream ms = new MemoryStream();
            byte[] Buffer = new byte[256];
            Stream st = res.GetResponseStream();
            int count = st.Read(Buffer, 0, Buffer.Length);
            while (count > 0)
            {
                ms.Write(Buffer, 0, count);
                count = st.Read(Buffer, 0, Buffer.Length);
            }
            st.Close();
            return ms.ToArray();
        }
    }
}
