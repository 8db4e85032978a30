using System.Windows.Messaging;

namespace WebViewer
{
    /// <summary>
    /// Sends a message to the page's receiver of the given name through Silverlight local messaging.
    /// </summary>
    public class SilverlightLink
    {
        LocalMessageSender _sender;

        public SilverlightLink(string receiverName)
        {
            _sender = new LocalMessageSender(receiverName);
        }

        public void Send(string message)
        {
            _sender.SendAsync(message);
        }
    }
}
