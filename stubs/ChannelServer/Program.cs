// Stand-in for the channel manager service that ChannelManager posts to at http://localhost:3000.
// It keeps each POST body to /property, /roomType, /rate and /availability in memory under its
// path, prints "POST <path> <body>" and answers {"path":...,"count":...} with how many bodies it
// holds for that path. Any other path or method gets 404. It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ChannelServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var kept = new Dictionary<string, List<string>>() {
                { "/property", new List<string>() }, { "/roomType", new List<string>() },
                { "/rate", new List<string>() }, { "/availability", new List<string>() }
            };
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:3000/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:3000/");
            while (true) {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath;
                var response = context.Response;
                if (context.Request.HttpMethod == "POST" && kept.ContainsKey(path)) {
                    var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    kept[path].Add(body);
                    Console.WriteLine("POST {0} {1}", path, body);
                    var answer = Encoding.UTF8.GetBytes(String.Format("{{\"path\":\"{0}\",\"count\":{1}}}", path, kept[path].Count));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(answer, 0, answer.Length);
                }
                else {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }
    }
}
