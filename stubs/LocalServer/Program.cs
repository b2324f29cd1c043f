// LocalServer: a stand-in, on this machine, for the servers LordeVio names. Point the program at
// it with LORDEVIO_SERVER_URL=http://127.0.0.1:5080 (the scheme and host of the fixed addresses
// are replaced, the paths stay):
// - the library api.php (/rejiprogrami/kutuphane/api.php): action=catalog lists the sounds and
//   show packages of the content folder; action=tts (the server-side ElevenLabs quota) refuses,
//   as no device is ever authorized here;
// - ElevenLabs: POST /v1/text-to-speech/{voice} accepts only the key given with --elevenlabs-key
//   and answers with the content folder's speech.mp3 (a plain stand-in for synthesis);
//   HEAD/GET /v1/models answers the connectivity probe;
// - the update server (/rejiprogrami/indir/version.json): the newest version, its changes and
//   its setup file, from the content folder's update/;
// - a custom show-package (games) server at /sunucu/kutuphane/ (the address the operator types
//   in the games library): list.php lists the packages of games/ and download.php serves one,
//   both only with the password given by --games-password (default 12345);
// - telemetry (/rejiprogrami/telemetry.php): every signal received is kept, one JSON line each,
//   in telemetry/received.jsonl of the content folder.
//
// Start: dotnet run --project stubs/LocalServer -- --urls http://127.0.0.1:5080 --content <folder> [--elevenlabs-key <key>] [--games-password <password>] [--parent-pid <pid>]
// Content folder:
//   sounds/<category>/<file>              library sounds (category: ceremony, nature, classic, comedy ...)
//   private/<deviceId|accessCode>/<category>/<file>   sounds listed only for that device or access code
//   previews/<file>                       short preview of the sound with the same file name
//   shows/<file>.plato.zip                show packages
//   speech.mp3                            the audio the ElevenLabs stand-in answers with
//   update/version.txt                    first line the newest version, then one line per change
//   update/setup.exe                      its setup file
//   games/<file>.plato.zip                the custom server's show packages
// Every file is served under /files/<path in the content folder>, except those of games/ (only
// through the password) and telemetry/.

using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");

var app = builder.Build();
// With --parent-pid the server stops when that process ends (the tests start it that way).
if (int.TryParse(app.Configuration["parent-pid"], out int parentPid))
    _ = Task.Run(async () =>
    {
        try { await System.Diagnostics.Process.GetProcessById(parentPid).WaitForExitAsync(); } catch { }
        app.Lifetime.StopApplication();
    });
string contentRoot = Path.GetFullPath(app.Configuration["content"] ?? Directory.GetCurrentDirectory());
string elevenLabsKey = app.Configuration["elevenlabs-key"] ?? string.Empty;
string gamesPassword = app.Configuration["games-password"] ?? "12345";
string[] hiddenFolders = { Path.Combine(contentRoot, "games"), Path.Combine(contentRoot, "telemetry") };
var contentTypes = new FileExtensionContentTypeProvider();
string[] audioExtensions = { ".mp3", ".wav", ".ogg", ".flac", ".m4a" };

string BaseUrl(HttpRequest req) => $"{req.Scheme}://{req.Host}";
string FileUrl(HttpRequest req, string fullPath) =>
    BaseUrl(req) + "/files/" + string.Join("/", Path.GetRelativePath(contentRoot, fullPath).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
string FormatBytes(long bytes) => bytes >= 1048576 ? $"{bytes / 1048576.0:0.00} MB" : $"{Math.Max(1, bytes / 1024)} KB";
IEnumerable<string> FilesIn(string dir, params string[] extensions) => Directory.Exists(dir)
    ? Directory.EnumerateFiles(dir).Where(f => extensions.Length == 0 || extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal)
    : Enumerable.Empty<string>();

// Sounds of <dir>/<category>/: the id is "<category>_<name>", so a cloud sound can update a
// built-in one with the same id.
IEnumerable<object> SoundsIn(HttpRequest req, string dir, bool isPrivate) =>
    (Directory.Exists(dir) ? Directory.EnumerateDirectories(dir).OrderBy(d => d, StringComparer.Ordinal) : Enumerable.Empty<string>())
    .SelectMany(catDir => FilesIn(catDir, audioExtensions).Select(file =>
    {
        string category = Path.GetFileName(catDir);
        string name = Path.GetFileNameWithoutExtension(file);
        string preview = Path.Combine(contentRoot, "previews", Path.GetFileName(file));
        long size = new FileInfo(file).Length;
        return new
        {
            id = category + "_" + name,
            title = name.Replace('_', ' '),
            description = string.Empty,
            category,
            icon = string.Empty,
            fileName = Path.GetFileName(file),
            sizeBytes = size,
            sizeFormatted = FormatBytes(size),
            durationSeconds = 0.0,
            isPrivateForDevice = isPrivate,
            downloadUrl = FileUrl(req, file),
            previewUrl = File.Exists(preview) ? FileUrl(req, preview) : string.Empty
        };
    }));

// Show packages of a folder, in the catalogue's shape; urlOf gives each file's download address.
IEnumerable<object> ShowsIn(string dir, Func<string, string> urlOf) => FilesIn(dir).Select(file =>
{
    var info = new FileInfo(file);
    string fileName = info.Name;
    return new
    {
        title = fileName.EndsWith(".plato.zip", StringComparison.OrdinalIgnoreCase) ? fileName[..^".plato.zip".Length] : Path.GetFileNameWithoutExtension(fileName),
        description = string.Empty,
        fileName,
        downloadUrl = urlOf(file),
        sizeBytes = info.Length,
        sizeFormatted = FormatBytes(info.Length),
        date = info.LastWriteTime.ToString("yyyy-MM-dd"),
        isPrivateForDevice = false
    };
});

IResult Catalog(HttpRequest req)
{
    string deviceId = req.Query["deviceId"].ToString();
    string accessCode = req.Query["accessCode"].ToString();
    var privateSounds = new[] { deviceId, accessCode }
        .Where(key => !string.IsNullOrWhiteSpace(key) && key.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && key != "." && key != "..")
        .Distinct()
        .SelectMany(key => SoundsIn(req, Path.Combine(contentRoot, "private", key), isPrivate: true));

    var shows = ShowsIn(Path.Combine(contentRoot, "shows"), file => FileUrl(req, file));

    return Results.Json(new
    {
        ok = true,
        // The entitlement gate stays shut: this stand-in authorizes no device for the AI quota.
        device = new { aiAuthorized = false, aiMonthlyLimit = 0, aiUsedChars = 0, alias = string.Empty },
        voices = Array.Empty<object>(),
        shows,
        sounds = privateSounds.Concat(SoundsIn(req, Path.Combine(contentRoot, "sounds"), isPrivate: false))
    });
}

app.MapMethods("/rejiprogrami/kutuphane/api.php", new[] { "GET", "POST" }, (HttpRequest req) => req.Query["action"].ToString() switch
{
    "catalog" => Catalog(req),
    "tts" => Results.Json(new { error = "Bu cihaz için sunucu AI seslendirme yetkisi tanımlı değil." }, statusCode: StatusCodes.Status403Forbidden),
    _ => Results.Json(new { error = "Bilinmeyen işlem." }, statusCode: StatusCodes.Status400BadRequest)
});

app.MapGet("/files/{**path}", (string path) =>
{
    string full = Path.GetFullPath(Path.Combine(contentRoot, path));
    if (!full.StartsWith(contentRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full)
        || hiddenFolders.Any(dir => full.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.Ordinal)))
        return Results.NotFound();
    if (!contentTypes.TryGetContentType(full, out var contentType)) contentType = "application/octet-stream";
    return Results.File(full, contentType);
});

bool KeyAccepted(HttpRequest req) =>
    elevenLabsKey.Length > 0 && string.Equals(req.Headers["xi-api-key"].ToString(), elevenLabsKey, StringComparison.Ordinal);
IResult InvalidKey() =>
    Results.Json(new { detail = new { status = "invalid_api_key", message = "Invalid API key" } }, statusCode: StatusCodes.Status401Unauthorized);

app.MapPost("/v1/text-to-speech/{voice}", async (string voice, HttpRequest req) =>
{
    if (!KeyAccepted(req)) return InvalidKey();
    using var body = await System.Text.Json.JsonDocument.ParseAsync(req.Body);
    if (!body.RootElement.TryGetProperty("text", out var text) || string.IsNullOrWhiteSpace(text.GetString()))
        return Results.Json(new { detail = new { status = "invalid_text", message = "Text is required" } }, statusCode: StatusCodes.Status400BadRequest);
    string speech = Path.Combine(contentRoot, "speech.mp3");
    return File.Exists(speech) ? Results.File(speech, "audio/mpeg") : Results.NotFound();
});

app.MapMethods("/v1/models", new[] { "GET", "HEAD" }, (HttpRequest req) => KeyAccepted(req) ? Results.Ok() : InvalidKey());

// Update feed: update/version.txt names the version and its changes, update/setup.exe is served.
app.MapGet("/rejiprogrami/indir/version.json", (HttpRequest req) =>
{
    string versionFile = Path.Combine(contentRoot, "update", "version.txt");
    string setup = Path.Combine(contentRoot, "update", "setup.exe");
    if (!File.Exists(versionFile) || !File.Exists(setup)) return Results.NotFound();
    var lines = File.ReadAllLines(versionFile).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
    var info = new FileInfo(setup);
    return Results.Json(new
    {
        version = lines.FirstOrDefault() ?? string.Empty,
        changelog = lines.Skip(1),
        downloadUrl = FileUrl(req, setup),
        sizeBytes = info.Length,
        sizeFormatted = FormatBytes(info.Length),
        date = info.LastWriteTime.ToString("yyyy-MM-dd")
    });
});

// Custom show-package server: the list and every download ask for the password. The list's
// download addresses carry it, as the program downloads a listed package by its address alone.
bool PasswordAccepted(HttpRequest req) => string.Equals(req.Query["password"].ToString(), gamesPassword, StringComparison.Ordinal);
IResult WrongPassword() => Results.Json(new { ok = false, error = "Sunucu şifresi hatalı." }, statusCode: StatusCodes.Status401Unauthorized);

app.MapGet("/sunucu/kutuphane/list.php", (HttpRequest req) => PasswordAccepted(req)
    ? Results.Json(new
    {
        ok = true,
        shows = ShowsIn(Path.Combine(contentRoot, "games"), file => $"{BaseUrl(req)}/sunucu/kutuphane/download.php?file={Uri.EscapeDataString(Path.GetFileName(file))}&password={Uri.EscapeDataString(gamesPassword)}")
    })
    : WrongPassword());

app.MapGet("/sunucu/kutuphane/download.php", (HttpRequest req) =>
{
    if (!PasswordAccepted(req)) return WrongPassword();
    string name = Path.GetFileName(req.Query["file"].ToString().Replace('\\', '/'));
    string full = Path.Combine(contentRoot, "games", name);
    return name.Length > 0 && File.Exists(full) ? Results.File(full, "application/zip", name) : Results.NotFound();
});

// Telemetry: each signal (it must name a device and an event) is appended with its arrival time.
var telemetryLock = new object();
app.MapPost("/rejiprogrami/telemetry.php", async (HttpRequest req) =>
{
    System.Text.Json.JsonDocument signal;
    try { signal = await System.Text.Json.JsonDocument.ParseAsync(req.Body); }
    catch (System.Text.Json.JsonException) { return Results.BadRequest(); }
    using (signal)
    {
        var root = signal.RootElement;
        if (root.ValueKind != System.Text.Json.JsonValueKind.Object
            || !root.TryGetProperty("deviceId", out var device) || string.IsNullOrWhiteSpace(device.ToString())
            || !root.TryGetProperty("eventName", out var eventName) || string.IsNullOrWhiteSpace(eventName.ToString()))
            return Results.BadRequest();
        string line = System.Text.Json.JsonSerializer.Serialize(new { receivedAtUtc = DateTime.UtcNow, signal = root });
        lock (telemetryLock)
        {
            Directory.CreateDirectory(Path.Combine(contentRoot, "telemetry"));
            File.AppendAllText(Path.Combine(contentRoot, "telemetry", "received.jsonl"), line + "\n");
        }
        return Results.Json(new { ok = true });
    }
});

app.Run();
