/*
 * Holds the fields a caller supplies for a message. Infos.Chat and ChatPacket extend it, and
 * SaveChatAsync binds these property names as SQL parameters.
 */
namespace UniConnect.Chats.Requests
{
    /// <summary>
    /// A message to send.
    /// </summary>
    public class Chat
    {
        public long ChatGroupId { get; set; }
        public long FromUserId { get; set; }
        public long ToUserId { get; set; }
        public string FromUserName { get; set; }
        public string Message { get; set; }
        public int MessageType { get; set; }
        public string FileType { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
    }
}
