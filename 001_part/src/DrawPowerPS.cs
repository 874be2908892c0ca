/*
 * On every turn change, sets a one-turn ATK status on the owner, scaled by how many units on its
 * team share its race. Init subscribes to the game manager's turn event. For creep owners, removal
 * from the game unsubscribes both that event and the removal handler.
 */
using UnityEngine;

public class DrawPowerPS : PassiveSkillBase
{
    public float BaseBonus = 5;
    public float GainPerLvl = 1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Draws power from friendly Dewdrops at the start of each turn, gaining " + (BaseBonus + GainPerLvl * (skillLvl - 1)).ToString(DornerelConstants.STRING_FORMAT_POSITIVE_PERCENTAGE) + " of its ATK per Dewdrop on the field (including itself).";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Only creeps get the removal hook, so for other owners this turn subscription is never
        // removed here.
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChange;
        var creep = unitEntity as CreepUnit;
        if(creep != null)
        {
            creep.OnRemoveFromGame += HandleOnDeath;
        }
    }

    void HandleOnDeath(UnitEntity unit)
    {
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChange;
        unit.OnRemoveFromGame -= HandleOnDeath;
    }

	void HandleOnTurnChange()
	{
		UnitEntity[] teammates = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
		// Example: with BaseBonus 5 and gain 1 at level 2 each match adds 6, so three same-race
		// teammates (the owner included) give a totalPercent of 18.
		float increasedAmt = BaseBonus + GainPerLvl * (_skillLvl - 1);
		string userRace = _unitEntity.AssignedUnitData.Race;
		float totalPercent = 0;
		for (int i = 0; i < teammates.Length; i++)
		{
			if (teammates[i] == null)
				continue;

			if (teammates[i].AssignedUnitData.Race.Equals(userRace))
			{
				totalPercent += increasedAmt;
			}
		}
		// Duration 1 under the same name, so refreshing on every turn change keeps the bonus in
		// line with the current count.
		ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, this.name, totalPercent, 1);
	}
}
