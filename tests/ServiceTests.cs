using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Statistic;
using SubmitHelper;
using Xunit;

namespace Tests
{
    // Calls the public services as the example does, with the stand-in server as the HTTP proxy.
    public class ServiceTests
    {
        /// <summary>
        /// A static initializer runs once for the class, so every test shares one server and its
        /// Submissions list.
        /// </summary>
        static readonly int Port = StartStub();

        public ServiceTests()
        {
            // A new instance is made before each test, so this restores the proxy after
            // JobsReturnEmptyWhenTheServerIsUnreachable points it at port 1. Without it, later
            // tests would go to the dead port.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        }

        static int StartStub()
        {
            // Binding to port 0 lets the OS pick a free port. The probe is stopped so that
            // HttpListener can take the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StubServer.Program.Start(port);
            return port;
        }

        // Checks that the reply is the server's for the last submission, and that submission's fields.
        static NameValueCollection AssertStored(string reply, string what, params string[] fields)
        {
            NameValueCollection form = StubServer.Program.Submissions.Last();
            // The count must match the server's "held" number, which ties the reply to the last
            // submission; the third one, for example, replies "stored submitIcp (3 held)".
            Assert.Equal("stored " + what + " (" + StubServer.Program.Submissions.Count + " held)", reply);
            // fields holds name/value pairs. With an odd count, fields[i + 1] throws
            // IndexOutOfRangeException on the last name.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Assert.Equal(fields[i + 1], form[fields[i]]);
            }
            return form;
        }

        static string Md5(string text)
        {
            // Lowercase hex, two characters per byte, so the result is 32 characters long.
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // The key is md5(salt + Unix seconds) of the last few seconds, rounded down to step seconds.
        static void AssertKey(string salt, string key, int step)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Tries the last ten seconds, so a key made a few seconds before the check still
            // matches. With step 60 and now = 125, seconds 125..120 round to 120 and 119..116
            // round to 60, so both candidates are accepted.
            Assert.Contains(key, Enumerable.Range(0, 10).Select(i => Md5(salt + (now - i) / step * step)));
        }

        [Fact]
        public void SubmitUser()
        {
            NameValueCollection form = AssertStored(new StatService().submitUser("30"), "saveUserMacInfo",
                "stay_time", "30", "username", "即时视频软件", "status_info", "normal");
            // Only checked for presence, since the value depends on the adapters of the machine
            // running the test.
            Assert.NotNull(form["mac_info"]);
            Assert.NotEmpty(form["os_version"]);
            // A step of 1 means the raw Unix seconds are hashed, with no rounding.
            AssertKey("SALT_PLACEHOLDER", form["total_score"], 1);
        }

        [Fact]
        public void SubmitSeoHistory()
        {
            string reply = new SubmitService().submitSeoHistory("www.example.com", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11");
            NameValueCollection form = AssertStored(reply, "submitSeoHistory", "domain", "www.example.com",
                "baiduSite", "1", "baiduLink", "2", "baiduCache", "3", "qihooSite", "4", "googleSite", "5",
                "sogouSite", "6", "bingSite", "7", "alexa", "8", "pr", "9", "chinaz", "10", "aizhan", "11");
            AssertKey("submit", form["key"], 60);
        }

        [Fact]
        public void SubmitIcp()
        {
            NameValueCollection form = AssertStored(new SubmitService().submitIcp("www.example.com", "12345"), "submitIcp",
                "domain", "www.example.com", "icpNum", "12345");
            AssertKey("submit", form["key"], 60);
        }

        [Fact]
        public void SubmitSeoDataReadsTheSitePage()
        {
            string reply = new SubmitService().submitSeoData("www.example.com", "1", "2", "3", "4", "5", "6", "3", "6");
            NameValueCollection form = AssertStored(reply, "submitSeoData", "domain", "www.example.com",
                "icpNum", "12345678", "keywords", "示例,网站,Q&A", "description", "这是一个示例网站",
                "baiduSite", "1", "qihooSite", "2", "googleSite", "3", "sogouSite", "4", "alexa", "5", "pr", "6", "bridge", "4");
            AssertKey("submit", form["key"], 60);
        }

        [Fact]
        public void SubmitSeoDataWithoutAPagePostsTheDefaultTexts()
        {
            // No page file exists for this host, so the stub answers 404. GetResponse throws, the
            // helper returns an empty page, and the job posts its default texts.
            string reply = new SubmitService().submitSeoData("www.nopage.example", "1", "2", "3", "4", "5", "6", "0", "0");
            AssertStored(reply, "submitSeoData", "domain", "www.nopage.example", "icpNum", "",
                "keywords", "[此网站没有定义关键字]", "description", "[此网站没有定义描述]", "bridge", "0");
        }

        [Fact]
        public void SubmitKeyWords()
        {
            NameValueCollection form = AssertStored(new SubmitService().submitKeyWords("www.example.com", "网站 优化&排名", "3"), "submitKeyWords",
                "domain", "www.example.com", "keywords", "网站 优化&排名", "rank", "3");
            AssertKey("submit", form["key"], 60);
        }

        [Fact]
        public void SubmitWords()
        {
            string reply = new SubmitService().submitWords("网站优化", "1", "2", "3", "4", "5");
            NameValueCollection form = AssertStored(reply, "submitWords", "keywords", "网站优化",
                "baiduindex", "1", "baidumobile", "2", "baidurelate", "3", "qihooindex", "4", "sogouindex", "5");
            // For this job the key is not time-based: it is md5("submit" + seed), where seed is
            // posted in the same form.
            Assert.Equal(Md5("submit" + form["seed"]), form["key"]);
        }

        [Fact]
        public void JobsReturnEmptyWhenTheServerIsUnreachable()
        {
            // Nothing is expected to listen on loopback port 1, so every request fails. Both jobs
            // must then return an empty string rather than throw.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            Assert.Equal("", new StatService().submitUser("30"));
            Assert.Equal("", new SubmitService().submitIcp("www.example.com", "12345"));
        }
    }
}
