/*
 * xUnit tests that drive the chat app through a scripted phone and check the room and user records
 * it keeps on the server. Tapping Start opens a search that creates an open room with the user as
 * User1, or joins someone else's open room as User2. A room set to Closed with a partner moves the
 * app to ChatPage, and a deleted room returns it home. Other tests cover chat posting, the
 * disconnect prompt, and the view models called directly. The current user's id is read from
 * Application.Current.Properties, which a test may overwrite to act as another user.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WooTalk.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace WooTalk.Tests
{
    public class RoomTests : PhoneTest
    {
        /// <summary>
        /// This is read on every access, so reassigning the stored id changes what later assertions
        /// compare against.
        /// </summary>
        string MyId => Application.Current.Properties["curr_user_GUID"].ToString();

        [Fact]
        public void SearchOpensARoomAndPairsWhenAPartnerJoins()
        {
            LogIn("Alice");
            phone.Do("tap Start");
            WaitForScreen("Connecting...");
            // The room appears only after the search has run, so the test polls instead of reading
            // it right away.
            WaitFor(() => Rooms().Count == 1);
            var room = Rooms().Properties().Single();
            Assert.Equal("Open", (string)room.Value["Status"]);
            Assert.Equal(MyId, (string)room.Value["User1"]);

            // The test plays the partner by writing the room back as Closed with User2 filled. The
            // app should notice this and show ChatPage.
            room.Value["Status"] = "Closed";
            room.Value["User2"] = "partner";
            Send(HttpMethod.Put, "Rooms/" + room.Name, room.Value);
            WaitForScreen("== ChatPage");
        }

        [Fact]
        public void SearchPassesOverItsOwnOpenRoom()
        {
            LogIn("Alice");
            // This pre-seeds an open room owned by the same user. Two rooms that both stay Open
            // afterwards show that the search opened a new room instead of joining its own.
            Send(HttpMethod.Post, "Rooms", new { RoomID = Guid.NewGuid(), Status = "Open", User1 = MyId, User2 = "" });
            phone.Do("tap Start");
            WaitFor(() => Rooms().Count == 2);
            Assert.All(Rooms().Properties(), room => Assert.Equal("Open", (string)room.Value["Status"]));
            Assert.Contains("Connecting...", phone.Screen());
        }

        [Fact]
        public void SearchEndsWhenItsRoomIsGone()
        {
            LogIn("Alice");
            phone.Do("tap Start");
            WaitFor(() => Rooms().Count == 1);
            // The room is deleted on the server while the phone is still searching.
            Send(HttpMethod.Delete, "Rooms/" + Rooms().Properties().Single().Name);
            WaitForScreen("[Start]");
            Assert.DoesNotContain("Connecting...", phone.Screen());
        }

        [Fact]
        public void SearchJoinsAnOpenRoom()
        {
            // The returned key names the room that was joined. The room must now be Closed, with
            // the current user as User2.
            var key = JoinOpenRoom();
            Assert.Equal("Closed", (string)Rooms()[key]["Status"]);
            Assert.Equal(MyId, (string)Rooms()[key]["User2"]);
        }

        [Fact]
        public void CancelStopsTheSearchAndDeletesTheRoom()
        {
            LogIn("Alice");
            phone.Do("tap Start");
            WaitFor(() => Rooms().Count == 1);
            phone.Do("tap Cancel");
            WaitFor(() => Rooms().Count == 0);
            var screen = phone.Screen();
            Assert.Contains("[Start]", screen);
            Assert.DoesNotContain("Connecting...", screen);
        }

        [Fact]
        public void ChatPostsMessagesAndListsBothSides()
        {
            var key = JoinOpenRoom();
            Send(HttpMethod.Post, $"Rooms/{key}/Chats", new { user = "Bob", message = "hi", date_time = "now" });
            // The partner's message is expected with no indentation. The user's own message,
            // checked at the end, is expected after 22 spaces.
            WaitForScreen("\n hi\n");

            // Send is tapped once with nothing typed. Waiting for exactly two chats, and then
            // finding a single one from Alice, shows that the empty send posted nothing.
            phone.Do("tap send");
            phone.Do("type 1 hello");
            phone.Do("tap send");
            // The type pattern keeps the count check from running when the read result is not a
            // JObject.
            WaitFor(() => Read($"Rooms/{key}/Chats") is JObject chats && chats.Count == 2);
            var mine = ((JObject)Read($"Rooms/{key}/Chats")).Properties().Single(chat => (string)chat.Value["user"] == "Alice").Value;
            Assert.Equal("hello", (string)mine["message"]);
            Assert.False(string.IsNullOrEmpty((string)mine["date_time"]));
            WaitForScreen("\n" + new string(' ', 22) + "hello\n");
        }

        [Fact]
        public void BackAsksAndYesDisconnects()
        {
            JoinOpenRoom();
            phone.Do("back");
            WaitForScreen("Do you really want to disconnect?");
            // Answering no must leave both the chat page and the room in place.
            phone.Do("no");
            Assert.StartsWith("== ChatPage", phone.Screen());
            Assert.Equal(1, Rooms().Count);

            phone.Do("back");
            WaitForScreen("Do you really want to disconnect?");
            phone.Do("yes");
            WaitForScreen("[Start]");
            WaitFor(() => Rooms().Count == 0);
        }

        [Fact]
        public void SendAfterThePartnerLeftReturnsHome()
        {
            var key = JoinOpenRoom();
            // The room is removed on the server, as if the partner had left, before the user sends
            // a message.
            Send(HttpMethod.Delete, "Rooms/" + key);
            phone.Do("type 1 still there?");
            phone.Do("tap send");
            WaitForScreen("[Start]");
        }

        [Fact]
        public void ViewModelsListUsers()
        {
            LogIn("Alice");
            Send(HttpMethod.Post, "Users", new { Name = "Carol", Gender = "F", Status = "X", Id = Guid.NewGuid() });
            var viewModel = new MainPageViewModel(0);
            viewModel.GetAllUsers().Wait();
            // Carol, posted with Status X, appears among all users but not among online users.
            Assert.Equal(new[] { "Alice", "Carol" }, viewModel.listperson.Select(p => p.Name));
            viewModel.GetOnlineUsers().Wait();
            Assert.Equal(new[] { "Alice" }, viewModel.listperson.Select(p => p.Name));

            // The friends list keeps updating after it is returned: posting Dan grows it to three,
            // with Dan last.
            var home = (HomePageViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;
            var friends = home.RetrieveFriendsList();
            WaitFor(() => friends.Count == 2);
            Send(HttpMethod.Post, "Users", new { Name = "Dan", Gender = "M", Status = "O", Id = Guid.NewGuid() });
            WaitFor(() => friends.Count == 3 && friends[2].Name == "Dan");
        }

        [Fact]
        public void ViewModelSearchOpensThenJoinsARoom()
        {
            LogIn("Alice");
            var viewModel = new MainPageViewModel(0);
            viewModel.SearchRooms().Wait();
            WaitFor(() => Rooms().Count == 1);
            var key = Rooms().Properties().Single().Name;
            Assert.Equal("Open", (string)Rooms()[key]["Status"]);
            Assert.Equal(MyId, (string)Rooms()[key]["User1"]);

            // A second search by the same user opens another room instead of joining his own.
            viewModel.SearchRooms().Wait();
            WaitFor(() => Rooms().Count == 2);
            Assert.Equal("Open", (string)Rooms()[key]["Status"]);

            // Changing the stored id makes the next search come from a different user. That search
            // joins one of the open rooms, so exactly one room ends Closed, with this user as
            // User2.
            Application.Current.Properties["curr_user_GUID"] = "partner";
            viewModel.SearchRooms().Wait();
            var joined = Rooms().Properties().Single(room => (string)room.Value["Status"] == "Closed").Value;
            Assert.Equal("partner", (string)joined["User2"]);
        }
    }
}
