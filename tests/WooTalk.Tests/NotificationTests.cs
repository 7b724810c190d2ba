/*
 * Checks the notification that a search posts to the CloudServer and that sendNotification reports
 * failure when the server answers an error.
 */
using System;
using System.Linq;
using WooTalk.Controls;
using WooTalk.Model;
using Xunit;

namespace WooTalk.Tests
{
    public class NotificationTests : PhoneTest
    {
        [Fact]
        public void SearchPostsTheNotification()
        {
            JoinOpenRoom();
            // Single means the search posted exactly one notification.
            var notification = server.Notifications.Single();
            Assert.Equal("YOUR_ONESIGNAL_APP_ID", (string)notification["app_id"]);
            Assert.Equal("https://images.example/icon.jpg", (string)notification["large_icon"]);
            Assert.Equal("Someone is waiting for you", (string)notification["contents"]["en"]);
            Assert.Equal(new[] { "Subscribed Users" }, notification["included_segments"].Select(s => (string)s));
        }

        [Fact]
        public void SendNotificationIsFalseWhenTheServerAnswersAnError()
        {
            // This path is neither the notifications endpoint nor ends in .json, so the
            // CloudServer answers 404.
            Environment.SetEnvironmentVariable("ONESIGNAL_API_URL", serverUrl + "api/v1/missing");
            Assert.False(new APIService().sendNotification(new SendNotificationModel()));
        }
    }
}
