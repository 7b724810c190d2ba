/*
 * Shape of a room record under the Rooms node, holding pairing status and both participants.
 */
using System;
using WooTalk.Model;

namespace WooTalk.ViewModel
{
    public class Rooms
    {
        public Guid RoomID { get; set; }

        public Chats Chats { get; set; }
        public string Status { get; set; }
        public string User1 { get; set; }
        public string User2 { get; set; }

    }
}
