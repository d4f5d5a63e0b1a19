using System.Text.Json;

namespace UniConnect.Tests
{
    [Collection("api")]
    public class ListTests
    {
        private readonly ApiFixture _api;

        public ListTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Single fails if the caller's list holds the group zero times or more than once.
        /// </summary>
        private async Task<JsonElement> ChatListEntry(long chatGroupId, long userId)
            => (await _api.Get("getchats", userId)).At("result").EnumerateArray().Single(x => x.At("chatGroupId").GetInt64() == chatGroupId);

        [Fact]
        public async Task ContactListGivesEveryOtherUser()
        {
            var contacts = (await _api.Get("contactlist", 2)).At("result").EnumerateArray();
            // This expects exactly the two other seeded users, in id order, so a change to the
            // seed users breaks it.
            Assert.Equal(new[] { "1:Asha", "3:Chen" }, contacts.Select(x => x.Join("contactId", "contactName")));
        }

        [Fact]
        public async Task GetChatContactsGivesTheUsersOfMyPrivateChats()
        {
            var id = await _api.Group(true, null, 3);
            await _api.Group(false, "NotPrivate", 2);
            var contacts = (await _api.Get("getchatcontacts", 3)).At("result").EnumerateArray().ToList();
            Assert.Contains(contacts, x => x.Text("chatGroupId") == id.ToString() && x.Text("contactName") == "Asha");
            // Group always creates as user 1, so every private chat of user 3 in the shared
            // database is with user 1.
            Assert.All(contacts, x => Assert.Equal("1", x.Text("contactId")));
        }

        [Fact]
        public async Task GetChatsGivesEachChatWithItsUnreadCountAndTellsTheHub()
        {
            var privateId = await _api.Group(true, null, 2);
            var groupId = await _api.Group(false, "Crew", 2, 3);
            // User 2 mutes the group for themselves; the mute shows only in user 2's entry below.
            await _api.Post($"mutenotification/chatgroupid/{groupId}", null, 2);
            await _api.Send(privateId, "hi Ben");
            // Listening starts after the setup calls and before getchats, which raises the event
            // with the caller's session id and user id.
            var received = await _api.Listen("updateotherstatus", typeof(string), typeof(long));
            var chat = await ChatListEntry(privateId, 2);
            Assert.Equal(new object[] { "session2", 2L }, await received);
            // For a private chat the contact fields describe the other user, and the sender's own
            // message counts as unread for the receiver.
            Assert.Equal("1:Asha:/photos/asha.png:True:hi Ben:1", chat.Join("contactId", "contactName", "photoUrl", "isPrivate", "lastMessage", "unReadMessagesCount"));
            // Only a slash is checked, so any date format that uses slashes passes.
            Assert.Contains("/", chat.Text("messageLastUpdatedDate"));
            var group = await ChatListEntry(groupId, 2);
            // A group entry has contact id 0 and the group's name as its contact name.
            Assert.Equal("0:Crew:False:True:0", group.Join("contactId", "contactName", "isPrivate", "isMute", "unReadMessagesCount"));
        }

        [Fact]
        public async Task UnreadCountFallsOnceTheReaderListsTheMessages()
        {
            var id = await _api.Group(true, null, 2);
            // Other tests leave unread groups in the shared database, so counts are compared with
            // this starting value.
            var before = (await _api.Get("getUnreadChatCount", 2)).GetInt32();
            await _api.Send(id, "unread");
            // The count is of groups with unread messages, so one new message in a new group adds
            // exactly 1.
            Assert.Equal(before + 1, (await _api.Get("getUnreadChatCount", 2)).GetInt32());
            Assert.Equal("1", (await ChatListEntry(id, 2)).Text("unReadMessagesCount"));
            // The sender's own message is never unread for the sender.
            Assert.Equal("0", (await ChatListEntry(id, 1)).Text("unReadMessagesCount"));
            // Reading the messages as user 2 marks them read for user 2, which the two checks
            // below rely on.
            await _api.Get($"chatlist/chatgroupid/{id}", 2);
            Assert.Equal(before, (await _api.Get("getUnreadChatCount", 2)).GetInt32());
            Assert.Equal("0", (await ChatListEntry(id, 2)).Text("unReadMessagesCount"));
        }
    }
}
