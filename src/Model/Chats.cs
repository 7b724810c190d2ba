/*
 * Holds one chat message as three strings: its sender, its text and its timestamp.
 */
namespace WooTalk.Model
{
    public class Chats
    {
        public string user { get; set; }
        public string message { get; set; }
        public string date_time { get; set; }
    }
}
