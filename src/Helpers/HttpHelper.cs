/*
 * Static helpers for URL-encoding, HTML entity decoding, reducing HTML markup to plain text, and
 * handing table markup to RegexHelper.GetDataTable to get a DataTable or a DataSet. The methods
 * keep no state and do not call each other. HtmlDecode and RemoveHtmlTags return null when given
 * null.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Web;
using MIVETRO.Utils.Helpers;

namespace MIVETRO.Web.Helpers
{
    public static class HttpHelper
    {
        /// <summary>
        /// 将UTF-8编码的URL转换为Unicode编码的URL.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="encoding">u2u=System.Text.Encoding.UTF8</param>
        /// <returns></returns>
        public static string FormatUrlCode(string data, System.Text.Encoding encoding)
        {
            // HttpUtility.UrlEncode escapes each byte that the given encoding produces for a
            // reserved or non-ASCII character as a %XX pair, and writes spaces as "+".
            return HttpUtility.UrlEncode(data, encoding);
        }

        #region 过滤Html
        #region HtmlDecode
        /// <summary>
        /// 将HTML编码的字符串转换为解码的字符串.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string HtmlDecode(string content)
        {
            // Null is returned as null instead of being passed on to HttpUtility.
            if (content == null) { return null; }
            return HttpUtility.HtmlDecode(content);
        }
        #endregion

        #region RemoveHtml

        /// <summary>
        /// 去掉HTML标记
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string RemoveHtmlTags(string content)
        {
            if (content == null) { return null; }

            // Entities are decoded before tags are removed, so an encoded "&lt;b&gt;" becomes
            // "<b>" and is stripped as a tag.
            content = HttpUtility.HtmlDecode(content);

            //正则表达式实现
            content = Regex.Replace(content, @"<[^/>][^>]*>", "\r\n", RegexOptions.IgnoreCase);
            // The previous pattern already turned every opening or self-contained tag into a line
            // break, because its first character class excludes '/'. Only closing tags are left
            // for this pattern, and it deletes them outright. For example, "<p>a</p>" becomes
            // "\r\na".
            content = Regex.Replace(content, @"</[^>]+>", "", RegexOptions.IgnoreCase);

            //替换掉htm的符号
            content = content.Replace("&nbsp;", " ");
            // These replacements run after decoding, so they only reach text that is still in
            // entity form. For example, "&amp;lt;" in the input is decoded to "&lt;" and is turned
            // into "<" further down.
            content = content.Replace("&mdash;", "—");
            content = content.Replace("&ldquo;", "“");
            content = content.Replace("&rdquo;", "”");
            content = content.Replace("&middot;", "·");
            content = content.Replace("&hellip;", "…");
            content = content.Replace("&ldquo;", "…");
            // "&amp;" is replaced before the "&gt;" and "&lt;" lines run. As a result, text that
            // reads "&amp;gt;" at this point ends up as ">".
            content = content.Replace("&amp;", "&");
            content = content.Replace("&times;", "×");
            content = content.Replace("&copy;", "?");
            content = content.Replace("&divide;", "÷");
            content = content.Replace("&reg;", "?");
            content = content.Replace("&gt;", ">");
            content = content.Replace("&lt;", "<");
            content = content.Replace("&#149;", "?");
            content = content.Replace("&#12289;", "、").Replace("&lsquo;", "'").Replace("&rsquo;", "'");

            return content;
        }

        #endregion

        #endregion

        #region 爬虫
        #region ToDataTable

        /// <summary>
        /// 将HTML转换为DataTable
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static DataTable ToDataTable(string content)
        {
            // "[\w\W]" matches any character, newlines included, and the lazy "*?" stops each
            // match at the nearest "</table>". A table nested inside another therefore ends the
            // outer match early.
            return RegexHelper.GetDataTable(content
                , @"<table[\w\W]*?</table>"
                , 0, 0, 1, null, null);
        } 
        #endregion
                
        #region GetHtmlDataSet

        /// <summary>
        /// Runs the same table extraction as ToDataTable and adds the one table that RegexHelper
        /// returns to a new DataSet.
        /// </summary>
        public static DataSet ToDataSet(DateTime time, string content)
        {
            DataSet tmpDs = new DataSet();

            DataTable tableContent = RegexHelper.GetDataTable(content
                , @"<table[\w\W]*?</table>"
                , 0, 0, 1, null, null);//表

            tmpDs.Tables.Add(tableContent);

            return tmpDs;
        } 
        #endregion

        #endregion
    }
}
