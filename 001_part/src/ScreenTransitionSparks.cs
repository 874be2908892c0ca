/*
 * A transition tip that holds an array of unit sprite renderers. It looks up the portrait for the
 * first of four listed unit numbers.
 */
using UnityEngine;

public class ScreenTransitionSparks : SceneTransitionTipsBase 
{
	public SpriteRenderer[] UnitSprites;
	
	public override void Initialise ()
	{
		int[] unitsToDisplay = new int[4]{146, 149, 152, 158};
		tk2dSpriteCollectionData iconCollection = null;
		
		Sprite spriteToDisplay = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(unitsToDisplay[0]);
		
		for(int i = 0; i < unitsToDisplay.Length; i++)
		{
			if (iconCollection != null)
			{
				UnitSprites[i].sprite = spriteToDisplay;
			}
		}
	}
}
