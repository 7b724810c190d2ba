using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// The app is one static Application: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WooTalk.Tests
{
    /// <summary>
    /// Each test gets a CloudServer of its own and a phone with a new properties file, set up as
    /// the Phone program does it.
    /// </summary>
    public abstract class PhoneTest
    {
        protected readonly CloudServer.CloudServer server;
        protected readonly string serverUrl;
        protected readonly string propertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        protected readonly ConcurrentQueue<string> printed = new ConcurrentQueue<string>();
        protected readonly HttpClient http = new HttpClient();
        protected Phone.Phone phone;

        protected PhoneTest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new CloudServer.CloudServer(port);
            serverUrl = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST", $"127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("ONESIGNAL_API_URL", serverUrl + "api/v1/notifications");
            StartPhone();
        }

        protected void StartPhone()
        {
            phone = new Phone.Phone(propertiesFile);
            phone.Output = printed.Enqueue;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            for (var tries = 0; tries < 100 && !condition(); tries++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        protected void WaitForScreen(string text)
        {
            WaitFor(() => phone.Screen().Contains(text));
        }

        protected void LogIn(string name)
        {
            phone.Do("type 1 " + name);
            phone.Do("tap Login");
            WaitForScreen("[Start]");
        }

        /// <summary>A request to the CloudServer, as another phone would make it; answers its JSON.</summary>
        protected JToken Send(HttpMethod method, string path, object value = null)
        {
            var request = new HttpRequestMessage(method, serverUrl + path + ".json");
            if (value != null)
            {
                request.Content = new StringContent(JToken.FromObject(value).ToString(), Encoding.UTF8);
            }
            return JToken.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
        }

        protected JToken Read(string path)
        {
            return Send(HttpMethod.Get, path);
        }

        /// <summary>The rooms on the CloudServer, by key.</summary>
        protected JObject Rooms()
        {
            return Read("Rooms") as JObject ?? new JObject();
        }

        /// <summary>Alice logs in and her search joins the room that a partner has opened.</summary>
        protected string JoinOpenRoom()
        {
            var key = (string)Send(HttpMethod.Post, "Rooms", new { RoomID = Guid.NewGuid(), Status = "Open", User1 = "partner", User2 = "" })["name"];
            LogIn("Alice");
            phone.Do("tap Start");
            WaitForScreen("== ChatPage");
            return key;
        }
    }
}
