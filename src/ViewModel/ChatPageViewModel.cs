/*
 * Backs one chat room's page. On construction it finds the room record whose RoomID matches the
 * given id and binds listchats to a live stream of that room's Chats node. sendCommand appends the
 * typed txtmessage as a new chat under the same node. Every lookup downloads all records under
 * Rooms and filters on RoomID, because the database key differs from the RoomID value. roomid must
 * be set before any lookup, and deleteRoom uses it to remove the whole room.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Firebase.Database;
using Firebase.Database.Query;
using Firebase.Database.Streaming;
using Newtonsoft.Json;
using Xamarin.Forms;
using WooTalk.Model;
using WooTalk;

using System.Collections.ObjectModel;

namespace WooTalk.ViewModel
{
    public class ChatPageViewModel : BaseViewModel
    {
        private ObservableCollection<Chats> _listchats = new ObservableCollection<Chats>();

        /// <summary>
        /// readMessage replaces the whole collection, so the setter raises a change notification to
        /// make the view rebind to the streamed collection.
        /// </summary>
        public ObservableCollection<Chats> listchats
        {
            get { return _listchats; }
            set
            {
                _listchats = value;
                OnPropertyChanged("listchats");
            }
        }
        private FirebaseClient firebase;
        public ICommand sendCommand { get; set; }
        private string _txtmessage = "";
        public String roomid = "";
        public string txtmessage
        {
            get { return _txtmessage; }
            set
            {
                _txtmessage = value;
                OnPropertyChanged("txtmessage");
            }
        }
        /// <summary>
        /// roomid is assigned before readMessage because the lookup filters on it. readMessage is
        /// async void, so the constructor returns while the view still holds the initial empty
        /// collection.
        /// </summary>
        public ChatPageViewModel(String p_roomid)
        {
            sendCommand = new Command(sendcmd);
            firebase = new FirebaseClient("https://chat-db.example/");
             roomid = p_roomid;
            readMessage();

        }

        /// <summary>
        /// Empty text is ignored. The chat is stamped with the current user from application
        /// properties and the local time, then posted as JSON under the room's Chats node, which
        /// gives it a new key. The box is cleared only after the post succeeds, and any failure,
        /// including no matching room, pops this page.
        /// </summary>
        private async void sendcmd(object obj)
        {
            try
            {

                if (!txtmessage.Equals(""))
                {
                    Chats ch = new Chats();
                    ch.user = Application.Current.Properties["curr_user"].ToString();
                    ch.message = txtmessage;
                    ch.date_time = DateTime.Now.ToString();

                    var myroom = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == roomid).FirstOrDefault();
                    myroom.Object.Chats = ch;

                    await firebase.Child("Rooms").Child(myroom.Key).Child("Chats").PostAsync(JsonConvert.SerializeObject(ch));

                    txtmessage = "";
                }
            }
            catch (Exception)
            {
                Application.Current.MainPage.Navigation.PopAsync();
            }
        }
        private async void readMessage()
        {

            try
            {
                var myroom = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == roomid).FirstOrDefault();
                // The collection fills and updates as stream events arrive, so the count logged
                // next shows only what has arrived so far.
                listchats = firebase.Child("Rooms").Child(myroom.Key).Child("Chats").AsObservable<Chats>().AsObservableCollection();
                Console.WriteLine("Count" + listchats.Count.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        public async void readMessageObserv()
        {
            try
            {
                firebase.Child("Users").AsObservable<Person>().AsObservableCollection();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        private async void getRoomDetails(string p_room_id)
        {
            try
            {
                var myroom = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == p_room_id).FirstOrDefault();
                Console.WriteLine("Allocated Room ID" + myroom.Object.RoomID.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Deletes the room record together with every chat stored under it. If no room matches,
        /// the null lookup throws and the exception is only logged.
        /// </summary>
        public async void deleteRoom()
        {
            try
            {
                var toUpdateStatus = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == roomid).FirstOrDefault();
                await firebase.Child("Rooms").Child(toUpdateStatus.Key).DeleteAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
