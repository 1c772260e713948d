/*
 * HTTP client helpers that post form data to a login URL, keep the returned cookies in a
 * CookieContainer, and reuse that container for later GET or POST requests whose bodies come back
 * as text. GetCookieLogin and the three-argument Login return the container, which DownWebContent
 * or GetResponse then take as input; the two-argument Login returns the page itself. ResquestInit
 * sets the common request settings for the three-argument Login and for GetResponse. GetResponse
 * reads raw bytes through GetBytes before choosing a decoder. Failures mostly come back as null,
 * an empty string, the text "ReadFalse" or the exception text, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using MIVETRO.Log;

namespace MIVETRO.Web{
  public class HttpLogin
    {
      
      public static CookieContainer GetCookieLogin(string sourceUrl, string formData, string referer, out Dictionary<string, string> cookies)
      {
          cookies = null;
          CookieContainer myCookieContainer = new CookieContainer();
          // Only these four characters are percent-escaped, and the rest of formData is sent as
          // given. For example, "a[b]=1/2" becomes "a%5Bb%5D=1%2F2".
          formData = formData.Replace("[", "%5B");
          formData = formData.Replace("]", "%5D");
          formData = formData.Replace("/", "%2F");
          formData = formData.Replace("+", "%2B");
          byte[] f = System.Text.Encoding.UTF8.GetBytes(formData);
          HttpWebRequest myWebRequest;
          
          try
          {
              myWebRequest =(HttpWebRequest)WebRequest.Create(sourceUrl);
          }
          catch
          {
              return null;
          }
          myWebRequest.Method = "POST";
          myWebRequest.ContentType = "application/x-www-form-urlencoded";
          myWebRequest.Headers.Add("x-requested-with", "XMLHttpRequest");
          // ContentLength is the UTF-8 byte count, so a non-ASCII character adds more than one.
          myWebRequest.ContentLength = f.Length;
          myWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.2; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";

          if (!string.IsNullOrEmpty(referer))
          {
              myWebRequest.Referer = referer;
          }

          Stream stream = myWebRequest.GetRequestStream();
          stream.Write(f, 0, f.Length);
          stream.Close();
          
          myWebRequest.CookieContainer = myCookieContainer;

          HttpWebResponse myWebResponse;
          try
          {
              myWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
              // The body is read and discarded; only the response's headers and cookies are used
              // afterwards.
              new StreamReader(myWebResponse.GetResponseStream()).ReadToEnd();
          }
          catch
          {
              // An exception from GetResponse, including an HTTP error status, returns null and
              // leaves cookies null.
              return null;
          }
          // Response cookies are copied into the container explicitly before it is returned.
          myCookieContainer.Add(myWebResponse.Cookies);

          cookies = new Dictionary<string, string>();
          string[] p;
          // Splitting the raw Set-Cookie header on ';' treats attributes such as path and expires
          // as pairs too; a segment keeps its leading space, a value containing '=' is dropped,
          // and a later duplicate name overwrites the earlier one. With no Set-Cookie header the
          // dictionary stays empty.
          foreach (string pp in (myWebResponse.Headers["Set-Cookie"] ?? string.Empty).Split(';'))
          {
              p = pp.Split('=');
              if (p.Length == 2)
              {
                  if (cookies.ContainsKey(p[0]))
                  {
                      cookies[p[0]] = p[1];
                  }
                  else
                  {
                      cookies.Add(p[0], p[1]);
                  }
              }
          }
          myWebResponse.Close();
          return myCookieContainer;
      }

      public static string DownWebContent(CookieContainer cc, string destUrl)
      {
          HttpWebRequest myWebRequest;
          try
          {
              myWebRequest = (HttpWebRequest)WebRequest.Create(destUrl);
          }
          catch
          {
              // An invalid URL yields the marker string "ReadFalse", while failures after the
              // request is created are rethrown, so callers must handle both.
              return "ReadFalse";
          }

          try
          {
              // The timeout is in milliseconds: 60000 gives GetResponse 60 seconds.
              myWebRequest.Timeout = 60000;
              myWebRequest.CookieContainer = cc;
              HttpWebResponse myWebResponse = (HttpWebResponse)myWebRequest.GetResponse();
              // New cookies from this page are added to the caller's container, so it collects
              // session state across calls.
              cc.Add(myWebResponse.Cookies);

              // The body is decoded as UTF-8 whatever charset the response declares.
              StreamReader streamReader = new StreamReader(myWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);

              string destString = streamReader.ReadToEnd();
              myWebResponse.Close();

              return destString;
          }
          catch (Exception ex)
          {
              throw ex;
          }
      }
        
      
      /// <summary>
      /// 页面登录
      /// </summary>
      /// <param name="url"></param>
      /// <param name="paramList"></param>
      /// <returns></returns>
      public static string Login(string url, string paramList)
      {
          HttpWebResponse res = null;
          string html = "";

          try
          {
              // 创建请求对象
              HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
              req.Method = "POST";
              req.ContentType = "application/x-www-form-urlencoded";
              // With redirects off, the reply read below is the POST's own response, not the page
              // it may redirect to.
              req.AllowAutoRedirect = false; // 禁止自动跳转
              
              // 创建cookie容器
              CookieContainer cc = new CookieContainer();
              // The container is local to this method and is not returned, so cookies from this
              // login are not passed back to the caller.
              req.CookieContainer = cc;
             
              StringBuilder builder = new StringBuilder();
              // Text between separators is URL-encoded, and each '?', '=' or '&' is copied as is,
              // keeping the key/value structure. For example, "a=x y&b=1" runs "a", "=", "x+y",
              // "&", "b", "=", and then the tail "1" with no separator, giving "a=x+y&b=1". A
              // string ending in a separator leaves the loop when idx reaches Length.
              char[] charSplit = new Char[] { '?', '=', '&' };
 
              // 处理请求参数
              byte[] data = null;
              if (paramList != null)
              {
                  int idx = 0;
                  while (idx < paramList.Length)
                  {
                      int i = paramList.IndexOfAny(charSplit, idx);
                      if (i == -1)
                      {
                          builder.Append(HttpUtility.UrlEncode(paramList.Substring(idx, paramList.Length - idx)));
                          break;
                      }

                      builder.Append(HttpUtility.UrlEncode(paramList.Substring(idx, i - idx)));
                      builder.Append(paramList.Substring(i, 1));
                      idx = i + 1;
                  }

                  data = Encoding.UTF8.GetBytes(builder.ToString());
                  req.ContentLength = data.Length;
                  Stream stream = req.GetRequestStream();
                  stream.Write(data, 0, data.Length);
                  stream.Close();
              }
              else
              {
                  // A null paramList sends a POST with an empty body.
                  req.ContentLength = 0;
              }
              
              // 返回请求响应结果
              res = (HttpWebResponse)req.GetResponse();
              Stream receiveStream = res.GetResponseStream();
              // The reply is decoded as GBK regardless of the charset the response declares.
              Encoding encode = System.Text.Encoding.GetEncoding("GBK");
              StreamReader readStream = new StreamReader(receiveStream, encode);

              // The body is read 256 characters at a time and appended to html until Read returns
              // 0.
              Char[] read = new Char[256];
              int count = readStream.Read(read, 0, read.Length);
              while (count > 0)
              {
                  html += new String(read, 0, count);
                  count = readStream.Read(read, 0, read.Length);
              }                 
          }
          catch (Exception ex)
          {
              // On failure the exception's ToString text is returned in place of HTML.
              html = ex.ToString();
          }
          finally
          {
              if(res!= null)
              { 
                  res.Close();
              }
          }

          return html;
      }

      //Cookie相关函数     
      //Login 页面登录相关⊥
      //ResquestInit 基本的响应初始化⊥
      //GetResponse 发送查看流量消息，回去服务器的返回的数据⊥
      public static CookieContainer Login(string url, string sPostData, CookieContainer cc)
      {
          // A null cc gets a fresh container; otherwise the caller's container is filled and
          // returned.
          if (cc == null)
              cc = new CookieContainer();

          // ASCIIEncoding turns any non-ASCII character into '?', so sPostData has to be ASCII,
          // for example already percent-encoded.
          byte[] PostData = new ASCIIEncoding().GetBytes(sPostData);
          
          string referer = "http://203.0.113.10/em";
          HttpWebRequest webRequest = ResquestInit(url, referer);


          webRequest.Method = "POST";
          webRequest.ContentLength = PostData.Length;
          webRequest.CookieContainer = cc;  //set the  HttpWebResquest Cookie


          Stream stream1 = webRequest.GetRequestStream();
          stream1.Write(PostData, 0, PostData.Length);
          stream1.Close();


          HttpWebResponse rsp = null;

          try
          {
              rsp = (HttpWebResponse)webRequest.GetResponse();
              // cc was attached before sending, so the response's cookies are stored in it by
              // HttpWebRequest; the body is not read before Close.
              rsp.Cookies = cc.GetCookies(webRequest.RequestUri);
              rsp.Close();

          }
          catch (Exception)
          {

          }

          // cc is returned even when GetResponse threw, because that exception is swallowed above;
          // it may then hold no login cookies.
          return cc;

      }

      //Cookie相关函数
      //基本的响应初始化
      public static HttpWebRequest ResquestInit(string url, string referer)
      {
          // A malformed url makes the Uri constructor throw, and nothing here catches it.
          HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(url));

          webRequest.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";

          webRequest.Referer = referer;
          // Redirects are followed, each request closes its connection, and reading or writing a
          // stream times out after 10000 ms.
          webRequest.AllowAutoRedirect = true;
          webRequest.KeepAlive = false;
          webRequest.ReadWriteTimeout = 10000;

          webRequest.ContentType = "application/x-www-form-urlencoded";
          return webRequest;
      }

      /// <summary>
      /// 发送查看流量消息，回去服务器的返回的数据
      /// </summary>
      /// <param name="url"></param>
      /// <param name="sPostData"></param>
      /// <param name="cc"></param>
      /// <returns></returns>
      public static string GetResponse(string url, string sPostData, CookieContainer cc)
      {

          try
          {
              if (cc == null)
                  cc = new CookieContainer();


              byte[] PostData = new ASCIIEncoding().GetBytes(sPostData);
              string referer = "http://203.0.113.10/em";
              HttpWebRequest webRequest = ResquestInit(url, referer);

              webRequest.Method = "POST";            
              webRequest.ContentLength = PostData.Length;
              webRequest.CookieContainer = cc;  //set the  HttpWebResquest Cookie

              webRequest.Referer = "http://203.0.113.10/em";

              Stream stream1 = webRequest.GetRequestStream();
              stream1.Write(PostData, 0, PostData.Length);
              stream1.Close();


              HttpWebResponse rsp;

              try
              {
                  rsp = (HttpWebResponse)webRequest.GetResponse();
                  // Only responses whose Content-Type contains "text/html" are read; any other
                  // type is closed and returns "".
                  if (rsp.ContentType.Contains("text/html"))
                  {

                      PostData = GetBytes(rsp);

                      Encoding encoding;
                      // Four charset header values map directly to a decoder, with "gbk" mapped to
                      // code page 936. Anything else, or no header, falls through to a search of
                      // the body.
                      switch (rsp.CharacterSet == null ? "" : rsp.CharacterSet.ToLower())
                      {
                          case "utf-8":
                              encoding = Encoding.GetEncoding("utf-8");
                              break;
                          case "gb2312":
                              encoding = Encoding.GetEncoding("gb2312");
                              break;
                          case "gbk":
                              encoding = Encoding.GetEncoding(936);
                              break;
                          case "big5-hkscs":
                              encoding = Encoding.GetEncoding("big5-hkscs");
                              break;
                          default:
                              // Decoding as ASCII is enough here because only the ASCII text of
                              // the charset declaration is searched.
                              string text = Generic.GetText(PostData, Encoding.ASCII);
                              // The captured name runs to the next double quote, so a meta tag
                              // like content="text/html; charset=utf-8" yields "utf-8", and a quote
                              // opening the value, as in charset="utf-8", is passed over. An unknown
                              // name makes GetEncoding throw, which ends in the null return.
                              Regex reg = new Regex(@"charset\b\s*=\s*""?(?<charset>[^""]*)");
                              if (reg.IsMatch(text))
                              {
                                  encoding = Encoding.GetEncoding(reg.Match(text).Groups["charset"].Value);
                              }
                              else
                              {
                                  // When neither the header nor the body names a charset, gb2312
                                  // is used.
                                  encoding = Encoding.GetEncoding("gb2312");
                              }
                              break;
                      }

                      return Generic.GetText(PostData, encoding);
                  }
                  else
                  {
                      rsp.Close();
                      return string.Empty;
                  }
              }
              catch (Exception ex)
              {
                  // Failures while reading or decoding the response are logged by message and
                  // return null. Failures earlier, such as building the request or writing the
                  // body, reach the outer catch and return null without logging.
                  LogHelper.WriteLog(LogType.FILE, null, ex.Message, false, true, false);
                  return null;
              }

          }
          catch
          {
              return null;
          }
      }


      /// <summary>
      /// Copies the whole response stream into memory in 256-byte reads and closes that stream. For
      /// example, a 600-byte body is read as 256, 256 and 88 bytes.
      /// </summary>
      public static byte[] GetBytes(HttpWebResponse res)
      {
          MemoryStream stream = new MemoryStream();
          byte[] buffer = new byte[256];
                    

          Stream ReceiveStream = res.GetResponseStream();
          int count = ReceiveStream.Read(buffer, 0, buffer.Length);
          while (count > 0)
          {
              stream.Write(buffer, 0, count);
              count = ReceiveStream.Read(buffer, 0, buffer.Length);
          }
          ReceiveStream.Close();

          return stream.ToArray();
      }
    }
}
