/*
 * Holds a material unit's sprite and flare sprite as public fields.
 */
using UnityEngine;

public class FusionAnimationMaterialUnitItem : SolvaraMonoBehaviour
{
	public SpriteRenderer UnitSprite;
	public tk2dSprite Flare;
}
