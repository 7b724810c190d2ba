/*
 * Pairs users at random into chat rooms. A search first sends a push notification, then looks for
 * an Open room created by someone else. If one exists, it claims a random one by closing it and
 * writing the current user as User2. Otherwise it creates its own Open room and polls it until
 * another user fills User2 or the search is cancelled. room_id and cancelflag are shared by the
 * search, the polling loop and cancelCommand, which deletes the room named by room_id, while the
 * two visibility flags switch the view between idle and connecting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using WooTalk.Model;
using WooTalk.Controls;
using Firebase.Database;
using Firebase.Database.Query;
using Firebase.Database.Streaming;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace WooTalk.ViewModel
{
    public class HomePageViewModel : BaseViewModel
    {
        public INavigation Navigation { get; set; }

        private bool _cancelflag = false;
        private bool _startbtn_visible_flag = false;
        private bool _connecting_flag = false;


        /// <summary>
        /// Not bound to the view, so it raises no change notification. It is the signal that ends
        /// SearchRooms' polling loop and keeps it from opening the chat page.
        /// </summary>
        public bool cancelflag
        {
            get { return _cancelflag; }
            set
            {
                _cancelflag = value;
            }
        }
        public bool startbtn_visible_flag
        {
            get { return _startbtn_visible_flag; }
            set
            {
                _startbtn_visible_flag = value;
                OnPropertyChanged("startbtn_visible_flag");
            }
        }

        public bool connecting_flag
        {
            get { return _connecting_flag; }
            set
            {
                _connecting_flag = value;
                OnPropertyChanged("connecting_flag");
            }
        }
        private FirebaseClient firebase;

        /// <summary>
        /// A nested copy of the room record shape. Inside this class the name Rooms resolves to
        /// this type rather than WooTalk.ViewModel.Rooms, and both serialize to the same fields.
        /// </summary>
        public class Rooms
        {
            public Guid RoomID { get; set; }
            public Chats Chats { get; set; }
            public string Status { get; set; }
            public string User1 { get; set; }
            public string User2 { get; set; }
        }
        public ICommand searchCommand { get; set; }
        public ICommand cancelCommand { get; set; }

        public ICommand settingCommand { get; set; }

        public int random_room;

        /// <summary>
        /// RoomID of the room being joined or waited on. deleteRoom and the polling loop both find
        /// the record by it.
        /// </summary>
        public String room_id = "";
        /// <summary>
        /// The application property curr_user_GUID must exist before construction, since it is read
        /// here and indexing a missing key throws.
        /// </summary>
        public HomePageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            firebase = new FirebaseClient("https://chat-db.example/");
            Console.WriteLine("HomnePage User:");
            Console.WriteLine("HomnePage User:" + Application.Current.Properties["curr_user_GUID"].ToString());
            searchCommand = new Command(searchcmd);
            cancelCommand = new Command(cancelcmd);
            settingCommand = new Command(settingcmd);
            connecting_flag = false;
            startbtn_visible_flag = true;
        }

        /// <summary>
        /// Returns a fresh command on each read. Its string parameter is parsed as a URI and handed
        /// to the device to open.
        /// </summary>
        public ICommand termsandconditionsCommand
        {
            get
            {

                return new Command<string>((url) =>
                {

                    Device.OpenUri(new Uri(url));
                });
            }

        }

        private async void settingcmd(object obj)
        {
            Console.WriteLine(Navigation.NavigationStack.Count);
            await Navigation.PushAsync(new MainPage(1));
        }
        /// <summary>
        /// Shows the start button again and sets cancelflag so a running poll stops after its
        /// current read. It then deletes the room in room_id without waiting for that to finish.
        /// </summary>
        private void cancelcmd(object obj)
        {
            startbtn_visible_flag = true;
            connecting_flag = false;
            cancelflag = true;
            deleteRoom();
        }
        /// <summary>
        /// Switches the view to connecting before the search. If the search throws, the view
        /// returns to idle; on success SearchRooms resets the flags itself.
        /// </summary>
        private async void searchcmd(object obj)
        {
            cancelflag = false;
            startbtn_visible_flag = false;
            connecting_flag = true;
            try
            {
                await SearchRooms();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:" + ex.ToString());
                connecting_flag = false;
                startbtn_visible_flag = true;
            }

        }


        public ObservableCollection<Person> RetrieveFriendsList()
        {
            var result = firebase.Child("Users").AsObservable<Person>().AsObservableCollection();

            return result;

        }

        /// <summary>
        /// room_id is set before the post so cancelling and polling can find the new record. An
        /// empty User2 marks the room as waiting for a partner.
        /// </summary>
        public async Task RoomCreation()
        {
            var room = new Rooms();
            room.RoomID = Guid.NewGuid();
            room.Status = "Open";
            room.User1 = Application.Current.Properties["curr_user_GUID"].ToString();
            room.User2 = "";
            room_id = room.RoomID.ToString();
            await firebase.Child("Rooms").PostAsync(JsonConvert.SerializeObject(room));
            

        }

        public async void deleteRoom()
        {
            try
            {
                var toUpdateStatus = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == room_id).FirstOrDefault();
                await firebase.Child("Rooms").Child(toUpdateStatus.Key).DeleteAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:"+ex.ToString());
            }
        }
        /// <summary>
        /// The filtered records are copied into new Rooms objects, which drops their database keys.
        /// For that reason the chosen room is looked up again by RoomID to get the key the update
        /// needs.
        /// </summary>
        public async Task SearchRooms()
        {
            sendNotification();

            List<Rooms> roomList = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.Status.ToString() == "Open" && a.Object.User1 != Application.Current.Properties["curr_user_GUID"].ToString())
                                  .Select(item => new Rooms()
                                  {
                                      RoomID = item.Object.RoomID,
                                      Status = item.Object.Status,
                                      User1 = item.Object.User1,
                                      User2 = item.Object.User2
                                  }).ToList();

            if (roomList.Count != 0)
            {
                Random rnd = new Random();
                // The upper bound of Next is exclusive, so with 3 rooms it returns 1, 2 or 3. The
                // decrement below then yields an index from 0 to 2.
                random_room = rnd.Next(1, roomList.Count + 1);
                random_room--;
                Console.WriteLine("message");
                Console.WriteLine("Count" + roomList.Count.ToString());
                Console.WriteLine("random_room" + random_room.ToString());
                Console.WriteLine("Room ID" + roomList[random_room].RoomID.ToString());
                room_id = roomList[random_room].RoomID.ToString();

                var toUpdateStatus = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == room_id).FirstOrDefault();
                Console.WriteLine("Allocated Room ID" + toUpdateStatus.Object.RoomID.ToString());
                toUpdateStatus.Object.Status = "Closed";
                toUpdateStatus.Object.User2 = Application.Current.Properties["curr_user_GUID"].ToString();
                // Writes the whole record back under its key. Status Closed keeps later searches
                // from picking this room.
                await firebase.Child("Rooms").Child(toUpdateStatus.Key).PutAsync(toUpdateStatus.Object);

                await Application.Current.MainPage.Navigation.PushAsync(new ChatPage(toUpdateStatus.Object.RoomID.ToString()));
                cancelflag = false;
                connecting_flag = false;
                startbtn_visible_flag = true;
            }
            else
            {
                await RoomCreation();
                //Polling to check
                string second_user;
                // Each pass re-reads every room with no pause, and cancelflag is checked only at
                // the end of a pass. If cancelcmd's delete has already removed the room, refresh
                // is null and the exception reaches the catch in searchcmd.
                do
                {
                    var refresh = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == room_id).FirstOrDefault();
                    Console.WriteLine("Second User:" + refresh.Object.User2);
                    second_user = refresh.Object.User2.ToString();
                    room_id = refresh.Object.RoomID.ToString();
                } while (cancelflag != true && (second_user.Equals("") || second_user.Equals(null)));
                // After cancellation the page stays where it is, since cancelcmd has already reset
                // the view flags.
                if (cancelflag!=true)
                {
                    cancelflag = false;
                    connecting_flag = false;
                    startbtn_visible_flag = true;
                    await Application.Current.MainPage.Navigation.PushAsync(new ChatPage(room_id));
                }
                
            }

        }

        /// <summary>
        /// Runs on every search before any room is examined, so the notification goes out whether
        /// this user joins a room or waits in a new one. It targets the segment named in the list,
        /// not specific users.
        /// </summary>
        private void sendNotification()
        {
            APIService _apiService = new APIService();
            SendNotificationModel sendNotificationModel = new SendNotificationModel();
            Contents contents = new Contents();
            List<string> list = new List<string>();

            sendNotificationModel.app_id = "YOUR_ONESIGNAL_APP_ID";
            sendNotificationModel.large_icon = "https://images.example/icon.jpg";
            sendNotificationModel.title = "WooTalk";
            contents.en = "Someone is waiting for you";
            list.Add("Subscribed Users");
            sendNotificationModel.contents = contents;
            sendNotificationModel.included_segments = list;
            _apiService.sendNotification(sendNotificationModel);
        }
    }
}
