// Stand-in for Photon PUN classic (PhotonNetwork, Room, PhotonPlayer, RoomOptions, ...), played offline on
// this machine: connecting succeeds, the lobby is joined, a created room exists here with the local player as
// its master, and no other player ever comes. As in PUN, results arrive on a later frame as OnConnectedToMaster,
// OnJoinedLobby, OnCreatedRoom, OnJoinedRoom, OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnLeftRoom and
// OnDisconnectedFromPhoton messages to SendMonoMessageTargets (when set) or to every active MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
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
	static readonly Queue<Action> _pending = new Queue<Action>();
	static PhotonHandler _handler;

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
	public static PhotonPlayer[] playerList { get { return room != null ? room.players.ToArray() : new PhotonPlayer[0]; } }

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
			player.ID = 1;
			room = new Room(roomName, options, player);
			connectionStateDetailed = ClientState.Joined;
			send("OnCreatedRoom");
			send("OnJoinedRoom");
		});
		return true;
	}

	/// <summary>Only this machine's rooms exist, and the local player is in none of them while joining: the join fails.</summary>
	public static bool JoinRoom(string roomName)
	{
		if (!networkingPeer.insideLobby)
			return false;
		later(() => send("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" }));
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
		room = null;
		player.ID = -1;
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
		room = null;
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
	void Update() { PhotonNetwork.runPending(); }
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

public class Room
{
	public string name { get; private set; }
	public bool visible { get; set; }
	public Hashtable customProperties { get; private set; }
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	public int playerCount { get { return players.Count; } }

	internal Room(string name, RoomOptions options, PhotonPlayer master)
	{
		this.name = name;
		visible = options.IsVisible;
		customProperties = new Hashtable();
		SetCustomProperties(options.CustomRoomProperties);
		players.Add(master);
	}

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		Hashtable.merge(customProperties, propertiesToSet);
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string name { get; set; }
	public Hashtable customProperties { get; private set; }
	public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.players.Count > 0 && PhotonNetwork.room.players[0] == this; } }

	public PhotonPlayer(int id, string name = "")
	{
		ID = id;
		this.name = name;
		customProperties = new Hashtable();
	}

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		Hashtable.merge(customProperties, propertiesToSet);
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
