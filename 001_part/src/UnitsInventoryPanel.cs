/*
 * Drives a scrollable grid of unit icons that serves eight modes: choosing a team member, a fusion
 * base, an evolve base or a leader, selling units, browsing the inventory, a gallery of every unit
 * number, and a shard list. The caller sets Mode and then calls AnimateIn. AnimateIn wires grid
 * and button events once, sets the title, builds the evolvable or shard lists, sorts the user's
 * units and calls Refresh. Refresh sizes the grid and asks it to redraw, and the grid calls back
 * into HandleOnUnitIconNeedUpdate, which fills each icon according to Mode. Taps come back through
 * HandleOnUnitClicked, which either opens another panel or shakes the icon to refuse the tap. Sell
 * mode keeps up to ten chosen units, shows their coin value in a sell bar and confirms through a
 * dialog before asking the unit service to sell them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;

/// <summary>
/// Behaviour depends on Mode at the moment each method runs. If Mode changes without another
/// AnimateIn, the title, the built lists and the sell bar still reflect the previous mode.
/// </summary>
public class UnitsInventoryPanel : NonStackablePanel<UnitsInventoryPanel> {
  [SerializeField]
  private TextMeshPro _titleTextMesh = null;
  [SerializeField]
  private tk2dUIItem _sortBtn = null;
  [SerializeField]
  private TextMeshPro _sortBtnText = null;
  [SerializeField]
  private UnitsSelectionGrid _unitsSelectionGrid = null;
  
  // SellUnits Only
  [SerializeField]
  private GameObject _sellBarUINode = null;
  [SerializeField]
  private tk2dUIItem _sellBtn = null;
  [SerializeField]
  private TextMeshPro _sellUnitsSelectedCountTextMesh = null;
  [SerializeField]
  private TextMeshPro _sellUnitsCoinsCountTextMesh = null;
  [SerializeField]
  private AudioClip _sellUnitsCompleteSfx = null;

	/// <summary>
	/// These three transforms, together with the grid's visible scroll length, are moved as a
	/// group. AnimateIn moves them for tall screens, and UpdateSellModeUI moves them when the sell
	/// bar appears or hides.
	/// </summary>
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame = null;
	[SerializeField]
	private Transform _btmMaskTransform = null;
	[SerializeField]
	private Transform _sellBarTransform = null;

  /// <summary>
  /// Each value picks a title, a back target, a click rule and an icon filler, through AnimateIn,
  /// HandleBackBtnOnClick and the two dispatch methods.
  /// </summary>
  public enum ModeEnum {
    SelectTeamMember,
    SelectMainFusionUnit,
    SelectMainEvolveUnit,
    SellUnits,
    ViewUnits,
    SelectLeader,
    Pokedex,
    ViewShards
  }
  /// <summary>
  /// Set this before AnimateIn, because AnimateIn and Refresh read it to build lists and size the
  /// grid.
  /// </summary>
  public ModeEnum Mode { get; set; }

  /// <summary>
  /// Guards the one-time event wiring and layout change in AnimateIn. Handlers are subscribed only
  /// once, and the tall-screen offset of 255 is applied only once per instance.
  /// </summary>
  private bool _isInitialised = false;
  /// <summary>
  /// Unit number picked in ViewShards mode. It is held from the moment the confirm dialog opens
  /// until HandleShardSummonOkOnClick reads it.
  /// </summary>
  private int _shardSummonUnitNum;
  
  /// <summary>
  /// Units picked for sale. The capacity of 10 matches the cap in HandleonUnitClicked_SellUnitsMode
  /// and the "/10" label in the sell bar.
  /// </summary>
  private List<UserUnitData> _selectedUnits = new List<UserUnitData>(10);  

  public UnitsSelectionGrid UnitSelectionGrid { get { return _unitsSelectionGrid; } }

  /// <summary>
  /// User units whose game data lists at least one evolved form. The evolve-mode icon filler
  /// indexes this list directly by icon index.
  /// </summary>
  private List<UserUnitData> _evolvableUnits = new List<UserUnitData>(10);
  /// <summary>
  /// Parallel lists filled by UpdateShardList. _shardKeys[i] is a unit number and _shardValues[i]
  /// is its shard count, so both lists must keep the same length and order.
  /// </summary>
  private List<int> _shardKeys = new List<int>();
  private List<int> _shardValues = new List<int>();
  
  /// <summary>
  /// Sprite ids shared by every instance, looked up by name from the grid's icon template. A value
  /// of -1 means the lookup has not happened yet.
  /// </summary>
  static int _removeIconSpriteId = -1;
  static int _blankIconSpriteId = -1;
  static int _unknownIconSpriteId = -1;
  static int _selectedOverlayIconSpriteId = -1;
  static int _lockedOverlayIconSpriteId = -1;
  static int _leaderOverlayIconSpriteId = -1;
  static int _shardOverlayIconSpriteId = -1;

  /// <summary>
  /// Grey tint for icons that the current mode will not accept, or for shard entries that are still
  /// short of shards.
  /// </summary>
  public static readonly Color ColorIconGrey = new Color(0.7f, 0.7f, 0.7f, 1f);
  public static readonly Color ColorTextSet  = new Color(0, 1, 1, 1);
  public static readonly Color ColorTextCost = new Color(1, 0.3f, 0.3f, 1);

  /// <summary>
  /// One colour per inventory filter, indexed by the filter's integer value. The array's length
  /// also sets how many filters the sort button cycles through.
  /// </summary>
  public static readonly Color[] SortColours = new Color[] {
    new Color(0, 1, 1),
    new Color(0, 1, 0),
    new Color(1, 0.3f, 0.3f),
    new Color(1, 1, 0.5f),
    new Color(0.7f, 1, 0.7f),
    new Color(1, 1, 0),
    new Color(0.85f, 0.5f, 1),
    new Color(1, 1, 1),
    new Color(1, 1, 0.3f),
  };
  
  /// <summary>
  /// Prepares the panel for the current Mode each time it is shown. The order matters: Refresh at
  /// the end reads the evolvable list, the shard list and the sorted unit list, all built above it.
  /// </summary>
  public override void AnimateIn(float offset = 0) {
    base.AnimateIn(offset);

    if (!_isInitialised) {
      _isInitialised = true;
      _unitsSelectionGrid.Initialise();
      _unitsSelectionGrid.OnUnitIconNeedUpdate += HandleOnUnitIconNeedUpdate; 
      _unitsSelectionGrid.OnUnitClicked += HandleOnUnitClicked;

      _backBtn.OnClick += HandleBackBtnOnClick;
      _sellBtn.OnClick += HandleSellBtnOnClick;
      _sortBtn.OnClick += HandleSortBtnOnClick;

      // Because the ids are static, only the first instance to initialise performs these name
      // lookups.
      if (_blankIconSpriteId == -1) {
        _blankIconSpriteId          = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("blank");
        _unknownIconSpriteId        = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
        _removeIconSpriteId         = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("remove");
        _selectedOverlayIconSpriteId= _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
        _lockedOverlayIconSpriteId  = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
        _leaderOverlayIconSpriteId  = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
        _shardOverlayIconSpriteId   = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("shard");
      }

			// When the screen is more than 1.75 times taller than wide, the list gains 255 units:
			// the mask and sell bar move down, and the frame and visible scroll length grow by the
			// same amount. For example, extents of 1080 wide by 2340 high give about 2.17, so the
			// shift applies; 1536 by 2048 gives about 1.33, so it does not.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				var v = _btmMaskTransform.localPosition; v.y -= 255; _btmMaskTransform.localPosition = v;
				v = _sellBarTransform.localPosition; v.y -= 255; _sellBarTransform.localPosition = v;
				v = _backgroundFrame.dimensions; v.y += 255; _backgroundFrame.dimensions = v;
        _unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255;
			}

      // Sale results arrive through this event rather than a per-call callback. OnDestroy removes
      // the subscription.
      SolvaraMonoSingleton<UserUnitDataService>.Instance.OnSellComplete += HandleOnSellComplete;
    }
    
    // When the description panel this panel opened points back here, the sale selection is kept.
    // Any other arrival starts with nothing selected.
    if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall != this) {
      _selectedUnits.Clear();
    }

    if (Mode == ModeEnum.SelectTeamMember) {
      _titleTextMesh.text = "TEAM";
    } else if (Mode == ModeEnum.SelectMainFusionUnit) {
      _titleTextMesh.text = "FUSION";
    } else if (Mode == ModeEnum.SelectMainEvolveUnit) {
      _titleTextMesh.text = "EVOLVE";
    } else if (Mode == ModeEnum.ViewUnits) {
      _titleTextMesh.text = "INVENTORY";
    } else if (Mode == ModeEnum.SellUnits) {
      _titleTextMesh.text = "SELL";
    } else if (Mode == ModeEnum.Pokedex) {
      _titleTextMesh.text = "GALLERY";
    } else if (Mode == ModeEnum.SelectLeader) {
      _titleTextMesh.text = "SET LEADER";
    } else if (Mode == ModeEnum.ViewShards) {
      _titleTextMesh.text = "SHARDS";
      // The shard list is rebuilt here, before Refresh, so the grid is sized from current counts.
      UpdateShardList();
    }

    // The gallery and shard views do not use the sort filter, so the button is hidden in those
    // modes.
    if (Mode == ModeEnum.Pokedex || Mode == ModeEnum.ViewShards) {
      _sortBtn.gameObject.SetActive(false);
    } else {
      _sortBtn.gameObject.SetActive(true);
    }
    
    // The button shows the current filter's name in that filter's colour from SortColours.
    _sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
    _sortBtnText.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

    // Keeps only units whose game data has a non-empty EvolvedForms array. Units whose
    // EvolvedForms is null or empty are left out.
    if (Mode == ModeEnum.SelectMainEvolveUnit) {
      _evolvableUnits.Clear();
      for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++) {
          UserUnitData ud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i];
          UnitData    gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(ud.UnitNum);
        if (gud.EvolvedForms != null && gud.EvolvedForms.Length > 0) _evolvableUnits.Add(ud);
      }
    }
    
    // Assigning the scroll value to itself runs its setter again with the current position.
    _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;

    // Sorting before Refresh makes icon indexes match the sorted User.Units order that the icon
    // fillers read.
    SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
    Refresh();
  }

  /// <summary>
  /// Unsubscribes only when the service singleton's Reference is set.
  /// </summary>
  protected override void OnDestroy() {
    if (SolvaraMonoSingleton<UserUnitDataService>.Reference) SolvaraMonoSingleton<UserUnitDataService>.Reference.OnSellComplete -= HandleOnSellComplete;
    base.OnDestroy();
  }

  /// <summary>
  /// Moves to the next filter and wraps around: with 9 colours, filter 8 becomes (8 + 1) % 9 = 0.
  /// The units are re-sorted and the grid redrawn before the button label changes.
  /// </summary>
  void HandleSortBtnOnClick () {
    int newSortFilter = (int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter + 1;
    newSortFilter %= UnitsInventoryPanel.SortColours.Length;
    
    SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = (InventoryFilterEnum)newSortFilter;
    SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
    Refresh();

    _sortBtnText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter.ToString();
    _sortBtnText.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];
  }
  
  /// <summary>
  /// Clears the grid and the evolvable list before the base animation runs. _selectedUnits is not
  /// cleared here; the next AnimateIn decides whether to keep it.
  /// </summary>
  public override void AnimateOut(bool setInactiveAfterAnimateOut = false) {
    _unitsSelectionGrid.Clear();
    _evolvableUnits.Clear();
    base.AnimateOut(setInactiveAfterAnimateOut);
  }
  
  /// <summary>
  /// Works out how many groups of five icons the grid needs, resizes and redraws the grid, then
  /// syncs the sell bar. C# integer division truncates toward zero, so (count - 1) / 5 + 1 is 1
  /// when count is 0 and 2 when count is 10. Team and inventory modes have one leading special icon
  /// and use count / 5 + 1 instead: 9 units plus the slot make 10 icons, and 9 / 5 + 1 = 2.
  /// </summary>
  private void Refresh(bool bruteForce = true) {
    int contentLength = 1;
    if (Mode == ModeEnum.SelectMainEvolveUnit) {
      _evolvableUnits.Clear();
      for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++) {
          UserUnitData ud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i];
          UnitData    gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(ud.UnitNum);
        if (gud.EvolvedForms != null && gud.EvolvedForms.Length > 0) _evolvableUnits.Add(ud);
      }
      // The evolve and shard modes also use count / 5 + 1; for example, 7 entries give 2.
      contentLength = _evolvableUnits.Count / 5 + 1;
    } else if (Mode == ModeEnum.Pokedex) {
      // The gallery covers unit numbers 1 through Units.Length.
      contentLength = (SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length - 1) / 5 + 1;
    } else if (Mode == ModeEnum.SelectTeamMember) {
      contentLength = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) / 5 + 1;
    } else if (Mode == ModeEnum.ViewUnits) {
      contentLength = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) / 5 + 1;
    } else if (Mode == ModeEnum.ViewShards) {
      contentLength = (_shardKeys.Count) / 5 + 1;
    } else {
      contentLength = (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count - 1) / 5 + 1;
    }
    _unitsSelectionGrid.SetContentLength(contentLength);    
    _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value = _unitsSelectionGrid.QuickScrollArea.ScrollableArea.Value;
    // bruteForce is passed to the grid unchanged; every call in this class uses the default of
    // true.
    _unitsSelectionGrid.Refresh(bruteForce);
    UpdateSellModeUI();
  }

  
  
  
  // Event Handlers  

  private void HandleBackBtnOnClick() {
    // Back returns to where each mode was entered from. Team mode goes to TeamPanel, leader mode
    // to the home button, the gallery to settings, and the other modes to UnitsPanel.
    if (Mode == ModeEnum.SelectTeamMember) {
      SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.SelectMainFusionUnit) {
      SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.SelectMainEvolveUnit) {
      SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.ViewUnits) {
      SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.SellUnits) {
      SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.ViewShards) {
      SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
    } else if (Mode == ModeEnum.SelectLeader) {
      SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
    } else if (Mode == ModeEnum.Pokedex) {
      SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();
    }
  }

  /// <summary>
  /// Taps are ignored while the panel is not showing. Each mode decides whether the tap leads
  /// somewhere; if it does not, isTransitRequired ends up false and the icon shakes.
  /// </summary>
  private void HandleOnUnitClicked(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (!_isShowing) return;
    
    bool isTransitRequired = true; 
    if (Mode == ModeEnum.SelectTeamMember) {
      isTransitRequired = HandleOnUnitClicked_SelectTeamMemberMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SelectMainFusionUnit) {
        // Units with MaxLvl 1 are refused as fusion bases; the fusion icon filler greys the same
        // units.
        UnitData    gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
      if (gud.MaxLvl == 1) {
        isTransitRequired = false;
      } else {
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.MainUnit = icon.AssociatedPlayerUnitData;
        SolvaraMonoSingletonPanel<FusionPanel>.Instance.AnimateIn();
      }
    } else if (Mode == ModeEnum.SelectMainEvolveUnit) {
        UnitData    gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
      // Evolve bases get the same MaxLvl 1 refusal; any other unit is handed to EvolvePanel.
      if (icon.AssociatedPlayerUnitData == null || gud.MaxLvl == 1) {
        isTransitRequired = false;
      } else {
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UserBaseUnit = icon.AssociatedPlayerUnitData;
        SolvaraMonoSingletonPanel<EvolvePanel>.Instance.AnimateIn();
      }
    } else if (Mode == ModeEnum.ViewUnits) {
      if (icon.AssociatedPlayerUnitData == null) {
        isTransitRequired = false;
      } else {
        // Pointing the description panel back here is also what keeps the sale selection on the
        // next AnimateIn.
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = icon.AssociatedPlayerUnitData;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
      }
    } else if (Mode == ModeEnum.SellUnits) {
      isTransitRequired = HandleonUnitClicked_SellUnitsMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SelectLeader) {
      isTransitRequired = HandleonUnitClicked_SelectLeaderMode(iconIdx, icon);
    } else if (Mode == ModeEnum.Pokedex) {
      // BinarySearch needs UnitsOwnedBefore sorted in ascending order. A negative result means the
      // unit number was never owned, so the tap is refused.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.BinarySearch(iconIdx + 1) < 0) {
        isTransitRequired = false;
      } else {
        // Gallery entries have no owned unit, so a new UserUnitData carrying only the unit number
        // is shown.
        UserUnitData tempUud = new UserUnitData();
        tempUud.UnitNum = iconIdx + 1;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = tempUud;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
      }
    } else if (Mode == ModeEnum.ViewShards) {
      isTransitRequired = HandleOnUnitClicked_ViewShardsMode(iconIdx, icon);
    }

    // Refusal feedback moves the icon +7, -14 and +7 on x over 0.05, 0.1 and 0.05 seconds,
    // returning it to its start after 0.2 seconds. A tap that arrives while any tween still
    // targets the icon is dropped, so the offsets cannot stack and drift.
    if (!isTransitRequired) {
      var existingTweens = Go.tweensWithTarget(icon.transform);
      if (existingTweens.Count > 0) return;

      TweenChain chain = new TweenChain();
      chain.append(Go.to(icon.transform, 0.05f, new TweenConfig()
                                  .localPosition(new Vector3(7, 0, 0), true)
                                  .setEaseType(EaseType.QuadOut)));
      chain.append(Go.to(icon.transform, 0.1f, new TweenConfig()
                                  .localPosition(new Vector3(-14, 0, 0), true)
                                  .setEaseType(EaseType.QuadInOut)));
      chain.append(Go.to(icon.transform, 0.05f, new TweenConfig()
                                  .localPosition(new Vector3(7, 0, 0), true)
                                  .setEaseType(EaseType.QuadIn)));
      chain.play();
    }
  }

  /// <summary>
  /// Returns false to shake the icon, or true after switching to TeamPanel. A unit already in the
  /// team being modified is refused before anything else.
  /// </summary>
  private bool HandleOnUnitClicked_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (icon.AssociatedPlayerUnitData != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(icon.AssociatedPlayerUnitData, SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurTeamModifying)) return false;

    // Icon 0 is the remove slot drawn by the team icon filler, so tapping it clears the current
    // slot.
    if (iconIdx == 0) {
      SolvaraMonoSingletonPanel<TeamPanel>.Instance.ChangeCurModifyingSlotToUnit(null);
      SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
      return true;
    } else {
      UnitData gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);

      // Refuses a unit whose cost would take the team over its maximum. A cost of 8 with 20
      // already used and a maximum of 25 gives 28 > 25, which is refused; reaching exactly the
      // maximum is allowed.
      if (gud.Cost + SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurModifyingTeamCost > SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamMaxCost()) {
        return false;
      } else {
        SolvaraMonoSingletonPanel<TeamPanel>.Instance.ChangeCurModifyingSlotToUnit(icon.AssociatedPlayerUnitData);
        SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();
      }

      return true;
    }
  }
  
  /// <summary>
  /// Toggles a unit in the sale selection. Team and locked units are refused, matching the grey
  /// tint the sell filler gives them. A new pick beyond 10 is refused, but removing a unit always
  /// works.
  /// </summary>
  private bool HandleonUnitClicked_SellUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    UserUnitData clickedUnit = icon.AssociatedPlayerUnitData;

    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(clickedUnit)) return false;
    if (clickedUnit.Lock) return false;

    if (_selectedUnits.Contains(clickedUnit)) {
      _selectedUnits.Remove(clickedUnit);
      icon.IconOverlay.gameObject.SetActive(false);
    } else if (_selectedUnits.Count < 10) {
      _selectedUnits.Add(clickedUnit);
      icon.IconOverlay.gameObject.SetActive(true);
      // Unit 1's icon collection is paired with a shared overlay id here, as it is for the remove
      // and unknown sprites elsewhere.
      icon.IconOverlay.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _selectedOverlayIconSpriteId);      
    } else {
      return false;
    }

    // Updates the count and coin total in the sell bar without redrawing the grid.
    UpdateSellModeUI();

    return true;
  }

  /// <summary>
  /// On a valid unit, the steps run in this order: update the local user data, tell the service,
  /// update the map, navigate home, then refresh the top bar.
  /// </summary>
  private bool HandleonUnitClicked_SelectLeaderMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (icon.AssociatedPlayerUnitData == null) {
      return false;
    } else {
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = icon.AssociatedPlayerUnitData;
      SolvaraMonoSingleton<UserUnitDataService>.Instance.SetLeaderUnit(icon.AssociatedPlayerUnitData);
      SolvaraMonoSingleton<AdventureMap>.Instance.UpdateLeaderUnit(icon.AssociatedPlayerUnitData.UnitNum);
      SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
      SolvaraMonoSingleton<MainMenuTopBar>.Instance.UpdateUI();
    }
    
    return true;
  }

  /// <summary>
  /// Always returns true, so shard icons never shake. Below 100 shards, an info dialog explains the
  /// shortfall instead.
  /// </summary>
  private bool HandleOnUnitClicked_ViewShardsMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (_shardValues[iconIdx] < 100) {
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Shards", "Collect 100 shards to summon this Sphere.", "Ok");
    } else {
      // The unit number is stored for the OK handler and both dialog buttons are hooked. Each
      // handler removes both hooks, so a later dialog does not call back here.
      _shardSummonUnitNum = _shardKeys[iconIdx];
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleShardSummonOkOnClick;
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleShardSummonCancelOnClick;
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Shard Summon", "Do you wish to consume 100 shards to summon this Sphere?", "Ok", "Cancel");
    }
    return true;
  }

  /// <summary>
  /// Summons the stored unit. The callback shows the summoned unit, points the description panel
  /// back here, and rebuilds the shard list and grid from the current User.Shards.
  /// </summary>
  private void HandleShardSummonOkOnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleShardSummonOkOnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleShardSummonCancelOnClick;

    SolvaraMonoSingleton<UserUnitDataService>.Instance.ShardSummon(_shardSummonUnitNum, (returnData) => {
      SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = new UserUnitData[] { returnData.Unit };
      SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
      SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
      UpdateShardList();
      Refresh();
    });
  }

  /// <summary>
  /// Cancel only removes the two button hooks.
  /// </summary>
  private void HandleShardSummonCancelOnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleShardSummonOkOnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleShardSummonCancelOnClick;
  }

  /// <summary>
  /// The grid calls this for each icon it draws. Every filler either sets the sprite, texts, tint,
  /// overlay and AssociatedPlayerUnitData, or hides the icon and clears that data when the index is
  /// past the end.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (Mode == ModeEnum.SelectTeamMember) {
      HandleOnUnitIconNeedUpdate_SelectTeamMemberMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SelectMainFusionUnit) {
      HandleOnUnitIconNeedUpdate_SelectMainFusionUnitMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SelectMainEvolveUnit) {
      HandleOnUnitIconNeedUpdate_SelectMainEvolveUnitMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SellUnits) {
      HandleOnUnitIconNeedUpdate_SellUnitsMode(iconIdx, icon);
    } else if (Mode == ModeEnum.ViewUnits) {
      HandleOnUnitIconNeedUpdate_ViewUnitsMode(iconIdx, icon);
    } else if (Mode == ModeEnum.SelectLeader) {
      HandleOnUnitIconNeedUpdate_SelectLeaderMode(iconIdx, icon);
    } else if (Mode == ModeEnum.Pokedex) {
      HandleOnUnitIconNeedUpdate_PokedexMode(iconIdx, icon);
    } else if (Mode == ModeEnum.ViewShards) {
      HandleOnUnitIconNeedUpdate_ViewShardsMode(iconIdx, icon);
    }
  }

  /// <summary>
  /// Icon 0 is the remove slot and carries no unit. Unit icons are shifted by one, so icon 3 shows
  /// User.Units[2].
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_SelectTeamMemberMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (iconIdx == 0) {
      icon.gameObject.SetActive(true);
      icon.IconOverlay.gameObject.SetActive(false);
      icon.Icon.gameObject.SetActive(true);
      icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _removeIconSpriteId);
      icon.CenterTextMesh.text = string.Empty;
      icon.LowerTextMesh.text = string.Empty;
      icon.AssociatedPlayerUnitData = null;
      return;
    } 
    
    if ((iconIdx - 1) < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);

        UserUnitData uud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx - 1];
        icon.AssociatedPlayerUnitData = uud;

        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        // Unit sprites are named by unit number. A result of -1 means the collection has no such
        // sprite, and the unknown sprite is used instead.
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        UnitData gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(uud.UnitNum);

        // The centre label shows TEAM when the unit is in the team being shown. Otherwise it shows
        // COST when adding the unit would exceed the maximum, using the same sum as the click
        // handler. Both cases grey the icon.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(uud, SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurTeamShown)) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
          icon.Icon.color = ColorIconGrey;
        } else if (gud.Cost + SolvaraMonoSingletonPanel<TeamPanel>.Instance.CurModifyingTeamCost > SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamMaxCost()) {
          icon.CenterTextMesh.text = "COST";
          icon.CenterTextMesh.color = ColorTextCost;
          icon.Icon.color = ColorIconGrey;
        } else {
          icon.CenterTextMesh.text = string.Empty;
          icon.Icon.color = Color.white;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        // Overlay priority is the leader mark first, then the lock mark; otherwise the overlay is
        // hidden.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }

      return;
    }

    // Indexes past the last unit hide the icon and drop its unit reference.
    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Indexes User.Units directly, with no leading slot. Units with MaxLvl 1 are greyed because the
  /// click handler will not take them as fusion bases.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_SelectMainFusionUnitMode(int iconIdx, UnitSelectionGridUnitIcon icon) {      
    if (iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);

        UserUnitData uud = icon.AssociatedPlayerUnitData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        UnitData gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
        if (gud.MaxLvl == 1) {
          icon.Icon.color = ColorIconGrey;
        } else {
          icon.Icon.color = Color.white;
        }

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(icon.AssociatedPlayerUnitData)) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
        } else {
          icon.CenterTextMesh.text = string.Empty;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }

      return;
    }

    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Indexes _evolvableUnits, so that list must be built from current data before the grid redraws.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_SelectMainEvolveUnitMode(int iconIdx, UnitSelectionGridUnitIcon icon) {      
    if (iconIdx < _evolvableUnits.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);

        UserUnitData uud = icon.AssociatedPlayerUnitData = _evolvableUnits[iconIdx];
        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(uud)) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
        } else {
          icon.CenterTextMesh.text = string.Empty;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        UnitData gud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(icon.AssociatedPlayerUnitData.UnitNum);
        if (gud.MaxLvl == 1) {
          icon.Icon.color = ColorIconGrey;
        } else {
          icon.Icon.color = Color.white;
        }

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }

      return;
    }

    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Greys team and locked units, which the sell click refuses. Overlay priority is the leader
  /// mark, then the lock mark, then the selected mark for units in _selectedUnits.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_SellUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon) {      
    if (iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);
      
        UserUnitData uud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
        icon.AssociatedPlayerUnitData = uud;

        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(uud)) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
          icon.Icon.color = ColorIconGrey;
        } else if (uud.Lock) {
          icon.CenterTextMesh.text = string.Empty;
          icon.Icon.color = ColorIconGrey;
        } else {
          icon.CenterTextMesh.text = string.Empty;
          icon.Icon.color = Color.white;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (_selectedUnits.Contains(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_selectedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }

      return;
    }

    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Icon 0 shows the owned count over BoxSpace and turns red when over. For example, 52 units with
  /// 50 space reads 52/50 in red, while 50/50 stays white.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_ViewUnitsMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (iconIdx == 0) {
      icon.gameObject.SetActive(true);
 
      icon.CenterTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace) {
        icon.CenterTextMesh.color = SolvaraColor.Red;
      } else {
        icon.CenterTextMesh.color = Color.white;
      }

      icon.LowerTextMesh.text = "SPACE";
      icon.LowerTextMesh.color = Color.white;
      icon.Icon.gameObject.SetActive(false);
      icon.IconOverlay.gameObject.SetActive(false);
      return;
    } 
    
    // The remaining icons show User.Units shifted by one, as in team mode.
    if ((iconIdx - 1) < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);
      icon.Icon.color = Color.white;
        UserUnitData uud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx - 1];
        icon.AssociatedPlayerUnitData = uud;

        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsUnitInTeam(uud)) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
        } else {
          icon.CenterTextMesh.text = string.Empty;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }

      return;
    }

    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Compares MongoId with string.Compare to label the current leader TEAM; a result of 0 means the
  /// ids are equal.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_SelectLeaderMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);

        UserUnitData uud = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[iconIdx];
        icon.AssociatedPlayerUnitData = uud;

        tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(uud.UnitNum);
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(uud.UnitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }

        if (string.Compare(SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit.MongoId, uud.MongoId) == 0) {
          icon.CenterTextMesh.text = "TEAM";
          icon.CenterTextMesh.color = ColorTextSet;
        } else {
          icon.CenterTextMesh.text = string.Empty;
        }

        icon.LowerTextMesh.text = FilterString(uud);
        icon.LowerTextMesh.color = SortColours[(int)SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter];

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(uud)) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else if (uud.Lock) {
          icon.IconOverlay.gameObject.SetActive(true);
          icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
          icon.IconOverlay.color = Color.white;
        } else {
          icon.IconOverlay.gameObject.SetActive(false);
        }
      
      return;
    }

    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Icon i shows unit number i + 1. Never-owned numbers get the unknown sprite. The number is
  /// always shown as the lower text, and no unit data is attached.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_PokedexMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    if (iconIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length) {
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);
      icon.AssociatedPlayerUnitData = null;
          
      int unitNum = iconIdx + 1;

      tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.BinarySearch(unitNum) >= 0) {
        int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(unitNum.ToString());
        if (ssid != -1) {
          icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
        } else {
          icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
        }
      } else {
        icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
      }
      icon.Icon.color = Color.white;
      
      icon.CenterTextMesh.text = string.Empty;
      icon.LowerTextMesh.text = unitNum.ToString();
      icon.LowerTextMesh.color = Color.white;
      icon.IconOverlay.gameObject.SetActive(false);
      return;
    } 
    
    icon.gameObject.SetActive(false);
    icon.AssociatedPlayerUnitData = null;
  }

  /// <summary>
  /// Draws shard entries from the parallel lists, with the shard count as the lower text. Fewer
  /// than 100 shards greys both icon and overlay, matching the threshold in the click handler.
  /// </summary>
  private void HandleOnUnitIconNeedUpdate_ViewShardsMode(int iconIdx, UnitSelectionGridUnitIcon icon) {
    icon.AssociatedPlayerUnitData = null;       // make it not a unit
    if (iconIdx < _shardKeys.Count) {
      int unitNum = _shardKeys[iconIdx];
      icon.gameObject.SetActive(true);
      icon.Icon.gameObject.SetActive(true);
      tk2dSpriteCollectionData unitTieredIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
      int ssid = unitTieredIconSpriteCollection.GetSpriteIdByName(unitNum.ToString());
      if (ssid != -1) {
        icon.Icon.SetSprite(unitTieredIconSpriteCollection, ssid);
      } else {
        icon.Icon.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), _unknownIconSpriteId);
      }
      int sharesLeft = _shardValues[iconIdx];
      if (sharesLeft < 100) {
        icon.Icon.color = ColorIconGrey;
        icon.IconOverlay.color = ColorIconGrey;
      } else {
        icon.Icon.color = Color.white;
        icon.IconOverlay.color = Color.white;
      }
      icon.CenterTextMesh.text = string.Empty;
      icon.LowerTextMesh.text = sharesLeft.ToString();
      icon.LowerTextMesh.color = Color.white;
      icon.IconOverlay.gameObject.SetActive(true);
      icon.IconOverlay.SetSprite(_shardOverlayIconSpriteId);
    } else {
      icon.gameObject.SetActive(false);
      icon.AssociatedPlayerUnitData = null;
    }
  }

  /// <summary>
  /// Shows the sell bar only in sell mode. The 125-unit shift of mask, bar, frame and scroll length
  /// is applied only when the bar's active state actually changes, so repeated calls never apply it
  /// twice.
  /// </summary>
  private void UpdateSellModeUI() {
    if (Mode == ModeEnum.SellUnits) {
			if (!_sellBarUINode.activeSelf) {
				var v = _btmMaskTransform.localPosition; v.y += 125; _btmMaskTransform.localPosition = v;
				v = _sellBarTransform.localPosition; v.y += 125; _sellBarTransform.localPosition = v;
				v = _backgroundFrame.dimensions; v.y -= 125; _backgroundFrame.dimensions = v;
        _unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength -= 125;
			}
			_sellBarUINode.SetActive(true);
      // Shows text such as 3/10, with the coin total formatted with group separators.
      _sellUnitsSelectedCountTextMesh.text = _selectedUnits.Count + "/10";
      _sellUnitsCoinsCountTextMesh.text = CalCoinsFromSelling().ToString("n0");
    } else {
			if (_sellBarUINode.activeSelf) {
				var v = _btmMaskTransform.localPosition; v.y -= 125; _btmMaskTransform.localPosition = v;
				v = _sellBarTransform.localPosition; v.y -= 125; _sellBarTransform.localPosition = v;
				v = _backgroundFrame.dimensions; v.y += 125; _backgroundFrame.dimensions = v;
        _unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 125;
			}
			_sellBarUINode.SetActive(false);
		}
  }

  /// <summary>
  /// Checks run in order: an empty selection, then a leader in the selection, then the confirm
  /// dialog is built. Any selected unit with Rarity 3 or more adds a warning line.
  /// </summary>
  private void HandleSellBtnOnClick() {
    if (_selectedUnits.Count <= 0) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "No units selected", "Ok");
      return;
    }

    for (int i = 0; i < _selectedUnits.Count; i++) {
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.IsLeaderUnit(_selectedUnits[i])) {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "Leader unit cannot be sold!", "Ok");
        return;
      }
    }

    bool containsRare = false;
    for (int i = 0; i < _selectedUnits.Count; i++) {
   UnitData uData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
      if (uData.Rarity >= 3) {
        containsRare = true;
      }
    }

    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory", "Sell the selected units for " + CalCoinsFromSelling() + " coins?" + ((containsRare) ? "\n<#ff5555>Selected units contains Rare Monster(s)!" : string.Empty), "Ok", "Cancel", true, true);
    // The confirm handlers are hooked after the dialog is set up; each one removes both hooks when
    // it runs.
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleSellUnitsDialogOkBtnOnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleSellUnitsDialogCancelBtnOnClick;
  }

  private void HandleSellUnitsDialogOkBtnOnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleSellUnitsDialogOkBtnOnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleSellUnitsDialogCancelBtnOnClick;
    // Passes a copy of the selection; the result arrives through HandleOnSellComplete.
    SolvaraMonoSingleton<UserUnitDataService>.Instance.SellUnits(_selectedUnits.ToArray());
  }

  /// <summary>
  /// Coins are computed before the selection is cleared, because CalCoinsFromSelling sums over
  /// _selectedUnits; clearing first would report 0.
  /// </summary>
  private void HandleOnSellComplete(UserUnitDataService.SellUnitsReturnData returnData) {
    SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn();
    SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[] { new RewardData() { Type = RewardData.RewardTypeEnum.Coin, Qty = CalCoinsFromSelling() } };
    _selectedUnits.Clear();
    Refresh();
  }

  private void HandleSellUnitsDialogCancelBtnOnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleSellUnitsDialogOkBtnOnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleSellUnitsDialogCancelBtnOnClick;
  }

  /// <summary>
  /// Adds SellValue + (level - 1) * SellValueLvl for each selected unit. SellValue 100,
  /// SellValueLvl 20 and level 5 give 100 + 4 * 20 = 180. An empty selection gives 0.
  /// </summary>
  int CalCoinsFromSelling() {
    int totalCoins = 0;
    for (int i = 0; i < _selectedUnits.Count; i++) {
   UnitData uData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_selectedUnits[i].UnitNum);
   totalCoins += uData.SellValue + (_selectedUnits[i].CalculateCurLvl(uData.ExpCurve, uData.MaxLvl) - 1) * uData.SellValueLvl;
    }
    return totalCoins;
  }

  /// <summary>
  /// Rebuilds the parallel shard lists from User.Shards, keeping only positive counts, in the
  /// enumeration order of User.Shards. Keys are strings parsed with Int32.Parse, which throws on a
  /// non-numeric key.
  /// </summary>
  private void UpdateShardList() {
    _shardKeys.Clear();
    _shardValues.Clear();
    foreach (var entry in SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards) {
      if (entry.Value > 0) {
        _shardKeys.Add(Int32.Parse(entry.Key));
        _shardValues.Add(entry.Value);
      }
    }        
  }

  /// <summary>
  /// Builds the lower label for a unit under the current filter. Stats are floor((base + gain *
  /// (level - 1)) * attribute multiplier). HP base 500, gain 10, level 11 and multiplier 1.1 give
  /// floor(600 * 1.1) = 660; at level 1 the result is the base times the multiplier.
  /// </summary>
  public static string FilterString(UserUnitData userUnitData) {
    UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
    int unitCurUnitLvl = userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);

    switch (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter) {
      case InventoryFilterEnum.HP:
        return Mathf.FloorToInt((unitData.HPBase + (unitData.HPGain * (unitCurUnitLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, userUnitData.AttrType)).ToString();
      case InventoryFilterEnum.ATK:
        return Mathf.FloorToInt((unitData.AtkBase + (unitData.AtkGain * (unitCurUnitLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, userUnitData.AttrType)).ToString(); 
      case InventoryFilterEnum.RARE:
        return Utility.ToRoman(unitData.Rarity);
      case InventoryFilterEnum.LVL:
        // Shows current over maximum level, such as 12/40.
        return unitCurUnitLvl + "/" + unitData.MaxLvl;
      // ELEM, TIME and any filter not listed show no text.
      case InventoryFilterEnum.ELEM:
        return string.Empty;
      case InventoryFilterEnum.REC:
        return Mathf.FloorToInt((unitData.RecBase + (unitData.RecGain * (unitCurUnitLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, userUnitData.AttrType)).ToString();
      case InventoryFilterEnum.SPD:
        return Mathf.FloorToInt((unitData.SpdBase + (unitData.SpdGain * (unitCurUnitLvl - 1))) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, userUnitData.AttrType)).ToString();
      case InventoryFilterEnum.COST:
      return unitData.Cost.ToString();
      case InventoryFilterEnum.TIME:
      return string.Empty;
      default:
        return string.Empty;
    }
  }
}
