/*
 * Runs the user-name page and the Firebase records used to pair users into chat rooms. The
 * constructor loads any stored name and gender from Application.Current.Properties and picks
 * whether the login or the save button shows. On first use, login registers the user through
 * CreateUser, which stores a fresh GUID under curr_user_GUID, and then replaces the main page.
 * savebtn only rewrites the stored name and gender. RoomCreation and SearchRooms read that GUID,
 * so a user either claims a random open room opened by someone else or posts a new open room of
 * their own.
 */
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WooTalk.Model;
using WooTalk.ViewModel;
using Xamarin.Forms;


namespace WooTalk.ViewModel
{
   

    /// <summary>
    /// Shares the keys curr_user, curr_user_gender and curr_user_GUID with the rest of the app
    /// through Application.Current.Properties, and ChatTemplateSelector reads curr_user to tell
    /// incoming messages from outgoing ones.
    /// </summary>
    public class MainPageViewModel : BaseViewModel
    {
        #region variables

        //binding properties
        ObservableCollection<Person> _listperson = new ObservableCollection<Person>();
        string _txt_username = "";
        string _txt_gender = "";
       /// <summary>
       /// These two flags raise no change notification, so the values the constructor sets are the
       /// ones the view shows.
       /// </summary>
       bool _loginbtn_visiable_flag = false;
        bool _savebtn_visiable_flag = false;
        /// <summary>
        /// Zero-based index of the room picked by the last SearchRooms call that found an open
        /// room.
        /// </summary>
        public int random_room;
        //other variables

        FirebaseClient firebase;
        public string curr_user = "";
        /// <summary>
        /// Set by SearchRooms to the claimed room's ID, and left unchanged when no open room is
        /// found and a new one is created instead.
        /// </summary>
        public string room_id = "";
        #endregion

        public ObservableCollection<Person> listperson
        {
            get { return _listperson; }
            // Assigning a whole new collection raises listperson, and GetAllUsers and
            // GetOnlineUsers rely on this to refresh the view.
            set { _listperson = value; OnPropertyChanged("listperson"); }
        }

        public string txt_username
        {
            get { return _txt_username; }
            set
            {
                _txt_username = value;

            }
        }

        public string txt_gender
        {
            get { return _txt_gender; }
            set
            {
                // An empty string becomes "M", and any other value is kept as given.
                if (value.Equals("") || value.Equals(null))
                {
                    _txt_gender = "M";
                }
                else
                {
                    _txt_gender = value;
                }
            }
        }
        public bool loginbtn_visiable_flag
        {
            get { return _loginbtn_visiable_flag; }
            set { _loginbtn_visiable_flag = value; }
        }


        public bool savebtn_visiable_flag
        {
            get { return _savebtn_visiable_flag; }
            set { _savebtn_visiable_flag = value; }
        }
        public ICommand loginCommand { get; set; }
        public ICommand saveCommand { get; set; }
        public INavigation Navigation { get; set; }
        /// <summary>
        /// A nonzero value shows the save button for an already-named user, and zero shows the
        /// login button.
        /// </summary>
        public MainPageViewModel(int value)
        {
            try
            {
                firebase = new FirebaseClient("https://chat-app-db.example/");
                loginCommand = new Command(login);
                saveCommand = new Command(savebtn);
                // Runs before the flags are chosen, and its own catch stops a missing stored key
                // from reaching the outer catch.
                curr_User();
                if (value != 0)
                {
                    loginbtn_visiable_flag = false;
                    savebtn_visiable_flag = true;
                } else
                {
                    loginbtn_visiable_flag = true;
                    savebtn_visiable_flag = false;
                }
            


            }
            catch(System.Exception ex)
            {
                // Any failure while building the client or the commands falls back to the login
                // layout.
                loginbtn_visiable_flag = true;
                savebtn_visiable_flag = false;
            }


        }



        /// <summary>
        /// Alters the User's current Name and Gender
        /// </summary>
        /// <param name="obj"></param>
        private void savebtn(object obj)
        {
            try
            {
                // Only the exact empty string is rejected, so a name made of spaces passes.
                if (!txt_username.Equals(""))
                {
                    
                    // Only the local properties change. The Firebase user record keeps the name it
                    // was created with.
                    Application.Current.Properties["curr_user"] = txt_username;
                    Application.Current.Properties["curr_user_gender"] = txt_gender;
                    Application.Current.MainPage.DisplayAlert("Success", "Username saved successfully", "Ok");

                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Alert", "Username should not be empty", "Ok");
                }

            }
            catch (System.Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Alert", "oops!sorry something went wrong ", "Ok");
            }
        }
        /// <summary>
        /// Navigation to the HomePage after User named himself
        /// </summary>
        /// <param name="obj"></param>
        async void login(object obj)
        {
            try
            {
                if (!txt_username.Equals(""))
                {
                   

                    // With no stored name, this login registers a new user record. Later logins
                    // only overwrite the stored name. CreateUser is awaited, so a failed post
                    // reaches this catch and the page stays.
                    if (!Application.Current.Properties.ContainsKey("curr_user"))
                    {
                        await CreateUser();

                    }
                    else
                    {
                        Application.Current.Properties["curr_user"] = txt_username;
                    }

                    System.Console.WriteLine("Usrename:" + txt_username);
                    System.Console.WriteLine("gender:" + txt_gender);
                    // Assigning MainPage instead of pushing a page makes HomePage the new root, so
                    // there is no back step to this page.
                    Application.Current.MainPage = new NavigationPage(new HomePage());
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Username should not be empty", "Ok");
                }

            }
            catch (System.Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", "oops!sorry something went wrong ", "Ok");
            }
        }

        /// <summary>
        /// Setting the current user global name and gender 
        /// </summary>
        private void curr_User()
        {
            try
            {
                // When curr_user is missing, the indexer throws before gender is read, so both
                // fields keep their empty defaults.
                txt_username = Application.Current.Properties["curr_user"].ToString();
                txt_gender = Application.Current.Properties["curr_user_gender"].ToString();


            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Properties null issue");
            }
        }


        /// <summary>
        /// Gets all the Users available
        /// </summary>
        /// <returns></returns>
        public async Task<List<Person>> GetAllUsers()
        {
            // Takes one snapshot of every child under Users and copies the four fields into new
            // Person objects.
            var user = (await firebase
              .Child("Users")
              .OnceAsync<Person>()).Select(item => new Person
              {
                  Name = item.Object.Name,
                  Id = item.Object.Id,
                  Gender = item.Object.Gender,
                  Status = item.Object.Status
              }).ToList();
            // Callers get the users through listperson, because the returned task completes with
            // null.
            listperson = new ObservableCollection<Person>(user);
            return null;
        }

        /// <summary>
        /// Creates a New User
        /// </summary>
        /// <returns></returns>
        public async Task CreateUser()
        {
            // Name and gender are stored locally first and then read back into the record. The new
            // GUID is kept under curr_user_GUID for RoomCreation and SearchRooms to read later.
            Person p = new Person();
            Application.Current.Properties["curr_user"] = txt_username;
            Application.Current.Properties["curr_user_gender"] = txt_gender;
            p.Name = Application.Current.Properties["curr_user"].ToString();
            p.Gender = Application.Current.Properties["curr_user_gender"].ToString();
            p.Id = System.Guid.NewGuid();
            Application.Current.Properties["curr_user_GUID"] = p.Id;
            // "O" is the status value that GetOnlineUsers filters on.
            p.Status = "O";
            // Adds the serialized record under a newly generated child key of Users.
            await firebase
            .Child("Users")
            .PostAsync(JsonConvert.SerializeObject(p), true);

        }

        /// <summary>
        /// Gets all Online Users
        /// </summary>
        /// <returns></returns>
        public async Task<List<Person>> GetOnlineUsers()
        {
            // Same snapshot and projection as GetAllUsers, keeping only the records whose Status
            // is "O".
            var user = (await firebase
              .Child("Users")
              .OnceAsync<Person>()).Where(item => item.Object.Status == "O").Select(item => new Person
              {
                  Name = item.Object.Name,
                  Id = item.Object.Id,
                  Gender = item.Object.Gender,
                  Status = item.Object.Status
              }).ToList();
            listperson = new ObservableCollection<Person>(user);
            return null;

        }

        /// <summary>
        /// Creates a Room
        /// </summary>
        /// <returns></returns>
        public async Task RoomCreation()
        {
            // An Open room with this user as User1 and an empty User2 is the shape that
            // SearchRooms run by other users looks for.
            Rooms room = new Rooms();
            room.RoomID = System.Guid.NewGuid();
            room.Status = "Open";
            // Throws unless curr_user_GUID has been stored by CreateUser.
            room.User1 = Application.Current.Properties["curr_user_GUID"].ToString();
            room.User2 = "";
            await firebase.Child("Rooms").PostAsync(JsonConvert.SerializeObject(room), true);

        }

        /// <summary>
        /// Searches for A Room if Available else Creates a New Room
        /// </summary>
        /// <returns></returns>
        public async Task SearchRooms()
        {
            // This reads every room and keeps only those whose Status is "Open" and that another
            // user opened.
            List<Rooms> openrooms = (await firebase
              .Child("Rooms")
              .OnceAsync<Rooms>()).Where(a => a.Object.Status.ToString() == "Open" && a.Object.User1 != Application.Current.Properties["curr_user_GUID"].ToString()).Select(item => new Rooms
              {
                  RoomID = item.Object.RoomID,
                  Status = item.Object.Status,
                  User1 = item.Object.User1,
                  User2 = item.Object.User2
              }).ToList();
            if(openrooms.Count!=0) 
            {
                Random rnd = new Random();
                // Next(1, Count + 1) returns a value from 1 to Count, and subtracting one turns it
                // into an index. With three open rooms the index is 0, 1 or 2.
                random_room = rnd.Next(1, openrooms.Count + 1);
                 random_room = random_room - 1;
                System.Console.WriteLine("message");
                System.Console.WriteLine("Count" + openrooms.Count.ToString());
                System.Console.WriteLine("random_room" + random_room.ToString());
                System.Console.WriteLine("Room ID" + openrooms[random_room].RoomID.ToString());
                room_id = openrooms[random_room].RoomID.ToString();
                // Rooms is read a second time to get the chosen room's Firebase key, because the
                // projected list keeps only the object fields. The match is by RoomID, and the
                // first hit is taken.
                var toUpdateStatus = (await firebase.Child("Rooms").OnceAsync<Rooms>()).Where(a => a.Object.RoomID.ToString() == room_id).FirstOrDefault();
            
                System.Console.WriteLine("Allocated Room ID" + toUpdateStatus.Object.RoomID.ToString());
              

                // Closing the room and filling User2 before writing the whole object back under
                // its key makes later searches skip this room.
                toUpdateStatus.Object.Status = "Closed";
                toUpdateStatus.Object.User2 = Application.Current.Properties["curr_user_GUID"].ToString();
                await firebase.Child("Rooms")
                      .Child(toUpdateStatus.Key)
                      .PutAsync(toUpdateStatus.Object);


            }
            else
            {
             // With no open room, the caller opens a new one as User1.
             await RoomCreation();
            }
           
          
           


        }



    }
}
