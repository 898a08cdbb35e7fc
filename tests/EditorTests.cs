using System.Linq;
using UnityEngine;
using Xunit;

// The level editor (issue 6): a level made, saved, tested, shared and deleted; admin approval and global edit; the editing rules.
public class EditorTests : GameSceneTestBase
{
    static GameLevel Level { get { return Find<GameEditorController>().GetGameLevel(); } }

    static void Cells(params int[] xy) { Stroke(0.5f, xy); }

    static void Nodes(params int[] xy) { Stroke(0, xy); }

    [Fact]
    public void G4_MakeANewLevelSaveTestShareAndDelete()
    {
        Start();
        Open("EditorMenu", "EditorButton");
        Open("EditorLevelsMenu", "CategoryButton(Clone)");
        Open("Editor", "LevelButton(Clone)");
        Assert.NotNull(GameObject.Find("ConfigPanel"));
        Do("type LevelNameInput Arch", "type TimeSlider 0.2", "type VolumeSlider 0.4", "type WidthSlider 0.5", "type HeightSlider 0",
            "type SortKeySlider 0.3", "type CategoryList Challenges", "click InitialMaterialCheckbox", "click DomainButton");
        var model = Level.Model;
        Assert.Equal(("Arch", 60f, 0.4, 30, "2", true), (Level.name, Level.maxTime, System.Math.Round(Level.volumeFractionOfVisibleDomain, 3), Level.sortKey, Level.GetLevelCategoryId(), Level.initialMaterialFilled));
        Assert.Equal(new Vec2i(40, 20), model.Resolution);
        Cells(16, 1, 17, 1, 18, 1, 19, 1, 20, 1, 21, 1, 22, 1, 23, 1);
        Do("click BrushSmallButton", "click AddDomainButton");
        Cells(19, 0, 20, 0);
        Assert.Equal(28, model.PassiveElements.CountPassiveVoidElements());
        Do("click LoadsSupportsButton");
        Nodes(40, 10, 40, 11, 40, 12);
        Do("click RotateButton");
        Nodes(40, 12, 40, 16);
        Do("click LoadButton");
        Nodes(20, 20, 20, 19);
        Do("click FixedSupportButton");
        Nodes(0, 10);
        Do("click SlidingSupportButton");
        Nodes(40, 0);
        Do("click DistributeButton");
        Nodes(40, 0, 35, 0, 30, 0);
        Nodes(20, 19, 24, 19, 27, 19);
        Do("click LoadCaseButton");
        Nodes(20, 19);
        Do("click DeleteComponentButton");
        Nodes(0, 10);
        var load = model.Loads[0];
        var added = model.Loads[1];
        Assert.Equal((new Vec2i(40, 12), 270f), (load.Position, load.Rotation));
        Assert.Equal((new Vec2i(20, 19), new Vec2i(7, 0), 1), (added.Position, added.DistributeSize, added.LoadId));
        Assert.Equal(new[] { "0,0 True", "0,20 True", "40,0 False -10,0" }, model.Supports.Select(c => c.Position.x + "," + c.Position.y + " " + c.FixedSupport + (c.IsDistributed ? " " + c.DistributeSize.x + "," + c.DistributeSize.y : "")));
        Open("EditorLevelsMenu", "SaveAndExitButton");
        var saved = server.State.Levels.Single(l => !l.Global);
        var data = GameLevel.ToLevel(saved.Data, null);
        Assert.Equal(("2", 0, 1L, "Arch", 30), (saved.Category, saved.Status, saved.Version, data.name, saved.SortKey));
        Assert.InRange(data.estimatedMinCompliance, 1, 1000);
        Assert.Equal(model.ToJSONString(), saved.Model);

        Open("Editor", "LevelButton(Clone)");
        Assert.Equal("Arch", Level.name);
        Do("click MoveButton");
        Nodes(40, 12, 40, 8);
        Open("EditorLevelsMenu", "SaveAndExitButton");
        Assert.Equal(2L, server.State.Levels.Single(l => !l.Global).Version);
        Assert.Contains("\"positionY\":8", saved.Model);

        Open("Editor", "LevelButton(Clone)");
        Open("GameScene", "TestLevelButton");
        Assert.True(Find<GameController>().IsTestLevel);
        Assert.Equal("Arch", Text("LevelNameLabel"));
        Open("Editor", "SubmitButton");
        Assert.Equal("Arch", Level.name);
        Do("click ConfigButton");
        Open("EditorLevelsMenu", "ShareButton");
        Assert.Equal((int)GameLevel.SubmissionStatus.SUBMITTED, saved.Status);
        Assert.Equal(new Vec2i(40, 20), TopOptModel.ToModel(saved.Model).Resolution);

        Open("Editor", "LevelButton(Clone)");
        Do("click ConfigButton", "click DeleteLevelButton");
        Assert.Equal("Click to confirm", Text("DeleteLevelButton/Label"));
        Open("EditorLevelsMenu", "DeleteLevelButton");
        Assert.DoesNotContain(server.State.Levels, l => !l.Global);
        Until(() => GameObject.Find("Label")?.GetComponent<UILabel>().text == "Create new level ...");
        Assert.Empty(UnityPlayer.Errors);
    }

    [Fact]
    public void G5_AdminApprovesAndRejectsSubmittedLevelsAndEditsAGlobalLevel()
    {
        var owner = Player("player@example.com");
        foreach (var name in new[] { "Tower", "Crane" })
        {
            var level = new GameLevel("1") { name = name, submissionStatus = GameLevel.SubmissionStatus.SUBMITTED };
            level.CreateDefaultLevel();
            server.State.Levels.Add(new GameServer.Level { Id = name, Category = "1", Owner = owner.Id, Status = 1, SortKey = 50, Data = level.ToJSONString(), Model = level.Model.ToJSONString() });
        }
        Start("admin@example.com");
        Open("EditorLevelsMenu", "AdminButton");
        Open("Editor", "LevelButton(Clone)");
        Assert.Equal("Crane", Level.name);
        Assert.DoesNotContain("Crane", PlayerPrefs.GetString("LevelCache"));
        Assert.Null(GameObject.Find("SaveAndExitButton"));
        Open("EditorLevelsMenu", "AdminApproveButton");
        var crane = server.State.Levels.Single(l => l.Id == "Crane");
        var global = server.State.Levels.Single(l => l.Id == crane.GlobalId);
        Assert.Equal((3, true, "1", 3), (crane.Status, global.Global, global.Category, global.Status));
        Assert.Equal("Crane", GameLevel.ToLevel(global.Data, null).name);
        Open("Editor", "LevelButton(Clone)");
        Assert.Equal("Tower", Level.name);
        Open("EditorLevelsMenu", "AdminRejectButton");
        Assert.Equal(2, server.State.Levels.Single(l => l.Id == "Tower").Status);

        Open("MainMenu", "BackButton");
        Open("EditorMenu", "AdminEditLevelsButton");
        Open("EditorLevelsMenu", "CategoryButton(Clone)");
        Open("Editor", "LevelButton(Clone)");
        Assert.Equal("Cantilever", Level.name);
        Do("click ConfigButton", "type LevelNameInput Long cantilever");
        Open("EditorLevelsMenu", "SaveAndExitButton");
        var cantilever = server.State.Levels.Single(l => l.Id == "101");
        Assert.Equal((true, 2L, "Long cantilever"), (cantilever.Global, cantilever.Version, GameLevel.ToLevel(cantilever.Data, null).name));
        Assert.Empty(UnityPlayer.Errors);
    }

    // saves and goes back to the level list; true if the minimum compliance was estimated on the way
    static bool SaveEstimated()
    {
        var title = Find<GameEditorController>().messageBoxTitle;
        var marker = new GameObject("marker");
        bool estimated = false;
        Do("click SaveAndExitButton");
        Until(() => (estimated |= title != null && title.text == "Estimating minimum compliance") | marker == null && Application.loadedLevelName == "EditorLevelsMenu");
        return estimated;
    }

    [Fact]
    public void TheLevelHashDecidesWhetherTheEstimateRunsAgain()
    {
        Start();
        Open("EditorMenu", "EditorButton");
        Open("EditorLevelsMenu", "CategoryButton(Clone)");
        Open("Editor", "LevelButton(Clone)");
        Assert.True(SaveEstimated());
        Open("Editor", "LevelButton(Clone)");
        Assert.False(SaveEstimated());
        Open("Editor", "LevelButton(Clone)");
        Nodes(30, 10, 30, 14);
        Assert.True(SaveEstimated());
        Assert.Equal(3L, server.State.Levels.Single(l => !l.Global).Version);
    }

    // the Editor on the default level: fixed supports at (0,0) and (0,20), a load at (30,10); the move tool is on
    TopOptModel EditDefaultLevel()
    {
        var gv = Start();
        gv.gameLevel = new GameLevel("1");
        gv.gameLevel.CreateDefaultLevel();
        UnityPlayer.LoadLevel("Editor");
        UnityPlayer.Frames(3);
        return Level.Model;
    }

    [Fact]
    public void AnOpenedLevelKeepsItsDomainSizeAndARedrawFreesTheOldTexture()
    {
        var gv = Start();
        gv.gameLevel = new GameLevel("1");
        gv.gameLevel.CreateDefaultLevel();
        UnityPlayer.LoadLevel("Editor");
        var config = Find<LevelEditorConfigGUI>();
        config.domainWidthSlider.value = config.domainHeightSlider.value = 1;
        UnityPlayer.Frames(3);
        Do("click ConfigButton", "click DomainButton");
        Assert.Equal(new Vec2i(30, 20), Level.Model.Resolution);

        var updater = Find<TextureUpdater>();
        var old = updater.texture;
        Find<GameEditorController>().UpdateTexture();
        UnityPlayer.Frame();
        Assert.True(old == null);
        Assert.False(updater.texture == null);
    }

    [Fact]
    public void AFailedSaveGoesOfflineAndNotBackToTheList()
    {
        EditDefaultLevel();
        server.Stop();
        Do("click SaveAndExitButton");
        Until(() => Application.loadedLevelName == "OfflineMode");
    }

    [Fact]
    public void MovingAComponentStaysInsideTheDomain()
    {
        var model = EditDefaultLevel();
        Nodes(30, 10, 33, 14, 36, 24);
        Assert.Equal(new Vec2i(30, 20), model.Loads[0].Position);
        Do("click DistributeButton");
        Nodes(0, 0, 0, 5);
        Do("click MoveButton");
        Nodes(0, 0, 0, 10, 0, 40);
        var support = model.Supports[0];
        Assert.Equal((new Vec2i(0, 15), new Vec2i(0, 5)), (support.Position, support.DistributeSize));
        Nodes(0, 15, -9, -9);
        Assert.Equal(new Vec2i(0, 0), support.Position);
    }

    [Fact]
    public void ADistributedLoadSpansOneAxisOnly()
    {
        var model = EditDefaultLevel();
        Do("click DistributeButton");
        Nodes(30, 10, 27, 6, 25, 4);
        Assert.Equal(new Vec2i(0, -6), model.Loads[0].DistributeSize);
        Nodes(30, 4, 20, 5);
        Assert.Equal(new Vec2i(-10, 0), model.Loads[0].DistributeSize);
        Assert.Equal(11, model.GetLoads().Count);
    }

    [Fact]
    public void TheLoadCaseCounterWraps()
    {
        var model = EditDefaultLevel();
        Do("click LoadCaseButton");
        var ids = Enumerable.Range(0, 4).Select(i => { Nodes(30, 10); return model.Loads[0].LoadId; });
        Assert.Equal(new[] { 1, 2, 0, 1 }, ids.ToArray());
        Nodes(0, 0);
        Assert.Equal(1, model.Loads[0].LoadId);
    }
}
