/*
 * Cures every living teammate of negative statuses and rewards each cure with random stat boosts.
 * Activate blocks input, attaches a healing-wave animation to each teammate and queues input
 * re-enabling for after the animation length. It then removes negative statuses straight away and
 * deactivates the skill, so the cures and boosts land before the animation finishes. For each
 * removed ailment it shows a toast and gives one ATK-or-DEF boost and one SPD-or-REC boost.
 */
using System.Collections.Generic;
using UnityEngine;

public class JoyfulHymnSS : SpecialSkillBase {

    public float BasePercentBoost;
    public int Duration;
    public float PercentGainPerLvl = 10;
    public HealingWaveEntity HealingWavePrefab;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        return "Teammates are cured of all negative status ailments. If an ailment is removed from a teammate, its ATK|DEF and SPD|REC are boosted by " + (BasePercentBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + Duration + " " + (Duration > 1 ? "turns" : "turn") + ".";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        // Pool of five waves, one for each teammate slot the animation may need at once.
        ObjectPoolManager.CreatePool(HealingWavePrefab.gameObject, 5);

        // Seeded from unit index plus setup seed; it drives only the boost choices, not the toast
        // jitter.
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate() {
        base.Activate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        var units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < units.Length; i++) {
            if (units[i] != null) { 
                var go = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, units[i].transform.position, Quaternion.identity);
                go.transform.parent = units[i].transform;
                var healingWaveEntity = go.GetComponent<HealingWaveEntity>();
                healingWaveEntity.Init(units[i]);
            }
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () => {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));

        for (int i = 0; i < units.Length; i++) {
            if (units[i] == null) continue;
            
            // Walks the status list backwards because Remove shrinks it; going forwards would skip
            // the entry after each removed status.
            for (int j = units[i].StatusControl.Statuses.Count - 1; j >= 0; j--) {
                // Entries with a null name are skipped as well as null entries.
                if (units[i].StatusControl.Statuses[j] == null || units[i].StatusControl.Statuses[j].Name == null) continue; //prevents null obj errors
                if (units[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Negative) {
                    var position = units[i].transform.position;
                    // Toasts are jittered by up to 60 units each way with UnityEngine.Random, so
                    // text for several cures on one unit does not overlap exactly.
                    position.x += Random.Range(-60f, 60f);
                    position.y += Random.Range(-60f, 60f);
                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(position, "-" + units[i].StatusControl.Statuses[j].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
                    units[i].StatusControl.Remove(units[i].StatusControl.Statuses[j]);

                    //random choice for Atk Boost
                    int choice = _random.Range(0, 2);
                    if (choice == 0) {
                        // Each removed ailment rolls its own boosts, so a unit cured of two
                        // ailments receives two pairs of boost calls under this skill's name.
                        ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.ATK, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                    } else {
                        ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.DEF, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                    }

                    //random choice for Spd Boost
                    choice = _random.Range(0, 2);
                    if (choice == 0) {
                        ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.SPD, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                    } else {
                        ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.REC, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                    }
                }
            }
        }

        Deactivate();
    }
}
