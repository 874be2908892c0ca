using TMPro;
using UnityEngine;

/// <summary>
/// The banner that opens an Arena or Duel battle: the local player's name against the opponent's.
/// </summary>
public class UIPvpStartTitleAnimation : BaseTitleAnimation
{
	[SerializeField]
	private TextMeshPro _playerNameTextMesh;
	[SerializeField]
	private TextMeshPro _opponentNameTextMesh;

	protected override void PrepareTitle()
	{
		_playerNameTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
		_opponentNameTextMesh.text = CoreGameManager.Setup.OpponentName;
	}
}
