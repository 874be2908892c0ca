/*
 * Summons one or two copies of the current wave's non-boss creeps when the caster's team has fewer
 * than MaxCreepPerWave units. Init builds that candidate list and subscribes HandleUnitDeath to
 * the removal of every teammate, including creeps instantiated later. Each removed unit's position
 * is then queued as a preferred spawn spot. Activate starts a coroutine that picks positions,
 * rejects those overlapping a creep, and instantiates the whole batch in one call. IsActive is the
 * flag that coroutine sets and clears.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SummonMinionFS : FriendshipSkillBase 
{
	public int MaxCreepPerWave = 10;
    
	private bool _isActive;
    private UnityRandom _random;

    private List<Vector3> _spawnablePositions = new List<Vector3>();
    private List<CreepUnitData> _summonableMinions = new List<CreepUnitData>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Summons minions to its aid.";
	}

	public override bool IsActive
	{
		get
		{
			return _isActive;
		}
	}

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        // The wave is read once at Init. The candidates exclude bosses and the entry at the
        // caster's own UnitIdx.
        for(int v = 0; v < CoreGameManager.Setup.StageData.CreepWaves[CoreGameManager.Instance.WaveNumber].Creeps.Length; v++)
        {
            if(!CoreGameManager.Setup.StageData.CreepWaves[CoreGameManager.Instance.WaveNumber].Creeps[v].IsBoss && v != _unitEntity.UnitIdx)
            {
                _summonableMinions.Add(CoreGameManager.Setup.StageData.CreepWaves[CoreGameManager.Instance.WaveNumber].Creeps[v]);
            }
        }

        UnitEntity[] creeps = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < creeps.Length; i++)
        {
            if(creeps[i] == null)
            {
                continue;
            }
            creeps[i].OnRemoveFromGame += HandleUnitDeath;
        }

        // Creeps added mid-game are hooked too, so their removal positions are also recorded.
        CoreGameManager.Instance.InstantiateCreepWhileGameInProgress += delegate(CreepUnit[] creepUnits) {

            for(int c = 0; c < creepUnits.Length; c++)
            {
                if(creepUnits[c] == null)
                {
                    continue;
                }
                creepUnits[c].OnRemoveFromGame += HandleUnitDeath; 
            }
        };
    }

    public override void Activate()
    {
        base.Activate();

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateFixedUpdate());
    }
   
    private IEnumerator ActivateFixedUpdate()
	{
		_isActive = true;
		
        // Counts live team units. The minion flag is set by the first non-boss found, and later
        // units are not checked.
        int activeCreepsInWave = 0;
        bool isThereExistingMinion = false;
        UnitEntity[] teamUnits = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < teamUnits.Length; i++)
        {
            if (teamUnits[i] != null)
            {
                activeCreepsInWave++;

                if (!isThereExistingMinion)
                {
                    CreepUnit tmp = teamUnits[i] as CreepUnit;

                    if (!tmp.IsBoss)
                    {
                        isThereExistingMinion = true;
                    }
                }
            }
        }

        // For example, with a limit of 10, 9 live units allow a summon and 10 do not. Either way,
        // the coroutine still yields one step below.
        if (activeCreepsInWave < MaxCreepPerWave)
        {
            if (_summonableMinions.Count == 0)
            {
                _isActive = false;
                yield break;
            }

            // Summons two creeps when only bosses remain, otherwise one.
            CreepUnitData[] creepData = new CreepUnitData[isThereExistingMinion ? 1 : 2];

            for (int i = 0; i < creepData.Length; i++)
            {
                // Range is taken as exclusive at the top so the index stays in bounds; an empty
                // list is handled above.
                CreepUnitData summonable = _summonableMinions[_random.Range(0, _summonableMinions.Count)];
                
                // A fresh data object takes the candidate's stats, with empty capture data.
                creepData[i] = new CreepUnitData();
                creepData[i].UnitNum = summonable.UnitNum;
                creepData[i].SpriteRadius = summonable.SpriteRadius;
                creepData[i].ColliderType = summonable.ColliderType;
                creepData[i].Radius = summonable.Radius;
                creepData[i].HalfHeight = summonable.HalfHeight;
                creepData[i].Lvl = summonable.Lvl;
                creepData[i].Atk = summonable.Atk;
                creepData[i].HP = summonable.HP;
                creepData[i].Rec = summonable.Rec;
                creepData[i].FS = summonable.FS;
                creepData[i].Passives = summonable.Passives;
                creepData[i].CaptureData = new CreepUnitCaptureData[0];

                Vector3 pos;
                // Queued death positions are used oldest first. They are local positions, which is
                // why the overlap test adds the game field's position.
                if (_spawnablePositions.Count > 0)
                {
                    pos = new Vector3(_spawnablePositions[0].x, _spawnablePositions[0].y, LayerGuide.CREEP_UNITS_Z_POS);
                    _spawnablePositions.RemoveAt(0);
                }
                else
                {
                    // With no death position queued, a random spot is drawn within x 155–900 and y
                    // 250–1200.
                    pos = new Vector3(_random.Range(155, 900), _random.Range(250, 1200), LayerGuide.CREEP_UNITS_Z_POS);
                }

                bool foundIntersection;
                int count = 0;
                // Each retry tests a new random spot; the summon is abandoned if all stay
                // blocked.
                do
                {
                    count++;
                    // The first try uses the chosen position, and each later try draws a random
                    // one, for at most 20 tries.
                    if (count > 1)
                    {
                        pos = new Vector3(_random.Range(155, 900), _random.Range(250, 1200), LayerGuide.CREEP_UNITS_Z_POS);
                    }
                    foundIntersection = false;
                    // The probe radius depends on the collider type: HalfHeight × 1.25 for a box,
                    // otherwise Radius × 2.25 (a radius of 40 gives 90).
                    Collider[] overlapped = Physics.OverlapSphere(pos + GameField.Instance.transform.position, creepData[i].ColliderType == ColliderTypeEnum.Box
                                                ? creepData[i].HalfHeight * 1.25f
                                                : creepData[i].Radius * 2.25f);

                    for (int j = 0; j < overlapped.Length; j++)
                    {
                        CreepUnit c = CoreGameManager.Instance.GetColliderCreepUnit(overlapped[j]);
                        if (c)
                        {
                            foundIntersection = true;
                            break;
                        }
                    }

                }
                while (foundIntersection && count < 20);
                // Giving up discards the whole batch, including an entry already prepared. Any
                // queued position already removed is not put back.
                if (foundIntersection)
                {
                    _isActive = false;
                    yield break;
                }

                // Coordinates are truncated to whole numbers.
                creepData[i].X = (int)pos.x;
                creepData[i].Y = (int)pos.y;

            }
            UIToastController.Instance.CreateTextToast((Vector2)_unitEntity.transform.position, "SUMMON MINION", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
            CoreGameManager.Instance.InstantiateCreepUnits(creepData, true, true, null, null);
        }

		// The single yield keeps IsActive true for at least one step, even when nothing was
		// summoned.
		yield return null;

		_isActive = false;
	}

    private void HandleUnitDeath(UnitEntity unit)
    {
        // Records the spot, then unsubscribes, so each unit adds at most one position.
        _spawnablePositions.Add(unit.transform.localPosition);
        unit.OnRemoveFromGame -= HandleUnitDeath;
    }
}
