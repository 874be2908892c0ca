/*
 * Shows a base unit beside its first evolved form, lets the player pick material units of the same
 * rarity from a grid, and submits the evolution. AnimateIn does one-time setup (sprite ids, grid
 * events, tall-screen layout, button handlers, the evolve-complete subscription), then refreshes
 * stats, portraits and the level warning for UserBaseUnit each time the panel is shown, so
 * UserBaseUnit must be set first. Grid clicks toggle entries in _selectedUnits and call UpdateUI,
 * which recolours the requirement texts and rebuilds the grid list through
 * FilterSelectedUnitsList. The evolve button checks level, coins and material count, warns about
 * team cost, and opens a confirm dialog; Ok hands data to FusionAnimationPanel and calls
 * EvolveUnit, whose completion event updates the leader, the animation and the ownership records.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EvolvePanel : NonStackablePanel<EvolvePanel>
{
	[SerializeField]
	private tk2dUIItem _sortBtn;
	[SerializeField]
	private TextMeshPro _sortBtnText;
	[SerializeField]
	private UnitStatsPane _baseUnitStats;
	[SerializeField]
	private SpriteRenderer _baseUnitPortrait;
	[SerializeField]
	private tk2dSprite _baseUnitPortraitShadow;
	[SerializeField]
	private UnitStatsPane _evolveUnitStats;
	[SerializeField]
	private SpriteRenderer _evolvedUnitPortrait;
	[SerializeField]
	private tk2dSprite _evolvedUnitPortraitShadow;
	public tk2dUIItem EvolveBtn;
	[SerializeField]
	private tk2dSlicedSprite _evolveBtnFrame;
	[SerializeField]
	private TextMeshPro _unitsRequiredTitleTextMesh;
	[SerializeField]
	private TextMeshPro _unitsRequiredValueTextMesh;
	[SerializeField]
	private TextMeshPro _coinsRequiredTextMesh;
	[SerializeField]
	private UnitsSelectionGrid _unitsSelectionGrid;
	[SerializeField]
	private TextMeshPro _noAvailUnitsTextMesh;
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;
	[SerializeField]
	private Transform _btmMaskTransform;
	[SerializeField]
	private Transform _acceptBtnBarTransform;

	/// <summary>
	/// Sprite ids shared by every instance; -1 means not yet looked up, and AnimateIn fills all
	/// four at once from the grid's icon template.
	/// </summary>
	private static int _unknownIconSpriteId = -1;
	private static int _selectedOverlayIconSpriteId = -1;
	private static int _lockedOverlayIconSpriteId = -1;
	private static int _leaderOverlayIconSpriteId = -1;

	/// <summary>
	/// Game data for UserBaseUnit, reloaded on every AnimateIn; UpdateUI, the filter and the button
	/// handlers all read it, so none of them may run before the first AnimateIn.
	/// </summary>
	private UnitData _gameUnitData;
	/// <summary>
	/// Set by the caller before AnimateIn; the back button sets it to null.
	/// </summary>
	public UserUnitData UserBaseUnit { get; set; }
	/// <summary>
	/// Guards the one-time setup, since every += in it would add a second invocation if AnimateIn
	/// ran it again.
	/// </summary>
	private bool _isInitialised;

	/// <summary>
	/// Units shown in the grid, in grid index order; rebuilt by FilterSelectedUnitsList.
	/// </summary>
	private List<UserUnitData> _selectionGridUnitList;
	/// <summary>
	/// Material units the player picked; cleared on show unless returning from
	/// UnitDescriptionPanel, and again after an evolve completes.
	/// </summary>
	private List<UserUnitData> _selectedUnits;

	public List<UserUnitData> SelectedUnits
	{
		get
		{
			return _selectedUnits;
		}
	}
	public UnitsSelectionGrid UnitsSelectionGrid
	{
		get
		{
			return _unitsSelectionGrid;
		}
	}
	public override void AnimateIn(float offset = 0.0f)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_selectionGridUnitList = new List<UserUnitData>(30);
			_selectedUnits = new List<UserUnitData>(6);

			// The ids are static, so the name lookups run once per process even if several panels
			// initialise.
			if (_unknownIconSpriteId < 0)
			{
				_unknownIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
				_selectedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
				_lockedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
			}

			// The grid raises both events with an icon index, which the handlers use as an index
			// into _selectionGridUnitList.
			_unitsSelectionGrid.OnUnitClicked += HandleSelectionGridOnUnitClicked;
			_unitsSelectionGrid.OnUnitIconNeedUpdate += HandleOnSelectionGridOnUnitIconNeedUpdate;
			_unitsSelectionGrid.Initialise();

			// Height over width above 1.75 counts as a tall screen, e.g. 1125x2436 gives 2.165;
			// the mask and button bar move down 255 units while the frame and visible scroll
			// length grow by the same 255, so the grid fills the extra height.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				// (iPhoneX ratio)
				Vector3 localPosition = _btmMaskTransform.localPosition;
				localPosition.y -= 255.0f;
				_btmMaskTransform.localPosition = localPosition;
				localPosition = _acceptBtnBarTransform.localPosition;
				localPosition.y -= 255.0f;
				_acceptBtnBarTransform.localPosition = localPosition;
				// The frame's dimensions pass through the same Vector3 local before being written
				// back.
				localPosition = _backgroundFrame.dimensions;
				localPosition.y += 255.0f;
				_backgroundFrame.dimensions = localPosition;
				_unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255.0f;
			}

			// Returns to UnitsInventoryPanel in base-unit selection mode and clears UserBaseUnit,
			// so a new base unit must be set before this panel is shown again.
			_backBtn.OnClick +=
				delegate
				{
					SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainEvolveUnit;
					SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn(0.0f);
					UserBaseUnit = null;
				};
			_sortBtn.OnClick += HandleSortBtnOnClick;
			EvolveBtn.OnClick += HandleEvolveBtnOnClick;

			SolvaraMonoSingleton<UserUnitDataService>.Instance.OnEvolveComplete += HandleOnEvolveComplete;
		}

		// Keeps the picks when the description panel's back button led here, so inspecting a unit
		// does not lose the selection; any other entry starts empty.
		if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall != this)
		{
			_selectedUnits.Clear();
		}

		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		// SortColours is indexed by the filter enum's integer value.
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		_gameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(UserBaseUnit.UnitNum);
		// Shows the base unit's stats with zero for every extra value.
		_baseUnitStats.UpdateUIWithAddition(_gameUnitData, UserBaseUnit, 0, 0.0f, 0.0f, 0.0f, 0.0f);

		Sprite portraitSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UserBaseUnit.UnitNum);
		if (portraitSprite != null)
		{
			_baseUnitPortrait.gameObject.SetActive(true);
			_baseUnitPortraitShadow.gameObject.SetActive(true);

			_baseUnitPortrait.sprite = portraitSprite;
			Vector3 sc2 = _baseUnitPortraitShadow.scale;
			// Shadow width is the portrait width divided by the shadow sprite's own width, times
			// 1.2, times the portrait's y scale; a portrait 4 units wide over a 2-unit shadow at
			// scale 1 gives 4 / 2 * 1.2 * 1 = 2.4, a shadow 20% wider than the portrait.
			sc2.x = _baseUnitPortrait.sprite.bounds.size.x / _baseUnitPortraitShadow.CurrentSprite.boundsData[1].x * 1.2f * _baseUnitPortrait.transform.localScale.y;
			_baseUnitPortraitShadow.scale = sc2;
		}
		else
		{
			_baseUnitPortrait.gameObject.SetActive(false);
			_baseUnitPortraitShadow.gameObject.SetActive(false);
		}

		// Below max level the level text turns red and a dialog warns, but the panel still opens;
		// the evolve button checks the level again.
		if(UserBaseUnit.CalculateCurLvl(_gameUnitData.ExpCurve, _gameUnitData.MaxLvl) < _gameUnitData.MaxLvl)
		{
			_baseUnitStats.LevelTextMesh.color = SolvaraColor.Red;

			// show warning popup
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", "Note: This Sphere needs to be at maximum level to evolve", "Ok", null, true, false);
		}    
		else
		{
			_baseUnitStats.LevelTextMesh.color = Color.white;
		}

		// With no evolved forms the evolve-side widgets are hidden and UpdateUI is skipped, so the
		// requirement texts keep whatever they showed before.
		if (_gameUnitData.EvolvedForms.Length > 0)
		{
			int evolvePathIdx = 0;
			EvolveData evolveData = _gameUnitData.EvolvedForms[evolvePathIdx];
			UnitData evolveToUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveData.EvolveToUnitNum);
			// The target counts as unlocked once the player has ever owned it; otherwise its stats
			// show as unknown and its portrait is drawn black.
			bool unlocked = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Contains(evolveData.EvolveToUnitNum);
			if (unlocked)
			{
				// Previews the evolved unit at level 1 with each bless value scaled by the base
				// unit's multiplier and floored, e.g. HpBless 10 with HPBlessMult 0.5 gives 5.
				_evolveUnitStats.UpdateUI(evolveToUnitData, UserBaseUnit.AttrType, 1, 0, Mathf.FloorToInt(UserBaseUnit.HpBless * _gameUnitData.HPBlessMult), Mathf.FloorToInt(UserBaseUnit.AtkBless * _gameUnitData.AtkBlessMult), Mathf.FloorToInt(UserBaseUnit.SpdBless * _gameUnitData.SpdBlessMult), Mathf.FloorToInt(UserBaseUnit.RecBless * _gameUnitData.RecBlessMult));
			}
			else
			{
				_evolveUnitStats.UpdateUIUnknown(evolveToUnitData);
			}

			portraitSprite = null;
			portraitSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(evolveData.EvolveToUnitNum);
			if (portraitSprite != null)
			{
				_evolvedUnitPortrait.gameObject.SetActive(true);
				_evolvedUnitPortraitShadow.gameObject.SetActive(true);

				_evolvedUnitPortrait.sprite = portraitSprite;
				Vector3 sc2 = _evolvedUnitPortraitShadow.scale;
				sc2.x = _evolvedUnitPortrait.sprite.bounds.size.x / _evolvedUnitPortraitShadow.CurrentSprite.boundsData[1].x * 1.2f * _evolvedUnitPortrait.transform.localScale.y;
				_evolvedUnitPortraitShadow.scale = sc2;

				if (unlocked)
				{
					_evolvedUnitPortrait.color = Color.white;
				}
				else
				{
					_evolvedUnitPortrait.color = Color.black;
				}
			}
			else
			{
				_evolvedUnitPortrait.gameObject.SetActive(false);
				_evolvedUnitPortraitShadow.gameObject.SetActive(false);
			}

			// UpdateUI also rebuilds the grid list, so the grid is filled here.
			UpdateUI();
		}
		else
		{
			_evolveUnitStats.gameObject.SetActive(false);
			_evolvedUnitPortrait.gameObject.SetActive(false);
			_evolvedUnitPortraitShadow.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Checks Reference before unsubscribing from the service's singleton during teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		if (SolvaraMonoSingleton<UserUnitDataService>.Reference)
		{
			SolvaraMonoSingleton<UserUnitDataService>.Reference.OnEvolveComplete -= HandleOnEvolveComplete;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Fills one row per evolved form, hides rows past the last form, and resets the grid length
	/// when row 0 is drawn.
	/// </summary>
	private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem)
	{
		if (rowIdx == 0)
		{
			_unitsSelectionGrid.SetContentLength(((_selectionGridUnitList.Count - 1) / 5) + 1);
		}

		if (rowIdx < _gameUnitData.EvolvedForms.Length)
		{
			scrollItem.gameObject.SetActive(true);

			EvolvePanelScrollItem  evolvePanelScrollItem = scrollItem as EvolvePanelScrollItem;
			EvolveData evolveData = _gameUnitData.EvolvedForms[rowIdx];
			UnitData evolveToUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveData.EvolveToUnitNum);
			evolvePanelScrollItem.EvolvedUnitStats.UpdateUI(evolveToUnitData, UserBaseUnit.AttrType, 1, 0, Mathf.FloorToInt(UserBaseUnit.HpBless * _gameUnitData.HPBlessMult), Mathf.FloorToInt(UserBaseUnit.AtkBless * _gameUnitData.AtkBlessMult), Mathf.FloorToInt(UserBaseUnit.SpdBless * _gameUnitData.SpdBlessMult), Mathf.FloorToInt(UserBaseUnit.RecBless * _gameUnitData.RecBlessMult));
		}
		else
		{
			scrollItem.gameObject.SetActive(false);
		}

		UpdateUI();
	}

	private void HandleSortBtnOnClick()
	{
		// Cycles through 9 filter values, wrapping from 8 back to 0.
		int newFilter = (int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1;
		newFilter = newFilter % 9;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = (InventoryFilterEnum)newFilter;
		// The user's unit list is re-sorted before the grid list is rebuilt, so the grid follows
		// the new order.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		FilterSelectedUnitsList();
		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}
	/// <summary>
	/// Takes the user's units in their current order, leaving out the base unit itself, units whose
	/// MaxLvl is 1, and units whose rarity differs from the base unit's, then resizes and refreshes
	/// the grid.
	/// </summary>
	private void FilterSelectedUnitsList()
	{
		_selectionGridUnitList.Clear();
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++)
		{
			UserUnitData unit = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i];

			// Compared by reference, so only this exact unit object is left out.
			if (UserBaseUnit == unit)
			{
				continue;
			}

			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unit.UnitNum);
			if(unitData.MaxLvl == 1)
			{
				continue;
			}

			if (_gameUnitData.Rarity != unitData.Rarity)
			{
				continue;
			}

			_selectionGridUnitList.Add(unit);
		}

		// Rows of five, rounded up: 12 units give (11 / 5) + 1 = 3 rows; with 0 units, -1 / 5
		// truncates to 0, giving 1 row.
		_unitsSelectionGrid.SetContentLength(((_selectionGridUnitList.Count - 1) / 5) + 1);
		_unitsSelectionGrid.Refresh(true);
	}

	private void HandleOnSelectionGridOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		// Icon 0 serves as the once-per-refresh point to toggle the empty-list message and reset
		// the grid length.
		if (iconIdx == 0)
		{
			if(_selectionGridUnitList.Count <= 0)
			{
				_noAvailUnitsTextMesh.gameObject.SetActive(true);
			}
			else
			{
				_noAvailUnitsTextMesh.gameObject.SetActive(false);
			}
			_unitsSelectionGrid.SetContentLength(((_selectionGridUnitList.Count - 1) / 5) + 1);
		}

		// Icons past the end of the list are hidden and lose their unit.
		if (iconIdx < _selectionGridUnitList.Count)
		{
			icon.gameObject.SetActive(true);

			UserUnitData playerUnitData = _selectionGridUnitList[iconIdx];
			icon.AssociatedPlayerUnitData = playerUnitData;
			tk2dSpriteCollectionData spriteCollectionData = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(playerUnitData.UnitNum);
			// The icon sprite is looked up by the unit number as text; a missing name gives -1 and
			// the unknown sprite id is used instead.
			int unitSpriteIconId = spriteCollectionData.GetSpriteIdByName(playerUnitData.UnitNum.ToString());
			if (unitSpriteIconId != -1)
			{
				icon.Icon.SetSprite(spriteCollectionData, unitSpriteIconId);
			}
			else
			{
				icon.Icon.SetSprite(spriteCollectionData, _unknownIconSpriteId);
			}

			// Team members are greyed, labelled TEAM and get no overlay; others take the first
			// match of leader, locked or selected as their overlay.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(playerUnitData))
			{
				icon.CenterTextMesh.text = "TEAM";
				icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
				icon.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = Color.white;

				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(playerUnitData))
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				}
				else if (playerUnitData.Lock)
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
				}
				else if (_selectedUnits.Contains(playerUnitData))
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
				}
				else
				{
					icon.IconOverlay.gameObject.SetActive(false);
				}
			}

			// The lower text shows the value for the current filter, in the filter's colour.
			icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(playerUnitData);
			icon.LowerTextMesh.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
		}
		else
		{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;
		}
	}

	/// <summary>
	/// Toggles a unit in the selection; a locked unit, the leader, a team member, or an 11th pick
	/// is refused and the icon shakes instead.
	/// </summary>
	private void HandleSelectionGridOnUnitClicked(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		bool cannotSelectUnitEffect = false;

		UserUnitData playerUnitData = icon.AssociatedPlayerUnitData;
		if (playerUnitData.Lock)
		{
			cannotSelectUnitEffect = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(playerUnitData))
		{
			cannotSelectUnitEffect = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(playerUnitData))
		{
			cannotSelectUnitEffect = true;
		}
		else
		{
			if (_selectedUnits.Contains(playerUnitData))
			{
				_selectedUnits.Remove(playerUnitData);
				icon.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				// The cap is 10 while evolving needs exactly Rarity units; extra picks are caught
				// by the evolve button's too-many check.
				if (_selectedUnits.Count < 10)
				{
					_selectedUnits.Add(playerUnitData);
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
				}
				else
				{
					cannotSelectUnitEffect = true;
				}
			}
		}

		if (cannotSelectUnitEffect)
		{
			// No new shake starts while the icon still has a tween, so rapid taps cannot stack
			// shakes and drift it from its place.
			List<Tween> list = Go.tweensWithTarget(icon.transform, true);
			if (list.Count > 0)
			{
				return;
			}

			// Relative moves of +7, -14 and +7 sum to zero, returning the icon to where it started
			// after 0.2 seconds.
			TweenChain shakeTween = new TweenChain();
			shakeTween.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7.0f, 0.0f, 0.0f), true).setEaseType(EaseType.QuadOut)));
			shakeTween.append(Go.to(icon.transform, 0.1f, new TweenConfig().localPosition(new Vector3(-14.0f, 0.0f, 0.0f), true).setEaseType(EaseType.QuadInOut)));
			shakeTween.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7.0f, 0.0f, 0.0f), true).setEaseType(EaseType.QuadIn)));
			shakeTween.play();
		}
		else {
			// Only a successful toggle refreshes the texts and the grid.
			UpdateUI();
		}
	}

	/// <summary>
	/// The button frame turns green only when the selected count equals the rarity exactly and the
	/// coins cover the cost; e.g. rarity 3 with 2 picks shows "2/3" in red and a red frame.
	/// </summary>
	private void UpdateUI()
	{
		if (_gameUnitData.EvolvedForms.Length == 0)
		{
			return;
		}
		bool enoughSameUnitEvolveMaterials = true;
		int evolvePathIdx = 0;

		// Rarity 1 gives "1 STAR MATERIALS", higher values the plural.
		_unitsRequiredTitleTextMesh.text = _gameUnitData.Rarity + (_gameUnitData.Rarity > 1 ? " STARS MATERIALS" : " STAR MATERIALS");
		_unitsRequiredValueTextMesh.text = _selectedUnits.Count + "/" + _gameUnitData.Rarity;
		// "n0" prints the cost with group separators and no decimals, e.g. 12500 as "12,500" in an
		// English culture.
		_coinsRequiredTextMesh.text = _gameUnitData.EvolvedForms[evolvePathIdx].CoinCost.ToString("n0");

		if (_selectedUnits.Count != _gameUnitData.Rarity)
		{
			_unitsRequiredValueTextMesh.color = SolvaraColor.Red;
			enoughSameUnitEvolveMaterials = false;
		}
		else
		{
			_unitsRequiredValueTextMesh.color = SolvaraColor.Green;
		}

		if (_gameUnitData.EvolvedForms[evolvePathIdx].CoinCost <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins)
		{
			_coinsRequiredTextMesh.color = SolvaraColor.Green;
		}
		else
		{
			_coinsRequiredTextMesh.color = SolvaraColor.Red;
			enoughSameUnitEvolveMaterials = false;
		}

		_evolveBtnFrame.SetSprite(enoughSameUnitEvolveMaterials ? "sliceSpriteButtonGreen" : "sliceSpriteButtonRed");

		// Rebuilding the grid redraws every icon, so the selected overlays match _selectedUnits.
		FilterSelectedUnitsList();
	}

	/// <summary>
	/// Checks run in order (max level, coins, too few, too many) and the first one that fails shows
	/// its dialog; only when all pass does the confirm dialog open.
	/// </summary>
	private void HandleEvolveBtnOnClick()
	{
		if (_gameUnitData.EvolvedForms.Length == 0)
		{
			return;
		}
		int evolvePathIdx = 0;

		EvolveData evolveData = _gameUnitData.EvolvedForms[evolvePathIdx];
		if (UserBaseUnit.CalculateCurLvl(_gameUnitData.ExpCurve, _gameUnitData.MaxLvl) < _gameUnitData.MaxLvl)
		{
			// show warning popup
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", "Main unit needs to be at max level to evolve!", "Ok", null, true, false);
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins < evolveData.CoinCost)
		{
			// show warning popup
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", "You have insufficient coins!", "Ok", null, true, false);
		}
		else if (_selectedUnits.Count < _gameUnitData.Rarity)
		{
			// show warning popup
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", "Insufficient evolve units selected", "Ok", null, true, false);
		}
		else if (_selectedUnits.Count > _gameUnitData.Rarity)
		{
			// show warning popup
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", "Too many evolve units selected", "Ok", null, true, false);
		}
		else
		{
			// The player's level sets the max team cost; costDiff is how much the evolved unit
			// would add to any team holding the base unit.
			int currentLevel = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl();
			int maxCost = UserData.CalculateTeamCost(currentLevel);

			int evolveToUnitNum = evolveData.EvolveToUnitNum;
			UnitData evolveToUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveToUnitNum);
			int costDiff = evolveToUnitData.Cost - _gameUnitData.Cost;

			string warningStr = "";
			// Stops at the first team that holds the base unit and would exceed the max; e.g. max
			// 50, team cost 45 and costDiff 8 give 53 > 50, which sets the warning.
			for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData.Length && warningStr.Equals(""); i++)
			{
				UserUnitData[] teamData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(i);
				int teamCost = 0;
				bool containsEvolveBaseUnit = false;
				for (int j = 0; j < teamData.Length; j++)
				{
					// Empty team slots add no cost.
					if (teamData[j] == null)
					{
						continue;
					}

					UnitData uniData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(teamData[j].UnitNum);
					teamCost += uniData.Cost;
					if (containsEvolveBaseUnit == false && teamData[j] == UserBaseUnit)
					{
						containsEvolveBaseUnit = true;
					}
				}

				if (containsEvolveBaseUnit && teamCost + costDiff > maxCost)
				{
					warningStr = "Your current max. team cost is " + maxCost + ". If you evolve this sphere, you will need " + (teamCost + costDiff) + " team cost to equip it.";
					break;
				}
			}

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			// The warning, empty when no team is over the limit, goes in front of the confirm
			// question.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Evolve", warningStr + "Proceed with evolution?", "Ok", "Cancel", true, true);
			// Both handlers are attached for each prompt and both removed when either button is
			// clicked, so a later prompt does not run them twice.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleEvolveConfirmDialogOkBtnOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleEvolveConfirmDialogCancelBtnOnClick;
		}
	}

	private void HandleEvolveConfirmDialogOkBtnOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleEvolveConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleEvolveConfirmDialogCancelBtnOnClick;

		// The material unit numbers and the base unit's Clone are handed to the animation panel
		// before EvolveUnit is called.
		int[] materialUnitsNum = new int[_selectedUnits.Count];
		for (int i = 0; i < materialUnitsNum.Length; i++)
		{
			materialUnitsNum[i] = _selectedUnits[i].UnitNum;
		}
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitInitialClone = UserBaseUnit.Clone();
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MaterialUnitsNum = materialUnitsNum;

		int evolvePathIdx = 0;

		EvolveData evolveData = _gameUnitData.EvolvedForms[evolvePathIdx];
		SolvaraMonoSingleton<UserUnitDataService>.Instance.EvolveUnit(UserBaseUnit, evolveData.EvolveToUnitNum, _selectedUnits.ToArray());
	}
	private void HandleEvolveConfirmDialogCancelBtnOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleEvolveConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleEvolveConfirmDialogCancelBtnOnClick;
	}

	/// <summary>
	/// Runs when the service reports an evolve as done: clears the picks, passes leadership to the
	/// evolved unit if the base unit led, starts the fusion animation, broadcasts when the unit
	/// data asks for it, and updates the ownership records.
	/// </summary>
	private void HandleOnEvolveComplete(UserUnitDataService.EvolveUnitReturnData returnData)
	{
		_selectedUnits.Clear();
		// The leader check looks at UserBaseUnit, the unit before evolving; the top bar is
		// refreshed so it shows the new leader.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(UserBaseUnit))
		{
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = returnData.EvolvedUnit;
			SolvaraMonoSingleton<MainMenuTopBar>.Instance.UpdateUI();
		}
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitFused = returnData.EvolvedUnit;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.AnimateIn(0.0f);

		UnitData evolvedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(returnData.EvolvedUnit.UnitNum);
		if (evolvedUnitData.IsToastWhenSummon > 0)
		{
			SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(returnData.EvolvedUnit, UserUnitChatBroadcastType.Evolve);
		}

		// Marking the target as owned makes the next preview of this evolution show as unlocked.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(returnData.EvolvedUnit.UnitNum);
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
	}
}
