/*
 * Holds references for one stage scroll row: creep unit objects, their sprites and HP bars, and
 * chest transforms, buttons and sprites.
 */
using UnityEngine;

public class BattleTowerMainTabStageScrollItem : SolvaraMonoBehaviour {
	public GameObject[] 		CreepUnitsGO;
	public Transform[] 			UnitSpritesTransform;
	public SpriteRenderer[] 	UnitSprites; 
	public SolvaraProgressBar[] 	HpBars;
	public Transform[] 			ChestsTransform;
	public tk2dUIItem[] 		ChestsBtn;
	public tk2dSprite[] 		ChestsSprites;
}
