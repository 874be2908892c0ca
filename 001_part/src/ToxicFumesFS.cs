/*
 * Plays one pooled fumes effect. Halfway through its Duration, it poisons every enemy listed at
 * activation for TurnDuration turns, then waits out the second half before clearing IsActive.
 * Activate sets the flag itself and does not call base.Activate.
 */
using UnityEngine;
using System.Collections;

public class ToxicFumesFS : FriendshipSkillBase 
{
    public int TurnDuration;
    public ToxicFumesEffect ToxicFumesPrefab;

    private bool _isActive;
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Poisons all enemies for " + TurnDuration + " turns.";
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
        ObjectPoolManager.CreatePool(ToxicFumesPrefab.gameObject, 1, false);
    }

    public override void Activate()
    {
        _isActive = true;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

	private IEnumerator ActivateEnumerator()
	{
        // The enemy list is fetched once, before either wait.
        UnitEntity[] enemies = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
		GameObject go = ObjectPoolManager.InstantiateGO(ToxicFumesPrefab.gameObject);
		ToxicFumesEffect fumesEffect = go.GetComponent<ToxicFumesEffect>();
        fumesEffect.CasterUnit = _unitEntity;
        fumesEffect.Activate();

        float t = 0;
        // With a Duration of 2, the poison is applied after about 1 second of fixed steps.
        while (t < fumesEffect.Duration / 2)
        {
            t += Time.fixedDeltaTime;
            yield return null;
        }

        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemies[i] != null)
			{
				PoisonStatus status = enemies[i].StatusControl.Find<PoisonStatus>();

				// An enemy without poison gets a new status. An existing poison has its name,
				// duration and remaining turns reset to TurnDuration instead of stacking, and
				// keeps its original element.
				if (status == null)
				{
					status = new PoisonStatus();
					// Uses the skill object's own name as the status name.
					status.Name = name;
					status.Duration = TurnDuration;
					status.OriginatorElem = _unitEntity.AssignedUnitData.Elem;

					enemies[i].StatusControl.Add(status, _unitEntity);
				}
				else
				{
					status.Name = name;
					status.Duration = TurnDuration;
					status.Remaining = TurnDuration;
				}

                UIToastController.Instance.CreateTextToast((Vector2)enemies[i].transform.position, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.75f);
            }
        }

        t = 0;
        while (t < fumesEffect.Duration / 2)
        {
            t += Time.fixedDeltaTime;
            yield return null;
        }

        // The flag only clears after the second half-duration wait.
        _isActive = false;
        yield break;
	}
}
