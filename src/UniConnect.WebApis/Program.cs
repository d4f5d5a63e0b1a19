/*
 * Builds the web host and registers the chat manager and file helper as singletons. It then runs
 * schema.sql and the script named by the userlist setting against the SQLite database, and maps
 * the controllers and the /chathub SignalR hub.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using Unibase.Configurations;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using UniConnect.Chats.Hubs;
using UniConnect.Chats.Managers;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddSignalR();
builder.Services.AddSingleton<IChatManager, ChatManager>();
builder.Services.AddSingleton<IFileHelper, FileHelper>();

var app = builder.Build();
ConfigurationRegistry.Configuration = app.Configuration;
DependencyConfig.ServiceProvider = app.Services;
using (var connection = new SqliteConnection(app.Configuration.GetConnectionString("UniConnect")))
{
    foreach (var script in new[] { "schema.sql", app.Configuration["userlist"] })
    {
        // Paths are relative to the content root; a missing userlist setting makes Path.Combine
        // throw.
        connection.Execute(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, script)));
    }
}
app.UseStaticFiles();
app.MapControllers();
app.MapHub<ChatHub>("/chathub");
app.Run();

public partial class Program { }
