/*
 * Fetches web pages as strings and saves remote files to disk over HTTP. The page methods all end
 * in one of two DownloadString cores, which send a request built by HttpWebHelper and decode the
 * response through its helpers; the generic core also fills responseCookies from the Set-Cookie
 * header. The retrying variants clamp the attempt count to 1–10 and keep a caller-owned timestamp,
 * so consecutive downloads stay at least interval milliseconds apart. PageHasChanged sends a
 * conditional GET with If-Modified-Since. The file methods either buffer the whole body before
 * writing it or hand the job to WebClient, which can skip, overwrite or number a name already on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using System.IO;
using System.Threading;

namespace MIVETRO.Web.Download
{
    /// <summary>
    /// 文件下载类
    /// </summary>
    public static class DownloadHelper
    {
        /// <summary>
        /// Core of the cookie-aware fetches: gets the response through HttpWebHelper, reads the
        /// Set-Cookie header into responseCookies, then decodes the body with encoding. A null
        /// response yields null rather than an exception, and the retrying caller returns that null
        /// at once without another attempt.
        /// </summary>
        internal static string DownloadString<T>(HttpWebRequest request, Encoding encoding, T pars, out CookieCollection responseCookies)
        {
            // Assigned first so the out parameter is set before the early null return.
            responseCookies = null;
            try
            {
                HttpWebResponse response = HttpWebHelper.GetWebResponse<T>(request, pars);//获取响应
                if (response == null)
                {
                    return null;
                }

                // Cookies come from the raw Set-Cookie header, passed together with the host of
                // the request URI.
                HttpWebHelper.AddCookieWithCookieHead(out responseCookies, response.Headers["Set-Cookie"], request.RequestUri.Host);

                return HttpWebHelper.GetContent(response, encoding);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region 下载网页信息 编码GBK
        #region GET方式下载网页信息

        /// <summary>
        /// Builds a request from the method, URL, parameters, cookies, Host and Referer, then
        /// fetches it once with no retry; pars goes both to request creation and to the send step.
        /// </summary>
        public static string DownWebContent<T, U>(REQMethod method, string url, T pars, U cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies)
        {
            return DownloadString(HttpWebHelper.CreateHttpWebRequest(method, url, pars, cookies, host, referer), encoding, pars, out responseCookies);
        }

        internal static string DownWebContent_<T>(string url, T cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies)
        {
            // A GET sends no parameters, so pars is null typed as object to select the generic
            // overload.
            return DownWebContent<object, T>(REQMethod.Get, url, null, cookies, host, referer, encoding, out responseCookies);
        }
        #endregion

        #region POST方式下载网页信息
        internal static string DownWebContentByPost_<T, U>(string url, T pars, U cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies)
        {
            // Same single attempt as DownWebContent, using REQMethod.Post and the caller's pars.
            return DownWebContent<T, U>(REQMethod.Post, url, pars, cookies, host, referer, encoding, out responseCookies);
        }
        #endregion

        #region 下载网页信息，指定下载访问次数，次数默认为1，最多10次
        //需要注意重载的问题
        internal static string DownWebContent_<T, U>(REQMethod method, string url, T pars, U cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies, int times, ref DateTime? preDataTime, int interval)
        {
            // Retrying core: makes up to times attempts, spacing each from the previous download
            // by interval milliseconds, and returns the first body that comes back, or null once
            // every attempt has thrown. responseCookies is cleared first so the out parameter is
            // assigned even when every attempt fails.
            responseCookies = null;
            #region  次数处理
            // Clamps times to 1..10: 0 or -5 becomes 1, 25 becomes 10, 3 stays 3.
            if (times < 1)
            {
                times = 1;
            }
            else if (times > 10)
            {
                times = 10;
            }
            #endregion

            // Example with times 3: attempts one and two throw, each sleeping interval ms and
            // lowering times to 2 then 1; attempt three throws, times reaches 0, the loop breaks
            // and null is returned. A successful attempt returns straight out of the loop.
            while (true)
            {
                try
                {
                    #region 控制下载时间间隔
                    // With a null timestamp no earlier download is known, so the first attempt
                    // goes out without waiting.
                    if (preDataTime != null)
                    {
                        //下载页面时间间隔不得小于指定间隔，如果小于指定间隔，将会使用Thread.Sleep(interval)方式，否则可能引起页面丢失
                        TimeSpan ts = DateTime.Now.Subtract(preDataTime.Value);
                        // Loops re-reading the clock, without sleeping, until at least interval
                        // milliseconds have passed since preDataTime; with interval 500 and a last
                        // download 200 ms ago it loops for about 300 ms.
                        while (ts.TotalMilliseconds < interval)
                        {
                            ts = DateTime.Now.Subtract(preDataTime.Value);
                        }//while
                    }//if
                    // Stamped before the request is sent and written back through ref, so the
                    // caller's variable carries this time into the next attempt or the next call.
                    preDataTime = System.DateTime.Now;
                    #endregion
                    // A sent request cannot be sent again, so each attempt builds its own.
                    //生成HttpPost
                    HttpWebRequest request = HttpWebHelper.CreateHttpWebRequest(method, url, pars, cookies, host, referer);
                    // Whatever the core returns ends the loop, including null for a missing
                    // response.
                    return DownloadString(request, encoding, pars, out responseCookies);
                }
                catch
                {
                    // Because preDataTime was stamped before this attempt, sleeping interval ms
                    // here means the next attempt's wait loop already finds the gap covered.
                    Thread.Sleep(interval);
                }//try-catch
                // Reached only after a failed attempt; success never gets here.
                times--;
                if (times <= 0)
                {
                    break;
                }
            }//while
            // Reached only after all times attempts have thrown.
            return null;
        }

        /// <summary>
        /// 在指定时间间隔内，下载网页，当达到指定次数后以后，会停止下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cookie"></param>
        /// <param name="host"></param>
        /// <param name="referer"></param>
        /// <param name="encoding"></param>
        /// <param name="responseCookies">获取响应cookie信息</param>
        /// <param name="times">下载次数，默认3次</param>
        /// <param name="preDataTime">上一次下载的时间信息</param>
        /// <param name="interval">下载时间间隔,单位为毫秒</param>
        /// <remarks>
        /// <param name="times">由于网站的问题以及网络的问题，如果取不到，系统会反复从网上去下载，直到达到指定的时间</param>
        /// <param name="preDataTime">在一个循环里面，在使用此函数时必须需要在外部使用一个临时变量来保留上一次下载的时间，否则整个函数将一直使用指定的休眠时间,同时时间的变化处理不能在函数内部处理，如果系统还要从网上下载数据将会造成问题</param>
        /// <param name="interval"></param>
        /// </remarks>
        /// <returns></returns>
        internal static string DownWebContent_<T>(string url, T cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies, int times, ref DateTime? preDataTime, int interval)
        {
            // GET form of the retrying core with no parameters; preDataTime is passed by ref so
            // the caller's timestamp keeps advancing across calls in a loop.
            return DownWebContent_<object, T>(REQMethod.Get, url, null, cookies, host, referer, encoding, out responseCookies, times, ref preDataTime, interval);
        }

        /// <summary>
        /// 在指定时间间隔内，下载网页，当达到指定次数后以后，会停止下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="pars"></param>
        /// <param name="cookie"></param>
        /// <param name="host"></param>
        /// <param name="referer"></param>
        /// <param name="encoding"></param>
        /// <param name="responseCookies"></param>
        /// <param name="times"></param>
        /// <param name="preDataTime"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        internal static string DownWebContentByPost_<T, U>(string url, T pars, U cookies, string host, string referer, Encoding encoding, out CookieCollection responseCookies, int times, ref DateTime? preDataTime, int interval)
        {
            // POST form of the retrying core, forwarding pars, the attempt count, the shared
            // timestamp and the interval unchanged.
            return DownWebContent_<T, U>(REQMethod.Post, url, pars, cookies, host, referer, encoding, out responseCookies, times, ref preDataTime, interval);
        }
        #endregion
        #endregion
        #region 判断下载的文件是否发生了变化
        /// <summary>
        /// 判断某个文件是否已经发生了变化，modifiedSince 参数决定了判断的起始时间
        /// </summary>
        /// <param name="url"></param>
        /// <param name="modifiedSince"></param>
        /// <returns></returns>
        public static bool PageHasChanged(string url, DateTime modifiedSince)
        {
            // Stays false for any success status other than 200.
            bool isChanged = false;
            // Created with no parameters, cookies, Host or Referer; the conditional header is set
            // afterwards on the returned request.
            HttpWebRequest req = HttpWebHelper.CreateHttpWebRequest<object,object>(REQMethod.Get, url,  null, null, null, null);

            //将IfModifiedSince属性设置为指定的时间
            req.IfModifiedSince = modifiedSince;

            HttpWebResponse resp = null;
            try
            {
                // HttpWebRequest reports a 304 as a WebException with the response attached, which
                // is why the catch below also checks for it.
                resp = req.GetResponse() as HttpWebResponse ;

                {
                    //如果文件已发生了变化，则返回200
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        isChanged = true;
                    }
                    //如果文件未发生变化则返回 304
                    else if (resp.StatusCode == HttpStatusCode.NotModified)
                    {
                        isChanged = false;
                    }
                    // Closed here on the success path; the 304 path in the catch closes e.Response
                    // itself.
                    resp.Close();
                }
            }
            catch (WebException e)
            {
                
                // No HTTP response means the failure came before any status, such as a
                // name-resolution or connection error, so the exception propagates.
                if (e.Response as HttpWebResponse ==null)
                {
                    throw e;
                }

                // Only 304 becomes an unchanged result; any other error status, such as 404 or
                // 500, is rethrown to the caller.
                if ((e.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotModified)
                {
                    isChanged = false;
                    e.Response.Close();
                }
                else
                {
                    throw e;
                }

            }
            return isChanged;
        }
        #endregion

        #region 下载文件到指定的位置

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="strHref"></param>
        /// <param name="filePath"></param>
        public static void DownLoadFile(string strHref, string filePath)
        {
            // Declared outside try so both catch and finally can abort it.
            HttpWebRequest webReq = null;
            try
            {
                webReq = (HttpWebRequest)WebRequest.Create(strHref);
                // GetResponse must complete within 10 seconds; reading the body is governed
                // separately by ReadWriteTimeout.
                webReq.Timeout = 10000;
                webReq.Method = "GET";

                HttpWebResponse webRep = (HttpWebResponse)webReq.GetResponse();
                // The whole body is buffered in memory and the file written in one step, so
                // filePath is only created or replaced after the full response has been read.
                MemoryStream ms = new MemoryStream();
                byte[] bBuffer = new byte[256];
                using (Stream stream = webRep.GetResponseStream())
                {
                    // Read may return fewer than 256 bytes, so only iLength bytes are copied each
                    // time; 0 marks the end of the stream.
                    int iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    while (iLength > 0)
                    {
                        ms.Write(bBuffer, 0, iLength);
                        iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    }
                }
                byte[] Buffer = ms.ToArray();
                ms.Close();
                ms.Dispose();
                // WriteAllBytes creates the file or overwrites an existing one; the target
                // directory must already exist.
                File.WriteAllBytes(filePath, Buffer);
            }
            catch (Exception ex)
            {
                if (webReq != null)
                {
                    webReq.Abort();
                }
                // Rethrown as a plain Exception carrying only the inner message.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (webReq != null)
                {
                    // Abort in finally releases the connection after both success and failure.
                    webReq.Abort();
                }
            }
        }
        #endregion

        #region 不同需求的下载文件操作

        #region 特殊处理的下载缓存问题

        /// <summary>
        /// 使用缓存方式来下载文件
        /// </summary>
        /// <param name="strHref"></param>
        /// <param name="filePath"></param>
        /// <param name="IsUseCache"></param>
        public static void DownLoadFile(string strHref, string filePath, bool IsUseCache)
        {
            //使用Commom作为默认缓存处理方式
            System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Default );
            // The line above replaces HttpWebRequest.DefaultCachePolicy for the whole application
            // domain, so requests created elsewhere without their own policy are affected too;
            // this request then gets its own policy below, which takes precedence.
            System.Net.Cache.HttpRequestCachePolicy httpRequestCachePolicy = null;
            //如果不使用缓存，则以NoCacheNoStore方式处理
            if (IsUseCache)
            {
                // The Default level lets a cached copy be used when the cache rules allow it.
                httpRequestCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Default);
            }
            else
            {
                httpRequestCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            }
            HttpWebRequest webReq = null;
            try
            {
                webReq = (HttpWebRequest)WebRequest.Create(strHref);
                webReq.CachePolicy = httpRequestCachePolicy;
                webReq.Timeout = 10000;
                webReq.Method = "GET";

                // Same 10-second GetResponse timeout, 256-byte copy loop and single write to
                // filePath as the plain overload.
                HttpWebResponse webRep = (HttpWebResponse)webReq.GetResponse();
                MemoryStream ms = new MemoryStream();
                byte[] bBuffer = new byte[256];
                using (Stream stream = webRep.GetResponseStream())
                {
                    int iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    while (iLength > 0)
                    {
                        ms.Write(bBuffer, 0, iLength);
                        iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    }
                }
                byte[] Buffer = ms.ToArray();
                ms.Close();
                ms.Dispose();
                File.WriteAllBytes(filePath, Buffer);
            }
            catch (Exception ex)
            {
                // Unlike the plain overload, the request is aborted only in finally.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (webReq != null)
                {
                    webReq.Abort();
                }
            }
        }

        #endregion

        #region 附带cookie

        /// <summary>
        /// 下载文件时需附带cookie
        /// </summary>
        /// <param name="strHref"></param>
        /// <param name="filePath"></param>
        /// <param name="cc"></param>
        public static void DownLoadFile(string strHref, string filePath, System.Net.CookieContainer cc)
        {
            HttpWebRequest webReq = null;
            try
            {
                webReq = (HttpWebRequest)WebRequest.Create(strHref);
                // cc supplies cookies for the request and receives cookies the response sets, so a
                // container shared between calls carries them from one download to the next.
                webReq.CookieContainer = cc;
                webReq.Timeout = 10000;
                webReq.Method = "GET";

                HttpWebResponse webRep = (HttpWebResponse)webReq.GetResponse();
                MemoryStream ms = new MemoryStream();
                byte[] bBuffer = new byte[256];
                using (Stream stream = webRep.GetResponseStream())
                {
                    int iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    while (iLength > 0)
                    {
                        ms.Write(bBuffer, 0, iLength);
                        iLength = stream.Read(bBuffer, 0, bBuffer.Length);
                    }
                }
                byte[] Buffer = ms.ToArray();
                ms.Close();
                ms.Dispose();
                File.WriteAllBytes(filePath, Buffer);
            }
            catch (Exception ex)
            {
                // Wrapped as a plain Exception with only the message, as in the other overloads.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (webReq != null)
                {
                    webReq.Abort();
                }
            }
        }

        #endregion

        #endregion
        #region 下载文件
        /// <summary>
        /// 下载文件（支持：自动创建目录，重复文件增加“（n)”后缀）
        /// </summary>
        /// <param name="remoteUrl">远程文件</param>
        /// <param name="localUrl">本地目录</param>
        public static void DownloadFile(string remoteUrl, string localUrl, SameFileNameOption sameFileNameOption)
        {
            // Passes null credentials, so no NetworkCredential is set.
            DownloadFile(remoteUrl, localUrl, sameFileNameOption, null, null);
        }
        /// <summary>
        ///  下载文件（支持：自动创建目录，重复文件增加“（n)”后缀）
        /// </summary>
        /// <param name="remoteUrl">远程文件</param>
        /// <param name="localUrl">本地目录</param>
        public static void DownloadFile(string remoteUrl, string localUrl, SameFileNameOption sameFileNameOption, string userId, string pwd)
        {
            // Size comparison is switched off, so an existing file counts as present whatever its
            // size.
            DownloadFile(remoteUrl, localUrl, false, null, sameFileNameOption, userId, pwd);
        }
        /// <summary>
        /// 下载文件（支持：自动创建目录，重复文件增加“（n)”后缀）
        /// </summary>
        /// <param name="remoteUrl">远程文件</param>
        /// <param name="localUrl">本地目录</param>
        public static void DownloadFile(string remoteUrl, string localUrl, bool compareFileSize, CompareFileSize compareFileSizeHandler, SameFileNameOption sameFileNameOption, string userId, string pwd)
        {
            // The download goes to localUrl unless the AutoReName option picks a numbered name.
            string newDestPath = localUrl;
            // Each call has its own WebClient, so concurrent calls keep their own credentials.
            WebClient webClient = new WebClient();
            //基本验证
            // Credentials are used only when both the user and the password are non-empty.
            if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(pwd))
            {
                webClient.Credentials = new NetworkCredential(userId, pwd);
            }

            //目标文件是否存在
            bool exist = File.Exists(localUrl);

            // The handler runs only when the file exists and comparison is switched on, and its
            // result replaces exist: returning false makes the existing file count as absent, so
            // the download goes straight to localUrl with no renaming.
            if (exist && compareFileSize && compareFileSizeHandler != null)
            {
                exist = compareFileSizeHandler(remoteUrl, localUrl);//比较本地和远程的文件大小
            }
            // Leave keeps the existing file and makes no request at all.
            if (exist && sameFileNameOption == SameFileNameOption.Leave)
            {
                return;
            }
            // Any option other than Leave and AutoReName, or a file treated as absent, downloads
            // to localUrl itself.
            if (exist && sameFileNameOption == SameFileNameOption.AutoReName)
            {
                string downLoadDirectory = System.IO.Path.GetDirectoryName(localUrl);//文件下载目录
                string localfilePrefix = Path.GetFileNameWithoutExtension(localUrl);
                string localfileExtension = Path.GetExtension(localUrl);
                // Counts files matching prefix*extension, including the original, earlier numbered
                // copies and any other name that starts with the prefix. For example, with a.txt
                // alone the count is 1, giving a(1).txt; with a.txt and a(1).txt it is 2, giving
                // a(2).txt. A numbered name that already exists is skipped for the next number.
                int sameFileNum = Directory.GetFiles(downLoadDirectory, localfilePrefix + "*" + localfileExtension, SearchOption.TopDirectoryOnly).Length;
                // sameFileNum > 0 holds whenever localUrl exists, because the original file
                // matches its own pattern.
                while (sameFileNum > 0 && File.Exists(newDestPath))
                {
                    // The directory and numbered name are joined with a backslash.
                    newDestPath = $"{downLoadDirectory}\\{localfilePrefix}({sameFileNum++}){localfileExtension}";//重名文件
                }
            }
            try
            {
                // WebClient.DownloadFile blocks until the file is written and throws on HTTP or
                // I/O errors.
                webClient.DownloadFile(remoteUrl, newDestPath);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Disposed in finally so the WebClient is released even when the download throws.
                webClient.Dispose();
            }
        }

        #endregion


        #region 下载网页字符串

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string DownloadString(string url)
        {
            // Decodes with Encoding.Default, the platform's default encoding.
            return DownloadString(url, Encoding.Default);
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string DownloadString(string url, Encoding encoding)
        {
            // Defaults to the method string "get" with no parameters.
            return DownloadString(url, encoding, "get", null);
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string DownloadString(string url, Encoding encoding, string method, Dictionary<string, string> pars)
        {
            return DownloadString(url, encoding, method, null, pars);
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string DownloadString(string url, Encoding encoding, string method, CookieCollection cookies, Dictionary<string, string> pars)
        {
            // HttpWebHelper creates the request from the URL, optional cookies and the method
            // string; no Host, Referer or retry applies on this path.
            HttpWebRequest request = HttpWebHelper.CreateHttpWebRequest(url, cookies, method);
            return DownloadString(request, encoding, pars);
        }



        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="request"></param>
        /// <param name="encoding"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string DownloadString(HttpWebRequest request, Encoding encoding, Dictionary<string, string> pars)
        {
            // Unlike the generic core, this path collects no response cookies and does not check
            // for a null response before decoding.
            try
            {
                HttpWebResponse response = HttpWebHelper.GetWebResponse(request, pars);//获取响应
                return HttpWebHelper.GetContent(response, encoding);
            }
            catch (Exception e)
            {
                // Any failure, from sending to decoding, is rethrown as a plain Exception whose
                // message holds the request URL and the inner message; the inner exception itself
                // is not attached.
                throw new Exception(string.Format("从路径{0}下载网页内容失败:{1}", request.RequestUri.ToString(), e.Message));
            }
        }

        #endregion
    }
}
