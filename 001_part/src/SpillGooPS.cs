/*
 * Spawns this skill's goo puddles around its unit after the field's opening tween, then slows and
 * damages enemies that walk into them. Init queues LayGooEnumerator on the fixed-update
 * controller. The enumerator reads the skill level to pick an offset pattern, places one GooEntity
 * per offset, and hooks that puddle's trigger events. All puddles share one _objsInGoo list, so a
 * unit is handled once on entry and forgotten on exit from any puddle. The slow is stored as one
 * status named after this skill and is refreshed rather than added again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Prefix: PS => Passive Skill
public class SpillGooPS : PassiveSkillBase
{
    /// <summary>
    /// Half the gap between puddles. Each pattern step past the first adds twice this value, 100
    /// units at 50.
    /// </summary>
    private static float _gooSpacingRadius = 50f;
    /// <summary>
    /// One row per skill level, 12 rows in all. Levels 1–4 drop one puddle up, right, down or left.
    /// Levels 5–8 drop two in a line and 9–12 drop three. Entries are grid steps that are turned
    /// into field offsets below.
    /// </summary>
    private static Vector2[][] _gooDropPattern = new Vector2[][]
    {
        new Vector2[] { new Vector2( 0f, 1f) },
        new Vector2[] { new Vector2( 1f, 0f) },
        new Vector2[] { new Vector2( 0f,-1f) },
        new Vector2[] { new Vector2(-1f, 0f) },

        new Vector2[] { new Vector2( 0f, 1f), new Vector2( 0f, 2f) },
        new Vector2[] { new Vector2( 1f, 0f), new Vector2( 2f, 0f) },
        new Vector2[] { new Vector2( 0f,-1f), new Vector2( 0f,-2f) },
        new Vector2[] { new Vector2(-1f, 0f), new Vector2(-2f, 0f) },

        new Vector2[] { new Vector2( 0f, 1f), new Vector2( 0f, 2f), new Vector2( 0f, 3f) },
        new Vector2[] { new Vector2( 1f, 0f), new Vector2( 2f, 0f), new Vector2( 3f, 0f) },
        new Vector2[] { new Vector2( 0f,-1f), new Vector2( 0f,-2f), new Vector2( 0f,-3f) },
        new Vector2[] { new Vector2(-1f, 0f), new Vector2(-2f, 0f), new Vector2(-3f, 0f) },
    };
    
    public float PercentOfAtk;
    public GooEntity GooPrefab;
    public AudioClip GetHitSfx;
    public float PercentOfSlow;

    /// <summary>
    /// Holds enemies already hit and not yet exited. It is shared by every puddle from this skill,
    /// so overlapping puddles hit a unit only once. The 6 is only the starting capacity.
    /// </summary>
    private List<UnitEntity> _objsInGoo = new List<UnitEntity>(6);

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Drops puddle(s) of goo onto the field that slows enemies' speed by " + (PercentOfSlow * 100.0f).ToString("0.##") + "% " +
            "and deal " + (PercentOfAtk * 100.0f).ToString("0.##") + "% of ATK as damage when tread over. Slow effects by Goo do not stack.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // When a saved game is loading, the entry delay is skipped so the puddles appear at once.
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(LayGooEnumerator(CoreGameManager.IsLoadingSavedGame));
    }

    private IEnumerator LayGooEnumerator(bool skipDelay)
    {
        if (!skipDelay)
        {
            float timer = 0f;
            // Waits half of GameField.BgTweenDuration in fixed steps so the goo appears after the
            // background tween.
            while (timer <= GameField.BgTweenDuration * 0.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
        }

        // The clamp writes the level back into _skillLvl, keeping it in 1..12 so the index below
        // stays in range.
        _skillLvl = Mathf.Clamp(_skillLvl, 1, _gooDropPattern.Length);
        Vector2[] gooPattern = _gooDropPattern[_skillLvl - 1];
        for (int i = 0; i < gooPattern.Length; ++i)
        {
            // For each axis, a step of ±1 is placed just outside the unit at Radius+50 (Radius+35
            // on y), and each further step adds 100. Example with Radius 60 and x=2: 1*50*2 +
            // 1*(60+50) = 210. A zero component gives 0, because Clamp01(0) and Max(0,-1) cancel
            // the term.
            Vector3 gooPos = new Vector3(
                Mathf.Sign(gooPattern[i].x) * Mathf.Max(0.0f, Mathf.Abs(gooPattern[i].x) - 1.0f) * _gooSpacingRadius * 2.0f +
                    Mathf.Sign(gooPattern[i].x) * Mathf.Clamp01(Mathf.Abs(gooPattern[i].x)) * (_unitEntity.Radius + _gooSpacingRadius),
                Mathf.Sign(gooPattern[i].y) * Mathf.Max(0.0f, Mathf.Abs(gooPattern[i].y) - 1.0f) * _gooSpacingRadius * 2.0f +
                    Mathf.Sign(gooPattern[i].y) * Mathf.Clamp01(Mathf.Abs(gooPattern[i].y)) * (_unitEntity.Radius + _gooSpacingRadius - 15.0f),
                0.0f);

            // to offset to closest unitSprite
            if (gooPos.x != 0.0f)
            {
                // Side puddles drop by a quarter of the radius, 15 for a radius of 60. Vertical
                // ones drop a fixed 10.
                gooPos.y -= _unitEntity.Radius / 4.0f;
            }
            else
            {
                gooPos.y -= 10.0f;
            }

            Vector3 finalPos = _unitEntity.transform.position;
            GooEntity goo = Instantiate(GooPrefab, finalPos + gooPos, Quaternion.identity) as GooEntity;
            goo.transform.parent = _unitEntity.transform.parent;
            // Init runs while the puddle is still under the unit's parent. It is moved under the
            // unit itself further down.
            goo.Init(_unitEntity);
            goo.TriggerEnterAction +=
                (Collider col) =>
                {
                    UnitEntity affectedUnit = CoreGameManager.Instance.GetColliderEntityUnit(col);
                    // The handler returns if the owning unit has been destroyed, if the collider
                    // has no unit, or if the unit is a teammate.
                    if (!_unitEntity || affectedUnit == null || affectedUnit.TeamIndex == _unitEntity.TeamIndex)
                    {
                        return;
                    }

                    if (_objsInGoo.Contains(affectedUnit))
                    {
                        return;
                    }

                    _objsInGoo.Add(affectedUnit);

                    // The unit stays in _objsInGoo even when no damage is dealt here, so it is not
                    // hit on re-entry until it exits.
                    if (CoreGameManager.Instance.CurActiveTeamIdx <= 0)
                    {
                        return;
                    }

                    DamageObject dmgObj = _unitEntity.CreateDamageObj(affectedUnit, affectedUnit.transform.position, PercentOfAtk, DamageType.PS);
                    _unitEntity.DealDamageToTargetInDmgObj(dmgObj);
                    tk2dUIAudioManager.Instance.Play(GetHitSfx);

                    if (PercentOfSlow > 0.0f)
                    {
                        // The lookup uses this skill's name, so repeat hits reset the existing
                        // slow and its 5-turn timer instead of stacking a second one.
                        SpeedBoostStatus statusObj = affectedUnit.StatusControl.Find<SpeedBoostStatus>(name, null) as SpeedBoostStatus;
                        if (statusObj != null)
                        {
                            statusObj.ResetValue(-PercentOfSlow);
                            statusObj.Remaining = 5;
                        }
                        else
                        {
                            statusObj = new SpeedBoostStatus();
                            statusObj.Name = name;
                            statusObj.AddedSPDMult = -PercentOfSlow;
                            statusObj.Duration = 5;
                            statusObj.Remaining = 5;
                            affectedUnit.StatusControl.Add(statusObj, _unitEntity);
                        }

                        if (CoreGameManager.Instance.CurActivePlayerUnit == affectedUnit)
                        {
                            // Only the unit currently being moved has its speed cut at once, for
                            // example to 0.7 at a 30% slow.
                            affectedUnit.SetVelocityMultBasedOnCur(1.0f - PercentOfSlow, true);
                        }

                        UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "GOO", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
                    }
                };

            goo.TriggerExitAction +=
                (Collider col) =>
                {
                    UnitEntity affectedUnit = CoreGameManager.Instance.GetColliderEntityUnit(col);
                    _objsInGoo.Remove(affectedUnit);
                };

            Vector3 gooLocalPos = goo.Sprite.transform.localPosition;
            // Each extra vertical step moves the sprite 0.1 on z from the ground-deposit layer.
            // For example, y=-3 gives -0.2 and y=+3 gives +0.2.
            gooLocalPos.z = LayerGuide.GROUND_DEPOSITS_Z_POS + Mathf.Sign(gooPattern[i].y) * Mathf.Max(0.0f, Mathf.Abs(gooPattern[i].y) - 1.0f) * 0.1f;
            goo.Sprite.transform.localPosition = gooLocalPos;
            // After this the puddle is parented to the unit, so it moves with the unit.
            goo.transform.parent = _unitEntity.transform;
            
            // The tween start keeps the sprite's own z, so only x and y animate.
            finalPos.z = goo.Sprite.transform.position.z;
            Go.from(goo.Sprite.transform, 0.3f, new TweenConfig().scale(0.5f).setEaseType(EaseType.QuintOut));
            // The puddle grows from half scale and slides out from the unit's position over 0.3
            // seconds.
            Go.from(goo.Sprite.transform, 0.3f, new TweenConfig().position(finalPos, false).setEaseType(EaseType.CubicOut));
        }
    }
}
