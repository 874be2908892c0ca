/*
 * Drives one Battle Tower stage view: it lets the player page between cleared stages and the
 * current highest stage, shows the enemies and team for the current one, and handles chest opening
 * and battle start for the rest. Initialise wires every button once, then redraws the stage only
 * when the displayed stage number changes; other methods force a redraw by resetting that cached
 * number. The team is held in a fixed-size slot array that the Inventory tab fills through
 * SetEquippedUnit, after HandleTeamIconOnClick records which slot was tapped. Battle start, co-op,
 * chest opening and the paid-chest dialogs all go through shared singleton services and panels,
 * passing results back by callbacks.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BattleTowerStageTab : SolvaraMonoBehaviour
{
	[SerializeField]
	private AudioClip _startBattleSfx;
	[SerializeField]
	private tk2dSpriteCollectionData _guiCollection;
	[SerializeField]
	private tk2dUIToggleButton _autoBattleBtn;
	public tk2dUIItem LeftBtn;
	public tk2dUIItem RightBtn;
	public tk2dUIItem LeaderboardsBtn;
	public tk2dUIItem RulesAndRewardsBtn;
	public TextMeshPro StageTitleTextMesh;
	public GameObject HighestLevelTitleGO;
	public GameObject[] CreepsRootGO;
	public SpriteRenderer[] CreepsSprite;
	public SpriteRenderer[] CreepsShadowSprite;
	public SolvaraProgressBar[] CreepsHpBar;
	public TextMeshPro[] CreepsLvlSprite;
	public Transform ChestsRootTransform;
	public GameObject[] ChestsGO;
	public GameObject[] ChestsOpenCostGO;
	public GameObject[] ChestsOpenClaimGO;
	public tk2dSprite[] ChestsSprite;
	public tk2dUIItem[] ChestsUIItem;
	public tk2dUIItem MustClaimChestUIItem;
	public Collider MustClaimChestUIItemCollider;
	public GameObject RareToastTextGO;
	public Transform RareToastTextTransform;
	public TextMeshPro RareToastText;
	public GameObject RareRewardNodeGO;
	public GameObject RareRewardCollectedNodeGO;
	public TextMeshPro BattleTowerShardEventRewardText;
	public BattleTowerRulesAndRewardsTabRewardIcon RareRewardIcon;
	public TeamPanelUnitIcon[] UnitIcons;
	public tk2dUIItem CoOpBtn;
	public GameObject CoOpCountGO;
	public TextMeshPro CoOpCountTextmesh;
	public tk2dUIItem BattleBtn;
	public UserUnitData[] Team
	{
		get
		{
			return _team;
		}
	}

	/// <summary>
	/// Guards the one-time event wiring in Initialise, so repeated calls never subscribe the same
	/// handlers twice.
	/// </summary>
	private bool _isInitialised;
	/// <summary>
	/// Stage number last drawn; -1 matches no real stage, so setting it to -1 forces the next
	/// Initialise to redraw everything.
	/// </summary>
	private int _curDisplayedStage = -1;
	/// <summary>
	/// One entry per team slot; a null entry is an empty slot, and slot order is kept all the way
	/// through to battle start.
	/// </summary>
	private UserUnitData[] _team = new UserUnitData[GameGlobals.MaxCharsPerTeam];
	/// <summary>
	/// Sprite id of the "blank" icon, looked up on the first Initialise; SetDisplayTeam needs it,
	/// so Initialise must run before the team is drawn.
	/// </summary>
	private static int _emptyIconSpriteId = -1;
	/// <summary>
	/// Slot index the player tapped last; SetEquippedUnit writes into this slot.
	/// </summary>
	private int _lastSelectedSlot;

	/// <summary>
	/// Safe to call many times: the first call subscribes handlers, each call updates the title, a
	/// full redraw only happens when the stage changed, and the team icons are always refreshed.
	/// </summary>
	public void Initialise()
	{
		if (!_isInitialised)
		{
			_isInitialised = true;

			_emptyIconSpriteId = UnitIcons[0].IconSprite.GetSpriteIdByName ("blank");
			for (int i = 0; i < ChestsUIItem.Length; i++)
			{
				// Copies the loop index so each closure captures its own chest index rather than
				// the shared loop variable.
				int localI = i;
				ChestsUIItem[i].OnClick += () => HandleChestOnClick(localI);
			}
			for (int i = 0; i < UnitIcons.Length; i++)
			{
				int localI = i;
				UnitIcons[i].Btn.OnClick += () => HandleTeamIconOnClick(localI);
			}
			_autoBattleBtn.OnToggle += HandleAutoBattleBtnOnToggle;
			// The toggle starts from the saved preference, so it matches the last choice made in
			// HandleAutoBattleBtnOnToggle.
			_autoBattleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle;

			// Steps one stage down and clamps at 1, then calls Initialise again to redraw; the
			// one-time block is skipped on that call.
			LeftBtn.OnClick += () => {
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay -= 1;
				if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay < 1)
				{
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = 1;
				}
				Initialise();
			};
			// Steps one stage up, clamped to the player's current highest stage; for example with
			// CurStageNum 5 and stage 5 shown, 6 is clamped back to 5.
			RightBtn.OnClick += () => {
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay += 1;
				if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay > SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum)
				{
					SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum;
				}
				Initialise();
			};
			BattleBtn.OnClick += HandleBattleOnClick;
			CoOpBtn.OnClick += HandleCoOpOnClick;
			LeaderboardsBtn.OnClick += HandleLeaderboardsOnClick;
			RulesAndRewardsBtn.OnClick += HandleRulesAndRewardsOnClick;
			MustClaimChestUIItem.OnClick += HandleMustClaimChestOnClick;

			RareRewardIcon.Btn.OnClick += HandleRareRewardIconOnClick;
			RareToastTextGO.SetActive(false);
		}

		int curStage = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
		StageTitleTextMesh.text = "LEVEL " + curStage.ToString();

		// Skips the expensive redraw when the same stage is still shown, e.g. on a call that only
		// needs the team refreshed.
		if (_curDisplayedStage != curStage)
		{
			_curDisplayedStage = curStage;
			// Arrows hide at the ends of the range, so stage 1 has no left arrow and the highest
			// stage has no right arrow.
			LeftBtn.gameObject.SetActive(_curDisplayedStage > 1);
			RightBtn.gameObject.SetActive(_curDisplayedStage < SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum);

			//Stage Displayed is the Highest Stage
			if (curStage == SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum)
			{
				//Clicked before requesting for stage data
				if (SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData == null)
				{
					// Without stage data there is nothing to fight, so creeps, chests, Battle and
					// Co-Op are all hidden and only the highest-level title shows.
					HighestLevelTitleGO.SetActive(true);
					for (int i = 0; i < CreepsRootGO.Length; i++){
						CreepsRootGO[i].SetActive(false);
					}
					for (int i = 0; i < ChestsGO.Length; i++)
					{
						ChestsGO[i].SetActive(false);
					}
					BattleBtn.gameObject.SetActive(false);
					CoOpBtn.gameObject.SetActive(false);
					MustClaimChestUIItemCollider.enabled = false;
				}
				else
				{
					HighestLevelTitleGO.SetActive(false);


					//Set the position of chests
					Vector3 pos = ChestsRootTransform.localPosition;
					// Chests sit higher on the highest stage than on cleared stages, which use
					// -320 below.
					pos.y = -210;
					ChestsRootTransform.localPosition = pos;
					for (int i = 0; i < ChestsGO.Length; i++)
					{
						ChestsGO[i].SetActive(true);
						// Both chest markers are hidden here because chests on the uncleared stage
						// cannot be opened yet.
						ChestsOpenClaimGO[i].SetActive(false);
						ChestsOpenCostGO[i].SetActive(false);
					}

					//Set the enemies hp bar progress
					StageCreepWaveData[] waves = SolvaraMonoSingleton<BattleTowerService>.Instance.CurStageData.CreepWaves;
					// Only the last wave is drawn, with its boss in slot 0 and the other creeps in
					// the remaining slots.
					StageCreepWaveData lastWave = waves[waves.Length - 1];
					int bossPos = 0;
					CreepUnitData bossData = null;
					List<CreepUnitData> nonBossData = new List<CreepUnitData>(5);
					//Look for boss, position and data
					for (int i = 0; i < lastWave.Creeps.Length; i++)
					{
						// Only the first creep marked as boss becomes the boss; any later IsBoss
						// creep is treated as a normal creep.
						if (lastWave.Creeps[i].IsBoss && bossData == null)
						{
							bossData = lastWave.Creeps[i];
							bossPos = i;
						}
						else
						{
							nonBossData.Add(lastWave.Creeps[i]);
						}
					}
					//Get the current hp of each creep
					float[] creepsHp = null;
					// Saved enemy HP is used only when the player has reached the last wave;
					// earlier saves belong to a different wave's creeps.
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave == waves.Length - 1)
					{
						creepsHp = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;
					}
					if (creepsHp == null)
					{
						// Fallback when no saved HP applies: every creep gets a bar value of 1.
						creepsHp = new float[lastWave.Creeps.Length];
						for (int i = 0; i < creepsHp.Length; i++)
						{
							creepsHp[i] = 1;
						}
					}

					//Prepare UI for index 0, which is the boss
					CreepsRootGO[0].SetActive(true);
					CreepsSprite[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(bossData.UnitNum);
					CreepsShadowSprite[0].sprite = CreepsSprite[0].sprite;
					// Bar width follows the portrait's drawn width, and the bar is shifted left by
					// half of it so it is centred under the portrait.
					float width = CreepsSprite[0].sprite.bounds.size.x * CreepsSprite[0].transform.localScale.x;
					CreepsHpBar[0].SetWidth(width);
					CreepsHpBar[0].Value = creepsHp[bossPos];
					pos = CreepsHpBar[0].transform.localPosition;
					pos.x = -width / 2;
					CreepsHpBar[0].transform.localPosition = pos;
					CreepsLvlSprite[0].text = "Lv " + bossData.Lvl;

					//Prepare UI for the rest of the creeps
					int creepIdx = 0;
					// creepIdx walks the original creep order while skipping the boss position, so
					// it lines up with the HP array; e.g. creeps [A, Boss, C] give bossPos 1, A
					// reads HP index 0 and C reads HP index 2.
					if (creepIdx == bossPos)
					{
						creepIdx++;
					}
					// Slot j is always one ahead of i because slot 0 is reserved for the boss.
					for (int i = 0, j = i + 1; i < CreepsRootGO.Length - 1; i++,j++)
					{
						if (i < nonBossData.Count)
						{
							// Creeps with no HP left are hidden rather than shown with an empty
							// bar.
							if (creepsHp[creepIdx] > 0)
							{
								CreepsRootGO[j].SetActive(true);
								CreepsSprite[j].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(nonBossData[i].UnitNum);
								CreepsShadowSprite[j].sprite = CreepsSprite[j].sprite;
								width = CreepsSprite[j].sprite.bounds.size.x * CreepsSprite[j].transform.localScale.x;
								CreepsHpBar[j].SetWidth(width);
								CreepsHpBar[j].Value = creepsHp[creepIdx];
								pos = CreepsHpBar[j].transform.localPosition;
								pos.x = -width / 2;
								CreepsHpBar[j].transform.localPosition = pos;
								CreepsLvlSprite[j].text = "Lv " + nonBossData[i].Lvl;
							}
							else
							{
								CreepsRootGO[j].SetActive(false);
							}

							creepIdx++;
							if (creepIdx == bossPos)
							{
								creepIdx++;
							}
						}
						else
						{
							// Slots beyond the number of non-boss creeps stay hidden.
							CreepsRootGO[j].SetActive(false);
						}
					}

					BattleBtn.gameObject.SetActive(true);
					MustClaimChestUIItemCollider.enabled = false;
					// CoOpLeft of zero hides Co-Op; a negative value shows the button without a
					// count, and a positive value shows the count.
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft != 0)
					{
						CoOpBtn.gameObject.SetActive(true);
						if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft < 0)
						{
							CoOpCountGO.SetActive(false);
						}
						else
						{
							CoOpCountTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft.ToString();
						}
					}
					else
					{
						CoOpBtn.gameObject.SetActive(false);
						// With no Co-Op button, Battle is moved to x 0 so it sits centred alone.
						pos = BattleBtn.transform.localPosition;
						pos.x = 0;
						BattleBtn.transform.localPosition = pos;
					}
				}
			}
			//Display stage completed
			else
			{
				HighestLevelTitleGO.SetActive(false);
				for(int i = 0; i < CreepsRootGO.Length; i++)
				{
					CreepsRootGO[i].SetActive(false);
				}
				Vector3 pos = ChestsRootTransform.localPosition;
				pos.y = -320;
				ChestsRootTransform.localPosition = pos;

				// Opened chest indices come from the service, keyed by the stage number as text; a
				// stage with no entry counts as having none opened.
				int[] openedChestIndices = new int[0];
				string key = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay.ToString();
				if (SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests.ContainsKey(key))
				{
					openedChestIndices = SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests[key];
				}

				for(int i = 0; i < ChestsGO.Length; i++){
					ChestsGO[i].SetActive(true);
					// Until one chest is opened the claim markers show; afterwards the remaining
					// chests show their cost markers instead.
					ChestsOpenClaimGO [i].SetActive (openedChestIndices.Length == 0);
					ChestsOpenCostGO [i].SetActive (openedChestIndices.Length > 0);
				}
				for (int i = 0; i < openedChestIndices.Length; i++)
				{
					// Chests already opened are hidden, so only unopened ones can still be tapped.
					ChestsGO[openedChestIndices[i]].SetActive(false);
				}

				if (openedChestIndices.Length > 0)
				{
					MustClaimChestUIItemCollider.enabled = false;
				}
				else
				{
					// With no chest claimed yet the chests are pulled forward to z -200 and the
					// must-claim collider is enabled; HandleChestOnClick moves them back to z 0.
					pos = ChestsRootTransform.transform.localPosition;
					pos.z = -200;
					ChestsRootTransform.transform.localPosition = pos;
					MustClaimChestUIItemCollider.enabled = true;
				}
				CoOpBtn.gameObject.SetActive(false);
				BattleBtn.gameObject.SetActive(false);
			}

			//Rare reward
			if (_curDisplayedStage <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards.Length)
			{
				RareRewardNodeGO.SetActive(true);
				RewardData rewardData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards[_curDisplayedStage - 1];
				if (rewardData.Type == RewardData.RewardTypeEnum.Unit || rewardData.Type == RewardData.RewardTypeEnum.Shard)
				{
					// For unit and shard rewards the first parameter is the unit number, used both
					// to pick the sprite collection and as the sprite name.
					int unitNum = rewardData.Params[0];
					var spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
					RareRewardIcon.Icon.SetSprite(spriteCollection, rewardData.Params[0].ToString());
					RareRewardIcon.IconOverlay.SetSprite("shard");
					RareRewardIcon.IconOverlay.gameObject.SetActive(true);
				}
				else
				{
					RareRewardIcon.Icon.SetSprite(_guiCollection, rewardData.ItemIcon);
					RareRewardIcon.IconOverlay.gameObject.SetActive (false);
				}
				// The collected mark shows when this stage number is in the list of opened rare
				// chests.
				RareRewardCollectedNodeGO.gameObject.SetActive(System.Array.IndexOf<int>(SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests, _curDisplayedStage) >= 0);

				// The event window excludes its start time and includes its end time.
				if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTowerRareShardEventStartTimestamp
				    && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTowerRareShardEventEndTimestamp)
				{
					BattleTowerShardEventRewardText.text = "RARE REWARD X3";
				}
				else
				{
					BattleTowerShardEventRewardText.text = "RARE REWARD";
				}
			}
			else
			{
				RareRewardNodeGO.SetActive(false);
			}
		}
		
		// Runs on every call, so the team icons refresh even when the stage did not change.
		SetDisplayTeam();
	}

	private void HandleAutoBattleBtnOnToggle(tk2dUIToggleButton obj)
    {
        // Turning auto battle on opens its panel without saving here; only turning it off writes
        // and saves the preference.
        if (obj.IsOn)
        {
			SolvaraMonoSingletonPanel<AutoBattlePanel>.Instance.AnimateIn(0);
        }
        else
        {
            SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle = obj.IsOn;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
        }
    }

	private void HandleRareRewardIconOnClick()
	{
		// Same bounds check and stage-1 indexing as the rare reward display; rewards that are not
		// units or shards do nothing on tap.
		if (_curDisplayedStage <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards.Length)
		{
			RewardData rewardData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.StageRareRewards[_curDisplayedStage - 1];
			if (rewardData.Type == RewardData.RewardTypeEnum.Unit || rewardData.Type == RewardData.RewardTypeEnum.Shard)
			{
				// The description panel's back button is pointed at the Battle Tower panel, and it
				// shows a temporary unit built from the reward's unit number.
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData
				{
					UnitNum = rewardData.Params[0]
				};
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0);
			}
		}
	}

	private void HandleMustClaimChestOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Claim a treasure chest before proceeding.", "Ok", null, true, false);
	}

	private void HandleLeaderboardsOnClick()
	{
		// The tab only switches once the ranking list has loaded; on failure the current tab
		// stays.
		SolvaraMonoSingleton<BattleTowerService>.Instance.GetRankingList((bool obj) => {
			if (obj)
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Rankings);
		});
	}

	private void HandleRulesAndRewardsOnClick()
	{
		SolvaraMonoSingleton<BattleTowerService>.Instance.GetRewardPool((bool obj) => {
			if (obj)
				SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.RulesAndRewards);
		});
	}

	private void HandleBattleOnClick()
	{
		// Stops at the first filled slot; reaching the last index means every slot is empty, so a
		// warning is shown and the battle is not started.
		for (int i = 0; i < _team.Length; i++)
		{
			if (_team[i] != null)
				break;
			
			//Reaching here means there are no units
			if (i == _team.Length - 1)
            {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Bring some units along to battle!", "Ok", null, true, false);
                return;
            }
        }

        tk2dUIAudioManager.Instance.Play(_startBattleSfx);
		
		// Empty slots add a null id instead of being skipped, so ids stay aligned with slot
		// positions.
		List<string> mongoIds = new List<string>(4);
		for (int i = 0; i < _team.Length; i++)
		{
			if (_team[i] != null)
            {
				mongoIds.Add(_team[i].MongoId);
            }
			else
			{
                mongoIds.Add(null);
			}
		}

		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
		// The overlay is shown at once but may not change scene until the server replies, so a
		// failed request can fade it out and stay here.
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
		SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn(0);
		SolvaraMonoSingleton<BattleTowerService>.Instance.StartStage(mongoIds.ToArray(), null, (BattleTowerService.StartStageReturnData returnData) =>
		{
			if (returnData == null)
			{
				SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "An error has occured. Please try again.", "Ok", null, true, false);
			}
			else
			{
				CoreGameManager.Setup = new CoreGameSetup();
				CoreGameManager.Setup.GameMode = GameModeEnum.Story;
				CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
				CoreGameManager.Setup.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
				CoreGameManager.Setup.ChapterId = 1;
				// Stage id joins world, chapter 1 and the displayed stage number with dashes.
				CoreGameManager.Setup.StageId = CoreGameManager.Setup.WorldId + "-" + CoreGameManager.Setup.ChapterId + "-" + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
				CoreGameManager.Setup.ChapterName = "Battle Tower";
				CoreGameManager.Setup.ChapterCreationTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
				// Stage data comes from the saved user state, and its display name is then set to
				// the shown level.
				CoreGameManager.Setup.StageData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageData;
				CoreGameManager.Setup.StageData.Name = "Level " + SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
				CoreGameManager.Setup.WorldType = WorldTypeEnum.BattleTower;
				List<UserUnitData> startingUnits = new List<UserUnitData>(5);
				startingUnits.AddRange(_team);
				CoreGameManager.Setup.Team1StartingUnits = startingUnits.ToArray();
				CoreGameManager.Setup.FriendBrought = null;
				CoreGameManager.Setup.IsFriendBroughtStranger = false;
				CoreGameManager.Setup.TeamIdx = 1;
				CoreGameManager.Setup.PlayerIdx = 0;
				// Sized to match the starting units, one entry per slot.
				CoreGameManager.Setup.Team1UnitsPlayerIdx = new int[CoreGameManager.Setup.Team1StartingUnits.Length];
				CoreGameManager.Setup.Team2StartingUnits = null;
				CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;
				CoreGameManager.Setup.AtkBonusMultiplier = 0f;
				CoreGameManager.Setup.HpBonusMultiplier = 0f;
				// The battle starts from the saved wave and saved enemy HP, so an interrupted
				// stage resumes where it stopped.
				CoreGameManager.Setup.BTStartWaveIdx = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageWave;
				CoreGameManager.Setup.BTCreepsHpLeft = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageEnemiesHp;
				
				tk2dUIAudioManager.Instance.FadeBgm(1f);
				// Only now, with the setup filled, is the overlay allowed to load the scene.
				SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
				// Copied into a local so the action run on returning to the menu reopens the panel
				// on this same stage.
				int stageNum = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay;
				MainMenuManager.ACTION_ON_LOADSCENE = () => { 
						SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = stageNum;
						SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.AnimateIn(0); 
				};
			}
		});
	}

	private void HandleCoOpOnClick()
	{
		// Same empty-team check as the battle button before handing the team to co-op.
		for (int i = 0; i < _team.Length; i++)
		{
			if (_team [i] != null)
				break;

			//Reaching here means there are no units
			if (i == _team.Length - 1) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn (0);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel ("Battle Tower", "Bring some units along to battle!", "Ok", null, true, false);
				return;
			}
		}

		SolvaraMonoSingletonPanel<CoOpPanel>.Instance.HandleHostFinishBattleTowerSelection(_team);
	}

	public void SetDisplayTeam()
	{
		// Walks MaxCharsPerTeam slots, so UnitIcons must have at least that many entries.
		for (int i = 0; i < GameGlobals.MaxCharsPerTeam; i++)
		{
			if (_team[i] == null)
			{
				UnitIcons[i].AssociatedUserUnit = null;
				// Empty slots, and units with no local data, show the blank sprite from unit 1's
				// icon collection and clear the level text.
				var iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
				UnitIcons[i].IconSprite.SetSprite(iconCollection, _emptyIconSpriteId);
				UnitIcons[i].LevelTextMesh.text = string.Empty;
			}
			else
			{
				var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(_team[i].UnitNum);
				if (unitData != null)
				{
					UnitIcons[i].AssociatedUserUnit = _team[i];
					var iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(_team[i].UnitNum);
					UnitIcons[i].IconSprite.SetSprite(iconCollection, _team[i].UnitNum.ToString());
					// Level is computed from the unit's experience against its local experience
					// curve and level cap.
					int lvl = _team[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
					UnitIcons[i].LevelTextMesh.text = "Lv " + lvl;
				}
				else
				{
					UnitIcons[i].AssociatedUserUnit = null;
					var iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
					UnitIcons[i].IconSprite.SetSprite(iconCollection, _emptyIconSpriteId);
					UnitIcons[i].LevelTextMesh.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Only changes the stored slot; the icons update on the next SetDisplayTeam or Initialise
	/// call.
	/// </summary>
	public void SetEquippedUnit(UserUnitData userUnitData)
    {
        _team[_lastSelectedSlot] = userUnitData;
    }

	private void HandleTeamIconOnClick(int slotIdx)
	{
		_lastSelectedSlot = slotIdx;
		// Records the slot and opens the Inventory tab, whose choice comes back through
		// SetEquippedUnit.
		SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.HandleSetTab(BattleTowerPanel.Tabs.Inventory);
	}

	/// <summary>
	/// Chest index kept while the gem or ad dialog is open, so its handlers know which chest to
	/// open.
	/// </summary>
	private int chestIdx;
	private void HandleChestOnClick(int chestIndex)
	{
		// Chests on the highest stage cannot be opened until it is cleared.
		if(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay == SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle Tower", "Defeat the enemies in this stage to open the treasure chests!", "Ok", null, true, false);
		} else {
            Vector3 pos = ChestsRootTransform.transform.localPosition;
            // Moves the chests back from the forward z set by Initialise for a stage with no chest
            // claimed.
            pos.z = 0;
            ChestsRootTransform.transform.localPosition = pos;
            int[] openedChestIndices = new int[0];
            string key = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay.ToString();
            if (SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests.ContainsKey(key))
            {
                openedChestIndices = SolvaraMonoSingleton<BattleTowerService>.Instance.OpenedChests[key];
            }
			chestIdx = chestIndex;

            //Chest already opened
            if (openedChestIndices.Length > 0)
            {
				SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.AnimateIn(0);
				SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.UpdatePanel("Treasure Chest", "View an Ad or use 5 Gems to open Treasure Chest?", "5", true);
				// These subscriptions go on a shared dialog, so each of the three handlers removes
				// all three to keep them from building up on later taps.
				SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.GemBtn.OnClick += HandleGemBtnOnClick;
				SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.ViewAdBtn.OnClick += HandleViewAdBtnOnClick;
				SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.CancelBtn.OnClick += HandleGemOrAdCancelBtn;
            }
			//Chest not yet opened
			else
			{
				OpenChest(chestIndex, false);
			}
		}
	}

	private void OpenChest(int chestIndex, bool useGems)
	{
		// A stage number of zero or less is reset to the current highest stage and redrawn before
		// the request is sent.
		if (SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay <= 0)
        {
            SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum;
			Initialise();
        }
		SolvaraMonoSingleton<BattleTowerService>.Instance.OpenRewardChest(SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance.StageNumToDisplay, chestIndex, useGems, (BattleTowerService.OpenChestReturnData returnData) =>
		{
            if (returnData == null)
            {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "An error has occured.", "Ok", null, true, false);
            }
			else
			{
				if (returnData.IsRareChest)
				{
					tk2dUIManager.Instance.InputEnabled = false;
					// The toast starts at the tapped chest, moved 17 units toward the camera along
					// z.
					RareToastTextTransform.position = ChestsGO [chestIndex].transform.position + new Vector3(0,0,-17);
					RareToastTextGO.SetActive(true);
					SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(RareToastTextGO, 0.1f, 0f, 1f, null);
					// The toast rises 100 units over 0.3 seconds, then falls back 100 units over
					// the next 0.3 seconds while scaling up from zero.
					Go.to(RareToastTextTransform, 0.3f, new TweenConfig().localPosition(new Vector3(0, 100, 0), true).setEaseType(EaseType.CircOut));
					Go.to(RareToastTextTransform, 0.3f, new TweenConfig().localPosition(new Vector3(0, -100, 0), true).setEaseType(EaseType.CircIn).setDelay(0.3f));
					Go.from(RareToastTextTransform, 0.45f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.QuadOut));
					// After a 0.45 second delay the toast fades out over 0.5 seconds; only then is
					// input turned back on and the reward shown, since input was off during the
					// animation.
					SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(RareToastTextGO, 0.5f, 0f, (AbstractTween a) => {
						tk2dUIManager.Instance.InputEnabled = true;
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[] { returnData.Reward };
						SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0);
					}, 0.45f);
				}
				else
				{
					SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = new RewardData[] { returnData.Reward };
					SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn(0);
				}

                // Forces a full redraw so opened chests and markers update; this runs right away,
                // not after the rare chest animation.
                _curDisplayedStage = -1;
                Initialise();
			}
		});
	}

	private void HandleViewAdBtnOnClick()
	{
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.GemBtn.OnClick -= HandleGemBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.ViewAdBtn.OnClick -= HandleViewAdBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.CancelBtn.OnClick -= HandleGemOrAdCancelBtn;
        // The chest opens without gems only after the ad completes, using the index saved in
        // chestIdx.
        SolvaraMonoSingleton<MissionAdService>.Instance.WatchAd (() => {
			OpenChest(chestIdx, false);
		});
	}

	private void HandleGemBtnOnClick()
	{
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.GemBtn.OnClick -= HandleGemBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.ViewAdBtn.OnClick -= HandleViewAdBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.CancelBtn.OnClick -= HandleGemOrAdCancelBtn;
		// With fewer than 5 gems a buy-gems dialog is offered instead of sending the gem open
		// request.
		if (SolvaraMonoSingleton<PersistentDataController> .Instance.User.Currencies.Gems < 5)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Insufficient Gems", "Not enough Gems!\nDo you wish to buy some?", "Ok", "Cancel", true, true);
			// The shared dialog's buttons get their own handlers, and both the Ok and Cancel
			// handlers remove the two together.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyGemsDialogOkBtn;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleBuyGemsDialogCancelBtn;
		}
		else
		{
			OpenChest(chestIdx, true);
		}
	}

	/// <summary>
	/// Cancel only removes the three handlers; nothing is opened.
	/// </summary>
	private void HandleGemOrAdCancelBtn()
	{
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.GemBtn.OnClick -= HandleGemBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.ViewAdBtn.OnClick -= HandleViewAdBtnOnClick;
		SolvaraMonoSingletonPanel<GemOrAdDialogPanel>.Instance.CancelBtn.OnClick -= HandleGemOrAdCancelBtn;
	}

	private void HandleBuyGemsDialogOkBtn()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
		// Ok opens the shop on its gems section; the chest is not opened here, so the player must
		// tap it again after buying.
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0);
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}

	/// <summary>
	/// Cancel only removes the two buy-gems handlers.
	/// </summary>
	private void HandleBuyGemsDialogCancelBtn()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleBuyGemsDialogOkBtn;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleBuyGemsDialogCancelBtn;
	}
}
