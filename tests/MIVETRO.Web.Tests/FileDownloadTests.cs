/*
 * Tests the file download helpers against a local server that routes on the path. /missing gives
 * 404, /private requires Basic credentials, /member requires a sid cookie, /slow pauses, and every
 * other path replies "body of " plus the path. Each test instance gets its own temporary folder,
 * and Dispose stops the server and deletes the folder. The tests check which overload writes the
 * body, that failures leave an existing file unchanged, how an existing file is handled under each
 * SameFileNameOption, and that an authenticated download works while another download is running.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using MIVETRO.Web.Download;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class FileDownloadTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder per instance; xUnit creates one instance per test, so tests never
        /// share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly TestServer server;
        /// <summary>
        /// Lets a test wait until the /slow handler is running, so a second request overlaps it.
        /// </summary>
        private readonly System.Threading.ManualResetEvent slowStarted = new System.Threading.ManualResetEvent(false);

        public FileDownloadTests()
        {
            Directory.CreateDirectory(folder);
            server = new TestServer(c =>
            {
                string path = c.Request.Url.AbsolutePath;
                // After the 500 ms pause, /slow falls through to the chain below and gets the
                // normal reply.
                if (path == "/slow") { slowStarted.Set(); System.Threading.Thread.Sleep(500); }
                if (path == "/missing") c.Response.StatusCode = 404;
                else if (path == "/private" && c.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("ann:pw")))
                {
                    c.Response.StatusCode = 401;
                    c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"files\"");
                }
                else if (path == "/member" && c.Request.Cookies["sid"] == null) c.Response.StatusCode = 403;
                else TestServer.Reply(c, "body of " + path, "text/plain");
            });
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns the path inside the test folder and writes content first only when it is given.
        /// </summary>
        private string Local(string name, string content = null)
        {
            string path = Path.Combine(folder, name);
            if (content != null) File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void DownLoadFile_WritesTheBody_WithEachOverload()
        {
            // The existing "old" content must be replaced by the downloaded body.
            DownloadHelper.DownLoadFile(server.Url + "plain", Local("plain.txt", "old"));
            DownloadHelper.DownLoadFile(server.Url + "cached", Local("cached.txt"), false);
            CookieContainer cc = new CookieContainer();
            cc.Add(new Cookie("sid", "1", "/", "127.0.0.1"));
            DownloadHelper.DownLoadFile(server.Url + "member", Local("member.txt"), cc);

            Assert.Equal("body of /plain", File.ReadAllText(Local("plain.txt")));
            Assert.Equal("body of /cached", File.ReadAllText(Local("cached.txt")));
            Assert.Equal("body of /member", File.ReadAllText(Local("member.txt")));
        }

        [Fact]
        public void DownLoadFile_Failure_ThrowsAndLeavesTheFileUntouched()
        {
            string path = Local("kept.txt", "old");

            // The first call fails with 404 and the second with 403, because the empty container
            // carries no sid; neither may touch the file.
            Assert.ThrowsAny<Exception>(() => DownloadHelper.DownLoadFile(server.Url + "missing", path));
            Assert.ThrowsAny<Exception>(() => DownloadHelper.DownLoadFile(server.Url + "member", path, new CookieContainer()));
            Assert.Equal("old", File.ReadAllText(path));
        }

        [Fact]
        public void DownloadFile_HandlesAnExistingFileAsTheOptionSays()
        {
            string path = Local("a.txt", "old");

            // Leave keeps the existing file and downloads nothing into it.
            DownloadHelper.DownloadFile(server.Url + "new", path, SameFileNameOption.Leave);
            Assert.Equal("old", File.ReadAllText(path));

            // With AutoReName the original stays and bodies go to a(1) and then a(2).
            DownloadHelper.DownloadFile(server.Url + "first", path, SameFileNameOption.AutoReName);
            DownloadHelper.DownloadFile(server.Url + "second", path, SameFileNameOption.AutoReName);
            Assert.Equal("old", File.ReadAllText(path));
            Assert.Equal("body of /first", File.ReadAllText(Local("a(1).txt")));
            Assert.Equal("body of /second", File.ReadAllText(Local("a(2).txt")));
            File.Delete(Local("a(1).txt"));
            // With a(1) deleted and a(2) still present, the next name expected is a(3); the gap is
            // not filled.
            DownloadHelper.DownloadFile(server.Url + "third", path, SameFileNameOption.AutoReName);
            Assert.Equal("body of /second", File.ReadAllText(Local("a(2).txt")));
            Assert.Equal("body of /third", File.ReadAllText(Local("a(3).txt")));

            // With these extra arguments the existing file is replaced even under Leave, as the
            // assertion below requires.
            DownloadHelper.DownloadFile(server.Url + "new", path, true, (remote, local) => false, SameFileNameOption.Leave, null, null);
            Assert.Equal("body of /new", File.ReadAllText(path));

            DownloadHelper.DownloadFile(server.Url + "override", path, SameFileNameOption.Override);
            Assert.Equal("body of /override", File.ReadAllText(path));
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadFile_WithUserAndPassword_UsesBasicAuthentication()
        {
            DownloadHelper.DownloadFile(server.Url + "private", Local("private.txt"), SameFileNameOption.Override, "ann", "pw");
            Assert.Equal("body of /private", File.ReadAllText(Local("private.txt")));

            // Without credentials, the 401 must reach the caller as a WebException.
            Assert.ThrowsAny<WebException>(() => DownloadHelper.DownloadFile(server.Url + "private", Local("denied.txt"), SameFileNameOption.Override));

            // Starts a download without credentials on another thread. It waits until the server
            // is handling /slow and then runs an authenticated download during the pause. Both
            // files must end up with their own bodies.
            System.Threading.Tasks.Task other = System.Threading.Tasks.Task.Run(() => DownloadHelper.DownloadFile(server.Url + "slow", Local("slow.txt"), SameFileNameOption.Override));
            slowStarted.WaitOne(5000);
            DownloadHelper.DownloadFile(server.Url + "private", Local("both.txt"), SameFileNameOption.Override, "ann", "pw");
            await other;
            Assert.Equal("body of /private", File.ReadAllText(Local("both.txt")));
            Assert.Equal("body of /slow", File.ReadAllText(Local("slow.txt")));
        }
    }
}
