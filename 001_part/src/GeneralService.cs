/*
 * Keeps an estimate of server Unix time: one request fetches the server's timestamp, and
 * afterwards the estimate is that value plus the seconds elapsed on the client's real-time clock.
 * Start fetches once the network is reachable; Reset, and resuming after a long pause, fetch
 * again. OnGetTimeComplete reports each result. SendLogMisc posts an encrypted hashtable once.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

public class GeneralService : SolvaraMonoSingleton<GeneralService>
{
  #region Class-specific Delegates
  public delegate void OnCompleteHandler(bool success);

  public event OnCompleteHandler OnGetTimeComplete;
  #endregion

  #region Class-specific Constants
  static readonly string GET_SERVER_TIMESTAMP_URL = "/unixTimestamp.php";
  #endregion
  #region Private Fields
  int _serverTimeWhenPulled;
  float _clientTimeWhenPulled;
  private float _pauseTime;

  bool _isGettingServerTime;
  #endregion
  #region Public Properties
  public int ServerTimestamp
  {
    get
    {
      // E.g. a pull of 1000 at client time 50.0 gives 1012 at client time 62.7; zero means nothing
      // has been pulled yet.
      if (_serverTimeWhenPulled > 0)
        return (_serverTimeWhenPulled + Mathf.FloorToInt(Time.realtimeSinceStartup - _clientTimeWhenPulled));
      return 0;
    }
  }

  public int TimePastSinceLastPull
  {
    get
    {
      if (_serverTimeWhenPulled > 0)
        return Mathf.FloorToInt(Time.realtimeSinceStartup - _clientTimeWhenPulled);
      // Before any pull this is int.MaxValue, so the resume check treats the clock as stale.
      return int.MaxValue;
    }
  }

  public int TryGetServerTime
  {
    get
    {
      if (ServerTimestamp > 0)
        return ServerTimestamp;

      // Falls back to the device's UTC clock until a server time is known.
      return Utility.DateTimeToUnixTimestamp(System.DateTime.UtcNow);
    }
  }

  public bool IsServerClockLoaded
  {
    get { return (_serverTimeWhenPulled > 0); }
  }
  #endregion

  #region Init and Core Methods
  protected override void Awake()
  {
    base.Awake();
    DontDestroyOnLoad(this);
  }

  IEnumerator Start()
  {
    while (Application.internetReachability == NetworkReachability.NotReachable)
    {
      yield return null;
    }

    if (this._isGettingServerTime == false)
      this.GetServerTimeStamp();
  }

  void OnApplicationPause(bool pause)
  {
    if (pause == false)
    {
      // On resume a new fetch starts only if none is running, the pause lasted over 10 seconds and
      // the last pull is over 60 seconds old.
      if (!_isGettingServerTime && Time.realtimeSinceStartup - _pauseTime > 10f && TimePastSinceLastPull > 60)
      {
        GetServerTimeStamp();
      }
      MelveLor.BraroLinAnalytics.startSessionTracking();
    }
    else
    {
      _pauseTime = Time.realtimeSinceStartup;
      MelveLor.BraroLinAnalytics.endSessionTracking();
    }
  }


  public void Reset()
  {
    // Zeroing the pull makes ServerTimestamp 0 and IsServerClockLoaded false until a new fetch
    // succeeds.
    _serverTimeWhenPulled = 0;
    if (this._isGettingServerTime == false)
      this.GetServerTimeStamp();
  }
  #endregion

  #region Private Methods
  void GetServerTimeStamp()
  {
    _isGettingServerTime = true;
    // A random query value makes each request URL differ.
    string req = GameGlobals.WebServerAddr + GET_SERVER_TIMESTAMP_URL + "?" + UnityEngine.Random.Range(0, int.MaxValue);

    float startTime = Time.realtimeSinceStartup;

    WWWUtility.RepeatIfUnsucessfulJob(req, delegate (WWW www)
    {
      float timeAt = Time.realtimeSinceStartup;

      if (www.error != null)
      {
        Debug.LogWarning("GetServerTimeStampCoroutine Error! Retrying..\n" + www.error + "\n" + www.text);
        // Resetting startTime after each failure limits the latency correction to the attempt that
        // succeeds.
        startTime = Time.realtimeSinceStartup;
        return false;
      }

      int ts = int.Parse(www.text);
      if (Debug.isDebugBuild) Debug.Log("unixTimestamp.php: " + ts);
      _isGettingServerTime = false;
      if (ts != 0)
      {
        // Adds half the round trip, rounded, to the server value; e.g. ts 1000 after 2.6 seconds
        // gives 1000 + 1 = 1001.
        _serverTimeWhenPulled = ts + Mathf.RoundToInt((timeAt - startTime) / 2);
        _clientTimeWhenPulled = Time.realtimeSinceStartup;
        if (OnGetTimeComplete != null)
          OnGetTimeComplete(true);
      }
      else
      {
        // A zero reply reports failure and the request is tried again.
        if (OnGetTimeComplete != null)
          OnGetTimeComplete(false);
        startTime = Time.realtimeSinceStartup;
        return false;
      }
      return true;
    }
    );
  }

  public void SendLogMisc(System.Collections.Hashtable ht)
  {
    WWWForm form = new WWWForm();
    form.AddField("build", GameGlobals.Build.ToString());

    string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
    form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(ht), iv));
    form.AddField("iv", iv);

    string req = GameGlobals.WebServerAddr + "/logMisc.php";
    // The callback accepts any reply, so the request is never repeated because of its result.
    WWWUtility.RepeatIfUnsucessfulJob(req, form, delegate (WWW www)
    {
      return true;
    }
    );
  }
  #endregion
}
