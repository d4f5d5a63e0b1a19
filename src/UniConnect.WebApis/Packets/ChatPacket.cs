namespace UniConnect.Chats.Packets
{
    /// <summary>
    /// A message as it is sent to the connected clients.
    /// </summary>
    public class ChatPacket : Requests.Chat
    {
        public string ChatId { get; set; }
        public string CreatedDate { get; set; }
        public string SessionId { get; set; }
        public bool IsPrivate { get; set; }
        public string ToUserPhotoUrl { get; set; }
        public string GroupName { get; set; }
    }
}
