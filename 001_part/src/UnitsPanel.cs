/*
 * Runs the units menu panel. Every time it animates in, it highlights the Units button in the
 * bottom bar and shows the fusion event marker only inside the user's event window. On the first
 * AnimateIn only, it localises the button label sprites and wires each button. Most buttons set a
 * mode on the shared UnitsInventoryPanel and then animate that panel in.
 */
using UnityEngine;

public class UnitsPanel : NonStackablePanel<UnitsPanel> {
    public tk2dUIItem	TeamSetupBtn;
    public tk2dUIItem	LevelUpBtn;
    public tk2dUIItem	EvolveBtn;
    public tk2dUIItem	SellBtn;
    public tk2dUIItem	ShardBtn;
    public tk2dUIItem	ViewInventoryBtn;

    [SerializeField]
    private tk2dSprite[] _panelBtnTexts;

    private bool _isInitialised = false;

    /// <summary>
    /// Shown only while server time is strictly after the user's fusion event start stamp and at or
    /// before the end stamp. For example, with start 100 and end 200, it is hidden at 100 and shown
    /// at 150 and at 200.
    /// </summary>
    [SerializeField]
    private GameObject FusionEventGO;

    //————————————————————————————————————————————————————————————————————————————————————

    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(offset);

        // The guard makes the sprite renaming and handler wiring happen once. Without it, each
        // AnimateIn would append another language suffix and add another copy of every handler, so
        // one click would run several times.
        if (!_isInitialised) {
            _isInitialised = true;

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
                // For a non-English language value L, a label sprite named S is swapped for the
                // sprite named S_L, so each localised sprite must exist under that name.
                for (int i = 0; i < _panelBtnTexts.Length; ++i) {
                    _panelBtnTexts[i].SetSprite(_panelBtnTexts[i].CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage);
                }
            }

            BackBtn.OnClick        += () => { SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn(); };
            TeamSetupBtn.OnClick   += () => { SolvaraMonoSingletonPanel<TeamPanel>.Instance.AnimateIn();};
            LevelUpBtn.OnClick     += () => {
                // Mode must be set before AnimateIn, so the inventory panel opens in the matching
                // selection mode; the other inventory buttons follow the same order.
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainFusionUnit;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };
            EvolveBtn.OnClick      += () => {
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainEvolveUnit;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };
            SellBtn.OnClick        += () => {
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SellUnits;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };
            ViewInventoryBtn.OnClick += () => {
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.ViewUnits;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };
            ShardBtn.OnClick += () => {
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.ViewShards;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
            };
        }

        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Units);

        // Set Fusion Event
        FusionEventGO.SetActive(SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > SolvaraMonoSingleton<PersistentDataController>.Instance.User.FusionEventStartTimestamp && SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp <= SolvaraMonoSingleton<PersistentDataController>.Instance.User.FusionEventEndTimestamp);
    }
}
