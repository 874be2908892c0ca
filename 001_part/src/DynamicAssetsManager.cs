/*
 * Loads game art and translation data, either from built-in Resources or from downloaded asset
 * bundles, and reports load progress. The Start coroutine, which Reset runs again, first waits for
 * persistent data and unit data. It then points AssetBundleManager at the platform's bundle
 * source, initialises it, waits until the language check passes and, in the RestOfWorld region,
 * downloads the portrait bundles before setting the completion flag. PullLanguagePack fetches an
 * encrypted language pack, and its callback starts the font coroutine; both set the flags that the
 * language check reads. The getters then choose Resources or a loaded bundle for each unit.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using Newtonsoft.Json;
using AssetBundles;

public class DynamicAssetsManager : SolvaraMonoSingleton<DynamicAssetsManager>
{
  #region Static variables
  /// <summary>
  /// Server-side file names sent as dataPHP in the language request, one for each language whose
  /// pack comes from the server.
  /// </summary>
  public static string ArabicPHPFilePath = "includeArabicTranslation.php";
  public static string ChineseSimplifiedPHPFilePath = "includeChineseSimplifiedTranslation.php";
  public static string ChineseTraditionalPHPFilePath = "includeChineseTraditionalTranslation.php";
  public static string VietPHPFilePath = "includeVietnameseTranslation.php";
  public static string ThaiPHPFilePath = "includeThaiTranslation.php";
  #endregion

  #region Public variables
  /// <summary>
  /// Font that GetFontData returns for digits and punctuation, whatever translation font is loaded.
  /// </summary>
  public TMP_FontAsset PassionOneFontData;
  #endregion

  #region Private variables
  /// <summary>
  /// Translation font: loaded from Resources for ChineseSimplified, otherwise from the language's
  /// bundle by the font coroutine; while it is null, GetFontData keeps each text's own font.
  /// </summary>
  TMP_FontAsset _translationFontData;
  /// <summary>
  /// Download in progress; DownloadAssetBundle polls it and clears it when it finishes or when
  /// reading it throws.
  /// </summary>
  WWW _currentWWW;

  /// <summary>
  /// Bundle index and count shown by CurrentBundleProgress; the download coroutines set them while
  /// looping from 1 to the count.
  /// </summary>
  int _currentBundle;
  int _totalBundles;

  string _bundleType = string.Empty;

  /// <summary>
  /// Set only at the end of Start; both Start and Reset clear it first.
  /// </summary>
  bool _loadComplete = false;
  /// <summary>
  /// _languageLoaded and _fontloaded together decide IsLanguageLoadingComplete for languages other
  /// than None, English and ChineseSimplified; _languageLoading stops a second PullLanguagePack
  /// while one is in flight.
  /// </summary>
  bool _languageLoaded = false;
  bool _fontloaded = false;
  /// <summary>
  /// Set once the manifest request finishes; the font coroutine waits on it before downloading.
  /// </summary>
  bool _isAssetManagerInitialized = false;
  bool _languageLoading = false;
  #endregion

  #region Properties
  /// <summary>
  /// Icon sprite collections indexed by a unit's IconBundle; Reset keeps the first entry and
  /// removes any after it.
  /// </summary>
  public System.Collections.Generic.List<tk2dSpriteCollectionData> _unitsIconsSpriteCollections = new System.Collections.Generic.List<tk2dSpriteCollectionData>(2);

  public bool IsLoadingComplete
  {
    get { return _loadComplete; }
  }

  public bool IsSkillsLoadingComplete
  {
    get { return true; }
  }

  /// <summary>
  /// Reading this can load data: for ChineseSimplified the first read loads the font and dictionary
  /// from Resources, so a polling loop like the one in Start finishes without a server call.
  /// </summary>
  public bool IsLanguageLoadingComplete
  {
    get
    {
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.None || SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
      {
        return true;
      }

      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
      {
        // The null font check makes the Resources load happen once; later reads just return true.
        if (_translationFontData == null)
        {
          _translationFontData = Resources.Load<TMP_FontAsset>("language/ChineseSimplified");
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Dictionary = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(Resources.Load<TextAsset>("language/includeChineseSimplifiedTranslation").text);
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage = Language.ChineseSimplified;
        }
        return true;
      }

      return this._languageLoaded && this._fontloaded;
    }
  }

  public WWW CurrentWWW
  {
    get { return _currentWWW; }
    set { _currentWWW = value; }
  }

  public string CurrentBundleProgress
  {
    // E.g. "Portraits 2/3" while the second of three portrait bundles downloads.
    get { return _bundleType + " " + _currentBundle.ToString() + "/" + _totalBundles.ToString(); }
  }
  #endregion

  #region Public Methods
  public Transform GetEnvironmentByName(string envName)
  {
    return Resources.Load<Transform>("coreGameBg/" + envName);
  }

  public Sprite GetCutsceneSpriteByName(string cutsceneSpriteName)
  {
    return Resources.Load<Sprite>("cutscenes/" + cutsceneSpriteName);
  }

  /// <summary>
  /// China builds and iPhone load every portrait from a Resources folder named portraits plus the
  /// unit's PortraitBundle. Elsewhere bundle 0 is built in and higher bundles come from downloaded
  /// bundles. For example, unit 57 with PortraitBundle 2 reads asset "57" from bundle "portraits2",
  /// and falls back to the built-in portrait of unit 1 when that gives null.
  /// </summary>
  public Sprite GetPortraitSpriteByUnit(int unitNum)
  {
    if (GameGlobals.Region == ReleaseRegion.China || Application.platform == RuntimePlatform.IPhonePlayer)
    {
      UnitData ud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);
      return Resources.Load<Sprite>("portraits" + ud.PortraitBundle.ToString() + "/" + unitNum.ToString());
    }

    {
      UnitData ud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);
      if (ud.PortraitBundle == 0)
      {
        return Resources.Load<Sprite>("portraits0/" + unitNum.ToString());
      }
      else
      {
        var portrait = LoadSpriteAsset("portraits" + ud.PortraitBundle, unitNum.ToString());
        if (portrait != null)
        {
          return portrait;
        }
        // Fallback
        return Resources.Load<Sprite>("portraits0/1");
      }
    }
  }

  /// <summary>
  /// The unit's IconBundle is clamped to the list, so a bundle number past the end gets the last
  /// collection; e.g. IconBundle 3 with two entries gives index 1. A unit with no data gets the
  /// first collection.
  /// </summary>
  public tk2dSpriteCollectionData GetIconSpriteCollectionByUnit(int unitNum)
  {
    if (this._unitsIconsSpriteCollections == null) return null;
    {
      UnitData ud = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);

      if (ud != null)
      {
        return this._unitsIconsSpriteCollections[Mathf.Clamp(ud.IconBundle, 0, this._unitsIconsSpriteCollections.Count - 1)];
      }
      else
      {
        return this._unitsIconsSpriteCollections[0];
      }
    }
  }

  public Sprite GetDiscSpriteByUnit(int unitNum)
  {
    return Resources.Load<Sprite>("discs/" + unitNum.ToString());
  }

  /// <summary>
  /// Loads from a Resources folder named after the SkillType value, followed by the asset name.
  /// </summary>
  public Object LoadSkill(SkillType type, string name)
  {
    return Resources.Load(type.ToString() + "/" + name);
  }

  /// <summary>
  /// Keeps a single instance across scenes: a second copy destroys its own GameObject before
  /// base.Awake runs. In the editor, outside scene 0, the first icon collection is loaded at once.
  /// </summary>
  protected override void Awake()
  {
    if (SolvaraMonoSingleton<DynamicAssetsManager>.Reference != null)
    {
      Destroy(gameObject);
      return;
    }

    base.Awake();
    DontDestroyOnLoad(this);
    if (Application.isEditor)
    {
      if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 0)
        this._unitsIconsSpriteCollections.Add(tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("UnitIcons0SpriteCollection"));
    }
  }

  /// <summary>
  /// Clears the completion flag, drops every icon collection after the first and runs the whole
  /// Start load sequence again.
  /// </summary>
  public void Reset()
  {
    _loadComplete = false;
    if (this._unitsIconsSpriteCollections.Count > 1)
    {
      this._unitsIconsSpriteCollections.RemoveRange(1, this._unitsIconsSpriteCollections.Count - 1);
    }
    StartCoroutine(Start());
  }
  #endregion

  #region Private Methods
  IEnumerator Start()
  {
    _loadComplete = false;
    _languageLoaded = false;
    _fontloaded = false;

    // Language checks and unit lists below read persistent data, so nothing proceeds until it is
    // initialised.
    while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
    {
      yield return null;
    }

    // Avoid pulling in editor since this would slow down local testing
    if (
      Application.isEditor
      && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 2
    )
    {
    }
    else
    {
      // Outside that editor case, waits for unit data here; the same wait runs again before the
      // portraits, so the skip only moves it to after the manifest load.
      while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsUnitDataPulled)
      {
        yield return null;
      }
    }

    if (Debug.isDebugBuild)
    {
      if (false)
      {
        // Setting True means Always download on every app start (to debug)
        // Setting False means only download when hashes are different (like in production)
        Debug.LogWarning("[EDITOR] Cache cleaning is on. Redundant server bandwith maybe?");
        Caching.CleanCache();
      }
      else
      {
        Debug.LogWarning("[EDITOR] Cache cleaning is off. Asset bundles might not be up to date");
      }
    }
    // During the integrity check stage the progress total shows one.
    _totalBundles = 1;
    // Setting download URL and preparing the AssetBundleManager.
    if (Application.platform == RuntimePlatform.IPhonePlayer
     || Application.platform == RuntimePlatform.Android)
    {
      // Mobile players download from the web server's bundles folder and editors read exported
      // bundles from the project's BundlesExport folder; other platforms keep whatever
      // BaseDownloadingURL already holds.
      AssetBundleManager.BaseDownloadingURL = GameGlobals.WebServerAddrHttp + "/bundles/";
    }
    else if (Application.platform == RuntimePlatform.OSXEditor
     || Application.platform == RuntimePlatform.WindowsEditor)
    {
      AssetBundleManager.BaseDownloadingURL = "file://" + Application.dataPath + "/BundlesExport/";
    }

    // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
    _bundleType = "Integrity check";
    // A null request means there is nothing to wait for; the flag is set either way, and that
    // releases the font coroutine.
    var request = AssetBundleManager.Initialize();
    if (request != null)
    {
      yield return StartCoroutine(request);
    }
    _isAssetManagerInitialized = true;

    // Passes at once for None, English and ChineseSimplified; otherwise it waits until both the
    // language pack callback and the font coroutine have succeeded.
    while (!IsLanguageLoadingComplete)
    {
      yield return null;
    }

    while (!SolvaraMonoSingleton<UnitDataService>.Instance.IsUnitDataPulled)
    {
      yield return null;
    }

    // Only the default region downloads portrait bundles
    if (GameGlobals.Region == ReleaseRegion.RestOfWorld)
    {
      // GetPortraitSpriteByUnit reads these bundles only for players outside China and off iPhone.
      _bundleType = "Portraits";
      yield return StartCoroutine(DownloadAndLoadPortraitsCoroutine());
      yield return null;
    }

    // With everything in place, unreferenced assets are unloaded and a garbage collection is
    // forced.
    _loadComplete = true;
    Resources.UnloadUnusedAssets();
    System.GC.Collect();
  }

  /// <summary>
  /// Returns null unless the bundle is already loaded without error and contains the asset; nothing
  /// is downloaded here.
  /// </summary>
  Transform LoadTransformAsset(string bundleName, string assetName)
  {
    string error = string.Empty;
    LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out error);
    if (bundle != null && string.IsNullOrEmpty(error) && bundle.m_AssetBundle.Contains(assetName) == true)
    {
      GameObject go = bundle.m_AssetBundle.LoadAsset(assetName, typeof(GameObject)) as GameObject;
      return go.transform;
    }
    return null;
  }

  /// <summary>
  /// Unlike LoadTransformAsset, this skips the Contains check, so a missing asset comes back as
  /// null from the cast.
  /// </summary>
  Sprite LoadSpriteAsset(string bundleName, string assetName)
  {
    string error = string.Empty;
    LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out error);
    if (bundle != null && string.IsNullOrEmpty(error))
    {
      return bundle.m_AssetBundle.LoadAsset(assetName, typeof(Sprite)) as Sprite;
    }
    return null;
  }

  /// <summary>
  /// Reports the loaded sprite through onComplete once the operation finishes; a null operation is
  /// logged, and onComplete is then never called.
  /// </summary>
  IEnumerator LoadAsset(string bundleName, string assetName, System.Type type, System.Action<Sprite> onComplete)
  {
    // Load the object asynchronously
    AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(Sprite));
    if (request == null)
    {
      Debug.LogError("Failed AssetBundleLoadAssetOperation on " + assetName + " from the AssetBundle " + bundleName + ".");
      yield break;
    }

    // Wait until the asset bundle object is loaded.
    yield return StartCoroutine(request);
    if (onComplete != null)
    {
      onComplete(request.GetAsset<Sprite>());
    }
  }

  /// <summary>
  /// Transform counterpart of the sprite loader, with the same null handling.
  /// </summary>
  IEnumerator LoadAsset(string bundleName, string assetName, System.Type type, System.Action<Transform> onComplete)
  {
    // Load the object asynchronously
    AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(Transform));
    if (request == null)
    {
      Debug.LogError("Failed AssetBundleLoadAssetOperation on " + assetName + " from the AssetBundle " + bundleName + ".");
      yield break;
    }

    // Wait until the asset bundle object is loaded.
    yield return StartCoroutine(request);
    if (onComplete != null)
    {
      onComplete(request.GetAsset<Transform>());
    }
  }

  /// <summary>
  /// Starts the bundle load, then yields frame by frame until the manager's current download is
  /// done. The wait also ends if reading the download throws, and nothing here reports whether the
  /// bundle arrived.
  /// </summary>
  IEnumerator DownloadAssetBundle(string bundlestring)
  {
    AssetBundleManager.LoadAssetBundle(bundlestring);
    _currentWWW = AssetBundleManager.CurrentDownloadingWWW;
    while (_currentWWW != null)
    {
      try
      {
        if (this._currentWWW.isDone)
        {
          _currentWWW = null;
        }
      }
      catch (System.Exception e)
      {
        if (Debug.isDebugBuild)
        {
          Debug.Log(e.Message);
        }
        _currentWWW = null;
      }

      yield return null;
    }
  }

  /// <summary>
  /// Finds the highest PortraitBundle over all units, at least 1, and downloads portraits1 up to
  /// that bundle in order. E.g. units with bundles 0, 2 and 3 give a total of 3. Bundle 0 is never
  /// downloaded, because it lives in Resources.
  /// </summary>
  IEnumerator DownloadAndLoadPortraitsCoroutine()
  {
    _totalBundles = 1;
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData unit = SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      if (_totalBundles < unit.PortraitBundle)
        _totalBundles = (unit.PortraitBundle);
    }
    for (int i = 1; i <= _totalBundles; i++)
    {
      _currentBundle = i;
      yield return StartCoroutine(DownloadAssetBundle("portraits" + i.ToString()));
    }
  }

  /// <summary>
  /// Same pattern as the portrait loop, using IconBundle and the icons bundles.
  /// </summary>
  IEnumerator DownloadAndLoadIconsCoroutine()
  {
    _totalBundles = 1;
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData unit = SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      if (_totalBundles < unit.IconBundle)
        _totalBundles = (unit.IconBundle);
    }
    for (int i = 1; i <= _totalBundles; i++)
    {
      _currentBundle = i;
      yield return StartCoroutine(DownloadAssetBundle("icons" + i.ToString()));
    }
  }

  /// <summary>
  /// Same pattern again, using DiscBundle and the discs bundles.
  /// </summary>
  IEnumerator DownloadAndLoadDiscsCoroutine()
  {
    _totalBundles = 1;
    for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Units.Length; i++)
    {
      UnitData unit = SolvaraMonoSingleton<PersistentDataController>.Instance.Units[i];
      if (_totalBundles < unit.DiscBundle)
        _totalBundles = (unit.DiscBundle);
    }
    for (int i = 1; i <= _totalBundles; i++)
    {
      _currentBundle = i;
      yield return StartCoroutine(DownloadAssetBundle("discs" + i.ToString()));
    }
  }
  #endregion

  //Download translation font
  IEnumerator DownloadAndLoadTranslationFontCoroutine()
  {
    // English and ChineseSimplified need no bundle font; ChineseSimplified takes its font from
    // Resources.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English ||
      SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
    {
      yield break;
    }

    // Downloading a bundle needs the manifest, so this waits until Start has initialised the
    // manager.
    while (!this._isAssetManagerInitialized)
    {
      yield return null;
    }

    // The bundle name is the lower-cased language name and the font asset inside has the name as
    // written; e.g. Thai downloads bundle "thai" and loads asset "Thai". It follows
    // LanguagePack.CurrentLanguage, not the preferred language.
    string bundleString = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage.ToString();
    yield return StartCoroutine(DownloadAssetBundle(bundleString.ToLower()));

    if (Debug.isDebugBuild) Debug.Log("Loading bundle: Translation fonts");
    // Load the object asynchronously
    AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleString.ToLower(), bundleString, typeof(TMP_FontAsset));
    if (request == null)
    {
      Debug.LogError("Failed AssetBundleLoadAssetOperation on " + bundleString + " from the AssetBundle " + bundleString.ToLower() + ".");
      yield break;
    }
    // Wait until the asset bundle object is loaded.
    yield return StartCoroutine(request);
    this._translationFontData = request.GetAsset<TMP_FontAsset>();
    // A missing font starts this whole coroutine again, so it downloads and loads once more while
    // _fontloaded stays false.
    if (this._translationFontData == null)
    {
      StartCoroutine(this.DownloadAndLoadTranslationFontCoroutine());
      yield break;
    }

    // Sets the font material's shader to one looked up by name at runtime.
    this._translationFontData.material.shader = Shader.Find("TextMeshPro/Mobile/Distance Field");
    this._fontloaded = true;

    AssetBundleManager.UnloadAssetBundle(bundleString.ToLower());

    // Reached only after the font has loaded, so the reload below happens once the translation is
    // usable.
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length <= 0)
    {
      // Reload game to preload to start version check and create account
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
      {
        if (GameGlobals.Region != ReleaseRegion.China || SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.ChineseSimplified)
        {
          if (Debug.isDebugBuild) Debug.Log("Preload Scene reload after downloading translations + font");
          UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }
      }
    }
  }


  #region Language Loading Methods
  /// <summary>
  /// Fetches the preferred language's pack through an encrypted form. It returns at once when
  /// English is both preferred and current, unless forcePull is set.
  /// </summary>
  public void PullLanguagePack(bool forcePull = false)
  {
    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English && SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.English && forcePull == false)
      return;
    // Only one request may run at a time; the pack of the preferred language, once loaded, is fetched again
    // only when forced.
    if (_languageLoading || (_languageLoaded && forcePull == false && SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage))
      return;

    if (Debug.isDebugBuild)
      Debug.Log("Pulling language pack from server");
    // Clearing both flags keeps IsLanguageLoadingComplete false until the callback and the font
    // coroutine have finished.
    _languageLoaded = false;

    _languageLoading = true;
    _fontloaded = false;
    WWWForm form = new WWWForm();

    // The same iv goes with the form in plain text and is used to encrypt the payload; the
    // callback decrypts the reply with it too.
    string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

    form.AddField("build", GameGlobals.Build.ToString());
    form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
    form.AddField("iv", iv);

    System.Collections.Hashtable ht = new System.Collections.Hashtable(4);
    ht["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;

    // Each server language sends its stored pack version when that language is already current,
    // else 0; e.g. Thai already current at version 5 sends 5. Other languages send only
    // preferredLanguage, with no dataPHP or dataVersion.
    switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
    {
      case Language.Arabic:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Arabic)
        {
          ht["dataVersion"] = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version;
        }
        else
          ht["dataVersion"] = 0;
        ht["dataPHP"] = DynamicAssetsManager.ArabicPHPFilePath;
        ht["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
        break;
      case Language.ChineseTraditional:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.ChineseTraditional)
        {
          ht["dataVersion"] = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version;
        }
        else
          ht["dataVersion"] = 0;
        ht["dataPHP"] = DynamicAssetsManager.ChineseTraditionalPHPFilePath;
        ht["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
        break;
      case Language.Vietnamese:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Vietnamese)
        {
          ht["dataVersion"] = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version;
        }
        else
          ht["dataVersion"] = 0;
        ht["dataPHP"] = DynamicAssetsManager.VietPHPFilePath;
        ht["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
        break;
      case Language.Thai:
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == Language.Thai)
        {
          ht["dataVersion"] = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version;
        }
        else
          ht["dataVersion"] = 0;
        ht["dataPHP"] = DynamicAssetsManager.ThaiPHPFilePath;
        ht["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
        break;
      default:
        ht["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;
        break;
    }

    form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(ht), iv));
    form.AddField("iv", iv);

    // Appending the current Unix time as a query string makes each request URL differ.
    string reqstr = GameGlobals.WebServerAddrHttp + "/dataLanguage.php" + "?" + Utility.DateTimeToUnixTimestamp(System.DateTime.Now);
    // The callback returns false to have the job send the request again and true to stop; a
    // transport error, an "error:" reply and a parse failure all return false.
    WWWUtility.RepeatIfUnsucessfulJob(reqstr, form, delegate (WWW www)
    {
      if (www.error != null)
      {
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
        return false;
      }
      else if (www.text.StartsWith("error:"))
      {
        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
        return false;
      }

      if (Debug.isDebugBuild) Debug.Log("dataLanguage.php: " + www.text);
      try
      {
        // ChineseSimplified ignores the reply body and loads font and dictionary from Resources,
        // setting every flag directly without the font coroutine.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
        {
          _translationFontData = Resources.Load<TMP_FontAsset>("language/ChineseSimplified");
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Dictionary = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(Resources.Load<TextAsset>("language/includeChineseSimplifiedTranslation").text);
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage = Language.ChineseSimplified;
          this._languageLoaded = true;
          this._languageLoading = false;
          this._fontloaded = true;
          SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(null);
          return true;
        }
        string decrypted = SolvaraAES.Instance.Decrypt(www.text, iv);
        if (Debug.isDebugBuild) Debug.Log("dataLanguage.php: " + decrypted);
        TranslationData data = JsonConvert.DeserializeObject<TranslationData>(decrypted);

        // A reply with the same language and a version no newer than the stored one is dropped;
        // e.g. stored Thai 5 and reply 5 keep the stored pack. Otherwise the reply replaces the
        // pack and is saved.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage == SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage && data.Version <= SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Version)
        {
          _languageLoaded = true;
          _languageLoading = false;
          // No need to pull language, language loaded already matches player preferred language and pulled version is out of date
        }
        else
        {
          SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack = data;
          SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
          _languageLoaded = true;
          _languageLoading = false;
        }
        // Both branches go on to load the font and request IAP package data.
        StartCoroutine(DownloadAndLoadTranslationFontCoroutine());
        SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(null);
        return true;
      }
      catch (System.Exception ex)
      {
        Debug.LogError(ex.Message);
        // Returning false after an exception makes the request try again, as for a WWW error;
        // _languageLoading stays set while it retries.
        return false;
      }
    });
  }

  /// <summary>
  /// Digits and punctuation get PassionOneFontData; other text switches to the translation font
  /// once one is loaded, otherwise it keeps curFontData.
  /// </summary>
  public TMP_FontAsset GetFontData(bool isDigitOrPunc, TMP_FontAsset curFontData)
  {
    if (isDigitOrPunc)
      return PassionOneFontData;
    else if (this._translationFontData != null && curFontData != this._translationFontData)
      return this._translationFontData;
    return curFontData;
  }

  /// <summary>
  /// Switches to ChineseSimplified from Resources without a server call. Unlike the other paths,
  /// this sets PreferredLanguage but not LanguagePack.CurrentLanguage. It reassigns each
  /// TextMeshPro's text and then animates the language panel in.
  /// </summary>
  public void LoadChineseSimplifiedResources()
  {
    _translationFontData = Resources.Load<TMP_FontAsset>("language/ChineseSimplified");
    SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Dictionary = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(Resources.Load<TextAsset>("language/includeChineseSimplifiedTranslation").text);
    SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseSimplified;
    TextMeshPro[] txts = GameObject.FindObjectsOfType<TextMeshPro>();
    for(int i=0;i<txts.Length;i++)
    {
      txts[i].text = txts[i].text;
    }
    SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn(0f);
  }
  #endregion
}
