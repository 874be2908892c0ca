/*
 * Scroll row holding a stats pane that EvolvePanel fills for one evolved form.
 */
using UnityEngine;

public class EvolvePanelScrollItem : SolvaraMonoBehaviour
{
	[SerializeField]
	private UnitStatsPane _evolvedUnitStats;

	public UnitStatsPane EvolvedUnitStats
	{
		get
		{
			return _evolvedUnitStats;
		}
	}
}
