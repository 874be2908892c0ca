/*
 * Keeps a persistent Unity chat client that polls one chat channel on a server, posts outgoing
 * messages and holds a bounded local history for UI lists. Start waits until user data is ready,
 * then runs a coroutine that calls Get, waits while _isGetting is set and then pauses about one
 * second of unscaled time. Get and SendAndGet both post an AES-encrypted JSON form with a fresh IV
 * and handle the reply the same way. An "error" reply marks the client disconnected and a
 * "banned:" reply stores a ban end time. Otherwise the JSON is parsed, a welcome line is added on
 * a channel change or new connection, and messages are appended and trimmed. Listeners learn of
 * changes through OnChannelUpdate, OnSystemBroadcast and OnChatBan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Newtonsoft.Json;

public class ChatService : SolvaraMonoSingleton<ChatService>
{
	/// <summary>
	/// The numeric values matter: SendAndGet puts the enum in the JSON payload, where Json.NET
	/// writes it as its integer by default, and Type in received messages is read back by the same
	/// numbers.
	/// </summary>
	public enum ChatMessageTypeEnum
	{
		Channel 		= 1, //Send to all users in the channel
		Whisper 		= 2, //Send to only a whisperlist
		Broadcast 		= 3,
		ServerBroadcast = 4,
		System 			= 5,
		UnitBroadcast 	= 6,
		ServerBroadcastWOverlay = 7
	}

	/// <summary>
	/// JustConnected is set when a reply has IsNewConn true, Connected on any other parsed reply,
	/// and Disconnected at start and after an "error" reply.
	/// </summary>
	public enum ConnectionStateEnum
	{
		JustConnected = 0,
		Connected 	  = 1,
		Disconnected  = 2
	}
	/// <summary>
	/// Filled from the reply's Msgs array, or built locally with MicroTS 0 for welcome lines,
	/// whisper echoes and InsertMsg entries.
	/// </summary>
	[Serializable]
	public class ChatMessage
	{
		public string 				Msg;
		public string 				Sender;
		public float 				MicroTS;
		public ChatMessageTypeEnum 	Type;
	}

	/// <summary>
	/// Shape of a successful reply; a null Msgs list adds no messages, but the welcome line and
	/// state change still happen.
	/// </summary>
	public class ReturnData
	{
		public List<ChatMessage> 	Msgs;
		public bool 				IsNewConn;
	}

	public System.Action 				OnChannelUpdate;
	public System.Action<ChatMessage> 	OnSystemBroadcast;
	public System.Action 				OnChatBan;

	/// <summary>
	/// Set by Get before its request and cleared on each of its reply outcomes; the polling
	/// coroutine waits on it, and SendAndGet also clears it after a parsed reply.
	/// </summary>
	bool 				_isGetting;
	ConnectionStateEnum _conState = ConnectionStateEnum.Disconnected;
	/// <summary>
	/// Stays -1 until the first parsed reply, and UnitBroadcast refuses to send while it is
	/// negative.
	/// </summary>
	int 				_curChannel = -1;
	public readonly int MaxMsgStored = 100;
	List<ChatMessage>	_messages = new List<ChatMessage>(100);

	public ConnectionStateEnum ConnectionState
	{
		get {return _conState;}
	}
	public int Channel
	{
		get {return _curChannel;}
	}
	public List<ChatMessage> Messages
	{
		get {return _messages;}
	}
	/// <summary>
	/// Grows by the number of messages trimmed from the front, so it counts every message ever
	/// dropped. Example: 95 stored, 10 arrive, giving 105; 5 are removed and HeadMsgIdx rises by 5.
	/// </summary>
	public int HeadMsgIdx {get; set;} //a workaround to allow UI lists to determine the exact order they are meant to display

	/// <summary>
	/// Measured in unscaled time, so a changed Time.timeScale does not slow or stop polling.
	/// </summary>
	float _waitTime = 1f;

	IEnumerator Start ()
	{
		DontDestroyOnLoad (gameObject);

		while (!PersistentDataController.Instance.IsInitialised)
			yield return null;

		// Get returns at once while the name is empty, so polling only starts once a name exists.
		while (string.IsNullOrEmpty (PersistentDataController.Instance.User.Name))
			yield return null;

		StartCoroutine (ConstantGetCoroutine ());
	}

	IEnumerator ConstantGetCoroutine ()
	{
		// A ban active at this point ends the coroutine, so no polling happens in this run of it.
		if (PersistentDataController.Instance.User.DisableChatTillTime > GeneralService.Instance.ServerTimestamp)
			yield break;

		float t = 0f;

		int channel = PersistentDataController.Instance.UserPref.LastChatChannel;
		// With no saved channel, the language enum's integer is used as the channel, clamped to
		// the allowed range. Example: language value 7 and MaxChatChannel 5 give channel 5.
		if (channel <= 0)
			channel = Mathf.Clamp ((int)PersistentDataController.Instance.User.PreferredLanguage, 1, PersistentDataController.Instance.User.MaxChatChannel);
		
		Get (channel);
		while (_isGetting)
			yield return new WaitForSeconds (1f);
		
		while (true) 
		{
			// If no reply has set _curChannel yet, it is still -1 and the clamp turns it into
			// channel 1.
			Get (Mathf.Clamp (_curChannel, 1, PersistentDataController.Instance.User.MaxChatChannel));
			while (_isGetting)
				yield return new WaitForSeconds (1f);

			t = 0f;

			while (t < _waitTime) 
			{
				t += Time.unscaledDeltaTime;
				yield return null;
			}
		}
	}

	/// <summary>
	/// The unit data is sent as JSON text inside the message body; receivers restore its escaped
	/// quotes before unescaping.
	/// </summary>
	public void UnitBroadcast (UserUnitData userUnitData, UserUnitChatBroadcastType type)
	{
		if (_conState == ConnectionStateEnum.Disconnected || _curChannel < 0)
			return;

		var msg = new UserUnitChatBroadcast ();
		msg.Type = type;
		msg.UserName = PersistentDataController.Instance.User.Name;
		msg.UserUnit = userUnitData;
		
		SendAndGet (JsonConvert.SerializeObject (msg), _curChannel, ChatMessageTypeEnum.UnitBroadcast);
	}

	public void Get (int channel)
	{
		// Returning here leaves _isGetting unchanged, so the polling loop does not wait on a
		// request that was never made.
		if (PersistentDataController.Instance.User.DisableChatTillTime > GeneralService.Instance.ServerTimestamp || string.IsNullOrEmpty(PersistentDataController.Instance.User.Name))
			return;
		
		_isGetting = true;

		var form = new UnityEngine.WWWForm ();
		// A new IV is made for every request and sent in the form next to the ciphertext it was
		// used for.
		var iv = SolvaraAES.Instance.GenerateEncryptionVectorString ();
		form.AddField ("iv", iv);

		var data = new Hashtable ()
		{
			{"user", PersistentDataController.Instance.User.MongoId},
			{"userName", PersistentDataController.Instance.User.Name},
			{"channel", channel}
		};
		var serialized = JsonConvert.SerializeObject (data);
		form.AddField ("data", SolvaraAES.Instance.Encrypt (serialized, iv));

		var url = GameGlobals.ChatServerAddr + "/chatGet.php";
		var jobFunc = new Func<WWW,bool> (delegate(WWW www) 
		{
			// A transport error leaves _conState as it was and raises no event.
			if(www.error != null)
			{
				Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				_isGetting = false;
				return true;
			}

			if(www.text.StartsWith("error"))
			{
				_conState = ConnectionStateEnum.Disconnected;
				if(Debug.isDebugBuild)
					Debug.LogError("Call to " + www.url + " failed: " + www.text);

				if(OnChannelUpdate != null)
					OnChannelUpdate();
				_isGetting = false;
				return true; //break out of recurrent call
			}

			if(www.text.StartsWith("banned:")) //special case
			{
				// All non-digit characters are stripped and the rest is parsed as the ban end
				// time, compared against the server timestamp. If parsing fails, TryParse writes 0
				// there. Processing then stops without JSON parsing of the "banned:" text.
				int.TryParse (Regex.Replace (www.text, "[^0-9]", string.Empty), out PersistentDataController.Instance.User.DisableChatTillTime);
				if(OnChatBan != null)
					OnChatBan ();
				_isGetting = false;
				return true;
			}
				
			// The reply body is parsed as plain JSON as it arrives.
			string decrypted = www.text; 

			var returnData = JsonConvert.DeserializeObject<ReturnData> (decrypted);

			_conState = returnData.IsNewConn ? ConnectionStateEnum.JustConnected : ConnectionStateEnum.Connected;
			// A welcome line is added on the first reply, on a channel switch, or when the server
			// reports a new connection.
			if(_curChannel != channel || returnData.IsNewConn)
			{
				string welcome = string.Empty;
				if (PersistentDataController.Instance.User.PreferredLanguage == Language.ChineseSimplified)
					welcome = "已连线至频道" + channel;
				else if (PersistentDataController.Instance.User.PreferredLanguage == Language.ChineseTraditional)
					welcome = "已連線至頻道" + channel;
				else
					welcome = "Connected to channel " + channel;
				
				_messages.Add(new ChatMessage {Msg = welcome, Sender = "System", Type = ChatMessageTypeEnum.System, MicroTS = 0f});
			}
			_curChannel = channel;

			if (returnData.Msgs != null) 
			{
				// The increment clause runs Regex.Unescape after every pass of the body, including
				// passes ended by continue.
				for(int i =0; i < returnData.Msgs.Count; returnData.Msgs [i].Msg = Regex.Unescape(returnData.Msgs [i].Msg), i++)
				{
					//replace this first otherwise Unescape will collapse the escapes characters making this method unusable. 
					if(returnData.Msgs [i].Type == ChatMessageTypeEnum.UnitBroadcast)
						returnData.Msgs [i].Msg = returnData.Msgs [i].Msg.Replace("\\\"", "\"");
					
					else if(returnData.Msgs [i].Type == ChatMessageTypeEnum.Whisper)
					{
						// Whispers skip only the overlay check; they are still unescaped and
						// stored.
						continue;
					}
					else if(returnData.Msgs [i].Type == ChatMessageTypeEnum.ServerBroadcastWOverlay)
					{
						// The listener gets the message before its Unescape step runs, since that
						// happens in the loop's increment clause.
						if (OnSystemBroadcast != null)
							OnSystemBroadcast (returnData.Msgs [i]);
					}
				}

				// When the total exceeds MaxMsgStored, the oldest entries are removed so that
				// exactly MaxMsgStored remain.
				_messages.AddRange (returnData.Msgs);
				if(_messages.Count > MaxMsgStored)
				{			
					HeadMsgIdx += _messages.Count - MaxMsgStored;
					_messages.RemoveRange(0, _messages.Count - MaxMsgStored);
				}
			}

			_isGetting = false;

			if(OnChannelUpdate != null)
				OnChannelUpdate();

			return true;
		});

		WWWUtility.RepeatIfUnsucessfulJob (url, form, jobFunc);
	}

	/// <summary>
	/// Only the first whisper id is used, as the label of the local echo of the sent message.
	/// </summary>
	public void SendAndGet(string msg, int channel, ChatMessageTypeEnum chatType = ChatMessageTypeEnum.Channel, string[] whisperIds = null)
	{
		if (PersistentDataController.Instance.User.DisableChatTillTime > GeneralService.Instance.ServerTimestamp)
			return;
		
		var form = new UnityEngine.WWWForm ();
		var iv = SolvaraAES.Instance.GenerateEncryptionVectorString ();
		form.AddField ("iv", iv);

		var data = new Hashtable ()
		{
			{"userName", PersistentDataController.Instance.User.Name},
			{"msg", msg},
			{"whisperList", whisperIds},
			{"chatType", chatType},
			{"channel", channel},
		};
		var serialized = JsonConvert.SerializeObject (data);
		form.AddField ("data", SolvaraAES.Instance.Encrypt (serialized, iv));

		var url = GameGlobals.ChatServerAddr + "/chatSendNGet.php";
		var jobFunc = new Func<WWW,bool> (delegate(WWW www) 
		{
			if(www.error != null)
			{
				Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				// Here a transport error returns false, while Get returns true in the same case.
				return false;
			}

			if(www.text.StartsWith("error"))
			{
				_conState = ConnectionStateEnum.Disconnected;
				if(Debug.isDebugBuild)
					Debug.LogError("Call to " + www.url + " failed: " + www.text);

				if(OnChannelUpdate != null)
					OnChannelUpdate();
				return true; //break out of recurrent call
			}

			if(www.text.StartsWith("banned:")) //special case
			{
				int.TryParse (Regex.Replace (www.text, "[^0-9]", string.Empty), out PersistentDataController.Instance.User.DisableChatTillTime);
				if(OnChatBan != null)
					OnChatBan();
				return true;
			}

			string decrypted = www.text; 	

			var returnData = JsonConvert.DeserializeObject<ReturnData> (decrypted);

			_conState = returnData.IsNewConn ? ConnectionStateEnum.JustConnected : ConnectionStateEnum.Connected;
			if(_curChannel != channel || returnData.IsNewConn)
			{
				string welcome = string.Empty;
				if (PersistentDataController.Instance.User.PreferredLanguage == Language.ChineseSimplified)
					welcome = "已连线至频道" + channel;
				else if (PersistentDataController.Instance.User.PreferredLanguage == Language.ChineseTraditional)
					welcome = "已連線至頻道" + channel;
				else
					welcome = "Connected to channel " + channel;
				
				_messages.Add(new ChatMessage {Msg = welcome, Sender = "System", Type = ChatMessageTypeEnum.System, MicroTS = 0f});
			}
			_curChannel = channel;

			if(whisperIds != null)
			{
				if(returnData.Msgs == null)
					returnData.Msgs = new List<ChatMessage>();
				// The echo goes first in the batch, so it is shown before the server's messages
				// and is run through Regex.Unescape like them.
				returnData.Msgs.Insert(0, new ChatMessage{Msg = msg, Sender = "To: " +  whisperIds[0], Type = ChatMessageTypeEnum.Whisper, MicroTS = 0f});
			}

			if (returnData.Msgs != null) 
			{
				for(int i =0; i < returnData.Msgs.Count; returnData.Msgs [i].Msg = Regex.Unescape(returnData.Msgs [i].Msg), i++)
				{
					//replace this first otherwise Unescape will collapse the escapes characters making this method unusable. 
					if(returnData.Msgs [i].Type == ChatMessageTypeEnum.UnitBroadcast)
						returnData.Msgs [i].Msg = returnData.Msgs [i].Msg.Replace("\\\"", "\"");

					else if(returnData.Msgs [i].Type == ChatMessageTypeEnum.Whisper)
					{
						continue;
					}
					else if(returnData.Msgs [i].Type == ChatMessageTypeEnum.ServerBroadcastWOverlay)
					{
						if (OnSystemBroadcast != null)
							OnSystemBroadcast (returnData.Msgs [i]);
					}
				}

				_messages.AddRange (returnData.Msgs);
				if(_messages.Count > MaxMsgStored)
				{			
					HeadMsgIdx += _messages.Count - MaxMsgStored;
					_messages.RemoveRange(0, _messages.Count - MaxMsgStored);
				}
			}

			// This clears the flag the polling coroutine waits on, even though this method never
			// sets it.
			_isGetting = false;
			if(OnChannelUpdate != null)
				OnChannelUpdate();

			return true;
		});

		WWWUtility.RepeatIfUnsucessfulJob (url, form, jobFunc);
	}
		

	/// <summary>
	/// Adds a message locally without contacting the server; the list is not trimmed here, so it
	/// may exceed MaxMsgStored until the next reply adds messages.
	/// </summary>
	public void InsertMsg(string sender, string msg, ChatMessageTypeEnum chatType = ChatMessageTypeEnum.Channel)
	{		
		if (PersistentDataController.Instance.User.DisableChatTillTime > GeneralService.Instance.ServerTimestamp)
			return;
		
		_messages.Add (new ChatMessage{ Msg = msg, Sender = sender, Type = chatType, MicroTS = 0f});
		if(OnChannelUpdate != null)
			OnChannelUpdate();
	}
}
