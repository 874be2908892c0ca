/*
 * A stackable panel showing another player's team. Callers set UnitsToDisplay and NameToDisplay
 * before calling AnimateIn. AnimateIn fills four portrait slots and hands the name and units to
 * the team detail widget.
 */
using UnityEngine;

public class ArenaRankedUserDetailPanel : StackablePanel<ArenaRankedUserDetailPanel>
{
	#region From Editor
	
	[SerializeField]
	private TeamPanelUnitDisplay[] _displayedUnits;
	[SerializeField]
	private TeamPanelScrollItem _teamDetail;
	
	#endregion

	#region Public Properties
	
	public UserUnitData[] UnitsToDisplay { get; set; }
	
	public string NameToDisplay { get; set; }
	
	#endregion
	
	#region Local Variables
	
	private bool _isInitialised;
	
	#endregion
	
	override public void AnimateIn(float offset = 0.0f)
	{
		base.AnimateIn(offset);
		
		if (!_isInitialised)
		{
			_isInitialised = true;
			
			_backBtn.OnClick += () =>
			{
				AnimateOut(false);
			};
		}
		
		// The count is fixed at 4, so both UnitsToDisplay and _displayedUnits need at least four
		// entries. A slot is hidden when its unit is null or has no portrait.
		for (var i = 0; i < 4; i++)
		{
			if (UnitsToDisplay[i] != null)
			{
				var unitPortrait = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitsToDisplay[i].UnitNum);
				
				if (unitPortrait != null)
				{
					_displayedUnits[i].gameObject.SetActive(true);
					
					_displayedUnits[i].Sprite.sprite = unitPortrait;
			
					var unitPortraitTx = _displayedUnits[i].SpriteTransform.localScale.x;
					var unitPortraitSpriteWidth = _displayedUnits[i].Sprite.sprite.bounds.size.x;

					var displayedUnitPortraitShadowScale = _displayedUnits[i].Shadow.scale;
					// The shadow's x scale is the portrait width divided by the shadow's
					// boundsData[1].x, times 1.2, times the portrait's x scale. For example, width
					// 2, bounds 1 and scale 1 give 2.4.
					displayedUnitPortraitShadowScale.x = unitPortraitSpriteWidth/_displayedUnits[i].Shadow.CurrentSprite.boundsData[1].x*1.2f*unitPortraitTx;
					_displayedUnits[i].Shadow.scale = displayedUnitPortraitShadowScale;
				}
				else
				{
					_displayedUnits[i].gameObject.SetActive(false);
				}
			}
			else
			{
				_displayedUnits[i].gameObject.SetActive(false);
			}
		}
		
		_teamDetail.TeamTitleTextMesh.doNotTranslate = true;
		_teamDetail.TeamTitleTextMesh.text = NameToDisplay;
		_teamDetail.SetDisplayTeam(UnitsToDisplay);
	}
}
