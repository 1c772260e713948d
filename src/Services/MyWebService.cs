/*
 * A web service base class whose ServerPath maps "~" to the application's root folder on first use
 * and caches it in a static field.
 */
using System;
using System.Web;
using System.Web.Services;

namespace MIVETRO.Web.Services
{
    public class MyWebService : WebService
    {
        private static string _serverPath = null;

        /// <summary>
        /// Web项目根目录
        /// </summary>
        public static string ServerPath
        {
            get
            {
                // The first read must happen during a request, because HttpContext.Current is
                // needed. After that, every instance shares the cached path.
                if (String.IsNullOrEmpty(_serverPath))
                {
                    _serverPath = HttpContext.Current.Server.MapPath("~");//获取服务器根目录
                }
                return _serverPath;
            }
        }
    }
}
