/*
 * Makes enemies that this unit damages Exposed, a hit-counted DefenseBoostStatus that raises the
 * damage they take. Two handlers share the _immune list. Before a hit, a target whose Exposed
 * status from this unit has one hit left is added to the list. After the hit, a target with no
 * status that is not in the list gets a fresh one, while a listed target is removed from the list
 * instead.
 */
using System;
using System.Collections.Generic;

public class FieryGazePS : PassiveSkillBase
{
	public float PercentPerLvl;

	public float DamageReductionPercent = 0.5f;

	public int NumHits = 3;

	private List<UnitEntity> _immune = new List<UnitEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Concat(new object[]
		{
			"Enemies damaged by this unit become 'Exposed', taking ",
			(this.DamageReductionPercent + this.PercentPerLvl * (float)(skillLvl - 1)).ToString("#0.#%"),
			" increased damage for the next ",
			this.NumHits,
			(this.NumHits > 1) ? " hits." : " hit."
		});
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		this._unitEntity.BeforeDamageTarget += delegate(DamageObject obj)
		{
			if (obj.Target == null)
			{
				return;
			}
			DefenseBoostStatus defenseBoostStatus = obj.Target.StatusControl.Find<DefenseBoostStatus>("Exposed", this._unitEntity);
			// One hit left means this hit uses up the status. The target is marked so that the
			// after-hit handler doesn't reapply it during the same hit.
			if (defenseBoostStatus != null && defenseBoostStatus.NumOfHits == 1)
			{
				this._immune.Add(obj.Target);
			}
		};
		this._unitEntity.AfterDamageTarget += delegate(DamageObject dmgObj)
		{
			if (dmgObj.Target == null)
			{
				return;
			}
			DefenseBoostStatus defenseBoostStatus = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>("Exposed", this._unitEntity);
			if (defenseBoostStatus == null && !this._immune.Contains(dmgObj.Target))
			{
				defenseBoostStatus = new DefenseBoostStatus();
				defenseBoostStatus.Name = "Exposed";
				defenseBoostStatus.Duration = -1;
				// The multiplier is stored as a negative value. At a base of 0.5 and 0.1 per
				// level, level 3 gives -0.7.
				defenseBoostStatus.AddedDmgReductionMult = -(this.DamageReductionPercent + this.PercentPerLvl * (float)(this._skillLvl - 1));
				defenseBoostStatus.NumOfHits = this.NumHits;
				
				dmgObj.Target.StatusControl.Add(defenseBoostStatus, this._unitEntity);
			}
			else if (this._immune.Contains(dmgObj.Target))
			{
				// Clears the mark so the next hit on this target can apply Exposed again.
				this._immune.Remove(dmgObj.Target);
			}
		};
	}
}
