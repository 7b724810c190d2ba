// Part of the stand-in for the FirebaseDatabase.net client (see FirebaseClient.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database.Streaming;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database.Query
{
    /// <summary>
    /// A node of the database, reached from the root by Child calls.
    /// </summary>
    public class ChildQuery
    {
        static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

        readonly FirebaseClient client;
        readonly string path;

        internal ChildQuery(FirebaseClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        public ChildQuery Child(string name)
        {
            return new ChildQuery(client, path + "/" + name);
        }

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            return (await ReadChildren()).Select(c => new FirebaseObject<T>(c.Key, c.Value.ToObject<T>())).ToList();
        }

        /// <summary>
        /// Adds the value as a new child under a key that the server makes; answers that key.
        /// </summary>
        public async Task<FirebaseObject<string>> PostAsync(string json, bool generateKeyOffline = true)
        {
            // generateKeyOffline is ignored and the key comes from the server's POST answer,
            // whereas the library by default makes the key itself and writes it with PUT.
            var answer = JObject.Parse(await Send(HttpMethod.Post, json));
            return new FirebaseObject<string>((string)answer["name"], json);
        }

        public Task PutAsync<T>(T obj)
        {
            return Send(HttpMethod.Put, JsonConvert.SerializeObject(obj));
        }

        public Task DeleteAsync()
        {
            return Send(HttpMethod.Delete);
        }

        /// <summary>
        /// Follows the node by reading it again and again: an event for each child that appears or
        /// changes, and one for each child that goes.
        /// </summary>
        public IObservable<FirebaseEvent<T>> AsObservable<T>()
        {
            // Polls every half second instead of holding the streaming connection that the library
            // opens, so a change shows only at the next read.
            return Observable.Create<FirebaseEvent<T>>(async (observer, token) =>
            {
                var known = new Dictionary<string, string>();
                while (!token.IsCancellationRequested)
                {
                    var children = await ReadChildren();
                    foreach (var key in known.Keys.Except(children.Keys).ToList())
                    {
                        known.Remove(key);
                        observer.OnNext(new FirebaseEvent<T>(key, default(T), FirebaseEventType.Delete));
                    }
                    foreach (var child in children)
                    {
                        var json = child.Value.ToString(Formatting.None);
                        if (known.TryGetValue(child.Key, out var seen) && seen == json)
                        {
                            continue;
                        }
                        known[child.Key] = json;
                        observer.OnNext(new FirebaseEvent<T>(child.Key, child.Value.ToObject<T>(), FirebaseEventType.InsertOrUpdate));
                    }
                    await Task.Delay(PollInterval, token);
                }
            });
        }

        async Task<Dictionary<string, JToken>> ReadChildren()
        {
            var node = JToken.Parse(await Send(HttpMethod.Get)) as JObject;
            return node == null ? new Dictionary<string, JToken>() : node.Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        async Task<string> Send(HttpMethod method, string json = null)
        {
            var request = new HttpRequestMessage(method, client.BaseUrl + "/" + path + ".json");
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            var response = await client.Http.SendAsync(request);
            // Failures throw HttpRequestException here, where the library throws its
            // FirebaseException.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
