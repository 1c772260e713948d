/*
 * Tests the lower-level request helpers. These cover choosing a charset from the Content-Type
 * header or a meta tag, reading a whole response, raw POST requests with headers, cookies and an
 * encoded form, parsing cookie header strings, and collecting the cookies a login sets. Most tests
 * use a local server that replies with what it received.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using MIVETRO.Web.Download;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class HttpWebHelperTests
    {
        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        [Fact]
        public void GetString_DecodesWithTheCharsetFound()
        {
            // The bytes are GBK and declare gb2312 only in the meta tag, so the header decides
            // whenever it names a charset.
            byte[] page = Gbk.GetBytes("<meta content=\"text/html; charset=gb2312\">中文");

            // A charset in the header wins over the meta tag.
            Assert.Equal("utf-8", HttpWebHelper.GetEncoding("text/html; charset=utf-8", page).WebName);
            // With no charset in the header, the meta content attribute is used.
            Assert.Equal("gb2312", HttpWebHelper.GetEncoding("text/html", page).WebName);
            // The short meta charset form is recognised too.
            Assert.Equal("gb2312", HttpWebHelper.GetEncoding(null, Encoding.ASCII.GetBytes("<meta charset=\"gb2312\">")).WebName);
            // With no charset anywhere, the result is the Encoding.Default instance itself.
            Assert.Same(Encoding.Default, HttpWebHelper.GetEncoding(null, Encoding.ASCII.GetBytes("<p>plain</p>")));
            // An unknown charset name also falls back to Encoding.Default and throws nothing.
            Assert.Same(Encoding.Default, HttpWebHelper.GetEncoding("text/html; charset=no-such-set", page));

            Assert.EndsWith(">中文", HttpWebHelper.GetString("text/html", page));
            Assert.EndsWith(">中文", HttpWebHelper.GetString(null, page, Gbk));
            Assert.Equal("中文", HttpWebHelper.GetString(Encoding.UTF8.GetBytes("中文"), Encoding.UTF8));
        }

        [Fact]
        public void GetBytes_ReadsTheWholeResponse()
        {
            // More than 1000 bytes plus multi-byte characters, so a partial read or a split
            // character would change the result.
            string body = new string('x', 1000) + "中文";
            using (TestServer server = new TestServer(c => TestServer.Reply(c, body)))
            {
                HttpWebResponse response = (HttpWebResponse)HttpWebHelper.CreateHttpWebRequest(server.Url).GetResponse();
                Assert.Equal(body, Encoding.UTF8.GetString(HttpWebHelper.GetBytes(response)));
            }
        }

        [Fact]
        public void RawRequests_CarryTheLibraryHeaders_AndTheEncodedForm()
        {
            using (TestServer server = new TestServer(c => TestServer.Reply(c, string.Join("|", c.Request.HttpMethod,
                c.Request.ContentType, c.Request.Headers["X-Token"], c.Request.Headers["Cookie"], TestServer.ReadBody(c)))))
            {
                CookieCollection cookies = new CookieCollection { new Cookie("sid", "5", "/", "127.0.0.1") };
                // The request is built as POST with the cookie attached, and a browser-like
                // User-Agent is already set.
                HttpWebRequest request = HttpWebHelper.CreateHttpWebRequest(server.Url, cookies, "POST");
                HttpWebHelper.SetHeaderValue(request.Headers, "X-Token", "t1");
                Assert.StartsWith("Mozilla/5.0", request.UserAgent);

                // The dictionary must be sent as application/x-www-form-urlencoded, with "/" as
                // "%2f" and the Chinese character as lower-case UTF-8 escapes.
                HttpWebResponse response = HttpWebHelper.GetWebResponse(request, new Dictionary<string, string> { { "name", "a b/c" }, { "n", "中" } });

                Assert.Equal("POST|application/x-www-form-urlencoded|t1|sid=5|name=a+b%2fc&n=%e4%b8%ad", Encoding.UTF8.GetString(HttpWebHelper.GetBytes(response)));
            }
            // Unlike the form encoding above, Formate uses upper-case hex and escapes "/", "," and
            // "+".
            Assert.Equal("a%2Fb%2Cc%2Bd", HttpWebHelper.Formate("a/b,c+d"));
        }

        [Fact]
        public void AddCookieWithCookieHead_ParsesEachPair()
        {
            CookieCollection cookies;
            // path and HttpOnly are attributes and the pair with an empty name is skipped, so only
            // two cookies remain. The comma in "x,y" is stored as "%2C", and each cookie takes the
            // given domain.
            HttpWebHelper.AddCookieWithCookieHead(out cookies, "a=1; b=x,y; path=/; HttpOnly; =skip", "example.test");

            Assert.Equal(2, cookies.Count);
            Assert.Equal("1", cookies["a"].Value);
            Assert.Equal("x%2Cy", cookies["b"].Value);
            Assert.Equal("example.test", cookies["a"].Domain);

            // Several cookies joined by commas must be split, while the comma inside the expires
            // date must not start a new cookie.
            HttpWebHelper.AddCookieWithCookieHead(out cookies, "a=1; path=/x, b=2; expires=Thu, 01-Jan-2027 00:00:00 GMT, c=3; domain=d.test, e=5", "example.test");
            Assert.Equal(new[] { "1", "2", "3", "5" }, new[] { cookies["a"].Value, cookies["b"].Value, cookies["c"].Value, cookies["e"].Value });

            // A null header gives a null collection, not an empty one.
            HttpWebHelper.AddCookieWithCookieHead(out cookies, null, "example.test");
            Assert.Null(cookies);
        }

        [Fact]
        public void CookieLogins_ReturnTheCookiesSet()
        {
            using (TestServer server = new TestServer(c =>
            {
                // The cookie is set only for the exact query "?user=ann", so the GET call must
                // turn the dictionary into that query.
                if (c.Request.Url.Query == "?user=ann") c.Response.AppendHeader("Set-Cookie", "sid=get1; path=/");
                TestServer.Reply(c, "ok");
            }))
            {
                Assert.Equal("get1", HttpWebHelper.GetLogInSuccessCookies(server.Url, "Get", new Dictionary<string, string> { { "user", "ann" } })["sid"].Value);
                // Three repeated logins each get the cookie, so no state left from a previous call
                // may break a later one.
                for (int i = 0; i < 3; i++)
                {
                    CookieContainer cc = HttpWebHelper.GetCookieLogin_test(server.Url + "?user=ann");
                    Assert.Equal("get1", cc.GetCookies(new System.Uri(server.Url))["sid"].Value);
                }
                // An invalid URL gives null instead of an exception.
                Assert.Null(HttpWebHelper.GetCookieLogin_test("not a url"));
            }
        }
    }
}
