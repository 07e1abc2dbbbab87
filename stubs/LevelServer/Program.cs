// Stand-in of the game's web services (not the real service): serves the .layesta files of a folder as the
// level list, covers and downloads, keeps ratings, comments, thumbs, download counts and locales in a JSON
// file, and serves the billboard, answering only the requests the game's code sends (see README.md).
using System.IO.Compression;
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

static string Env(string name, string fallback) =>
    Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

var port = int.Parse(Env("LEVELSERVER_PORT", "5080"));
var dataDir = Path.GetFullPath(Env("LEVELSERVER_DATA", "LevelServerData"));
var levelsDir = Path.GetFullPath(Env("LEVELSERVER_LEVELS", Path.Combine(dataDir, "levels")));
var billboardDir = Path.GetFullPath(Env("LEVELSERVER_BILLBOARD", Path.Combine(dataDir, "billboard")));
var usersFile = Path.GetFullPath(Env("LEVELSERVER_USERS", Path.Combine(dataDir, "users.json")));
var linkSeconds = long.Parse(Env("LEVELSERVER_LINK_SECONDS", "600"));
Directory.CreateDirectory(levelsDir);
var store = new Store(Path.Combine(dataDir, "state.json"));

var builder = WebApplication.CreateSlimBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"LevelServer listening on http://127.0.0.1:{port} (levels: {levelsDir}, data: {dataDir})"));

// ---- level list, ratings, comments, thumbs (layesta.example, levels.rhythm-service.example) ----

app.MapGet("/layestalevel/list/{source}", (HttpRequest req, string source) =>
{
    if (Auth(req) == null) return Unauthorized();
    if (source != "all" && source != "contest") return Reply(false, ErrorCode.InvalidType);
    var levels = Levels().Where(l => source == "all" || l.Source == source).Select(l => store.Dto(l, null)).ToList();
    return Reply(true, ErrorCode.NotSet, extra: ("Levels", levels));
});

app.MapGet("/layestalevel/comment/{guid}", (HttpRequest req, string guid) =>
{
    var user = Auth(req);
    if (user == null) return Unauthorized();
    var level = Find(guid);
    return level == null ? Reply(false, ErrorCode.LevelNotFound) : Reply(true, ErrorCode.NotSet, extra: ("Level", store.Dto(level, user)));
});

app.MapPost("/layestalevel/comment", async (HttpRequest req) =>
{
    var user = Auth(req);
    if (user == null) return Unauthorized();
    RatingRequest body;
    try { body = await JsonSerializer.DeserializeAsync<RatingRequest>(req.Body); }
    catch (JsonException) { body = null; }
    if (body?.LevelGuid == null) return Reply(false, ErrorCode.InvalidDto, status: 400);
    var level = Find(body.LevelGuid);
    if (level == null) return Reply(false, ErrorCode.LevelNotFound);
    if (!(body.Rating >= 0 && body.Rating <= 5)) return Reply(false, ErrorCode.InvalidRating);
    store.Rate(level.Guid, user, body.Rating, body.Comment ?? "");
    return Reply(true, ErrorCode.NotSet, extra: ("Level", store.Dto(level, user)));
});

app.MapGet("/layestalevel/thumb/{levelGuid}/{ratingGuid}/{type}", (HttpRequest req, string levelGuid, string ratingGuid, string type) =>
{
    var user = Auth(req);
    if (user == null) return Unauthorized();
    if (!Enum.TryParse<ThumbType>(type, true, out var thumb) || !Enum.IsDefined(thumb)) return Reply(false, ErrorCode.InvalidType, status: 400);
    if (Find(levelGuid) == null) return Reply(false, ErrorCode.LevelNotFound, status: 404);
    return store.Thumb(levelGuid, ratingGuid, user, thumb)
        ? Reply(true, ErrorCode.NotSet)
        : Reply(false, ErrorCode.RatingNotFound, status: 404);
});

// ---- links (the "OSS" step) and the files they point at ----

app.MapGet("/auth/oss/download/{kind}/{guid}", (HttpRequest req, string kind, string guid) =>
{
    if (Auth(req) == null) return Unauthorized();
    if (kind != "cover" && kind != "layesta") return Reply(false, ErrorCode.InvalidType);
    var level = Find(guid);
    return level == null ? Reply(false, ErrorCode.LevelNotFound) : Reply(true, ErrorCode.NotSet, uri: $"{Origin(req)}/oss/{kind}/{level.Guid}?expires={DateTimeOffset.UtcNow.ToUnixTimeSeconds() + linkSeconds}");
});

app.MapGet("/oss/cover/{guid}", (string guid, long expires) =>
{
    if (Expired(expires)) return Results.StatusCode(403);
    var level = Find(guid);
    if (level == null) return Results.NotFound();
    using var zip = ZipFile.OpenRead(level.Path);
    var entry = zip.GetEntry("background.jpg");
    return entry == null ? Results.NotFound() : Results.Bytes(ReadEntry(entry), "image/jpeg");
});

app.MapGet("/oss/layesta/{guid}", (string guid, long expires) =>
{
    if (Expired(expires)) return Results.StatusCode(403);
    var level = Find(guid);
    if (level == null) return Results.NotFound();
    store.CountDownload(level.Guid);
    return Results.File(level.Path, "application/octet-stream");
});

// ---- billboard (billboard.example): <billboard dir>/<platform>/<version>.assetbundle ----

app.MapGet("/billboard/{platform}/{version}", (HttpRequest req, string platform, string version) =>
{
    if (platform != "android" && platform != "ios" && platform != "windows") return Reply(false, ErrorCode.InvalidType);
    long.TryParse(version, out var clientVersion);
    var latest = LatestBillboard(platform);
    var crc = latest == null ? 0u : Crc32.HashToUInt32(File.ReadAllBytes(latest.Value.path));
    var latestVersion = latest?.version ?? 0;
    return latestVersion > clientVersion
        ? Reply(true, ErrorCode.NotSet, uri: $"{Origin(req)}/oss/billboard/{platform}/{latestVersion}", extra: new (string, object)[] { ("Version", latestVersion), ("Crc32", crc) })
        : Reply(true, ErrorCode.BillboardUpToDate, extra: new (string, object)[] { ("Version", latestVersion), ("Crc32", crc) });
});

app.MapGet("/oss/billboard/{platform}/{version}", (string platform, long version) =>
{
    var latest = LatestBillboard(platform);
    return latest == null || latest.Value.version != version ? Results.NotFound() : Results.File(latest.Value.path, "application/octet-stream");
});

// ---- locale (api.game-server.example) ----

app.MapGet("/user/locale/{code}", (HttpRequest req, string code) =>
{
    var user = Auth(req);
    if (user == null) return Unauthorized();
    if (code != "zh" && code != "en") return Reply(false, ErrorCode.InvalidType);
    store.SetLocale(user.Id, code);
    return Reply(true, ErrorCode.NotSet);
});

app.Run();

// ---- helpers ----

User Auth(HttpRequest req)
{
    var header = req.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer ")) return null;
    var token = header.Substring(7).Trim();
    if (token.Length == 0 || !File.Exists(usersFile)) return null;
    var users = JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(usersFile));
    return users.TryGetValue(token, out var user) && user?.Id != null ? user : null;
}

static bool Expired(long expires) => expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds();

// Links point back at the origin the game asked (the engine keeps it as X-Original-Host), else at this server.
static string Origin(HttpRequest req) =>
    req.Headers.TryGetValue("X-Original-Host", out var host) && host.ToString().Length > 0
        ? $"https://{host}" : $"{req.Scheme}://{req.Host}";

static IResult Reply(bool succeed, ErrorCode code, int status = 200, string uri = null, params (string key, object value)[] extra)
{
    var body = new Dictionary<string, object> { ["Succeed"] = succeed, ["ErrorCode"] = (int)code, ["Message"] = succeed && code == ErrorCode.NotSet ? "Succeed" : code.ToString(), ["Uri"] = uri };
    foreach (var (key, value) in extra) body[key] = value;
    return Results.Json(body, Store.Json, statusCode: status);
}

static IResult Unauthorized() => Reply(false, ErrorCode.InvalidAuth, status: 401);

static byte[] ReadEntry(ZipArchiveEntry entry)
{
    using var s = entry.Open();
    using var m = new MemoryStream();
    s.CopyTo(m);
    return m.ToArray();
}

Level Find(string guid) => Levels().FirstOrDefault(l => l.Guid == guid);

// Every readable .layesta under the levels folder; those under contest/ are the contest's.
List<Level> Levels()
{
    var list = new List<Level>();
    foreach (var path in Directory.EnumerateFiles(levelsDir, "*.layesta", SearchOption.AllDirectories))
    {
        var rel = Path.GetRelativePath(levelsDir, path).Replace('\\', '/');
        try
        {
            using var zip = ZipFile.OpenRead(path);
            var info = zip.GetEntry("info.bytes");
            if (info == null) continue;
            using var reader = new BinaryReader(new MemoryStream(ReadEntry(info)));
            var level = new Level
            {
                Guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(rel))).ToString(),
                Path = path,
                Source = rel.StartsWith("contest/") ? "contest" : "all",
                Title = reader.ReadString(),
                Designer = reader.ReadString(),
            };
            level.Charts = new string[reader.ReadInt32()];
            for (var i = 0; i < level.Charts.Length; i++) level.Charts[i] = reader.ReadString();
            reader.ReadInt32(); // width
            reader.ReadInt32(); // height
            level.Artist = reader.BaseStream.Position < reader.BaseStream.Length ? reader.ReadString() : "";
            var written = File.GetLastWriteTime(path);
            var created = File.GetCreationTime(path);
            level.UpdateTime = written.Ticks;
            level.CreateTime = store.Created(level.Guid, (created < written ? created : written).Ticks);
            list.Add(level);
        }
        catch (Exception e) when (e is InvalidDataException or EndOfStreamException or IOException)
        {
            Console.Error.WriteLine($"skipping {rel}: {e.Message}");
        }
    }
    return list;
}

(string path, long version)? LatestBillboard(string platform)
{
    var dir = Path.Combine(billboardDir, platform);
    if (!Directory.Exists(dir)) return null;
    (string path, long version)? best = null;
    foreach (var path in Directory.EnumerateFiles(dir, "*.assetbundle"))
    {
        if (long.TryParse(Path.GetFileNameWithoutExtension(path), out var v) && (best == null || v > best.Value.version))
            best = (path, v);
    }
    return best;
}

enum ErrorCode
{
    NotSet = 0, InvalidAuth = -1, InvalidType = 104, LevelNotFound = 105, RatingNotFound = 107,
    BillboardUpToDate = 108, InvalidDto = 203, InvalidRating = 301,
}

enum ThumbType { None, Up, Down }

class User
{
    public string Id { get; set; }
    public string Username { get; set; }
    public string UserTag { get; set; }
    public string UserTagColor { get; set; } // "#RRGGBB" or "#RRGGBBAA"
}

class Level
{
    public string Guid, Path, Source, Title, Designer, Artist;
    public string[] Charts;
    public long CreateTime, UpdateTime;
}

class RatingRequest
{
    public float Rating { get; set; }
    public string Comment { get; set; }
    public string LevelGuid { get; set; }
}

class RatingRecord
{
    public string RatingGuid { get; set; }
    public string UserId { get; set; }
    public string Username { get; set; }
    public string UserTag { get; set; }
    public string UserTagColor { get; set; }
    public float Rating { get; set; }
    public string Comment { get; set; }
    public long RateTime { get; set; }
    public bool Top { get; set; }
    public Dictionary<string, ThumbType> Thumbs { get; set; } = new();
}

class State
{
    public Dictionary<string, int> Downloads { get; set; } = new();
    public Dictionary<string, List<RatingRecord>> Ratings { get; set; } = new();
    public Dictionary<string, string> Locales { get; set; } = new();
    public Dictionary<string, long> Created { get; set; } = new();
}

// Ratings, thumbs, download counts and locales, saved to the data folder after each change.
class Store
{
    public static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    readonly string file;
    readonly State state;

    public Store(string file)
    {
        this.file = file;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        state = File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), Json) : new State();
    }

    void Save()
    {
        File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(state, Json));
        File.Move(file + ".tmp", file, true);
    }

    public Dictionary<string, object> Dto(Level level, User viewer)
    {
        lock (this)
        {
            var ratings = state.Ratings.GetValueOrDefault(level.Guid) ?? new List<RatingRecord>();
            return new Dictionary<string, object>
            {
                ["Guid"] = level.Guid,
                ["Title"] = level.Title,
                ["Designer"] = level.Designer,
                ["SongArtist"] = level.Artist,
                ["Difficulties"] = string.Join(" / ", level.Charts),
                ["DownloadCount"] = state.Downloads.GetValueOrDefault(level.Guid),
                ["Rating"] = ratings.Count == 0 ? 0f : ratings.Average(r => r.Rating),
                ["CreateTime"] = level.CreateTime,
                ["UpdateTime"] = level.UpdateTime,
                ["Ratings"] = viewer == null ? null : ratings.Select(r => new Dictionary<string, object>
                {
                    ["Username"] = r.Username,
                    ["Rating"] = r.Rating,
                    ["Comment"] = r.Comment,
                    ["RateTime"] = r.RateTime,
                    ["RatingGuid"] = r.RatingGuid,
                    ["ThumbUps"] = r.Thumbs.Values.Count(t => t == ThumbType.Up),
                    ["ThumbDowns"] = r.Thumbs.Values.Count(t => t == ThumbType.Down),
                    ["ThumbType"] = (int)r.Thumbs.GetValueOrDefault(viewer.Id),
                    ["Top"] = r.Top,
                    ["UserTag"] = r.UserTag,
                    ["UserTagColor"] = Color(r.UserTagColor),
                }).ToList(),
            };
        }
    }

    static Dictionary<string, float> Color(string hex)
    {
        hex = (hex ?? "").TrimStart('#');
        float Part(int i) => hex.Length >= i + 2 ? Convert.ToInt32(hex.Substring(i, 2), 16) / 255f : (i == 6 ? 1f : 0f);
        return new Dictionary<string, float> { ["r"] = Part(0), ["g"] = Part(2), ["b"] = Part(4), ["a"] = Part(6) };
    }

    // One rating per user and level: a second one replaces the first's rating and comment, keeping its thumbs.
    public void Rate(string levelGuid, User user, float rating, string comment)
    {
        lock (this)
        {
            if (!state.Ratings.TryGetValue(levelGuid, out var list)) state.Ratings[levelGuid] = list = new List<RatingRecord>();
            var record = list.Find(r => r.UserId == user.Id);
            if (record == null) list.Add(record = new RatingRecord { RatingGuid = Guid.NewGuid().ToString(), UserId = user.Id });
            record.Username = user.Username;
            record.UserTag = user.UserTag;
            record.UserTagColor = user.UserTagColor;
            record.Rating = rating;
            record.Comment = comment;
            record.RateTime = DateTime.Now.Ticks;
            Save();
        }
    }

    // The same thumb again (or None) takes the user's thumb back; the other one replaces it.
    public bool Thumb(string levelGuid, string ratingGuid, User user, ThumbType type)
    {
        lock (this)
        {
            var record = state.Ratings.GetValueOrDefault(levelGuid)?.Find(r => r.RatingGuid == ratingGuid);
            if (record == null) return false;
            if (type == ThumbType.None || record.Thumbs.GetValueOrDefault(user.Id) == type) record.Thumbs.Remove(user.Id);
            else record.Thumbs[user.Id] = type;
            Save();
            return true;
        }
    }

    // A level's creation time is when the server first saw its file, so updating the file keeps it.
    public long Created(string levelGuid, long fileTicks)
    {
        lock (this)
        {
            if (state.Created.TryGetValue(levelGuid, out var ticks)) return ticks;
            state.Created[levelGuid] = fileTicks;
            Save();
            return fileTicks;
        }
    }

    public void CountDownload(string levelGuid)
    {
        lock (this)
        {
            state.Downloads[levelGuid] = state.Downloads.GetValueOrDefault(levelGuid) + 1;
            Save();
        }
    }

    public void SetLocale(string userId, string code)
    {
        lock (this)
        {
            state.Locales[userId] = code;
            Save();
        }
    }
}
