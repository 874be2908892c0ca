/*
 * Runs computer-controlled turns: it picks which special skills to fire, samples random aim
 * directions by simulating the shot with sphere casts and scoring what it would touch, then
 * animates the aim arrow and launches the active unit. PVP turns pick Team2 skills through
 * pairwise combo chances, make a few random aiming motions and then ease the arrow onto the best
 * direction found. PVE turns can fire every ready Team1 skill and then aim after a fixed search
 * window. In both modes ProcessBestPVPMoveCoroutine runs alongside the aiming coroutine, testing
 * one direction per frame and writing the best result into shared fields until _searchBestMove is
 * cleared. A separate watcher coroutine turns auto battle off after a double tap or when team HP
 * drops too low.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreGameAIController : SolvaraMonoSingleton<CoreGameAIController>
{
  [SerializeField]
  private LayerMask _coreGameEntityLayer;

  /// <summary>
  /// Both generators are created lazily from the same setup seed, so draws for skill choices do not
  /// advance the aim sequence and the aim draws do not advance the skill sequence.
  /// </summary>
  private UnityRandom _directionRand;
  private UnityRandom _ssRand;

  /// <summary>
  /// Best-so-far results of the direction search, read by the aiming coroutines once they stop
  /// sampling.
  /// </summary>
  private float _highestScorePower;
  private int _highestScoreMove = -1;
  private bool _searchBestMove;
  /// <summary>
  /// Set only from unit vectors built in ProcessBestPVPMoveCoroutine, and stays zero if no sample
  /// has been taken.
  /// </summary>
  private Vector2 _highestScoreDirection = Vector2.zero;
  /// <summary>
  /// Skills chosen for this turn; ComputeScoreForDeposit also reads it, so it affects deposit
  /// scores during the search that follows.
  /// </summary>
  private HashSet<WanJiaQiu> _ssToActivate = new HashSet<WanJiaQiu>();
  private Job _aimingJob;
  private Job _autoDisableCheckJob;
  /// <summary>
  /// Deposits already scored in the current simulated move, so each deposit counts once per
  /// ComputePVPMove call.
  /// </summary>
  private List<DepositEntity> _depositsHit = new List<DepositEntity>(3);
  
  private float _timeOfLastTap;


  public void ProcessCurPlayerTurnPVP()
  {
    // Unlike the PVE entry point, this does not null-check the active unit before reading
    // IsActive.
    if (!SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.IsActive) return;
    if (_directionRand == null)
      _directionRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
    if (_ssRand == null)
      _ssRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
    // Must be true before the search coroutine starts, or its loop exits at once without sampling.
    _searchBestMove = true;
    StartCoroutine(AimingPVPCoroutine());
  }
  
  private IEnumerator AimingPVPCoroutine()
  {
    yield return new WaitForSeconds(0.6f);
    // Team2 HP fraction, e.g. 300/1000 gives 0.3, which is then compared with a random threshold
    // between 0.25 and 0.5.
    var curHPPercent = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
    _ssToActivate.Clear();
    for (var i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++)
    {
      var userUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i];
      if (userUnit == null) continue;
      if (userUnit.SpecialSkillTurnsBeforeUsable <= 0)
      {
        var bestChance = 0f;
        if (curHPPercent < _ssRand.Range(.25f, 0.5f))
          _ssToActivate.Add(userUnit);
        // Try find a better skill combo first
        for (var j = 0; j < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; j++)
        {
          var userUnit2 = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[j];
          if (userUnit2 == null) continue;
          if (userUnit2 == userUnit) continue;
          // A partner counts only if its skill is ready soon enough, measured against a random
          // limit between 2 and 6 turns.
          if (userUnit2.SpecialSkillTurnsBeforeUsable > _ssRand.Range(2, 6)) continue;
          var ChainSkillChance = this.ChainSkillChance(userUnit.SSSkillBase.SkillTypes,
                                                       userUnit2.SSSkillBase.SkillTypes);
          bestChance = Mathf.Max(ChainSkillChance, bestChance);
          // Pairing rules: join a partner that is already queued, pull in a ready partner when
          // this unit is already queued, or else roll against the combo chance and queue both
          // units together.
          if (ChainSkillChance > 0)
          {
            if (_ssToActivate.Contains(userUnit2))
              _ssToActivate.Add(userUnit);
            else if (_ssToActivate.Contains(userUnit) && userUnit2.SpecialSkillTurnsBeforeUsable <= 0)
              _ssToActivate.Add(userUnit2);
            else if (_ssRand.Range(0f,1f) < ChainSkillChance
                     && userUnit2.SpecialSkillTurnsBeforeUsable <= 0)
            {
              _ssToActivate.Add(userUnit);
              _ssToActivate.Add(userUnit2);
            }
          }
        }
        // bestChance stays 0 when no partner has any combo chance, and in that case the unit fires
        // alone.
        if (bestChance <= 0)
          _ssToActivate.Add(userUnit);
      }
    }
    if (_ssToActivate.Count > 0)
      yield return StartCoroutine(ActivateSSCoroutine(_ssToActivate));
    // The search runs in parallel with the fake aiming below, so it can gather samples while the
    // arrow wanders.
    StartCoroutine(ProcessBestPVPMoveCoroutine());
    var userUnit2b = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
    var curPower = 0f;
    var curTargetPower = 0f;
    var curDir = UnityEngine.Random.insideUnitCircle;
    var curTargetDirection = UnityEngine.Random.insideUnitCircle;
    var angleChangeWaitTime = 0f;
    var powerRateOfChange = 0f;
    var dirRateOfChange = 0f;
    var lastChangeAngleTime = 0f;
    var curAngleChangeTimes = 0;
    // Two or three random aiming motions; each one eases power and direction toward a random
    // target for 0.3 to 0.6 seconds of real time.
    var totalAngleChangeTimes = _directionRand.Range(2, 4);
    while (curAngleChangeTimes < totalAngleChangeTimes)
    {
      curAngleChangeTimes++;
      lastChangeAngleTime = Time.realtimeSinceStartup;
      curTargetDirection = UnityEngine.Random.insideUnitCircle;
      // The first motion uses at least the minimum pull length, while later ones may shrink toward
      // zero.
      if (curAngleChangeTimes <= 1)
        curTargetPower = _directionRand.Range(CoreGameInputController.MIN_LENGTH_OF_PULL,
                                              CoreGameInputController.MAX_LENGTH_OF_PULL);
      else
        curTargetPower = _directionRand.Range(0f, CoreGameInputController.MAX_LENGTH_OF_PULL);
      powerRateOfChange = _directionRand.Range(3f, 7f);
      dirRateOfChange = _directionRand.Range(1.5f, 4f);
      angleChangeWaitTime = _directionRand.Range(.3f, .6f);
      while (Time.realtimeSinceStartup - lastChangeAngleTime < angleChangeWaitTime)
      {
        curPower = Mathf.Lerp(curPower, curTargetPower, Time.deltaTime * powerRateOfChange);
        curDir = Vector2.Lerp(curDir, curTargetDirection, Time.deltaTime * dirRateOfChange).normalized;
        SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(curDir * curPower);
        yield return null;
      }
    }
    lastChangeAngleTime = Time.realtimeSinceStartup;
    // The target is read once, so any better sample the search finds during the settle loop below
    // does not change this shot.
    curTargetDirection = _highestScoreDirection.normalized;
    curTargetPower = _highestScorePower;
    powerRateOfChange = _directionRand.Range(5f, 8f);
    dirRateOfChange = _directionRand.Range(3f, 4f);
    // Continues until the arrow angle is within 0.0175 radians (about one degree) and the power is
    // within 0.1 of the target.
    while (Mathf.Abs(Mathf.Atan2(curTargetDirection.y, curTargetDirection.x)
                     - Mathf.Atan2(curDir.y, curDir.x)) > 0.0175f
           || Mathf.Abs(curTargetPower - curPower) > 0.1f)
    {
      curPower = Mathf.Lerp(curPower, curTargetPower, Time.deltaTime * powerRateOfChange);
      curDir = Vector2.Lerp(curDir, curTargetDirection, Time.deltaTime * dirRateOfChange).normalized;
      SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(curDir * curPower);
      yield return null;
    }
    // Clearing the flag ends the search loop on its next frame, and the shot then snaps exactly
    // onto the target values.
    _searchBestMove = false;
    curPower = curTargetPower;
    curDir = curTargetDirection;
    SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(userUnit2b, curDir * curPower);
  }

  private IEnumerator ActivateSSCoroutine(HashSet<WanJiaQiu> ssToActivateHashSet)
  {
    // Copies the set into a list, shuffles it so that units the comparator treats as equal come
    // out in random order, then sorts it.
    var ssToActivate = new List<WanJiaQiu>(ssToActivateHashSet);
    Shuffle(ssToActivate);
    // Attack or Heal skills go last, and buffs go before the rest; e.g. a unit with only DefBuff
    // comes before a unit with Attack and AttackBuff, because the first rule decides.
    ssToActivate.Sort((x, y) =>
    {
      if (ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal)
          && !ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal))
        return 1;
      if (ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal)
          && !ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal))
        return -1;
      if (ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff,
                       SSSkillType.RecBuff, SSSkillType.SpdBuff)
          && !ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff,
                           SSSkillType.RecBuff, SSSkillType.SpdBuff)) // Buffs first
        return 1;
      if (ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff,
                       SSSkillType.RecBuff, SSSkillType.SpdBuff)
          && !ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff,
                           SSSkillType.RecBuff, SSSkillType.SpdBuff)) // Buffs first
        return -1;
      return 0;
    });
    for (var i = 0; i < ssToActivate.Count; i++)
    {
      // Skills fire one at a time, each followed by a fixed 2.4 second pause and then a wait until
      // that skill reports it is no longer active.
      ssToActivate[i].ActivateSpecialSkill();
      SolvaraMonoSingleton<EnemyStatusPanel>.Instance.UpdateForNewTurn();
      yield return new WaitForSeconds(2.4f);
      while (ssToActivate[i].SSSkillBase.IsActive)
        yield return null;
    }
  }

  private IEnumerator ProcessBestPVPMoveCoroutine()
  {
    var userUnit2 = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
    // Starting from int.MinValue means the first sample is always accepted; ties keep the earlier
    // direction because the comparison is strict.
    _highestScoreMove = int.MinValue;
    _highestScoreDirection = Vector2.zero;
    while (_searchBestMove)
    {
      var testAngle = _directionRand.Range(0f, 360f);
      // Rotates the up vector about the z axis by a random angle between 0 and 360 degrees, which
      // gives a unit direction in the XY plane.
      var testDirection = Quaternion.AngleAxis(testAngle, Vector3.forward) * Vector3.up;
      var score = 0;
      var power = CoreGameInputController.MAX_LENGTH_OF_PULL;
      try
      {
        ComputePVPMove(userUnit2, testDirection, out score, out power, false);
      }
      catch (Exception e)
      {
        // A failed simulation is logged and the sample is kept with a score of 0.
        Debug.LogError(e.StackTrace);
      }
      if (score > _highestScoreMove)
      {
        _highestScoreMove = score;
        _highestScoreDirection = testDirection;
        _highestScorePower = power;
      }
      yield return null;
    }
  }
  
  /// <summary>
  /// Simulates a shot as a chain of sphere-cast segments: walls reflect the direction and cost 10,
  /// ally units add score once each, enemies add 40 and may reflect the direction, and deposits add
  /// their own score. Each bounce shrinks the remaining travel budget. power is set to
  /// MAX_LENGTH_OF_PULL and is never changed here.
  /// </summary>
  private void ComputePVPMove(WanJiaQiu playerUnit, Vector2 direction,
                              out int score, out float power,
                              bool drawMove = false)
  {
    var speed = playerUnit.TotSpd;
    var pos = (Vector2)playerUnit.transform.position;
    var radius = playerUnit.ColliderSphere.radius;
    var teamIndex = playerUnit.TeamIndex;
    var hasFlying = (playerUnit.StatusControl.Parameters.FlyingStack > 0);
    score = 0;
    power = CoreGameInputController.MAX_LENGTH_OF_PULL;
    var totalDist = 0f;
    var it = 0;
    // The travel budget comes from total speed, e.g. 10 * multiplier 100 gives 1000; totalDist
    // adds up distances between hits and is measured against it.
    var totalMove = Mathf.FloorToInt(speed * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER);
    // Indexed by UnitIdx, so each ally on the mover's team adds score once per simulated move.
    var unitsChecked = new bool[SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(playerUnit.TeamIndex).Length];
    _depositsHit.Clear();
    // At most 15 casts; if a cast hits nothing, position and distance do not change, so the loop
    // repeats the same cast until this limit is reached.
    while (totalDist < totalMove && it < 15)
    {
      // Results are sorted by distance because SphereCastAll does not return them in order.
      var results = Physics.SphereCastAll(pos, radius, direction, 10000, _coreGameEntityLayer);
      it++;
      // Sort results
      Array.Sort(results, (x, y) => x.distance.CompareTo(y.distance));
      for (int i = 0; i < results.Length; i++)
      {
        if (totalDist > totalMove)
          break;
        var otherPlayerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(results[i].collider);
        if (otherPlayerUnit == null)
        {
          // Other scenario
          var otherWall = SolvaraMonoSingleton<GameField>.Instance.GetColliderWallEntity(results[i].collider);
          if (otherWall != null)
          {
            score -= 10;
            var bounced = false;
            // A wall reflects only when the direction moves against its PushAxis on that axis; a
            // wall the shot moves alongside or away from is still charged 10 but passed through.
            if (otherWall.PushAxis.x != 0
                && Mathf.Sign(direction.x) != Mathf.Sign(otherWall.PushAxis.x))
            {
              direction.x *= -1;
              bounced = true;
            }
            else if (otherWall.PushAxis.y != 0
                     && System.Math.Sign(direction.y) != Mathf.Sign(otherWall.PushAxis.y))
            {
              direction.y *= -1;
              bounced = true;
            }
            if (bounced)
            {
              if (Debug.isDebugBuild && drawMove)
                Debug.DrawLine(pos, results[i].point + (Vector3)otherWall.PushAxis * radius, Color.red, 1.0f);
              // The next segment starts one radius out from the wall along PushAxis, and the
              // budget drops by 10%, e.g. 1000 to 900; break then forces a new cast from the new
              // position.
              pos = results[i].point;
              pos += otherWall.PushAxis * radius;
              totalDist += results[i].distance;
              totalMove = Mathf.RoundToInt(totalMove * 0.9f);
              break;
            }
          }
          else
          {
            var otherDeposit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderDepositEntity(results[i].collider);
            if (otherDeposit != null
                && !_depositsHit.Contains(otherDeposit))
            {
              _depositsHit.Add(otherDeposit);
              score += ComputeScoreForDeposit(otherDeposit, totalDist);
            }
          }
        } 
        // Check for friendly
        else if (otherPlayerUnit.TeamIndex == teamIndex)
        {
          if (!unitsChecked[otherPlayerUnit.UnitIdx])
          {
            // Allies of race "Dragon" add 30 and all other allies add 80.
            if (otherPlayerUnit.AssignedUnitData.Race.Equals("Dragon"))
              score += 30;
            else
              score += 80;
            unitsChecked[otherPlayerUnit.UnitIdx] = true;
          }
        }
        // Enemy scenario
        else if (otherPlayerUnit.TeamIndex != teamIndex)
        {
          // Compares how far the hit point lies past the enemy's half-extents on each axis to
          // decide whether a side or a top/bottom face was struck, and then reflects that axis if
          // the shot is moving toward it.
          var bounds = (Vector2)otherPlayerUnit.collider.bounds.extents;
          var normal = results[i].point - otherPlayerUnit.transform.position;
          var hitTheEdge = false;
          // A mover with a flying stack counts every enemy as an edge hit but keeps its direction
          // and position, so the rest of the hits from the same cast are still scored.
          if (hasFlying)
          {
            hitTheEdge = true;
          } else if (Mathf.Abs(normal.x) - bounds.x > Mathf.Abs(normal.y) - bounds.y)
          {
            if ((normal.x > 0 && direction.x < 0) || (normal.x < 0 && direction.x > 0))
            {
              direction.x *= -1;
              hitTheEdge = true;
            }
          }
          else if ((normal.y > 0 && direction.y < 0) || (normal.y < 0 && direction.y > 0))
          { 
            direction.y *= -1;
            hitTheEdge = true;
          }
          if (hitTheEdge)
          {
            if (Debug.isDebugBuild && drawMove)
              Debug.DrawLine(pos, normal.normalized * playerUnit.Radius + results[i].point, Color.yellow, 1.0f);
            score += 40;
            totalDist += results[i].distance;
            if (!hasFlying)
            {
              // Without flying, the shot restarts one radius out from the hit and keeps 70% of its
              // budget (flying keeps 80%), e.g. 1000 becomes 700.
              pos = normal.normalized * playerUnit.Radius + results[i].point;
              totalMove = Mathf.RoundToInt(totalMove * 0.7f);
            } else
              totalMove = Mathf.RoundToInt(totalMove * 0.8f);
            if (!hasFlying)
              break;
          }
        }
        
        // Running past the last result of a cast without a break ends the simulation, since
        // nothing else lies ahead on that line.
        if (i == results.Length - 1)
        {
          return;
        }
      }
    }
  }
  
  public void ProcessCurPlayerTurnPVE()
  {
    if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null
        || !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.IsActive) return;
    if (_directionRand == null)
      _directionRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
    if (_ssRand == null)
      _ssRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
    _searchBestMove = true;
    // Keeps a handle so that CancelPVEAiming can stop the aiming part-way.
    _aimingJob = Job.Make(AimingPVECoroutine());
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnDoubleTap
        || SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnLowTeamHp)
    {
      // At most one watcher runs; it clears this field itself when it ends.
      if (_autoDisableCheckJob == null)
        _autoDisableCheckJob = Job.Make(DisableAutoBattleCheck());
    }
  }
  
  /// <summary>
  /// Stops any unfinished aim and drops the dragged arrow; timeScale is reset to 1 in every case,
  /// even when nothing was aiming.
  /// </summary>
  public void CancelPVEAiming()
  {
    if (_aimingJob != null && !_aimingJob.Completed)
    {
      _aimingJob.Kill();
      SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();
      _aimingJob = null;
    }
    Time.timeScale = 1f;
  }
    
  private IEnumerator AimingPVECoroutine()
  {
    yield return new WaitForSeconds(0.6f);
    // Unlike PVP, no combo logic is used: every ready Team1 skill is queued.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoActivateSS)
    {
      _ssToActivate.Clear();
      for (var i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; i++)
      {
        var userUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[i];
        if (userUnit == null) continue;
        if (userUnit.SpecialSkillTurnsBeforeUsable <= 0)
        {
          _ssToActivate.Add(userUnit);
        }
      }
      if (_ssToActivate.Count > 0)
        yield return StartCoroutine(ActivateSSCoroutine(_ssToActivate));
    }
    StartCoroutine(ProcessBestPVPMoveCoroutine());
    // The search gets a fixed 0.7 seconds (scaled time) and is then stopped before aiming begins.
    yield return new WaitForSeconds(0.7f);
    _searchBestMove = false;
    var userUnit2 = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
    var curPower = 0f;
    var startAimTime = Time.timeSinceLevelLoad;
    // Power rises linearly from 0 to the maximum over 0.7 seconds, e.g. halfway at 0.35 seconds,
    // and the shot is always fired at full pull.
    while (Time.timeSinceLevelLoad - startAimTime < 0.7f)
    {
      curPower = Mathf.Lerp(0, CoreGameInputController.MAX_LENGTH_OF_PULL, (Time.timeSinceLevelLoad - startAimTime) / 0.7f);
      SolvaraMonoSingleton<CoreGameInputController>.Instance
                                               .AIDragArrow(_highestScoreDirection.normalized * curPower);
      yield return null;
    }
    SolvaraMonoSingleton<CoreGameInputController>.Instance
                             .AttackMovePlayerUnit(userUnit2, _highestScoreDirection.normalized
                                                              * CoreGameInputController.MAX_LENGTH_OF_PULL);
    _aimingJob = null;
  }
  /// <summary>
  /// Scores a deposit passed during a simulated move; dist is the distance travelled before the
  /// current cast segment.
  /// </summary>
  private int ComputeScoreForDeposit(DepositEntity deposit, float dist)
  {
    var healDeposit = deposit as HealDeposit;
    // Works through the implicit bool of a Unity object, so a failed cast counts as false.
    if (healDeposit)
    {
      // Compute expected atk with current buffs...
      var totalAtk = 0;
      for (var i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++)
      {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i] == null) continue;
        totalAtk += SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i].TotAtk; 
      }
      // Don't pick deposit if twice our atk exceeds the enemy hp
      if (totalAtk * 2 > SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP)
        return 0;
      // Don't pick deposit if our hp is 25% higher than enemy
      if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP
          > SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP * 1.25f)
        return 0;
      // When any skill is queued this branch returns 0 on every path, whatever the skill types
      // are.
      if (_ssToActivate.Count > 0)
      {
        var checkedSSUnits = new WanJiaQiu[_ssToActivate.Count];
        _ssToActivate.CopyTo(checkedSSUnits);
        for (var i = 0; i < checkedSSUnits.Length; i++)
        {
          if (ContainsType(checkedSSUnits[i].SSSkillBase.SkillTypes, SSSkillType.Attack
                           , SSSkillType.AttackBuff, SSSkillType.AttackDebuff))
            return 0;
        }
        return 0;
      }
      // totalHp sums Team2 recovery stats (TotRec), not current HP.
      var totalHp = 0;
      // Compute expected hp with current buffs...
      for (var i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++)
      {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i] == null) continue;
        totalHp += SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i].TotRec;
      }
      // E.g. TotRec sum 500, Team2MaxHP 5000 and PercentHeal 1 give 0.1, which is half of 0.2, so
      // the score is Lerp(20, 100, 0.5) = 60; Lerp clamps the result to the range 20 to 100.
      var percentHeal = ((float)totalHp / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP)
                       * healDeposit.PercentHeal;
      return Mathf.RoundToInt(Mathf.Lerp(20f, 100f, percentHeal / 0.2f));
    }
    if (deposit as AttackBonusDeposit)
    {
      // Worth 75 only if reached within 2000 units, otherwise nothing.
      if (dist < 2000)
        return 75;
      return 0;
    }
    if (deposit as DefenseBonusDeposit)
      return 75;
    if (deposit as SpeedBonusDeposit)
      return Mathf.RoundToInt(Mathf.Lerp(-25f, 100f, dist / 8000f));
    return 0;
  }
    
  /// <summary>
  /// Runs the simulation only for its debug lines, which appear just in debug builds; the score is
  /// discarded.
  /// </summary>
  private void DrawMove(WanJiaQiu playerUnit, Vector2 direction)
  {
    int score;
    float power;
    ComputePVPMove(playerUnit, direction, out score, out power, true);
  }

  /// <summary>
  /// Adds a weight for each rule where A has one type and B has a matching type, then divides each
  /// weight by NumTypes(B); e.g. if B's value were 6, NumTypes gives 3 and a 0.5 weight adds about
  /// 0.167. When B is 0, no rule matches, so no division happens.
  /// </summary>
  private float ChainSkillChance(SSSkillType skillATypes, SSSkillType skillBTypes)
  {
    var chance = 0f;
    var numBTypes = NumTypes(skillBTypes);
    // Cast A okay, cast B okay too with new buffs
    if (ContainsType(skillATypes, SSSkillType.Attack)
        && ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff,
                        SSSkillType.SpdBuff, SSSkillType.DefBuff))
      chance += 0.5f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.AttackBuff)
        && ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff,
                        SSSkillType.SpdBuff, SSSkillType.DefBuff))
      chance +=  0.5f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.SpdBuff)
        && ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff,
                        SSSkillType.SpdBuff, SSSkillType.DefBuff))
      chance += 0.5f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.DefBuff)
        && ContainsType(skillBTypes, SSSkillType.DefBuff, SSSkillType.AttackDebuff))
      chance += 0.25f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.RecBuff)
        && ContainsType(skillBTypes, SSSkillType.Heal))
      chance += 1.0f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.Heal)
        && ContainsType(skillBTypes, SSSkillType.RecBuff))
      chance += 1.0f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.AttackDebuff)
        && ContainsType(skillBTypes, SSSkillType.AttackDebuff, SSSkillType.SpdDebuff))
      chance += 0.25f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.SpdDebuff)
        && ContainsType(skillBTypes, SSSkillType.AttackDebuff, SSSkillType.SpdDebuff))
      chance += 0.25f / numBTypes;
    if (ContainsType(skillATypes, SSSkillType.DefDebuff)
        && ContainsType(skillBTypes, SSSkillType.AttackBuff, SSSkillType.SpdBuff, SSSkillType.DefBuff))
      chance += 0.25f / numBTypes;
    return chance;
  }

  /// <summary>
  /// Counts halvings until zero, which is the position of the highest set bit, not the number of
  /// set bits: 6 (binary 110) gives 3, 1 gives 1, and 0 or a negative value gives 0.
  /// </summary>
  private int NumTypes(SSSkillType type)
  {
    int value = (int)type;
    int count = 0;

    while (value > 0)
    {
      count++;
      value = value / 2;
    }

    return count;
  }
  
  /// <summary>
  /// True if types shares any flag bit with any of the listed types.
  /// </summary>
  private bool ContainsType(SSSkillType types, params SSSkillType[] orTypes)
  {
    for (var i = 0; i < orTypes.Length; i++)
    {
      if ((types & orTypes[i]) > 0)
        return true;
    }
    return false;
  }

  private bool ContainLowHpCastType(SSSkillType types)
  {
    return ContainsType(types, SSSkillType.Heal, SSSkillType.DefBuff, SSSkillType.AttackDebuff,
                     SSSkillType.SpdDebuff, SSSkillType.Attack);
  }

  /// <summary>
  /// Goes backward through the list, swapping each slot n with an index from _ssRand.Range(0, n +
  /// 1); _ssRand must already exist, and both turn entry points create it.
  /// </summary>
  public void Shuffle<T>(IList<T> list)
  {
    var n = list.Count;
    while (n > 1)
    {
      n--;
      var k = _ssRand.Range(0, n + 1);
      var value = list[k];
      list[k] = list[n];
      list[n] = value;
    }
  }
  private IEnumerator DisableAutoBattleCheck()
  {
    // Checks once per frame while auto battle is on; clearing AutoBattle below ends the loop on
    // its next check.
    while (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle)
    {
      yield return null;
      // Taps are counted only when no stacked or non-stacked panel is showing.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnDoubleTap
          && Input.GetMouseButtonDown(0)
          && StackablePanelStacks.Stacks[0] == null
          && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel == null)
      {
        // A second tap within 1.5 seconds of the recorded one disables auto battle; a tap outside
        // that window becomes the new reference time.
        if (Time.realtimeSinceStartup - _timeOfLastTap < 1.5f)
        {
          // Turn off auto battles
          SolvaraMonoSingleton<CoreGameAIController>.Instance.CancelPVEAiming();
          SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle = false;
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
          SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("AUTO BATTLE",
                                     "Auto Battle has been disabled.",
                                     "Ok");
        }
        else
          _timeOfLastTap = Time.realtimeSinceStartup;
      }
      // Disable if health is too low
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnLowTeamHp
          && (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP
              / (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP)
          < SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.DisableOnTeamPercentHp)
      {
        // Turn off auto battles
        SolvaraMonoSingleton<CoreGameAIController>.Instance.CancelPVEAiming();
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AutoBattle = false;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("AUTO BATTLE",
                                   "Auto Battle has been disabled.",
                                   "Ok");
      }
      // Once the stage end panel shows, the watcher kills its own job and clears the handle.
      if (SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)
      {
        _autoDisableCheckJob.Kill();
        _autoDisableCheckJob = null;
      }
    }
    _autoDisableCheckJob = null;
  }
}
