/*
 * Exposes the chat feature as HTTP endpoints under one route prefix. Each action first builds a
 * select or action request that carries the caller's identity, then hands the work to the shared
 * chat manager. Several read actions reshape the manager's results, either filtering chat rows
 * against the caller's user id or mapping data-table rows by column position into contact objects.
 * Some actions then push a call to the "chathub" SignalR hub without waiting for it. Several write
 * actions catch exceptions and return them as error responses rather than letting them propagate.
 */
using Microsoft.AspNetCore.Mvc;
using Unibase.Dependency;
using Unibase.Platform.Apis;
using Unibase.Platform.Communications.Core;
using UniConnect.Chats.Infos;
using UniConnect.Chats.Managers;
using UniConnect.Chats.Packets;
using Unibase.Platform.Data;
using System.Data;
using Unibase.Core.Helpers;
using System.Dynamic;
using System.Text.Json;
using Unibase.Configurations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR.Client;

namespace UniConnect.Chats.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so requests are
    /// routed under "apis/uniconnect/Chats". For example, GetContactsAsync answers
    /// "apis/uniconnect/Chats/contactlist".
    /// </summary>
    [ApiController]
    [Route("apis/uniconnect/[controller]")]
    public class ChatsController : BaseApiController
    {
        #region Fields

        /// <summary>
        /// Every action of this instance uses this manager for all data access and for building hub
        /// packets.
        /// </summary>
        private readonly IChatManager _chatManager = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChatsController"/> class.
        /// </summary>
        public ChatsController() : base()
        {
            // The manager comes from the static DependencyConfig resolver, not from a constructor
            // parameter. IChatManager must therefore be registered before the first request
            // reaches this controller.
            _chatManager = DependencyConfig.Resolve<IChatManager>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("Get/{id}")]
        public string GetAsync(long id)
        {
            // Does not touch the manager; it only echoes the route value, so a request for id 5
            // returns "Value is : 5".
            return "Value is : " + id;
        }

        /// <summary>
        /// Gets the contacts asynchronous.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("contactlist")]
        public async Task<SelectResponse<List<ChatContact>>> GetContactsAsync()
        {
            // GetIdentityAsync from the base controller supplies the caller. The UserId,
            // SessionId, TenantId and PhotoUrl used by the later actions all come from this
            // identity.
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            return await _chatManager.GetContactsAsync(request);
        }

        /// <summary>
        /// Gets the chats asynchronous.
        /// </summary>
        /// <param name="chatGroupId">The chat group identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("chatlist/chatgroupid/{chatgroupid}")]
        public async Task<SelectResponse<List<Chat>>> GetChatsAsync(long chatGroupId)
        {
            List<Chat> chats = new List<Chat>();
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            var data = await _chatManager.GetChatsByGroupIdAsync(request, chatGroupId);
            // When the manager returns no result list, the response carries the empty list created
            // above instead of null.
            if (data.Result != null)
            {
                var userId = request.Identity.UserId.ToString();
                // Rows with no ClearChatFor value have not been cleared by anyone and are kept as
                // they are.
                var messages = data.Result.Where(x => x.ClearChatFor == null).ToList();
                // ClearChatFor holds comma-separated user ids, and a row is kept only when the
                // caller's id is not one of those entries. Matching is by whole entry, so user 7
                // is not hidden by an entry of 17.
                var chatmessages = data.Result.Where(x => x.ClearChatFor != null && !x.ClearChatFor.Split(',').Contains(userId)).ToList();
                messages.AddRange(chatmessages);
                // Rows whose BlockedContacts list contains the caller are dropped, and ordering by
                // each row's index in the original result undoes the split above. For example,
                // take rows A (not cleared), B (cleared by user 5) and C (not cleared) with caller
                // 3: the two passes give A, C, B, and the ordering restores A, B, C.
                messages = messages.Where(x => !x.BlockedContacts.Split(',').Contains(userId)).OrderBy(data.Result.IndexOf).ToList();
                chats = messages;
            }
            return new SelectResponse<List<Chat>>() { Result = chats };
        }


        ///<summary>
        ///Get conversations by chat id
        ///</summary>
        ///<param name="chatid"></param>
        ///<returns></returns>
        [HttpGet]
        [Route("conversation/{chatid}")]
        public async Task<SelectResponse<List<Conversation>>> GetConversationAsync(long chatid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            return await _chatManager.GetConversationAsync(request, chatid);
        }

        /// <summary>
        /// Get Media By Chat Group Id.
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("getMedia/chatgroupid/{chatgroupid}")]

        public async Task<SelectResponse<List<Chat>>> GetMediaAsync(long chatgroupid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            return await _chatManager.GetMediaAsync(request, chatgroupid);
        }

        /// <summary>
        /// save chat group
        /// </summary> 
        /// <returns></returns>
        [HttpPost]
        [Route("savechatgroup")]
        public async Task<ActionResponse<ChatGroup>> SaveChatGroupAsync(Requests.ChatGroup obj)
        {
            // The body binds to the request model Requests.ChatGroup, while the response carries
            // the manager's ChatGroup type, returned unchanged.
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            var res = await _chatManager.SaveChatGroupAsync(request, obj);
            return res;
        }

        /// <summary>
        /// Getchats by term
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>

        [HttpGet]
        [Route("getchats")]
        public async Task<SelectResponse<List<ChatContact>>> GetChatsAsync(string term)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            List<ChatContact> chatContacts = new List<ChatContact>();
            // The manager returns a DataTable of the caller's chats. It is read below by column
            // position, so that query's column order is part of this method's contract.
            var dt = await _chatManager.GetChatsAsync(request);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var item = dt.Rows[i].ItemArray;
                    // Each row triggers two more manager calls: the chats for that group and user,
                    // whose count becomes UnReadMessagesCount, and the group's last-updated date.
                    // A table of N rows therefore costs 1 + 2N awaited calls, run in sequence.
                    var chats = await _chatManager.GetChatsAsync(request,Convert.ToInt64(item[2].ToString()), request.Identity.UserId);
                    long chatGroupId = Convert.ToInt64(item[2].ToString());
                    var messageLastUpdatedDate = await _chatManager.GetMessageLastUpdatedDateAsync(request, chatGroupId);
                    // Columns 0 to 8 and 10 to 12 map to the contact's fields, and column 9 is not
                    // read. The last-updated date comes instead from the separate call above, with
                    // each hyphen replaced by a slash. Boolean columns go through
                    // Convert.ToBoolean, so a DBNull or unparsable value there throws.
                    var contact = new ChatContact()
                    {
                        ContactId = Convert.ToInt64(item[0].ToString()),
                        ContactName = item[1].ToString(),
                        ChatGroupId = chatGroupId,
                        GroupName= item[3].ToString(),
                        LastMessage = item[4].ToString(),
                        LastSeen = item[5].ToString(),
                        IsBlock = Convert.ToBoolean(item[6]),
                        IsMute = Convert.ToBoolean(item[7]),
                        DraftMessage = item[8].ToString(),
                        MessageLastUpdatedDate = messageLastUpdatedDate.Replace('-','/'),
                        IsPrivate = Convert.ToBoolean(item[10].ToString()),
                        VersionGuid = item[11].ToString(),
                        PhotoUrl = item[12].ToString(),
                        UnReadMessagesCount=chats.Result.Count
                    };

                    chatContacts.Add(contact);
                }
            }
            // The hub address is the "currenturl" setting with "chathub" appended directly, so
            // that setting must already end with a slash.
            var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
            var hubConnection = HubHelper.GetHubConnection(huburl);
            // The hub's updateotherstatus method gets the caller's session and user id each time
            // the list is fetched, even when the list is empty. The returned task is discarded, so
            // the response does not wait for the hub, and any failure there is not seen by this
            // action.
            _ = hubConnection.InvokeAsync("updateotherstatus", request.Identity.SessionId, request.Identity.UserId);
            return new SelectResponse<List<ChatContact>>() { Result = chatContacts };
        }

        /// <summary>
        /// Get chat groups by contact id
        /// </summary>
        /// <param name="contactId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("getchatgroups/contactid/{contactid}")]
        public async Task<SelectResponse<List<ChatContact>>> getChatgroupsAsync(long contactid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            List<ChatContact> chatContacts = new List<ChatContact>();
            // Rows are mapped by position: column 0 is the group name, 1 the photo URL and 2 the
            // last-updated date, taken as text without reformatting. An empty table gives an empty
            // list.
            var dt = await _chatManager.GetChatGroupsAsync(request, contactid);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var item = dt.Rows[i].ItemArray;
                var contact = new ChatContact()
                {
                    GroupName = item[0].ToString(),
                    PhotoUrl = item[1].ToString(),
                    MessageLastUpdatedDate = item[2].ToString()
                };
                chatContacts.Add(contact);
            }

            return new SelectResponse<List<ChatContact>>() { Result = chatContacts };
        }

        /// <summary>
        /// Gets the chat contacts.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getchatcontacts")]
        public async Task<SelectResponse<List<ChatContact>>> GetChatContactsAsync()
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            return await _chatManager.GetChatContactsAsync(request);
        }

        /// <summary>
        /// Save Chat messages
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("savechat")]
        public async Task<ActionResponse<Chat>> SendMessageAsync(Requests.Chat obj)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            // The same identity is wrapped as a select request for the group lookup that follows
            // the save.
            var srequest = SelectRequest.FromRequest(request);
            var res = await _chatManager.SaveChatAsync(request, obj);
            // Only a successful save is broadcast. On any other status the manager's response is
            // returned unchanged and nothing is sent.
            if (res.Status == ResponseStatus.Success)
            {
                // The manager builds the hub packet directly from the saved chat, and its return
                // value is used as the packet itself, without awaiting.
                var packet = _chatManager.InfoToPacketsAsync(res.Result);
                packet.SessionId = request.Identity.SessionId;
                var groupInfo = await _chatManager.GetChatGroupAsync(srequest, res.Result.ChatGroupId);
                // When the group lookup finds nothing, the packet is sent without the private
                // flag, group name or photo. For a private chat the photo sent is the sender's
                // own; for a group chat the group's name and photo are sent instead.
                if (groupInfo.Result != null)
                {
                    packet.IsPrivate = groupInfo.Result.IsPrivate;
                    if (groupInfo.Result.IsPrivate)
                    {
                        packet.ToUserPhotoUrl = request.Identity.PhotoUrl;
                    }
                    else
                    {
                        packet.GroupName = groupInfo.Result.GroupName;
                        packet.ToUserPhotoUrl = groupInfo.Result.PhotoUrl;
                    }
                }
                var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
                var hubConnection = HubHelper.GetHubConnection(huburl);
                // The save is already committed at this point, and the response returns whether or
                // not the hub delivery succeeds.
                _ = hubConnection.InvokeAsync("SendPrivateMessage", packet);
            }
            return res;
        }

        /// <summary>
        /// Change Notification Mute Status By ChatGroupId
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("mutenotification/chatgroupid/{chatgroupid}")]
        public async Task<ActionResponse<ChatRecipient>> MuteNotificationAsync(long chatgroupid)
        {
            // Any exception, including one from the identity lookup, is turned into an error
            // response carrying the exception message.
            try
            {
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                var res = await _chatManager.MuteNotificationAsync(request, chatgroupid);
                // Only the manager's Result is copied; its status and message are not carried
                // over.
                return new ActionResponse<ChatRecipient>()
                {
                    Result = res.Result,

                };
            }
            catch (Exception ex)
            {
                return ActionResponse<ChatRecipient>.CreateErrorResponse("200", ex.Message);
            }
        }

        /// <summary>
        /// MultiForward
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("multiforward")]
        public async Task<ActionResponse<List<ChatContact>>> MultiForwardAsync(ExpandoObject data)
        {
            try
            {
                // The body is bound as an ExpandoObject. Its "Recipients" and "Messages" values
                // are turned back into JSON text with ToString and parsed again: recipients as a
                // list of key-value maps, messages as a list of strings. A missing key, or text
                // that is not JSON of that shape, throws and ends in the "failed" response.
                IDictionary<string, object> dictObj = data;
                var recipients = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(dictObj["Recipients"].ToString());
                var messages = JsonSerializer.Deserialize<List<string>>(dictObj["Messages"].ToString());
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                var res = await _chatManager.MultipleForwardAsync(request, recipients, messages);
                // Success is reported whenever the manager call returns, whatever status that call
                // itself carried.
                return new ActionResponse<List<ChatContact>>()
                {
                    Message = "success",
                    Status = ResponseStatus.Success,
                    Result = res.Result
                };
            }
            catch (Exception error)
            {
                return ActionResponse<List<ChatContact>>.CreateErrorResponse("failed", error.Message);
            }
        }
        /// <summary>
        /// Star the multiple messages
        /// </summary>
        /// <param name="MessageArray"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("multistar")]
        public async Task<ActionResponse<List<Chat>>> MultiStarAsync(IDictionary<string, string[]> MessageArray)
        {
            try
            {
                List<Chat> result = new List<Chat>();
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                // The body must hold an array under the exact key "Messages". The ids are starred
                // one at a time, in order, for the caller's own user id.
                var chats = MessageArray["Messages"];
                foreach (var chatid in chats)
                {
                    var chatInfo = await _chatManager.StarMessageAsync(request, chatid, request.Identity.UserId);
                    // Each manager Result is appended as returned, so the list has one entry per
                    // id, in request order.
                    result.Add(chatInfo.Result);
                }
                return new ActionResponse<List<Chat>>()
                {
                    Result = result,
                    Message="success",
                    Status=ResponseStatus.Success
                };
            }
            catch (Exception error)
            {
                return ActionResponse<List<Chat>>.CreateErrorResponse("failed", error.Message);
            }
        }

        /// <summary>
        /// Delete the selected messages
        /// </summary>
        /// <param name="MessageArray"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("multidelete")]
        public async Task<ActionResponse<Chat>> MultiDeleteAsync(IDictionary<string, string[]> MessageArray)
        {
            try
            {
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                // Here the key is "messages". Each id is deleted for the caller in turn, and the
                // individual responses are discarded, so success only means no call threw. If one
                // call throws midway, the ids before it have already gone to the manager and the
                // rest are not sent.
                var chats = MessageArray["messages"];
                foreach (var chatid in chats)
                {
                  await _chatManager.DeleteMessageAsync(request, chatid, request.Identity.UserId);
                }
                return new ActionResponse<Chat>()
                {
                    Message = "success",
                    Status = ResponseStatus.Success
                };
            }
            catch (Exception error)
            {
                return ActionResponse<Chat>.CreateErrorResponse("failed", error.Message);
            }
        }

        /// <summary>
        /// Update Admin status to the selected user
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("updateadminstatus/chatgroupid/{chatgroupid}/recipientid/{recipientid}/isadmin/{isadmin}")]
        public async Task<ActionResponse> UpdateAdminStatusAsync(long chatGroupId,long recipientId, bool isadmin)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            // The manager's whole response becomes the Result of the outer ActionResponse, so
            // clients find the manager status nested one level down. The outer response's own
            // fields keep their defaults.
            var res = await _chatManager.UpdateAdminStatusAsync(request,chatGroupId, recipientId, isadmin);
            return new ActionResponse()
            {
                Result = res
            };
        }

        /// <summary>
        /// Delete Message
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="fromuserId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("deletemessage/chatid/{chatid}/fromuserid/{fromuserid}")]
        public async Task<ActionResponse<Chat>> DeleteMessageAsync(string chatId, long fromuserId)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            // The user id comes from the route, not from the caller's identity, and is passed on
            // as it is.
            var res = await _chatManager.DeleteMessageAsync(request, chatId, fromuserId);
            return res;
        }

        /// <summary>
        /// Remove participant from group for only admin
        /// </summary>
        /// <param name="chatGroupId"></param>
        /// <param name="recipientId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("removeparticipant/chatgroupid/{chatgroupid}/recipientid/{recipientid}")]
        public async Task<ActionResponse> RemoveParticipantAsync(long chatGroupId, long recipientId)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            var srequest = SelectRequest.FromRequest(request);
            // Removal looks up the recipient row for this group and user, then toggles it through
            // BlockUserOrUnblockAsync on that row's id. There is no separate delete of the
            // participant.
            var chatRecipientInfo = await _chatManager.GetChatRecipientAsync(srequest, chatGroupId, recipientId);
            if (chatRecipientInfo.Result != null)
            {
                var resultInfo = await _chatManager.BlockUserOrUnblockAsync(request, chatRecipientInfo.Result.ChatRecipientId);
                if (resultInfo.Status == ResponseStatus.Success)
                {
                    var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
                    var hubConnection = HubHelper.GetHubConnection(huburl);
                    // Other clients are told through the hub's RemoveParticipants method, with the
                    // session, group and recipient ids, only after a successful toggle. A missing
                    // recipient row and a failed toggle both give "Failed To Update".
                    _ = hubConnection.InvokeAsync("RemoveParticipants", request.Identity.SessionId, chatGroupId, recipientId);
                    return ActionResponse.CreateSuccessResponse("Updated", resultInfo.Result);
                }
            }
            return ActionResponse.CreateErrorResponse("200", "Failed To Update");
        }

        /// <summary>
        /// ClearChat
        /// </summary>
        /// <param name="chatgroupId"></param>
        /// <param name="fromUserId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("clearchat/chatgroupid/{chatgroupid}/fromuserid/{fromuserid}")]
        public async Task<ActionResponse> ClearChatAsync(long chatgroupId, long fromUserId)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            var result = await _chatManager.ClearChatAsync(request, chatgroupId, fromUserId);
            // Success is reported with the manager's result attached, without checking what that
            // result says.
            return ActionResponse.CreateSuccessResponse("Cleared Sucessfully",result);
        }

        /// <summary>
        /// Delete message for every one
        /// </summary>
        /// <param name="chatid"></param>
        /// <param name="chatgroupid"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("deleteforeveryone/chatid/{chatid}/chatgroupid/{chatgroupid}")]
        public async Task<ActionResponse<Chat>> DeleteForEveryOneAsync(string chatid, long chatgroupid)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            var res = await _chatManager.DeleteForEveryOneAsync(request, chatid);
            return res;
        }

        /// <summary>
        /// Update Edit Message By ChatId
        /// </summary>
        /// <param name="chatid"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("editmessage/chatid/{chatid}/message/{message}")]
        public async Task<ActionResponse<Chat>> EditmessageAsync(string chatid, string message)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            // The new text arrives as a route segment, so it must fit in a URL path and reaches
            // this method already decoded.
            var res = await _chatManager.EditMessageAsync(request, chatid, message);
            return res;
        }

        /// <summary>
        /// Draft Message
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("draftMessage/chatgroupid/{chatgroupid}/message/{message}")]
        public async Task<ActionResponse<ChatRecipient>> draftMessageAsync(string message, long chatgroupid)
        {
            try
            {
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                // The draft text also comes from the route. Only the manager's Result is returned,
                // and an exception becomes a "failed" response with its message.
                var result = await _chatManager.draftMessageAsync(request, message.ToString(), chatgroupid);
                return new ActionResponse<ChatRecipient>()
                {
                    Result = result.Result,
                };
            }
            catch (Exception error)
            {
                return ActionResponse<ChatRecipient>.CreateErrorResponse("failed", error.Message);
            }

        }

        /// <summary>
        /// Get the unread chat count
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getUnreadChatCount")]
        public async Task<int> getUnreadChatCountAsync()
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            // The count is returned as a bare integer, not wrapped in a response object.
            return await _chatManager.GetChatUnreadCountAsync(request);
        }

        /// <summary>
        /// Star the Message API
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="chatId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("starmessage/chatid/{chatid}/currentUser/{currentUser}")]
        public async Task<ActionResponse<Chat>> starmessageAsync(string chatId, long currentUser)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            // MultiStarAsync uses the caller's identity, but here the user is taken from the
            // route.
            var res = await _chatManager.StarMessageAsync(request, chatId, currentUser);
            return res;
        }

        /// <summary>
        /// Get chat group by from user id and to user id.
        /// </summary>
        /// <param name="fromuserid"></param>
        /// <param name="touserid"></param>
        /// <param name="isprivate"></param>
        /// <param name="groupname"></param>
        /// <returns></returns>

        [HttpGet]

        [Route("getchatgroup/fromuserid/{fromuserid}/touserid/{touserid}/isprivate/{isprivate}/groupname/{groupname}")]
        public async Task<SelectResponse<ChatGroup>> GetChatGroupAsync(long fromuserid, long touserid, bool isprivate, string groupname)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            // All four route values go to the manager unchanged. The group name is a required path
            // segment even when isprivate is true.
            var res = await _chatManager.GetChatGroupAsync(request, fromuserid, touserid, isprivate, groupname);
            return res;
        }

        /// <summary>
        /// Get ChatRecipients By Chat Group ID
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("getchatrecipients/chatgroupid/{chatgroupid}")]
        public async Task<SelectResponse<List<ChatRecipient>>> GetChatRecipientsAsync(long chatgroupid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            var res = await _chatManager.GetChatRecipientsbyChatGroupIdAsync(request, chatgroupid);
            return res;
        }

        /// <summary>
        /// Get chat Recipient 
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <param name="recipientid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("getchatrecipient/chatgroupid/{chatgroupid}/recipientid/{recipientid}")]
        public async Task<SelectResponse<ChatRecipient>> GetChatRecipientAsync(long chatgroupid,long recipientid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            var res = await _chatManager.GetChatRecipientAsync(request, chatgroupid, recipientid);
            return res;

        }

        /// <summary>
        /// change the group name by group id
        /// </summary>
        /// <param name="chatGroupId"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("changegroupname/chatgroupid/{chatgroupid}/groupname/{groupname}")]

        public async Task<ActionResponse<ChatGroup>> changeGroupNameAsync(long chatGroupId, string groupName)
        {
            var request = new ActionRequest() { Identity = await GetIdentityAsync() };
            var res = await _chatManager.ChangeGroupNameAsync(request, chatGroupId, groupName);
            // The null-conditional check skips the broadcast both when the manager returns no
            // response and when it returns no group.
            if (res?.Result != null)
            {
                var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
                var hubConnection = HubHelper.GetHubConnection(huburl);
                // A request-model ChatGroup is filled from the saved group and sent through
                // OnGroupNameChanged with the caller's session id, without waiting for the hub.
                var chatGroup = new Requests.ChatGroup();
                chatGroup.ChatGroupId = res.Result.ChatGroupId;
                chatGroup.GroupName = res.Result.GroupName;
                chatGroup.IsPrivate = res.Result.IsPrivate;
                chatGroup.PhotoUrl = res.Result.PhotoUrl;
                chatGroup.LastMessage = res.Result.LastMessage;
                chatGroup.MessageLastUpdatedDate = res.Result.MessageLastUpdatedDate;
                _ = hubConnection.InvokeAsync("OnGroupNameChanged", chatGroup, request.Identity.SessionId);
            }
            return res;
        }

        /// <summary>
        ///  Change GroupPhoto By chat groupId
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("profilechange/chatgroupid/{chatgroupid}")]
        public async Task<ActionResponse> ProfileChangeAsync(long chatgroupid)
        {
            try
            {
                // The file helper is resolved on each call. Only the first uploaded form file is
                // used; a request with no files throws on the index and returns the exception
                // message as an error.
                var fileHelper = DependencyConfig.Resolve<IFileHelper>();
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                var files = HttpContext.Request.Form.Files;
                var file = files[0];
                // The file is stored under the caller's tenant first. The returned virtual path is
                // what the group record is updated to and what the success response carries.
                var virtualpath = await fileHelper.SaveFileAsync(request.Identity.TenantId, file);
                var res = await _chatManager.ChangeProfileImageAsync(request, chatgroupid, virtualpath);
                // If the manager returns no result, the caller gets "failed to Update", and
                // nothing here removes the file already stored.
                if (res.Result != null)
                {
                    var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
                    var hubConnection = HubHelper.GetHubConnection(huburl);
                    var chatGroup = new Requests.ChatGroup();
                    chatGroup.ChatGroupId = chatgroupid;
                    chatGroup.PhotoUrl = virtualpath;
                    // Only the group id and the new photo path are set on the broadcast group; its
                    // other fields keep their defaults.
                    _ = hubConnection.InvokeAsync("ChangeProfileImage", chatGroup, request.Identity.SessionId);
                    return ActionResponse.CreateSuccessResponse("", virtualpath);
                }
                return ActionResponse.CreateErrorResponse("", "failed to Update");
            }
            catch (Exception error)
            {
                return ActionResponse.CreateErrorResponse("", error.Message);
            }
        }

        /// <summary>
        /// message info
        /// </summary>
        /// <param name="chatid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("messageinfo/chatid/{chatid}")]
        public async Task<SelectResponse<Chat>> messageinfoAsync(string chatid)
        {
            var request = new SelectRequest() { Identity = await GetIdentityAsync() };
            var data = await _chatManager.messageinfoAsync(request, chatid);
            return data;
        }

        /// <summary>
        /// Save chats
        /// </summary>
        /// <param name="touserid"></param>
        /// <param name="chatgroupId"></param>
        /// <param name="messagetype"></param>
        /// <param name="fromusername"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("savechatattachments/touserid/{touserid}/chatgroupId/{chatgroupId}/messagetype/{messagetype}/fromusername/{fromusername}")]
        public async Task<ActionResponse<List<Chat>>> SaveChatAndAttachmentsAsync(long toUserId, long chatGroupId, int messageType, string fromUserName)
        {
            try
            {
                var fileHelper = DependencyConfig.Resolve<IFileHelper>();
                var request = new ActionRequest() { Identity = await GetIdentityAsync() };
                var srequest = SelectRequest.FromRequest(request);
                List<Chat> chatMessages = new List<Chat>();
                var oldmessage="";
                var files = HttpContext.Request.Form.Files;
                // The message text is the name of the first form key, not a field value, so the
                // client must send the text as a key. A form with no keys throws on the index.
                var msg = HttpContext.Request.Form.Keys.ToList()[0];

                // Each file is stored under the tenant and saved as its own chat row in the same
                // group, in upload order.
                for (int i = 0; i < files.Count; i++)
                {
                    var file = files[i];                    
                    var virtualPath = await fileHelper.SaveFileAsync(request.Identity.TenantId, file);
                    // The text goes only with the first file, and later files get the literal
                    // string "null". With text "hi" and three files: the first pass sees
                    // oldmessage "" and keeps "hi"; the second sees oldmessage equal to "hi" and
                    // sets msg to "null"; the third compares "null" to "null" and keeps it. If the
                    // text itself is empty, even the first file gets "null".
                    if (oldmessage==msg)
                    {
                     msg="null";
                    }
                    oldmessage=msg;
                    var chat = new Requests.Chat()
                    {
                        ChatGroupId = chatGroupId,
                        FromUserId = request.Identity.UserId,
                        ToUserId = toUserId,
                        FileType = file.ContentType,
                        FilePath = virtualPath,
                        FileName=file.FileName,
                        Message = msg,
                        MessageType = messageType,
                        FromUserName= fromUserName,
                    };
                    var response = await _chatManager.SaveChatAsync(request, chat);
                    // Saves that return no result are left out of the list, so they are neither
                    // broadcast nor returned.
                    if (response.Result != null)
                    {
                        chatMessages.Add(response.Result);
                    }
                }
                // The group is looked up while the held instance is null or has id 0. One
                // successful lookup is then reused for all later messages, and a lookup that
                // returns null is retried on the next message.
                ChatGroup groupInfo = new ChatGroup();
                foreach (var chats in chatMessages)
                {
                    if(groupInfo == null || groupInfo.ChatGroupId==0)
                    {
                      var res =  await _chatManager.GetChatGroupAsync(srequest, chats.ChatGroupId);
                      groupInfo= res.Result;
                    }
                    // Each saved chat becomes its own packet, filled as in SendMessageAsync, and
                    // is sent to the hub separately without waiting. A hub connection is fetched
                    // for every message.
                    var packet = _chatManager.InfoToPacketsAsync(chats);
                    packet.SessionId = request.Identity.SessionId;
                    if (groupInfo != null)
                    {
                        packet.IsPrivate = groupInfo.IsPrivate;
                        if (groupInfo.IsPrivate)
                        {
                            packet.ToUserPhotoUrl = request.Identity.PhotoUrl;
                        }
                        else
                        {
                            packet.GroupName = groupInfo.GroupName;
                            packet.ToUserPhotoUrl = groupInfo.PhotoUrl;
                        }
                    }
                    var huburl = ConfigurationRegistry.Configuration["currenturl"] + "chathub";
                    var hubConnection = HubHelper.GetHubConnection(huburl);
                    _ = hubConnection.InvokeAsync("SendPrivateMessage", packet);
                }
                // If no files were sent, the loop does nothing and a success response with an
                // empty list is returned.
                return ActionResponse<List<Chat>>.CreateSuccessResponse("Attachments saved", chatMessages);
            }
            catch (Exception ex)
            {
                // Any failure, from reading the form through saving, returns code "417" with the
                // exception message. Messages saved before the failure are not in the response.
                return ActionResponse<List<Chat>>.CreateErrorResponse("417", ex.Message);
            }
        }

        /// <summary>
        /// Block User Or Unblock
        /// </summary>
        /// <param name="chatgroupid"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("blockUser/chatgroupid/{chatgroupid}")]
        public async Task<ActionResponse<ChatRecipient>> BlockOrUnblockUserAsync(long chatgroupid)
        {
            try
            {
                var result = new ChatRecipient();
                var arequest = new ActionRequest() { Identity = await GetIdentityAsync() };
                var srequest = SelectRequest.FromRequest(arequest);
                // The row that gets toggled is the caller's own recipient row in the group, found
                // by matching RecipientId to the caller's user id.
                var chatrecipients = await _chatManager.GetChatRecipientsbyChatGroupIdAsync(srequest, chatgroupid);
                if (chatrecipients.Result != null && chatrecipients.Result.Count > 0)
                {
                    var currentChatrecipient = chatrecipients.Result
                        .Where(x => x.RecipientId == arequest.Identity.UserId).FirstOrDefault();
                    // The toggle works on the row id, and its Result is returned only when it is
                    // not null.
                    var info = await _chatManager.BlockUserOrUnblockAsync(arequest, currentChatrecipient.ChatRecipientId);
                    result = info.Result;
                    if (result != null)
                    {
                        return new ActionResponse<ChatRecipient>()
                        {
                            Result = result,
                        };
                    }
                }
                // An empty or missing recipient list, or a toggle that returns no result, ends
                // with code "504".
                return ActionResponse<ChatRecipient>.CreateErrorResponse("504", "No Records Found");
            }
            catch (Exception ex)
            {
                return ActionResponse<ChatRecipient>.CreateErrorResponse("501", ex.Message);
            }

        }
        #endregion
    }
}
