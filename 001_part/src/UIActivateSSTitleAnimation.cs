using TMPro;
using UnityEngine;

/// <summary>
/// The special-skill banner: the caster's portrait and the skill's name on its element's colour.
/// </summary>
public class UIActivateSSTitleAnimation : BaseTitleAnimation
{
	[SerializeField]
	private SpriteRenderer _portraitSprite;
	[SerializeField]
	private TextMeshPro _skillTitleTextMesh;
	[SerializeField]
	private tk2dSprite _backgroundSprite;

	public int UnitId { get; set; }
	public string SkillTitle { get; set; }
	public ElementEnum Element { get; set; }

	protected override void PrepareTitle()
	{
		_portraitSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitId);
		_skillTitleTextMesh.text = SkillTitle;
		_backgroundSprite.color = SolvaraColor.GetElementColor2(Element);
	}
}
