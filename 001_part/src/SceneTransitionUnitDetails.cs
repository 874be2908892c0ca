/*
 * A transition tip that picks a random unit from the player's active team. It shows the unit's
 * portrait and name, plus one randomly chosen skill with its level and description.
 */
using TMPro;
using UnityEngine;

public class SceneTransitionUnitDetails : SceneTransitionTipsBase 
{
	public TextMeshPro Title;
	public SpriteRenderer MainUnitSprite;

	public TextMeshPro SkillTypeTextmesh;
	public TextMeshPro SkillLvlTextmesh;
	public TextMeshPro SkillTitleTextmesh;
	public TextMeshPro SkillDescriptionTextmesh;
	
	public override void Initialise ()
	{
		UserUnitData[] user = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex);
		// Starts at a random index and walks the team cyclically to the first filled slot. With 5
		// slots and a start of 3, it checks 3, 4, 0, 1, 2.
		int rDisp = UnityEngine.Random.Range(0, user.Length);
		UserUnitData usrUnitData = null;
		for(int i = 0; i < user.Length; i++)
		{
			if(user[(i+rDisp)%user.Length] == null)
				continue;

			usrUnitData = user[(i+rDisp)%user.Length];
			break;
		}

		// An empty team or one with only null slots hides the whole tip.
		if (usrUnitData == null)
		{
			gameObject.SetActive(false);
			return;
		}
		
		int iconUnitNumber = usrUnitData.UnitNum;
		Sprite spriteToDisplay = null;
		spriteToDisplay = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(iconUnitNumber);
		// When no portrait is found, the sprite already on the renderer stays in place.
		if (spriteToDisplay != null)
		{
			MainUnitSprite.sprite = spriteToDisplay;
		}

		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(iconUnitNumber);
		Title.text = unitData.Name;

		// The upper bound is exclusive, so this chooses active (0), support (1) or passive (2).
		int rDisplay = UnityEngine.Random.Range(0, 3);
		SetDisplay(rDisplay, usrUnitData, unitData);
	}

	void SetDisplay(int displayType, UserUnitData unitToDisplay, UnitData unitData)
	{
		if(displayType == 0)
		{
			SkillTypeTextmesh.text = "ACTIVE SKILL";
			SkillLvlTextmesh.text = unitToDisplay.SSLvl.ToString();
			SkillBase skillBase = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ss, unitData.SS) as SkillBase;
			SkillTitleTextmesh.text = unitData.SS;
			SkillDescriptionTextmesh.text = skillBase.GetDescription(unitToDisplay.SSLvl);
		}
		else if(displayType == 1)
		{
			SkillTypeTextmesh.text = "SUPPORT SKILL";
			SkillLvlTextmesh.text = unitToDisplay.FSLvl.ToString();
			SkillBase skillBase = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, unitData.FS) as SkillBase;
			SkillTitleTextmesh.text = unitData.FS;
			SkillDescriptionTextmesh.text = skillBase.GetDescription(unitToDisplay.FSLvl);
		}
		else
		{
			// try to display passives
			if(unitData.Passives == null || unitData.Passives.Length <= 0 || string.IsNullOrEmpty(unitData.Passives[0]))
			{
				// Units without a usable first passive re-roll to active or support. Those
				// branches never recurse, so this recursion stops after one step.
				displayType = UnityEngine.Random.Range(0,2);
				SetDisplay(displayType,  unitToDisplay,  unitData);
				return;
			}

			// Randomly select out of the passives available
			int rPassive = UnityEngine.Random.Range(0,unitData.Passives.Length);
			
			SkillTypeTextmesh.text = "PASSIVE SKILL";
			// Only passive indices 0 to 2 map to PS1Lvl to PS3Lvl. Any higher index keeps level 1.
			int unitPassiveLvl = 1;
			if(rPassive == 0)
				unitPassiveLvl = unitToDisplay.PS1Lvl;
			else if(rPassive == 1)
				unitPassiveLvl = unitToDisplay.PS2Lvl;
			else if(rPassive == 2)
				unitPassiveLvl = unitToDisplay.PS3Lvl;
			
			SkillLvlTextmesh.text = unitPassiveLvl.ToString();
			SkillBase skillBase = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, unitData.Passives[rPassive]) as SkillBase;
			SkillTitleTextmesh.text = unitData.Passives[rPassive];
			SkillDescriptionTextmesh.text = skillBase.GetDescription(unitPassiveLvl);

		}
	}
}
