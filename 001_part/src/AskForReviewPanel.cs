/*
 * Shows a three-button prompt asking the player to review the app and records the answer in
 * locally saved preferences. Each handler writes a hibernate timestamp, saves, logs an analytics
 * event when analytics is enabled, and closes the panel. Ok and No also call StopAskForReview, and
 * only Ok opens the store page.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class AskForReviewPanel : StackablePanel<AskForReviewPanel>
{
    [SerializeField]
    private tk2dUIItem _okBtn;
    [SerializeField]
    private tk2dUIItem _remindBtn;
    [SerializeField]
    private tk2dUIItem _noBtn;

    private bool _isInitialised = false;

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

        // Handlers are attached only on the first AnimateIn, so reopening the panel does not add
        // duplicate subscriptions.
        if (!this._isInitialised)
        {
            this._isInitialised = true;

            this._okBtn.OnClick += this.HandleOkOnClick;
            this._remindBtn.OnClick += this.HandleRemindOnClick;
            this._noBtn.OnClick += this.HandleNoOnClick;
        }
    }

    private void HandleOkOnClick()
    {
        // The largest int is stored, so no later int timestamp can exceed it; No writes the same
        // value.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp = int.MaxValue;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            Analytics.CustomEvent("Review: Ok");
        }

        Application.OpenURL(GameGlobals.APP_STORE_URL);

        this.AnimateOut();

        SolvaraMonoSingleton<UserDataService>.Instance.StopAskForReview();
    }

    private void HandleRemindOnClick()
    {
        // Later adds 21600 (6*60*60) to the current server timestamp. Unlike Ok and No, it leaves
        // StopAskForReview uncalled.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp =
            SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp + (6*60*60);
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            Analytics.CustomEvent("Review: Later");
        }

        this.AnimateOut();
    }

    private void HandleNoOnClick()
    {
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp = int.MaxValue;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

        if (GameGlobals.ActivateAnalytics)
        {
            Analytics.CustomEvent("Review: No");
        }

        this.AnimateOut();

        SolvaraMonoSingleton<UserDataService>.Instance.StopAskForReview();
    }
}
