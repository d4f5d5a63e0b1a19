namespace UniConnect.Chats.Infos
{
    /// <summary>
    /// A message of a conversation, with its sender's photo.
    /// </summary>
    public class Conversation
    {
        public string ChatId { get; set; }
        public long FromUserId { get; set; }
        public string FromUserName { get; set; }
        public string PhotoUrl { get; set; }
        public string Message { get; set; }
        public string CreatedDate { get; set; }
    }
}
