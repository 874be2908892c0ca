/*
 * Heals every unit on the caster's team, caster included, and stays active while the healing-wave
 * animation plays. Init fills a pool of 10 healing-wave objects. Each activation takes one wave
 * per teammate, parents it to that teammate and restores health at once. It then waits
 * HealingWaveEntity.AnimationDuration before IsActive turns false.
 */
using System.Collections;
using UnityEngine;

public class MassHealingFS : FriendshipSkillBase
{
    public float BasePercentage;
    public float PercentGainPerLvl = 10;
    public HealingWaveEntity HealingWavePrefab;

    bool _isActive;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Heal each teammate for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override bool IsActive { get { return _isActive; } }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(HealingWavePrefab.gameObject, 10);
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {
        _isActive = true;

        //get from which team
        UnitEntity[] _teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < _teamUnits.Length; i++)
        {
            if (_teamUnits[i] != null)
            {
                GameObject go = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, _teamUnits[i].transform.position, Quaternion.identity);
                go.transform.parent = _teamUnits[i].transform;
                HealingWaveEntity healingWave = go.GetComponent<HealingWaveEntity>();
				// Uses this unit's TotRec, not the target's, so every teammate gets the same
				// amount.
				int hp = Utility.FloatToInt(_unitEntity.TotRec * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
                healingWave.Init(_teamUnits[i]);
                _teamUnits[i].RecoverHealth(_unitEntity, this, hp);
            }
        }

        float t = 0f;
        // Health is already restored above; this loop only holds IsActive true for the length of
        // the animation.
        while (t <= HealingWaveEntity.AnimationDuration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        _isActive = false;
    }
}
