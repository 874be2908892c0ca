// The boot's and the main menu's scenes (CoreGameScene is BattleScene's), as the scene files hold them: each
// builder creates the scene's root objects with the references their code reads. A root whose tree is plain
// comes from its prefab description in Resources/scenes/; a root whose parts cross-reference is built here,
// inactive until it is whole, so every Awake sees the finished hierarchy. Unset references get placeholders
// (EngineHost.FillPlaceholders).
using UnityEngine;

public static class GameScenes
{
	static GameObject Make(string name, Transform parent, bool active = true)
	{
		var go = new GameObject(name);
		go.SetActive(active);
		if (parent != null) go.transform.SetParent(parent);
		return go;
	}

	static T Add<T>(string name, Transform parent, bool active = true) where T : Component { return Make(name, parent, active).AddComponent<T>(); }

	/// <summary>A root from Resources/scenes/&lt;name&gt; if it is described there, else a new object carrying T.</summary>
	static T Root<T>(string name = null) where T : Component
	{
		name = name ?? typeof(T).Name;
		GameObject prefab = Resources.Load<GameObject>("scenes/" + name);
		if (prefab == null) return EngineHost.CreateSceneObject<T>(name);
		var go = (GameObject)Object.Instantiate(prefab);
		go.name = name;
		return go.GetComponent<T>();
	}

	/// <summary>Sets a private serialized field, as the scene file does.</summary>
	static void Set(Object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	/// <summary>Activates a root built inactive, once the unset references of its parts have placeholders.</summary>
	static void Finish(Component root)
	{
		foreach (MonoBehaviour c in root.GetComponentsInChildren<MonoBehaviour>(true)) EngineHost.FillPlaceholders(c);
		root.gameObject.SetActive(true);
	}

	/// <summary>Build index 0: the boot. The restore buttons sit in RestoreGroupGO; the privacy policy button starts hidden.</summary>
	public static void PreLoad()
	{
		Root<CameraAnchor>();
		Root<DynamicAssetsManager>();
		GameObject root = Make("PreLoadSceneManager", null, false);
		var manager = root.AddComponent<PreLoadSceneManager>();
		manager.RestoreGroupGO = Make("RestoreGroupGO", root.transform);
		manager.FBRestoreBtn = Add<tk2dUIItem>("FBRestoreBtn", manager.RestoreGroupGO.transform);
		manager.FenroRiaRestoreBtn = Add<tk2dUIItem>("FenroRiaRestoreBtn", manager.RestoreGroupGO.transform);
		manager.PrivacyPolicyBtn = Add<tk2dUIItem>("PrivacyPolicyBtn", root.transform, false);
		Finish(manager);
	}

	/// <summary>Build index 1: the map (world 0 with the portal to world 1, the special nodes and the battle tower
	/// portal; world 1 with chapters 1 and 2; the battle tower with its portal back to world 0), the chat overlay (hidden),
	/// the top bar (the package side bar's first item, a button itself, in its scroll area), the bottom bar, the menu
	/// tutorial and the hall of fame button.</summary>
	public static void MainMenu()
	{
		Root<CameraAnchor>();
		Root<CameraPinchZoom>();
		GameObject root = Make("AdventureMap", null, false);
		var map = root.AddComponent<AdventureMap>();
		var hub = World<AdventureMapWorld>(0, root.transform);
		var story = World<AdventureMapWorld>(1, root.transform);
		var tower = World<AdventureMapBattleTowerWorld>(GameGlobals.BATTLE_TOWER_WORLD_ID, root.transform);
		hub.Nodes = new[]
		{
			Node<AdventureMapNode>(hub, "World1Portal", AdvMapNodeType.WorldPortal, 1, 1),
			Node<AdventureMapSpecialNodeBtn>(hub, "ArenaNode", AdvMapNodeType.Arena, 0, 0),
			Node<AdventureMapSpecialNodeBtn>(hub, "CoOpNode", AdvMapNodeType.CoOp, 0, 0),
			Node<AdventureMapSpecialNodeBtn>(hub, "EventsNode", AdvMapNodeType.Events, 0, 0),
			Node<AdventureMapNode>(hub, "BattleTowerPortal", AdvMapNodeType.BattleTowerEnterPortal, 0, GameGlobals.BATTLE_TOWER_WORLD_ID),
		};
		story.Nodes = new[]
		{
			Node<AdventureMapNode>(story, "World0Portal", AdvMapNodeType.WorldPortal, 0, 0),
			Node<AdventureMapNode>(story, "Chapter1", AdvMapNodeType.AdventureChapter, 1, 1),
			Node<AdventureMapNode>(story, "Chapter2", AdvMapNodeType.AdventureChapter, 2, 1),
		};
		tower.Nodes = new[] { Node<AdventureMapNode>(tower, "World0Portal", AdvMapNodeType.WorldPortal, 0, 0) };
		tower.StageBtnTemplate = Node<AdventureMapBattleTowerStageNode>(tower, "StageBtnTemplate", AdvMapNodeType.BattleTowerStage, 0, GameGlobals.BATTLE_TOWER_WORLD_ID);
		Set(map, "_worlds", new[] { hub, story, tower });
		Finish(map);

		var chat = Make("ChatInterface", null, false).AddComponent<ChatInterface>();
		chat.FullFrameGO = Make("FullFrameGO", chat.transform, false);
		chat.CloseBtn = Add<tk2dUIItem>("CloseBtn", chat.FullFrameGO.transform);
		chat.MessagesTextMesh = Add<TMPro.TextMeshPro>("MessagesTextMesh", chat.FullFrameGO.transform);
		Finish(chat);

		var topBar = Make("MainMenuTopBar", null, false).AddComponent<MainMenuTopBar>();
		topBar.PackagesSaleScrollArea = Add<tk2dUIScrollableArea>("PackagesSaleScrollArea", topBar.transform);
		var packageItem = Add<LeftBarScrollItem>("LeftBarScrollItem", topBar.PackagesSaleScrollArea.transform);
		packageItem.Btn = packageItem.gameObject.AddComponent<tk2dUIItem>();
		Set(topBar, "_instantiatedScrollItems", new System.Collections.Generic.List<LeftBarScrollItem> { packageItem });
		Finish(topBar);
		Root<MainMenuBtmBar>();
		Root<MainMenuTutorialManager>();
		Root<MainMenuManager>();
		// The hall of fame button: its click event opens the hall of fame.
		EngineHost.CreateSceneObject<tk2dUIItem>("HallOfFameBtn").OnClick += () => SolvaraMonoSingletonPanel<ArenaHallOfFamePanel>.Instance.AnimateIn();
	}

	static T World<T>(int id, Transform map) where T : AdventureMapWorld
	{
		var world = Add<T>("World" + id, map);
		world.WorldId = id;
		world.Node = Make("Node", world.transform);
		return world;
	}

	static T Node<T>(AdventureMapWorld world, string name, AdvMapNodeType type, int id, int worldId) where T : AdventureMapNode
	{
		var node = Add<T>(name, world.Node.transform);
		node.NodeType = type;
		node.NodeId = id;
		node.WorldId = worldId;
		node.UIItem = node.gameObject.AddComponent<tk2dUIItem>();
		return node;
	}
}
