/*
 * Lets the player pick up to ten material units to fuse into MainUnit, and previews the exp,
 * blessing bonuses and coin cost before confirming. AnimateIn wires the grid, buttons and
 * fusion-complete event once, then rebuilds _gridUnitsList from the user's units minus MainUnit
 * and starts a coroutine that eases the shown exp toward its target. Grid callbacks fill icons
 * from _gridUnitsList and toggle entries in _selectedUnits, and each toggle calls UpdateUI to
 * recompute every preview from that list. Fusing passes through a confirmation dialog to
 * UserUnitDataService.FuseUnits, whose completion event shows FusionAnimationPanel and rebuilds
 * the grid once it hides. MainUnit must be set before AnimateIn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FusionPanel : NonStackablePanel<FusionPanel>
{
	[SerializeField]
	private tk2dUIItem _sortBtn;

	[SerializeField]
	private TMPro.TextMeshPro _sortBtnText;

	[SerializeField]
	private UnitStatsPane _statsPane;
	
	[SerializeField]
	private SpriteRenderer _unitSprite;

	[SerializeField]
	private tk2dSprite _unitSpriteShadow;

	[SerializeField]
	private TMPro.TextMeshPro _gainedExpTextMesh;

	[SerializeField]
	private TMPro.TextMeshPro _numMaterialSelectedTextMesh;

	[SerializeField]
	private TMPro.TextMeshPro _coinsRequiredTextMesh;

	[SerializeField]
	private tk2dUIItem _fuseBtn;

	[SerializeField]
	private tk2dSlicedSprite _fusionBtnFrame;

	[SerializeField]
	private UnitsSelectionGrid _unitsGrid;
	
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;

	[SerializeField]
	private Transform _btmMaskTransform;

	[SerializeField]
	private Transform _acceptBtnBarTransform;

	/// <summary>
	/// Sprite ids shared by all instances; -1 means not looked up yet, and only this field is
	/// tested before all four are filled.
	/// </summary>
	private static int _unknownIconSpriteId = -1;

	private static int _selectedOverlayIconSpriteId = -1;

	private static int _lockedOverlayIconSpriteId = -1;

	private static int _leaderOverlayIconSpriteId = -1;

	/// <summary>
	/// Guards the one-time event wiring and layout changes in AnimateIn, so showing the panel again
	/// doesn't add duplicate handlers.
	/// </summary>
	private bool _isInitialised;

	/// <summary>
	/// Set in AnimateIn; CountCostForFusion reads its MaxLvl, so cost can't be computed before the
	/// panel has been shown.
	/// </summary>
	private UnitData _mainUnitGameData;

	/// <summary>
	/// The user's units except MainUnit, indexed directly by grid icon index.
	/// </summary>
	private List<UserUnitData> _gridUnitsList = new List<UserUnitData>();

	/// <summary>
	/// Chosen materials, capped at 10 by the click handler; the list order is passed to FuseUnits.
	/// </summary>
	private List<UserUnitData> _selectedUnits = new List<UserUnitData>();

	/// <summary>
	/// Blessing level counts from CountSelectedUnitsBlessings, which can be negative after a Purify
	/// unit; they are multiplied by the main unit's per-stat multipliers before display.
	/// </summary>
	private int _hpBless;

	private int _atkBless;

	private int _spdBless;

	private int _recBless;

	/// <summary>
	/// Exp the current selection would give; _curExpLerp below is the value actually shown, easing
	/// toward this one.
	/// </summary>
	private int _targetExpGained;

	private float _curExpLerp;

	public UserUnitData MainUnit { get; set; }

	/// <summary>
	/// Returns the number of selected materials, not the list.
	/// </summary>
	public int SelectedUnits
	{
		get
		{
			return _selectedUnits.Count;
		}
	}

	public tk2dUIItem FuseBtn
	{
		get
		{
			return _fuseBtn;
		}
	}

	public UnitsSelectionGrid UnitsGrid
	{
		get
		{
			return _unitsGrid;
		}
	}

	public override void AnimateIn(float offset = 0f)
	{
		// Returning early keeps a second call from restarting the exp coroutine or clearing state
		// while already visible.
		if (_isShowing)
		{
			return;
		}

		base.AnimateIn(offset);
		
		if (!_isInitialised)
		{
			_isInitialised = true;
			_unitsGrid.OnUnitClicked += HandleOnUnitIconClicked;
			_unitsGrid.OnUnitIconNeedUpdate += HandleOnUnitIconNeedUpdate;
			_unitsGrid.Initialise();
			_fuseBtn.OnClick += HandleFuseBtnOnClick;
			BackBtn.OnClick += HandleBackBtnOnClick;
			_sortBtn.OnClick += HandleSortBtnOnClick;

			// Static ids are looked up once from the grid's icon template and reused by every
			// later instance.
			if (_unknownIconSpriteId < 0)
			{
				_unknownIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
				_selectedOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
				_lockedOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
				_leaderOverlayIconSpriteId = _unitsGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
			}

			// On tall screens, such as 1080x2160 with a ratio of 2.0, the mask and accept bar move
			// down 255 units and the background and scroll area grow by the same amount, so the
			// grid fills the extra height.
			if ((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75f)
			{
				Vector3 localPosition;
				localPosition = _btmMaskTransform.localPosition;
				localPosition.y -= 255f;
				_btmMaskTransform.localPosition = localPosition;
				localPosition = _acceptBtnBarTransform.localPosition;
				localPosition.y -= 255f;
				_acceptBtnBarTransform.localPosition = localPosition;
				localPosition = _backgroundFrame.dimensions;
				localPosition.y += 255f;
				_backgroundFrame.dimensions = localPosition;
				_unitsGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255f;
			}

			SolvaraMonoSingleton<UserUnitDataService>.Instance.OnFusionComplete += HandleOnFusionComplete;
		}

		// The selection survives only when coming back from UnitDescriptionPanel with its back
		// button aimed here, so viewing a unit's details keeps the picks; any other entry starts
		// empty.
		if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall != this)
		{
			_selectedUnits.Clear();
		}

		_mainUnitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);
		
		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		// Rows of five icons: 11 units give (10)/5+1 = 3 rows; 0 units give (-1)/5+1 = 1, because
		// integer division truncates toward zero.
		_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);

		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		// The sort colour table is indexed by the filter's enum value.
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		Sprite sprite = null;
		sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnit.UnitNum);

		if (sprite != null)
		{
			_unitSprite.gameObject.SetActive(true);
			_unitSprite.sprite = sprite;
			
			// Shrinks the portrait so its height is at most 388 units and never enlarges it; a
			// sprite 776 units tall gets a scale of 0.5.
			float newScale = Mathf.Min((388f/_unitSprite.sprite.bounds.size.y), 1);
			_unitSprite.gameObject.transform.localScale = new Vector3(newScale, newScale, 1f);
	
			_unitSpriteShadow.gameObject.SetActive(true);
			Vector3 localScale = _unitSpriteShadow.scale;
			// Makes the shadow 10% wider than the scaled portrait by dividing the portrait width
			// by the shadow sprite's boundsData[1].x.
			localScale.x = ((_unitSprite.sprite.bounds.size.x / _unitSpriteShadow.CurrentSprite.boundsData[1].x) * 1.1f)*newScale;	
			_unitSpriteShadow.scale = localScale;
		}
		else
		{
			_unitSprite.gameObject.SetActive(false);
			_unitSpriteShadow.gameObject.SetActive(false);
		}

		// StartCoroutine runs the coroutine up to its first yield at once, which zeroes the exp
		// and bless fields; UpdateUI must come after it, or a kept selection's preview would be
		// overwritten with zeros.
		StartCoroutine(RollExpBarCoroutine());
		UpdateUI();

        _unitsGrid.Refresh(bruteForce: true);
	}

	protected override void OnDestroy()
	{
		if (SolvaraMonoSingleton<UserUnitDataService>.Reference)
		{
			SolvaraMonoSingleton<UserUnitDataService>.Reference.OnFusionComplete -= HandleOnFusionComplete;
		}
		
		base.OnDestroy();
	}

	private void HandleSortBtnOnClick()
	{
		// Cycles through nine filter values, wrapping from 8 back to 0, then re-sorts the user's
		// units; the grid list is rebuilt because the order changed.
		int iInvFilter = (int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1;
		iInvFilter %= 9;
		
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = (InventoryFilterEnum) iInvFilter;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();

		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		
		_unitsGrid.Refresh(bruteForce: true);
		
		_sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
		_sortBtnText.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
	}

	private void HandleOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		// Refilling from the first icon recomputes the row count, so a list that grew or shrank
		// resizes the scroll area.
		if (iconIdx == 0)
		{
			_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);
		}

		// Icons past the end of the list are hidden and their unit reference is cleared.
		if (iconIdx < _gridUnitsList.Count)
		{
			icon.gameObject.SetActive(true);

			UserUnitData unitData = _gridUnitsList[iconIdx];
			icon.AssociatedPlayerUnitData = unitData;

			tk2dSpriteCollectionData collection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitData.UnitNum);
			// The icon sprite is named after the unit number; a missing name gives -1 and falls
			// back to the cached "unknown" id.
			int spriteId = collection.GetSpriteIdByName(unitData.UnitNum.ToString());

			if (spriteId != -1)
			{
				icon.Icon.SetSprite(collection, spriteId);
			}
			else
			{
				icon.Icon.SetSprite(collection, _unknownIconSpriteId);
			}

			// Overlay priority: team units are greyed with a TEAM label and no overlay; otherwise
			// leader, then locked, then selected.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(unitData))
			{
				icon.CenterTextMesh.text = "TEAM";
				icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
				icon.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
                icon.CenterTextMesh.text = string.Empty;
				icon.Icon.color = Color.white;

				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(unitData))
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
				}
				else
				{
					if (unitData.Lock)
					{
						icon.IconOverlay.gameObject.SetActive(true);
						icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
					}
                    else if (_selectedUnits.Contains(unitData))
                    {
                        icon.IconOverlay.gameObject.SetActive(true);
                        icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
                    }
                    else
					{
						icon.IconOverlay.gameObject.SetActive(false);
					}
				}
			}

			icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(unitData);
			icon.LowerTextMesh.color = UnitsInventoryPanel.SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

		}
		else
		{
			icon.gameObject.SetActive(false);
			icon.AssociatedPlayerUnitData = null;

		}
	}

	private void HandleOnUnitIconClicked(int iconIdx, UnitSelectionGridUnitIcon icon)
	{
		// Locked, leader and team units, and any new pick once 10 are chosen, cannot be selected
		// and shake instead; other units toggle in or out of the selection, and only the clicked
		// icon's overlay is updated.
		bool viewUnitDetail = false;

		UserUnitData unitData = icon.AssociatedPlayerUnitData;

		if (unitData.Lock)
		{
			viewUnitDetail = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(unitData))
		{
			viewUnitDetail = true;
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(unitData))
		{
			viewUnitDetail = true;
		}
		else if (_selectedUnits.Contains(unitData))
		{
			_selectedUnits.Remove(unitData);
			
			icon.IconOverlay.gameObject.SetActive(false);
		}
		else if (_selectedUnits.Count < 10)
		{
			_selectedUnits.Add(unitData);
			
			icon.IconOverlay.gameObject.SetActive(true);
			icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
		}
		else
		{
			viewUnitDetail = true;
		}

		if (viewUnitDetail)
		{
			// Skips the shake if a tween already runs on this icon, so rapid clicks don't stack.
			// The offsets +7, -14 and +7 sum to zero, so the icon ends where it started after 0.2
			// seconds.
			List<Tween> TweenList = Go.tweensWithTarget(icon.transform, true);
			if(TweenList.Count > 0)
			{
				return;
			}
			TweenChain chain = new TweenChain();
			chain.append(Go.to(icon.transform, 0.05f,
				new TweenConfig().localPosition(new Vector3(7, 0, 0), true).setEaseType(EaseType.QuadOut)));
			chain.append(Go.to(icon.transform, 0.1f,
				new TweenConfig().localPosition(new Vector3(-14, 0, 0), true).setEaseType(EaseType.QuadInOut)));
			chain.append(Go.to(icon.transform, 0.05f,
				new TweenConfig().localPosition(new Vector3(7, 0, 0), true).setEaseType(EaseType.QuadIn)));
			chain.play();
		}
		else
		{
			// Previews are recomputed only after the selection actually changed.
			UpdateUI();
		}
	}

	private void HandleFuseBtnOnClick()
	{
		if (_selectedUnits.Count <= 0)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Select 1 or more units!", "Ok", null, autoAnimateOut: true, colorBtns: false);
			return;
		}
		else
		{
			// Rarity 3 or higher only adds a warning line to the confirmation and never blocks the
			// fusion.
			bool containsRareMonster = false;
			for(int i = 0; i < _selectedUnits.Count; i ++)
			{
				UnitData selectedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
				if(selectedUnitData.Rarity >= 3)
				{
					containsRareMonster = true;
				}
			}
			UnitData unitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);
			int mainUnitLvl = MainUnit.CalculateCurLvl(unitGameData.ExpCurve, unitGameData.MaxLvl);
			
			// Cost depends on the main unit's current level, worked out from its exp curve.
			int costForFusion = CountCostForFusion(mainUnitLvl);
			if(costForFusion > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Not enough coins!", "Ok", null, autoAnimateOut: true, colorBtns: false);
				return;
			}

			// Jumps the shown exp to its target, skipping the rest of the easing while the dialog
			// is open.
			_curExpLerp = _targetExpGained;

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Fusion", "Proceed with fusion?" + (containsRareMonster ? "\n<#ff5555>Fused units contains Rare Monster(s)!" : string.Empty), "Ok", "Cancel", autoAnimateOut: true, colorBtns: true);
			// Both OK and Cancel remove both handlers, so a later use of the shared dialog doesn't
			// trigger a fusion.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleFuseConfirmDialogOkBtnOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleFuseConfirmDialogCancelBtnOnClick;
		}
	}

	private void HandleFuseConfirmDialogOkBtnOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFuseConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFuseConfirmDialogCancelBtnOnClick;
		
		// Material numbers and a clone of MainUnit are handed to the animation panel before
		// FuseUnits runs, so it receives the state from before fusion.
		int[] selectedUnitNumArray = new int[_selectedUnits.Count];
		for (int i = 0; i < selectedUnitNumArray.Length; i ++)
		{
			selectedUnitNumArray[i] = _selectedUnits[i].UnitNum;
		}

		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MaterialUnitsNum = selectedUnitNumArray;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitInitialClone = MainUnit.Clone();
		
		SolvaraMonoSingleton<UserUnitDataService>.Instance.FuseUnits(MainUnit, _selectedUnits.ToArray());
	}

	private void HandleFuseConfirmDialogCancelBtnOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFuseConfirmDialogOkBtnOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFuseConfirmDialogCancelBtnOnClick;
	}

	private void HandleOnFusionComplete(UserUnitDataService.FuseUnitReturnData returnData)
	{
		// MainUnit is passed as the fused unit along with the service's multiplier, then this
		// panel waits for the animation to finish.
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.MainUnitFused = MainUnit;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.Multiplier = returnData.Multiplier;
		SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.AnimateIn(0f);
		StartCoroutine(WaitForFusionAnimationCompleteCoroutine());
	}

	private IEnumerator WaitForFusionAnimationCompleteCoroutine()
	{
		// Polls once per frame until the animation panel stops showing.
		while (SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		// The selection is dropped and the grid list rebuilt from the user's current units after
		// fusion.
		_selectedUnits.Clear();
		
		_gridUnitsList.Clear();
		_gridUnitsList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units);
		_gridUnitsList.Remove(MainUnit);
		
		UpdateUI();

		// With the selection empty the target exp is now 0, so the shown value restarts from 0 as
		// well.
		_curExpLerp = 0;
		_unitsGrid.SetContentLength((_gridUnitsList.Count - 1) / 5 + 1);
		_unitsGrid.QuickScrollArea.ScrollableArea.Value = _unitsGrid.QuickScrollArea.ScrollableArea.Value;
		_unitsGrid.Refresh(bruteForce: true);

    }

	private void HandleBackBtnOnClick()
	{
		// Returns to the inventory in main-unit selection mode; MainUnit becomes null, so it must
		// be set again before the next AnimateIn.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainFusionUnit;
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn(0f);
		MainUnit = null;
		_gridUnitsList.Clear();
		_unitsGrid.Clear();
	}

	/// <summary>
	/// Recomputes the target exp, blessings and cost from _selectedUnits; the stats pane gets the
	/// eased exp, not the target.
	/// </summary>
	public void UpdateUI()
	{
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);

		_targetExpGained = CountSelectedUnitsExp();
		CountSelectedUnitsBlessings(out _hpBless, out _atkBless, out _spdBless, out _recBless);

		_statsPane.UpdateUIWithAddition(unitData, MainUnit, Mathf.RoundToInt(_curExpLerp), _hpBless * unitData.HPBlessMult, _atkBless * unitData.AtkBlessMult, _spdBless * unitData.SpdBlessMult, _recBless * unitData.RecBlessMult);

		_gainedExpTextMesh.text = _targetExpGained.ToString();
		// Shown as "n/10", matching the cap in the click handler.
		_numMaterialSelectedTextMesh.text = _selectedUnits.Count + "/" + 10;

		int mainUnitLvl = MainUnit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
		int costForFusion = CountCostForFusion(mainUnitLvl);

		_coinsRequiredTextMesh.text = costForFusion.ToString();

		if (costForFusion > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins)
		{
			_coinsRequiredTextMesh.color = SolvaraColor.Red;
		}
		else
		{
			_coinsRequiredTextMesh.color = Color.white;
		}

		// The red frame covers an unaffordable cost or an empty selection; it only changes the
		// sprite, and the fuse handler repeats these checks itself.
		if (costForFusion > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins || _selectedUnits.Count <= 0)
		{
			_fusionBtnFrame.SetSprite("sliceSpriteButtonRed");
		}
		else
		{
			_fusionBtnFrame.SetSprite("sliceSpriteButtonGreen");
		}
	}

	/// <summary>
	/// Runs while the panel shows, each frame moving the shown exp a fraction deltaTime*3 of the
	/// remaining gap; at 60 fps that is 0.05, so easing toward 100 from 0 shows 5 after the first
	/// frame.
	/// </summary>
	private IEnumerator RollExpBarCoroutine()
	{
		UnitData unitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);

		_hpBless = 0;
		_atkBless = 0;
		_spdBless = 0;
		_recBless = 0;
		_targetExpGained = 0;
		_curExpLerp = 0;

		int curVal = -1;
		int buf = 0;

		while (_isShowing)
		{
			_curExpLerp = Mathf.Lerp(_curExpLerp, (float)Mathf.RoundToInt(_targetExpGained), Time.deltaTime * 3f);
			buf = Mathf.RoundToInt(_curExpLerp);
			// curVal holds last frame's rounded value, starting at -1 so the first frame always
			// draws; redrawing stops once the rounded value equals the target.
			if (curVal != _targetExpGained)
			{
				_statsPane.UpdateUIWithAddition(unitGameData, MainUnit, buf, Mathf.FloorToInt(_hpBless * unitGameData.HPBlessMult), Mathf.FloorToInt(_atkBless * unitGameData.AtkBlessMult), Mathf.FloorToInt(_spdBless * unitGameData.SpdBlessMult), Mathf.FloorToInt(_recBless * unitGameData.RecBlessMult));
			}
			curVal = buf;
			yield return null;
		}
	}

	private int CountSelectedUnitsExp()
	{
		UnitData hostUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnit.UnitNum);
		int expGained = 0;

		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Each material gives its FusionExp plus 60% of its own exp, rounded down, then ×1.5
			// if its element matches the main unit's: 100 + floor(250×0.6) = 250, or 375 when they
			// match.
			int unitExp = unitData.FusionExp + Mathf.FloorToInt(_selectedUnits[i].Exp * 0.6f);
			if (unitData.Elem == hostUnitData.Elem)
			{
				unitExp = Mathf.FloorToInt(unitExp * 1.5f);
			}

			expGained += unitExp;
		}

		return expGained;
	}

	private void CountSelectedUnitsBlessings(out int hpBless, out int atkBless, out int spdBless, out int recBless)
	{
		// The main unit's total bless levels across all four stats, used below as the running
		// count against each blessing's cap.
		int hostExistBlessLevel = (this.MainUnit.HpBless + this.MainUnit.AtkBless + this.MainUnit.SpdBless + this.MainUnit.RecBless);
		hpBless = 0;
		atkBless = 0;
		spdBless = 0;
		recBless = 0;

		List<UnitData> list = new List<UnitData>(10);
		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			// Only units with max level 1 and at least one passive count here, chosen by whether
			// their first passive name contains "Bless" or "Purify".
			if (unitData.MaxLvl == 1 && unitData.Passives.Length > 0)
			{
				if (unitData.Passives[0].Contains("Bless"))
				{
					list.Add(unitData);
				}
				else if (unitData.Passives[0].Contains("Purify"))
				{
					// Purify sets each count to the negative of the main unit's current bless
					// levels, cancelling them; Bless units are added in the later loop, so their
					// order among the selection doesn't matter, but the cap count still uses the
					// total from before Purify.
					hpBless = -this.MainUnit.HpBless;
					atkBless = -this.MainUnit.AtkBless;
					spdBless = -this.MainUnit.SpdBless;
					recBless = -this.MainUnit.RecBless;
				}

			}
		}

		// Sorts by rarity ascending, so lower-rarity blessings use up the cap first.
		list.Sort(delegate(UnitData x, UnitData y)
		{
			return x.Rarity.CompareTo(y.Rarity);
		});
		for (int j = 0; j < list.Count; j++)
		{
			UnitData unitData2 = list[j];
			BlessingPS blessingPS = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, unitData2.Passives[0]) as BlessingPS;
			// Each blessing adds one level only while the running total is below its
			// BlessMaxLevel: with a total of 3 and a max of 4, the first adds a level and every
			// later one is skipped.
			if (hostExistBlessLevel < blessingPS.BlessMaxLevel)
			{
				hostExistBlessLevel++;

				switch (blessingPS.AttributeType)
				{
					case AttributeEnum.HP:
					++ hpBless;
					break;

					case AttributeEnum.ATK:
					++ atkBless;
					break;

					case AttributeEnum.SPD:
					++ spdBless;
					break;

					case AttributeEnum.REC:
					++ recBless;
					break;
				} 
			}
		}
	}

	/// <summary>
	/// For each material the cost adds 10× its level, plus 10× the main unit's level while the main
	/// unit is below max level. With a main unit at level 20 and materials at levels 5 and 1 this
	/// gives 250 + 210 = 460; at max level it gives only 60.
	/// </summary>
	private int CountCostForFusion(int unitLv)
	{
		int cost = 0;

		for (int i = 0; i < _selectedUnits.Count; i++)
		{
			UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
			if (unitLv < _mainUnitGameData.MaxLvl)
			{
				cost += unitLv * 10;
			}
			cost += _selectedUnits[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl) * 10;
		}

		return cost;
	}
}
