/*
 * A transition tip that features one unit drawn at random from a fixed list of 20 unit numbers.
 * When that unit's portrait exists, it shows the portrait and the unit's name and plays the
 * particle effect.
 */
using TMPro;
using UnityEngine;

public class ScreenTransitionMonsterFeatureWithTipText: SceneTransitionTipsBase 
{
	public TextMeshPro TitleText;
	public SpriteRenderer UnitSprite;
	public ParticleSystem ParticalSystem;
	
	public override void Initialise ()
	{
		int[] monsterUnitsToDisplay = new int[20]{24, 28, 32, 36, 40, 43, 46, 49, 52, 55, 118, 121, 124, 127, 130, 133, 136, 139, 142, 145};
		int monsterUnit = monsterUnitsToDisplay[Random.Range(0, monsterUnitsToDisplay.Length)];
		
		Sprite spriteToDisplay = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(monsterUnit);
		// When no portrait is found, the title, sprite and particles are all left as they are in
		// the prefab.
		if (spriteToDisplay != null)
		{
			TitleText.text = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(monsterUnit).Name;
			UnitSprite.sprite = spriteToDisplay;
			ParticalSystem.Play();
		}
	}
}
