// Stand-in for the statistics server (stats.example), the SEO data server (seo-data.example) and
// the sites whose page SubmitService.submitSeoData reads; it is none of those servers. Clients
// reach it as their HTTP proxy, so the host names in the code stay as they are.
// Usage: StubServer.exe [PORT]   (default 8080)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace StubServer
{
    public class Program
    {
        // Every submission kept, in the order it came.
        public static readonly List<NameValueCollection> Submissions = new List<NameValueCollection>();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Start(port);
            Console.WriteLine("StubServer listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            // Under Mono only the + or * host matches proxy-form requests.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return; // the listener was stopped
                    }
                    Serve(context);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string target = request.Url.Host + request.Url.AbsolutePath;
            string page = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites", request.Url.Host + ".html");
            byte[] reply;
            if (request.HttpMethod == "POST" && (target == "stats.example/site/index" || target == "seo-data.example/submit/"))
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
                int held;
                lock (Submissions)
                {
                    Submissions.Add(form);
                    held = Submissions.Count;
                }
                Console.WriteLine(target + " " + body);
                reply = Encoding.UTF8.GetBytes("stored " + (form["action"] ?? form["cmd"]) + " (" + held + " held)");
            }
            else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/" && File.Exists(page))
            {
                context.Response.ContentType = "text/html; charset=utf-8";
                reply = File.ReadAllBytes(page);
            }
            else
            {
                context.Response.StatusCode = 404;
                reply = Encoding.UTF8.GetBytes("not found");
            }
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }
}
