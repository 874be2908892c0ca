using System.Text;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

/// <summary>
/// The chat overlay: a full frame listing the current channel's messages, opened from the world
/// chat buttons and closed with its own button. The map does not pan while it is up.
/// </summary>
public class ChatInterface : SolvaraMonoSingleton<ChatInterface>
{
	public GameObject FullFrameGO;
	public tk2dUIItem CloseBtn;
	public TextMeshPro MessagesTextMesh;

	bool _isFullFrameShowing;

	public bool IsFullFrameShowing { get { return _isFullFrameShowing; } }

	void Start()
	{
		if (CloseBtn != null)
			CloseBtn.OnClick += CloseFullFrame;

		SolvaraMonoSingleton<ChatService>.Instance.OnChannelUpdate += RefreshMessages;
	}

	protected override void OnDestroy()
	{
		if (SolvaraMonoSingleton<ChatService>.Reference != null)
			SolvaraMonoSingleton<ChatService>.Instance.OnChannelUpdate -= RefreshMessages;

		base.OnDestroy();
	}

	public void OpenFullFrame()
	{
		_isFullFrameShowing = true;
		if (FullFrameGO != null)
			FullFrameGO.SetActive(true);

		RefreshMessages();
	}

	void CloseFullFrame()
	{
		_isFullFrameShowing = false;
		if (FullFrameGO != null)
			FullFrameGO.SetActive(false);
	}

	/// <summary>
	/// One line per stored message, oldest first, as "Sender: message"; a unit broadcast, whose body
	/// is a UserUnitChatBroadcast, as "Name summoned|captured|evolved Unit".
	/// </summary>
	void RefreshMessages()
	{
		if (!_isFullFrameShowing || MessagesTextMesh == null)
			return;

		var sb = new StringBuilder();
		foreach (var message in SolvaraMonoSingleton<ChatService>.Instance.Messages)
		{
			if (message.Type == ChatService.ChatMessageTypeEnum.UnitBroadcast)
			{
				var broadcast = JsonConvert.DeserializeObject<UserUnitChatBroadcast>(message.Msg);
				string verb = broadcast.Type == UserUnitChatBroadcastType.Summon ? " summoned " : broadcast.Type == UserUnitChatBroadcastType.Capture ? " captured " : " evolved ";
				sb.Append(broadcast.UserName).Append(verb).Append(SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(broadcast.UserUnit.UnitNum).Name).Append('\n');
			}
			else
				sb.Append(message.Sender).Append(": ").Append(message.Msg).Append('\n');
		}
		MessagesTextMesh.text = sb.ToString();
	}
}
