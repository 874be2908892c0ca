using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Keeps the game's unit data (PersistentDataController.Units) in step with the server. At start the
/// server's data version is asked for, and the whole list is pulled only when the local copy is
/// older, then saved with its version.
/// </summary>
public class UnitDataService : SolvaraMonoSingleton<UnitDataService>
{
    #region Class-specific Constants

    static readonly string GET_DATA_VERSION_URL = "/dataVersion.php";
    static readonly string GET_UNIT_DATA_URL = "/dataUnits.php";
    static readonly string GET_SUMMON_HIGHLIGHTS_URL = "/dataSummonHighlights.php";

    #endregion

    #region Private Fields

    bool _isUnitDataPulled;
    bool _isInitialised;

    /// <summary>
    /// Index of the unit list by unit number. It is rebuilt whenever PersistentDataController.Units
    /// is a different array from the one indexed.
    /// </summary>
    Dictionary<int, UnitData> _unitDataByNum = new Dictionary<int, UnitData>();
    UnitData[] _indexedUnits;

    List<SummonHighlightsData> _premiumGachaHighlights;

    #endregion

    #region Public Properties

    /// <summary>
    /// True once the version check, and the pull when one was needed, are done.
    /// </summary>
    public bool IsUnitDataPulled { get { return _isUnitDataPulled; } }

    /// <summary>
    /// True once the unit data is pulled and indexed, so GetLocalGameUnitData answers from it.
    /// </summary>
    public bool IsInitialised { get { return _isInitialised; } }

    /// <summary>
    /// Featured units of the premium summon. Null until GetSummonShopHighlights succeeds.
    /// </summary>
    public List<SummonHighlightsData> PremiumGachaHighlights { get { return _premiumGachaHighlights; } }

    #endregion

    #region Monobehavior

    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// The local version and unit list are read from disk data, so nothing is asked before it is
    /// loaded.
    /// </summary>
    IEnumerator Start()
    {
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
            yield return null;

        PullDataVersion();
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// The game's data of a unit number, or null when the local unit list has no such unit.
    /// </summary>
    public UnitData GetLocalGameUnitData(int unitNum)
    {
        UnitData[] units = SolvaraMonoSingleton<PersistentDataController>.Instance.Units;
        if (units != _indexedUnits)
        {
            _unitDataByNum.Clear();
            if (units != null)
            {
                for (int i = 0; i < units.Length; ++i)
                    _unitDataByNum[units[i].Id] = units[i];
            }
            _indexedUnits = units;
        }

        UnitData unitData;
        _unitDataByNum.TryGetValue(unitNum, out unitData);
        return unitData;
    }

    /// <summary>
    /// Fetches the featured units of the premium summon. onComplete gets false on a server error,
    /// and PremiumGachaHighlights then stays as it was.
    /// </summary>
    public void GetSummonShopHighlights(Action<bool> onComplete)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(1);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr + GET_SUMMON_HIGHLIGHTS_URL;

        WWWUtility.DialogIfUnsucessfulJob(web, webForm, true, true,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                if (onComplete != null) onComplete(false);
                return true;
            }

            string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
            if (Debug.isDebugBuild) Debug.Log("dataSummonHighlights.php: " + returnData);

            _premiumGachaHighlights = JsonConvert.DeserializeObject<List<SummonHighlightsData>>(returnData);

            if (onComplete != null) onComplete(true);

            return true;
        });
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Asks for the server's data versions. An older local version, or no local units at all, leads
    /// to a full pull; otherwise the local list is kept as it is.
    /// </summary>
    void PullDataVersion()
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(1);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr + GET_DATA_VERSION_URL;

        // Start-up can't go on without unit data, so server errors are tried again as well.
        WWWUtility.RepeatIfUnsucessfulJob(web, webForm,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            MonitoredDataFilesVersion serverVersions = JsonConvert.DeserializeObject<MonitoredDataFilesVersion>(SolvaraAES.Instance.Decrypt(www.text, IV));
            if (Debug.isDebugBuild) Debug.Log("dataVersion.php: unit data " + serverVersions.UnitData);

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length == 0 ||
                SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.UnitData < serverVersions.UnitData)
            {
                PullUnitData(serverVersions.UnitData);
            }
            else
            {
                CompleteInitialisation();
            }

            return true;
        });
    }

    /// <summary>
    /// Replaces the whole local unit list and stores the version it belongs to.
    /// </summary>
    void PullUnitData(int version)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(1);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr + GET_UNIT_DATA_URL;

        WWWUtility.RepeatIfUnsucessfulJob(web, webForm,
        delegate(WWW www)
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            string returnData = SolvaraAES.Instance.Decrypt(www.text, IV);
            if (Debug.isDebugBuild) Debug.Log("dataUnits.php: " + returnData);

            SolvaraMonoSingleton<PersistentDataController>.Instance.Units = JsonConvert.DeserializeObject<UnitData[]>(returnData);
            SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.UnitData = version;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

            CompleteInitialisation();

            return true;
        });
    }

    void CompleteInitialisation()
    {
        _isUnitDataPulled = true;

        // Building the index here keeps the first lookups of the panels from paying for it.
        GetLocalGameUnitData(0);

        _isInitialised = true;
    }

    #endregion
}
