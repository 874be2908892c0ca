/*
 * Shows a 28-day login reward calendar and claims the current day's reward when the panel opens.
 * AnimateIn reloads the user's calendar data and zeroes the monthly claim count when the server
 * time has moved into a later month or year than the last claim. On first use it builds a 4-by-7
 * grid of items from one template, then fills each item's icon, quantity and claimed marks. It
 * then calls AutoClaimCalendarItem, which asks the user data service to collect a reward at most
 * once per server day and animates the newly claimed item in the service's callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CalendarPanel : NonStackablePanel<CalendarPanel> {
    [SerializeField]
    private TextMeshPro _monthTextMesh;
    [SerializeField]
    private TextMeshPro _daysLoggedInTextMesh;

    [SerializeField]
    private CalendarItem _itemTemplate;

    /// <summary>
    /// Set once the grid has been built and filled; later opens only refill the items when the
    /// calendar data changes.
    /// </summary>
    private bool _isInitialised;

    private CalendarData _calendarData;
    /// <summary>
    /// One slot per day: slot 0 is the template itself and slots 1 to 27 are its clones.
    /// </summary>
    private CalendarItem[] _calendarItems = new CalendarItem[28];

    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(offset);

        // True when the data changed after a first setup, so the items are refilled without
        // building the grid again; on the very first open it stays false because _isInitialised is
        // still false.
        bool reset = false;
        if (_calendarData != SolvaraMonoSingleton<PersistentDataController>.Instance.User.FindCalendarRewards()) {
 	        _calendarData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.FindCalendarRewards();

            reset = _isInitialised;

            // Month rollover compares the server time with the last claim time, so a last claim in
            // an earlier month or an earlier year starts the count again from zero.
            if (Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime).Year > 
                Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp)
                .Year || 
                Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime).Month >
                Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp)
                .Month) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth = 0;
            }
        }

        if (!_isInitialised || reset) {
            // With no data or all 28 days already collected the panel closes and the setup below
            // is skipped.
            if (_calendarData == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth >= 28) {
                AnimateOut(true);
                return;
            }

            _isInitialised = true;

            if (!reset) {
                _backBtn.OnClick += HandleBackBtnOnClick;

                // Make a grid
                _calendarItems[0] = _itemTemplate;
                // Item i goes to column i % 7 and row i / 7, spaced 110 units across and 160 down;
                // for example, i = 9 lands two columns right of the template and one row below it.
                for (int i = 1; i < 28; i++) {
                    float newXPos = _itemTemplate.transform.position.x + i % 7 * 110;
                    float newYPos = _itemTemplate.transform.position.y - (i / 7) * 160;

                    GameObject newItem = Instantiate(_itemTemplate.gameObject,
                        new Vector3(newXPos, newYPos, _itemTemplate.transform.position.z),
                        Quaternion.identity) as GameObject;
                    _calendarItems[i] = newItem.GetComponent<CalendarItem>();
                    // Clones share the template's parent so they sit in the same hierarchy as the
                    // template.
                    _calendarItems[i].transform.parent = _itemTemplate.transform.parent;
                }
            }

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.Arabic) { 
                _daysLoggedInTextMesh.text = "Days logged in: <#4dfe77>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString() + "</color> Day(s)";
            } else {
                // The whole English string is translated, then every occurrence of the count's
                // digits in the result is wrapped in the same green colour tag.
                bool isTranslated = true;
                string text = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("Days logged in: <#4dfe77>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString() + "</color> Day(s)", ref isTranslated);
                _daysLoggedInTextMesh.text = text.Replace(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString(), "<#4dfe77>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString() + "</color>");
            }
            _monthTextMesh.text = Utility.MonthToString(_calendarData.Month);
            for (int i = 0; i < 28; i++) {
                // Unit rewards take their icon from a sprite collection looked up by the unit
                // number in Params[0], with that number as the sprite name; other rewards use
                // their item icon.
                if (_calendarData.CalendarReward[i].Reward.Type != RewardData.RewardTypeEnum.Unit) {
                    _calendarItems[i].IconSprite.SetSprite(_calendarData.CalendarReward[i].Reward.ItemIcon);
                } else {
                    tk2dSpriteCollectionData unitSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(_calendarData.CalendarReward[i].Reward.Params[0]);
                    _calendarItems[i].IconSprite.SetSprite(unitSpriteCollection, _calendarData.CalendarReward[i].Reward.Params[0].ToString());
                }

                _calendarItems[i].QtyTextMesh.text = _calendarData.CalendarReward[i].Reward.Qty.ToString();

                // Days before the claim count show as claimed: with a count of 3, items 0, 1 and 2
                // get the overlay and the claimed text.
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth > i) {
                    _calendarItems[i].Overlay.gameObject.SetActive(true);
                    _calendarItems[i].ClaimedTextMesh.gameObject.SetActive(true);
                } else {
                    _calendarItems[i].Overlay.gameObject.SetActive(false);
                    _calendarItems[i].ClaimedTextMesh.gameObject.SetActive(false);
                }
            }
        }
        // Runs on every open, even when nothing was refilled, so a panel that is already built can
        // still claim a new day.
        AutoClaimCalendarItem();
    }

    private void UpdateOverlay() {
        for (int i = 0; i < 28; i++) {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth > i) {
                _calendarItems[i].Overlay.gameObject.SetActive(true);
            } else {
                _calendarItems[i].Overlay.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// In the main menu scene the bottom bar's home button handles the exit; in any other scene the
    /// panel just closes.
    /// </summary>
    private void HandleBackBtnOnClick() {
        if (SceneManager.GetActiveScene().name.Equals("MainMenuScene", StringComparison.Ordinal)) {
            SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
        } else {
            AnimateOut(true);
        }
    }

    private void AutoClaimCalendarItem() {
        int serverTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
        // Claims only while fewer than 28 days are collected and the server day is later than the
        // day of the last claim, so reopening the panel on the same day claims nothing.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth < 28 &&
            Utility.UnixTimeToDay(serverTimestamp) > Utility.UnixTimeToDay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp)) {
            SolvaraMonoSingleton<UserDataService>.Instance.CollectCalendarReward(_calendarData.Id, Utility.UnixTimestampToDateTime(serverTimestamp), () => {
                // The item animated is the one at the claim count minus one; with a count of 5
                // when the callback runs, item 4 is marked.
                CalendarItem calendarItem = _calendarItems[SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth - 1];

                calendarItem.Overlay.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(1.5f, 0, 0.4f);
                calendarItem.Overlay.gameObject.SetActive(true);
                // The claimed text grows to scale 60 after half a second, then eases back to 31.5;
                // when the first tween starts, the text is made visible and the days counter is
                // rewritten with the current count.
                Go.to(calendarItem.ClaimedTextMesh, 0.5f, new TweenConfig()
                    .addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(60, false))
                    .setDelay(0.5f)
                    .setEaseType(EaseType.QuadIn)
                    .onComplete((a) => {
                        Go.to(calendarItem.ClaimedTextMesh, 0.7f, new TweenConfig()
                        .addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(31.5f, false))
                        .setDelay(0.3f)
                        .setEaseType(EaseType.QuadIn));
                    })
                    .onStart(a => {
                        calendarItem.ClaimedTextMesh.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.3f, 0, 1);
                        calendarItem.ClaimedTextMesh.gameObject.SetActive(true);

                        _daysLoggedInTextMesh.text = "Days logged in: <#4dfe77>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString() + "</color> Day(s)";
                    }));
            });
        }
    }
}
