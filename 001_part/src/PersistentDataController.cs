/*
 * Keeps the game's local save as one JSON object tree, stored encrypted in a file under Unity's
 * persistent data path. Start builds the path and calls LoadLocalData, which deserializes the
 * file, fills missing sections with empty defaults and then sets IsInitialised. The public
 * properties read and write sections of that shared _data. Saves happen when the app pauses, in
 * ClearUserData, or on request, either synchronously or on a worker thread; both save paths
 * serialize under a lock on _data. The property setters and ClearUserData dereference _data
 * directly, so LoadLocalData must have run first.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class PersistentDataController : SolvaraMonoSingleton<PersistentDataController> {
    //————————————————————————————————————————————————————————————————————————————————————

    private static readonly string		SAVE_PATH = "/gameData.dat";

    //————————————————————————————————————————————————————————————————————————————————————

    [Serializable]
    private class DataStructure {
        public UserData 			User;
        public UnitData[]			Units;
        public WorldData[]			Worlds;
        /// <summary>
        /// LanguagePack is the only section given an initializer here; LoadLocalData supplies
        /// defaults for the others when they come back null, except SaveGame.
        /// </summary>
        public TranslationData		LanguagePack		= new TranslationData();
        /// <summary>
        /// SaveGame may stay null after loading, and ClearUserData resets it to null, so readers
        /// must handle null.
        /// </summary>
        public SaveGameState		SaveGame;
        public UserPreference		UserPref;
        public MonitoredDataFilesVersion		LocalFileVersions;
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private string			_persistentDataPath;
    /// <summary>
    /// Shared by the main thread and any worker started by SaveLocalDataAsync; both save paths lock
    /// on this object while serializing it.
    /// </summary>
    private DataStructure	_data;

    /// <summary>
    /// Set only at the end of LoadLocalData, after every defaulted section is in place.
    /// </summary>
    private bool			_isInitialised		= false;

    //————————————————————————————————————————————————————————————————————————————————————

    public bool	IsInitialised {
        get {
            return _isInitialised;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public UserData	User {
        // The getter returns null before LoadLocalData has created _data, but the setter has no
        // such check and throws a NullReferenceException in that state; the other section
        // properties behave the same way.
        get {
            return _data == null ? null : _data.User;
        }
        set {
            _data.User = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public UnitData[]		Units {
        get {
            return _data == null ? null : _data.Units;
        }
        set {
            _data.Units = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public WorldData[]	Worlds {
        get {
            return _data == null ? null : _data.Worlds;
        }
        set {
            _data.Worlds = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public TranslationData	LanguagePack {
        get {
            return _data == null ? null : _data.LanguagePack;
        }
        set {
            _data.LanguagePack = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public SaveGameState	SaveGame	 {
        get {
            return _data == null ? null : _data.SaveGame;
        }
        set {
            _data.SaveGame = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public UserPreference UserPref {
        get {
            return _data == null ? null : _data.UserPref;
        }
        set {
            _data.UserPref = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public MonitoredDataFilesVersion LocalFileVersions {
        get {
            return _data == null ? null : _data.LocalFileVersions;
        }
        set {
            _data.LocalFileVersions = value;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    protected override void		Awake() {
        base.Awake();
        // Keeps the controller alive across scene loads, so the loaded save data stays available
        // to later scenes.
        DontDestroyOnLoad(this);
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void	Start() {
        // Until this runs, _persistentDataPath is null, and HasDiskData reports false because
        // File.Exists returns false for null.
        _persistentDataPath = Application.persistentDataPath + SAVE_PATH;

        LoadLocalData();
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void OnApplicationPause(bool pause) {
        // Saves only when the app goes to the background; resuming, where pause is false, does
        // nothing.
        if (pause) {
            SaveLocalData();
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public bool		HasDiskData {
        get {
            return File.Exists(_persistentDataPath);
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void ClearUserData() {
        // Keeps the User object and the unit, world and file-version sections. It clears the
        // user's MongoId, drops the save-game state, resets preferences to a new instance, and
        // writes the result to disk at once.
        Debug.Log("Clearing User Data");
        _data.User.MongoId 	= null;
        _data.SaveGame 		= null;
        _data.UserPref		= new UserPreference();
        SaveLocalData();
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void	LoadLocalData() {
        // When EncryptedFileStream.Read returns text, the raw file is read again with a
        // StreamReader and passed through SolvaraAES.Decrypt, and that result replaces the first.
        // A null result skips deserialization.
        string dataJson = EncryptedFileStream.Read(_persistentDataPath);
        if (dataJson != null) {
            StreamReader sr = new StreamReader(new FileStream(_persistentDataPath, FileMode.Open));
            dataJson = sr.ReadToEnd();
            sr.Close();
            dataJson = SolvaraAES.Instance.Decrypt(dataJson);
        }

        if (dataJson != null) {
            // A parse failure is only logged; _data stays null, and the defaults below replace the
            // whole save with a fresh one.
            try {
                JsonSerializerSettings settings = new JsonSerializerSettings ();
                // TypeNameHandling.Auto must match the setting used by both save methods, so that
                // polymorphic members written with type names are restored as the same types.
                settings.TypeNameHandling = TypeNameHandling.Auto;
                _data = JsonConvert.DeserializeObject<DataStructure>(dataJson, settings);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        // Each missing section gets an empty default, so callers can read User, Units, Worlds,
        // UserPref and LocalFileVersions without null checks. With no file, the game starts with a
        // new User and zero-length Units and Worlds arrays.
        if (_data == null) {
            _data = new DataStructure();
        }

        if (_data.User == null) {
            _data.User = new UserData();
        }

        if (_data.Units == null) {
            _data.Units = new UnitData[0];
        }

        if (_data.Worlds == null) {
            _data.Worlds = new WorldData[0];
        }

        if (_data.UserPref == null) {
            _data.UserPref = new UserPreference();
        }

        if (_data.LocalFileVersions == null) {
            _data.LocalFileVersions = new MonitoredDataFilesVersion();
        }

        _isInitialised = true;
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void	SaveLocalData() {
        // There is nothing to write before LoadLocalData has run.
        if (_data == null) {
            return;
        }

        // The lock keeps this serialization from running while a worker started by
        // SaveLocalDataAsync is serializing the same object.
        lock (_data) {
            JsonSerializerSettings settings = new JsonSerializerSettings ();
            settings.TypeNameHandling = TypeNameHandling.Auto;
            string dataJson = JsonConvert.SerializeObject(_data, Formatting.None, settings);

            if (Debug.isDebugBuild) {
                Debug.Log("Writing user data to path: "+Application.persistentDataPath+SAVE_PATH);
            }

            EncryptedFileStream.Write(Application.persistentDataPath+SAVE_PATH, dataJson);
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public void	SaveLocalDataAsync() {
        if (_data == null) {
            return;
        }

        // Each call starts its own thread. Overlapping saves wait on the lock on _data, and
        // whichever thread takes it last writes the file last.
        Thread saveThread = new Thread(SerialiseNSaveThread);
        saveThread.Start();
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void	SerialiseNSaveThread() {
        lock (_data) {
            JsonSerializerSettings settings = new JsonSerializerSettings ();
            settings.TypeNameHandling = TypeNameHandling.Auto;
            string dataJson = JsonConvert.SerializeObject(_data, Formatting.None, settings);

            // Off the main thread: the path cached in Start, and no engine calls.
            EncryptedFileStream.Write(_persistentDataPath, dataJson);
        }
    }
}

/// <summary>
/// Version numbers stored with the local save for the unit and world data files. Both are 0 in the
/// fresh instance that LoadLocalData creates when the save has none.
/// </summary>
[Serializable]
public class MonitoredDataFilesVersion {
    public int UnitData;
    public int WorldData;
}
