/*
 * SignalR hub that relays chat messages to all clients and, through Singleton, broadcasts each
 * message from the station's queue with its delivery tag as the sender name.
 */
using Microsoft.AspNet.SignalR;

namespace CALNELIA.Web.Controllers
{
    public class MessageHub : Hub
    {
        public MessageHub()
        {
            // Only the first call starts a subscription; later calls just replace the stored queue
            // name and callback.
            Singleton.Instance.Start($"{Utility.ConfigHelper.GetStr("Station.Code", "")}.Message", HandleMessage);
        }

        public void Send(string name, string message)
        {
            Clients.All.broadcastMessage(name, message);
        }

        private bool HandleMessage(string message, ulong tag)
        {
            Clients.All.broadcastMessage(tag.ToString(), message);
            return true;
        }
    }
}
