using TMPro;
using UnityEngine;

/// <summary>
/// Details of another player: name, level and leader unit. With AllowAddFriend set it offers a
/// friend request, unless that player is already a friend or requested. Set FriendDataToDisplay
/// before AnimateIn.
/// </summary>
public class FriendDetailPanel : StackablePanel<FriendDetailPanel>
{
	[SerializeField]
	private TextMeshPro _nameTextMesh;
	[SerializeField]
	private TextMeshPro _levelTextMesh;
	[SerializeField]
	private TeamPanelUnitIcon _leaderUnitIcon;
	[SerializeField]
	private tk2dUIItem _addFriendBtn;

	private bool _isInitialised;

	public FriendData FriendDataToDisplay { get; set; }

	/// <summary>
	/// Cleared on every close, so only the caller that sets it gets the button.
	/// </summary>
	public bool AllowAddFriend { get; set; }

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => AnimateOut(false);
			_addFriendBtn.OnClick += HandleAddFriendBtnOnClick;
		}

		_nameTextMesh.text = FriendDataToDisplay.Name;
		_levelTextMesh.text = "Lv " + FriendDataToDisplay.CalculateCurLvl();
		_leaderUnitIcon.AssociatedUserUnit = FriendDataToDisplay.LeaderUnit;
		if (FriendDataToDisplay.LeaderUnit != null)
		{
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(FriendDataToDisplay.LeaderUnit.UnitNum);
			_leaderUnitIcon.IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(FriendDataToDisplay.LeaderUnit.UnitNum), FriendDataToDisplay.LeaderUnit.UnitNum.ToString());
			_leaderUnitIcon.LevelTextMesh.text = "Lv " + FriendDataToDisplay.LeaderUnit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
		}

		_addFriendBtn.gameObject.SetActive(AllowAddFriend && !IsKnown(FriendDataToDisplay));
	}

	public override void AnimateOut(bool setInactive = false)
	{
		AllowAddFriend = false;
		base.AnimateOut(setInactive);
	}

	/// <summary>
	/// True for the player themself, a friend, or a request either way, matched by MongoId.
	/// </summary>
	private bool IsKnown(FriendData friendData)
	{
		UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		if (friendData.MongoId == user.MongoId)
			return true;

		foreach (var list in new[] { user.Friends.Active, user.Friends.PendingOtherApproval, user.Friends.PendingSelfApproval })
		{
			if (list.Exists(x => x.MongoId == friendData.MongoId))
				return true;
		}
		return false;
	}

	private void HandleAddFriendBtnOnClick()
	{
		_addFriendBtn.gameObject.SetActive(false);
		SolvaraMonoSingleton<UserDataService>.Instance.CreateFriendRequest(FriendDataToDisplay, (success, msg) =>
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			if (success)
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social", "Friend request sent!", "Ok", null, true, false);
			else
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg.Replace("error: ", string.Empty), "Ok", null, true, false);
		});
	}
}
