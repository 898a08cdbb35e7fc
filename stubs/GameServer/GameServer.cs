// Stand-in for the game's server and for the export-by-email converter (topopt_app_converter): HTTP on 127.0.0.1 with real storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;

public class GameServer
{
  public class Player { public string Id, Email; }
  public class Level { public string Id, Category, Owner, Data, Model, GlobalId; public bool Global; public int Status, SortKey; public long Version; }
  public class Stat { public string Id, Player, Category, Data, Highscore, LevelVersion; public bool Global; }
  public class Store
  {
    public Dictionary<string, string> Devices = new();
    public List<Player> Players = new();
    public List<Level> Levels = new();
    public List<Stat> Stats = new();
    public List<Dictionary<string, string>> Plays = new(), Errors = new();
    public string Categories = "[]";
    public long BundleVersion;
    public int NextId = 1;
  }

  static readonly string[] PlayFields = { "levelCategory", "level", "levelVersion", "score", "compliance", "maxScore", "minCompliance", "avgCompliance", "stars", "time" };
  static readonly JsonSerializerOptions Json = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
  public Store State = new();
  public string AdminEmail, MailFolder, BundlePath, DataPath;
  readonly object gate = new();
  WebApplication app;

  public string Start(int port, string adminEmail, string mailFolder)
  {
    AdminEmail = adminEmail;
    MailFolder = mailFolder ?? Path.Combine(Path.GetTempPath(), "gameserver-mail");
    BundlePath ??= FindBundle();
    if (DataPath != null && File.Exists(DataPath)) State = JsonSerializer.Deserialize<Store>(File.ReadAllText(DataPath), Json);
    else if (BundlePath != null) LoadBundle(JsonNode.Parse(File.ReadAllText(BundlePath)).AsObject());
    var b = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
    b.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
    app = b.Build();
    app.Run(Handle);
    app.StartAsync().Wait();
    return app.Urls.First().TrimEnd('/') + "/";
  }

  public void Stop()
  {
    app?.StopAsync().Wait();
    ((IDisposable)app)?.Dispose();
    app = null;
  }

  public static void Main(string[] args)
  {
    string Arg(string k) { int i = Array.IndexOf(args, k); return i >= 0 && i + 1 < args.Length ? args[i + 1] : null; }
    int.TryParse(Arg("--port") ?? Environment.GetEnvironmentVariable("GAMESERVER_PORT"), out var port);
    var s = new GameServer { BundlePath = Arg("--bundle"), DataPath = Arg("--data") };
    var url = s.Start(port == 0 ? 5099 : port, Arg("--admin"), Arg("--mail"));
    Console.WriteLine($"GameServer on {url} admin={s.AdminEmail} mail={s.MailFolder} bundle={s.BundlePath} data={s.DataPath ?? "(memory)"}");
    s.app.WaitForShutdown();
  }

  static string FindBundle()
  {
    foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
      for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
      {
        var p = Path.Combine(d.FullName, "002_Assets", "src", "Assets", "Resources", "offlinebundle.txt");
        if (File.Exists(p)) return p;
      }
    return null;
  }

  void LoadBundle(JsonObject b)
  {
    State.BundleVersion = (long)b["versionid"];
    State.Categories = b["categories"].ToJsonString(Json);
    foreach (var c in b["categories"].AsArray())
    {
      var cat = (string)c["levelCategoryId"];
      foreach (var kv in b[cat]?.AsObject() ?? new JsonObject())
      {
        var d = JsonNode.Parse((string)kv.Value["data"]);
        State.Levels.Add(new Level { Id = kv.Key, Category = cat, Owner = "", Global = true, Status = (int?)d["submissionStatus"] ?? 3,
          SortKey = (int?)d["sortKey"] ?? 0, Version = (long?)d["levelVersion"] ?? 0, Data = (string)kv.Value["data"], Model = (string)kv.Value["model"] });
      }
    }
    State.NextId = State.Levels.Select(l => int.TryParse(l.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1;
  }

  async Task Handle(HttpContext c)
  {
    var f = new Dictionary<string, string>();
    byte[] file = null;
    if (c.Request.HasFormContentType)
    {
      c.Features.Set<IFormFeature>(new FormFeature(c.Request, new FormOptions { ValueCountLimit = int.MaxValue, ValueLengthLimit = int.MaxValue }));
      var form = await c.Request.ReadFormAsync();
      foreach (var kv in form) f[kv.Key] = kv.Value.ToString();
      if (form.Files["filedata"] is IFormFile ff) { var ms = new MemoryStream(); await ff.CopyToAsync(ms); file = ms.ToArray(); }
    }
    foreach (var q in c.Request.Query) f.TryAdd(q.Key, q.Value.ToString());
    var path = c.Request.Path.Value ?? "/";
    (int code, string text) r;
    lock (gate)
    {
      r = Answer(c.Request.Method, path, f, file);
      if (DataPath != null && c.Request.Method == "POST") File.WriteAllText(DataPath, JsonSerializer.Serialize(State, Json));
    }
    var shown = r.text.Replace('\n', ' ');
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {path} {(f.TryGetValue("action", out var a) ? "action=" + a + " " : "")}-> {r.code} {(shown.Length > 80 ? shown[..80] + "..." : shown)}");
    c.Response.StatusCode = r.code;
    c.Response.ContentType = "text/plain; charset=utf-8";
    await c.Response.WriteAsync(r.text);
  }

  (int, string) Answer(string method, string path, Dictionary<string, string> f, byte[] file)
  {
    string F(string k) => f.TryGetValue(k, out var v) ? v : null;
    if (path.EndsWith("/mailFilesToServer2/handleRequest.php") || path.EndsWith("/mailFilesFor3Dapp/handleRequest.php"))
    {
      file ??= F("filedata") is string fd ? Encoding.UTF8.GetBytes(fd) : null;
      if (F("email") is not string to || !to.Contains('@')) return (400, "error: no email address");
      if (file == null || file.Length == 0) return (400, "error: no file");
      WriteMail(to, F("emailsubject"), F("emailbody"), F("filename") ?? "attachment", file);
      return (200, "ok");
    }
    var player = State.Players.Find(p => p.Id == F("playerId"));
    bool admin = IsAdmin(player);
    var l = State.Levels.Find(x => x.Id == F("id"));
    string cat = F("categoryId"), dev = F("deviceId"), action = F("action");
    switch (path.Substring(path.LastIndexOf('/') + 1))
    {
      case "" when method == "GET":
        return (200, $"GameServer stand-in: {State.Players.Count} players, {State.Levels.Count} levels, {State.Stats.Count} level stats, {State.Plays.Count} plays");
      case "Login":
      {
        if (string.IsNullOrEmpty(dev)) return (400, "no deviceId");
        var p = OfDevice(dev);
        var o = new JsonObject { ["state"] = p.Email == null ? 0 : IsAdmin(p) ? 2 : 1, ["displayName"] = p.Email ?? "", ["playerid"] = p.Id };
        if (long.TryParse(F("versionid"), out var v) && v < State.BundleVersion) o["updatedBundle"] = Bundle();
        return (200, o.ToJsonString(Json));
      }
      case "SignOut":
        if (string.IsNullOrEmpty(dev)) return (400, "no deviceId");
        State.Devices[dev] = NewPlayer().Id;
        return (200, "ok");
      case "Register":
      {
        var email = F("email")?.Trim();
        if (string.IsNullOrEmpty(dev) || email == null || !email.Contains('@')) return (400, "a deviceId and an email address are needed");
        var p = State.Players.Find(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
        if (p == null && (p = OfDevice(dev)).Email != null) p = NewPlayer();
        p.Email ??= email;
        State.Devices[dev] = p.Id;
        WriteMail(email, "TopOpt game registration", "This device is now registered to " + email + ".", null, null);
        return (200, "A confirmation has been sent to " + email + ". This device is now registered to it.");
      }
      case "Level":
        switch (action)
        {
          case "levels":
            var ls = F("adminLevelForApproval") == "1" ? State.Levels.Where(x => !x.Global && x.Status == 1)
              : F("playerId") != null ? State.Levels.Where(x => !x.Global && x.Owner == F("playerId") && x.Category == cat)
              : State.Levels.Where(x => x.Global && x.Category == cat);
            var arr = new JsonArray(ls.Select(x => (JsonNode)LevelJson(x)).ToArray());
            return (200, arr.Count == 0 ? "" : arr.ToJsonString(Json));
          case "level":
            return l == null ? (404, "no level " + F("id")) : (200, LevelJson(l).ToJsonString(Json));
          case "model":
            return l == null ? (404, "no level " + F("id")) : (200, l.Model);
          case "create":
          case "update":
          {
            bool glob = F("global") == "1", create = action == "create";
            if (!IsObject(F("data")) || !IsObject(F("model"))) return (400, "data and model must be JSON objects");
            if (!create && l == null) return (404, "no level " + F("id"));
            if (player == null || glob && !admin || !create && !admin && (l.Global || l.Owner != player.Id)) return (403, "not allowed");
            if (create) State.Levels.Add(l = new Level { Id = NewId(), Owner = player.Id });
            l.Global |= glob;
            l.Category = cat;
            l.Data = F("data");
            l.Model = F("model");
            l.Status = int.TryParse(F("submissionStatus"), out var st) ? st : 0;
            l.SortKey = int.TryParse(F("sortKey"), out var sk) ? sk : 0;
            l.Version++;
            if (l.Global) State.BundleVersion++;
            return (200, LevelJson(l).ToJsonString(Json));
          }
          case "delete":
            if (l == null) return (404, "no level " + F("id"));
            if (!admin && (player == null || l.Global || l.Owner != player.Id)) return (403, "not allowed");
            State.Levels.Remove(l);
            if (l.Global) State.BundleVersion++;
            return (200, "ok");
        }
        return (400, "unknown action");
      case "LevelAdminApproval":
      {
        if (!admin) return (403, "admin only");
        if (l == null) return (404, "no level " + F("id"));
        if (action != "1" && action != "0" || F("data") != null && !IsObject(F("data")) || F("model") != null && !IsObject(F("model"))) return (400, "bad request");
        l.Data = F("data") ?? l.Data;
        l.Model = F("model") ?? l.Model;
        l.Status = action == "1" ? 3 : 2;
        if (action == "0") return (200, "ok");
        var g = l.Global ? l : State.Levels.Find(x => x.Id == l.GlobalId);
        if (g == null) State.Levels.Add(g = new Level { Id = NewId(), Owner = l.Owner, Global = true });
        l.GlobalId = g.Id;
        g.Category = l.Category; g.Data = l.Data; g.Model = l.Model; g.Status = 3; g.SortKey = l.SortKey; g.Version++;
        State.BundleVersion++;
        return (200, "ok");
      }
      case "LevelStat":
      {
        bool glob = F("global") == "1";
        var s = State.Stats.Find(x => x.Player == F("playerId") && x.Category == cat && x.Global == glob);
        if (action == "save")
        {
          if (!IsObject(F("data")) || !IsObject(F("highscore")) || F("levelVersion") != null && !IsObject(F("levelVersion"))) return (400, "data and highscore must be JSON objects");
          if (s == null) State.Stats.Add(s = new Stat { Id = NewId(), Player = F("playerId"), Category = cat, Global = glob });
          s.Data = F("data");
          s.Highscore = F("highscore");
          s.LevelVersion = F("levelVersion") ?? "{}";
        }
        else if (action != "load") return (400, "unknown action");
        return (200, new JsonObject { ["id"] = s?.Id ?? "0", ["data"] = s?.Data ?? "{}", ["highscore"] = s?.Highscore ?? "{}", ["levelVersion"] = s?.LevelVersion ?? "{}" }.ToJsonString(Json));
      }
      case "GameplayStatServlet":
        if (F("level") == null) return (400, "no level");
        State.Plays.Add(PlayFields.Append("playerId").ToDictionary(k => k, F));
        return (200, "ok");
      case "GameplayStatsServlet":
        if (!int.TryParse(F("count"), out var n) || n < 0 || Enumerable.Range(0, n).Any(i => F("level" + i) == null)) return (400, "bad count or missing plays");
        for (int i = 0; i < n; i++)
        {
          var d = PlayFields.ToDictionary(k => k, k => F(k + i));
          d["playerId"] = F("playerId");
          State.Plays.Add(d);
        }
        return (200, "ok");
      case "ClientError":
        State.Errors.Add(new[] { "error", "stackTrace", "type", "version", "playerId", "deviceId" }.ToDictionary(k => k, F));
        return (200, "ok");
    }
    return (404, "unknown endpoint " + path);
  }

  Player NewPlayer()
  {
    var p = new Player { Id = NewId() };
    State.Players.Add(p);
    return p;
  }

  Player OfDevice(string dev)
  {
    var p = State.Devices.TryGetValue(dev, out var id) ? State.Players.Find(x => x.Id == id) : null;
    if (p == null) State.Devices[dev] = (p = NewPlayer()).Id;
    return p;
  }

  bool IsAdmin(Player p) => p?.Email != null && string.Equals(p.Email, AdminEmail, StringComparison.OrdinalIgnoreCase);

  string NewId() => (State.NextId++).ToString();

  static bool IsObject(string s)
  {
    try { return JsonNode.Parse(s ?? "") is JsonObject; } catch (JsonException) { return false; }
  }

  JsonObject LevelJson(Level l)
  {
    var o = JsonNode.Parse(l.Data).AsObject();
    o["levelId"] = l.Id;
    o["levelCategory"] = l.Category;
    o["levelVersion"] = l.Version;
    o["submissionStatus"] = l.Status;
    o["sortKey"] = l.SortKey;
    return o;
  }

  string Bundle()
  {
    var b = new JsonObject { ["versionid"] = State.BundleVersion, ["categories"] = JsonNode.Parse(State.Categories) };
    foreach (var c in b["categories"].AsArray())
      b[(string)c["levelCategoryId"]] = new JsonObject(State.Levels.Where(x => x.Global && x.Category == (string)c["levelCategoryId"])
        .Select(x => KeyValuePair.Create(x.Id, (JsonNode)new JsonObject { ["data"] = LevelJson(x).ToJsonString(Json), ["model"] = x.Model })));
    return b.ToJsonString(Json);
  }

  void WriteMail(string to, string subject, string body, string filename, byte[] file)
  {
    Directory.CreateDirectory(MailFolder);
    int n = 1;
    while (File.Exists(Path.Combine(MailFolder, $"mail-{n:D4}.txt"))) n++;
    var name = Path.Combine(MailFolder, $"mail-{n:D4}");
    var attachment = $"mail-{n:D4}-{Path.GetFileName(filename)}";
    if (file != null) File.WriteAllBytes(Path.Combine(MailFolder, attachment), file);
    File.WriteAllText(name + ".txt", $"To: {to}\nSubject: {subject}\n{(file == null ? "" : "Attachment: " + attachment + "\n")}\n{body}\n");
  }
}
