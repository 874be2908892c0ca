/*
 * Scene singleton that plays the in-battle title animations, each held in a serialized field. Each
 * Show method starts its animation and returns the Coroutine from Activate or Deactivate, so a
 * caller can yield on it to wait for the title. Some Show methods first load display values into
 * the animation. Only the game-won and game-over titles pass an onComplete callback.
 */
using UnityEngine;

public class UITurnTitleController : SolvaraMonoSingleton<UITurnTitleController>
{
  [SerializeField]
  private BaseTitleAnimation _startGameAnimation;
  [SerializeField]
  private BaseTitleAnimation _playerTurnAnimation;
  [SerializeField]
  private BaseTitleAnimation _enemyTurnAnimation;
  [SerializeField]
  private UINextWaveTitleAnimation _nextWaveAnimation;
  [SerializeField]
  private BaseTitleAnimation _bossWarningAnimation;
  [SerializeField]
  private BaseTitleAnimation _gameWonAnimation;
  [SerializeField]
  private UIGameOverTitleAnimation _gameOverAnimation;
  [SerializeField]
  private UIActivateSSTitleAnimation _activateSSAnimation;
  [SerializeField]
  private UIPvpStartTitleAnimation _startPvpAnimation;

  public UIActivateSSTitleAnimation ActivateSSAnimation
  {
    get
    {
      return this._activateSSAnimation;
    }
  }

  public Coroutine ShowStageStart()
  {
    return this._startGameAnimation.Activate(null);
  }

  public Coroutine ShowNextWave()
  {
    // Wave numbers are shown starting from 1. With WaveNumber 0 and 5 creep waves, the animation
    // gets WaveNumber 1 and TotalWaves 5.
    this._nextWaveAnimation.TotalWaves = CoreGameManager.Setup.StageData.CreepWaves.Length;
    this._nextWaveAnimation.WaveNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber + 1;
    return this._nextWaveAnimation.Activate(null);
  }

  public Coroutine ShowNextTurn()
  {
    return this._playerTurnAnimation.Activate(null);
  }

  public Coroutine ShowEnemyTurn()
  {
    return this._enemyTurnAnimation.Activate(null);
  }

  public Coroutine ShowBossWarning()
  {
    return this._bossWarningAnimation.Activate(null);
  }

  public Coroutine ShowGameWon(System.Action onComplete = null)
  {
    return this._gameWonAnimation.Activate(onComplete);
  }

  public Coroutine ShowGameOver(System.Action onComplete = null)
  {
    return this._gameOverAnimation.Activate(onComplete);
  }

  public Coroutine ShowGameRevive()
  {
    // Revive plays the game-over title in reverse with Deactivate instead of using a separate
    // animation.
    return this._gameOverAnimation.Deactivate();
  }

  public Coroutine ShowPvpStart()
  {
    return this._startPvpAnimation.Activate(null);
  }

  public Coroutine ShowActivateSS(UnitEntity unit)
  {
    // Copies the unit's id, SS title and element into the animation before calling Activate.
    this._activateSSAnimation.UnitId = unit.AssignedUnitData.Id;
    this._activateSSAnimation.SkillTitle = unit.AssignedUnitData.SS;
    this._activateSSAnimation.Element = unit.AssignedUnitData.Elem;
    return this._activateSSAnimation.Activate(null);
  }

  private void Update()
  {
    // Pressing H on any frame replays the player-turn title, and the returned coroutine is
    // discarded.
    if (!Input.GetKeyDown(KeyCode.H))
      return;
    this.ShowNextTurn();
  }
}
