/*
 * Checks MyWebService.ServerPath inside a real ASP.NET application domain. It builds a temporary
 * application folder whose bin holds both assemblies, then starts a host there with
 * ApplicationHost. In that domain it sets up a request context and compares the path returned with
 * the folder.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using MIVETRO.Web.Services;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class MyWebServiceTests
    {
        /// <summary>
        /// Runs inside the ASP.NET application's domain, with a request of its own.
        /// </summary>
        public class InApplication : MarshalByRefObject
        {
            /// <summary>
            /// Sets HttpContext.Current from a SimpleWorkerRequest first, so the property is read
            /// while a request context exists.
            /// </summary>
            public string ServerPath()
            {
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
                return MyWebService.ServerPath;
            }
        }

        [Fact]
        public void ServerPath_IsTheApplicationFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            foreach (Type type in new[] { typeof(MyWebService), typeof(InApplication) })
            {
                // ApplicationHost loads types from the application's bin folder, so both
                // assemblies must be copied there.
                File.Copy(type.Assembly.Location, Path.Combine(folder, "bin", Path.GetFileName(type.Assembly.Location)));
            }

            InApplication host = (InApplication)ApplicationHost.CreateApplicationHost(typeof(InApplication), "/", folder);

            // A trailing "/" is trimmed before comparing with the folder path.
            Assert.Equal(folder, host.ServerPath().TrimEnd('/'));
        }
    }
}
