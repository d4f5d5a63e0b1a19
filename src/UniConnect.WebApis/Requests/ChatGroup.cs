namespace UniConnect.Chats.Requests
{
    /// <summary>
    /// A group or private chat to create, with the user ids to add as its members.
    /// </summary>
    public class ChatGroup : Infos.ChatGroup
    {
        public List<long> Recipients { get; set; }
    }
}
