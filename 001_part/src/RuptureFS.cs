/*
 * Applies a bleed status to every opposing unit in one pass. Activate sets the active flag and
 * schedules an enumerator that finishes in its first step. For each non-null enemy, that step
 * spawns a pooled bleed effect above the unit, shows a toast, and either adds a new BleedStatus or
 * resets the existing one. It then clears the flag.
 */
using UnityEngine;
using System.Collections;

public class RuptureFS : FriendshipSkillBase
{
    public int TurnDuration;
    public BleedEffect BleedPrefab;

    bool _isActive;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Inflict the 'Bleed' status on all enemies for " + TurnDuration + " turns.";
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
        ObjectPoolManager.CreatePool(BleedPrefab.gameObject, 10);
    }

    public override void Activate()
    {
        _isActive = true;
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {
        UnitEntity[] _targetUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        for (int i = 0; i < _targetUnits.Length; i++)
        {
            if (_targetUnits[i] != null)
            {
                GameObject go = ObjectPoolManager.InstantiateGO(BleedPrefab.gameObject);
                BleedEffect be = go.GetComponent<BleedEffect>();
                be.transform.parent = _targetUnits[i].transform;
                // The effect sits Radius + 10 above the unit's origin, for example 50 for Radius
                // 40, at z 0.1.
                be.transform.localPosition = new Vector3(0, _targetUnits[i].AssignedUnitData.Radius + 10, 0.1f);

                be.Activate();
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_targetUnits[i].transform.position, "BLEED", SolvaraColor.Red,SolvaraColor.Red, 0.75f);
                //Deal with status
                BleedStatus bleedStatus = _targetUnits[i].StatusControl.Find<BleedStatus>();
                if (bleedStatus == null)
                {
                    bleedStatus = new BleedStatus();
                    bleedStatus.Name = name;
                    bleedStatus.Duration = TurnDuration;
                    // New statuses record this caster as their source; the reset branch below does
                    // not touch the source.
                    _targetUnits[i].StatusControl.Add(bleedStatus, _unitEntity);
                }
                else
                {
                    bleedStatus.Name = name;
                    bleedStatus.Duration = TurnDuration;
                    bleedStatus.Remaining = TurnDuration;
                }
            }
        }

        // No yield comes before this, so the flag clears in the same step the enumerator starts.
        _isActive = false;
        yield break;
    }
}
