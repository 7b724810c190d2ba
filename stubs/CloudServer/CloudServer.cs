// Stand-in for the outside servers that WooTalk talks to, on 127.0.0.1: the Firebase Realtime
// Database's REST API, over one JSON tree held in memory, and OneSignal's notifications endpoint,
// which prints each notification. Start: dotnet run -- <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public class CloudServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly JObject tree = new JObject();
        long lastKey;

        /// <summary>The notifications that have arrived, in order.</summary>
        public readonly List<JObject> Notifications = new List<JObject>();

        public static void Main(string[] args)
        {
            new CloudServer(int.Parse(args[0]));
            Console.WriteLine($"CloudServer on http://127.0.0.1:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public CloudServer(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                string answer;
                try
                {
                    lock (tree)
                    {
                        answer = Answer(request.HttpMethod, request.Url.AbsolutePath, body);
                    }
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = ex is KeyNotFoundException ? 404 : 400;
                    answer = new JObject { ["error"] = ex.Message }.ToString();
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        /// <summary>
        /// GET answers the node at the path (or null), PUT replaces it, POST adds a child under a new
        /// key that sorts in order of creation and answers that key, DELETE removes the node.
        /// </summary>
        string Answer(string method, string path, string body)
        {
            if (method == "POST" && path == "/api/v1/notifications")
            {
                Console.WriteLine("notification: " + body);
                Notifications.Add(JObject.Parse(body));
                // Answers one recipient and checks no API key, unlike OneSignal, which requires
                // its REST API key and counts the recipients reached.
                return new JObject { ["id"] = Guid.NewGuid().ToString(), ["recipients"] = 1 }.ToString();
            }
            if (!path.EndsWith(".json"))
            {
                throw new KeyNotFoundException("no such endpoint: " + path);
            }
            // Only the path is read, so query parameters that Firebase honours, such as auth or
            // orderBy, are ignored.
            var keys = path.Substring(0, path.Length - ".json".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            var parent = tree;
            foreach (var key in keys.SkipLast(1))
            {
                if (!(parent[key] is JObject child))
                {
                    if (method == "GET" || method == "DELETE")
                    {
                        return "null";
                    }
                    parent[key] = child = new JObject();
                }
                parent = child;
            }
            var last = keys.LastOrDefault();
            switch (method)
            {
                case "GET":
                    return (last == null ? tree : parent[last])?.ToString(Formatting.Indented) ?? "null";
                case "PUT":
                    parent[last] = JToken.Parse(body);
                    return body;
                case "POST":
                    if (!(parent[last] is JObject list))
                    {
                        parent[last] = list = new JObject();
                    }
                    // Keys are a dash and ten digits from a counter that restarts with the server,
                    // e.g. -0000000001, unlike Firebase's twenty-character push IDs; both sort by
                    // creation.
                    var name = "-" + (++lastKey).ToString("D10");
                    list[name] = JToken.Parse(body);
                    return new JObject { ["name"] = name }.ToString();
                case "DELETE":
                    parent.Remove(last);
                    return "null";
            }
            throw new InvalidOperationException("unknown method " + method);
        }
    }
}
