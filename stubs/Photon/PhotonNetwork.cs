// Stand-in for Photon PUN classic (PhotonNetwork, Room, PhotonPlayer, RoomOptions, ...), played between the runs of
// this machine through a folder they share (Folder; the start sets it inside its --server folder): connecting
// succeeds, the lobby is joined, a created room is a folder there with room.json (name, options, visible, custom
// properties, master) and one player<ID>.json per player (ID, name, custom properties, the process of its run), and
// each RPC sent to a player is a file to<ID>-from<ID>-<n>.rpc in the room's folder. Once per frame PhotonHandler
// reads the room again: players who came or went (a run that ends leaves its room; a player whose process is gone
// has left) are sent OnPhotonPlayerConnected/Disconnected (OnMasterClientSwitched first when the master went), and
// the RPCs for this player are run. As in PUN, results arrive on a later frame as OnConnectedToMaster,
// OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnLeftRoom and
// OnDisconnectedFromPhoton messages to SendMonoMessageTargets (when set) or to every active MonoBehaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class PhotonNetwork
{
	public static HashSet<GameObject> SendMonoMessageTargets;
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static PhotonPlayer player = new PhotonPlayer(-1);
	public static Room room { get; private set; }
	public static ClientState connectionStateDetailed { get; private set; }
	/// <summary>The folder the runs share their rooms through (the start sets it; by default one in the temp folder).</summary>
	public static string Folder = Path.Combine(Path.GetTempPath(), "photon");
	static readonly Queue<Action> _pending = new Queue<Action>();
	static PhotonHandler _handler;
	static int _sent;
	static readonly JsonSerializer _json = JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

	/// <summary>A run that ends leaves its room.</summary>
	static PhotonNetwork() { AppDomain.CurrentDomain.ProcessExit += (sender, e) => leave(); }

	public static ConnectionState connectionState
	{
		get
		{
			switch (connectionStateDetailed)
			{
				case ClientState.PeerCreated: case ClientState.Disconnected: return ConnectionState.Disconnected;
				case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
				case ClientState.Disconnecting: return ConnectionState.Disconnecting;
				default: return ConnectionState.Connected;
			}
		}
	}
	public static bool connected { get { return connectionState == ConnectionState.Connected; } }
	public static bool connectedAndReady { get { return connected && connectionStateDetailed != ClientState.Leaving; } }
	public static bool inRoom { get { return room != null; } }
	public static bool isMasterClient { get { return room != null && player.isMasterClient; } }
	public static string playerName { get { return player.name; } set { player.name = value; } }
	public static PhotonPlayer[] playerList { get { return room != null ? room.players.OrderBy(p => p.ID).ToArray() : new PhotonPlayer[0]; } }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connectionState != ConnectionState.Disconnected)
			return false;
		connectionStateDetailed = ClientState.ConnectingToMasterserver;
		later(() =>
		{
			connectionStateDetailed = ClientState.ConnectedToMaster;
			send("OnConnectedToMaster");
			joinLobby();
		});
		return true;
	}

	public static void Disconnect()
	{
		if (connectionState == ConnectionState.Disconnected)
			return;
		connectionStateDetailed = ClientState.Disconnecting;
		later(() =>
		{
			leave();
			networkingPeer.insideLobby = false;
			connectionStateDetailed = ClientState.Disconnected;
			send("OnDisconnectedFromPhoton");
		});
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!networkingPeer.insideLobby)
			return false;
		networkingPeer.insideLobby = false;
		connectionStateDetailed = ClientState.Joining;
		var options = roomOptions ?? new RoomOptions();
		later(() =>
		{
			var created = new Room(roomName);
			if (created.load(new List<PhotonPlayer>(), new List<PhotonPlayer>()) && created.playerCount > 0)
			{
				joinLobby();
				send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exists." });
				return;
			}
			// what a run that ended left there goes
			if (Directory.Exists(created.folder))
				Directory.Delete(created.folder, true);
			player.ID = 1;
			created.players.Add(player);
			room = created;
			room.open(options);
			save(player);
			connectionStateDetailed = ClientState.Joined;
			send("OnCreatedRoom");
			send("OnJoinedRoom");
		});
		return true;
	}

	/// <summary>Joins the room of that name that a run of this machine made, unless it has no player left or is full.
	/// As in PUN, a room that is not visible can still be joined by its name.</summary>
	public static bool JoinRoom(string roomName)
	{
		if (!networkingPeer.insideLobby)
			return false;
		later(() =>
		{
			var found = new Room(roomName);
			if (!found.load(new List<PhotonPlayer>(), new List<PhotonPlayer>()) || found.playerCount == 0)
				send("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
			else if (found.maxPlayers > 0 && found.playerCount >= found.maxPlayers)
				send("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full" });
			else
			{
				// a new number, after every player the room has had
				player.ID = Directory.GetFiles(found.folder, "player*.json").Max(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(6))) + 1;
				found.players.Add(player);
				room = found;
				save(player);
				networkingPeer.insideLobby = false;
				connectionStateDetailed = ClientState.Joined;
				send("OnJoinedRoom");
			}
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null)
			return false;
		connectionStateDetailed = ClientState.Leaving;
		later(() =>
		{
			leave();
			send("OnLeftRoom");
			joinLobby();
		});
		return true;
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties) { player.SetCustomProperties(customProperties); }

	public static void SendOutgoingCommands() { }

	static void joinLobby()
	{
		connectionStateDetailed = ClientState.JoinedLobby;
		networkingPeer.insideLobby = true;
		send("OnJoinedLobby");
	}

	static void leave()
	{
		if (room != null)
		{
			try
			{
				File.Delete(Path.Combine(room.folder, "player" + player.ID + ".json"));
				foreach (string message in Directory.GetFiles(room.folder, "to" + player.ID + "-*.rpc"))
					File.Delete(message);
				if (Directory.GetFiles(room.folder, "player*.json").Length == 0)
					Directory.Delete(room.folder, true);
			}
			catch (IOException) { }
		}
		room = null;
		player.ID = -1;
	}

	/// <summary>Once a frame in a room: the room as its files now show it, then the RPCs sent to this player, in the
	/// order each sender sent them.</summary>
	internal static void poll()
	{
		if (room == null || connectionStateDetailed != ClientState.Joined)
			return;
		var came = new List<PhotonPlayer>();
		var went = new List<PhotonPlayer>();
		int master = room.masterClientId;
		if (!room.load(came, went))
			return;
		foreach (PhotonPlayer p in came)
			send("OnPhotonPlayerConnected", p);
		if (room.masterClientId != master)
			send("OnMasterClientSwitched", room.players.Find(p => p.isMasterClient));
		foreach (PhotonPlayer p in went)
			send("OnPhotonPlayerDisconnected", p);
		foreach (string path in Directory.GetFiles(room.folder, "to" + player.ID + "-*.rpc").OrderBy(f => f, StringComparer.Ordinal))
		{
			JObject message = read(path);
			int viewID = message == null ? 0 : (int)message["view"], sender = message == null ? 0 : (int)message["sender"];
			PhotonView view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);
			// an RPC for a view not there yet (its scene is loading) waits for it
			if (message == null || view == null)
				continue;
			File.Delete(path);
			view.run((string)message["method"], message["args"].Select(untag).ToArray(), room.players.Find(p => p.ID == sender) ?? new PhotonPlayer(sender));
		}
	}

	/// <summary>Leaves an RPC in the room's folder for each other player (or for the master only).</summary>
	internal static void sendRpc(int viewID, string methodName, object[] parameters, bool masterOnly)
	{
		if (room == null)
			return;
		foreach (PhotonPlayer to in room.players)
			if (to != player && (!masterOnly || to.isMasterClient))
				write(Path.Combine(room.folder, "to" + to.ID + "-from" + player.ID + "-" + (++_sent).ToString("D9") + ".rpc"),
					new JObject { ["view"] = viewID, ["method"] = methodName, ["args"] = new JArray(parameters.Select(tag)), ["sender"] = player.ID });
	}

	/// <summary>Writes the local player's file in its room: number, name, custom properties and this run's process.</summary>
	internal static void save(PhotonPlayer local)
	{
		write(Path.Combine(room.folder, "player" + local.ID + ".json"),
			new JObject { ["id"] = local.ID, ["name"] = local.name, ["props"] = tag(local.customProperties), ["pid"] = Environment.ProcessId });
	}

	/// <summary>A player whose run has ended has left.</summary>
	internal static bool alive(int pid)
	{
		try { using (System.Diagnostics.Process.GetProcessById(pid)) return true; }
		catch (ArgumentException) { return false; }
	}

	/// <summary>Replaces a file at once, so that a reader sees the old or the new one whole.</summary>
	internal static void write(string path, JToken content)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string temp = path + "." + Environment.ProcessId + ".tmp";
		File.WriteAllText(temp, content.ToString(Formatting.None));
		File.Move(temp, path, true);
	}

	/// <summary>A file of a room's folder, or null when it is not there.</summary>
	internal static JObject read(string path)
	{
		try { return JObject.Parse(File.ReadAllText(path)); }
		catch (IOException) { return null; }
	}

	/// <summary>A value with the name of its type, so that an int, an enum or a Vector3 comes back as itself; a Hashtable
	/// as its entries.</summary>
	internal static JToken tag(object value)
	{
		if (value == null)
			return JValue.CreateNull();
		var table = value as Hashtable;
		return table != null ? new JArray(table.Select(e => new JArray(tag(e.Key), tag(e.Value))))
			: new JArray(value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name, JToken.FromObject(value, _json));
	}

	internal static object untag(JToken token)
	{
		if (token.Type == JTokenType.Null)
			return null;
		if (token.Count() == 0 || token[0].Type == JTokenType.Array)
		{
			var table = new Hashtable();
			foreach (JToken entry in token)
				table[untag(entry[0])] = untag(entry[1]);
			return table;
		}
		return token[1].ToObject(Type.GetType((string)token[0]), _json);
	}

	static void later(Action action)
	{
		if (_handler == null)
		{
			var go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_handler = go.AddComponent<PhotonHandler>();
		}
		_pending.Enqueue(action);
	}

	/// <summary>The handler went with a reset world: so does the connection.</summary>
	internal static void forget()
	{
		_pending.Clear();
		leave();
		player = new PhotonPlayer(-1);
		networkingPeer.insideLobby = false;
		connectionStateDetailed = ClientState.PeerCreated;
		SendMonoMessageTargets = null;
	}

	internal static void runPending()
	{
		for (int n = _pending.Count; n > 0; n--)
			_pending.Dequeue()();
	}

	static void send(string methodName, object parameter = null)
	{
		IEnumerable<GameObject> targets = SendMonoMessageTargets;
		if (targets == null)
			targets = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(mb => mb.isActiveAndEnabled).Select(mb => mb.gameObject).Distinct();
		foreach (var go in targets.ToArray())
			if (go != null)
				go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>Runs PhotonNetwork's queued results one frame after they were asked for.</summary>
public class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.runPending();
		PhotonNetwork.poll();
	}
	void OnDestroy() { PhotonNetwork.forget(); }
}

public class NetworkingPeer
{
	public bool insideLobby;
	public int RoundTripTime;
}

public class TypedLobby
{
	public string Name;
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
}

/// <summary>A room: its folder under PhotonNetwork.Folder, with room.json and the players' files.</summary>
public class Room
{
	public string name { get; private set; }
	bool _visible;
	public bool visible { get { return _visible; } set { _visible = value; save(); } }
	public Hashtable customProperties { get; private set; }
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	public int playerCount { get { return players.Count; } }
	internal readonly string folder;
	internal byte maxPlayers;
	internal int masterClientId = 1;

	internal Room(string name)
	{
		this.name = name;
		folder = Path.Combine(PhotonNetwork.Folder, Uri.EscapeDataString(name));
		customProperties = new Hashtable();
	}

	/// <summary>A created room takes its options.</summary>
	internal void open(RoomOptions options)
	{
		maxPlayers = options.MaxPlayers;
		_visible = options.IsVisible;
		SetCustomProperties(options.CustomRoomProperties);
	}

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		Hashtable.merge(customProperties, propertiesToSet);
		save();
	}

	void save()
	{
		PhotonNetwork.write(Path.Combine(folder, "room.json"), new JObject { ["name"] = name, ["maxPlayers"] = maxPlayers, ["visible"] = _visible,
			["master"] = masterClientId, ["props"] = PhotonNetwork.tag(customProperties) });
	}

	/// <summary>Reads the room's files again: its settings and the players who came and went (a player whose run has
	/// ended is gone); when the master went, the lowest number left is the master. False when the room has no file.</summary>
	internal bool load(List<PhotonPlayer> came, List<PhotonPlayer> went)
	{
		JObject file = PhotonNetwork.read(Path.Combine(folder, "room.json"));
		if (file == null)
			return false;
		maxPlayers = (byte)file["maxPlayers"];
		_visible = (bool)file["visible"];
		masterClientId = (int)file["master"];
		customProperties = (Hashtable)PhotonNetwork.untag(file["props"]);
		var here = new List<int>();
		foreach (string path in Directory.GetFiles(folder, "player*.json"))
		{
			JObject entry = PhotonNetwork.read(path);
			if (entry == null || !PhotonNetwork.alive((int)entry["pid"]))
				continue;
			PhotonPlayer known = players.Find(p => p.ID == (int)entry["id"]);
			here.Add((int)entry["id"]);
			if (known == PhotonNetwork.player)
				continue;
			if (known == null)
				came.Add(known = new PhotonPlayer((int)entry["id"]));
			known.name = (string)entry["name"];
			known.customProperties = (Hashtable)PhotonNetwork.untag(entry["props"]);
		}
		players.AddRange(came);
		went.AddRange(players.Where(p => !here.Contains(p.ID) && p != PhotonNetwork.player));
		players.RemoveAll(went.Contains);
		if (players.Count > 0 && !players.Exists(p => p.ID == masterClientId))
			masterClientId = players.Min(p => p.ID);
		return true;
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string name { get; set; }
	public Hashtable customProperties { get; internal set; }
	public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.masterClientId == ID; } }

	public PhotonPlayer(int id, string name = "")
	{
		ID = id;
		this.name = name;
		customProperties = new Hashtable();
	}

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		Hashtable.merge(customProperties, propertiesToSet);
		if (this == PhotonNetwork.player && PhotonNetwork.inRoom)
			PhotonNetwork.save(this);
	}
}

public class PhotonMessageInfo
{
	public PhotonPlayer sender;
	public PhotonView photonView;
	public double timestamp;
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's Hashtable: a missing key reads as null.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }
		public Hashtable(int capacity) : base(capacity) { }

		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}

		/// <summary>Sets each given entry; a null value removes its key.</summary>
		internal static void merge(Hashtable into, Hashtable changes)
		{
			if (changes == null || ReferenceEquals(into, changes))
				return;
			foreach (var entry in changes)
				if (entry.Value == null) into.Remove(entry.Key);
				else into[entry.Key] = entry.Value;
		}
	}
}
