using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Keeps the players of a co-op or duel battle in step over Photon. The host sends the battle
/// state at the start of every player turn; the shooting player sends the aim and the release of
/// each shot, which the others replay.
/// </summary>
public class CoreGameNetworkController : SolvaraMonoSingleton<CoreGameNetworkController>
{
    /// <summary>
    /// CoOpPanel's view uses 1.
    /// </summary>
    private static readonly int PHOTON_VIEW_ID = 2;

    private PhotonView _photonView;

    /// <summary>
    /// The turn of the last state taken over from the host.
    /// </summary>
    private int _syncedTurn = -1;
    private SaveGameState _pendingState;

    /// <summary>
    /// A player who is not the host waits at each turn start until the host's state for that turn
    /// has arrived and been applied.
    /// </summary>
    public bool IsSyncedToCurrentTurn
    {
        get { return _syncedTurn >= SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber; }
    }

    protected override void Awake()
    {
        base.Awake();
        // The view sits on the controller's own object, since RPCs reach the behaviours there.
        _photonView = GetComponent<PhotonView>();
        if (_photonView == null)
            _photonView = gameObject.AddComponent<PhotonView>();
        _photonView.viewID = PHOTON_VIEW_ID;
    }

    /// <summary>
    /// Seat 0 is the host, which never sets a "playerIdx" property; the others set theirs when the
    /// battle starts.
    /// </summary>
    public bool IsPlayerConnected(int playerIdx)
    {
        PhotonPlayer[] players = PhotonNetwork.playerList;
        for (int i = 0; i < players.Length; i++)
        {
            object seat = players[i].customProperties["playerIdx"];
            if ((seat is int ? (int)seat : 0) == playerIdx)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A loaded save is already this turn's state.
    /// </summary>
    public void UpdateSyncedTurnDueToLoad()
    {
        _syncedTurn = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
    }

    /// <summary>
    /// Sends the state that CoreGameStateController has just saved.
    /// </summary>
    public void SendGameState()
    {
        SaveGameState state = SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame;
        if (state == null)
            return;

        _syncedTurn = state.TurnNum;
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.TypeNameHandling = TypeNameHandling.Auto;
        _photonView.RPC("ReceiveGameState", PhotonTargets.Others, SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(state, settings)));
    }

    public void UpdateAngle(int unitIdx, float magnitude, float rotation)
    {
        _photonView.RPC("ReceiveAngle", PhotonTargets.Others, unitIdx, magnitude, rotation);
    }

    public void ReleaseShot(Vector2 dragAngleAndPwr)
    {
        _photonView.RPC("ReceiveReleaseShot", PhotonTargets.Others, SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber, dragAngleAndPwr.x, dragAngleAndPwr.y);
    }

    /// <summary>
    /// forfeit true: the team gave up and everyone leaves. False: the team was revived and plays
    /// on.
    /// </summary>
    public void HandleGameOver(bool forfeit)
    {
        _photonView.RPC("ReceiveGameOver", PhotonTargets.Others, forfeit);
    }

    /// <summary>
    /// A received state waits until this player's own battle has reached its turn, so it never
    /// lands in the middle of shots still playing out.
    /// </summary>
    private void Update()
    {
        if (_pendingState == null || _pendingState.TurnNum > SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
            return;

        SaveGameState state = _pendingState;
        _pendingState = null;
        SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = state;
        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.CheckDataIntegrityWithSaveGame(state))
            SolvaraMonoSingleton<CoreGameManager>.Instance.LoadSavedGame();
        _syncedTurn = state.TurnNum;
    }

    #region RPCs

    /// <summary>
    /// Only the host's state counts. The local seat and team are kept, since the state carries the
    /// host's.
    /// </summary>
    [PunRPC]
    private void ReceiveGameState(string encryptedState, PhotonMessageInfo msg)
    {
        if (msg.sender == null || !msg.sender.isMasterClient)
            return;

        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.TypeNameHandling = TypeNameHandling.Auto;
        SaveGameState state = JsonConvert.DeserializeObject<SaveGameState>(SolvaraAES.Instance.Decrypt(encryptedState), settings);
        state.Setup.TeamIdx = CoreGameManager.Setup.TeamIdx;
        state.Setup.PlayerIdx = CoreGameManager.Setup.PlayerIdx;
        _pendingState = state;
    }

    [PunRPC]
    private void ReceiveAngle(int unitIdx, float magnitude, float rotation)
    {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx != unitIdx)
            return;

        SolvaraMonoSingleton<CoreGameInputController>.Instance.OnNetworkReceiveArrowDrag(magnitude, rotation);
    }

    /// <summary>
    /// A shot from an earlier turn is dropped, so it is never replayed by the wrong unit.
    /// </summary>
    [PunRPC]
    private void ReceiveReleaseShot(int turnNumber, float x, float y)
    {
        CoreGameManager manager = SolvaraMonoSingleton<CoreGameManager>.Instance;
        if (turnNumber != manager.TurnNumber || manager.CurActivePlayerUnit == null)
            return;

        SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(manager.CurActivePlayerUnit, new Vector2(x, y), false, false);
    }

    [PunRPC]
    private void ReceiveGameOver(bool forfeit)
    {
        if (forfeit)
        {
            SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
            return;
        }

        // Revived: the same as StageEndPanel does for the player who paid.
        if (SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)
            SolvaraMonoSingletonPanel<StageEndPanel>.Instance.AnimateOut();
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
        SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameRevive();
    }

    #endregion
}
