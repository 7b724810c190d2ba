// Stand-in for the FirebaseDatabase.net client, which NuGet does not serve here. It has only the
// members that WooTalk calls and speaks the Realtime Database's REST form: GET, PUT, POST and
// DELETE on <url>/<path>.json. With FIREBASE_DATABASE_EMULATOR_HOST=host:port set, every request
// goes to http://host:port/ instead of the address that the app names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Firebase.Database.Query;
using Firebase.Database.Streaming;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        internal readonly HttpClient Http = new HttpClient();
        internal readonly string BaseUrl;

        public FirebaseClient(string baseUrl)
        {
            var emulatorHost = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST");
            BaseUrl = string.IsNullOrEmpty(emulatorHost) ? baseUrl.TrimEnd('/') : "http://" + emulatorHost;
        }

        public ChildQuery Child(string name)
        {
            return new ChildQuery(this, name);
        }
    }

    /// <summary>
    /// One child of a node: its key and its value.
    /// </summary>
    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }

    public static class ObservableExtensions
    {
        /// <summary>
        /// A collection that follows the node: new children are added, changed ones replaced and
        /// removed ones dropped, in the node's order.
        /// </summary>
        public static ObservableCollection<T> AsObservableCollection<T>(this IObservable<FirebaseEvent<T>> observable)
        {
            var collection = new ObservableCollection<T>();
            var keys = new List<string>();
            observable.Subscribe(e =>
            {
                var index = keys.IndexOf(e.Key);
                if (e.EventType == FirebaseEventType.Delete)
                {
                    if (index >= 0)
                    {
                        keys.RemoveAt(index);
                        collection.RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    collection[index] = e.Object;
                }
                else
                {
                    keys.Add(e.Key);
                    collection.Add(e.Object);
                }
            }, error => { });
            return collection;
        }
    }
}
