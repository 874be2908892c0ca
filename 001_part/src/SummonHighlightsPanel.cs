/*
 * Shows a scrollable list of summon shop highlights. AnimateIn first makes sure UnitDataService
 * holds the highlight list, fetching it when null, and opens only after the fetch callback reports
 * success. AnimateInWhenReady wires the buttons and the scroll area once, then sets the list
 * length to the highlight count. The scroll area calls HandleOnUpdateScrollItem to fill each
 * pooled row. A row's more-info button opens the unit description panel for that unit, and the
 * back button opens the summon panel.
 */
using UnityEngine;

public class SummonHighlightsPanel : NonStackablePanel<SummonHighlightsPanel>
{
    [SerializeField]
    private tk2dUIQuickScrollableArea _quickScroll;

    private bool _isInitialised;

    public override void AnimateIn(float offset = 0f)
    {
        if (SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights == null)
        {
            SolvaraMonoSingleton<UnitDataService>.Instance.GetSummonShopHighlights((obj) =>
            {
                // A false result leaves the panel closed.
                if (obj)
                    AnimateInWhenReady(offset);
            });
        }
        else
        {
            AnimateInWhenReady(offset);
        }        
    }

    public override void AnimateOut(bool setInactiveAfterAnimateOut)
    {
        // Stops the shiny particles on every pooled row, hidden ones included, before the base
        // animate-out.
        for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
        {
            var scrollItem = _quickScroll.ScrollListItemInstances[i] as SummonHighlightsPanelScrollItem;
            scrollItem.ShinyParticles.Stop();
        }
        base.AnimateOut(setInactiveAfterAnimateOut);
    }

    private void AnimateInWhenReady(float offset)
    {
        base.AnimateIn(offset);

        // One-time setup, so later openings reuse the same handlers and pooled rows instead of
        // adding more.
        if (!_isInitialised)
        {
            _isInitialised = true;
            _backBtn.OnClick += HandleBackBtnOnClick;

            _quickScroll.OnUpdateScrollItem += HandleOnUpdateScrollItem;
            _quickScroll.Initialise();

            for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
            {
                var scrollItem = _quickScroll.ScrollListItemInstances[i] as SummonHighlightsPanelScrollItem;
                // scrollItem is declared inside the loop, so each closure captures its own row and
                // reads that row's AssociatedUnitData at click time, not when wired.
                scrollItem.MoreInfoBtn.OnClick += () => { HandleMoreInfoBtnClicked(scrollItem); };
            }

            // Due to our weird aspect ratios, sometimes we need to add a few more pixels to the view area height
            // https://forum.unity3d.com/threads/scrollrect-shows-partial-item-at-top-after-content-has-been-resized.311248/#post-3294045
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                _quickScroll.ScrollableArea.VisibleAreaLength += 255;
            }
        }

        _quickScroll.RefreshContent(true);
        // The length is set from the current highlight count on every opening, not only the first.
        _quickScroll.SetContentLength(SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights.Count);

    }


    private void HandleBackBtnOnClick()
    {
        SolvaraMonoSingletonPanel<SummonPanel>.Instance.AnimateIn();
    }


    private void HandleMoreInfoBtnClicked(SummonHighlightsPanelScrollItem scrollItem)
    {
        // Builds a UserUnitData that is not taken from the user's units, with Exp at int.MaxValue
        // and each skill exp field at 4, and shows it in virtual-unit mode; the back button then
        // returns here.
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData()
        {
            UnitNum = scrollItem.AssociatedUnitData.Id,
            Exp = int.MaxValue,
            FSExp = 4,
            SSExp = 4,
            PS1Exp = 4,
            PS2Exp = 4,
            PS3Exp = 4
        };
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;
    }


    private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase)
    {
        // Rows at or past the highlight count are hidden, and so are highlights whose unit number
        // has no local unit data.
        if (rowIdx < SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights.Count)
        {
            scrollItemBase.gameObject.SetActive(true);
            var data = SolvaraMonoSingleton<UnitDataService>.Instance.PremiumGachaHighlights[rowIdx];
            var scrollItem = scrollItemBase as SummonHighlightsPanelScrollItem;

            var assetParam = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(data.UnitNum);
            if (assetParam == null)
            {
                scrollItem.gameObject.SetActive(false);
            }
            else
            {
                scrollItem.AssociatedUnitData = assetParam; 
                scrollItem.NameTextmesh.text = assetParam.Name;
                scrollItem.StatsPane.UpdateUI(assetParam, AttributeTypeEnum.Balance, assetParam.MaxLvl, 0, 0,0,0,0);

                var sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(data.UnitNum);
                if (sprite != null)
                {
                    scrollItem.UnitSprite.gameObject.SetActive(true);
                    scrollItem.UnitSprite.sprite = sprite;

                    scrollItem.UnitSpriteShadow.gameObject.SetActive(true);
                    var scale = scrollItem.UnitSpriteShadow.scale;
                    scale.x = scrollItem.UnitSprite.sprite.bounds.size.x / scrollItem.UnitSprite.sprite.bounds.size.x * 1.1f;
                    scrollItem.UnitSpriteShadow.scale = scale;
                }
                else
                {
                    scrollItem.UnitSprite.gameObject.SetActive(false);
                    scrollItem.UnitSpriteShadow.gameObject.SetActive(false);
                }

                for (int i = 0; i < scrollItem.RarityStarsGO.Length; i++)
                {
                    // Turns on the first Rarity stars, so rarity 3 with five star objects lights
                    // indices 0 to 2.
                    scrollItem.RarityStarsGO[i].SetActive(i < assetParam.Rarity);
                }

                // Only rarity 5 and up get shiny particles; other rows have them stopped and
                // hidden, since rows are reused.
                if (assetParam.Rarity > 4)
                {
                    scrollItem.ShinyParticles.gameObject.SetActive(true);
                    scrollItem.ShinyParticles.Play();
                }
                else
                {
                    scrollItem.ShinyParticles.gameObject.SetActive(false);
                    scrollItem.ShinyParticles.Stop();
                }

                scrollItem.IncreasedRatesBanner.gameObject.SetActive(data.IncreasedRates);
            }
        }
        else
        {
            scrollItemBase.gameObject.SetActive(false);
        }
        
    }

}
