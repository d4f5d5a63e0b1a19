/*
 * Carries one row of a contact list or chat list. Each ChatManager query fills only the columns it
 * selects, so the rest keep their defaults. MultipleForwardAsync sets just ChatGroupId and
 * LastMessage.
 */
namespace UniConnect.Chats.Infos
{
    /// <summary>
    /// A contact, or an entry of the chat list.
    /// </summary>
    public class ChatContact
    {
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public long ChatGroupId { get; set; }
        public string GroupName { get; set; }
        public string LastMessage { get; set; }
        public string LastSeen { get; set; }
        public bool IsBlock { get; set; }
        public bool IsMute { get; set; }
        public string DraftMessage { get; set; }
        public string MessageLastUpdatedDate { get; set; }
        public bool IsPrivate { get; set; }
        public string VersionGuid { get; set; }
        public string PhotoUrl { get; set; }
        public int UnReadMessagesCount { get; set; }
    }
}
