/*
 * Holds the player's settings, tutorial and first-run flags, battle-tower automation toggles and
 * purchase bookkeeping as one serializable object. UserData.SortUnits writes and reads
 * InventoryFilter through the PersistentDataController singleton.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Purchasing;
using MelveLor;

[System.Serializable]
public class UserPreference {
    public bool WentThroughDemoGame;
    public bool WentThroughTeamEquipTutorial;
    public bool WentThroughArenaTutorial;
    public bool MeasuredFirstLaunch;
    public bool MeasuredRegistration;
    public InventoryFilterEnum InventoryFilter;
    public bool CutscenesAlwaysOn;
    public int LastVisitedWorld; // used to store the map world state last visit on map screen
    public int LastIAPPackagePromptTimestamp;
    public int NewsPanelLastViewTimestamp;
    public int MissionPanelLastViewTimestamp;
    public bool FirstLoad;
    public bool FirstDynamicAssetsLoad;
    public bool FirstUnitSelection;
    public bool FirstUsernameSelection;
    public int LockPurchaseExpiry;
    /// <summary>
    /// The package id and IV are kept in ObscuredInt and ObscuredString fields from the anti-cheat
    /// library. The public properties convert implicitly to and from plain int and string.
    /// </summary>
    private ObscuredInt _lastPackageId;
    public int LastPackageId { get { return _lastPackageId; } set { _lastPackageId = value; } }
    private ObscuredString _lastPackageIV;
    public string LastPackageIV { get { return _lastPackageIV; } set { _lastPackageIV = value; } }
    public int AskForReviewHibernateTimestamp;
    /// <summary>
    /// Stays null unless a purchase is recorded as unclaimed, so readers must null-check it.
    /// </summary>
    public Product UnclaimedPurchase = null;
    public Session FenroRiaSession = null;
	#region Battle Towser
	public bool AutoBattle;
	public bool AutoActivateSS;
	public bool AutoSell1Star;
	public bool AutoSell2Star;
	public bool AutoReplay;
	#endregion
    public bool BGMOn = true;
    public bool SoundOn = true;
    public bool NotificationOn = true;
    public int LastVisitedNodeIdx = 1;
    public AdvMapNodeType LastVisitedNodeType = AdvMapNodeType.WorldPortal;
    public int LastChatChannel = -1;
    public string DeviceToken = "-1";
    public bool DisableOnDoubleTap = true;
    public bool DisableOnLowTeamHp = true;
    public float DisableOnTeamPercentHp = 0.8f;
}
