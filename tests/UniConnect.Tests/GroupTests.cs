/*
 * Drives the group and member endpoints over HTTP, mostly as user 1, the default caller of the
 * fixture's helpers. Each test makes its own group under its own name, because the database is
 * shared by the whole collection and a lookup by name could otherwise find another test's group.
 * Some calls pass another user id to act as a member or an outsider, and the rename test also
 * listens on the hub for the relayed event.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Unibase.Platform.Data;

namespace UniConnect.Tests
{
    [Collection("api")]
    public class GroupTests
    {
        private readonly ApiFixture _api;

        /// <summary>
        /// xUnit passes in the single fixture of the "api" collection.
        /// </summary>
        public GroupTests(ApiFixture api)
        {
            _api = api;
        }

        [Fact]
        public async Task Echo()
        {
            // Read as a plain string because this route answers with text, which Get would fail to
            // parse as JSON.
            Assert.Equal("Value is : 5", await _api.Client.GetStringAsync("Get/5"));
        }

        [Fact]
        public async Task SaveChatGroupStoresTheGroup()
        {
            // IsPrivate is left out and Recipients holds users 2 and 3; the creator is user 1,
            // taken from the request headers.
            var group = (await _api.Post("savechatgroup", new { GroupName = "Team", Recipients = new[] { 2, 3 } })).At("result");
            Assert.Equal("Team", group.Text("groupName"));
            Assert.True(group.At("chatGroupId").GetInt64() > 0);
            Assert.NotEmpty(group.Text("versionGuid"));
        }

        [Fact]
        public async Task GetChatGroupFindsTheGroupOfBothUsers()
        {
            var id = await _api.Group(false, "Find", 3);
            // User 1 created the group with member 3, so the lookup with the two users swapped
            // still finds it; user 2 is not in it, so the result is null.
            Assert.Equal(id, (await _api.Get("getchatgroup/fromuserid/3/touserid/1/isprivate/false/groupname/Find")).At("result.chatGroupId").GetInt64());
            Assert.Equal(JsonValueKind.Null, (await _api.Get("getchatgroup/fromuserid/2/touserid/1/isprivate/false/groupname/Find")).At("result").ValueKind);
        }

        [Fact]
        public async Task GetChatGroupsListsTheGroupsInCommon()
        {
            await _api.Group(false, "Common", 3);
            Assert.Contains("Common", (await _api.Get("getchatgroups/contactid/3")).At("result").EnumerateArray().Select(x => x.Text("groupName")));
            // The same query made by user 2, who is not a member, must not list the group.
            Assert.DoesNotContain("Common", (await _api.Get("getchatgroups/contactid/3", 2)).At("result").EnumerateArray().Select(x => x.Text("groupName")));
        }

        [Fact]
        public async Task ChangeGroupNameRenamesAndTellsTheHub()
        {
            var id = await _api.Group(false, "Old", 2);
            // Listening starts before the rename so the relayed event is caught.
            var received = await _api.Listen("OnGroupNameChanged", typeof(JsonElement), typeof(string));
            Assert.Equal("New", (await _api.Post($"changegroupname/chatgroupid/{id}/groupname/New")).Text("result.groupName"));
            var args = await received;
            Assert.Equal("New", ((JsonElement)args[0]).Text("groupName"));
            // "session1" is the SessionId header that Call sends for user 1.
            Assert.Equal("session1", args[1]);
        }

        [Fact]
        public async Task ProfileChangeSavesThePhotoAndServesIt()
        {
            var id = await _api.Group(false, "Photo", 2);
            // Three bytes are posted as the form part "file" named me.png, with an image content
            // type.
            var file = new ByteArrayContent(new byte[] { 1, 2, 3 });
            file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            var path = (await _api.Post($"profilechange/chatgroupid/{id}", new MultipartFormDataContent { { file, "file", "me.png" } })).Text("result");
            Assert.EndsWith(".png", path);
            // Address already ends with "/", so the leading slash is trimmed before joining; the
            // bytes served back must equal those uploaded, and the group's photoUrl must be the
            // returned path.
            Assert.Equal(new byte[] { 1, 2, 3 }, await _api.Client.GetByteArrayAsync(_api.Address + path.TrimStart('/')));
            Assert.Equal(path, (await _api.Get($"getchatgroup/fromuserid/1/touserid/2/isprivate/false/groupname/Photo")).Text("result.photoUrl"));
        }

        [Fact]
        public async Task GetChatRecipientsListsTheMembersWithTheCreatorAsAdmin()
        {
            var id = await _api.Group(false, "Members", 2, 3);
            var members = (await _api.Get($"getchatrecipients/chatgroupid/{id}")).At("result").EnumerateArray().ToList();
            // Expects the creator first, then the recipients in the order given, with only the
            // creator as admin.
            Assert.Equal(new long[] { 1, 2, 3 }, members.Select(x => x.At("recipientId").GetInt64()));
            Assert.Equal(new[] { true, false, false }, members.Select(x => x.At("isAdmin").GetBoolean()));
        }

        [Fact]
        public async Task GetChatRecipientGetsOneMember()
        {
            var id = await _api.Group(false, "One", 2);
            Assert.Equal("2", (await _api.Get($"getchatrecipient/chatgroupid/{id}/recipientid/2")).Text("result.recipientId"));
            // User 3 was never added, so the result is null rather than an error.
            Assert.Equal(JsonValueKind.Null, (await _api.Get($"getchatrecipient/chatgroupid/{id}/recipientid/3")).At("result").ValueKind);
        }

        [Fact]
        public async Task UpdateAdminStatusMakesAnAdmin()
        {
            var id = await _api.Group(false, "Admins", 2);
            Assert.True((await _api.Post($"updateadminstatus/chatgroupid/{id}/recipientid/2/isadmin/true")).At("result.isAdmin").GetBoolean());
        }

        [Fact]
        public async Task RemoveParticipantBlocksTheMember()
        {
            var id = await _api.Group(false, "Remove", 2, 3);
            // Removal is expected to answer "Updated" and mark member 3's row as blocked, not to
            // delete it.
            var removed = await _api.Post($"removeparticipant/chatgroupid/{id}/recipientid/3");
            Assert.Equal("Updated", removed.Text("message"));
            Assert.True(removed.At("result.isBlock").GetBoolean());
        }

        [Fact]
        public async Task BlockUserTogglesTheCallersBlock()
        {
            // A private group with no name; user 2, a member, posts twice and the block turns on,
            // then off again. The null body goes out as JSON null.
            var id = await _api.Group(true, null, 2);
            Assert.True((await _api.Post($"blockUser/chatgroupid/{id}", null, 2)).At("result.isBlock").GetBoolean());
            Assert.False((await _api.Post($"blockUser/chatgroupid/{id}", null, 2)).At("result.isBlock").GetBoolean());
        }

        [Fact]
        public async Task MuteNotificationTogglesTheCallersMute()
        {
            var id = await _api.Group(false, "Mute", 2);
            // The same toggle, for user 1's mute.
            Assert.True((await _api.Post($"mutenotification/chatgroupid/{id}")).At("result.isMute").GetBoolean());
            Assert.False((await _api.Post($"mutenotification/chatgroupid/{id}")).At("result.isMute").GetBoolean());
        }

        [Fact]
        public async Task DraftMessageSavesTheCallersDraft()
        {
            var id = await _api.Group(false, "Draft", 2);
            // Posted as user 2, so the returned row is user 2's, holding the draft taken from the
            // route.
            var draft = (await _api.Post($"draftMessage/chatgroupid/{id}/message/later", null, 2)).At("result");
            Assert.Equal("later", draft.Text("draftMessage"));
            Assert.Equal("2", draft.Text("recipientId"));
        }

        [Fact]
        public async Task ErrorPaths()
        {
            var id = await _api.Group(false, "Errors", 2);
            // User 3 is not a member of this group, and the call is expected to fail with code
            // "501".
            Assert.Equal("501", (await _api.Post($"blockUser/chatgroupid/{id}", null, 3)).Text("code"));
            // Without a multipart form no file is sent, only JSON null, and the upload is expected
            // to fail.
            Assert.Equal((int)ResponseStatus.Failed, (await _api.Post($"profilechange/chatgroupid/{id}")).At("status").GetInt32());
        }
    }
}
