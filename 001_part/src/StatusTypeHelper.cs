/// <summary>
/// Puts a damage-over-time status on a target by type, the way ModifierTypeHelper does for stat
/// boosts: an existing status from the same skill and caster is refreshed instead of stacked.
/// </summary>
public static class StatusTypeHelper
{
	public static void SetStatusOnTarget(UnitEntity target, StatusTypeEnum type, UnitEntity originator, string name, int TurnDuration)
	{
		if (type == StatusTypeEnum.Poison)
		{
			var status = target.StatusControl.Find<PoisonStatus>(name, originator);
			if (status == null)
			{
				status = new PoisonStatus();
				status.Name = name;
				status.Duration = TurnDuration;
				status.OriginatorElem = originator.AssignedUnitData.Elem;
				target.StatusControl.Add(status, originator);
			}
			else
			{
				status.Duration = TurnDuration;
				status.Remaining = TurnDuration;
			}
		}
		else if (type == StatusTypeEnum.Bleed)
		{
			var status = target.StatusControl.Find<BleedStatus>(name, originator);
			if (status == null)
			{
				status = new BleedStatus();
				status.Name = name;
				status.Duration = TurnDuration;
				status.OriginatorElem = originator.AssignedUnitData.Elem;
				target.StatusControl.Add(status, originator);
			}
			else
			{
				status.Duration = TurnDuration;
				status.Remaining = TurnDuration;
			}
		}
	}
}
