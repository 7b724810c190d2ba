// Part of the stand-in for the FirebaseDatabase.net client (see FirebaseClient.cs).
namespace Firebase.Database.Streaming
{
    public enum FirebaseEventType
    {
        InsertOrUpdate,
        Delete
    }

    /// <summary>
    /// A change to one child of a followed node.
    /// </summary>
    public class FirebaseEvent<T>
    {
        public FirebaseEvent(string key, T obj, FirebaseEventType eventType)
        {
            Key = key;
            Object = obj;
            EventType = eventType;
        }

        public string Key { get; }
        public T Object { get; }
        public FirebaseEventType EventType { get; }
    }
}
