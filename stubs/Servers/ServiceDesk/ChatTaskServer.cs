// Stands in for the ServiceDesk chat task service (/SD.CreateChatTask/ChatTask.asmx): creates chat tasks.
using System;
using SD.Components.ServiceDeskCreateChatTask;

namespace Servers.ServiceDesk
{
    public class ChatTaskServer
    {
        public const string ServicePath = "/SD.CreateChatTask/ChatTask.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(ChatTask));
        private int count;

        /// <summary>A task inviting the participant to the chat room; returns its tracking id (CT-nnnnnn).</summary>
        public string CreateChatTask(string ChatRoom, string ChatURL, string InvitedParticipant, string Requester)
        {
            if (string.IsNullOrEmpty(ChatRoom) || string.IsNullOrEmpty(InvitedParticipant))
            {
                throw new ArgumentException("A chat task needs a chat room and an invited participant.");
            }
            string trackingId = "CT-" + System.Threading.Interlocked.Increment(ref count).ToString("D6");
            ServiceDeskStore.Register(Guid.NewGuid().ToString(), trackingId, "Chat in " + ChatRoom, Requester + " invites " + InvitedParticipant + " to " + ChatURL, "Waiting for " + InvitedParticipant);
            return trackingId;
        }
    }
}
