/*
 * Holds one ChatGroups row as Dapper maps it from SELECT *. SaveChatGroupAsync gives VersionGuid a
 * new GUID on every insert.
 */
namespace UniConnect.Chats.Infos
{
    /// <summary>
    /// A group or private chat.
    /// </summary>
    public class ChatGroup
    {
        public long ChatGroupId { get; set; }
        public string GroupName { get; set; }
        public bool IsPrivate { get; set; }
        public string PhotoUrl { get; set; }
        public string LastMessage { get; set; }
        public string MessageLastUpdatedDate { get; set; }
        public string VersionGuid { get; set; }
    }
}
