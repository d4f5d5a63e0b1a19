namespace UniConnect.Chats.Infos
{
    /// <summary>
    /// A member of a chat group, with the member's own settings of it.
    /// </summary>
    public class ChatRecipient
    {
        public long ChatRecipientId { get; set; }
        public long ChatGroupId { get; set; }
        public long RecipientId { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsMute { get; set; }
        public bool IsBlock { get; set; }
        public string DraftMessage { get; set; }
        public string LastReadDate { get; set; }
    }
}
