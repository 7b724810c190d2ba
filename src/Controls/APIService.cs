/*
 * Posts a push notification request as JSON over HTTP and reports only whether it succeeded.
 * sendNotification serializes the model, puts a Bearer authorization header on the instance's
 * client and waits for the POST to finish. A null model, a non-success status and any exception
 * all come back as false, so callers cannot tell these cases apart.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using WooTalk.Model;

namespace WooTalk.Controls
{
    public class APIService
    {
        /// <summary>
        /// Created once per service and reused for every send, so its default headers carry over
        /// from one call to the next.
        /// </summary>
        HttpClient _client;

        public APIService()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// Sends the notification.
        /// </summary>
        /// <param name="sendNotificationModel">The send notification model.</param>
        /// <returns>bool</returns>
        public bool sendNotification(SendNotificationModel sendNotificationModel)
        {
            try
            {
                if (sendNotificationModel != null)
                {
                    var data = JsonConvert.SerializeObject(sendNotificationModel);

                    byte[] bytes = Encoding.UTF8.GetBytes(data);
                    // Set on the client's default headers rather than on this request, so each
                    // call replaces it and later requests from this client send it too.
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "YOUR_ONESIGNAL_REST_API_KEY");


                    var content = new ByteArrayContent(bytes);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // The ONESIGNAL_API_URL environment variable overrides the endpoint, and the
                    // built-in URL is used only when it is unset. Reading Result blocks the
                    // calling thread until the response arrives.
                    var response = _client.PostAsync(Environment.GetEnvironmentVariable("ONESIGNAL_API_URL") ?? "https://onesignal.com/api/v1/notifications", content).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                // Serialization, network and HTTP errors all end here.
                return false;
            }


        }
    }
}
