/*
 * Shows the player's lifetime statistics and build details in a scrollable panel. Each time
 * AnimateIn opens the panel, UpdateValues rereads the persistent records and rewrites two text
 * meshes, one for labels and one for values. It then resizes the scroll content to fit the new
 * text. The back button and the tall-screen enlargement of the visible area are set up only on the
 * first open, guarded by _isInitialised.
 */
using UnityEngine;
using System.Text;

public class PlayerInfoPanel : NonStackablePanel<PlayerInfoPanel> 
{
    [SerializeField]
    private tk2dUIScrollableArea       _scroller;
    [SerializeField]
    private TMPro.TextMeshPro          _descriptionTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro          _valuesTextMesh;
    

    /// <summary>
    /// Set on the first AnimateIn so handlers are added once; without it every reopening would add
    /// another back-button handler and grow the visible area again.
    /// </summary>
    private bool _isInitialised;

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;

            // Back reopens the settings panel rather than simply closing this one.
            _backBtn.OnClick += () => SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();

            // Height over width above 1.75 marks a tall screen: a screen 1920 high and 1080 wide
            // gives about 1.78, so 200 units are added to the visible length, while a 4:3 screen
            // at 1.33 keeps the default.
            if ((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75f)
                _scroller.VisibleAreaLength += 200f;
        }

        // Runs on every open, not only the first, so the figures reflect the records as they stand
        // now.
        UpdateValues();
    }

    /// <summary>
    /// Builds labels in sbd and values in sbv as parallel lines. The first pair has no leading
    /// newline and every later pair starts with one. The nth label lines up with the nth value only
    /// while both builders get the same number of lines in the same order.
    /// </summary>
    private void UpdateValues()
    {
        StringBuilder sbd = new StringBuilder();
        StringBuilder sbv = new StringBuilder();

        sbd.Append("Days Logged In");
        sbv.Append(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UniqueDaysLoggedIn);

        sbd.Append("\nConsecutive Logins");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LargestConsecLoginStreak);

        sbd.Append("\nTotal coins earned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained);

        sbd.Append("\nTotal coins used");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsUsed);

        sbd.Append("\nCoins earned from selling units");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromSellingUnits);

        sbd.Append("\nCoins earned from stages");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromStages);

        sbd.Append("\nTotal orbs earned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained);

        sbd.Append("\nTotal orbs used");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsUsed);

        sbd.Append("\nGems earned from stages");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages);

        sbd.Append("\nTotal Units Aquired");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned);

        sbd.Append("\nFire Units Summoned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsSummoned);

        sbd.Append("\nFire Units Captured");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsCaptured);

        sbd.Append("\nWater Units Summoned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsSummoned);

        sbd.Append("\nWater Units Captured");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsCaptured);

        sbd.Append("\nGrass Units Summoned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsSummoned);

        sbd.Append("\nGrass Units Captured");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsCaptured);

        sbd.Append("\nLight Units Summoned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsSummoned);

        sbd.Append("\nLight Units Captured");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsCaptured);

        sbd.Append("\nDark Units Summoned");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsSummoned);

        sbd.Append("\nDark Units Captured");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsCaptured);

        sbd.Append("\nTotal Fusions");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUpFusions);

        sbd.Append("\nUnits used in Fusion");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForLeveling);

        sbd.Append("\nTotal Evolutions");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EvolveFusions);

        sbd.Append("\nUnits used in Evolution");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForEvolution);

        // From here on the counts come from the ClientUpdated record group instead of
        // ServerUpdated.
        sbd.Append("\nTotal Units defeated");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.TotalUnitsDefeated);

        sbd.Append("\nActive Skill Activations");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.ActiveSkillActivations);

        sbd.Append("\nMost damage in one turn");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostDamage);

        sbd.Append("\nMost hits in one turn");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneTurnMostHits);

        sbd.Append("\nMost Support Skills in one stage");
        sbv.Append("\n" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostFriendsActivated);

        sbd.Append("\nFacebook Link");
        // A null id, or one shorter than 10 characters, is shown as Not linked; any longer id
        // shows Linked.
        sbv.Append("\n" + (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId.Length < 10 ? "Not linked" : "Linked"));

        sbd.Append("\nBuild Version");
        sbv.Append("\n" + GameGlobals.Build);

        sbd.Append("\nServer Version");
        sbv.Append("\n" + GameGlobals.PhotonBuildString);

        // This extra row appears only on staging connections; on other servers the lists end at
        // the server version.
        if (GameGlobals.ConnectionType == ServerTypeEnum.Staging)
        {
            sbd.Append("\nConnected to");
            sbv.Append("\nSTAGING");
        }

        _descriptionTextMesh.text = sbd.ToString();
        _valuesTextMesh.text = sbv.ToString();

        // Regenerates the value text mesh now so the measurement below sees the new lines rather
        // than the previous layout.
        _valuesTextMesh.ForceMeshUpdate();
        // Recomputed from the rendered content so the scroll range follows the number of rows,
        // including the optional staging row.
        _scroller.ContentLength = _scroller.MeasureContentLength();
    }
}
