/*
 * Displays one unit's name, portrait, rarity, stats and a scrolling list of skills, statuses and
 * blessings, in one of three display modes. Callers set DisplayMode plus UserUnitToShow (user or
 * virtual modes) or UnitEntityToShow (core game mode) before AnimateIn, which wires the input
 * handlers once and then runs UpdateUIUserUnit or UpdateUIUnitEntity. Both builders stack rows
 * downward under the stats pane, draw them from a pool grown by GetScrollItemAtIdx, hide leftover
 * rows and set the scroll content length. Closing clears UserUnitToShow, reopens any
 * BackBtnPanelToCall, and sends a team-setup update if the lock state was flipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.SceneManagement;

public class UnitDescriptionPanel : NonStackablePanel<UnitDescriptionPanel>
{
	public enum DisplayModeEnum {
		ShowUserUnit = 0,
		ShowCoreGameUnit = 1,
		ShowVirtualUnit = 2
	}

	/// <summary>
	/// Chooses which builder AnimateIn runs: ShowUserUnit and ShowVirtualUnit read UserUnitToShow,
	/// and ShowCoreGameUnit reads UnitEntityToShow.
	/// </summary>
	public DisplayModeEnum DisplayMode { get; set; }

	public UnitEntity UnitEntityToShow { get; set; }

	public UserUnitData UserUnitToShow { get; set; }

	/// <summary>
	/// Panel reopened by the back button or a background tap; it is cleared after use, so each
	/// assignment reopens it at most once.
	/// </summary>
	public PanelBase BackBtnPanelToCall { get; set; }

	public bool ShowShareBtn
	{
		// The assigned value is ignored: any assignment shows the share button unless the region
		// is China. AnimateOut hides it again.
		set
		{
			if (GameGlobals.Region != ReleaseRegion.China)
			{
				_shareBtn.gameObject.SetActive(true);
			}
		}
	}

	[SerializeField]
	tk2dSlicedSprite _nameBackingSlicedSprite;

	[SerializeField]
	TMPro.TextMeshPro _nameTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _unitNumTextMesh;

	[SerializeField]
	tk2dUIToggleButton _lockToggle;

	[SerializeField]
	ParticleSystem _particleSys;

	[SerializeField]
	SpriteRenderer _unitSprite;

	[SerializeField]
	tk2dSprite _unitSpriteShadow;

	[SerializeField]
	TMPro.TextMeshPro _statsAugmentTypeTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _raceTextMesh;

	[SerializeField]
	tk2dSprite[] _rarityStars;

	[SerializeField]
	UnitStatsPane _statsPane;

	[SerializeField]
	tk2dUIScrollableArea _scrollableArea;

	[SerializeField]
	UnitDescriptionPanelSkillNStatusScrollItem _scrollItemTemplate;

	[SerializeField]
	TMPro.TextMeshPro _scrollItemStatusesTitle;

	[SerializeField]
	TMPro.TextMeshPro _scrollItemAttackTitle;

	[SerializeField]
	tk2dUIItem _shareBtn;

	/// <summary>
	/// Set on the first AnimateIn, so the handlers are subscribed and the scroll area is enlarged
	/// only once.
	/// </summary>
	bool _isInitialised;
	/// <summary>
	/// Row pool; index 0 is the scene template itself, and later rows are clones that are kept and
	/// reused across openings.
	/// </summary>
	List<UnitDescriptionPanelSkillNStatusScrollItem> _scrollItems = new List<UnitDescriptionPanelSkillNStatusScrollItem>();
	/// <summary>
	/// Flips on every lock toggle, so two toggles cancel out and no server update is sent on close.
	/// </summary>
	bool _isLockToggledToUpdateServer;
	Vector2 _scrollAreaDownPosition;
	/// <summary>
	/// Set once a press on the scroll background has moved far enough to count as a scroll rather
	/// than a tap.
	/// </summary>
	bool _userScrollSoShouldNotClosePanel;

	public override void AnimateIn (float offset = 0)
	{
		base.AnimateIn (offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += HandleBackBtn;

			// Allow clicking on the scroll area's "background" so that the panel can be closed
			_scrollableArea.backgroundUIItem.OnDown += delegate {
				_scrollAreaDownPosition = tk2dUIManager.Instance.ResultTouch.position;
				_userScrollSoShouldNotClosePanel = false;
			};
			_scrollableArea.backgroundUIItem.OnDownAndHold += delegate {
				Vector2 t = tk2dUIManager.Instance.ResultTouch.position;
				// sqrMagnitude avoids a square root: 225 is 15 squared, so a drag of 10 units
				// (100) still counts as a tap while 16 units (256) counts as a scroll.
				if ( (t - _scrollAreaDownPosition).sqrMagnitude > 225f)
				{
					_userScrollSoShouldNotClosePanel = true;
				}
			};
			// Releasing without having scrolled behaves like the back button.
			_scrollableArea.backgroundUIItem.OnUp += delegate {
				if (!_userScrollSoShouldNotClosePanel)
				{
					HandleBackBtn();
				}
			};

			_lockToggle.OnToggle += delegate (tk2dUIToggleButton btn) {
				if (UserUnitToShow != null) {

					// Writes the lock straight onto the unit data; the server is told only in
					// AnimateOut.
					UserUnitToShow.Lock = _lockToggle.IsOn;
					_isLockToggledToUpdateServer = !_isLockToggledToUpdateServer;
				}
			};

			_shareBtn.OnClick += HandleShareBtnOnClick;
			_shareBtn.gameObject.SetActive(false);

			// Registers the template as pool slot 0, so GetScrollItemAtIdx reuses it before
			// cloning.
			_scrollItems.Add(_scrollItemTemplate);

			// Ready iPhone X screens
            if(tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				// Screens more than 1.75 times as tall as they are wide (2436 by 1125 is about
				// 2.17) get 250 more units of visible scroll area; on other screens only the core
				// game scene gets the same increase.
				_scrollableArea.VisibleAreaLength += 250f;
			}
            else
            {
                if (SceneManager.GetActiveScene().name.Equals("CoreGameScene"))
                {
                    _scrollableArea.VisibleAreaLength += 250f;
                }
            }
		}

		// Virtual units share the user-unit builder; UpdateUIUserUnit hides the lock toggle for
		// them.
		if (DisplayMode == DisplayModeEnum.ShowUserUnit || DisplayMode == DisplayModeEnum.ShowVirtualUnit)
		{
			UpdateUIUserUnit();
		}
		else
		{
			UpdateUIUnitEntity();
		}

		// Scroll back to start position
		_scrollableArea.SetScrollPercentWithoutEvent(0);
		_particleSys.Play();
	}

	void HandleBackBtn ()
	{
		// Reopens the caller panel before closing; clearing the reference stops a later close from
		// reopening it again.
		if(BackBtnPanelToCall != null)
		{
			BackBtnPanelToCall.AnimateIn();
			BackBtnPanelToCall = null;
		}
		AnimateOut();
	}

	public override void AnimateOut (bool setInactiveAfterAnimateOut = false)
	{
		// An odd number of lock toggles since the last refresh means the lock changed, so the team
		// setup is pushed to the server.
		if (_isLockToggledToUpdateServer)
		{
			SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
		}
		_shareBtn.gameObject.SetActive(false);
		_particleSys.Stop();
		UserUnitToShow = null;
		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	void UpdateUIUserUnit()
	{
		// Toggle for user unit (lock option)
		if (UserUnitToShow.MongoId == null || UserUnitToShow.MongoId.Length <= 1
		    || DisplayMode == DisplayModeEnum.ShowVirtualUnit)
		{
			// The toggle is hidden when the unit has no id of two or more characters, or in
			// virtual mode; otherwise it mirrors the stored lock and the change flag is reset.
			_lockToggle.gameObject.SetActive(false);
		}
		else
		{
			_lockToggle.gameObject.SetActive(true);
			_lockToggle.IsOn = UserUnitToShow.Lock;
			_isLockToggledToUpdateServer = false;
		}

		// Background and Name
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(UserUnitToShow.UnitNum);
		_nameTextMesh.text = (unitData.Name != null) ? unitData.Name : string.Empty;
		Vector2 dims = _nameBackingSlicedSprite.dimensions;
		Vector3 pos = _nameTextMesh.transform.localPosition;
		// The backing width is the text width plus 100, clamped between 300 and 900: a 150-wide
		// name gets 300, a 500-wide name 600, and an 850-wide name 900.
		dims.x = Mathf.Clamp(Utility.CalculateTextWidth(_nameTextMesh, _nameTextMesh.text) + 100f, 300f, 900f);
		_nameBackingSlicedSprite.dimensions = dims;
		// The text position captured before the resize is written back, so the name stays where it
		// was.
		_nameTextMesh.transform.localPosition = pos;

		// Unit Number and Picture
		_unitNumTextMesh.text = "NO. " + UserUnitToShow.UnitNum.ToString();

		Sprite unitSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UserUnitToShow.UnitNum);
		if (unitSprite != null)
		{
			_unitSprite.gameObject.SetActive(true);
			_unitSpriteShadow.gameObject.SetActive(true);
			_unitSprite.sprite = unitSprite;
			float width = _unitSprite.sprite.bounds.size.x;
			Vector3 unitShadowScale = _unitSpriteShadow.scale;
			// Scales the shadow to 1.2 times the portrait width, using the shadow sprite's width
			// from boundsData[1].x: a 4-unit portrait over a 2-unit shadow sprite gives scale 2.4.
			unitShadowScale.x = width / _unitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
			_unitSpriteShadow.scale = unitShadowScale;
		}
		else
		{
			_unitSprite.gameObject.SetActive(false);
			_unitSpriteShadow.gameObject.SetActive(false);
		}

		// Rarity
		_statsAugmentTypeTextMesh.text = UserUnitToShow.AttrType.ToString().Replace('_', ' ');
		_raceTextMesh.text = unitData.Race;
		// Stars up to the current rarity are solid white, stars up to the best reachable evolved
		// rarity are black at half alpha, and the rest are hidden: rarity 3 with max 5 and six
		// stars gives 3 white, 2 dim and 1 hidden.
		int maxRarity = GetMaxRarity(unitData);
		for (int i = 0; i < _rarityStars.Length; i++)
		{
			if(i < unitData.Rarity)
			{
				_rarityStars[i].gameObject.SetActive(true);
				_rarityStars[i].color = new Color(1f, 1f, 1f, 1f);
			}
			else if(i < maxRarity)
			{
				_rarityStars[i].gameObject.SetActive(true);
				_rarityStars[i].color = new Color(0f, 0f, 0f, 0.5f);
			}
			else
			{
				_rarityStars[i].gameObject.SetActive(false);
			}
		}

		// Stats
		_statsPane.UpdateUIWithAddition(unitData, UserUnitToShow, 0, 0f, 0f, 0f, 0f);
		_statsPane.ExpRootNode.SetActive(true);
		dims = _statsPane.BackgroundSlicedSprite.dimensions;
		// The stats background grows with the lore text: 225 plus its measured height.
		dims.y = 225f + Utility.CalculateTextHeight(_statsPane.LoreTextMesh, _statsPane.LoreTextMesh.text);
		_statsPane.BackgroundSlicedSprite.dimensions = dims;

		// Scroll Items
		int activeScrollItemIdx = -1;
		// curLen is the running depth: each row is placed at y = -curLen, then curLen grows by the
		// row's height plus a 10-unit gap. With a 400-tall stats pane the first row sits at -410,
		// and a 120-tall row moves the next one to -540.
		float curLen = _statsPane.BackgroundSlicedSprite.dimensions.y + 10f;

		_scrollItemStatusesTitle.gameObject.SetActive(false);
		_scrollItemAttackTitle.gameObject.SetActive(false);

		// A skill name of zero or one characters counts as no skill and gets no row.
		if(unitData.SS.Length > 1)
		{
			++activeScrollItemIdx;
			UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
			scrollItem.gameObject.SetActive(true);
			scrollItem.UpdateUI(SkillType.ss, unitData.SS, UserUnitToShow.SSLvl);
			pos = scrollItem.transform.localPosition;
			pos.y = -curLen;
			scrollItem.transform.localPosition = pos;
			curLen += scrollItem.Background.dimensions.y + 10f;
		}

		if(unitData.FS.Length > 1)
		{
			++activeScrollItemIdx;
			UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
			scrollItem.gameObject.SetActive(true);
			scrollItem.UpdateUI(SkillType.fs, unitData.FS, UserUnitToShow.FSLvl);
			pos = scrollItem.transform.localPosition;
			pos.y = -curLen;
			scrollItem.transform.localPosition = pos;
			curLen += scrollItem.Background.dimensions.y + 10f;
		}

		// Unit Passives
		for(int i = 0; i < 3; ++i)
		{
			// At most three passives are shown, even if the unit data lists more.
			if(i < unitData.Passives.Length)
			{
				++activeScrollItemIdx;
				UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
				// A passive whose skill fails to load hides its row and rolls the index back, so
				// the next row reuses that pool slot.
				if (scrollItem.UpdateUI(SkillType.ps, unitData.Passives[i], UserUnitToShow.GetPSLvl(i)) == true)
				{
					scrollItem.gameObject.SetActive(true);
					pos = scrollItem.transform.localPosition;
					pos.y = -curLen;
					scrollItem.transform.localPosition = pos;
					curLen += scrollItem.Background.dimensions.y + 10f;
				}
				else
				{
					scrollItem.gameObject.SetActive(false);
					--activeScrollItemIdx;
				}
			}
		}

		// Spark's Blessing
		int sparkLvl = UserUnitToShow.HpBless + UserUnitToShow.AtkBless + UserUnitToShow.SpdBless + UserUnitToShow.RecBless;
		// The blessing level is the sum of the four stat counts; the row is shown only when that
		// sum is positive.
		if (sparkLvl > 0)
		{
			++activeScrollItemIdx;
			UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
			scrollItem.gameObject.SetActive(true);

			bool hasPreviousValue = false;
			StringBuilder sBuilder = new StringBuilder(64);
			if (UserUnitToShow.HpBless > 0)
			{
				// Each line is the count times the unit's multiplier, formatted with up to two
				// decimals: HpBless 3 with a multiplier of 10 gives "HP +30", and AtkBless 2 with
				// 1.5 gives "ATK +3".
				sBuilder.Append("HP +" + ((float)UserUnitToShow.HpBless * unitData.HPBlessMult).ToString("0.##"));
				hasPreviousValue = true;
			}
			if (UserUnitToShow.AtkBless > 0)
			{
				// A newline goes in only after an earlier line, so there is no leading or trailing
				// blank line.
				if (hasPreviousValue)
				{
					sBuilder.Append('\n');
				}
				sBuilder.Append("ATK +" + ((float)UserUnitToShow.AtkBless * unitData.AtkBlessMult).ToString("0.##"));
				hasPreviousValue = true;
			}
			if (UserUnitToShow.SpdBless > 0)
			{
				if (hasPreviousValue)
				{
					sBuilder.Append('\n');
				}
				sBuilder.Append("SPD +" + ((float)UserUnitToShow.SpdBless * unitData.SpdBlessMult).ToString("0.##"));
				hasPreviousValue = true;
			}
			if (UserUnitToShow.RecBless > 0)
			{
				if (hasPreviousValue)
				{
					sBuilder.Append('\n');
				}
				sBuilder.Append("REC +" + ((float)UserUnitToShow.RecBless * unitData.RecBlessMult).ToString("0.##"));
				hasPreviousValue = true;
			}
			scrollItem.UpdateUI("PASSIVE", "Spark's Blessings", sBuilder.ToString(), "LV", sparkLvl.ToString());
			pos = scrollItem.transform.localPosition;
			pos.y = -curLen;
			scrollItem.transform.localPosition = pos;
			curLen += scrollItem.Background.dimensions.y + 10f;
		}

		// Hides pool rows left over from a longer earlier list; the total depth becomes the scroll
		// content length.
		for (int i = activeScrollItemIdx + 1; i < _scrollItems.Count; ++i) {
			_scrollItems[i].gameObject.SetActive(false);
		}
		_scrollableArea.ContentLength = curLen;
	}

	void UpdateUIUnitEntity()
	{
		// Stats 
		UnitData unitData = UnitEntityToShow.AssignedUnitData;
		// Core game mode takes the name, number and portrait from the entity's assigned unit data
		// instead of looking them up by unit number.
		_nameTextMesh.text = (unitData.Name != null) ? unitData.Name : string.Empty;
		Vector2 dims = _nameBackingSlicedSprite.dimensions;
		Vector3 pos = _nameTextMesh.transform.localPosition;
		dims.x = Mathf.Clamp(Utility.CalculateTextWidth(_nameTextMesh, _nameTextMesh.text) + 100f, 300f, 900f);
		_nameBackingSlicedSprite.dimensions = dims;
		_nameTextMesh.transform.localPosition = pos;

		// Unit Number and Picture
		_unitNumTextMesh.text = "NO. " + unitData.Id.ToString();

		Sprite unitSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitEntityToShow.AssignedUnitData.Id);
		if (unitSprite != null)
		{
			_unitSprite.gameObject.SetActive(true);
			_unitSpriteShadow.gameObject.SetActive(true);
			_unitSprite.sprite = unitSprite;
			float width = _unitSprite.sprite.bounds.size.x;
			Vector3 unitShadowScale = _unitSpriteShadow.scale;
			unitShadowScale.x = width / _unitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
			_unitSpriteShadow.scale = unitShadowScale;
		}
		else
		{
			_unitSprite.gameObject.SetActive(false);
			_unitSpriteShadow.gameObject.SetActive(false);
		}

		// Race and Rarity
		_raceTextMesh.text = unitData.Race;
		int maxRarity = GetMaxRarity(unitData);
		for (int i = 0; i < _rarityStars.Length; i++)
		{
			if(i < unitData.Rarity)
			{
				_rarityStars[i].gameObject.SetActive(true);
				_rarityStars[i].color = new Color(1f, 1f, 1f, 1f);
			}
			else if(i < maxRarity)
			{
				_rarityStars[i].gameObject.SetActive(true);
				_rarityStars[i].color = new Color(0f, 0f, 0f, 0.5f);
			}
			else
			{
				_rarityStars[i].gameObject.SetActive(false);
			}
		}

		// Stats
		_statsPane.ExpRootNode.SetActive(false);
		// With no lore or experience shown, the stats background uses a fixed height of 200 rather
		// than one based on text.
		_statsPane.LoreTextMesh.gameObject.SetActive(false);
		dims = _statsPane.BackgroundSlicedSprite.dimensions;
		dims.y = 200f;
		_statsPane.BackgroundSlicedSprite.dimensions = dims;
		
		// Scroll Items
		int activeScrollItemIdx = -1;
		float curLen = _statsPane.BackgroundSlicedSprite.dimensions.y + 10f;

		// The statuses title takes 70 units of depth, followed by one row per active status.
		if (UnitEntityToShow.StatusControl.Statuses.Count > 0) {
			_scrollItemStatusesTitle.gameObject.SetActive(true);
			pos = _scrollItemStatusesTitle.transform.localPosition;
			pos.y = -curLen;
			_scrollItemStatusesTitle.transform.localPosition = pos;
			curLen += 70f;

			for(int i = 0; i < UnitEntityToShow.StatusControl.Statuses.Count; ++i)
			{
				++activeScrollItemIdx;
				UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
				scrollItem.gameObject.SetActive(true);
				scrollItem.UpdateUI(UnitEntityToShow.StatusControl.Statuses[i]);
				pos = scrollItem.transform.localPosition;
				pos.y = -curLen;
				scrollItem.transform.localPosition = pos;
				curLen += scrollItem.Background.dimensions.y + 10f;
			}
		}
		else {
			_scrollItemStatusesTitle.gameObject.SetActive(false);
		}

		// The attack title is always shown, whether or not any attack rows follow.
		_scrollItemAttackTitle.gameObject.SetActive(true);
		pos = _scrollItemAttackTitle.transform.localPosition;
		pos.y = -curLen;
		_scrollItemAttackTitle.transform.localPosition = pos;
		curLen += 70f;

		// Attack
		CreepUnit creepUnit = UnitEntityToShow as CreepUnit;
		// Creeps, with or without FSSkills, take the creep branch; other units are cast to
		// WanJiaQiu.
		if (creepUnit != null)
		{
			// Creeps show "???" in place of an attribute.
			_statsAugmentTypeTextMesh.text = "???" ;
			_statsPane.UpdateUI(UnitEntityToShow);

			// Attacks
			if(creepUnit.FSSkills != null)
			{
				for(int i = 0; i < creepUnit.FSSkills.Length; ++i)
				{
					++activeScrollItemIdx;
					UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
					scrollItem.gameObject.SetActive(true);
					// FSSkills, the creep data's FS entries and AttackSkillsCooldown are read at
					// the same index, so they must line up; rows are labelled ATTACK 1, ATTACK 2
					// and so on, with the cooldown shown under TURN.
					scrollItem.UpdateUI("ATTACK " + (i + 1), creepUnit.FSSkills[i], creepUnit.AssignedCreepUnitData.FS[i].Lvl, creepUnit.AttackSkillsCooldown[i], true);
					pos = scrollItem.transform.localPosition;
					pos.y = -curLen;
					scrollItem.transform.localPosition = pos;
					curLen += scrollItem.Background.dimensions.y + 10f;
				}
			}

			// Passives
			if(creepUnit.AssignedCreepUnitData.Passives != null)
			{
				for (int i = 0; i < creepUnit.AssignedCreepUnitData.Passives.Length; ++i)
				{
					++activeScrollItemIdx;
					UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
					scrollItem.gameObject.SetActive(true);
					
					// As in the user builder, a passive that fails to load hides its row and frees
					// its pool slot.
					if (scrollItem.UpdateUI(SkillType.ps, creepUnit.AssignedCreepUnitData.Passives[i].Name, creepUnit.AssignedCreepUnitData.Passives[i].Lvl, true) == true)
					{
						pos = scrollItem.transform.localPosition;
						pos.y = -curLen;
						scrollItem.transform.localPosition = pos;
						curLen += scrollItem.Background.dimensions.y + 10f;
					}
					else
					{
						scrollItem.gameObject.SetActive(false);
						--activeScrollItemIdx;
					}
				}
			}
		}
		else
		{
			// Any non-creep entity is treated as WanJiaQiu and read through its
			// AssignedUserUnitData.
			WanJiaQiu userUnit = UnitEntityToShow as WanJiaQiu;

			// Stats tab
			_statsAugmentTypeTextMesh.text = userUnit.AssignedUserUnitData.AttrType.ToString();
			_statsPane.UpdateUI(userUnit);

			// Attacks
			if (unitData.SS.Length > 1)
			{
				++activeScrollItemIdx;
				UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
				scrollItem.gameObject.SetActive(true);
				scrollItem.UpdateUI(SkillType.ss, unitData.SS, userUnit.AssignedUserUnitData.SSLvl);
				pos = scrollItem.transform.localPosition;
				pos.y = -curLen;
				scrollItem.transform.localPosition = pos;
				curLen += scrollItem.Background.dimensions.y + 10f;
			}

			if (unitData.FS.Length > 1)
			{
				++activeScrollItemIdx;
				UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
				scrollItem.gameObject.SetActive(true);
				scrollItem.UpdateUI(SkillType.fs, unitData.FS, userUnit.AssignedUserUnitData.FSLvl);
				pos = scrollItem.transform.localPosition;
				pos.y = -curLen;
				scrollItem.transform.localPosition = pos;
				curLen += scrollItem.Background.dimensions.y + 10f;
			}

			// Passives
			for (int i = 0; i < 3; ++i)
			{
				// Up to three passives, each given a row regardless of what UpdateUI returns.
				if (i < unitData.Passives.Length)
				{
					++activeScrollItemIdx;
					UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
					scrollItem.gameObject.SetActive(true);
					scrollItem.UpdateUI(SkillType.ps, unitData.Passives[i], userUnit.AssignedUserUnitData.GetPSLvl(i));
					pos = scrollItem.transform.localPosition;
					pos.y = -curLen;
					scrollItem.transform.localPosition = pos;
					curLen += scrollItem.Background.dimensions.y + 10f;
				}
			}

			// Spark's Blessing
			UserUnitData userUnitData = userUnit.AssignedUserUnitData;
			int sparkLvl = userUnitData.HpBless + userUnitData.AtkBless + userUnitData.SpdBless + userUnitData.RecBless;
			// Builds the same blessing row as UpdateUIUserUnit, read from the entity's user data.
			if (sparkLvl > 0)
			{
				++activeScrollItemIdx;
				UnitDescriptionPanelSkillNStatusScrollItem scrollItem = GetScrollItemAtIdx(activeScrollItemIdx);
				scrollItem.gameObject.SetActive(true);

				bool hasPreviousValue = false;
				StringBuilder sBuilder = new StringBuilder(64);
				if (userUnitData.HpBless > 0)
				{
					sBuilder.Append("HP +" + ((float)userUnitData.HpBless * unitData.HPBlessMult).ToString("0.##"));
					hasPreviousValue = true;
				}
				if (userUnitData.AtkBless > 0)
				{
					if (hasPreviousValue)
					{
						sBuilder.Append('\n');
					}
					sBuilder.Append("ATK +" + ((float)userUnitData.AtkBless * unitData.AtkBlessMult).ToString("0.##"));
					hasPreviousValue = true;
				}
				if (userUnitData.SpdBless > 0)
				{
					if (hasPreviousValue)
					{
						sBuilder.Append('\n');
					}
					sBuilder.Append("SPD +" + ((float)userUnitData.SpdBless * unitData.SpdBlessMult).ToString("0.##"));
					hasPreviousValue = true;
				}
				if (userUnitData.RecBless > 0)
				{
					if (hasPreviousValue)
					{
						sBuilder.Append('\n');
					}
					sBuilder.Append("REC +" + ((float)userUnitData.RecBless * unitData.RecBlessMult).ToString("0.##"));
					hasPreviousValue = true;
				}
				scrollItem.UpdateUI("PASSIVE", "Spark's Blessings", sBuilder.ToString(), "LV", sparkLvl.ToString());
				pos = scrollItem.transform.localPosition;
				pos.y = -curLen;
				scrollItem.transform.localPosition = pos;
				curLen += scrollItem.Background.dimensions.y + 10f;
			}
		}

		for (int i = activeScrollItemIdx + 1; i < _scrollItems.Count; ++i) {
			_scrollItems[i].gameObject.SetActive(false);
		}
		_scrollableArea.ContentLength = curLen;
	}

	UnitDescriptionPanelSkillNStatusScrollItem GetScrollItemAtIdx(int idx)
	{
		// Clones the template under the same parent until the pool reaches idx, so any index can
		// be requested; a pool of 3 asked for index 4 gains two clones.
		while(idx >= _scrollItems.Count)
		{
			UnitDescriptionPanelSkillNStatusScrollItem newScrollItem = Instantiate<UnitDescriptionPanelSkillNStatusScrollItem>(_scrollItemTemplate, _scrollItemTemplate.transform.position, Quaternion.identity);
			newScrollItem.transform.parent = _scrollItemTemplate.transform.parent;
			_scrollItems.Add(newScrollItem);
		}
		return _scrollItems[idx];
	}

	void HandleShareBtnOnClick ()
	{
		SolvaraMonoSingleton<SolvaraFacebook>.Instance.ShareScreenshot();
	}
	/// <summary>
	/// Walks the evolution tree and returns the highest rarity among its final forms; a unit with
	/// no evolved forms returns its own rarity. For example, A (3) evolving to B (4) and then to C
	/// (5) gives 5. Forms not found locally are skipped, so if none load the result is 0.
	/// </summary>
	int GetMaxRarity(UnitData unitData)
	{
		if(unitData.EvolvedForms != null && unitData.EvolvedForms.Length > 0)
		{
			int currentMaxRarity = 0;
			for(int c = 0; c < unitData.EvolvedForms.Length; c++)
			{
				int evolveUnitNum = unitData.EvolvedForms[c].EvolveToUnitNum;
				UnitData evolveHypothesis = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveUnitNum);
				if(evolveHypothesis != null)
				{
					currentMaxRarity = Mathf.Max(GetMaxRarity(evolveHypothesis), currentMaxRarity);
				}
			}
			return currentMaxRarity;
		}
		else
		{
			return unitData.Rarity;
		}
	}
}
