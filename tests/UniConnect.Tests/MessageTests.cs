/*
 * Drives the message endpoints: sending, attachments, lists, editing, starring, deleting, clearing
 * and forwarding. Most tests make a private group of users 1 and 2, send through the fixture's
 * Send, then read the group's list back as each user to check who still sees which messages.
 * ChatIds turns a list reply into its message ids in reply order, so tests can compare exactly
 * which messages a user gets.
 */
using System.Text.Json;
using Unibase.Platform.Data;

namespace UniConnect.Tests
{
    [Collection("api")]
    public class MessageTests
    {
        private readonly ApiFixture _api;

        public MessageTests(ApiFixture api)
        {
            _api = api;
        }

        /// <summary>
        /// Gets the route as the given user and returns the chatId of each element of result.
        /// </summary>
        private async Task<List<string>> ChatIds(string route, long userId = 1)
            => (await _api.Get(route, userId)).At("result").EnumerateArray().Select(x => x.Text("chatId")).ToList();

        [Fact]
        public async Task SaveChatStoresTheMessageAndTellsTheHub()
        {
            var id = await _api.Group(false, "Hub", 2);
            // The listener connects before the send so the relayed packet is caught.
            var received = await _api.Listen("SendPrivateMessage", typeof(JsonElement));
            var chat = await _api.Send(id, "hello");
            var packet = (JsonElement)(await received)[0];
            // The packet must carry the stored chatId, the text, the group's privacy, its name and
            // user 1's session id; privacy reads "False" because JsonElement.ToString capitalizes
            // booleans.
            Assert.Equal(chat.Text("chatId") + ":hello:False:Hub:session1", packet.Join("chatId", "message", "isPrivate", "groupName", "sessionId"));
            // Sending must also make "hello" the group's last message.
            Assert.Equal("hello", (await _api.Get($"getchatgroup/fromuserid/1/touserid/2/isprivate/false/groupname/Hub")).Text("result.lastMessage"));
        }

        [Fact]
        public async Task SaveChatAttachmentsSavesEachFileAsAMessage()
        {
            var id = await _api.Group(true, null, 2);
            // The first part is a text field named "look" with an empty value; the other two are
            // the files a.txt and b.pdf.
            var form = new MultipartFormDataContent { { new StringContent(""), "look" }, { new ByteArrayContent(new byte[] { 4 }), "a", "a.txt" }, { new ByteArrayContent(new byte[] { 5 }), "b", "b.pdf" } };
            var chats = (await _api.Post($"savechatattachments/touserid/2/chatgroupId/{id}/messagetype/2/fromusername/Asha", form)).At("result");
            // Two files give two messages: the first is expected to carry the text field's name
            // "look", the second the text "null".
            Assert.Equal(new[] { "look", "null" }, chats.EnumerateArray().Select(x => x.Text("message")));
            Assert.Equal("b.pdf", chats.Text("1.fileName"));
            // The second message's file must be served back holding the uploaded byte.
            Assert.Equal(new byte[] { 5 }, await _api.Client.GetByteArrayAsync(_api.Address + chats.Text("1.filePath").TrimStart('/')));
        }

        [Fact]
        public async Task ChatListLeavesOutWhatIsDeletedForMeAndWhatCameWhileIBlocked()
        {
            // Trace: user 1 sends "deleted", which user 2 deletes for itself; user 2 blocks,
            // "blocked" arrives, user 2 unblocks; user 12 clears the chat; "seen" arrives. User 2
            // must then see only "seen", while user 1, who neither deleted nor blocked, sees all
            // three in order, so user 12's clear must not hide anything from the other two.
            var id = await _api.Group(false, "Twelve", 2, 12);
            var deleted = (await _api.Send(id, "deleted")).Text("chatId");
            await _api.Post($"deletemessage/chatid/{deleted}/fromuserid/2", null, 2);
            await _api.Post($"blockUser/chatgroupid/{id}", null, 2);
            var blocked = (await _api.Send(id, "blocked")).Text("chatId");
            await _api.Post($"blockUser/chatgroupid/{id}", null, 2);
            await _api.Post($"clearchat/chatgroupid/{id}/fromuserid/12", null, 12);
            var seen = (await _api.Send(id, "seen")).Text("chatId");
            Assert.Equal(new[] { seen }, await ChatIds($"chatlist/chatgroupid/{id}", 2));
            Assert.Equal(new[] { deleted, blocked, seen }, await ChatIds($"chatlist/chatgroupid/{id}"));
        }

        [Fact]
        public async Task ConversationGivesTheSendersPhotos()
        {
            var id = await _api.Group(true, null, 2);
            await _api.Send(id, "one");
            await _api.Send(id, "two", 2);
            // "two" is sent by user 2, so each message must show its own sender's photo.
            var conversation = (await _api.Get($"conversation/{id}")).At("result").EnumerateArray();
            // Call sends no PhotoUrl header, so these paths cannot come from the caller's request
            // headers.
            Assert.Equal(new[] { "one:/photos/asha.png", "two:/photos/ben.png" }, conversation.Select(x => x.Join("message", "photoUrl")));
        }

        [Fact]
        public async Task GetMediaGivesOnlyTheMessagesWithFiles()
        {
            var id = await _api.Group(true, null, 2);
            await _api.Send(id, "text");
            // Here the empty text field is named "file"; only the upload a.jpg should become a
            // media message, not the earlier plain "text".
            var form = new MultipartFormDataContent { { new StringContent(""), "file" }, { new ByteArrayContent(new byte[] { 6 }), "a", "a.jpg" } };
            await _api.Post($"savechatattachments/touserid/2/chatgroupId/{id}/messagetype/2/fromusername/Asha", form);
            Assert.Equal(new[] { "a.jpg" }, (await _api.Get($"getMedia/chatgroupid/{id}")).At("result").EnumerateArray().Select(x => x.Text("fileName")));
        }

        [Fact]
        public async Task MessageInfoGetsTheMessage()
        {
            var chatId = (await _api.Send(await _api.Group(true, null, 2), "info")).Text("chatId");
            Assert.Equal("info", (await _api.Get($"messageinfo/chatid/{chatId}")).Text("result.message"));
        }

        [Fact]
        public async Task EditMessageReplacesTheText()
        {
            var chatId = (await _api.Send(await _api.Group(true, null, 2), "typo")).Text("chatId");
            // The new text travels in the route and is read back through messageinfo.
            await _api.Post($"editmessage/chatid/{chatId}/message/fixed");
            Assert.Equal("fixed", (await _api.Get($"messageinfo/chatid/{chatId}")).Text("result.message"));
        }

        [Fact]
        public async Task DeleteMessageAndMultiDeleteDeleteForMeOnly()
        {
            var id = await _api.Group(true, null, 2);
            var first = (await _api.Send(id, "a")).Text("chatId");
            var others = new[] { (await _api.Send(id, "b")).Text("chatId"), (await _api.Send(id, "c")).Text("chatId") };
            // Deleting for user 1 only records user 1 in clearChatFor.
            Assert.Equal("1", (await _api.Post($"deletemessage/chatid/{first}/fromuserid/1")).Text("result.clearChatFor"));
            // The property is spelled "messages" in lower case, and Post's default serializer
            // options send it that way.
            Assert.Equal("success", (await _api.Post("multidelete", new { messages = others })).Text("message"));
            Assert.Empty(await ChatIds($"chatlist/chatgroupid/{id}"));
            // User 2 deleted nothing and still sees all three.
            Assert.Equal(3, (await ChatIds($"chatlist/chatgroupid/{id}", 2)).Count);
        }

        [Fact]
        public async Task DeleteForEveryOneRemovesTheMessage()
        {
            var id = await _api.Group(true, null, 2);
            var chatId = (await _api.Send(id, "gone")).Text("chatId");
            // The reply carries the removed message, and afterwards even user 2 sees none.
            Assert.Equal("gone", (await _api.Post($"deleteforeveryone/chatid/{chatId}/chatgroupid/{id}")).Text("result.message"));
            Assert.Empty(await ChatIds($"chatlist/chatgroupid/{id}", 2));
        }

        [Fact]
        public async Task ClearChatClearsForOneUser()
        {
            var id = await _api.Group(true, null, 2);
            await _api.Send(id, "a");
            await _api.Send(id, "b", 2);
            // Both messages count, including the one user 2 sent.
            Assert.Equal("2", (await _api.Post($"clearchat/chatgroupid/{id}/fromuserid/1")).Text("result"));
            Assert.Empty(await ChatIds($"chatlist/chatgroupid/{id}"));
            // User 1's clear leaves user 2's view untouched.
            Assert.Equal(2, (await ChatIds($"chatlist/chatgroupid/{id}", 2)).Count);
        }

        [Fact]
        public async Task StarMessageAndMultiStarToggleTheUser()
        {
            var chatId = (await _api.Send(await _api.Group(true, null, 2), "star")).Text("chatId");
            // starredBy lists users as ids joined by commas: "1", then "1,2" once user 2 stars,
            // and multistar as user 1 removes 1 again, leaving "2".
            Assert.Equal("1", (await _api.Post($"starmessage/chatid/{chatId}/currentUser/1")).Text("result.starredBy"));
            Assert.Equal("1,2", (await _api.Post($"starmessage/chatid/{chatId}/currentUser/2", null, 2)).Text("result.starredBy"));
            Assert.Equal("2", (await _api.Post("multistar", new { Messages = new[] { chatId } })).Text("result.0.starredBy"));
        }

        [Fact]
        public async Task MultiForwardCopiesEveryMessageToEveryGroup()
        {
            var from = await _api.Group(true, null, 2);
            // Both originals are sent by user 2.
            var messages = new[] { (await _api.Send(from, "x", 2)).Text("chatId"), (await _api.Send(from, "y", 2)).Text("chatId") };
            // One private group of users 1 and 3 and one named group of users 1, 2 and 3.
            var to = new[] { await _api.Group(true, null, 3), await _api.Group(false, "Forward", 2, 3) };
            var result = await _api.Post("multiforward", new { Recipients = to.Select(x => new { ChatGroupId = x }), Messages = messages });
            // One result per target group, each with "y", the last forwarded message, as its last
            // message.
            Assert.Equal(new[] { "y", "y" }, result.At("result").EnumerateArray().Select(x => x.Text("lastMessage")));
            var copies = (await _api.Get($"chatlist/chatgroupid/{to[1]}", 3)).At("result").EnumerateArray();
            // Read by user 3 in the named group: the copies keep their order and are attributed to
            // user 1, the caller, under the name "Asha", not to user 2, who wrote them.
            Assert.Equal(new[] { "x:1:Asha", "y:1:Asha" }, copies.Select(x => x.Join("message", "fromUserId", "fromUserName")));
        }

        [Fact]
        public async Task ErrorPaths()
        {
            // Group 999999 is not expected to exist, so saving into it must fail.
            Assert.Equal((int)ResponseStatus.Failed, (await _api.Post("savechat", new { ChatGroupId = 999999, Message = "lost" })).At("status").GetInt32());
            // A form holding only a file, with no text field, is expected to fail with code "417".
            Assert.Equal("417", (await _api.Post($"savechatattachments/touserid/2/chatgroupId/1/messagetype/2/fromusername/Asha", new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1 }), "a", "a.txt" } })).Text("code"));
            // This body lacks Messages and the next one lacks Recipients; both must answer with
            // code "failed".
            Assert.Equal("failed", (await _api.Post("multistar", new { Other = new[] { "x" } })).Text("code"));
            Assert.Equal("failed", (await _api.Post("multiforward", new { Messages = new[] { "x" } })).Text("code"));
        }
    }
}
