/*
 * Fetches web pages, cuts text out of their HTML, posts form data over HTTP and turns strings into
 * MD5 hex digests. The methods share no state; SubmitService fetches a page with getHtml, extracts
 * values with GetStr, getKeyWords and getDescription, hashes its check key with getMd5Hash and
 * sends everything through PostData. Extraction and posting mostly report failure through return
 * values (an empty string or placeholder text) rather than through exceptions.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace SubmitHelper
{
    class PublicMethod
    {
        public string getHtml(string domain)
        {
            // Performs a GET with the settings below through HttpHelper and returns only the Html
            // of the result, dropping the rest of the HttpResult.
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = domain,//URL     必需项
                Encoding = null,//编码格式（utf-8,gb2312,gbk）     可选项 默认类会自动识别
                Method = "GET",//URL     可选项 默认为Get
                Timeout = 100000,//连接超时时间     可选项默认为100000
                ReadWriteTimeout = 30000,//写入Post数据超时时间     可选项默认为30000
                IsToLower = false,//得到的HTML代码是否转成小写     可选项默认转小写
                UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2272.118 Safari/537.36",
                Accept = "text/html, application/xhtml+xml, */*",//    可选项
                ContentType = "application/x-www-form-urlencoded",//返回类型    可选项有默认值
                Allowautoredirect = true,//是否根据３０１跳转     可选项
            };
            HttpResult result = http.GetHtml(item);
            string html = result.Html;//返回Html
            return html;
        }

        /// <summary>
        /// Returns the text between the first occurrence of s1 and the next occurrence of s2 after
        /// it. For example, s = "aXbcYd", s1 = "X" and s2 = "Y" give num = 2, num2 = 4 and the
        /// result "bc". A missing s1 returns "" directly. A missing s2 makes num2 -1, so Substring
        /// gets a negative length and throws, and the catch returns "". A null s is caught the same
        /// way.
        /// </summary>
        public string GetStr(string s, string s1, string s2)
        {
            try
            {
                int num = s.IndexOf(s1, 0);
                if (num < 0) return "";
                num += s1.Length;
                int num2 = s.IndexOf(s2, num);
                return s.Substring(num, num2 - num);
            }
            catch
            {
                return "";
            }
        }

        public string getKeyWords(string html)
        {
            string keyWords = "";
            //是否获取关键字
            string pattern = "<meta\\s+?name=[\"'\\s]*?keywords[^>]*?content=[\"'\\s]([^>]*?)[\"'\\s][^>]*?>"; //此句是取得网页keywords
            // The pattern only matches when name=...keywords comes before content= inside the same
            // meta tag. Group 1 starts after one quote or space following content= and ends at the
            // first quote or whitespace character after that.
            Match m = Regex.Match(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            try
            {
                keyWords = m.Result("$1");//匹配失败时 Result 抛出异常
            }
            catch
            {
                // When no tag matches, callers get this placeholder text rather than an empty
                // string.
                keyWords = "[此网站没有定义关键字]";
            }
            return keyWords;
        }

        /// <summary>
        /// Works the same way as getKeyWords, matching name=description instead, with its own
        /// placeholder when no tag matches.
        /// </summary>
        public string getDescription(string html)
        {
            string description = "";
            //获取描述
            string pattern = "<meta\\s+?name=[\"'\\s]*?description[^>]*?content=[\"'\\s]([^>]*?)[\"'\\s][^>]*?>"; //此句是取得网页description
            Match m = Regex.Match(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            try
            {
                description = m.Result("$1");//匹配失败时 Result 抛出异常
            }
            catch
            {
                description = "[此网站没有定义描述]";
            }
            return description;
        }

        public string PostData(string posturl, string postData)
        {
            Stream outstream = null;
            Stream instream = null;
            StreamReader sr = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            // The body is encoded as UTF-8 once, so ContentLength below is a byte count, not a
            // character count, and it agrees with the charset in ContentType.
            byte[] data = encoding.GetBytes(postData);
            // 准备请求...
            try
            {
                // 设置参数
                request = WebRequest.Create(posturl) as HttpWebRequest;
                // Because a new container is made on each call, cookies set by one response are
                // not sent with any later PostData request.
                CookieContainer cookieContainer = new CookieContainer();
                request.CookieContainer = cookieContainer;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                request.ContentLength = data.Length;
                outstream = request.GetRequestStream();
                outstream.Write(data, 0, data.Length);
                outstream.Close();
                //发送请求并获取相应回应数据
                response = request.GetResponse() as HttpWebResponse;
                //直到request.GetResponse()程序才开始向目标网页发送Post请求
                instream = response.GetResponseStream();
                sr = new StreamReader(instream, encoding);
                //返回结果网页（html）代码
                string content = sr.ReadToEnd();
                return content;
            }
            catch (Exception)
            {
                // Any exception ends here, including the WebException that GetResponse raises for
                // an error status. An empty string therefore means either a failure or an empty
                // reply.
                return string.Empty;
            }
            finally
            {
                if (sr != null) sr.Close();
                if (instream != null) instream.Close();
                if (response != null) response.Close();
                if (outstream != null) outstream.Close();
            }
        }

        /// <summary>
        /// Encoding.Default depends on the platform, so the same input can give different digests
        /// on machines with different default encodings. The result is 32 lowercase hex characters.
        /// </summary>
        public string getMd5Hash(string argInput)
        {
            // Create a new instance of the MD5 object. 
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(argInput));

            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // The x2 format gives two lowercase digits with a leading zero, so byte 10 becomes
                // 0a and each byte adds exactly two characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public bool verifyMd5Hash(string argInput, string argHash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(argInput);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // The ordinal ignore-case comparison lets an uppercase hex digest match the lowercase
            // one that getMd5Hash produces.
            if (0 == comparer.Compare(hashOfInput, argHash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
