/*
 * Tests the request and login helpers against local servers. The tests check that raw bytes are
 * sent back and forth, that a failed send returns null and writes to the Crawler log, and that
 * login cookies are collected both as a collection and as a container. They also check that a
 * session cookie carries over to later pages, and how replies are decoded from the header, a meta
 * tag, or not at all.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using MIVETRO.Web.Download;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class LoginTests
    {
        [Fact]
        public void SendRequest_ReturnsTheReplyBytes()
        {
            // Kept after the server is disposed, so the second send goes to an address with no
            // listener.
            string url;
            using (TestServer server = new TestServer(c =>
                TestServer.Reply(c, "<echo>" + TestServer.ReadBody(c) + "</echo>", c.Request.ContentType)))
            {
                url = server.Url;
                byte[] reply = HttpWebHelper.SendRequest(Encoding.UTF8.GetBytes("<ping/>"), url);

                Assert.Equal("<echo><ping/></echo>", Encoding.UTF8.GetString(reply));
            }
            // The path follows LogHelper's layout: the Log folder under the base directory with
            // one file per LogType, here Crawler.
            string log = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "Crawler.log");
            // File.Delete does not throw when the file is absent, and deleting first means only
            // the new entry is checked.
            System.IO.File.Delete(log);
            // With nothing listening, the send must return null and append a line tagged
            // [Crawler].
            Assert.Null(HttpWebHelper.SendRequest(Encoding.UTF8.GetBytes("<ping/>"), url));
            Assert.Contains("[Crawler] ", System.IO.File.ReadAllText(log));
        }

        [Fact]
        public void GetLogInSuccessCookies_ByPost_ReturnsTheCookieSet()
        {
            using (TestServer server = new TestServer(c =>
            {
                // The cookie is set only for a form post whose body is exactly this, so the pair
                // order user then pwd matters.
                if (c.Request.ContentType == "application/x-www-form-urlencoded" && TestServer.ReadBody(c) == "user=ann&pwd=secret")
                {
                    c.Response.AppendHeader("Set-Cookie", "sid=abc123; path=/");
                }
                TestServer.Reply(c, "ok");
            }))
            {
                CookieCollection cookies = HttpWebHelper.GetLogInSuccessCookies(server.Url + "login", "POST",
                    new Dictionary<string, string> { { "user", "ann" }, { "pwd", "secret" } });

                Assert.Equal("abc123", cookies["sid"].Value);
            }
        }

        [Fact]
        public void HttpLogin_KeepsTheSessionAcrossRepeatedPages()
        {
            using (TestServer server = new TestServer(c =>
            {
                if (c.Request.Url.AbsolutePath == "/login")
                {
                    c.Response.AppendHeader("Set-Cookie", "sid=s42; path=/");
                    TestServer.Reply(c, "welcome");
                }
                else if (c.Request.Url.AbsolutePath == "/guest") TestServer.Reply(c, "welcome");
                else
                {
                    Cookie sid = c.Request.Cookies["sid"];
                    TestServer.Reply(c, "页面 " + (sid == null ? "anonymous" : sid.Value));
                }
            }))
            {
                Dictionary<string, string> cookies;
                // Returns the cookie container and also fills a name-to-value dictionary of the
                // cookies the login set.
                CookieContainer cc = HttpLogin.GetCookieLogin(server.Url + "login", "user=ann&pwd=x", null, out cookies);

                Assert.Equal("s42", cookies["sid"]);
                // /guest sets no cookie, so the container is still returned but the dictionary is
                // empty.
                Assert.NotNull(HttpLogin.GetCookieLogin(server.Url + "guest", "user=ann", null, out cookies));
                Assert.Empty(cookies);
                // Every repeated page request must still carry sid=s42 from the same container.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("页面 s42", HttpLogin.DownWebContent(cc, server.Url + "page"));
                }
            }
        }
    

        [Fact]
        public void HttpLogin_LoginAndGetResponse_DecodeAsEachMethodSays()
        {
            Encoding gbk = Encoding.GetEncoding("GBK");
            using (TestServer server = new TestServer(c =>
            {
                string body = TestServer.ReadBody(c);
                Cookie sid = c.Request.Cookies["sid"];
                switch (c.Request.Url.AbsolutePath)
                {
                    case "/login":
                        // The cookie value is the body length, so it shows which login was sent
                        // last; "user=ann" gives 8.
                        c.Response.AppendHeader("Set-Cookie", "sid=" + body.Length + "; path=/");
                        TestServer.Reply(c, "登录 " + body, "text/html", gbk);
                        break;
                    case "/utf8":
                        TestServer.Reply(c, "流量 " + sid.Value + " " + body);
                        break;
                    case "/meta":
                        TestServer.Reply(c, "<meta content=\"text/html; charset=gbk\">流量", "text/html", gbk);
                        break;
                    case "/meta5":
                        TestServer.Reply(c, "<meta charset=\"gbk\">流量", "text/html", gbk);
                        break;
                    case "/error":
                        c.Response.StatusCode = 500;
                        break;
                    default:
                        TestServer.Reply(c, "{}", "application/json");
                        break;
                }
            }))
            {
                // The values are percent-encoded as UTF-8 with the space as "+", while "=" and "&"
                // stay as separators. The GBK reply must decode correctly.
                Assert.Equal("登录 user=%e5%bc%a0+%e4%b8%89&pwd=1", HttpLogin.Login(server.Url + "login", "user=张 三&pwd=1"));

                CookieContainer cc = null;
                // Each login takes the previous container and returns one, so after three rounds
                // sid must be 8.
                for (int i = 0; i < 3; i++)
                {
                    cc = HttpLogin.Login(server.Url + "login", "user=ann", cc);
                }
                Assert.Equal("8", cc.GetCookies(new System.Uri(server.Url))["sid"].Value);

                // The UTF-8 reply must show the sid from the container and the body "q=1" as it
                // was sent.
                Assert.Equal("流量 8 q=1", HttpLogin.GetResponse(server.Url + "utf8", "q=1", cc));
                // /meta names its charset in a meta content attribute and /meta5 in a meta charset
                // attribute; both must decode as GBK.
                Assert.EndsWith(">流量", HttpLogin.GetResponse(server.Url + "meta", "", cc));
                Assert.EndsWith(">流量", HttpLogin.GetResponse(server.Url + "meta5", "", cc));
                // A JSON reply is expected to give an empty string, not "{}".
                Assert.Equal("", HttpLogin.GetResponse(server.Url + "json", "", cc));
                // A 500 reply gives null instead of an exception.
                Assert.Null(HttpLogin.GetResponse(server.Url + "error", "", cc));
            }
        }
    }
}
