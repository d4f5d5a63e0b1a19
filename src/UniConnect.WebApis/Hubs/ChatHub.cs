using Microsoft.AspNetCore.SignalR;
using UniConnect.Chats.Packets;

namespace UniConnect.Chats.Hubs
{
    /// <summary>
    /// Relays each event of the chats to every other connected client.
    /// </summary>
    public class ChatHub : Hub
    {
        #region Methods

        /// <summary>
        /// Relays a sent message.
        /// </summary>
        public Task SendPrivateMessage(ChatPacket packet) => Clients.Others.SendAsync(nameof(SendPrivateMessage), packet);

        /// <summary>
        /// Relays that a user opened the chat list.
        /// </summary>
        public Task updateotherstatus(string sessionId, long userId) => Clients.Others.SendAsync(nameof(updateotherstatus), sessionId, userId);

        /// <summary>
        /// Relays a group's new name.
        /// </summary>
        public Task OnGroupNameChanged(Requests.ChatGroup chatGroup, string sessionId) => Clients.Others.SendAsync(nameof(OnGroupNameChanged), chatGroup, sessionId);

        /// <summary>
        /// Relays a group's new photo.
        /// </summary>
        public Task ChangeProfileImage(Requests.ChatGroup chatGroup, string sessionId) => Clients.Others.SendAsync(nameof(ChangeProfileImage), chatGroup, sessionId);

        /// <summary>
        /// Relays a participant's removal from a group.
        /// </summary>
        public Task RemoveParticipants(string sessionId, long chatGroupId, long recipientId) => Clients.Others.SendAsync(nameof(RemoveParticipants), sessionId, chatGroupId, recipientId);

        #endregion
    }
}
