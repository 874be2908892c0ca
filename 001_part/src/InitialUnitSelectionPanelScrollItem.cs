/*
 * Fills a scrollable details view for one unit and stacks its panes from top to bottom. UpdateUI
 * sets the name, portrait and stats, and sizes the stats pane to its lore text. It then places
 * each skill pane that has content below the last one and gives the running total to the scroll
 * area as its content length.
 */
using TMPro;
using UnityEngine;

public class InitialUnitSelectionPanelScrollItem : SolvaraMonoBehaviour {
    [SerializeField]
    private TextMeshPro _nameTextMesh;
    [SerializeField]
    private SpriteRenderer _babyFormSprite;
    [SerializeField]
    private UnitStatsPane _statsPane;
    [SerializeField]
    private UnitDescriptionPanelSkillNStatusScrollItem _ssSkillPane;
    [SerializeField]
    private UnitDescriptionPanelSkillNStatusScrollItem _fsSkillPane;
    [SerializeField]
    private UnitDescriptionPanelSkillNStatusScrollItem _psSkillPane;
    [SerializeField]
    private tk2dUIScrollableArea _scrollableArea;

    public void UpdateUI(int unitNum, int evolvedUnitNum) {
        UnitData unit = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);

        _nameTextMesh.text = unit.Name;
        _babyFormSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(unitNum);
        _statsPane.UpdateUI(unit, AttributeTypeEnum.Balance, 1, 0, 0, 0, 0, 0);
        Vector3 newPos = _statsPane.transform.localPosition;
        Vector2 paneSize = _statsPane.BackgroundSlicedSprite.dimensions;
        // The stats pane is 180 tall plus the lore text height, and 20 units of gap follow it.
        paneSize.y = 180 + Utility.CalculateTextHeight(_statsPane.LoreTextMesh, _statsPane.LoreTextMesh.text);
        _statsPane.BackgroundSlicedSprite.dimensions = paneSize;
        float currentGap = _statsPane.BackgroundSlicedSprite.dimensions.y + 20;

        // Each shown pane goes at y equal to minus the height used so far, which then grows by the
        // pane's height plus 10. With a lore height of 100 the first skill pane sits at -300, and
        // a 150-tall pane moves the next one to -460. Hidden panes take no space.
        if (unit.SS.Length > 1) {
            _ssSkillPane.gameObject.SetActive(true);
            _ssSkillPane.UpdateUI(SkillType.ss, unit.SS, 1, false);
            newPos.y = -currentGap;
            _ssSkillPane.transform.localPosition = newPos;
            currentGap += _ssSkillPane.Background.dimensions.y + 10;
        } else {
            _ssSkillPane.gameObject.SetActive(false);
        }

        if (unit.FS.Length > 1) {
            _fsSkillPane.gameObject.SetActive(true);
            _fsSkillPane.UpdateUI(SkillType.fs, unit.FS, 1, false);
            newPos.y = -currentGap;
            _fsSkillPane.transform.localPosition = newPos;
            currentGap += _fsSkillPane.Background.dimensions.y + 10;
        } else {
            _fsSkillPane.gameObject.SetActive(false);
        }

        if (unit.Passives.Length > 0) {
            _psSkillPane.gameObject.SetActive(true);
            // Only the first passive is shown.
            _psSkillPane.UpdateUI(SkillType.ps, unit.Passives[0], 1, false); // Assume 1 ps
            newPos.y = -currentGap;
            _psSkillPane.transform.localPosition = newPos;
            currentGap += _psSkillPane.Background.dimensions.y + 10;
        } else {
            _psSkillPane.gameObject.SetActive(false);
        }

        _scrollableArea.ContentLength = currentGap;
    }
}
