/*
 * A small stand-in for the game's report web service, which Title posts to when Application.isEditor.
 * POST /api/unity/reportentry keeps the launch report (data/entries.jsonl) and answers with the
 * fields of Title.UnityEntryResult: the posted product name and version, and the notification read
 * from notification.json at each request, so a changed notification reaches the next launch.
 * POST /api/unity/reportrecord keeps the uploaded save report (data/records.jsonl) and answers an ack.
 * Settings (command line or appsettings): --port (8888), --data DIR (data/ under the content root),
 * --notification FILE (notification.json under the content root).
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var root = builder.Environment.ContentRootPath;
var port = builder.Configuration.GetValue("port", 8888);
var dataDir = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(root, "data"));
var notificationFile = Path.GetFullPath(builder.Configuration["notification"] ?? Path.Combine(root, "notification.json"));
builder.WebHost.UseUrls($"http://localhost:{port}");
Directory.CreateDirectory(dataDir);

// Title reads the reply with JsonUtility, which matches public fields by their exact names.
var json = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var fileLock = new object();

int Keep(string file, JsonObject item)
{
    var path = Path.Combine(dataDir, file);
    lock (fileLock)
    {
        File.AppendAllText(path, item.ToJsonString(json) + "\n");
        return File.ReadLines(path).Count();
    }
}

string Read(JsonObject? obj, string name) => obj?[name]?.ToString() ?? string.Empty;

var app = builder.Build();

app.MapPost("/api/unity/reportentry", (JsonObject entry) =>
{
    Keep("entries.jsonl", entry);
    var notification = File.Exists(notificationFile) ? JsonNode.Parse(File.ReadAllText(notificationFile)) as JsonObject : null;
    // The reply depends only on the entry and the notification: Title shows it again only when its text changes.
    return Results.Json(new
    {
        Name = Read(entry, "ProductName"),
        Version = Read(entry, "Version"),
        Url = Read(notification, "Url"),
        NotificationId = Read(notification, "Id"),
        NotificationTitle = Read(notification, "Title"),
        NotificationContent = Read(notification, "Content"),
    }, json);
});

app.MapPost("/api/unity/reportrecord", (JsonObject record) =>
{
    var count = Keep("records.jsonl", record);
    return Results.Json(new { Result = "OK", Records = count }, json);
});

app.Run();
