/*
 * Test helper that returns a URL's content as a string by passing it to
 * DownloadHelper.DownloadString, which sends a GET and decodes with the default encoding.
 */
namespace MIVETRO.Web.Download
{
    public static class DownTest
    {

        #region 测试代码


        /// <summary>
        /// 从网络上获取内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string  GetContent(string url)
        {
            return DownloadHelper.DownloadString(url);
        }


        #endregion
    }
}
