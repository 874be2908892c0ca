using TMPro;
using UnityEngine;

/// <summary>
/// Congratulates the player on reaching NewLevel and shows the team cost that level allows. Set
/// NewLevel before AnimateIn.
/// </summary>
public class UserLevelUpDialogPanel : StackablePanel<UserLevelUpDialogPanel>
{
	[SerializeField]
	private TextMeshPro _levelTextMesh;
	[SerializeField]
	private TextMeshPro _teamCostTextMesh;
	[SerializeField]
	private tk2dUIItem _okBtn;
	[SerializeField]
	private AudioClip _levelUpSfx;

	private bool _isInitialised;

	public int NewLevel { get; set; }

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_okBtn.OnClick += () => AnimateOut(false);
		}

		_levelTextMesh.text = "Level " + NewLevel;
		_teamCostTextMesh.text = "Max team cost: " + UserData.CalculateTeamCost(NewLevel);
		tk2dUIAudioManager.Instance.Play(_levelUpSfx);
	}
}
