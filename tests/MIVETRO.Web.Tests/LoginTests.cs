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
            using (TestServer server = new TestServer(c =>
                TestServer.Reply(c, "<echo>" + TestServer.ReadBody(c) + "</echo>", c.Request.ContentType)))
            {
                byte[] reply = HttpWebHelper.SendRequest(Encoding.UTF8.GetBytes("<ping/>"), server.Url);

                Assert.Equal("<echo><ping/></echo>", Encoding.UTF8.GetString(reply));
            }
        }

        [Fact]
        public void GetLogInSuccessCookies_ByPost_ReturnsTheCookieSet()
        {
            using (TestServer server = new TestServer(c =>
            {
                if (TestServer.ReadBody(c) == "user=ann&pwd=secret")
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
                else
                {
                    Cookie sid = c.Request.Cookies["sid"];
                    TestServer.Reply(c, "页面 " + (sid == null ? "anonymous" : sid.Value));
                }
            }))
            {
                Dictionary<string, string> cookies;
                CookieContainer cc = HttpLogin.GetCookieLogin(server.Url + "login", "user=ann&pwd=x", null, out cookies);

                Assert.Equal("s42", cookies["sid"]);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("页面 s42", HttpLogin.DownWebContent(cc, server.Url + "page"));
                }
            }
        }
    }
}
