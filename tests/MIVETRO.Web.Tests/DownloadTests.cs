/*
 * Runs the download helpers against a local test server whose handlers echo what each request
 * carried. The tests then compare the reply text field by field. They cover GET and POST with form
 * data and cookies, GBK pages, failures that must name the URL, retries after a server error, gzip
 * and deflate bodies whose charset comes from the response, and conditional requests built on
 * If-Modified-Since.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using MIVETRO.Web.Download;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class DownloadTests
    {
        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        /// <summary>
        /// Answers with what the request carried: method, query, body, cookie, host and referer.
        /// </summary>
        private static void Echo(HttpListenerContext c)
        {
            // Every echoed reply sets tok=9, so the tests can check that response cookies come
            // back through the out parameter or the container.
            c.Response.AppendHeader("Set-Cookie", "tok=9");
            // Fields join with "|" in this fixed order. An absent header or empty query joins as
            // an empty field, so "POST||a=1…" means no query string.
            TestServer.Reply(c, string.Join("|", c.Request.HttpMethod, c.Request.Url.Query, TestServer.ReadBody(c),
                c.Request.Headers["Cookie"], c.Request.Headers["Host"], c.Request.Headers["Referer"]));
        }

        [Fact]
        public void DownloadString_GetsAndPostsPages()
        {
            using (TestServer server = new TestServer(c =>
            {
                // Only /gbk replies with GBK bytes; reading it with the Gbk encoding must give
                // back the same Chinese text.
                if (c.Request.Url.AbsolutePath == "/gbk") TestServer.Reply(c, "中文页面", "text/html", Gbk);
                else Echo(c);
            }))
            {
                // The method is compared without case, so "get" and "GET" both pass.
                Assert.StartsWith("get|", DownTest.GetContent(server.Url), StringComparison.OrdinalIgnoreCase);
                Assert.Equal("中文页面", DownloadHelper.DownloadString(server.Url + "gbk", Gbk));

                CookieCollection cookies = new CookieCollection { new Cookie("sid", "1", "/", "127.0.0.1") };
                string page = DownloadHelper.DownloadString(server.Url, Encoding.UTF8, "POST", cookies,
                    new Dictionary<string, string> { { "a", "1" }, { "b", "x y&z" } });
                // The space in "x y&z" becomes "+" and "&" becomes "%26", so the value cannot
                // split the form into another pair; the cookie field must show sid=1.
                Assert.StartsWith("POST||a=1&b=x+y%26z|sid=1|", page);
                // The overload without cookies must still encode non-ASCII values as lower-case
                // percent-escaped UTF-8 bytes.
                Assert.StartsWith("POST||n=%e4%b8%ad|", DownloadHelper.DownloadString(server.Url, Encoding.UTF8, "POST", new Dictionary<string, string> { { "n", "中" } }));
            }
        }

        [Fact]
        public void DownloadString_Failure_ThrowsWithTheUrl()
        {
            // Declared outside the using block, so the same URL can be requested again after the
            // server is disposed.
            string missing;
            using (TestServer server = new TestServer(c => c.Response.StatusCode = 404))
            {
                missing = server.Url + "missing";
                Exception notFound = Assert.ThrowsAny<Exception>(() => DownloadHelper.DownloadString(missing, Encoding.UTF8));
                Assert.Contains(missing, notFound.Message);
            }
            // Nothing listens any more, so this is a connection failure instead of a 404, and its
            // message too must contain the URL.
            Exception unreachable = Assert.ThrowsAny<Exception>(() => DownloadHelper.DownloadString(missing, Encoding.UTF8));
            Assert.Contains(missing, unreachable.Message);
        }

        [Fact]
        public void DownWebContent_SendsParametersCookiesHostAndReferer()
        {
            // Counts requests to /flaky: the first gets 500 and every later one is echoed, so only
            // a retried call can pass.
            int flaky = 0;
            using (TestServer server = new TestServer(c =>
            {
                if (c.Request.Url.AbsolutePath == "/flaky" && flaky++ == 0) c.Response.StatusCode = 500;
                else Echo(c);
            }))
            {
                string host = new Uri(server.Url).Authority;
                CookieCollection responseCookies;

                // For GET, "q=1" must arrive as the query "?q=1" with an empty body, the cookie
                // string as the Cookie header, and the given host and referer unchanged.
                string get = DownloadHelper.DownWebContent(REQMethod.Get, server.Url, "q=1", "sid=7", host, "http://ref.test/", Encoding.UTF8, out responseCookies);
                Assert.Equal("GET|?q=1||sid=7|" + host + "|http://ref.test/", get);
                Assert.Equal("9", responseCookies["tok"].Value);

                CookieCollection cookies = new CookieCollection { new Cookie("sid", "8", "/", "127.0.0.1") };
                // A null referer sends no Referer header, which shows as the empty last field.
                string post = DownloadHelper.DownWebContent(REQMethod.Post, server.Url, new Dictionary<string, string> { { "k", "a b" } }, cookies, host, null, Encoding.UTF8, out responseCookies);
                Assert.Equal("POST||k=a+b|sid=8|" + host + "|", post);

                CookieContainer container = new CookieContainer();
                container.Add(new Cookie("sid", "c", "/", "127.0.0.1"));
                string kept = DownloadHelper.DownWebContent(REQMethod.Post, server.Url, "x=1", container, host, null, Encoding.UTF8, out responseCookies);
                Assert.Equal("POST||x=1|sid=c|" + host + "|", kept);
                Assert.Equal("9", container.GetCookies(new Uri(server.Url))["tok"].Value);

                DateTime? previous = null;
                // The first attempt gets 500 and the call must still return the echo of a later
                // attempt. The Host field is present even though null was passed, because HTTP/1.1
                // requests always carry Host.
                string retried = DownloadHelper.DownWebContentByPost_(server.Url + "flaky", "r=1", "", null, null, Encoding.UTF8, out responseCookies, 3, ref previous, 0);
                Assert.Equal("POST||r=1||" + host + "|", retried);
            }
        }

        [Theory]
        [InlineData("gzip")]
        [InlineData("deflate")]
        public void DownWebContent_UnpacksBodies_AndTakesTheResponseCharset(string contentEncoding)
        {
            // The handler compresses a GBK body with gzip or deflate and declares both the
            // encoding and charset=gbk in the headers.
            using (TestServer server = new TestServer(c =>
            {
                MemoryStream packed = new MemoryStream();
                using (Stream zip = contentEncoding == "gzip"
                    ? (Stream)new GZipStream(packed, CompressionMode.Compress)
                    : new DeflateStream(packed, CompressionMode.Compress))
                {
                    byte[] body = Gbk.GetBytes("压缩的页面");
                    zip.Write(body, 0, body.Length);
                }
                c.Response.AddHeader("Content-Encoding", contentEncoding);
                c.Response.ContentType = "text/html; charset=gbk";
                // Disposing the compressing stream writes its final block and closes the
                // MemoryStream; ToArray still works on a closed MemoryStream.
                c.Response.OutputStream.Write(packed.ToArray(), 0, packed.ToArray().Length);
            }))
            {
                CookieCollection responseCookies;
                // No encoding is passed, so the text can only come out right if the body is
                // unpacked and the gbk charset is taken from Content-Type.
                Assert.Equal("压缩的页面", DownloadHelper.DownWebContent<object, object>(REQMethod.Get, server.Url, null, null, null, null, null, out responseCookies));
            }
        }

        [Fact]
        public void PageHasChanged_TrueOn200_FalseOn304_RethrowsOtherErrors()
        {
            DateTime lastModified = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            using (TestServer server = new TestServer(c =>
            {
                // /error always answers 500. Other paths answer 304 when If-Modified-Since is not
                // earlier than lastModified, and otherwise keep the default 200.
                if (c.Request.Url.AbsolutePath == "/error") c.Response.StatusCode = 500;
                else if (DateTime.Parse(c.Request.Headers["If-Modified-Since"]).ToUniversalTime() >= lastModified) c.Response.StatusCode = 304;
            }))
            {
                // A date one day before lastModified gets 200, so the page counts as changed.
                Assert.True(DownloadHelper.PageHasChanged(server.Url, lastModified.AddDays(-1)));
                // A date one day after gets 304, so the page counts as unchanged.
                Assert.False(DownloadHelper.PageHasChanged(server.Url, lastModified.AddDays(1)));
                // A 500 is neither 200 nor 304 and must surface as a WebException that still holds
                // the server's response.
                WebException error = Assert.Throws<WebException>(() => DownloadHelper.PageHasChanged(server.Url + "error", lastModified));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)error.Response).StatusCode);
            }
        }
    }
}
