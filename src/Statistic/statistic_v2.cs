/*
 * Builds and sends a usage report. StatService.submitUser collects a MAC string from
 * Mac.GetMacAddress, an OS label from getSysVer, and a salted MD5 of the current Unix-seconds
 * value. It posts them as a form body through PostData and returns the server's reply.
 * PublicMethod holds the helpers, and its MAC and network helpers catch failures and return an
 * empty string instead. StatService owns one PublicMethod, created in its constructor; no other
 * state is shared.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;

namespace Statistic
{
    class PublicMethod
    {
        /// <summary>
        /// Maps OSVersion to a label by checking major/minor pairs in order. The order matters:
        /// 5.1, 6.0 and 6.1 are tested before the broad 5.2.3790 comparison. So any later version
        /// not matched earlier, such as 6.2, yields "WINDOWS 2003". Version 5.0 sorts below
        /// 5.2.3790 and falls through to "WINDOWS 2000".
        /// </summary>
        public string getSysVer()
        {

            System.Version ver = System.Environment.OSVersion.Version;
            System.Version ver_WinSever_2003 = new System.Version(5, 2, 3790, 0);

            string winVer = "";
            if (ver.Major == 5 && ver.Minor == 1)
            {
                winVer = "WINDOWS XP";
            }
            else if (ver.Major == 6 && ver.Minor == 0)
            {
                winVer = "WINDOWS VISTA";
            }
            else if (ver.Major == 6 && ver.Minor == 1)
            {
                winVer = "WINDOWS 7";
            }
            else if (ver.CompareTo(ver_WinSever_2003) >= 0)
            {
                winVer = "WINDOWS 2003";
            }
            else if (ver.Major == 5 && ver.Minor == 0)
            {
                winVer = "WINDOWS 2000";
            }
            else
            {
                winVer = "OhterWindowsVer";
            }

            return winVer;
           
        }

        /// <summary>
        /// Any exception from the lookup becomes an empty string, so the report is still sent with
        /// a blank mac_info.
        /// </summary>
        public string GetMacInfo()
        {
            try
            {
                return Mac.GetMacAddress();
            }
            catch
            {
                return "";
            }
           
        }

        /// <summary>
        /// Sends postData as a UTF-8 form body and reads the whole reply as UTF-8. Any failure,
        /// whether creating the request, writing, or reading, returns string.Empty, so callers
        /// cannot tell a network error from an empty reply.
        /// </summary>
        public string PostData(string posturl, string postData)
        {
            Stream outstream = null;
            Stream instream = null;
            StreamReader sr = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            Encoding encoding =Encoding.GetEncoding("UTF-8");
            byte[] postdatabytes = encoding.GetBytes(postData);

            try
            {
                // 准备请求
                request = WebRequest.Create(posturl) as HttpWebRequest;
                // 设置 cookie
                CookieContainer cookieContainer = new CookieContainer();
                request.CookieContainer = cookieContainer;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType ="application/x-www-form-urlencoded";
                // ContentLength must be the byte count, not the character count; multibyte UTF-8
                // characters make them differ.
                request.ContentLength =postdatabytes.Length; 

                // 提交请求数据
                outstream = request.GetRequestStream();
                outstream.Write(postdatabytes, 0, postdatabytes.Length);
                outstream.Close();

                //接收HTTP响应
                response = request.GetResponse() as HttpWebResponse;
                instream = response.GetResponseStream();
                sr = new StreamReader(instream, encoding);
                string content = sr.ReadToEnd();
                return content;

            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                // Runs on both success and failure, closing whichever streams were opened before
                // the point of return.
                if (sr != null) sr.Close();
                if (instream != null) instream.Close();
                if (response != null) response.Close();
                if (outstream != null) outstream.Close();
            }
        }

       // 为字符串生成MD5 哈希码
        public  string getMd5Hash(string argInput)
        {
            //创建一个MD5 的实例
            MD5 md5Hasher = MD5.Create();

            //将输入字符串转换成字节数组，并计算哈希数据
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(argInput));

            //创建一个新的Stringbuilder（可变字符串）收集字节数组的每一个字节
            StringBuilder sBuilder = new StringBuilder();

            //循环遍历字节数组
            for (int i = 0; i < data.Length; i++)
            {
                //将每一个字节格式化为16进制的字符
                sBuilder.Append(data[i].ToString("x2"));
            }

            //返回十六进制的字符串
            return sBuilder.ToString();
        }

        // 验证字符串的哈希码
        public  bool verifyMd5Hash(string argInput, string argHash)
        {
            //为输入字符串哈希码
            string hash = getMd5Hash(argInput);

            //创建一个StringComParer来比较.
            StringComparer comParer =StringComparer.OrdinalIgnoreCase;
            // Compares with OrdinalIgnoreCase, so an uppercase hex digest matches the lowercase
            // one that getMd5Hash produces.
            if (0 == comParer.Compare(hash, argHash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
     
    }

    public class StatService
    {
        private PublicMethod pubMethod;

        public StatService()
        {
            pubMethod = new PublicMethod();
        }

        /// <summary>
        /// stayTime, macInfo and sysVer are concatenated into the body as given, without URL
        /// encoding. The returned string is the raw server reply, or empty if PostData failed.
        /// </summary>
        public string submitUser(string stayTime)
        {
            //先获取用户的MAC地址
            string macInfo = pubMethod.GetMacInfo();
            //再获取OS信息
            string sysVer = pubMethod.getSysVer();
            
            //加盐加密
             string md5_hash= pubMethod.getMd5Hash("SALT_PLACEHOLDER"+ GenerateKey());
             //提交数据
             string retResult = pubMethod.PostData("http://stats.example/site/index", "action=saveUserMacInfo&mac_info=" + macInfo + "&stay_time=" + stayTime + "&username=%E5%8D%B3%E6%97%B6%E8%A7%86%E9%A2%91%E8%BD%AF%E4%BB%B6&status_info=normal&os_version=" + sysVer + "&total_score=" + md5_hash);
             return retResult;
        }

        /// <summary>
        /// Interprets the epoch as UTC shifted to local time, so a local time converts to Unix
        /// seconds. The int cast holds only while the count fits in 32 bits.
        /// </summary>
        private static   int ConvertDateTimeInt(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)((time - startTime).TotalSeconds);
        }
        
        private  string GenerateKey()
            {
                // Formatting to HH:mm:ss and parsing back gives today's date at the current whole
                // second. For example, 12:00:05.700 becomes 12:00:05, dropping the fraction before
                // conversion to epoch seconds.
                DateTime time = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
                int intVal = ConvertDateTimeInt(time);
                string strVal = intVal.ToString();
                return strVal;
            }
        
    }


}
