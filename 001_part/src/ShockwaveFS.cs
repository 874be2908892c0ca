/*
 * Stuns every opposing unit after a short hop by the caster. Activate schedules an enumerator that
 * sets the active flag and tweens the sprite up and back while the shadow shrinks and regrows.
 * After 0.3 seconds it shakes the field and plays a pooled particle effect tinted by the caster's
 * element. It then adds or refreshes a StunStatus on each enemy and clears the flag.
 */
using UnityEngine;
using System.Collections;

public class ShockwaveFS : FriendshipSkillBase
{
    public int TurnDuration;
    public ParticleAnimationEffect ShockwaveEffect;

    bool _isActive;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Stuns all enemies for " + TurnDuration + (TurnDuration > 1 ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get
        {
            return (_isActive);
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(ShockwaveEffect.gameObject, 1);
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {
        // IsActive turns true only once the enumerator runs, not during Activate itself.
        _isActive = true;
        Transform unitSprite = _unitEntity.SpriteParentTransform;
        Transform unitShadow = _unitEntity.ShadowTransform;
        Vector3 origShadowScale = unitShadow.localScale;
        TweenFlow unitFlow = new TweenFlow();
		// The sprite rises 120 over 0.15 s and falls 120 over the next 0.15 s. The shadow scales
		// to 80% and back on the same timing, so the whole flow lasts 0.3 s.
		unitFlow.insert(0.0f, Go.to(unitSprite, 0.15f, new TweenConfig().position(new Vector3(0f, 120f, 0f), true).setEaseType(EaseType.QuadIn)));
        unitFlow.insert(0.15f, Go.to(unitSprite, 0.15f, new TweenConfig().position(new Vector3(0f, -120f, 0f), true).setEaseType(EaseType.QuadIn)));
        unitFlow.insert(0.0f, Go.to(unitShadow, 0.15f, new TweenConfig().scale(0.8f * origShadowScale, false).setEaseType(EaseType.QuadIn)));
        unitFlow.insert(0.15f, Go.to(unitShadow, 0.15f, new TweenConfig().scale(origShadowScale, false).setEaseType(EaseType.QuadIn)));
        unitFlow.play();

        float t = 0f;
        // Matches the 0.3-second flow, so the shake and stun come as the sprite lands.
        while (t <= 0.3f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);

        GameObject go = ObjectPoolManager.InstantiateGO(ShockwaveEffect.gameObject);
        ParticleAnimationEffect psEffect = go.GetComponent<ParticleAnimationEffect>();
        psEffect.transform.parent = _unitEntity.transform;
        psEffect.transform.localPosition = new Vector3(0, 0, -1);

        Color c = SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem);
        // The particle tint keeps the element colour at 40% alpha.
        c.a = 0.4f;
        psEffect.ParticleSys.startColor = c;

        psEffect.Activate();

        //Affecting all enemy units

        UnitEntity[] targetUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        for (int i = 0; i < targetUnits.Length; i++)
        {
            if (targetUnits[i] == null)
            {
                continue;
            }
            //Deal with stun status
            StunStatus stunStatus = targetUnits[i].StatusControl.Find<StunStatus>(name, _unitEntity);
            if (stunStatus == null)
            {
                stunStatus = new StunStatus();
                stunStatus.Name = name;
                stunStatus.Duration = TurnDuration;
                targetUnits[i].StatusControl.Add(stunStatus, _unitEntity);
            }
            else
            {
                stunStatus.Duration = TurnDuration;
                stunStatus.Remaining = TurnDuration;
            }
        }
        _isActive = false;
    }
}
