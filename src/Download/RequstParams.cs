/*
 * Holds the settings of one request: URL, method, parameter string, raw cookie string, host,
 * referer and text encoding. The optional string settings read back as null when unset or empty,
 * so callers need test only for null. The encoding can be set directly or by name. As a struct it
 * is copied on assignment, so changing a copy leaves the original unchanged.
 */
namespace MIVETRO.Web.Download
{
    using System;
    using System.Text;

    public struct RequstParams
    {
        private string _url;
        private REQMethod _method;
        private string _params;
        private string _cookies;
        private string _host;
        private string _referer;
        private Encoding _encoding;

        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }

        /// <summary>
        /// A new or default struct reads Get, the enum's zero value.
        /// </summary>
        public REQMethod Method
        {
            get
            {
                return this._method;
            }
            set
            {
                this._method = value;
            }
        }

        /// <summary>
        /// After Params = "" the getter returns null; Cookies, Host and Referer follow the same
        /// rule.
        /// </summary>
        public string Params
        {
            get
            {
                if (string.IsNullOrEmpty(_params))
                    return null;
                else
                    return this._params;
            }
            set
            {
                this._params = value;
            }
        }

        public string Cookies
        {
            get
            {
                if (string.IsNullOrEmpty(_cookies)) return null;
                else return this._cookies;
            }
            set
            {
                this._cookies = value;
            }
        }

        public string Host
        {
            get
            {
                if (string.IsNullOrEmpty(_host)) return null;
                else return this._host;
            }
            set
            {
                this._host = value;
            }
        }

        public string Referer
        {
            get
            {
                if (string.IsNullOrEmpty(_referer)) return null;
                else return _referer;
            }
            set
            {
                this._referer = value;
            }
        }


        /// <summary>
        /// Write-only. A null, empty or whitespace name clears the encoding, and an unknown name
        /// clears it too before throwing.
        /// </summary>
        public string EncodingName
        {
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim()))
                {
                    this._encoding = null;
                    return;
                }
                try
                {
                    this._encoding = Encoding.GetEncoding(value.Trim());
                }
                catch
                {
                    this._encoding = null;
                    throw new Exception("Encoding Name 值错误！");
                }
            }
        }

        /// <summary>
        /// Null when never set or when cleared through EncodingName.
        /// </summary>
        public Encoding Encoding
        {
            get
            {

                return this._encoding;
            }
            set
            {
                this._encoding = value;

            }
        }
    }
}
