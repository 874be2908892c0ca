/*
 * Shows a grid of icons for a multi-unit summon. SummonedUnits must be set before AnimateIn, which
 * fills one icon per unit, hides unused icons, and labels each unit NEW from the ownership record
 * call. AnimateOut clears the OK button's events, the icons' unit links and the array.
 */
using UnityEngine;

public class SummonMultiResultPanel : StackablePanel<SummonMultiResultPanel>
{
    public UnitSelectionGridUnitIcon[] UnitIcons;
    public tk2dUIItem OkBtn;

    public UserUnitData[] SummonedUnits { get; set; }

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

		// Removing the handler before adding it keeps a single handler across repeated openings.
		OkBtn.OnClick -= HandleOkBtnButtonPressedEvent;
		OkBtn.OnClick += HandleOkBtnButtonPressedEvent;

        for (int i = 0; i < UnitIcons.Length; i ++)
        {
            // Icons past the array's end, or with a null entry, are hidden and unlinked; with
            // three units, icons 0 to 2 are filled.
            if (i >= SummonedUnits.Length || SummonedUnits[i] == null)
            {
                UnitIcons[i].AssociatedPlayerUnitData = null;
                UnitIcons[i].gameObject.SetActive(false);
                continue;
            }
            else
            {
                UnitIcons[i].gameObject.SetActive(true);
                UnitIcons[i].AssociatedPlayerUnitData = SummonedUnits[i];
                tk2dSpriteCollectionData iconCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(SummonedUnits[i].UnitNum);
                // The sprite is looked up by the unit number, as a string, in that unit's icon
                // collection.
                UnitIcons[i].Icon.SetSprite(iconCollection, SummonedUnits[i].UnitNum.ToString());
                // This call updates the ownership record, and its return value decides whether the
                // NEW label is shown.
                bool isNew = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SummonedUnits[i].UnitNum);
                if (isNew)
                {
                    UnitIcons[i].LowerTextMesh.text = "NEW";
                } else
                {
                    UnitIcons[i].LowerTextMesh.text = string.Empty;
                }
            }
        }
    }

    public override void AnimateOut(bool setInactive = true)
    {
        base.AnimateOut(setInactive);

		OkBtn.DeleteOnClickEvents();

		for (int i = 0; i < UnitIcons.Length; i++)
        {
            UnitIcons[i].AssociatedPlayerUnitData = null;
        }
        SummonedUnits = null;
    }

	private void HandleOkBtnButtonPressedEvent()
	{
		AnimateOut(true);
	}
}
