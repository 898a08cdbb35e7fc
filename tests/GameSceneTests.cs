using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The base of the play and editor tests: the server stand-in, a temporary PlayerPrefs file and a fresh Player per test.
public abstract class GameSceneTestBase : IDisposable
{
    protected readonly GameServer server = new GameServer();
    readonly string mail = Path.Combine(Path.GetTempPath(), "gamescene-mail-" + Guid.NewGuid());

    protected GameSceneTestBase()
    {
        PlayerPrefs.File = Path.Combine(Path.GetTempPath(), "gamescene-prefs-" + Guid.NewGuid() + ".json");
        SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
        UnityPlayer.Reset();
        Scenes.Register();
        DB.type = DB.DBType.Server;
        DB.SERVER = server.Start(0, "admin@example.com", mail);
    }

    public void Dispose()
    {
        UnityPlayer.Reset();
        server.Stop();
        File.Delete(PlayerPrefs.File);
        if (Directory.Exists(mail)) Directory.Delete(mail, true);
    }

    // InitGame until the main menu has logged this device in, as the player with this email if one is given
    protected GlobalValues Start(string email = null)
    {
        if (email != null) server.State.Devices[SystemInfo.deviceUniqueIdentifier] = Player(email).Id;
        UnityPlayer.LoadLevel("InitGame");
        Until(() => Find<MainMenuGUI>() != null && Find<GlobalValues>().player != null);
        UnityPlayer.Frames(61);
        return Find<GlobalValues>();
    }

    protected GameServer.Player Player(string email)
    {
        var p = new GameServer.Player { Id = "p" + server.State.Players.Count, Email = email };
        server.State.Players.Add(p);
        return p;
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    protected static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 60;) { UnityPlayer.Frame(); Thread.Sleep(2); }
        Assert.True(done());
    }

    protected static void Do(params string[] commands) { foreach (var c in commands) Host.Run(c); }

    // click the button once it is there and wait until it has loaded this scene
    protected static void Open(string scene, string button)
    {
        Until(() => GameObject.Find(button) != null);
        var marker = new GameObject("marker");
        Do("click " + button);
        Until(() => marker == null && Application.loadedLevelName == scene);
        UnityPlayer.Frames(3);
    }

    // a mouse stroke through the centres of these cells or grid points (x, y, x, y, ...) of the canvas
    protected static void Stroke(float offset, params int[] xy)
    {
        for (int i = 0; i < xy.Length; i += 2)
        {
            var p = Camera.main.WorldToScreenPoint(new Vector3(xy[i] + offset, xy[i + 1] + offset, 0));
            Do(FormattableString.Invariant($"mouse {p.x} {p.y} {(i == 0 ? "down" : "drag")}"));
        }
        Do("mouse 0 0 up");
    }

    protected static string Text(string label) { return GameObject.Find(label).GetComponent<UILabel>().text; }
}

// The game (issue 5): a level played in GameScene, scored, stored and left through the scoreboard.
public class GameSceneTests : GameSceneTestBase
{
    GameGUI gui;
    GameController game;
    TopologyOptimizationGameResult last;

    void Play()
    {
        Open("MainMenuCategories", "PlayButton");
        Open("GameScene", "LevelButton(Clone)");
        Attach();
    }

    void Attach()
    {
        gui = Find<GameGUI>();
        game = Find<GameController>();
        game.GameResultUpdates += r => last = r;
        Settle();
    }

    // until the result for the design as painted now has come
    void Settle()
    {
        var design = game.Level.Model.PassiveElements.ToElementDensities();
        for (var clock = Stopwatch.StartNew(); !(last != null && last.requestData.elementDensities.SequenceEqual(design)) && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(15)) UnityPlayer.Frame();
        Assert.Equal(design, last.requestData.elementDensities);
    }

    static void Paint(params int[] cells) { Stroke(0.5f, cells); }

    [Fact]
    public void G3_PaintAKnownDesignSubmitAndTheStarsAndLevelStatAreStored()
    {
        var gv = Start();
        Play();
        Assert.Equal("Cantilever", Text("LevelNameLabel"));
        Assert.Equal("max 50%", Text("MaxMaterialLabel"));
        Do("click BrushSquare2Button");
        Paint(1, 18, 29, 10);
        Paint(1, 2, 29, 10);
        Paint(1, 1, 1, 19);
        Settle();
        Assert.Equal("40%", Text("MaterialLabel"));
        float compliance = gui.Compliance;
        Assert.InRange(compliance, 60, 70);
        Assert.Equal(1 / compliance, gui.score, 6);
        Assert.Equal(gui.score.ToString(GameGUI.ScoreFormat), Text("ScoreLabel"));
        Do("click RemoveMaterialButton");
        Paint(1, 1, 1, 19);
        Settle();
        Assert.Equal(0, gui.score);
        Do("click AddMaterialButton");
        Paint(1, 1, 1, 19);
        Settle();
        Assert.Equal(compliance, gui.Compliance);
        Do("click ThinningButton");
        Assert.Null(GameObject.Find("BrushPanel"));
        Paint(2, 10);
        Settle();
        Assert.NotEqual(compliance, gui.Compliance);
        Do("click ThickeningButton");
        Paint(2, 10);
        Settle();
        Assert.Equal(compliance, gui.Compliance);
        Assert.InRange(int.Parse(Text("TimerLabel")), 1, 59);

        Do("click SubmitButton");
        UnityPlayer.Frames(150);
        Assert.Equal(new[] { "star", "star-empty", "star-empty" }, new[] { "Star1", "Star2", "Star3" }.Select(s => GameObject.Find(s).GetComponent<UISprite>().spriteName));
        Assert.Equal(gui.score.ToString("#,##0.000000"), Text("FinalScoreLabel"));
        Assert.Equal("New highscore !!!", Text("HighscoreTxt"));
        Until(() => server.State.Stats.Count == 1 && server.State.Plays.Count == 1);
        var stat = server.State.Stats[0];
        Assert.Equal((gv.player.playerid, "1", true, "{\"101\":1}"), (stat.Player, stat.Category, stat.Global, stat.Data));
        Assert.Equal(gui.score, (double)((Hashtable)MiniJSON.jsonDecode(stat.Highscore))["101"], 6);
        Assert.Equal(("101", "1"), (server.State.Plays[0]["level"], server.State.Plays[0]["stars"]));

        float best = gui.score;
        Open("GameScene", "ReplayButton");
        Assert.Equal("Your best: " + best.ToString(GameGUI.ScoreFormat), Text("HighscoreLabel"));
        Do("click SubmitButton");
        Open("GameScene", "ContinueButton");
        Assert.Equal("Bridge", Text("LevelNameLabel"));
        Do("click SubmitButton");
        Open("MainMenuCategories", "MenuButton");
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void TheScoreIsZeroOverTheMaterialLimit()
    {
        Start();
        Play();
        Do("click BrushRound3Button");
        Paint(4, 10, 26, 10);
        Paint(4, 4, 26, 4);
        Settle();
        Assert.Equal("74%", Text("MaterialLabel"));
        Assert.Equal(Color.red, GameObject.Find("MaterialLabel").GetComponent<UILabel>().color);
        Assert.InRange(gui.Compliance, 1, 1e5f);
        Assert.Equal(0, gui.score);
    }

    [Fact]
    public void EachBrushButtonPaintsItsShapeAndTheClockMoves()
    {
        Start();
        Play();
        var cells = game.Level.Model.PassiveElements;
        Do("click BrushSquare3Button");
        Paint(8, 10);
        Do("click BrushRound3Button");
        Paint(20, 10);
        Assert.Equal(PassiveElementType.PassiveMaterial, cells.GetElement(new Vec2i(10, 12)));
        Assert.Equal(PassiveElementType.PassiveMaterial, cells.GetElement(new Vec2i(24, 10)));
        Assert.Equal(PassiveElementType.None, cells.GetElement(new Vec2i(24, 14)));

        var clock = Find<CountDownClock>();
        clock.SetWindowsCoords(new Vector2(100, 50));
        Assert.Equal(new Vector2(100, 50), clock.GetWindowsCoords());
    }

    [Fact]
    public void StarsAtEachThreshold()
    {
        Start();
        Play();
        var level = game.Level;
        foreach (var (score, stars) in new[] { (level.star3Score * 1.001, 3), (level.star3Score * 0.999, 2), (level.star2Score * 1.001, 2),
            (level.star2Score * 0.999, 1), (level.star1Score * 1.001, 1), (level.star1Score * 0.999, 0) })
        {
            gui.score = (float)score;
            Do("click SubmitButton");
            UnityPlayer.Frames(150);
            Assert.Equal(stars, new[] { "Star1", "Star2", "Star3" }.Count(s => GameObject.Find(s).GetComponent<UISprite>().spriteName == "star"));
            Open("GameScene", "ReplayButton");
            Attach();
        }
        Until(() => server.State.Plays.Count == 6);
        Assert.Equal(new[] { "3", "2", "2", "1", "1", "0" }, server.State.Plays.Select(p => p["stars"]));
    }

    [Fact]
    public void ATestLevelGoesBackToTheEditorAndStoresNothing()
    {
        var gv = Start();
        var level = new GameLevel("1");
        level.CreateDefaultLevel();
        gv.gameLevel = level;
        foreach (var back in new[] { "SubmitButton", "ReplayButton" })
        {
            level.maxTime = 2;
            DB.Level.SaveTestLevel(level);
            gv.testLevel = true;
            UnityPlayer.LoadLevel("GameScene");
            UnityPlayer.Frames(3);
            Assert.True(Find<GameController>().IsTestLevel);
            Assert.Equal("Back", Text("SubmitButton/Label"));
            if (back == "ReplayButton")
            {
                UnityPlayer.Frames(150);
                Assert.Null(GameObject.Find("SubmitButton"));
                Assert.Null(GameObject.Find("MenuButton"));
                Assert.Null(GameObject.Find("ContinueButton"));
                Assert.Equal("Back", Text("ReplayButton/Label"));
            }
            Open("Editor", back);
            Assert.Same(level, Find<GameEditorController>().GetGameLevel());
        }
        UnityPlayer.Frames(60);
        Assert.Empty(server.State.Stats);
        Assert.Empty(server.State.Plays);
        Assert.Empty(UnityPlayer.Errors);
    }
}
