using TMPro;
using UnityEngine;

/// <summary>
/// One team as a row of unit icons with its title and cost; used by the team, pre-battle, co-op
/// and ranked player views.
/// </summary>
public class TeamPanelScrollItem : SolvaraMonoBehaviour
{
	public TextMeshPro TeamTitleTextMesh;
	public TextMeshPro CostTextMesh;
	public TeamPanelUnitIcon[] UnitIcons;

	/// <summary>
	/// Shows the first count icons and hides the rest, e.g. 4 for a team without an ally slot.
	/// </summary>
	public void SetDisplayUnitCount(int count)
	{
		for (int i = 0; i < UnitIcons.Length; i++)
		{
			UnitIcons[i].gameObject.SetActive(i < count);
		}
	}

	/// <summary>
	/// Shows one of the player's own teams with its title and its cost against the cost limit.
	/// </summary>
	public void SetDisplayTeam(int teamIdx)
	{
		TeamTitleTextMesh.text = "Team " + (teamIdx + 1);
		UserUnitData[] team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(teamIdx);
		SetDisplayTeam(team);

		int cost = 0;
		for (int i = 0; i < team.Length; i++)
		{
			if (team[i] != null)
				cost += SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(team[i].UnitNum).Cost;
		}
		CostTextMesh.text = "Cost " + cost + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamMaxCost();
	}

	/// <summary>
	/// Fills the icons in order; missing or null units leave a blank slot.
	/// </summary>
	public void SetDisplayTeam(UserUnitData[] units)
	{
		for (int i = 0; i < UnitIcons.Length; i++)
		{
			UserUnitData unit = units != null && i < units.Length ? units[i] : null;
			UnitIcons[i].AssociatedUserUnit = unit;
			if (unit == null)
			{
				UnitIcons[i].IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1), "blank");
				UnitIcons[i].LevelTextMesh.text = string.Empty;
			}
			else
			{
				UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unit.UnitNum);
				UnitIcons[i].IconSprite.SetSprite(SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.UnitNum), unit.UnitNum.ToString());
				UnitIcons[i].LevelTextMesh.text = "Lv " + unit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
			}
		}
	}
}
