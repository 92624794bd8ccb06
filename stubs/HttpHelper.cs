// Stand-in for the outside HTTP helper library that PublicMethod.getHtml uses; it is not that
// library. It holds only the members getHtml calls and makes one real request with HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SubmitHelper
{
    public class HttpItem
    {
        public string URL { get; set; }
        public Encoding Encoding { get; set; }
        public string Method { get; set; }
        public int Timeout { get; set; }
        public int ReadWriteTimeout { get; set; }
        public bool IsToLower { get; set; }
        public string UserAgent { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public bool Allowautoredirect { get; set; }
    }

    public class HttpResult
    {
        public string Html { get; set; }
    }

    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            try
            {
                HttpWebRequest request = WebRequest.Create(item.URL) as HttpWebRequest;
                request.Method = item.Method;
                request.Timeout = item.Timeout;
                request.ReadWriteTimeout = item.ReadWriteTimeout;
                request.UserAgent = item.UserAgent;
                request.Accept = item.Accept;
                request.ContentType = item.ContentType;
                request.AllowAutoRedirect = item.Allowautoredirect;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                using (MemoryStream body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    byte[] bytes = body.ToArray();
                    Encoding encoding = item.Encoding ?? FindEncoding(response.ContentType, bytes);
                    result.Html = encoding.GetString(bytes);
                }
                if (item.IsToLower)
                {
                    result.Html = result.Html.ToLower();
                }
            }
            catch (Exception)
            {
                // A failed request gives an empty page, so the caller's parsing yields empty fields.
                result.Html = "";
            }
            return result;
        }

        // The response's charset, else the page's <meta ... charset=...>, else UTF-8.
        private static Encoding FindEncoding(string contentType, byte[] body)
        {
            Match m = Regex.Match(contentType ?? "", "charset=[\"']?([\\w-]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                m = Regex.Match(Encoding.ASCII.GetString(body), "<meta[^>]+charset=[\"']?([\\w-]+)", RegexOptions.IgnoreCase);
            }
            try
            {
                return m.Success ? Encoding.GetEncoding(m.Groups[1].Value) : Encoding.UTF8;
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }
    }
}
