/*
 * Holds what one run of the core game has earned: seven currency counters and a list of captured
 * units, with a checksum over that list. Each counter is stored as an ObscuredInt and converted
 * implicitly to and from int by its property. AddUnitCaptured first calls HashCheck to compare the
 * list with the stored Hash, then appends the unit and recomputes the hash. A mismatch shows an
 * error dialog, logs, and throws, so the unit is not added.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

[Serializable]
public struct CoreGameEarnings {
    public int CoinsEarned {
        get {
            return _coinsEarned;
        }
        set {
            _coinsEarned = value;
        }
    }
    public int OrbsEarned {
        get {
            return _orbsEarned;
        }
        set {
            _orbsEarned = value;
        }
    }
    public int GemsEarned {
        get {
            return _gemsEarned;
        }
        set {
            _gemsEarned = value;
        }
    }

    public int ValorEarned {
        get {
            return _valorEarned;
        }
        set {
            _valorEarned = value;
        }
    }

    public int StaminaEarned {
        get {
            return _staminaEarned;
        }
        set {
            _staminaEarned = value;
        }
    }
    public int PlayerExpEarned {
        get {
            return _playerExpEarned;
        }
        set {
            _playerExpEarned = value;
        }
    }

    public int EventTokensEarned {
        get {
            return _eventTokensEarned;
        }
        set {
            _eventTokensEarned = value;
        }
    }
    /// <summary>
    /// Created on first read, since a default struct leaves the list null. A save is read into a new
    /// list through the setter, as the getter may run on a copy of the struct.
    /// </summary>
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public List<UserUnitData> CapturedUnits {
        get {
            if (_capturedUnits == null) {
                _capturedUnits = new List<UserUnitData>(8);
            }
            return _capturedUnits;
        }
        set {
            _capturedUnits = value;
        }
    }

    public int Hash {
        get {
            return _hash;
        }
        set {
            _hash = value;
        }
    }

    /// <summary>
    /// ObscuredInt keeps the value in a masked form in memory; the int properties read and write it
    /// through implicit conversion.
    /// </summary>
    ObscuredInt _coinsEarned;
    ObscuredInt _orbsEarned;
    ObscuredInt _gemsEarned;
    ObscuredInt _valorEarned;
    ObscuredInt _staminaEarned;
    ObscuredInt _playerExpEarned;
    ObscuredInt _eventTokensEarned;

    List<UserUnitData> _capturedUnits;
    /// <summary>
    /// Plain int, unlike the counters; the public Hash setter lets a saved checksum be restored
    /// alongside CapturedUnits so HashCheck can pass after a load.
    /// </summary>
    int _hash;

    /// <summary>
    /// The first capture always passes HashCheck because an empty list is not checked. After that,
    /// each add must find the list unchanged since the previous recompute.
    /// </summary>
    public void AddUnitCaptured(UserUnitData unit) {
        HashCheck();

        CapturedUnits.Add(unit);
        _hash = GetCapturedUnitsHash();
    }

    /// <summary>
    /// An empty list returns at once, so a stored hash is not compared while no units are held.
    /// </summary>
    public void HashCheck() {
        if (CapturedUnits.Count == 0) {
            return;
        }
        if (GetCapturedUnitsHash() != _hash) {
            // The dialog is raised before the throw so the player sees a message; the exception
            // then reaches whoever called AddUnitCaptured or HashCheck.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Data error", "Ok");
            UnityEngine.Debug.LogError("Hash check fail");
            throw new Exception("Data error");
        }
    }

    /// <summary>
    /// Returns 0 for an empty list.
    /// </summary>
    private int GetCapturedUnitsHash() {
        int hash = 0;
        for (int i = 0; i < CapturedUnits.Count; ++i) {
            hash = (int)CapturedUnits[i].AttrType + CapturedUnits[i].Exp + CapturedUnits[i].UnitNum;
        }
        return hash;
    }
}
