// The start: does the Unity player's part and no more. It starts the server stand-in, registers the
// scene builders (each creates its scene's root objects, as the scene files would), loads scene 0 and
// runs frames. As the touch screen's stand-in it reads commands from standard input:
// click <object path> (any part name[n]: the n-th of that name; a Dropdown moves to its next option),
// tap <x> <y> (screen pixels from the top left),
// type <text> (on the keyboard a click or tap opened), key <KeyCode>, wait <seconds>, screen, quit;
// drag <object path> <dx> <dy> or drag <object path> at <target path> (a press, a pull over a few frames, a release).
// `--seconds N` ends a run without input; `--data <folder>` is the device's data folder, `--server <folder>`
// where the server stand-in keeps its accounts between runs (and the Photon stand-in its rooms, shared by the runs that
// name the same folder), `--policy` has the server show the privacy policy button.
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
		PhotonNetwork.Folder = Path.Combine(server, "photon");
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
		// the game leaves the screen, as on a device: the pause lets it save
		EngineHost.SendApplicationPause(true);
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
					else if (target.GetComponent<UnityEngine.UI.Dropdown>() != null && target.GetComponent<UnityEngine.UI.Dropdown>().interactable)
					{
						// the list opens and its next option is picked (after the last, the first)
						UnityEngine.UI.Dropdown dropdown = target.GetComponent<UnityEngine.UI.Dropdown>();
						dropdown.value = dropdown.options.Count > 0 ? (dropdown.value + 1) % dropdown.options.Count : 0;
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
			case "drag":
				Drag(argument);
				break;
			case "screen":
				Screen();
				break;
			case "quit":
				return false;
			case "":
				break;
			default:
				Console.WriteLine("commands: click <object path>, tap <x> <y>, drag <object path> <dx> <dy>, drag <object path> at <target path>, type <text>, key <KeyCode>, wait <seconds>, screen, quit");
				break;
		}
		return true;
	}

	/// <summary>Presses the object's tk2dUIItem, moves the pointer over a few frames and releases it: by dx, dy pixels,
	/// or "at" a target: a full pull (350 pixels) away from it, so the battle's active unit shoots toward it.</summary>
	static void Drag(string argument)
	{
		int at = argument.IndexOf(" at ");
		string[] words = argument.Split(' ');
		GameObject target = at >= 0 ? Find(argument.Substring(at + 4).Trim()) : null;
		WanJiaQiu unit = SolvaraMonoSingleton<CoreGameManager>.Reference != null ? SolvaraMonoSingleton<CoreGameManager>.Reference.CurActivePlayerUnit : null;
		GameObject pressed = Find(at >= 0 ? argument.Substring(0, at) : string.Join(" ", words.Take(words.Length - 2)));
		tk2dUIItem item = pressed != null ? pressed.GetComponent<tk2dUIItem>() : null;
		if (item == null || (at >= 0 && target == null) || !tk2dUIManager.Instance.InputEnabled)
		{
			Console.WriteLine("no active object " + argument);
			return;
		}
		if (at >= 0 && unit == null)
		{
			Console.WriteLine("no unit's turn");
			return;
		}
		Vector3 pull = at >= 0 ? (Vector3)((Vector2)(unit.transform.position - target.transform.position)).normalized * 350f
			: new Vector3(float.Parse(words[words.Length - 2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[words.Length - 1], System.Globalization.CultureInfo.InvariantCulture));
		Vector3 press = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
		try
		{
			Input.mousePosition = press;
			Input.SetMouseButton(0, true);
			item.SimulateDown();
			for (int i = 1; i <= 4; i++)
			{
				EngineHost.RunFrames(1);
				Input.mousePosition = press + pull * i / 4f;
			}
			EngineHost.RunFrames(1);
			Input.SetMouseButton(0, false);
			item.SimulateRelease();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		EngineHost.RunFrames(1);
	}

	/// <summary>The active object at a path; a part "name[n]" is the n-th active object of that name under its parent.</summary>
	public static GameObject Find(string path)
	{
		string[] parts = path.TrimStart('/').Split('/');
		var found = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => !path.StartsWith("/") || g.transform.parent == null).ToList();
		for (int i = 0; i < parts.Length; i++)
		{
			string part = parts[i];
			int open = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
			string name = open < 0 ? part : part.Substring(0, open);
			if (i > 0) found = found.SelectMany(g => g.transform.Cast<Transform>().Select(t => t.gameObject)).ToList();
			found = found.Where(g => g.name == name && g.activeInHierarchy && (open < 0 || Twins(g).IndexOf(g) == int.Parse(part.Substring(open + 1, part.Length - open - 2)))).ToList();
		}
		return found.FirstOrDefault();
	}

	static System.Collections.Generic.List<GameObject> Twins(GameObject go)
	{
		var siblings = go.transform.parent != null ? go.transform.parent.Cast<Transform>().Select(t => t.gameObject) : UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null);
		return siblings.Where(g => g.name == go.name && g.activeInHierarchy).ToList();
	}

	/// <summary>A part of a path: the name, with [n] when it has active twins.</summary>
	static string Part(GameObject go)
	{
		return Twins(go).Count > 1 ? go.name + "[" + Twins(go).IndexOf(go) + "]" : go.name;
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

	/// <summary>Prints the active objects of the scene, with their paths and texts (a dropdown's option shown, a toggle's
	/// state), then what OnGUI drew, each with the centre of its box (the point to tap) and its size.</summary>
	static void Screen()
	{
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.activeInHierarchy))
		{
			string path = Part(go);
			for (Transform t = go.transform.parent; t != null; t = t.parent) path = Part(t.gameObject) + "/" + path;
			UnityEngine.UI.Dropdown dropdown = go.GetComponent<UnityEngine.UI.Dropdown>();
			tk2dUIToggleButton toggle = go.GetComponent<tk2dUIToggleButton>();
			string text = go.GetComponent<TMPro.TextMeshPro>() != null ? go.GetComponent<TMPro.TextMeshPro>().text
				: go.GetComponent<UnityEngine.UI.Text>() != null ? go.GetComponent<UnityEngine.UI.Text>().text
				: go.GetComponent<UnityEngine.UI.InputField>() != null ? go.GetComponent<UnityEngine.UI.InputField>().text
				: dropdown != null && dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : null;
			bool button = go.GetComponent<tk2dUIItem>() != null || go.GetComponent<UnityEngine.UI.Button>() != null;
			string kind = toggle != null ? (toggle.IsOn ? " [toggle on]" : " [toggle off]") : button ? " [button]" : go.GetComponent<UnityEngine.UI.InputField>() != null ? " [input]"
				: dropdown != null ? " [dropdown]"
				: go.GetComponent<UnityEngine.UI.Toggle>() != null ? (go.GetComponent<UnityEngine.UI.Toggle>().isOn ? " [toggle on]" : " [toggle off]") : "";
			if (text != null || kind != "") Console.WriteLine("  " + path + kind + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
		}
		foreach (System.Collections.Generic.KeyValuePair<string, Rect> d in GUI.drawn)
			Console.WriteLine("  gui " + d.Key + " at " + Mathf.RoundToInt(d.Value.x + d.Value.width / 2) + " " + Mathf.RoundToInt(d.Value.y + d.Value.height / 2)
				+ " (" + Mathf.RoundToInt(d.Value.width) + "x" + Mathf.RoundToInt(d.Value.height) + ")");
	}
}
