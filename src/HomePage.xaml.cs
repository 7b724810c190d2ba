/*
 * Shows the home page with a HomePageViewModel that is given the page's navigation.
 */
using WooTalk.ViewModel;
using Xamarin.Forms;

namespace WooTalk
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            BindingContext = new HomePageViewModel(Navigation);
        }
    }
}
