// Stand-in for the Unibase platform's HubHelper, which can't be had: one started SignalR connection a url, reused.
using Microsoft.AspNetCore.SignalR.Client;

namespace Unibase.Platform.Communications.Core
{
    public static class HubHelper
    {
        private static readonly Dictionary<string, HubConnection> _connections = new Dictionary<string, HubConnection>();

        /// <summary>
        /// Gets the started hub connection to the url.
        /// </summary>
        public static HubConnection GetHubConnection(string url)
        {
            lock (_connections)
            {
                if (!_connections.TryGetValue(url, out var connection) || connection.State == HubConnectionState.Disconnected)
                {
                    connection = new HubConnectionBuilder().WithUrl(url).Build();
                    connection.StartAsync().GetAwaiter().GetResult();
                    _connections[url] = connection;
                }
                return connection;
            }
        }
    }
}
