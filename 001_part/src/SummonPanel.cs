using TMPro;
using UnityEngine;

/// <summary>
/// The summon shop: a gem (premium) summon and an orb summon, one unit or a batch at a time. The
/// summoned units play in the summon animation; the highlights button lists the featured units.
/// </summary>
public class SummonPanel : NonStackablePanel<SummonPanel>
{
	/// <summary>
	/// Units in one multi summon.
	/// </summary>
	private const int MultiSummonCount = 10;

	public tk2dUIItem SummonBtn;

	[SerializeField]
	private tk2dUIItem _multiSummonBtn;
	[SerializeField]
	private TextMeshPro _summonCostTextMesh;
	[SerializeField]
	private TextMeshPro _multiSummonCostTextMesh;
	/// <summary>
	/// One banner per gacha type, in the order of UserUnitDataService.GachaType.
	/// </summary>
	[SerializeField]
	private GameObject[] _summonScrollItems;
	[SerializeField]
	private tk2dUIItem _gemSummonTabBtn;
	[SerializeField]
	private tk2dUIItem _orbSummonTabBtn;
	[SerializeField]
	private tk2dUIItem _highlightsBtn;

	private bool _isInitialised;
	private UserUnitDataService.GachaType _gachaType = UserUnitDataService.GachaType.Gem;

	/// <summary>
	/// The banner of the gacha type selected.
	/// </summary>
	public GameObject ActiveSummonScrollItem
	{
		get { return _summonScrollItems[(int)_gachaType]; }
	}

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
			SummonBtn.OnClick += () => Summon(1);
			_multiSummonBtn.OnClick += () => Summon(MultiSummonCount);
			_gemSummonTabBtn.OnClick += () => SelectGachaType(UserUnitDataService.GachaType.Gem);
			_orbSummonTabBtn.OnClick += () => SelectGachaType(UserUnitDataService.GachaType.Orb);
			_highlightsBtn.OnClick += () => SolvaraMonoSingletonPanel<SummonHighlightsPanel>.Instance.AnimateIn();
			SolvaraMonoSingleton<UserUnitDataService>.Instance.OnGachaComplete += HandleOnGachaComplete;
		}

		SelectGachaType(_gachaType);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Summon);
	}

	protected override void OnDestroy()
	{
		if (_isInitialised && SolvaraMonoSingleton<UserUnitDataService>.Reference)
			SolvaraMonoSingleton<UserUnitDataService>.Reference.OnGachaComplete -= HandleOnGachaComplete;
		base.OnDestroy();
	}

	/// <summary>
	/// The tutorial's summon is a single gem summon; everything else on the panel is locked until
	/// GachaTutorialCompleted.
	/// </summary>
	public void GachaTutorialSetup()
	{
		SelectGachaType(UserUnitDataService.GachaType.Gem);
		SetOtherBtnsEnabled(false);
	}

	public void GachaTutorialCompleted()
	{
		SetOtherBtnsEnabled(true);
	}

	private void SetOtherBtnsEnabled(bool isEnabled)
	{
		_backBtn.enabled = isEnabled;
		_multiSummonBtn.enabled = isEnabled;
		_gemSummonTabBtn.enabled = isEnabled;
		_orbSummonTabBtn.enabled = isEnabled;
		_highlightsBtn.enabled = isEnabled;
	}

	private void SelectGachaType(UserUnitDataService.GachaType gachaType)
	{
		_gachaType = gachaType;
		for (int i = 0; i < _summonScrollItems.Length; i++)
		{
			_summonScrollItems[i].SetActive(i == (int)gachaType);
		}
		_summonCostTextMesh.text = SummonCost(1).ToString();
		_multiSummonCostTextMesh.text = SummonCost(MultiSummonCount).ToString();
	}

	private int SummonCost(int count)
	{
		return (_gachaType == UserUnitDataService.GachaType.Gem ? GameGlobals.GemGachaCost : GameGlobals.OrbGachaCost) * count;
	}

	/// <summary>
	/// Refuses the summon when the currency is short; gems can be bought from there.
	/// </summary>
	private void Summon(int count)
	{
		UserCurrencies currencies = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies;
		if (_gachaType == UserUnitDataService.GachaType.Gem && currencies.Gems < SummonCost(count))
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Summon", "Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandlePurchaseGemOnClick;
			return;
		}
		if (_gachaType == UserUnitDataService.GachaType.Orb && currencies.Orbs < SummonCost(count))
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Summon", "Not enough orbs!\nBattle with friends to earn more.", "Ok", null, true, false);
			return;
		}

		SolvaraMonoSingleton<UserUnitDataService>.Instance.GachaUnit(_gachaType, count);
	}

	private void HandlePurchaseGemOnClick()
	{
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}

	private void HandleOnGachaComplete(UserUnitDataService.GachaReturnData returnData)
	{
		SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
		SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = returnData.Units;
		SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();

		for (int i = 0; i < returnData.Units.Length; i++)
		{
			if (SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(returnData.Units[i].UnitNum).IsToastWhenSummon > 0)
				SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(returnData.Units[i], UserUnitChatBroadcastType.Summon);
		}
	}
}
