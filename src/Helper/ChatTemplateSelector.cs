using WooTalk.Model;
using WooTalk.Views.Cells;
using Xamarin.Forms;

namespace WooTalk.Helper
{
    /// <summary>
    /// Helper class which has the logic to decide whether to use incomingViewCell or outgoingViewCell
    /// </summary>
    /// <seealso cref="Xamarin.Forms.DataTemplateSelector" />
    public class ChatTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the incoming data template.
        /// </summary>
        /// <value>
        /// The incoming data template.
        /// </value>
        public DataTemplate incomingDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the outgoing data template.
        /// </summary>
        /// <value>
        /// The outgoing data template.
        /// </value>
        public DataTemplate outgoingDataTemplate { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ChatTemplateSelector"/> class.
        /// </summary>
        public ChatTemplateSelector()
        {
            this.incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            this.outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
        }
        /// <summary>
        /// This method decides whether the entry ChatMessage has been sent by current user or someone else
        /// if user name doesn't match with current user name then returns a incomingDataTemplate
        /// else returns a outgoingDataTemplate.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns>
        /// The required data template.
        /// </returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // This requires "curr_user" in Properties. The lookup throws when it was never saved,
            // and it runs for every item shown.
            var currentUser = Application.Current.Properties["curr_user"].ToString();
            var messageVm = item as Chats;
            if (messageVm == null)
            {
                // Items that are not Chats use the outgoing cell.
                return outgoingDataTemplate;
            }

            // Sides are decided by name alone. Any message whose user equals the stored name is
            // drawn as outgoing, including one from a different user with the same name.
            return messageVm.user.ToString() != currentUser ? incomingDataTemplate : outgoingDataTemplate;
        }
    }
}
