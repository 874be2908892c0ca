/*
 * Fills in and sizes one row of the unit description list. Every UpdateUI overload ends in the
 * five-string version, which writes the texts, forces a mesh update and sets the background height
 * from the description. The SkillType overload is the only one that can return false, which it
 * does when the skill fails to load.
 */
using UnityEngine;

public class UnitDescriptionPanelSkillNStatusScrollItem : SolvaraMonoBehaviour
{
	public tk2dSlicedSprite Background
	{
		get
		{
			return _background;
		}
	}

	[SerializeField]
	tk2dSlicedSprite _background;

	[SerializeField]
	TMPro.TextMeshPro _skillTypeTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _skillNameTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _durationOrSkillLevelTitleTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _durationOrSkillLevelTextMesh;

	[SerializeField]
	TMPro.TextMeshPro _descriptionTextMesh;

	public bool UpdateUI(SkillType skillType, string skillName, int lvl, bool isCreep = false)
	{
		SkillBase skill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(skillType, skillName) as SkillBase;
		if (!skill)
		{
			return false;
		}
		// Skill types other than ss, fs and ps get an empty label.
		string skillTypeStr = string.Empty;
		if (skillType == SkillType.ss)
		{
			skillTypeStr = "ACTIVE SKILL";
		}
		else if (skillType == SkillType.fs)
		{
			skillTypeStr = "SUPPORT SKILL";
		}
		else if (skillType == SkillType.ps)
		{
			skillTypeStr = "PASSIVE SKILL";
		}
		return UpdateUI(skillTypeStr, skill, lvl, isCreep);
	}

	public bool UpdateUI(string skillType, SkillBase skill, int lvl, bool isCreep = false)
	{
		if(skill)
		{
			SpecialSkillBase specialSkill = skill as SpecialSkillBase;
			string description;
			// Special skills append their cooldown, such as " (CD: 3)", except for creeps.
			if (specialSkill && !isCreep)
			{
				description = skill.GetDescription(lvl, isCreep) + " (CD: " + specialSkill.Cooldown + ")";
			}
			else
			{
				description = skill.GetDescription(lvl, isCreep);
			}
			return UpdateUI(skillType, skill.name, description, "Lv", lvl.ToString());
		}
		else
		{
			// A null skill still fills the row, with an empty name and description, and returns
			// true.
			return UpdateUI(skillType, string.Empty, string.Empty, "LV", lvl.ToString());
		}
	}

	public bool UpdateUI(string skillType, SkillBase skill, int lvl, int cooldown, bool isCreep = false)
	{
		if(skill)
		{
			return UpdateUI(skillType, skill.name, skill.GetDescription(lvl, isCreep), "TURN", cooldown.ToString());
		}
		else
		{
			return UpdateUI(skillType, string.Empty, string.Empty, "TURN", cooldown.ToString());
		}
	}

	public bool UpdateUI(StatusData status)
	{
		string remaining = string.Empty;
		// A negative remaining count is shown as "INF".
		if(status.Remaining >= 0)
		{
			remaining = status.Remaining.ToString();
		}
		else
		{
			remaining = "INF";
		}
		// The title is the buff type in upper case, over a second line reading STATUS.
		return UpdateUI(status.BuffType.ToString().ToUpper() + "\nSTATUS", status.Name, status.Description, "TURN", remaining);
	}

	public bool UpdateUI(string skillTypeName, string skillName, string description, string levelTitle, string levelValue)
	{
		_skillTypeTextMesh.text = skillTypeName;
		_skillNameTextMesh.text = skillName;
		_durationOrSkillLevelTitleTextMesh.text = levelTitle;
		_durationOrSkillLevelTextMesh.text = levelValue;
		_descriptionTextMesh.text = description;
		// Regenerates the mesh now so the bounds read next reflect the new text.
		_descriptionTextMesh.ForceMeshUpdate();
		Vector2 dims = _background.dimensions;
		// Background height is 85 plus the description height: a 60-tall description gives 145.
		dims.y = 85f + _descriptionTextMesh.bounds.size.y;
		_background.dimensions = dims;
		return true;
	}
}
