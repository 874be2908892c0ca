// The start: does the Unity player's part and no more. It starts the server stand-in, registers the
// scene builders (each creates its scene's root objects, as the scene files would), loads scene 0 and
// runs frames. As the touch screen's stand-in it reads commands from standard input:
// click <object path> (a last part name[n]: the n-th of that name), tap <x> <y> (screen pixels from the top left),
// type <text> (on the keyboard a click or tap opened), key <KeyCode>, wait <seconds>, screen, quit.
// `--seconds N` ends a run without input; `--data <folder>` is the device's data folder, `--server <folder>`
// where the server stand-in keeps its accounts between runs, `--policy` has the server show the privacy policy button.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
	public static int Main(string[] args)
	{
		bool demo = args.Contains("demo");
		int secondsArg = Array.IndexOf(args, "--seconds");
		float seconds = secondsArg >= 0 ? float.Parse(args[secondsArg + 1], System.Globalization.CultureInfo.InvariantCulture) : -1f;
		int dataArg = Array.IndexOf(args, "--data");
		string data = dataArg >= 0 ? args[dataArg + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-player");
		int serverArg = Array.IndexOf(args, "--server");
		string server = serverArg >= 0 ? args[serverArg + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-server");
		Directory.CreateDirectory(server);
		GameServer.GameEndpoints.StatePath = Path.Combine(server, "accounts.json");
		GameServer.AccountServer.StatePath = Path.Combine(server, "users.json");
		GameServer.Server.ShowPolicy = args.Contains("--policy");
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
		EngineHost.RegisterScene(0, "PreLoadScene", GameScenes.PreLoad);
		EngineHost.RegisterScene(1, "MainMenuScene", GameScenes.MainMenu);
		EngineHost.RegisterScene(2, "CoreGameScene", BattleScene.Build);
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

	/// <summary>Runs one typed command; false ends the run.</summary>
	public static bool Run(string command)
	{
		string[] parts = command.Trim().Split(new[] { ' ' }, 2);
		string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
		switch (parts[0])
		{
			case "click":
				GameObject target = Find(argument);
				try
				{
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
					else if (target.GetComponent<UnityEngine.UI.InputField>() != null && target.GetComponent<UnityEngine.UI.InputField>().interactable)
					{
						target.GetComponent<UnityEngine.UI.InputField>().ActivateInputField();
					}
					else if (target.GetComponent<UnityEngine.UI.Toggle>() != null && target.GetComponent<UnityEngine.UI.Toggle>().interactable)
					{
						target.GetComponent<UnityEngine.UI.Toggle>().isOn = !target.GetComponent<UnityEngine.UI.Toggle>().isOn;
					}
				}
				catch (Exception e)
				{
					// as the player does, a handler's exception is logged and the frames go on
					Debug.LogException(e);
				}
				EngineHost.RunFrames(1);
				break;
			case "type":
				// the on-screen keyboard that a click or tap opened: the text is typed, the keyboard is done and hides
				if (TouchScreenKeyboard.shown == null)
				{
					Console.WriteLine("no keyboard open");
				}
				else
				{
					TouchScreenKeyboard.shown.text = argument;
					TouchScreenKeyboard.shown.done = true;
					TouchScreenKeyboard.visible = false;
				}
				EngineHost.RunFrames(1);
				break;
			case "tap":
				Tap(argument.Split(' '));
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
				Console.WriteLine("commands: click <object path>, tap <x> <y>, type <text>, key <KeyCode>, wait <seconds>, screen, quit");
				break;
		}
		return true;
	}

	/// <summary>The active object at a path; a last part "name[n]" is the n-th active object of that name under its parent.</summary>
	public static GameObject Find(string path)
	{
		int open = path.EndsWith("]") ? path.LastIndexOf('[') : -1;
		GameObject first = GameObject.Find(open < 0 ? path : path.Substring(0, open));
		if (open < 0 || first == null || first.transform.parent == null) return first;
		return Twins(first).ElementAtOrDefault(int.Parse(path.Substring(open + 1, path.Length - open - 2)));
	}

	static System.Collections.Generic.List<GameObject> Twins(GameObject go)
	{
		return go.transform.parent.Cast<Transform>().Select(t => t.gameObject).Where(g => g.name == go.name && g.activeInHierarchy).ToList();
	}

	/// <summary>A finger's tap at a screen point, in pixels from the top left: the mouse is down for one frame, up in the next.</summary>
	static void Tap(string[] xy)
	{
		float x = float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), y = float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture);
		Input.mousePosition = new Vector3(x, UnityEngine.Screen.height - y, 0f);
		Input.SetMouseButton(0, true);
		EngineHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		EngineHost.RunFrames(1);
	}

	/// <summary>Prints the active objects of the scene, with their paths and texts, then what OnGUI drew, each with the
	/// centre of its box (the point to tap) and its size.</summary>
	static void Screen()
	{
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.activeInHierarchy))
		{
			string path = go.name;
			if (go.transform.parent != null && Twins(go).Count > 1) path += "[" + Twins(go).IndexOf(go) + "]";
			for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			string text = go.GetComponent<TMPro.TextMeshPro>() != null ? go.GetComponent<TMPro.TextMeshPro>().text
				: go.GetComponent<UnityEngine.UI.Text>() != null ? go.GetComponent<UnityEngine.UI.Text>().text
				: go.GetComponent<UnityEngine.UI.InputField>() != null ? go.GetComponent<UnityEngine.UI.InputField>().text : null;
			bool button = go.GetComponent<tk2dUIItem>() != null || go.GetComponent<UnityEngine.UI.Button>() != null;
			string kind = button ? " [button]" : go.GetComponent<UnityEngine.UI.InputField>() != null ? " [input]"
				: go.GetComponent<UnityEngine.UI.Toggle>() != null ? (go.GetComponent<UnityEngine.UI.Toggle>().isOn ? " [toggle on]" : " [toggle off]") : "";
			if (text != null || kind != "") Console.WriteLine("  " + path + kind + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
		}
		foreach (System.Collections.Generic.KeyValuePair<string, Rect> d in GUI.drawn)
			Console.WriteLine("  gui " + d.Key + " at " + Mathf.RoundToInt(d.Value.x + d.Value.width / 2) + " " + Mathf.RoundToInt(d.Value.y + d.Value.height / 2)
				+ " (" + Mathf.RoundToInt(d.Value.width) + "x" + Mathf.RoundToInt(d.Value.height) + ")");
	}
}
