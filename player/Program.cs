// The start: does the Unity player's part and no more. It starts the server stand-in, registers the
// scene builders (each creates its scene's root objects, as the scene files would), loads scene 0 and
// runs frames. As the touch screen's stand-in it reads commands from standard input:
// click <object path>, key <KeyCode>, wait <seconds>, screen, quit. `--seconds N` ends a run without input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
	/// <summary>The root objects of each scene, by component type name, as the scene files hold them.</summary>
	public static readonly string[][] SceneRoots =
	{
		new[] { "PreLoadSceneManager" },
		new[] { "MainMenuManager" },
		new[] { "CoreGameManager", "GameField", "CoreGameCutscenesManager" },
	};
	public static readonly string[] SceneNames = { "PreLoadScene", "MainMenuScene", "CoreGameScene" };

	public static int Main(string[] args)
	{
		bool demo = args.Contains("demo");
		int secondsArg = Array.IndexOf(args, "--seconds");
		float seconds = secondsArg >= 0 ? float.Parse(args[secondsArg + 1], System.Globalization.CultureInfo.InvariantCulture) : -1f;
		int dataArg = Array.IndexOf(args, "--data");
		string data = dataArg >= 0 ? args[dataArg + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-player");

		Start(data, demo);
		var commands = new BlockingCollection<string>();
		var reader = new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true };
		reader.Start();

		while (!EngineHost.QuitRequested && (seconds < 0 || Time.time < seconds))
		{
			if (commands.TryTake(out string command))
			{
				if (!Run(command)) break;
			}
			else if (commands.IsAddingCompleted && seconds < 0)
			{
				break;
			}
			else
			{
				EngineHost.RunFrames(1);
				Thread.Sleep(seconds < 0 ? 16 : 0);
			}
		}
		GameServer.Server.Stop();
		return 0;
	}

	/// <summary>Starts the server stand-in and the engine, registers the scenes and loads the first one.</summary>
	public static void Start(string persistentDataPath, bool demo)
	{
		Directory.CreateDirectory(persistentDataPath);
		EngineHost.Reset(persistentDataPath);
		GameServer.Server.Start();
		for (int i = 0; i < SceneRoots.Length; i++)
		{
			string[] roots = SceneRoots[i];
			EngineHost.RegisterScene(i, SceneNames[i], () => { foreach (string root in roots) CreateRoot(root); });
		}
		if (demo)
		{
			EngineHost.RegisterScene(3, "Canvas", DemoScene.Build);
			SceneManager.LoadScene(3);
		}
		else
		{
			SceneManager.LoadScene(0);
		}
	}

	/// <summary>Creates a scene root object carrying the game's component of that name.</summary>
	public static Component CreateRoot(string typeName, string objectName = null)
	{
		Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
		return (Component)typeof(EngineHost).GetMethod("CreateSceneObject").MakeGenericMethod(type).Invoke(null, new object[] { objectName ?? typeName });
	}

	/// <summary>Runs one typed command; false ends the run.</summary>
	public static bool Run(string command)
	{
		string[] parts = command.Trim().Split(new[] { ' ' }, 2);
		string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
		switch (parts[0])
		{
			case "click":
				GameObject target = GameObject.Find(argument);
				if (target == null)
				{
					Console.WriteLine("no active object " + argument);
				}
				else if (target.GetComponent<tk2dUIItem>() != null && tk2dUIManager.Instance.InputEnabled)
				{
					target.GetComponent<tk2dUIItem>().SimulateClick();
				}
				else if (target.GetComponent<UnityEngine.UI.Button>() != null && target.GetComponent<UnityEngine.UI.Button>().interactable)
				{
					target.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				}
				EngineHost.RunFrames(1);
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), argument));
				EngineHost.RunFrames(1);
				break;
			case "wait":
				EngineHost.RunSeconds(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "screen":
				Screen();
				break;
			case "quit":
				return false;
			case "":
				break;
			default:
				Console.WriteLine("commands: click <object path>, key <KeyCode>, wait <seconds>, screen, quit");
				break;
		}
		return true;
	}

	/// <summary>Prints the active objects of the scene, with their paths and texts.</summary>
	static void Screen()
	{
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.activeInHierarchy))
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			string text = go.GetComponent<TMPro.TextMeshPro>() != null ? go.GetComponent<TMPro.TextMeshPro>().text
				: go.GetComponent<UnityEngine.UI.Text>() != null ? go.GetComponent<UnityEngine.UI.Text>().text : null;
			bool button = go.GetComponent<tk2dUIItem>() != null || go.GetComponent<UnityEngine.UI.Button>() != null;
			if (text != null || button) Console.WriteLine("  " + path + (button ? " [button]" : "") + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
		}
	}
}
