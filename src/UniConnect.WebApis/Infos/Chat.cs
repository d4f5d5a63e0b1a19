namespace UniConnect.Chats.Infos
{
    /// <summary>
    /// A stored message. ClearChatFor, BlockedContacts and StarredBy hold user ids joined by commas.
    /// </summary>
    public class Chat : Requests.Chat
    {
        public string ChatId { get; set; }
        public string ClearChatFor { get; set; }
        public string BlockedContacts { get; set; }
        public string StarredBy { get; set; }
        public string CreatedDate { get; set; }
    }
}
