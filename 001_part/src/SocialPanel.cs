/*
 * Buttons are wired once, on the first AnimateIn. The friend count, the player's own code and the
 * referral button's visibility are refreshed from the persisted user on every opening. Both list
 * buttons open the same FriendListPanel, which differs only by Mode.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Friends hub: opens the friend and request lists, sends a friend request by name, shows the
/// player's own promo code and takes a referral code.
/// </summary>
public class SocialPanel : NonStackablePanel<SocialPanel>
{
	[SerializeField]
	private tk2dUIItem _friendsBtn;
	[SerializeField]
	private tk2dUIItem _requestsBtn;
	[SerializeField]
	private TextMeshProTextInput _searchNameInput;
	[SerializeField]
	private tk2dUIItem _searchAndAddBtn;
	[SerializeField]
	private TextMeshPro _friendCountTextMesh;
	[SerializeField]
	private TextMeshPro _promoCodeTextMesh;
	[SerializeField]
	private tk2dUIItem _enterReferralBtn;

	/// <summary>
	/// Guards the one-time wiring below, so reopening the panel does not stack duplicate click
	/// handlers.
	/// </summary>
	private bool _isInitialised;

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
			_friendsBtn.OnClick += () => ShowFriendList(FriendListPanel.DisplayTypeEnum.FriendsView);
			_requestsBtn.OnClick += () => ShowFriendList(FriendListPanel.DisplayTypeEnum.Requests);
			_searchAndAddBtn.OnClick += HandleSearchAndAddBtnOnClick;
			_enterReferralBtn.OnClick += () =>
			{
				SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.AnimateIn(0f);
				// The mode is set on every click, so a panel last used for account restore comes
				// back in promo mode with empty fields.
				SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.SetDisplayType(PromoCodePanel.Mode.PromoCode);
			};
		}

		UserData user = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
		// For example, 12 active friends and a limit of 50 show "12/50".
		_friendCountTextMesh.text = user.Friends.Active.Count + "/" + user.FriendLimit;
		_promoCodeTextMesh.text = user.GeneratePromoCode();
		// A referral can be claimed once per account.
		_enterReferralBtn.gameObject.SetActive(!user.ReferralClaimed);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Social);
	}

	private void ShowFriendList(FriendListPanel.DisplayTypeEnum mode)
	{
		SolvaraMonoSingletonPanel<FriendListPanel>.Instance.Mode = mode;
		SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
	}

	private void HandleSearchAndAddBtnOnClick()
	{
		// The trimmed name is captured by the callback, so the dialog still names who was asked
		// after the input has been cleared.
		string name = _searchNameInput.Text.Trim();
		if (name.Length <= 0)
			return;

		SolvaraMonoSingleton<UserDataService>.Instance.FriendSearchAndAdd(name, () =>
		{
			// The input is cleared only once the request completes, so the typed name stays
			// visible until then.
			_searchNameInput.Text = string.Empty;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social", "Friend request sent to " + name + "!", "Ok", null, true, false);
		});
	}
}
