using Xamarin.Forms;

namespace WooTalk
{
    /// <summary>
    /// The start: shows the login layout of MainPage inside a NavigationPage.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new MainPage(0));
        }
    }
}
