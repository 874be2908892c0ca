/*
 * Fills the post-battle earnings panel each time it is shown. It writes the coin, experience and
 * gem totals from CoreGameManager.Earnings, with coins formatted with thousands separators. It
 * also shows one disc sprite for each captured unit, picked by that unit's rarity. The OK handler,
 * which opens CoreGameMenuPanel, is attached only on the first show.
 */
using UnityEngine;
using TMPro;


public class EarningsPanel : NonStackablePanel<EarningsPanel>
{
	[SerializeField]
	private TextMeshPro _coinsTextmesh;
	[SerializeField]
	private TextMeshPro _expTextmesh;
	[SerializeField]
	private TextMeshPro _gemsTextmesh;
	[SerializeField]
	private tk2dUIItem _okBtn;
	[SerializeField]
	private tk2dSprite[] _diskSprites;

	private bool _isInitialised;
	public override void AnimateIn (float offset = 0f)
	{
		base.AnimateIn (offset);
		if (!_isInitialised)
		{
			_isInitialised = true;
			_okBtn.OnClick += delegate {
				CoreGameMenuPanel.Instance.AnimateIn(0f);
			};
		}
		
		
		_coinsTextmesh.text = CoreGameManager.Earnings.CoinsEarned.ToString("n0");
		_expTextmesh.text = CoreGameManager.Earnings.PlayerExpEarned.ToString();
		_gemsTextmesh.text = CoreGameManager.Earnings.GemsEarned.ToString();
		for (int a = 0; a < _diskSprites.Length; a++)
		{
			// Discs past the captured count are hidden. With 5 discs and 2 captures, only discs 0
			// and 1 show.
			if (a < CoreGameManager.Earnings.CapturedUnits.Count)
			{
				var userUnitData = CoreGameManager.Earnings.CapturedUnits[a];
				_diskSprites[a].gameObject.SetActive(true);
				var unitData = UnitDataService.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
				
				_diskSprites[a].SetSprite("discSmall"+ GameGlobals.UnitRarityToDiskSpriteNumber(unitData.Rarity));
			}
			else
			{
				_diskSprites[a].gameObject.SetActive(false);
			}
		}
	}
	
}
