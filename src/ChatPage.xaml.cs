/*
 * Chat page whose view model is built from the room id; pressing back asks for confirmation and,
 * on yes, deletes the room before leaving.
 */
using System;
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using WooTalk.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WooTalk
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        public ChatPage(string room_id)
        {
            InitializeComponent();
            BindingContext = new ChatPageViewModel(room_id);
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The dialog runs in the dispatched lambda, so the method returns true at once and
                // blocks default back navigation; the page is popped only after a yes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await DisplayAlert("Alert!", "Do you really want to disconnect?", "Yes", "No");
                    if (answer)
                    {
                        // Depends on the BindingContext set in the constructor.
                        ChatPageViewModel vm = (BindingContext as ChatPageViewModel);
                        vm.deleteRoom();
                        await Navigation.PopAsync();
                    }
                });
                return true;
            }
            catch (Exception)
            {
                Navigation.PopAsync();
                return true;
            }
        }

        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
        {
            // Writes the enum name, such as MakeVisible, to the console.
            Console.WriteLine(position.ToString());
        }
    }
}
