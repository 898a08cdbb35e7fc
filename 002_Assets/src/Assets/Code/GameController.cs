using UnityEngine;
using System;
using System.Collections;

public class GameController : MonoBehaviour {
	public event Action<TopologyOptimizationGameResult> GameResultUpdates = delegate {};
	public event Action<GameController> OnOutOfTime = delegate {};

	private GameLevel level;
	private GlobalValues globalValues;
	private PainterCanvas painterCanvas;
	private CountDownClock countDownClock;
	private GameGUI gameGUI;
	private ThreadRunner<TopologyOptimizationGameData, TopologyOptimizationGameResult> runner;
	private long requestId;
	private bool gameOver;
	private float material;

	public GameLevel Level {
		get { return level; }
	}

	public bool IsTestLevel {
		get { return globalValues.testLevel; }
	}

	// fraction of the design domain (not passive void) filled with material
	public float Material {
		get { return material; }
	}

	void Awake () {
		globalValues = FindObjectOfType(typeof(GlobalValues)) as GlobalValues;
		if (globalValues == null) {
			globalValues = gameObject.AddComponent<GlobalValues>();
			globalValues.CreateDebugLevel();
		}
		if (IsTestLevel) {
			// the test level is stored without its model: play a copy of the editor's model
			level = DB.Level.LoadTestLevel(globalValues.selectedLevelCategory);
			level.Model = TopOptModel.ToModel(globalValues.gameLevel.Model.ToJSONString());
		} else {
			level = globalValues.gameLevel;
			level.ClearSolution();
		}
		level.ComputeVolumeFractionOfVisibleDomain();
		if (level.initialMaterialFilled) {
			PassiveElements elements = level.Model.PassiveElements;
			for (int i = 0; i < elements.Width; i++) {
				for (int j = 0; j < elements.Height; j++) {
					Vec2i pos = new Vec2i(i, j);
					if (elements.GetElement(pos) == PassiveElementType.None) {
						elements.SetElement(pos, PassiveElementType.PassiveMaterial);
					}
				}
			}
		}
		countDownClock = FindObjectOfType(typeof(CountDownClock)) as CountDownClock;
		gameGUI = FindObjectOfType(typeof(GameGUI)) as GameGUI;
		painterCanvas = FindObjectOfType(typeof(PainterCanvas)) as PainterCanvas;
	}

	void Start () {
		TopOptModel model = level.Model;
		Vec2i size = model.OptResolution;
		painterCanvas.transform.localScale = new Vector3(size.x, size.y, 1);
		painterCanvas.transform.position = new Vector3(size.x / 2f, size.y / 2f, 0);
		painterCanvas.UpdateTextureDimensions(size.x, size.y, model, level.initialMaterialFilled);
		(FindObjectOfType(typeof(CameraTracker)) as CameraTracker).TopOptModel = model;

		runner = new ThreadRunner<TopologyOptimizationGameData, TopologyOptimizationGameResult>(false);
		var evaluator = new TopologyOptimization_DSimple(runner.SendRMessage, runner.RecieveSMessage, Debug.Log, Debug.LogError);
		evaluator.Init(model.GetConfig(), model.GetLoads().ToArray(), model.GetSupports().ToArray(), model.MaxNumberOfLoadCases, model.PassiveElements);
		runner.SetObject(evaluator.EvaluateObjective, evaluator.Destroy);

		countDownClock.timeUpListeners += OutOfTime;
		countDownClock.StartTimer(level.maxTime);
		UpdateTexture();
	}

	void Update () {
		TopologyOptimizationGameResult result = runner.RecieveRMessage();
		if (result != null && !gameOver) {
			GameResultUpdates(result);
		}
	}

	void OnDestroy () {
		if (runner != null) {
			runner.SoftDestroy();
		}
	}

	// the painted design changed: update the material and evaluate it
	public void UpdateTexture () {
		PassiveElements elements = level.Model.PassiveElements;
		float[] densities = elements.ToElementDensities();
		int designElements = densities.Length - elements.CountPassiveVoidElements();
		material = designElements == 0 ? 0 : densities.Sum() / designElements;
		runner.SendSMessage(new TopologyOptimizationGameData(densities, ++requestId, countDownClock.TimeUsed, material));
	}

	public void OutOfTime () {
		if (gameOver) {
			return;
		}
		gameOver = true;
		countDownClock.Running = false;
		OnOutOfTime(this);

		float score = gameGUI.score;
		int stars = score >= level.star3Score ? 3 : score >= level.star2Score ? 2 : score >= level.star1Score ? 1 : 0;
		LevelStat levelStat = globalValues.levelStat;
		float highscore = levelStat == null ? 0 : levelStat.GetHighScore(level);
		if (!IsTestLevel) {
			StoreScore(stars, score);
		}
		(FindObjectOfType(typeof(ScoreboardGUI)) as ScoreboardGUI).Show(stars, score, highscore);
	}

	private void StoreScore (int stars, float score) {
		Player player = globalValues.player;
		string playerId = player == null ? string.Empty : player.playerid;
		string category = globalValues.selectedLevelCategory;
		if (globalValues.levelStat == null) {
			globalValues.levelStat = new LevelStat("0", playerId, category, globalValues.globalLevel, new Hashtable(), new Hashtable(), new Hashtable());
		}
		if (globalValues.levelStat.RegisterScore(level.levelId, stars, score, level.levelVersion)) {
			globalValues.StartCoroutine(DB.Level.SaveLevelStat(globalValues.levelStat, DB.type == DB.DBType.OfflineDB));
		}
		float time = countDownClock.TimeUsed;
		var stat = new GameplayStat(playerId, category, level.levelId, (int)level.levelVersion, score, gameGUI.Compliance,
			(float)level.star3Score, gameGUI.MinCompliance, gameGUI.ComputeAvgCompliance(time), stars, time);
		globalValues.StartCoroutine(DB.GameplayStat.RegisterScore(stat, player, globalValues.OnNetworkError));
	}

	public void BackToEditor () {
		Application.LoadLevel("Editor");
	}
}
