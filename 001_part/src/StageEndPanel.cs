/*
 * Drives the end-of-stage screen, showing a defeat layout with a revive offer or a victory
 * sequence of animated rewards, experience gain and captured units. AnimateIn hides other panels,
 * reads the player's level progress and picks the branch from Team1CurHP, and on victory starts
 * StartVictoryAnimationCoroutine, which chains the reward, experience and icon coroutines. Fields
 * such as _curLvl, _curLvlExp, _disableOkBtn, _stopFireworks and _sellableUnits are written by
 * those coroutines and read later by the button handlers. The OK handler then sells auto-sell
 * units if needed, waits on any friend or review panel, and leaves the game, while the revive path
 * goes through ShopService and its completion callback.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class StageEndPanel : StackablePanel<StageEndPanel> {

    /// <summary>
    /// Instantiated on demand by HandleOpenGemShopOkOnClick when no ShopPanel instance exists yet.
    /// </summary>
    [SerializeField] private ShopPanel _shopPanelPrefab;

    [Space(10f)]
    [SerializeField] private GameObject _statisticsGroupGO;
    [SerializeField] private GameObject[] _evaluationStars;
    [SerializeField] private tk2dUIProgressBar _starsProgressBar;
    [SerializeField] private TMPro.TextMeshPro[] _turnsReqForStarsTextMeshes;
    [SerializeField] private TMPro.TextMeshPro _turnsTakenTextMesh;
    [SerializeField] private TMPro.TextMeshPro _atkDmgPerTurnTextMesh;
    [SerializeField] private TMPro.TextMeshPro _healPerTurnTextMesh;
    [SerializeField] private TMPro.TextMeshPro _dmgTakenTurnTextMesh;

    [Space(10f)]
    [SerializeField] private GameObject _rewardsGroupGO;
    [SerializeField] private ParticleSystem _fireworksParticleSystem;
    [SerializeField] private ParticleSystem _newUnitParticleSystem;
    [SerializeField] private GameObject _victoryTitleGO;
    [SerializeField] private Transform _victoryFlareTransform;
    [SerializeField] private Transform _victoryFlare2Transform;
    [SerializeField] private tk2dSprite _victoryTitleSprite;
    [SerializeField] private GameObject _defeatTitleGO;
    [SerializeField] private tk2dSprite _defeatTitleSprite;

    [SerializeField] private TMPro.TextMeshPro _stageAndChapterTextmesh;
    [SerializeField] private TMPro.TextMeshPro _coinsTextmesh;
    [SerializeField] private TMPro.TextMeshPro _gemsTextmesh;
    [SerializeField] private TMPro.TextMeshPro _expGainedTextmesh;
    [SerializeField] private SolvaraProgressBar _playerExpProgressBar;
    [SerializeField] private TMPro.TextMeshPro _playerLvlTextmesh;
    [SerializeField] private TMPro.TextMeshPro _playerExpPercentTextmesh;
    [SerializeField] private tk2dUIItem _bgBtn;
    [SerializeField] private tk2dUIItem _okBtn;
    [SerializeField] private TMPro.TextMeshPro _reviveCostTextmesh;
    [SerializeField] private tk2dUIItem _reviveBtn;
    [SerializeField] private GameObject _waitForHostTextGO;
    [SerializeField] private GameObject _forfeitTextGO;

    [SerializeField] private Transform _capturedUnitsScrollTransform;
    [SerializeField] private UIStageClearPanelUnitIcon _unitIconTemplate;

    [SerializeField] private AudioClip _expIncreaseSfx;
    [SerializeField] private AudioClip _starsRevealSfx;
    [SerializeField] private AudioClip[] _fireworkSfxs;
    [SerializeField] private AudioClip _captureNewUnitSfx;

    /// <summary>
    /// Guards the one-time sprite localisation, button subscriptions and template hiding in
    /// AnimateIn, so handlers are not added again on later shows.
    /// </summary>
    private bool _isInitialised = false;
    /// <summary>
    /// Counts successful gem revives made through this panel instance and is compared against the
    /// stored per-stage record after each one.
    /// </summary>
    private int _oneStageMostGemRetries = 0;

    /// <summary>
    /// Level and the experience needed for the next level, set in AnimateIn and advanced by
    /// ExpAnimationCoroutine as levels are crossed.
    /// </summary>
    private int _curLvl = 0, _expToLvl = 0;
    /// <summary>
    /// Experience inside the current level, kept as a float so the per-frame fractional gains in
    /// ExpAnimationCoroutine accumulate.
    /// </summary>
    private float _curLvlExp = 0;

    /// <summary>
    /// True while the victory sequence runs; an OK click during that time only doubles the time
    /// scale instead of leaving.
    /// </summary>
    private bool _disableOkBtn = false;
    /// <summary>
    /// Set by the OK handler to end FireworksCoroutine's loops.
    /// </summary>
    private bool _stopFireworks = false;

    /// <summary>
    /// Icons created for captured units; AnimateIn destroys and clears them before building new
    /// ones.
    /// </summary>
    private List<UIStageClearPanelUnitIcon> _unitIcons = new List<UIStageClearPanelUnitIcon>(8);
    /// <summary>
    /// Captured non-new units that matched the auto-sell rules during the victory sequence,
    /// consumed by the OK handler when it builds the sell list.
    /// </summary>
    private List<UserUnitData> _sellableUnits = new List<UserUnitData>();


    public bool IsGameWon { get; set; }

    /// <summary>
    /// Returns early if already showing; otherwise hides every showing stacked panel and the
    /// current non-stackable panel first, so only this panel is left on screen.
    /// </summary>
    public override void AnimateIn (float offset = 0f) {
        if (_isShowing) return;

        for (int i = 0; i < StackablePanelStacks.Stacks.Length; i++) {
            if (StackablePanelStacks.Stacks[i] != null && StackablePanelStacks.Stacks[i].IsShowing) {
                StackablePanelStacks.Stacks[i].AnimateOut(true);
            }
        }

        if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null) {
            NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);
        }

        base.AnimateIn(offset);

        if (!_isInitialised) {
            _isInitialised = true;
            // For non-English users the title sprites switch to a variant whose name is the
            // current sprite name plus "_" and the language name, so those sprites must exist in
            // the collection.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
                _victoryTitleSprite.SetSprite(_victoryTitleSprite.CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
                _defeatTitleSprite.SetSprite(_defeatTitleSprite.CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
            }
            _bgBtn.OnDown += HandleBgOnDown;
            _okBtn.OnClick += HandleOkBtnClicked;
            _reviveBtn.OnClick += HandleReviveOnClick;
            _unitIconTemplate.gameObject.SetActive(false);
        }

        // Level data is read fresh on each show so the experience bar starts from the saved
        // progress before any animated gain is added.
        _curLvl = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl();
        _expToLvl = UserProgress.ExpRequiredToReachNextLevel(_curLvl);
        _curLvlExp = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvlExp();

        _playerLvlTextmesh.text = "LV " + _curLvl;

        // At or above the level cap the bar is pinned full and shows "MAX"; otherwise, for example
        // 45 of 100 experience gives 0.45 and the text "45.00%".
        if (_curLvl >= GameGlobals.MaxUserLevel) {
            _playerExpProgressBar.Value = 1;
            _playerExpPercentTextmesh.text = "MAX";
        }
        else {
            _playerExpProgressBar.Value = (float)_curLvlExp / (float)_expToLvl;
            _playerExpPercentTextmesh.text = _playerExpProgressBar.Value.ToString("0.00%");
        }

        if (CoreGameManager.Setup.StageData != null) {
            _stageAndChapterTextmesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ") + "\n" + CoreGameManager.Setup.StageData.Name;
        }

        // Icons from a previous show are destroyed here so a repeated stage end does not stack old
        // icons.
        for (int i = 0; i < _unitIcons.Count; i++) {
            Destroy(_unitIcons[i].gameObject);
        }
        _unitIcons.Clear();

        // Zero or negative team HP selects the defeat layout; any positive HP selects victory.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP <= 0) {
            _defeatTitleGO.SetActive(true);
            _victoryTitleGO.SetActive(false);

            _coinsTextmesh.text = CoreGameManager.Earnings.CoinsEarned.ToString();
            _gemsTextmesh.text = CoreGameManager.Earnings.GemsEarned.ToString();

            // when lost show the captured units all in 1 shot
            // when lost no score star
            for (int i = 0; i < CoreGameManager.Earnings.CapturedUnits.Count; i++) {
                UserUnitData capturedUserUnitData = CoreGameManager.Earnings.CapturedUnits[i];
                UnitData capturedGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(capturedUserUnitData.UnitNum);
                UIStageClearPanelUnitIcon icon = Instantiate<UIStageClearPanelUnitIcon>(_unitIconTemplate);

                // Four icons per row, 180 apart: index 5 gives column 1 and row 1, so x = 180 -
                // 270 = -90 and y = 180 - 80 = 100.
                Vector3 pos = new Vector3(i % 4 * 180 - 270, i / 4 * 180 - 80, -1);

                icon.transform.parent = _unitIconTemplate.transform.parent;
                icon.transform.localPosition = pos;
                icon.Disk.SetSprite("discSmall" + GameGlobals.UnitRarityToDiskSpriteNumber(capturedGameUnitData.Rarity));
                icon.LowerTextMesh.text = string.Empty;
                icon.transform.localScale = Vector3.one;
                icon.Icon.gameObject.SetActive(false);
                icon.gameObject.SetActive(true);
                _unitIcons.Add(icon);
            }

            _forfeitTextGO.gameObject.SetActive(true);

            // If animated in before from battle tower, don't ask for revive
            if (CoreGameManager.Setup.PlayerIdx > 0) {
                _waitForHostTextGO.gameObject.SetActive(true);
                _reviveBtn.gameObject.SetActive(false);
                _okBtn.gameObject.SetActive(false);
            }
            else if (CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower) {
                // move ok button to center
                Vector3 okBtnPos = _okBtn.transform.localPosition;
                okBtnPos.x = 0;
                _okBtn.transform.localPosition = okBtnPos;

                _reviveBtn.gameObject.SetActive(false);
                _forfeitTextGO.gameObject.SetActive(false);
                _waitForHostTextGO.gameObject.SetActive(false);
            }
            else {
                _waitForHostTextGO.gameObject.SetActive(false);
                // The revive price depends on how many revives this setup has already used.
                _reviveCostTextmesh.text = GameGlobals.ReviveCost((int)CoreGameManager.Setup.ReviveCount).ToString();
                _reviveBtn.gameObject.SetActive(true);
                _okBtn.gameObject.SetActive(true);
            }
        } else {
            _defeatTitleGO.SetActive(false);
            _victoryTitleGO.SetActive(true);
            
            // The two flares spin in opposite directions, 360 degrees every 20 seconds, with -1
            // iterations repeating forever.
            Go.to(_victoryFlareTransform, 20f, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));
            Go.to(_victoryFlare2Transform, 20f, new TweenConfig().localRotation(new Vector3(0, 0, 360), false).setIterations(-1));

            // move ok button to center
            Vector3 okBtnPos = _okBtn.transform.localPosition;
            okBtnPos.x = 0;
            _okBtn.transform.localPosition = okBtnPos;

            _reviveBtn.gameObject.SetActive(false);
            _forfeitTextGO.gameObject.SetActive(false);
            _waitForHostTextGO.gameObject.SetActive(false);
            // The OK button becomes usable only when this coroutine clears _disableOkBtn.
            StartCoroutine(StartVictoryAnimationCoroutine());
        }
    }

    /// <summary>
    /// Pressing the background during a victory while the panel shows runs the reward animations at
    /// double speed.
    /// </summary>
    private void HandleBgOnDown() {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP <= 0) return;
        if (!_isShowing) return;

        Time.timeScale = 2f;
    }

    /// <summary>
    /// Pressing OK during the victory sequence only doubles the time scale; once enabled it
    /// disables itself, restores normal time and stops the fireworks before routing the exit.
    /// </summary>
    private void HandleOkBtnClicked () {
        if (_disableOkBtn) {
            Time.timeScale = 2f;
            return;
        }

        _okBtn.enabled = false;

        Time.timeScale = 1f;
        _stopFireworks = true;
        
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP > 0) {
            if (!CoreGameTutorialManager.RunDemoGame) {
                // if friend is brought and he/she a stranger, ask if player wants to add friend
                if (CoreGameManager.Setup.FriendBrought != null && CoreGameManager.Setup.IsFriendBroughtStranger
                    && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay) {
                    SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AllowAddFriend = true;
                    SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.FriendDataToDisplay = CoreGameManager.Setup.FriendBrought;
                    SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AnimateIn();
                }
            
                // With auto-battle on and units marked sellable, the sale runs first and leaving
                // is deferred until the sell callback fires.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle
                    && _sellableUnits.Count > 0
                    ) {
                    List<UserUnitData> sellUnits = new List<UserUnitData>();
                    // Players always got the new units first? I have no idea. Just make sure it is true
                    for (int i = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count - CoreGameManager.Earnings.CapturedUnits.Count; 
                         i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count;
                         i++
                        )
                    {
                        for (int j = 0; j < _sellableUnits.Count; j++) {
                            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].UnitNum == _sellableUnits[j].UnitNum) {
                                sellUnits.Add(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i]);
                                _sellableUnits.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    SolvaraMonoSingleton<UserUnitDataService>.Instance.SellUnits(sellUnits.ToArray());
                    SolvaraMonoSingleton<UserUnitDataService>.Instance.OnSellComplete += HandleOnSellComplete;
                }
                else {
                    StartCoroutine(WaitForFriendDetailPanelAndSubmitGameBeforeLeavingGameCoroutine());
                }
            }
            else {
                // In the demo game the save is cleared and the earnings and setup objects are
                // replaced with new ones before leaving, so no demo state carries over.
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
                CoreGameManager.Earnings = new CoreGameEarnings();
                CoreGameManager.Setup = new CoreGameSetup();
                SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
            }
        }
        else {
            // On defeat a coop game reports game over to the network controller with true, then
            // the stage is recorded as incomplete before leaving.
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop) {
                SolvaraMonoSingleton<CoreGameNetworkController>.Instance.HandleGameOver(true);
            }
            SolvaraMonoSingleton<UserDataService>.Instance.IncompleteGame(CoreGameManager.Setup, CoreGameManager.Earnings);
            SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
        }
    }

    /// <summary>
    /// Unsubscribes itself first so a later sale does not start the leave coroutine again, then
    /// continues the normal exit path.
    /// </summary>
    private void HandleOnSellComplete(UserUnitDataService.SellUnitsReturnData returnData) {
        SolvaraMonoSingleton<UserUnitDataService>.Instance.OnSellComplete -= HandleOnSellComplete;
        StartCoroutine(WaitForFriendDetailPanelAndSubmitGameBeforeLeavingGameCoroutine());
    }

    /// <summary>
    /// Detaches the revive callback from ShopService only while that singleton still has a
    /// reference, so teardown order does not create a new instance.
    /// </summary>
    protected override void OnDestroy () {
        if (SolvaraMonoSingleton<ShopService>.Reference) {
            SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete -= HandleOnReviveTeamComplete;
        }

        base.OnDestroy ();
    }

    private void HandleReviveOnClick () {
        // check if user has enought gem
        // if no, prompt buy gem
        // if yes, purchase revive

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.ReviveCost((int)CoreGameManager.Setup.ReviveCount)) {
            // Removing before adding keeps a single subscription however many times revive is
            // pressed.
            SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete -= HandleOnReviveTeamComplete;
            SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete += HandleOnReviveTeamComplete;
            SolvaraMonoSingleton<ShopService>.Instance.ReviveTeam(CoreGameManager.Setup);
        }
        else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            // The dialog's OK subscription opens the gem shop panel on top of this one.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, "You have insufficient gems. Do you wish to purchase some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleOpenGemShopOkOnClick;
        }
    }

    /// <summary>
    /// Creates the shop from the prefab only once and hooks its back button at that time; later
    /// calls reuse the existing instance, opening it at offset -700 on the gems tab.
    /// </summary>
    private void HandleOpenGemShopOkOnClick () {
        if (!SolvaraMonoSingletonPanel<ShopPanel>.Reference) {
            Instantiate<ShopPanel>(_shopPanelPrefab);
            SolvaraMonoSingletonPanel<ShopPanel>.Instance.BackBtn.OnClick += HandleShopPanelBackBtnOnClick;
        }

        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(-700);
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
    }

    private void HandleShopPanelBackBtnOnClick () {
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateOut(true);
    }

    /// <summary>
    /// On success the revive counter rises by one, raising the next revive cost, and the team's HP
    /// is restored to max 0.35 seconds later, after this panel has started animating out.
    /// </summary>
    private void HandleOnReviveTeamComplete (bool success, string msg) {
        if (success) {
            CoreGameSetup tempGameSetup = CoreGameManager.Setup;
            tempGameSetup.ReviveCount = (ObscuredInt)((int)tempGameSetup.ReviveCount + 1);

            // Delay a bit to give player a chance to look at his purchase
            ContinuationManager.Add(0.35f, delegate {
                SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
                SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameRevive();
            });

            // In coop the network controller is told with false that the game continues.
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop) {
                SolvaraMonoSingleton<CoreGameNetworkController>.Instance.HandleGameOver(false);
            }

            AnimateOut();

            _oneStageMostGemRetries++;
            // Only a count higher than the stored record overwrites it, so the record keeps the
            // maximum.
            if (_oneStageMostGemRetries > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostGemRetries) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostGemRetries = _oneStageMostGemRetries;
            }
        }
        else {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Sorry we have encountered an error. Please try again or contact customer support!", 
                "Ok", null, true, false);
        }
    }

    /// <summary>
    /// Waits for the friend panel when a stranger friend was brought, then may show the review
    /// prompt, and calls LeaveGame only after both have closed.
    /// </summary>
    private IEnumerator WaitForFriendDetailPanelAndSubmitGameBeforeLeavingGameCoroutine () {
        // wait for dismissal of friend detail panel if it is showing
        if (CoreGameManager.Setup.FriendBrought != null && CoreGameManager.Setup.IsFriendBroughtStranger) {
            while (SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.IsShowing) {
                yield return null;
            }
        }

        // The review prompt needs all of these: China region, no auto-replay, a won game, level
        // above 8, no opt-out, and a hibernation timestamp earlier than the server time.
        if (GameGlobals.Region == ReleaseRegion.China
            && !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay
            && SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP > 0
            && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() > 8
            && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.StopAskForReview 
            && SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp) {

            SolvaraMonoSingletonPanel<AskForReviewPanel>.Instance.AnimateIn();

            while (SolvaraMonoSingletonPanel<AskForReviewPanel>.Instance.IsShowing) {
                yield return null;
            }
        }

        SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
    }

    /// <summary>
    /// Runs the victory reveal in order: fireworks, title text, gems, coins, experience, then
    /// captured units one by one, and finally enables OK or auto-clicks it.
    /// </summary>
    private IEnumerator StartVictoryAnimationCoroutine () {
        _okBtn.gameObject.SetActive(true);
        _disableOkBtn = true;

        // Cleared at the start so only units captured in this victory can be sold by the OK
        // handler.
        _sellableUnits.Clear();

        // start firework
        StartCoroutine(FireworksCoroutine());

        if (CoreGameManager.Setup.StageData != null) {
            _stageAndChapterTextmesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ") + "\n" + CoreGameManager.Setup.StageData.Name;
        }
        else {
            _stageAndChapterTextmesh.text = "Congratulations!";
        }

        yield return new WaitForSeconds(0.5f);

        _statisticsGroupGO.SetActive(false);
        _rewardsGroupGO.SetActive(true);

        // Resets any speed-up from earlier input before the rewards begin.
        Time.timeScale = 1f;

        // Gem and coin counters each start a one-second count and the next reveal starts 0.5
        // seconds later, so the counts overlap; zero amounts are skipped with no delay.
        if (CoreGameManager.Earnings.GemsEarned > 0) {
            StartCoroutine(AnimateTextmeshToValueCoroutine(_gemsTextmesh, CoreGameManager.Earnings.GemsEarned, 1f));
            yield return new WaitForSeconds(0.5f);
        }
        if (CoreGameManager.Earnings.CoinsEarned > 0) {
            StartCoroutine(AnimateTextmeshToValueCoroutine(_coinsTextmesh, CoreGameManager.Earnings.CoinsEarned, 1f));
            yield return new WaitForSeconds(0.5f);
        }
        if (CoreGameManager.Earnings.PlayerExpEarned > 0) {
            yield return StartCoroutine(ExpAnimationCoroutine());
        }

        // Two rows of four fit without scrolling; from index 8, every fourth icon waits 0.5
        // seconds and shifts the list up 180 relative to its current position.
        for (int i = 0; i < CoreGameManager.Earnings.CapturedUnits.Count; i++) {
            if (i >= 8 && i % 4 == 0) {
                yield return new WaitForSeconds(0.5f);

                // Move list up
                Go.to(_capturedUnitsScrollTransform, 0.5f, new TweenConfig().localPosition(new Vector3(0, 180f, 0), true).setEaseType(EaseType.QuintOut));
            }
            UserUnitData userUnitData = CoreGameManager.Earnings.CapturedUnits[i];
            UnitData gameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
            UIStageClearPanelUnitIcon icon = Instantiate<UIStageClearPanelUnitIcon>(_unitIconTemplate);

            // Victory rows go downward: index 5 gives x = -90 and y = -180 - 80 = -260.
            Vector3 pos = new Vector3(i % 4 * 180 - 270, -i / 4 * 180 - 80, -1);

            icon.transform.parent = _unitIconTemplate.transform.parent;
            icon.transform.localPosition = pos;
            icon.Disk.SetSprite("discSmall" + GameGlobals.UnitRarityToDiskSpriteNumber(gameUnitData.Rarity));
            tk2dSpriteCollectionData spriteCol = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
            icon.Icon.SetSprite(spriteCol, userUnitData.UnitNum.ToString());


            // Each capture adds to the lifetime unit count; the record call's return value marks
            // units never owned before.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
            bool isNewUnit = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(userUnitData.UnitNum);
            // A unit is marked for selling only with auto-battle on in a Story world and an
            // auto-sell setting enabled for its rarity of 1 or 2.
            bool isSellable = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle
                              && CoreGameManager.Setup.WorldType == WorldTypeEnum.Story
                              && (
                                  (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell1Star && gameUnitData.Rarity == 1)
                                  || (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoSell2Star && gameUnitData.Rarity == 2)
                                  );

            yield return StartCoroutine(AnimateIconCoroutine(icon, isNewUnit, isSellable));

            // New units are never added to the sell list; unless auto-battle and auto-replay are
            // both on, the description panel opens and the loop waits until it closes.
            if (isNewUnit) {
                if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle || !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay) {
                    yield return new WaitForSeconds(0.5f);

                    SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
                    SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
                    SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = userUnitData;
                    SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(-700);
                    if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughDemoGame) {
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.ShowShareBtn = true;
                    }
                    while (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing) {
                        yield return null;
                    }

                    yield return new WaitForSeconds(0.5f);
                }
            } else if (isSellable) {
                _sellableUnits.Add(userUnitData);
            }
        }

        Time.timeScale = 1f;

        // One frame passes before OK becomes usable.
        yield return null;

        _disableOkBtn = false;

        // Under auto-replay, OK is clicked automatically 1.5 seconds after the sequence ends.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay) {
            yield return new WaitForSeconds(1.5f);
            _okBtn.SimulateClick();
        }
    }

    /// <summary>
    /// Fires volleys of 3 to 5 bursts at random spots within 400 horizontally and 550 vertically,
    /// 0.5 to 0.7 seconds apart with 1 to 1.5 seconds between volleys, until _stopFireworks is set.
    /// </summary>
    private IEnumerator FireworksCoroutine () {
        Vector3 pos = _fireworksParticleSystem.transform.localPosition;
        int audioClipCurIdx = 0;

        while (!_stopFireworks) {
            int bursts = Random.Range(3, 6);

            for (int i = 0; i < bursts && !_stopFireworks; i++) {
                pos.x = Random.Range(-400f, 400f);
                pos.y = Random.Range(-550f, 550f);
                _fireworksParticleSystem.transform.localPosition = pos;
                _fireworksParticleSystem.Play();

                // The sound index wraps to zero past the array end, so the clips play in turn.
                if (audioClipCurIdx >= _fireworkSfxs.Length) { 
                    audioClipCurIdx = 0;
                }
                tk2dUIAudioManager.Instance.Play(_fireworkSfxs[audioClipCurIdx]);

                audioClipCurIdx++;

                yield return new WaitForSeconds(Random.Range(0.5f, 0.7f));
            }

            yield return new WaitForSeconds(Random.Range(1f, 1.5f));
        }
    }

    /// <summary>
    /// Eases the displayed number toward the target by lerping from the last shown value; the final
    /// frame has t at or past duration, so the lerp factor clamps to 1 and the exact target is
    /// shown.
    /// </summary>
    private IEnumerator AnimateTextmeshToValueCoroutine (TMPro.TextMeshPro textmesh, int value, float duration) {
        float t = 0, val = 0, lastTimePlayedExpUpSound = 0;
        while (t < duration) {
            // Replays the tick sound only after the previous play's clip length has passed, so
            // plays do not overlap.
            if (Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length) {
                tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
                lastTimePlayedExpUpSound = Time.time;
            }
            t += Time.deltaTime;
            val = Mathf.Lerp(val, (float)value, t / duration);
            textmesh.text = Mathf.RoundToInt(val).ToString();
            yield return null;
        }
    }

    /// <summary>
    /// Fades the disk in over 0.7 seconds while it scales up and bounces down from 40 above, then
    /// plays smoke, sets the NEW! or SOLD label, and scales and fades the unit picture in over 0.3
    /// seconds.
    /// </summary>
    private IEnumerator AnimateIconCoroutine (UIStageClearPanelUnitIcon icon, bool showNewText, bool isSellable) {
        icon.gameObject.SetActive(true);
        icon.Icon.color = new Color(1, 1, 1, 0);
        icon.Icon.scale = Vector3.zero;
        icon.Disk.color = new Color(1, 1, 1, 0);
        icon.LowerTextMesh.gameObject.SetActive(false);
        icon.Disk.gameObject.SetActive(true);

        Go.to(icon.Disk, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
        Go.to(icon.Disk, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one, false)).setEaseType(EaseType.QuintOut));
        Go.from(icon.Disk.transform, 0.5f, new TweenConfig().localPosition(new Vector3(0, 40f, 0), true).setEaseType(EaseType.BounceOut));

        yield return new WaitForSeconds(0.7f);

        icon.ParticleSmoke.Play();

        yield return new WaitForSeconds(0.1f);

        // A new unit takes precedence over sellable; the actual sale happens later in the OK
        // handler.
        if (showNewText) {
            icon.LowerTextMesh.gameObject.SetActive(true);
            icon.LowerTextMesh.text = "NEW!";

            Vector3 pos = icon.Disk.transform.position;
            pos.z = _newUnitParticleSystem.transform.position.z;
            _newUnitParticleSystem.transform.position = pos;

            _newUnitParticleSystem.Play();
            tk2dUIAudioManager.Instance.Play(_captureNewUnitSfx);
        }
        else if (isSellable) {
            icon.LowerTextMesh.gameObject.SetActive(true);
            icon.LowerTextMesh.text = "SOLD";
        }

        icon.Icon.gameObject.SetActive(true);

        Go.to(icon.Icon, 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1.5f, 1.5f, 1), false)).setEaseType(EaseType.QuintIn));
        Go.to(icon.Icon, 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
    }

    /// <summary>
    /// Animates the earned experience over 1.5 seconds, or 0.5 seconds for 10 or less, feeding each
    /// frame's increase into _curLvlExp and crossing levels as it fills.
    /// </summary>
    private IEnumerator ExpAnimationCoroutine () {
        float t = 0;
        float totalT = 1.5f;

        if (CoreGameManager.Earnings.PlayerExpEarned <= 10) {
            totalT = 0.5f;
        }

        // A zero duration at the level cap still runs one pass: t/0 is infinite, the lerp clamps
        // to 1, the full amount shows at once, and t then exceeds 0.
        if (_curLvl >= GameGlobals.MaxUserLevel) {
            totalT = 0;
        }

        _playerLvlTextmesh.text = "LV " + _curLvl;

        float lerpedValue = 0, prevLerpedValue = 0;
        float progressBarPercent = 0;
        float lastTimePlayedExpUpSound = 0;

        while (t <= totalT) {
            t += Time.deltaTime;

            lerpedValue = Mathf.Lerp(0, CoreGameManager.Earnings.PlayerExpEarned, t / totalT);
            // Adding only the difference since the last frame makes the total added equal exactly
            // the experience earned.
            _curLvlExp += lerpedValue - prevLerpedValue;
            prevLerpedValue = lerpedValue;

            if (_curLvl < GameGlobals.MaxUserLevel) {
                progressBarPercent = _curLvlExp / _expToLvl;
                _playerExpProgressBar.Value = progressBarPercent;
                // The bar gets the raw ratio while the text is clamped, so a frame that overshoots
                // before the level-up check still reads at most "100.00%".
                _playerExpPercentTextmesh.text = Mathf.Clamp01(progressBarPercent).ToString("0.00%");
            }
            else {
                _playerExpProgressBar.Value = 1;
                _playerExpPercentTextmesh.text = "MAX";
            }

            _expGainedTextmesh.text = lerpedValue.ToString("n0");

            if (CoreGameManager.Earnings.PlayerExpEarned > 0 && Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length) {
                tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
                lastTimePlayedExpUpSound = Time.time;
            }

            // At most one level per frame: with 100 needed and 90 held, earning 30 ends at the
            // next level with 20 carried over.
            if (_expToLvl <= _curLvlExp && _curLvl < GameGlobals.MaxUserLevel) {
                _curLvl++;
                _curLvlExp -= _expToLvl;
                _expToLvl = UserProgress.ExpRequiredToReachNextLevel(_curLvl);
                _playerLvlTextmesh.text = "LV " + _curLvl;

                // show dialog that player leveled up
                StringBuilder sb = new StringBuilder(128);
                sb.Append("You are now level " + _curLvl + "!");
                sb.Append("\n\nStamina is refreshed!");
                int costGain = UserData.CalculateTeamCost(_curLvl) - UserData.CalculateTeamCost(_curLvl - 1);
                if (costGain > 0) {
                    sb.Append("\nTeam cost +" + costGain + "!");
                }
                // The stamina gain is measured against the user's current stamina, not the
                // previous level's maximum.
                int staminaGain = UserCurrencies.GetMaxStaminaAtLvl(_curLvl) - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
                if (staminaGain > 0) {
                    sb.Append("\nStamina +" + staminaGain + "!");
                }

                Time.timeScale = 1f;

                // The level-up dialog is skipped when auto-battle and auto-replay are both on;
                // either way the loop waits while it shows, then pauses 0.5 seconds.
                if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle || !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoReplay) {
                    SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.NewLevel = _curLvl;
                    SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.AnimateIn();
                }

                while (SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.IsShowing) {
                    yield return null;
                }

                yield return new WaitForSeconds(0.5f);
            }

            yield return null;
        }
    }
}
