// The game's start (issue 4): log-in, menus, category and level lists, offline mode and help, through the scene builders and the server stand-in.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class GameStartTests : IDisposable
{
    GameServer server = new GameServer();
    readonly string mail = Path.Combine(Path.GetTempPath(), "gamestart-mail-" + Guid.NewGuid());

    public GameStartTests()
    {
        PlayerPrefs.File = Path.Combine(Path.GetTempPath(), "gamestart-prefs-" + Guid.NewGuid() + ".json");
        SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
        DB.SERVER = server.Start(0, "admin@example.com", mail);
    }

    public void Dispose()
    {
        server.Stop();
        UnityPlayer.Reset();
        DB.type = DB.DBType.Server;
        File.Delete(PlayerPrefs.File);
        if (Directory.Exists(mail)) Directory.Delete(mail, true);
    }

    // a new start of the game at InitGame; GameScene only records that it was asked for
    static Login Start(bool online = true)
    {
        UnityPlayer.Reset();
        Scenes.Register();
        UnityPlayer.RegisterScene("GameScene", () => { });
        DB.type = DB.DBType.Server;
        UnityPlayer.LoadLevel("InitGame");
        Until(() => online ? Find<Login>()?.DisplayName != null : Application.loadedLevelName == "OfflineMode" && Find<Login>() != null);
        UnityPlayer.Frames(61);
        return Find<Login>();
    }

    static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 20;) { UnityPlayer.Frame(); Thread.Sleep(2); }
        Assert.True(done());
    }

    static void Run(IEnumerator routine)
    {
        bool done = false;
        Find<GlobalValues>().StartCoroutine(Then(routine, () => done = true));
        Until(() => done);
    }

    static IEnumerator Then(IEnumerator routine, Action after) { yield return routine; after(); }

    static string[] Levels() { return GameObject.Find("Grid").GetComponentsInChildren<UILabel>().Where(l => l.name == "Label").Select(l => l.text).ToArray(); }

    static string[] Stars() { return GameObject.Find("Grid").GetComponentsInChildren<UISprite>().Select(s => s.spriteName).ToArray(); }

    static GameplayStat Play(string level, int stars) { return new GameplayStat(null, "1", level, 1, 0.02f, 50, 0.028f, 35.77f, 60, stars, 30); }

    [Fact]
    public void G1_LogInRegisterSignOutAndAdminButtons()
    {
        var login = Start();
        Assert.Equal(Player.PlayerState.ANONYMOUS, Find<GlobalValues>().player.playerState);
        Assert.Equal("Login / Register", GameObject.Find("LoginButton/Label").GetComponent<UILabel>().text);
        Host.Run("click LoginButton");
        Host.Run("type EmailInput not-an-email");
        Host.Run("click SubmitEmailButton");
        Assert.True(login.invalidEmailLabel.enabled);
        Assert.DoesNotContain(server.State.Players, p => p.Email != null);
        Host.Run("type EmailInput admin@example.com");
        Host.Run("click SubmitEmailButton");
        Until(() => login.msgboxPanel.gameObject.activeSelf);
        Assert.Contains("admin@example.com", login.msgboxBody.text);
        Host.Run("click MsgboxButton");
        Assert.NotNull(GameObject.Find("MainGUI"));

        login = Start();
        Assert.Equal("admin@example.com", login.DisplayName);
        Assert.NotNull(GameObject.Find("AdminButton"));
        Assert.NotNull(GameObject.Find("AdminEditLevelsButton"));
        string admin = Find<GlobalValues>().player.playerid;
        Host.Run("click LoginButton");
        Assert.Null(GameObject.Find("AdminButton"));
        Until(() => server.State.Devices[SystemInfo.deviceUniqueIdentifier] != admin);
        Assert.Equal("", Start().DisplayName);
        Assert.Null(GameObject.Find("AdminButton"));

        server.Stop();
        Host.Run("click LoginButton");
        Host.Run("type EmailInput player@example.com");
        Host.Run("click SubmitEmailButton");
        Until(() => GameObject.Find("MainGUI") != null);
    }

    [Fact]
    public void G2_CategoriesLevelsWithStarsAndALevelChosen()
    {
        Start();
        var gv = Find<GlobalValues>();
        var stat = new LevelStat("0", gv.player.playerid, "1", true, new Hashtable(), new Hashtable(), new Hashtable());
        stat.RegisterScore("101", 2, 0.027f, 1);
        Run(DB.Level.SaveLevelStat(stat, false));
        var own = new GameLevel("1") { name = "My arch" };
        own.CreateDefaultLevel();
        Run(DB.Level.SaveLevelAndModel(own, false, gv.player.playerid, () => { }, e => { }));

        Host.Run("click PlayButton");
        Until(() => Application.loadedLevelName == "MainMenuCategories" && Levels().Length == 2);
        Assert.Equal(new[] { "Cantilever", "Bridge" }, Levels());
        Assert.Equal(new[] { "star-label-2", null }, Stars());
        Assert.Equal("Basics (1/2)", GameObject.Find("CategoryLabel").GetComponent<UILabel>().text);
        Host.Run("click RightButton");
        Until(() => Levels().SequenceEqual(new[] { "L-bracket", "Two loads" }));
        Host.Run("click LeftButton");
        Until(() => Levels().Contains("Cantilever"));
        Host.Run("click LocalLevelButton");
        Until(() => Levels().SequenceEqual(new[] { "My arch" }));
        Host.Run("click LevelButton(Clone)");
        Until(() => Application.loadedLevelName == "GameScene");
        Assert.Equal("My arch", gv.gameLevel.name);
        Assert.Equal(30, gv.gameLevel.Model.Resolution.x);
        Assert.False(gv.globalLevel);
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void G6_OfflineWithBundledLevelsLocalStatsAndQueuedPlays()
    {
        server.Stop();
        Start(online: false);
        Assert.Equal(DB.DBType.OfflineDB, DB.type);
        Assert.Null(GameObject.Find("LoginPanel"));
        Assert.Null(GameObject.Find("EditorButton"));
        UnityPlayer.RegisterScene("GameScene", Scenes.GameScene);
        Host.Run("click PlayButton");
        Until(() => Application.loadedLevelName == "MainMenuCategories" && Levels().Length == 2);
        Assert.Null(GameObject.Find("LocalLevelButton"));
        Host.Run("click LevelButton(Clone)");
        Until(() => Application.loadedLevelName == "GameScene");
        var gv = Find<GlobalValues>();
        Assert.Equal("Cantilever", gv.gameLevel.name);
        Assert.NotNull(gv.gameLevel.Model);

        UnityPlayer.Frames(3);
        Find<GameGUI>().score = (float)(gv.gameLevel.star2Score * 1.001);
        Host.Run("click SubmitButton");
        Until(() => LevelOfflineDB.LoadLevelStatFromPrefs("1").GetNumberOfStars(gv.gameLevel) == 2);

        server = new GameServer();
        server.Start(new Uri(DB.SERVER).Port, "admin@example.com", mail);
        gv = Start().globalValues;
        Until(() => PlayerPrefs.GetString("GameplayStatOfflineDB" + DB.SERVER) == "[]" && server.State.Stats.Count == 1);
        Assert.Equal("101", server.State.Plays.Single()["level"]);
        Assert.Equal(gv.player.playerid, server.State.Plays[0]["playerId"]);
        Assert.Equal((gv.player.playerid, "{\"101\":2}"), (server.State.Stats[0].Player, server.State.Stats[0].Data));
        Host.Run("click PlayButton");
        Until(() => Application.loadedLevelName == "MainMenuCategories" && Levels().Length == 2);
        Assert.Equal(new[] { "star-label-2", null }, Stars());

        server.Stop();
        Host.Run("click LocalLevelButton");
        Host.Run("click BackButton");
        Until(() => Application.loadedLevelName == "OfflineMode" && Find<Login>() != null && gv.player != null);
        UnityPlayer.Frames(3);
        Host.Run("click PlayButton");
        Until(() => Application.loadedLevelName == "MainMenuCategories" && Levels().Length == 2);
    }

    [Fact]
    public void G7_HelpAboutAndTheOlderScreensGoBack()
    {
        Start();
        foreach (var panel in new[] { "Help", "About" })
        {
            Host.Run("click " + panel + "Button");
            Assert.NotNull(GameObject.Find(panel + "Panel"));
            Assert.Null(GameObject.Find("MainGUI"));
            Assert.Null(GameObject.Find("LoginPanel"));
            Host.Run("click " + panel + "BackButton");
            Assert.Null(GameObject.Find(panel + "Panel"));
            Assert.NotNull(GameObject.Find("MainGUI"));
            Assert.NotNull(GameObject.Find("LoginPanel"));
        }
        UnityPlayer.RegisterScene("About", () => new GameObject("About").AddComponent<AboutGUI>().gameGUI = new GUISkin());
        UnityPlayer.RegisterScene("Instructions", () => new GameObject("Instructions").AddComponent<InstructionsGUI>().gameGUI = new GUISkin());
        foreach (var screen in new[] { "About", "Instructions" })
        {
            UnityPlayer.LoadLevel(screen);
            UnityPlayer.Frame();
            Host.Run("gui Main menu");
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }
    }

    [Fact]
    public void LevelsAndLevelStatAreReadAsTheServerSendsThem()
    {
        var gv = Start().globalValues;
        server.State.Stats.Add(new GameServer.Stat { Id = "9", Player = gv.player.playerid, Category = "1", Global = true,
            Data = "{\"101\":3}", Highscore = "{\"101\":0.028}", LevelVersion = "{\"101\":1}" });
        GameLevel[] levels = null;
        LevelStat stat = null;
        Run(DB.Level.LoadLevels(gv, "1", gv.player.playerid, true, LevelDB.LoadLevelType.GlobalLevels, (l, s) => { levels = l; stat = s; }));
        var first = levels[0];
        Assert.Equal(new[] { "101", "102" }, levels.Select(l => l.levelId));
        Assert.Equal("1", first.GetLevelCategoryId());
        Assert.Equal(1, first.levelVersion);
        Assert.Equal(60f, first.maxTime);
        Assert.Equal(35.77, first.estimatedMinCompliance, 6);
        Assert.Equal(GameLevel.SubmissionStatus.APPROVED, first.submissionStatus);
        Assert.Equal(3, stat.GetNumberOfStars(first));
        Assert.Equal(0.028f, stat.GetHighScore(first), 5);
        Assert.Equal(0, stat.GetNumberOfStars(levels[1]));
        first.levelVersion = 2;
        Assert.Equal(0, stat.GetNumberOfStars(first));
        DB.Level.SaveTestLevel(first);
        Assert.Equal("1", DB.Level.LoadTestLevel("1").GetLevelCategoryId());
    }

    [Fact]
    public void AFailedRequestIsNeitherReadAsALevelOrLevelStatNorCached()
    {
        var gv = Start().globalValues;
        server.State.Stats.Add(new GameServer.Stat { Id = "9", Player = gv.player.playerid, Category = "1", Global = true,
            Data = "{\"101\":3}", Highscore = "{\"101\":0.028}", LevelVersion = "{\"101\":1}" });
        GameLevel[] levels = null;
        LevelStat stat = null;
        GameLevel level = null;
        string error = null;
        Action load = () => Run(DB.Level.LoadLevels(gv, "1", gv.player.playerid, true, LevelDB.LoadLevelType.GlobalLevels, (l, s) => { levels = l; stat = s; }));
        load();
        Run(DB.Level.LoadLevelAndModel("1", "101", true, l => level = l, e => { }));
        server.Stop();
        new PlayerPrefsCache("LevelStatCache").Clear();
        load();
        Assert.Null(stat);
        Assert.Equal(2, levels.Length);
        Assert.Equal(3, LevelOfflineDB.LoadLevelStatFromPrefs("1").GetNumberOfStars(levels[0]));

        new PlayerPrefsCache("LevelCache").Clear();
        level = null;
        levels = null;
        Run(DB.Level.LoadLevelAndModel("1", "101", true, l => level = l, e => error = e));
        Assert.NotNull(error);
        Assert.Null(level);
        load();
        Assert.Null(levels);
        server = new GameServer();
        server.Start(new Uri(DB.SERVER).Port, "admin@example.com", mail);
        load();
        Assert.Equal(2, levels.Length);
    }

    [Fact]
    public void StarThresholdsAndTheBestScorePerLevelVersion()
    {
        var level = new GameLevel("1") { estimatedMinCompliance = 40 };
        Assert.True(1 / 40.0 >= level.star3Score);
        Assert.True(1 / 41.9 >= level.star2Score && 1 / 41.9 < level.star3Score);
        Assert.True(1 / 42.1 < level.star2Score && 1 / 42.1 >= level.star1Score);
        Assert.True(0 < level.star1Score);

        var stat = new LevelStat("0", "p", "1", true, new Hashtable(), new Hashtable(), new Hashtable());
        Assert.True(stat.RegisterScore("101", 2, 0.024f, 1));
        Assert.False(stat.RegisterScore("101", 1, 0.02f, 1));
        Assert.Equal(2, stat.GetNumberOfStarsIgnoreLevelVersion("101"));
        Assert.True(stat.RegisterScore("101", 1, 0.02f, 2));
        Assert.Equal(1, stat.GetNumberOfStarsIgnoreLevelVersion("101"));
    }

    [Fact]
    public void PlayerPrefsCacheKeysAndExpiry()
    {
        var cache = new PlayerPrefsCache("TestCache", 1);
        cache.set("levels", "1", null, "True");
        Assert.Equal("levels", cache.get("1", null, "True"));
        Assert.Null(cache.get("1", "7", "True"));
        Assert.Null(cache.get("1", null, "False"));
        cache.Delete("1", null, "True");
        Assert.Null(cache.get("1", null, "True"));
        cache.set("model", "101");
        Thread.Sleep(1100);
        Assert.Null(cache.get("101"));
        Assert.Equal("model", new PlayerPrefsCache("TestCache").get("101"));
        cache.Clear();
        Assert.Null(new PlayerPrefsCache("TestCache").get("101"));
    }

    [Fact]
    public void OfflinePlaysAreSentAsOneBatchOnceAPlayerIsSet()
    {
        var gv = new GameObject("GlobalValues").AddComponent<GlobalValues>();
        DB.type = DB.DBType.OfflineDB;
        Run(DB.GameplayStat.RegisterScore(Play("101", 2), null, gv.OnNetworkError));
        Run(DB.GameplayStat.RegisterScore(Play("102", 3), null, gv.OnNetworkError));
        Assert.Empty(server.State.Plays);
        gv.player = new Player(Player.PlayerState.REGISTERED, "p@example.com", "42");
        Until(() => PlayerPrefs.GetString("GameplayStatOfflineDB" + DB.SERVER) == "[]");
        Assert.Equal(new[] { "101", "102" }, server.State.Plays.Select(p => p["level"]));
        Assert.Equal(new[] { "2", "3" }, server.State.Plays.Select(p => p["stars"]));
        Assert.All(server.State.Plays, p => Assert.Equal("42", p["playerId"]));
    }
}
