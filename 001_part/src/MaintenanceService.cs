using UnityEngine;
using System.Collections;

/// <summary>
/// Asks the server every minute whether it is down for maintenance. While it is, the player is
/// told so and can only leave the game.
/// </summary>
public class MaintenanceService : SolvaraMonoSingleton<MaintenanceService>
{
  #region Class-specific Constants
  static readonly string GET_MAINTENANCE_URL = "/maintenance.php";
  static readonly float CHECK_INTERVAL = 60f;
  #endregion

  #region Private Fields
  bool _isUnderMaintenance;
  #endregion

  #region Init and Core Methods
  protected override void Awake()
  {
    base.Awake();
    DontDestroyOnLoad(this);
  }

  IEnumerator Start()
  {
    while (true)
    {
      if (!_isUnderMaintenance)
        CheckMaintenance();

      yield return new WaitForSeconds(CHECK_INTERVAL);
    }
  }
  #endregion

  #region Private Methods
  /// <summary>
  /// The reply is the text of a bool. A random query string keeps a cached reply from being used.
  /// </summary>
  void CheckMaintenance()
  {
    string req = GameGlobals.WebServerAddr + GET_MAINTENANCE_URL + "?" + UnityEngine.Random.Range(0, int.MaxValue);

    WWWUtility.RepeatIfUnsucessfulJob(req, delegate (WWW www)
    {
      if (www.error != null)
      {
        Debug.LogWarning("CheckMaintenance Error! Retrying..\n" + www.error + "\n" + www.text);
        return false;
      }

      bool isUnderMaintenance;
      if (!bool.TryParse(www.text, out isUnderMaintenance) || !isUnderMaintenance || _isUnderMaintenance)
        return true;

      _isUnderMaintenance = true;
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Maintenance", "The server is under maintenance.\nPlease try again later!", "Ok", null, false, false);
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += Application.Quit;
      return true;
    }
    );
  }
  #endregion
}
