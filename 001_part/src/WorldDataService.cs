using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Keeps the worlds, chapters and stages (PersistentDataController.Worlds) in step with the server,
/// the same way UnitDataService does for units, then loads the chapters' display images.
/// </summary>
public class WorldDataService : SolvaraMonoSingleton<WorldDataService>
{
    #region Class-specific Constants

    static readonly string GET_DATA_VERSION_URL = "/dataVersion.php";
    static readonly string GET_WORLD_DATA_URL = "/dataWorlds.php";

    #endregion

    #region Private Fields

    bool _isWorldDataPulled;
    bool _isChapterImagesLoaded;

    /// <summary>
    /// Chapter display images by their DisplayImageUrl.
    /// </summary>
    Dictionary<string, Texture2D> _chapterImages = new Dictionary<string, Texture2D>();

    #endregion

    #region Public Properties

    /// <summary>
    /// True once the version check, and the pull when one was needed, are done.
    /// </summary>
    public bool IsWorldDataPulled { get { return _isWorldDataPulled; } }

    /// <summary>
    /// True once every chapter with a DisplayImageUrl has its image.
    /// </summary>
    public bool IsChapterImagesLoaded { get { return _isChapterImagesLoaded; } }

    #endregion

    #region Monobehavior

    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(this);
    }

    IEnumerator Start()
    {
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
            yield return null;

        PullDataVersion();

        while (!_isWorldDataPulled)
            yield return null;

        yield return StartCoroutine(LoadChapterImagesCoroutine());

        _isChapterImagesLoaded = true;
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// The local data of a world, or null when there is no such world.
    /// </summary>
    public WorldData GetLocalWorldData(int worldId)
    {
        WorldData[] worlds = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds;
        for (int i = 0; i < worlds.Length; ++i)
        {
            if (worlds[i].Id == worldId)
                return worlds[i];
        }
        return null;
    }

    /// <summary>
    /// The local data of a chapter of a world, or null when there is no such world or chapter.
    /// </summary>
    public ChapterData GetLocalChapterData(int worldId, int chapterId)
    {
        WorldData world = GetLocalWorldData(worldId);
        if (world == null)
            return null;

        for (int i = 0; i < world.Chapters.Length; ++i)
        {
            if (world.Chapters[i].Id == chapterId)
                return world.Chapters[i];
        }
        return null;
    }

    #endregion

    #region Private Functions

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

        // Start-up can't go on without world data, so server errors are tried again as well.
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
            if (Debug.isDebugBuild) Debug.Log("dataVersion.php: world data " + serverVersions.WorldData);

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length == 0 ||
                SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.WorldData < serverVersions.WorldData)
            {
                PullWorldData(serverVersions.WorldData);
            }
            else
            {
                _isWorldDataPulled = true;
            }

            return true;
        });
    }

    /// <summary>
    /// Replaces all local worlds and stores the version they belong to.
    /// </summary>
    void PullWorldData(int version)
    {
        WWWForm webForm = new WWWForm();
        webForm.AddField("build", GameGlobals.Build.ToString());
        webForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string IV = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable paramData = new Hashtable(1);
        paramData["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        webForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(paramData), IV));
        webForm.AddField("iv", IV);

        string web = GameGlobals.WebServerAddr + GET_WORLD_DATA_URL;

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
            if (Debug.isDebugBuild) Debug.Log("dataWorlds.php: " + returnData);

            SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds = JsonConvert.DeserializeObject<WorldData[]>(returnData);
            SolvaraMonoSingleton<PersistentDataController>.Instance.LocalFileVersions.WorldData = version;
            SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

            _isWorldDataPulled = true;

            return true;
        });
    }

    /// <summary>
    /// Loads the images one after another. A url without a scheme is taken from the web server. An
    /// image that fails to load is asked for again until it arrives.
    /// </summary>
    IEnumerator LoadChapterImagesCoroutine()
    {
        WorldData[] worlds = SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds;
        for (int i = 0; i < worlds.Length; ++i)
        {
            for (int j = 0; j < worlds[i].Chapters.Length; ++j)
            {
                string imageUrl = worlds[i].Chapters[j].DisplayImageUrl;
                if (string.IsNullOrEmpty(imageUrl) || _chapterImages.ContainsKey(imageUrl))
                    continue;

                string web = imageUrl.StartsWith("http") ? imageUrl : GameGlobals.WebServerAddrHttp + "/" + imageUrl;
                bool isLoaded = false;

                WWWUtility.RepeatIfUnsucessfulJob(web,
                delegate(WWW www)
                {
                    if (www.error != null || !www.texture)
                    {
                        Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                        return false;
                    }

                    _chapterImages[imageUrl] = www.texture;
                    isLoaded = true;
                    return true;
                });

                while (!isLoaded)
                    yield return null;
            }
        }
    }

    #endregion
}
