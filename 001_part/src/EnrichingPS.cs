/*
 * Supplies only a fixed description and overrides no Init, so it hooks no battle event itself.
 */
using UnityEngine;

public class EnrichingPS : PassiveSkillBase
{
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Grants a large amount of Experience when used as fusion material.";
	}
}
