/*
 * Builds the page's XAML view, then binds it to a view model created from the constructor's
 * integer.
 */
using WooTalk.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WooTalk
{
    public partial class MainPage : ContentPage
    {
        public MainPage(int value)
        {
            InitializeComponent();
            BindingContext = new MainPageViewModel(value);
        }
    }
}
