/*
 * Drives the app through the phone's text commands against each test's own CloudServer and checks
 * login and settings. Stored values are read both from the server's Users node and from
 * Application.Properties, and a quit followed by a new phone on the same properties file serves as
 * a restart.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace WooTalk.Tests
{
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void StartShowsTheLoginLayout()
        {
            var screen = phone.Screen();
            Assert.StartsWith("== MainPage", screen);
            Assert.Contains("[Login]", screen);
            Assert.DoesNotContain("[Save]", screen);
        }

        [Fact]
        public void LoginRegistersTheUserOnceAndTheNameStaysAfterARestart()
        {
            phone.Do("tap Login");
            WaitForScreen("Username should not be empty");
            phone.Do("yes");

            phone.Do("pick Female");
            LogIn("Alice");
            // Registration reaches the server asynchronously, so the test polls until Users has a
            // child.
            WaitFor(() => Read("Users").HasValues);
            var user = (JObject)((JObject)Read("Users")).Properties().Single().Value;
            Assert.Equal("Alice", (string)user["Name"]);
            Assert.Equal("F", (string)user["Gender"]);
            Assert.Equal("O", (string)user["Status"]);
            Assert.Equal(Application.Current.Properties["curr_user_GUID"].ToString(), (string)user["Id"]);

            // quit saves Application.Properties to the file that the next phone reads back.
            phone.Do("quit");
            StartPhone();
            Assert.Contains("1: Alice", phone.Screen());
            LogIn("Alicia");
            // A JObject enumerates its properties, so one property means the second login added no
            // user.
            Assert.Single((JObject)Read("Users"));
            Assert.Equal("Alicia", Application.Current.Properties["curr_user"]);
        }

        [Fact]
        public void SettingsSaveTheNameAndGender()
        {
            LogIn("Alice");
            phone.Do("tap Settings");
            WaitForScreen("[Save]");

            // "type 1 " splits into type, 1 and an empty word, which empties the first editor.
            phone.Do("type 1 ");
            phone.Do("tap Save");
            WaitForScreen("Username should not be empty");
            phone.Do("yes");

            phone.Do("type 1 Bob");
            phone.Do("pick Female");
            phone.Do("tap Save");
            WaitForScreen("Username saved successfully");
            Assert.Equal("Bob", Application.Current.Properties["curr_user"]);
            Assert.Equal("F", Application.Current.Properties["curr_user_gender"]);
        }

        [Fact]
        public void TermsAndConditionsOpenTheirAddress()
        {
            LogIn("Alice");
            phone.Do("tap Terms and conditions");
            Assert.Contains("Opening https://terms.example/", printed);
        }
    }
}
