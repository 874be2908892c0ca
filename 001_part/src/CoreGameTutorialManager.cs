using UnityEngine;

/// <summary>
/// Runs the first battle a new player sees: when RunDemoGame is set, the battle is set up from
/// the preset demo stage and CoreGameTutorialPanel2 guides the player through it.
/// </summary>
public class CoreGameTutorialManager : SolvaraMonoSingleton<CoreGameTutorialManager>
{
	/// <summary>
	/// Set by the start screen before CoreGameScene loads; cleared when that scene closes.
	/// </summary>
	public static bool RunDemoGame = false;

	private static readonly string DEMO_STAGE_PATH = "presetStages/DemoStage";

	/// <summary>
	/// The setup is in place before any Start runs, so CoreGameManager builds the demo battle.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (!RunDemoGame)
			return;

		PresetStageSO demoStage = Resources.Load<PresetStageSO>(DEMO_STAGE_PATH);
		CoreGameSetup setup = new CoreGameSetup();
		setup.GameMode = GameModeEnum.Story;
		setup.WorldType = WorldTypeEnum.Story;
		setup.StageData = demoStage.StageData;
		setup.StageId = demoStage.StageData.Id;
		setup.ChapterName = "Tutorial";
		setup.Team1StartingUnits = demoStage.UserUnits;
		setup.Team1UnitsPlayerIdx = new int[demoStage.UserUnits.Length];
		setup.TeamIdx = 1;
		setup.PlayerIdx = 0;
		CoreGameManager.Setup = setup;
		CoreGameManager.IsLoadingSavedGame = false;
	}

	private void Start()
	{
		if (RunDemoGame)
			SolvaraMonoSingletonPanel<CoreGameTutorialPanel2>.Instance.AnimateIn();
	}

	protected override void OnDestroy()
	{
		RunDemoGame = false;
		base.OnDestroy();
	}
}
