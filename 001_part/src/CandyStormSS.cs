/*
 * Fires NumberOfWaves waves of NumberOfShots twister projectiles from the caster, aiming each wave
 * at a randomly chosen enemy. The coroutine blocks input, spaces the waves by DelayBetweenWaves
 * counted in fixed steps, and records each twister in _activeEntities. It then waits until every
 * recorded twister is inactive, after which it deactivates, clears that list and re-enables input.
 * Init pools enough twisters for one whole cast.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CandyStormSS : SpecialSkillBase {
  public float Radius = 40f;
  public int NumberOfWaves = 8;
  public int NumberOfShots = 8;
  public float DelayBetweenWaves = 0.05f;
  public float PercentageOfUnitAttack;
  public float PercentGainPerLvl;
  public TwisterProjectileEntity TwisterPrefab;

  private UnityRandom _rand;
  /// <summary>
  /// Holds the twisters of the current cast. They are polled for activeSelf to detect the end of
  /// the skill and cleared afterwards.
  /// </summary>
  private List<TwisterProjectileEntity> _activeEntities = new List<TwisterProjectileEntity>(10);

  public override string GetDescription(int skillLvl, bool creepVersion = false) {
    return "Conjures " + NumberOfWaves + ((NumberOfWaves > 1) ? " waves" : " wave") + " of " + NumberOfShots + " candy cane twisters that move in random directions and damage all enemies in its path, each dealing " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage.";
  } // end GetDescription()

  public override void Init(UnitEntity unitEntity, int skillLvl) {
    base.Init(unitEntity, skillLvl);
    _rand = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    // NumberOfShots times NumberOfWaves instances are pooled up front, which is 64 with the
    // defaults.
    ObjectPoolManager.CreatePool(TwisterPrefab.gameObject, NumberOfShots * NumberOfWaves, false);
  } // end Init()

  public override void Activate() {
    base.Activate();
    CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
  } // end Activate()

  IEnumerator ActivateEnumerator() {
    CoreGameInputController.Instance.EnableUserInput = false;

    // spawn the waves of twisters
    for (int i = 0; i < NumberOfWaves; i++) {
      if (i > 0) {
        float t = 0f;
        while (t <= DelayBetweenWaves) {
          yield return null;
          t += Time.fixedDeltaTime;
        }
      }
      // Stops spawning if the caster is gone between waves.
      if (_unitEntity == null) {
        break;
      }

      // find a target
      UnitEntity target = null;
      UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
      // The target is the first non-null enemy slot, scanning from a random start index and
      // wrapping around. With no enemy the angle stays 0 and the wave is fired from straight up.
      int randomIdx = _rand.Range(0, enemyUnits.Length);
      for (int j = 0; j < enemyUnits.Length; j++) {
        int unitIdx = (j + randomIdx) % enemyUnits.Length;
        if (target == null && enemyUnits[unitIdx] != null) {
          target = enemyUnits[unitIdx];
          break;
        }
      }

      // calculate the right angle
      float angle = 0f;
      if (target != null) {
        Vector2 targetDir = (Vector2)(target.transform.position - _unitEntity.transform.position);
        // Vector2.Angle is unsigned (0 to 180), and a positive rotation about +z turns up toward
        // -x. So a target on the right gets a negative angle: one straight to the right gives -90.
        angle = Vector2.Angle(targetDir, Vector2.up);
        if (targetDir.x > 0f) {
          angle *= -1f;
        }
      }

      for (int j = 0; j < NumberOfShots; j++) {
        // instatiate the twisters
        GameObject twisterGO = ObjectPoolManager.InstantiateGO(TwisterPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        TwisterProjectileEntity twister = twisterGO.GetComponent<TwisterProjectileEntity>();
        twister.NumOfHits = 1;

        float radius = Radius;
        WanJiaQiu wanjiaQiu = _unitEntity as WanJiaQiu;
        if (wanjiaQiu) {
          // The spawn radius adds the caster's size: the WanJiaQiu's Radius, or for a creep the
          // square root of Radius squared plus HalfHeight squared, so 3 and 4 add 5.
          radius += wanjiaQiu.Radius;
        } else {
          CreepUnit creepUnit = _unitEntity as CreepUnit;
          radius += Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
        }

        // Shots are spread evenly from the aimed angle; 8 shots are 45 degrees apart, and the
        // first one heads at the target.
        Vector2 shotDir = (Quaternion.AngleAxis(angle + 360f / NumberOfShots * j, Vector3.forward)) * Vector3.up;

        twister.Init(_unitEntity, 1000f, shotDir, radius / 108f, -1f,
            DamageType.SS, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)),"particleCandyCane",true);

        _activeEntities.Add(twister);
      }
    }

    bool anyStrikesActive = true;
    // Polls once per step until no recorded twister is active; the list is cleared only after
    // that.
    while (anyStrikesActive) {
      anyStrikesActive = false;
      for (int i = 0; i < _activeEntities.Count; i++) {
        if (_activeEntities[i].gameObject.activeSelf) {
          anyStrikesActive = true;
          break;
        }
      }
      yield return null;
    }

    Deactivate();

    _activeEntities.Clear();

    CoreGameInputController.Instance.EnableUserInput = true;
  } // end ActivateEnumerator()

} // end CandyStormSS
