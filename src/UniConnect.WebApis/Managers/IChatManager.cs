using System.Data;
using Unibase.Platform.Data;
using UniConnect.Chats.Infos;
using UniConnect.Chats.Packets;

namespace UniConnect.Chats.Managers
{
    /// <summary>
    /// The chats of the caller: groups, members, messages and lists.
    /// </summary>
    public interface IChatManager
    {
        #region Groups and members

        /// <summary>Creates a group with the caller as its admin and the recipients as its members.</summary>
        Task<ActionResponse<ChatGroup>> SaveChatGroupAsync(ActionRequest request, Requests.ChatGroup obj);

        /// <summary>Gets a group.</summary>
        Task<SelectResponse<ChatGroup>> GetChatGroupAsync(SelectRequest request, long chatGroupId);

        /// <summary>Gets the group of two users with that privacy and, when not private, that name.</summary>
        Task<SelectResponse<ChatGroup>> GetChatGroupAsync(SelectRequest request, long fromUserId, long toUserId, bool isPrivate, string groupName);

        /// <summary>Gets GroupName, PhotoUrl and MessageLastUpdatedDate of the groups the caller shares with the contact.</summary>
        Task<DataTable> GetChatGroupsAsync(SelectRequest request, long contactId);

        /// <summary>Renames a group.</summary>
        Task<ActionResponse<ChatGroup>> ChangeGroupNameAsync(ActionRequest request, long chatGroupId, string groupName);

        /// <summary>Sets the photo of a group.</summary>
        Task<ActionResponse<ChatGroup>> ChangeProfileImageAsync(ActionRequest request, long chatGroupId, string photoUrl);

        /// <summary>Gets the members of a group.</summary>
        Task<SelectResponse<List<ChatRecipient>>> GetChatRecipientsbyChatGroupIdAsync(SelectRequest request, long chatGroupId);

        /// <summary>Gets one member of a group.</summary>
        Task<SelectResponse<ChatRecipient>> GetChatRecipientAsync(SelectRequest request, long chatGroupId, long recipientId);

        /// <summary>Makes or unmakes a member an admin.</summary>
        Task<ChatRecipient> UpdateAdminStatusAsync(ActionRequest request, long chatGroupId, long recipientId, bool isAdmin);

        /// <summary>Toggles the caller's mute of a group.</summary>
        Task<ActionResponse<ChatRecipient>> MuteNotificationAsync(ActionRequest request, long chatGroupId);

        /// <summary>Saves the caller's draft of a group.</summary>
        Task<ActionResponse<ChatRecipient>> draftMessageAsync(ActionRequest request, string message, long chatGroupId);

        /// <summary>Toggles the block of a member's row.</summary>
        Task<ActionResponse<ChatRecipient>> BlockUserOrUnblockAsync(ActionRequest request, long chatRecipientId);

        #endregion

        #region Messages

        /// <summary>Stores a message and makes it its group's last one.</summary>
        Task<ActionResponse<Chat>> SaveChatAsync(ActionRequest request, Requests.Chat obj);

        /// <summary>Copies a message into a packet.</summary>
        ChatPacket InfoToPacketsAsync(Chat chat);

        /// <summary>Gets the messages of a group, oldest first, and marks them read for the caller.</summary>
        Task<SelectResponse<List<Chat>>> GetChatsByGroupIdAsync(SelectRequest request, long chatGroupId);

        /// <summary>Gets the unread messages of a group for a user.</summary>
        Task<SelectResponse<List<Chat>>> GetChatsAsync(SelectRequest request, long chatGroupId, long userId);

        /// <summary>Gets how many of the caller's groups hold unread messages.</summary>
        Task<int> GetChatUnreadCountAsync(SelectRequest request);

        /// <summary>Gets the messages of a group with their senders' photos.</summary>
        Task<SelectResponse<List<Conversation>>> GetConversationAsync(SelectRequest request, long chatGroupId);

        /// <summary>Gets the messages of a group that carry a file.</summary>
        Task<SelectResponse<List<Chat>>> GetMediaAsync(SelectRequest request, long chatGroupId);

        /// <summary>Gets one message.</summary>
        Task<SelectResponse<Chat>> messageinfoAsync(SelectRequest request, string chatId);

        /// <summary>Replaces the text of a message.</summary>
        Task<ActionResponse<Chat>> EditMessageAsync(ActionRequest request, string chatId, string message);

        /// <summary>Stars or unstars a message for a user.</summary>
        Task<ActionResponse<Chat>> StarMessageAsync(ActionRequest request, string chatId, long userId);

        /// <summary>Deletes a message for a user.</summary>
        Task<ActionResponse<Chat>> DeleteMessageAsync(ActionRequest request, string chatId, long userId);

        /// <summary>Deletes a message for everyone.</summary>
        Task<ActionResponse<Chat>> DeleteForEveryOneAsync(ActionRequest request, string chatId);

        /// <summary>Clears a group's messages for a user and returns how many.</summary>
        Task<int> ClearChatAsync(ActionRequest request, long chatGroupId, long userId);

        /// <summary>Forwards the messages to each recipient's group as the caller's.</summary>
        Task<ActionResponse<List<ChatContact>>> MultipleForwardAsync(ActionRequest request, List<Dictionary<string, object>> recipients, List<string> messages);

        /// <summary>Gets the date of the last message of a group, '' when none.</summary>
        Task<string> GetMessageLastUpdatedDateAsync(SelectRequest request, long chatGroupId);

        #endregion

        #region Lists

        /// <summary>Gets every user but the caller.</summary>
        Task<SelectResponse<List<ChatContact>>> GetContactsAsync(SelectRequest request);

        /// <summary>Gets the users the caller shares a private chat with.</summary>
        Task<SelectResponse<List<ChatContact>>> GetChatContactsAsync(SelectRequest request);

        /// <summary>Gets the caller's chat list, newest first, in the columns the controller reads by index.</summary>
        Task<DataTable> GetChatsAsync(SelectRequest request);

        #endregion
    }
}
