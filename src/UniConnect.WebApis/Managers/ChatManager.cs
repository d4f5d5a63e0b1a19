/*
 * Stores and queries chat groups, their members and their messages in SQLite through Dapper. Each
 * public method builds SQL from the shared fragments below and runs it through SingleAsync,
 * ListAsync or TableAsync, which open a fresh connection per call, so calls share no connection
 * state. SelectAsync and ActionAsync wrap the awaited result in a response. Writes that return the
 * changed row run the UPDATE and a SELECT in one command. Comma-joined id lists in Chats are
 * edited in SQL, with commas padded on both ends so LIKE matches whole ids only.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;
using Unibase.Platform.Data;
using UniConnect.Chats.Infos;
using UniConnect.Chats.Packets;

namespace UniConnect.Chats.Managers
{
    /// <summary>
    /// The chats on the SQLite database of the setting ConnectionStrings:UniConnect.
    /// </summary>
    public class ChatManager : IChatManager
    {
        #region Fields

        /// <summary>
        /// An SQL expression, not a value: SQLite evaluates it to the current UTC time as
        /// zero-padded text with fractional seconds. That text sorts in time order as a string, so
        /// the CreatedDate comparisons and ORDER BY clauses work.
        /// </summary>
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f', 'now')";
        private const string Mine = " FROM ChatGroups g JOIN ChatRecipients m ON m.ChatGroupId = g.ChatGroupId AND m.RecipientId = @userId";
        /// <summary>
        /// Joins the other member of a private group. The scalar subquery yields its first row if
        /// several match. Used as an inner join, it keeps only private groups; after " LEFT" it
        /// keeps every group, with u null for non-private ones.
        /// </summary>
        private const string OtherMember = " JOIN Users u ON g.IsPrivate = 1 AND u.UserId = (SELECT RecipientId FROM ChatRecipients WHERE ChatGroupId = g.ChatGroupId AND RecipientId <> @userId)";
        private const string BothMembers = " AND EXISTS (SELECT 1 FROM ChatRecipients WHERE ChatGroupId = g.ChatGroupId AND RecipientId = @fromUserId) AND EXISTS (SELECT 1 FROM ChatRecipients WHERE ChatGroupId = g.ChatGroupId AND RecipientId = @toUserId)";
        /// <summary>
        /// Picks one member row. UpdateRecipientAsync uses it for both the UPDATE and the SELECT
        /// that follows.
        /// </summary>
        private const string MemberOf = "ChatGroupId = @chatGroupId AND RecipientId = @recipientId";
        private const string Unread = " FROM Chats c JOIN ChatRecipients r ON r.ChatGroupId = c.ChatGroupId AND r.RecipientId = @userId WHERE c.FromUserId <> @userId AND (r.LastReadDate IS NULL OR c.CreatedDate > r.LastReadDate)";
        private const string ClearFor = "UPDATE Chats SET ClearChatFor = COALESCE(ClearChatFor || ',', '') || @userId WHERE (ClearChatFor IS NULL OR ',' || ClearChatFor || ',' NOT LIKE '%,' || @userId || ',%') AND ";
        /// <summary>
        /// rowid breaks ties between equal CreatedDate values, so messages keep their insertion
        /// order.
        /// </summary>
        private const string Oldest = " ORDER BY c.CreatedDate, c.rowid";

        private readonly string _connectionString = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChatManager"/> class.
        /// </summary>
        public ChatManager(IConfiguration configuration)
        {
            _connectionString = configuration.GetConnectionString("UniConnect");
        }

        #endregion

        #region Groups and members

        public async Task<ActionResponse<ChatGroup>> SaveChatGroupAsync(ActionRequest request, Requests.ChatGroup obj)
        {
            using var connection = new SqliteConnection(_connectionString);
            // Set on the caller's object before the insert, so obj carries the new value too.
            obj.VersionGuid = Guid.NewGuid().ToString();
            // last_insert_rowid runs in the same command and connection, so it returns this
            // insert's ChatGroupId.
            var chatGroupId = await connection.ExecuteScalarAsync<long>("INSERT INTO ChatGroups (GroupName, IsPrivate, PhotoUrl, LastMessage, MessageLastUpdatedDate, VersionGuid) VALUES (@GroupName, @IsPrivate, @PhotoUrl, @LastMessage, @MessageLastUpdatedDate, @VersionGuid); SELECT last_insert_rowid()", obj);
            var me = request.Identity.UserId;
            // Prepending the creator and applying Distinct makes the creator a member exactly
            // once. Example: me 5 with Recipients [8,5] gives 5, 8.
            var members = (obj.Recipients ?? new List<long>()).Prepend(me).Distinct();
            // Dapper runs the INSERT once for each element, and only the creator gets IsAdmin.
            await connection.ExecuteAsync("INSERT INTO ChatRecipients (ChatGroupId, RecipientId, IsAdmin) VALUES (@chatGroupId, @recipientId, @isAdmin)", members.Select(x => new { chatGroupId, recipientId = x, isAdmin = x == me }));
            // Re-reads the group so the response holds the stored values.
            return await ActionAsync(GroupAsync(chatGroupId));
        }

        public async Task<SelectResponse<ChatGroup>> GetChatGroupAsync(SelectRequest request, long chatGroupId) => await SelectAsync(GroupAsync(chatGroupId));

        public async Task<SelectResponse<ChatGroup>> GetChatGroupAsync(SelectRequest request, long fromUserId, long toUserId, bool isPrivate, string groupName)
            => await SelectAsync(SingleAsync<ChatGroup>("SELECT g.* FROM ChatGroups g WHERE IsPrivate = @isPrivate AND (@isPrivate OR GroupName = @groupName)" + BothMembers, new { fromUserId, toUserId, isPrivate, groupName }));

        /// <summary>
        /// Lists the non-private groups shared by the caller and contactId as a three-column table.
        /// </summary>
        public Task<DataTable> GetChatGroupsAsync(SelectRequest request, long contactId)
            => TableAsync("SELECT GroupName, PhotoUrl, MessageLastUpdatedDate FROM ChatGroups g WHERE IsPrivate = 0" + BothMembers, new { fromUserId = request.Identity.UserId, toUserId = contactId });

        public Task<ActionResponse<ChatGroup>> ChangeGroupNameAsync(ActionRequest request, long chatGroupId, string groupName) => UpdateGroupAsync("GroupName", chatGroupId, groupName);

        public Task<ActionResponse<ChatGroup>> ChangeProfileImageAsync(ActionRequest request, long chatGroupId, string photoUrl) => UpdateGroupAsync("PhotoUrl", chatGroupId, photoUrl);

        public async Task<SelectResponse<List<ChatRecipient>>> GetChatRecipientsbyChatGroupIdAsync(SelectRequest request, long chatGroupId)
        {
            var recipients = await ListAsync<ChatRecipient>("SELECT * FROM ChatRecipients WHERE ChatGroupId = @chatGroupId", new { chatGroupId });
            // An empty list becomes a null Result.
            return new SelectResponse<List<ChatRecipient>>() { Result = recipients.Count > 0 ? recipients : null };
        }

        public async Task<SelectResponse<ChatRecipient>> GetChatRecipientAsync(SelectRequest request, long chatGroupId, long recipientId)
            => await SelectAsync(SingleAsync<ChatRecipient>("SELECT * FROM ChatRecipients WHERE " + MemberOf, new { chatGroupId, recipientId }));

        public Task<ChatRecipient> UpdateAdminStatusAsync(ActionRequest request, long chatGroupId, long recipientId, bool isAdmin)
            => UpdateRecipientAsync("IsAdmin = @isAdmin", MemberOf, new { chatGroupId, recipientId, isAdmin });

        /// <summary>
        /// 1 - IsMute flips between 0 and 1 on each call. The result is null if the caller is not a
        /// member.
        /// </summary>
        public async Task<ActionResponse<ChatRecipient>> MuteNotificationAsync(ActionRequest request, long chatGroupId)
            => await ActionAsync(UpdateRecipientAsync("IsMute = 1 - IsMute", MemberOf, new { chatGroupId, recipientId = request.Identity.UserId }));

        public async Task<ActionResponse<ChatRecipient>> draftMessageAsync(ActionRequest request, string message, long chatGroupId)
            => await ActionAsync(UpdateRecipientAsync("DraftMessage = @message", MemberOf, new { chatGroupId, recipientId = request.Identity.UserId, message }));

        /// <summary>
        /// Flips IsBlock on the member row with this ChatRecipientId, whoever its RecipientId is.
        /// </summary>
        public async Task<ActionResponse<ChatRecipient>> BlockUserOrUnblockAsync(ActionRequest request, long chatRecipientId)
            => await ActionAsync(UpdateRecipientAsync("IsBlock = 1 - IsBlock", "ChatRecipientId = @chatRecipientId", new { chatRecipientId }));

        #endregion

        #region Messages

        public async Task<ActionResponse<Chat>> SaveChatAsync(ActionRequest request, Requests.Chat obj)
        {
            // Stops with a 404 error response, and nothing inserted, if the group does not exist.
            if (await GroupAsync(obj.ChatGroupId) == null)
            {
                return ActionResponse<Chat>.CreateErrorResponse("404", "No such chat group");
            }
            // DynamicParameters takes obj's properties and adds newChatId as the new key. Any
            // ChatId obj already holds is never bound, which lets stored messages be saved again
            // as new rows.
            var parameters = new DynamicParameters(obj);
            parameters.Add("newChatId", Guid.NewGuid().ToString());
            // BlockedContacts snapshots the group members with IsBlock = 1 at send time;
            // group_concat of no rows is NULL, so COALESCE gives ''. The group's LastMessage and
            // MessageLastUpdatedDate are then copied from the new row, and the row is read back.
            return await ActionAsync(SingleAsync<Chat>("INSERT INTO Chats (ChatId, ChatGroupId, FromUserId, ToUserId, FromUserName, Message, MessageType, FileType, FilePath, FileName, BlockedContacts, StarredBy, CreatedDate) "
                + "VALUES (@newChatId, @ChatGroupId, @FromUserId, @ToUserId, @FromUserName, @Message, @MessageType, @FileType, @FilePath, @FileName, "
                + "COALESCE((SELECT group_concat(RecipientId) FROM ChatRecipients WHERE ChatGroupId = @ChatGroupId AND IsBlock = 1), ''), '', " + Now + "); "
                + "UPDATE ChatGroups SET LastMessage = @Message, MessageLastUpdatedDate = (SELECT CreatedDate FROM Chats WHERE ChatId = @newChatId) WHERE ChatGroupId = @ChatGroupId; "
                + "SELECT * FROM Chats WHERE ChatId = @newChatId", parameters));
        }

        /// <summary>
        /// JSON round-trip copy: matching property names keep their values, while SessionId,
        /// IsPrivate, ToUserPhotoUrl and GroupName stay at their defaults.
        /// </summary>
        public ChatPacket InfoToPacketsAsync(Chat chat) => JsonSerializer.Deserialize<ChatPacket>(JsonSerializer.Serialize(chat));

        /// <summary>
        /// Marks the group as read for the caller before listing, so later unread queries count
        /// only messages created after this moment.
        /// </summary>
        public async Task<SelectResponse<List<Chat>>> GetChatsByGroupIdAsync(SelectRequest request, long chatGroupId)
            => await SelectAsync(ListAsync<Chat>($"UPDATE ChatRecipients SET LastReadDate = {Now} WHERE ChatGroupId = @chatGroupId AND RecipientId = @userId; SELECT * FROM Chats c WHERE ChatGroupId = @chatGroupId" + Oldest, new { chatGroupId, userId = request.Identity.UserId }));

        /// <summary>
        /// Uses the given userId rather than the caller, and leaves LastReadDate unchanged.
        /// </summary>
        public async Task<SelectResponse<List<Chat>>> GetChatsAsync(SelectRequest request, long chatGroupId, long userId)
            => await SelectAsync(ListAsync<Chat>("SELECT c.*" + Unread + " AND c.ChatGroupId = @chatGroupId", new { chatGroupId, userId }));

        /// <summary>
        /// Counts groups, not messages: three unread messages in one group and one in another give
        /// 2.
        /// </summary>
        public Task<int> GetChatUnreadCountAsync(SelectRequest request) => SingleAsync<int>("SELECT COUNT(DISTINCT c.ChatGroupId)" + Unread, new { userId = request.Identity.UserId });

        /// <summary>
        /// The LEFT JOIN keeps messages whose sender has no Users row; their PhotoUrl is null.
        /// </summary>
        public async Task<SelectResponse<List<Conversation>>> GetConversationAsync(SelectRequest request, long chatGroupId)
            => await SelectAsync(ListAsync<Conversation>("SELECT c.ChatId, c.FromUserId, c.FromUserName, u.PhotoUrl, c.Message, c.CreatedDate FROM Chats c LEFT JOIN Users u ON u.UserId = c.FromUserId WHERE c.ChatGroupId = @chatGroupId" + Oldest, new { chatGroupId }));

        /// <summary>
        /// A NULL FilePath is excluded too, since NULL &lt;&gt; '' is not true.
        /// </summary>
        public async Task<SelectResponse<List<Chat>>> GetMediaAsync(SelectRequest request, long chatGroupId)
            => await SelectAsync(ListAsync<Chat>("SELECT * FROM Chats c WHERE ChatGroupId = @chatGroupId AND FilePath <> ''" + Oldest, new { chatGroupId }));

        public async Task<SelectResponse<Chat>> messageinfoAsync(SelectRequest request, string chatId) => await SelectAsync(ChatAsync(chatId));

        public Task<ActionResponse<Chat>> EditMessageAsync(ActionRequest request, string chatId, string message)
            => UpdateChatAsync("UPDATE Chats SET Message = @message WHERE ChatId = @chatId", new { chatId, message });

        /// <summary>
        /// Toggles the id. If it is present, REPLACE removes it and TRIM strips the edge commas:
        /// "4,7,9" with 7 becomes ",4,9," and then "4,9". Otherwise the id is appended: "" becomes
        /// "7", and "4" becomes "4,7".
        /// </summary>
        public Task<ActionResponse<Chat>> StarMessageAsync(ActionRequest request, string chatId, long userId)
            => UpdateChatAsync("UPDATE Chats SET StarredBy = CASE WHEN ',' || StarredBy || ',' LIKE '%,' || @userId || ',%' THEN TRIM(REPLACE(',' || StarredBy || ',', ',' || @userId || ',', ','), ',') "
                + "WHEN StarredBy = '' THEN @userId ELSE StarredBy || ',' || @userId END WHERE ChatId = @chatId", new { chatId, userId });

        /// <summary>
        /// Hides the message only for userId; the row stays.
        /// </summary>
        public Task<ActionResponse<Chat>> DeleteMessageAsync(ActionRequest request, string chatId, long userId) => UpdateChatAsync(ClearFor + "ChatId = @chatId", new { chatId, userId });

        public async Task<ActionResponse<Chat>> DeleteForEveryOneAsync(ActionRequest request, string chatId)
        {
            // Read before the delete so the response can return the removed row, or null if none
            // existed.
            var chat = await ChatAsync(chatId);
            using var connection = new SqliteConnection(_connectionString);
            await connection.ExecuteAsync("DELETE FROM Chats WHERE ChatId = @chatId", new { chatId });
            return new ActionResponse<Chat>() { Result = chat };
        }

        public async Task<int> ClearChatAsync(ActionRequest request, long chatGroupId, long userId)
        {
            using var connection = new SqliteConnection(_connectionString);
            // Returns the number of rows changed; messages already cleared for the user are not
            // counted.
            return await connection.ExecuteAsync(ClearFor + "ChatGroupId = @chatGroupId", new { chatGroupId, userId });
        }

        public async Task<ActionResponse<List<ChatContact>>> MultipleForwardAsync(ActionRequest request, List<Dictionary<string, object>> recipients, List<string> messages)
        {
            var me = request.Identity.UserId;
            var userName = await SingleAsync<string>("SELECT UserName FROM Users WHERE UserId = @me", new { me });
            // Dapper expands IN @messages into a parameter list. Unknown ids are skipped, and the
            // results come oldest first so the copies keep their order.
            var chats = await ListAsync<Chat>("SELECT * FROM Chats c WHERE ChatId IN @messages" + Oldest, new { messages });
            var contacts = new List<ChatContact>();
            foreach (var recipient in recipients)
            {
                // Each entry must have a ChatGroupId key. Its value goes through ToString so boxed
                // numbers and text parse alike.
                var chatGroupId = Convert.ToInt64(recipient["ChatGroupId"].ToString());
                foreach (var chat in chats)
                {
                    // The same Chat objects are changed and saved again for each recipient. Every
                    // save inserts a fresh row, so N groups and M messages give N×M rows. A
                    // missing group gives an error response with no row, and the loop continues.
                    chat.ChatGroupId = chatGroupId;
                    chat.FromUserId = me;
                    chat.ToUserId = 0;
                    chat.FromUserName = userName;
                    await SaveChatAsync(request, chat);
                }
                // After the loop the group's LastMessage is the last forwarded message; it is null
                // if the group is missing.
                contacts.Add(new ChatContact() { ChatGroupId = chatGroupId, LastMessage = (await GroupAsync(chatGroupId))?.LastMessage });
            }
            return new ActionResponse<List<ChatContact>>() { Result = contacts };
        }

        /// <summary>
        /// Returns "" when the group or its date is missing.
        /// </summary>
        public async Task<string> GetMessageLastUpdatedDateAsync(SelectRequest request, long chatGroupId)
            => (await GroupAsync(chatGroupId))?.MessageLastUpdatedDate ?? "";

        #endregion

        #region Lists

        public async Task<SelectResponse<List<ChatContact>>> GetContactsAsync(SelectRequest request)
            => await SelectAsync(ListAsync<ChatContact>("SELECT UserId AS ContactId, UserName AS ContactName, PhotoUrl, LastSeen FROM Users WHERE UserId <> @userId", new { userId = request.Identity.UserId }));

        /// <summary>
        /// Lists private groups only, each paired with its other member.
        /// </summary>
        public async Task<SelectResponse<List<ChatContact>>> GetChatContactsAsync(SelectRequest request)
            => await SelectAsync(ListAsync<ChatContact>("SELECT u.UserId AS ContactId, u.UserName AS ContactName, u.PhotoUrl, u.LastSeen, g.ChatGroupId, g.LastMessage, g.IsPrivate" + Mine + OtherMember, new { userId = request.Identity.UserId }));

        /// <summary>
        /// Group chats have a null u, so ContactId falls back to 0 and ContactName to the group
        /// name. IsPrivate comes back as text. The photo comes from the user for private chats and
        /// from the group otherwise. Rows are ordered by newest activity, then by the higher
        /// ChatGroupId.
        /// </summary>
        public Task<DataTable> GetChatsAsync(SelectRequest request)
            => TableAsync("SELECT COALESCE(u.UserId, 0) AS ContactId, COALESCE(u.UserName, g.GroupName) AS ContactName, g.ChatGroupId, g.GroupName, g.LastMessage, u.LastSeen, m.IsBlock, m.IsMute, m.DraftMessage, g.MessageLastUpdatedDate, "
                + "CASE g.IsPrivate WHEN 1 THEN 'True' ELSE 'False' END AS IsPrivate, g.VersionGuid, CASE g.IsPrivate WHEN 1 THEN u.PhotoUrl ELSE g.PhotoUrl END AS PhotoUrl"
                + Mine + " LEFT" + OtherMember + " ORDER BY g.MessageLastUpdatedDate DESC, g.ChatGroupId DESC", new { userId = request.Identity.UserId });

        #endregion

        #region Helpers

        private Task<ChatGroup> GroupAsync(long chatGroupId) => SingleAsync<ChatGroup>("SELECT * FROM ChatGroups WHERE ChatGroupId = @chatGroupId", new { chatGroupId });

        private Task<Chat> ChatAsync(string chatId) => SingleAsync<Chat>("SELECT * FROM Chats WHERE ChatId = @chatId", new { chatId });

        /// <summary>
        /// The column name is spliced into the SQL; callers pass only constant names.
        /// </summary>
        private async Task<ActionResponse<ChatGroup>> UpdateGroupAsync(string column, long chatGroupId, string value)
            => await ActionAsync(SingleAsync<ChatGroup>($"UPDATE ChatGroups SET {column} = @value WHERE ChatGroupId = @chatGroupId; SELECT * FROM ChatGroups WHERE ChatGroupId = @chatGroupId", new { chatGroupId, value }));

        /// <summary>
        /// The same where selects the re-read row, so the result is that row after the update, or
        /// null.
        /// </summary>
        private Task<ChatRecipient> UpdateRecipientAsync(string set, string where, object param)
            => SingleAsync<ChatRecipient>($"UPDATE ChatRecipients SET {set} WHERE {where}; SELECT * FROM ChatRecipients WHERE {where}", param);

        private async Task<ActionResponse<Chat>> UpdateChatAsync(string sql, object param) => await ActionAsync(SingleAsync<Chat>(sql + "; SELECT * FROM Chats WHERE ChatId = @chatId", param));

        private async Task<T> SingleAsync<T>(string sql, object param)
        {
            using var connection = new SqliteConnection(_connectionString);
            // Yields the first row, or the default: null for classes, 0 for int.
            return await connection.QueryFirstOrDefaultAsync<T>(sql, param);
        }

        private async Task<List<T>> ListAsync<T>(string sql, object param)
        {
            using var connection = new SqliteConnection(_connectionString);
            return (await connection.QueryAsync<T>(sql, param)).AsList();
        }

        private async Task<DataTable> TableAsync(string sql, object param)
        {
            using var connection = new SqliteConnection(_connectionString);
            var table = new DataTable();
            // Load consumes the reader, and the columns take the SELECT's aliases.
            table.Load(await connection.ExecuteReaderAsync(sql, param));
            return table;
        }

        private static async Task<SelectResponse<T>> SelectAsync<T>(Task<T> result) => new SelectResponse<T>() { Result = await result };

        /// <summary>
        /// Awaits before wrapping, so exceptions reach the caller instead of the response.
        /// </summary>
        private static async Task<ActionResponse<T>> ActionAsync<T>(Task<T> result) => new ActionResponse<T>() { Result = await result };

        #endregion
    }
}
