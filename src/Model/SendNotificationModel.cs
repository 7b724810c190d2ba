/*
 * Shapes the JSON body of a push notification request, where each property name becomes a JSON
 * key. app_id starts empty while large_icon and title start with defaults, and included_segments
 * and contents stay null until a caller sets them.
 */
using System.Collections.Generic;

namespace WooTalk.Model
{
    public class SendNotificationModel
    {

        private string _app_id = "";
        public string app_id
        {
            get { return _app_id; }
            set
            {
                _app_id = value;

            }

        }
        private string _large_icon = "https://storage.example/launcher_foreground1.png";
        public string large_icon
        {
            get { return _large_icon; }
            set
            {
                _large_icon = value;

            }

        }
        private string _title = "WooTalk";
        public string title
        {
            get { return _title; }
            set
            {
                _title = value;

            }

        }
        /// <summary>
        /// Newtonsoft's default settings write an unset list as null.
        /// </summary>
        public List<string> included_segments { get; set; }
        public Contents contents { get; set; }



    }
    /// <summary>
    /// Serialized as the nested contents object inside the request body.
    /// </summary>
    public class Contents
    {
        public string en { get; set; }
    }
}
