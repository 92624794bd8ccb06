using System;
using System.Text;
using System.Security.Cryptography;

namespace SubmitHelper
{
    public class SubmitService
    {
        private const string SEO_URL = "http://seo-data.example/submit/";

        private PublicMethod pubMethod;

        public SubmitService()
        {
            pubMethod = new PublicMethod();
        }

        /// <summary>
        ///  提交站点的各类情况
        /// </summary>
        public string submitSeoHistory(string Url, string baiduSite, string baiduLink, string baiduCache, string qihooSite, string googleSite, string sogouSite, string bingSite, string Alexa, string pr, string chinazBr, string aizhanBr)
        {
            // For a time of 10:15:42, the key is the hash of "submit" followed by the seconds
            // value for 10:15:00, so requests built within the same minute share a key.
            string key = pubMethod.getMd5Hash("submit" + GenerateKey());
            string postData = "cmd=submitSeoHistory&domain=" + Url + "&baiduSite=" + baiduSite + "&baiduLink="
                + baiduLink + "&baiduCache=" + baiduCache + "&qihooSite="
                + qihooSite + "&googleSite=" + googleSite + "&sogouSite="
                + sogouSite + "&bingSite=" + bingSite + "&alexa=" + Alexa + "&pr=" + pr+"&chinaz="+chinazBr+"&aizhan="+aizhanBr+"&key=" + key;
            string html = pubMethod.PostData(SEO_URL, postData);
            return html;
        }

        /// <summary>
        ///  提交站点的ICP信息
        /// </summary>
        public string submitIcp(string Url, string IcpNum)
        {
            string key = pubMethod.getMd5Hash("submit" + GenerateKey());
            string postData = "cmd=submitIcp&domain=" + Url + "&icpNum=" + IcpNum + "&key=" + key;
            string html = pubMethod.PostData(SEO_URL, postData);
            return html;
        }

        /// <summary>
        ///  提交站点的各类情况（由服务器抓取）
        /// </summary>
        public string submitSeoData(string Url, string baiduSite, string qihooSite, string googleSite, string sogouSite, string Alexa, string pr, string chinazBr, string aizhanBr)
        {
            string pageHtml = pubMethod.getHtml("http://" + Url);
            // Takes the text between the first 京ICP备 and the next 号; a page without them yields an
            // empty string.
            string icpNum = pubMethod.GetStr(pageHtml, "京ICP备", "号").Trim();
            string keyWords = pubMethod.getKeyWords(pageHtml);
            string description = pubMethod.getDescription(pageHtml);
            string key = pubMethod.getMd5Hash("submit" + GenerateKey());

            // Both rank strings must parse as integers, or a FormatException leaves this method,
            // since nothing here catches it. Integer division truncates, so 5 and 6 give 5.
            int bridge = (Convert.ToInt32(chinazBr)+Convert.ToInt32(aizhanBr))/2;

            string postData = "cmd=submitSeoData&domain=" + Url + "&icpNum=" + System.Web.HttpUtility.UrlEncode(icpNum, Encoding.UTF8)
                + "&keywords=" + System.Web.HttpUtility.UrlEncode(keyWords, Encoding.UTF8) + "&description=" + System.Web.HttpUtility.UrlEncode(description, Encoding.UTF8) + "&baiduSite=" + baiduSite + "&qihooSite="
                + qihooSite + "&googleSite=" + googleSite + "&sogouSite="
                + sogouSite + "&alexa=" + Alexa + "&pr=" + pr + "&bridge=" + bridge + "&key=" + key;

            string html = pubMethod.PostData(SEO_URL, postData);
            return html;
        }

        /// <summary>
        /// 提交关键词的排名情况
        /// </summary>
        public string submitKeyWords(string Url, string KeyWords, string Rank)
        {
            string key = pubMethod.getMd5Hash("submit" + GenerateKey());
            string postData = "cmd=submitKeyWords&domain=" + Url + "&keywords=" + System.Web.HttpUtility.UrlEncode(KeyWords, Encoding.UTF8) + "&rank=" + Rank + "&key=" + key;
            string html = pubMethod.PostData(SEO_URL, postData);
            return html;
        }


        /// <summary>
        /// 提交关键词指数信息到服务器
        /// </summary>
        public string submitWords(string KeyWords, string baiduindex, string baidumobile, string baidurelate, string qihooindex, string sogouindex)
        {
            Random ran = new Random();
            // The upper bound of Next is exclusive, so the seed lies between 123 and 55554. The
            // key is the hash of "submit" plus this seed, and the seed itself travels in the same
            // request.
            string seed = ran.Next(123, 55555).ToString();
            string postData = "cmd=submitWords&keywords=" + System.Web.HttpUtility.UrlEncode(KeyWords, Encoding.UTF8)
                + "&baiduindex=" + baiduindex + "&baidumobile=" + baidumobile + "&baidurelate=" + baidurelate
                + "&seed=" + seed + "&qihooindex=" + qihooindex + "&sogouindex=" + sogouindex + "&key=" + GenerateKeyBySeed(seed);
            string html = pubMethod.PostData(SEO_URL, postData);
            return html;
        }

        //计算时间
        private static int ConvertDateTimeInt(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // The cast drops any fractional seconds. The start point is the epoch converted to
            // local time, so subtracting it from a local time gives a Unix-style count of seconds.
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 产成提交校验时间
        /// </summary>
        private string GenerateKey()
        {
            // Formatting to minutes and parsing back clears the seconds and milliseconds.
            DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            int x = ConvertDateTimeInt(now);
            string key = x.ToString();
            return key;
        }

        /// <summary>
        /// 根据种子产生验证码
        /// </summary>
        private string GenerateKeyBySeed(string seed)
        {
            string key = pubMethod.getMd5Hash("submit" + seed);
            return key;
        }

    }
}
