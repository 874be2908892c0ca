/*
 * Holds the four text fields of one leaderboard row, which the leaderboards tab fills in.
 */
using UnityEngine;
using TMPro;

public class BattleTowerLeaderboardsTabScrollItem : SolvaraMonoBehaviour {

	public TextMeshPro RankingTextMesh;
	public TextMeshPro NameTextMesh;
	public TextMeshPro TurnsTextMesh;
	public TextMeshPro StageTextMesh;
}
