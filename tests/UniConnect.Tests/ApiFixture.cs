/*
 * Hosts the program on a real Kestrel port so HTTP calls and SignalR hub clients can both reach
 * it. Call puts a user id, a session id built from it and a fixed tenant into the headers, and
 * every other request helper goes through it. Listen opens a separate hub client that reports one
 * event, and JsonPath reads the replies by dotted paths. One instance is shared by every class in
 * the "api" collection, so data written by one test stays visible to the others.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace UniConnect.Tests
{
    /// <summary>
    /// The program as Program.cs builds it, on Kestrel, with a fresh database, and its callers.
    /// </summary>
    public class ApiFixture : WebApplicationFactory<Program>
    {
        public string Address { get; }
        public HttpClient Client { get; }

        public ApiFixture()
        {
            // Port 0 lets the OS choose a free port; the address can be read from the server's
            // features only after StartServer.
            UseKestrel(0);
            StartServer();
            Address = Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
            // The port is known only once the server is running, so currenturl is written into the
            // live configuration afterwards.
            Services.GetRequiredService<IConfiguration>()["currenturl"] = Address;
            // The trailing slash matters: relative routes such as "savechatgroup" resolve under
            // "chats/", where without it the "chats" segment would be replaced.
            Client = new HttpClient() { BaseAddress = new Uri(Address + "apis/uniconnect/chats/") };
        }

        /// <summary>
        /// Path.GetTempFileName creates a new empty file each time the fixture is built.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder)
            => builder.UseSetting("ConnectionStrings:UniConnect", $"Data Source={Path.GetTempFileName()}");

        public async Task<JsonElement> Call(HttpMethod method, string route, long userId, HttpContent content = null)
        {
            // The body is parsed whatever the status code, so a reply that is not JSON throws here
            // instead of failing an assertion.
            var message = new HttpRequestMessage(method, route) { Content = content };
            message.Headers.Add("UserId", userId.ToString());
            // For user 1 this gives "session1", which the hub tests expect back in relayed events.
            message.Headers.Add("SessionId", "session" + userId);
            message.Headers.Add("TenantId", "7");
            var response = await Client.SendAsync(message);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        public Task<JsonElement> Get(string route, long userId = 1) => Call(HttpMethod.Get, route, userId);

        /// <summary>
        /// Content that is already HttpContent, such as a multipart form, is sent as is; anything
        /// else, null included, is serialized with the default options, which keep property names
        /// as written instead of camelCasing them.
        /// </summary>
        public Task<JsonElement> Post(string route, object body = null, long userId = 1)
            => Call(HttpMethod.Post, route, userId, body as HttpContent ?? JsonContent.Create(body, options: JsonSerializerOptions.Default));

        /// <summary>Creates a group of user 1 with the recipients and returns its id.</summary>
        public async Task<long> Group(bool isPrivate, string groupName, params long[] recipients)
            => (await Post("savechatgroup", new { GroupName = groupName, IsPrivate = isPrivate, Recipients = recipients })).At("result.chatGroupId").GetInt64();

        /// <summary>Sends a text message and returns the stored message.</summary>
        public async Task<JsonElement> Send(long chatGroupId, string text, long fromUserId = 1)
            => (await Post("savechat", new { ChatGroupId = chatGroupId, FromUserId = fromUserId, Message = text }, fromUserId)).At("result");

        /// <summary>Connects a client to the hub; the task ends with the arguments of the first event of that name.</summary>
        public async Task<Task<object[]>> Listen(string eventName, params Type[] types)
        {
            var received = new TaskCompletionSource<object[]>();
            var connection = new HubConnectionBuilder().WithUrl(Address + "chathub").Build();
            // Each event argument is read as the matching entry of types, so their count and order
            // must match the event's.
            connection.On(eventName, types, args => { received.TrySetResult(args); return Task.CompletedTask; });
            await connection.StartAsync();
            // The outer task ends once the connection has started, so awaiting Listen before the
            // triggering call means the event can't be missed; the inner task throws
            // TimeoutException after 10 seconds without one.
            return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }

    public static class JsonPath
    {
        /// <summary>The element at a dotted path of property names and array indexes.</summary>
        public static JsonElement At(this JsonElement element, string path)
        {
            foreach (var name in path.Split('.'))
            {
                // A segment that parses as an int is an array index: "result.0.starredBy" reads
                // the first element's starredBy.
                element = int.TryParse(name, out var index) ? element[index] : element.GetProperty(name);
            }
            return element;
        }

        /// <summary>
        /// ToString gives a string's value, a number's raw text and "True" or "False" for booleans.
        /// </summary>
        public static string Text(this JsonElement element, string path) => element.At(path).ToString();

        /// <summary>The texts at the paths, joined by colons.</summary>
        public static string Join(this JsonElement element, params string[] paths) => string.Join(":", paths.Select(x => element.Text(x)));
    }

    /// <summary>
    /// xUnit builds one ApiFixture for all classes marked [Collection("api")] and does not run
    /// those classes in parallel.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
