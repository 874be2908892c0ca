/*
 * Shows a rewarded video ad on request by picking one of three networks (Unity Ads, Chartboost,
 * Vungle) at random, falling back through the other two when the chosen one has nothing ready, and
 * runs the caller's callback only when the ad completes. Start is a coroutine that waits for
 * connectivity, saved data, a user id and the server clock, then initialises the SDKs and seeds
 * the random source. WatchAd stores a single pending callback and sets _isPlaying. Each network's
 * result handler runs or skips that callback and clears the flag, and a fallback chain that finds
 * no ad clears it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using ChartboostSDK;
using UnityEngine.UI;

public class MissionAdService : SolvaraMonoSingleton<MissionAdService>
{
    /// <summary>
    /// Holds the callback of the current request only; the result handlers read it but never clear
    /// it.
    /// </summary>
    private Action _actionOnViewCompleted;

    private UnityRandom _random;
    /// <summary>
    /// Set by WatchAd and cleared by the result handlers or by a fallback chain that finds no ad,
    /// so it keeps requests from overlapping.
    /// </summary>
    private bool _isPlaying;
    /// <summary>
    /// Stays false unless the reply to GetShowPolicy parses as true.
    /// </summary>
    private bool _showPolicy;

    public bool IsPlaying { get { return _isPlaying; } }
    public bool ShowPolicy { get { return _showPolicy; } }

    protected override void Awake()
    {
        base.Awake();
        // Keeps the service alive across scene loads, so the SDK event subscriptions made in Start
        // stay attached.
        DontDestroyOnLoad(this);
    }

    private IEnumerator Start()
    {
        // Polls once per frame until a network is reachable; the policy fetch and every later step
        // wait on this.
        while (Application.internetReachability == NetworkReachability.NotReachable) { yield return null; }

        GetShowPolicy();

        // These waits run in order, so SDK setup happens only after saved data, a non-empty user
        // id and the server clock are all available; the clock also seeds _random below.
        while (SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised == false) { yield return null; }
        while (string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId)) { yield return null; }
        while (!GeneralService.Instance.IsServerClockLoaded) { yield return null; }

        _isPlaying = false;

        if (Advertisement.isSupported && !Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
        Vungle.init("YOUR_VUNGLE_ANDROID_APP_ID", "YOUR_VUNGLE_IOS_APP_ID", string.Empty);
        Vungle.onAdFinishedEvent += HandleOnAdFinishedEvent;

        // Seeded from server time rather than the device clock; WatchAd drops any request made
        // before this point.
        _random = new UnityRandom(GeneralService.Instance.TryGetServerTime);
        while (!Chartboost.isInitialized()) { yield return null; }
        // Caches one rewarded video at the default location, so hasRewardedVideo can report an ad
        // as ready when WatchAd runs.
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
    }

    public void WatchAd(Action OnViewComplete)
    {
        // Only one ad may be in flight, so a second request while one plays is dropped and its
        // callback is never stored or run; the same holds before the random source is seeded.
        if (_isPlaying || _random == null) return;

        _isPlaying = true;
        _actionOnViewCompleted = OnViewComplete;

        // Maps the draw to a first-choice network: 0 to 2 start with Unity, 3 and 4 with
        // Chartboost, and 5 and 6 with Vungle. Any other value falls to default and also starts
        // with Unity.
        switch (_random.Range(0, 7))
        {
            case 0: case 1: case 2:
            default:
                UnityPriority();
                break;
            case 3: case 4:
                ChartboostPriority();
                break;
            case 5: case 6:
                VunglePriority();
                break;
        }
    }

    /// <summary>
    /// Result callback for Unity Ads: only Finished grants the reward, and any other result shows
    /// the incomplete dialog instead.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (_actionOnViewCompleted != null) { _actionOnViewCompleted(); }
                break;
            default:
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Ad Incomplete", "The ad must complete in order to earn your reward.", "Ok", null, true, false);
                break;
        }

        _isPlaying = false;
    }

    /// <summary>
    /// Vungle's finish event, wired in Start; the reward depends on IsCompletedView alone.
    /// </summary>
    private void HandleOnAdFinishedEvent(AdFinishedEventArgs arg)
    {
        if (arg.IsCompletedView)
        {
            if (_actionOnViewCompleted != null) { _actionOnViewCompleted(); }
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Ad Incomplete", "The ad must complete in order to earn your reward.", "Ok", null, true, false);
        }
        _isPlaying = false;
    }

    /// <summary>
    /// Runs the callback without a check, then caches a fresh video so a later request can use
    /// Chartboost again.
    /// </summary>
    private void didCompleteRewardedVideo(CBLocation location, int reward)
    {
        if (_actionOnViewCompleted != null) { _actionOnViewCompleted(); }
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        _isPlaying = false;
    }

    private void OnV4VCResult(bool success, string name, int amount)
    {
        if (success)
        {
            if (_actionOnViewCompleted != null) { _actionOnViewCompleted(); }
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Ad Incomplete", "The ad must complete in order to earn your reward.", "Ok", null, true, false);
        }
        _isPlaying = false;
    }

    /// <summary>
    /// Tries Unity, then Chartboost, then Vungle, and shows the first that is ready; with Unity not
    /// ready but a Chartboost video cached, Chartboost plays. If none is ready, no handler will
    /// fire, so _isPlaying is cleared here.
    /// </summary>
    private void UnityPriority()
    {
        if (Advertisement.IsReady())
        {
            Advertisement.Show(new ShowOptions() { resultCallback = HandleShowResult });
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
        else
        {
            if (Vungle.isAdvertAvailable())
            {
                Vungle.playAdWithOptions(new Dictionary<string, object>() { { "incentivized", true }, { "immersive", true } });
            }
            else
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("No Ads", "There are no ads available at the moment.\nPlease try again later!", "Ok", null, true, false);
                _isPlaying = false;
            }
        }
    }

    /// <summary>
    /// Same fallback scheme in the order Vungle, Unity, Chartboost.
    /// </summary>
    private void VunglePriority()
    {
        if (Vungle.isAdvertAvailable())
        {
            Vungle.playAdWithOptions(new Dictionary<string, object>() { { "incentivized", true }, { "immersive", true } });
        }
        else if (Advertisement.IsReady())
        {
            Advertisement.Show(new ShowOptions() { resultCallback = HandleShowResult });
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("No Ads", "There are no ads available at the moment.\nPlease try again later!", "Ok", null, true, false);
            _isPlaying = false;
        }
    }

    /// <summary>
    /// Same fallback scheme in the order Chartboost, Unity, Vungle.
    /// </summary>
    private void ChartboostPriority()
    {
        if (Chartboost.hasRewardedVideo(CBLocation.Default))
        {
            Chartboost.showRewardedVideo(CBLocation.Default);
        }
        else if (Advertisement.IsReady())
        {
            Advertisement.Show(new ShowOptions() { resultCallback = HandleShowResult });
        }
        else
        {
            if (Vungle.isAdvertAvailable())
            {
                Vungle.playAdWithOptions(new Dictionary<string, object>() { { "incentivized", true }, { "immersive", true } });
            }
            else
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("No Ads", "There are no ads available at the moment.\nPlease try again later!", "Ok", null, true, false);
                _isPlaying = false;
            }
        }
    }


    private void GetShowPolicy()
    {
        // A random number is appended as the query, so each request URL differs.
        string url = GameGlobals.WebServerAddr + "/showPolicy.php?" + UnityEngine.Random.Range(0, int.MaxValue);

        WWWUtility.RepeatIfUnsucessfulJob(
            url,
            www =>
            {
                if (www.error != null)
                {
                    Debug.LogWarning("GetShowPolicy Error! Retrying..\n" + www.error + "\n" + www.text);
                    return true;
                }

                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace, and throws on any other reply text.
                _showPolicy = bool.Parse(www.text);
                return true;
            });

    }

}
