// The battle's scene (build index 2, CoreGameScene), as the scene file holds it: the camera and its anchors, the field
// with its four walls, the battle's managers, controllers and overlays, and CoreGameManager with its unit templates.
// A root described in Resources/scenes/ comes from that description (the field's walls, the title banners, the
// manager's templates units/PlayerUnit and units/CreepUnit); the others are new objects whose unset references
// get placeholders before Awake (EngineHost.CreateSceneObject). The player unit's cast collider carries its own
// kinematic Rigidbody, so its contacts (the skills' sphere casts) are not reported to the unit a second time.
using System.Reflection;
using UnityEngine;

public static class BattleScene
{
	/// <summary>Builds CoreGameScene's root objects. The tutorial manager wakes before CoreGameManager, whose Awake
	/// reads the setup it puts in place for the first battle; CoreGameManager starts the battle from CoreGameManager.Setup.</summary>
	public static void Build()
	{
		Root<tk2dCamera>();
		Root<CameraAnchor>();
		Root<DynamicAssetsManager>();
		Root<GameField>();
		Root<CoreGameTutorialManager>();
		Root<CoreGameStateController>();
		Root<CoreGameInputController>();
		Root<CoreGameFixedUpdateController>();
		Root<CoreGameAIController>();
		Root<CoreGameMissionsController>();
		Root<CoreGameNetworkController>();
		Root<CoreGameBtmPanel>();
		Root<EnemyStatusPanel>();
		Root<UIToastController>();
		Root<UITurnTitleController>();
		Root<UIUnitHighlightController>();
		Root<UIInfoHintTextController>();
		Root<CoreGameCutscenesManager>();
		// A prefab description cannot point a field at another part of its own prefab: the player unit
		// template's mover moves the template's unit.
		WanJiaQiu template = Resources.Load<WanJiaQiu>("units/PlayerUnit");
		typeof(MovementController).GetField("_parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(template.MovementControl, template);
		Root<CoreGameManager>();
		// The scene's menu button: its click event opens the in-battle menu.
		EngineHost.CreateSceneObject<tk2dUIItem>("MenuBtn").OnClick += () => SolvaraMonoSingletonPanel<CoreGameMenuPanel>.Instance.AnimateIn();
	}

	/// <summary>A root from Resources/scenes/&lt;type name&gt; if it is described there, else a new object carrying T.</summary>
	static T Root<T>() where T : Component
	{
		string name = typeof(T).Name;
		GameObject prefab = Resources.Load<GameObject>("scenes/" + name);
		if (prefab == null) return EngineHost.CreateSceneObject<T>(name);
		var root = Object.Instantiate(prefab);
		root.name = name;
		return root.GetComponent<T>();
	}
}
