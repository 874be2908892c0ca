/*
 * Models worlds, chapters, stages and creep waves as serializable data read with Newtonsoft.Json,
 * where each "_id" key maps to Id. StageDataUtility answers questions about that data. It checks
 * whether requirements, stages, chapters or worlds are cleared, using the user's per-difficulty
 * progression tables, and whether a chapter's time window is open. ChapterData and the utility
 * call each other for the time logic. Window bounds are server timestamps snapped down to the
 * start of the current day or week plus an offset; one-off chapters use their raw times instead.
 */
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// One access condition. IsRequirementCleared evaluates only the Stage type, where Detail is the
/// required stage id, and fails on any other type.
/// </summary>
[System.Serializable]
public class RequirementToAccessStage {
    public enum RequirementType {
        Stage,
        Location,
        Unit,
        ElementAtLeastOne,
        ElementNone,
        ElementAll,
    }

    public string Detail;
    public RequirementType Type;
}

[System.Serializable]
public class CreepUnitFSData {
    public string Name;
    public int Lvl;
    public int Cd;
}

[System.Serializable]
public class CreepUnitPassiveData {
    public string Name;
    public int Lvl;
}

[System.Serializable]
public class CreepUnitCaptureData
{
	public int UnitNum;
	public float Chance;
}

[System.Serializable]
public class CreepUnitData {
    public int X;
    public int Y;
    public int UnitNum;
    public float SpriteRadius;
    public ColliderTypeEnum ColliderType;
	public float Radius;
	public float HalfHeight;
    public int Lvl;
    public int Atk;
    public int HP;
    public int Rec;
    public float AtkMult;
    public float HPMult;
    public float RecMult;
    public bool HFlip;
    public CreepUnitCaptureData[] CaptureData;
    public int KillGem;
	public float GemChance;
	public int KillBonusCoin;
	public float BonusCoinChance;
	public float EventTokenChance;
    public int KillExp;
    public bool IsBoss;
    public int InitialAddCd;
    public CreepUnitFSData[] FS;	
    public CreepUnitPassiveData[] Passives;
}

[System.Serializable]
public class WaveDepositData {
    public string PrefabName;
    public float PercentChance;
}

[System.Serializable]
public class StageCreepWaveData {
    public CreepUnitData[] Creeps;
    public WaveDepositData[] Deposits;
    public string BgPrefab;
}

[System.Serializable]
public class CreepWavePattern {
    public int Id;
    public int Chance;
    public StageCreepWaveData[] CreepWaves;
}

[System.Serializable]
public class StageData {
    [JsonProperty(PropertyName = "_id")]
    public string Id;
    public string Name;
    public int BossUnitId;
    public int BossLvl;
    public int[] DisplayedCreepsId;
    public int[] DisplayedCreepsLvl;
    public int StaminaReq;
    public int NumWaves;
    public int OrbReward;
    public int GemReward;
    public string InitBgPrefab;
    [Multiline]
    public string Description;
	public int[] TurnReqStars;

    [Tooltip("This is only set at runtime!")]
    public StageCreepWaveData[] CreepWaves;
	public RequirementToAccessStage[] Requirements;

	/// <summary>
	/// Difficulties 0, 1 and 2 check the base, D2 and D3 clear tables respectively.
	/// </summary>
	public bool HasPreReqForStage(int difficulty = 0) {
        return StageDataUtility.IsRequirementCleared(Requirements, difficulty);
	}
}

[System.Serializable]
public class ChapterData {
    [MultilineAttribute(2)]
    public string Name;
    public string InspDispl;
    [JsonProperty(PropertyName = "_id")]
    public int Id;
    public string Icon;
    public MutiplayerModeType ModeAllowed;
    public int CreationTimestamp;
    public CycleTypeEnum CycleType;
    public int ActivateTime;
    public int DeactivateTime;
    public int ActivateTimeOffset;
    public int DeactivateTimeOffset;
    /// <summary>
    /// Zero means no time limit; any positive value makes IsLimitedTime true.
    /// </summary>
    public int LimitedDuration = 0;
    public int LimitedDurationResetCost;
    public float XPBonus;
    public float CoinBonus;
    public float StaminaDiscount;
    public int PromotionEndTime;
    public string DisplayImageUrl;
    public int SortPriority;
    public bool HideIfClosed;
    public StageData[] Stages;
    [JsonIgnore]
    public StageData[] StagesD2;
    [JsonIgnore]
    public StageData[] StagesD3;
    [JsonIgnore]
    public StageData[] StagesD4;

    /// <summary>
    /// Counts the extra difficulty tables by the highest one that is filled, so a non-empty
    /// StagesD4 gives 3 even if StagesD2 is empty.
    /// </summary>
    [JsonIgnore]
    public int DifficultyLvls {
        get {
            if (StagesD4 != null && StagesD4.Length > 0)
                return 3;
            if (StagesD3 != null && StagesD3.Length > 0)
                return 2;
            if (StagesD2 != null && StagesD2.Length > 0)
                return 1;
            return 0;
        }
    }

    [JsonIgnore]
    public bool IsLimitedTime {
        get {
            return LimitedDuration > 0;
        }
    }

    public ChapterData() {}

    /// <summary>
    /// Copies each public field of copyMe's runtime type by assignment. Arrays such as Stages are
    /// therefore shared with the source, not duplicated.
    /// </summary>
    protected ChapterData(ChapterData copyMe) {
        System.Type objectType = copyMe.GetType();
        foreach (System.Reflection.FieldInfo field in objectType.GetFields()) {
            field.SetValue(this, field.GetValue(copyMe));
        }
    }

    /// <summary>
    /// Daily and weekly chapters move to the next cycle's start once the current window has ended.
    /// A one-off chapter returns int.MaxValue once ended and ActivateTimeOffset before it opens.
    /// Any other cycle type returns 0.
    /// </summary>
    public int GetNextActivateTime() {
        if (CycleType == CycleTypeEnum.Daily) {
            if (StageDataUtility.IsChapterCycleEnded(this))
                return (GetActivateTime() + StageDataUtility.TotalSecondsInCycle(CycleType));
            else
                return GetActivateTime();
        } else if (CycleType == CycleTypeEnum.Weekly) {
            if (StageDataUtility.IsChapterCycleEnded(this))
                return (GetActivateTime() + StageDataUtility.TotalSecondsInCycle(CycleType));
            else
                return GetActivateTime();
        } else if (CycleType == CycleTypeEnum.OneOff) {
            if (StageDataUtility.IsChapterCycleEnded(this))
                return int.MaxValue;
            else if (StageDataUtility.IsChapterCycleBeforeOpen(this))
                return ActivateTimeOffset;
            else
                return GetActivateTime();
        }

        return 0;
    }

    /// <summary>
    /// Outside one-off chapters, this snaps a timestamp down to its cycle start and adds
    /// ActivateTimeOffset. For example, a daily chapter with offset 3600 at server time 100000
    /// gives 86400 + 3600 = 90000. Before a set ActivateTime, the future ActivateTime is snapped
    /// instead. A None cycle divides by int.MaxValue and returns just the offset.
    /// </summary>
    public int GetActivateTime() {
        if (CycleType == CycleTypeEnum.OneOff) {
            return ActivateTime;
        }

        if (ActivateTime != 0) {
            if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp < ActivateTime)
                return ((ActivateTime/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset);

            return ((SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset);
        } else {
            return ((SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + ActivateTimeOffset);
        }
    }

    /// <summary>
    /// Uses the same snapping, but with DeactivateTimeOffset. When DeactivateTime is set, the
    /// earlier of it and the server time is snapped, so once DeactivateTime passes, the result
    /// stays on the cycle that contains it. The before-start branch compares against ActivateTime.
    /// </summary>
    public int GetDeactivateTime() {
        if (CycleType == CycleTypeEnum.OneOff) {
            return DeactivateTime;
        }

        if (DeactivateTime != 0) {
            if (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp < ActivateTime)
                return ((DeactivateTime/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset);

            int temp = Mathf.Min(DeactivateTime, SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp);
            return ((temp/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset);
        } else {
            return ((SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp/StageDataUtility.TotalSecondsInCycle(CycleType))*StageDataUtility.TotalSecondsInCycle(CycleType) + DeactivateTimeOffset);
        }
    }
}

[System.Serializable]
public class WorldData {
    public string Name;
    [JsonProperty(PropertyName = "_id")]
    public int Id;
    public WorldTypeEnum Type;
    public ChapterData[] Chapters;
    public string[] StageRequirements;

    public WorldData() {}

    /// <summary>
    /// Same field-by-field shallow copy as ChapterData's copy constructor.
    /// </summary>
    protected WorldData(WorldData copyMe) {
        System.Type objectType = copyMe.GetType();
        foreach (System.Reflection.FieldInfo field in objectType.GetFields()) {
            field.SetValue(this, field.GetValue(copyMe));
        }
    }
}

public class StageDataUtility {
    /// <summary>
    /// Null or empty lists pass. Each Stage entry needs Detail in the clear table for the given
    /// difficulty; difficulties above 2 skip that check. Any other requirement type logs a warning
    /// and fails.
    /// </summary>
    public static bool IsRequirementCleared(RequirementToAccessStage[] requirements, int difficulty) {
        if (requirements == null) {
            return true;
        }

        for (int i = 0; i < requirements.Length; ++i) {
            RequirementToAccessStage.RequirementType type = requirements[i].Type;
            switch (type) {
            case RequirementToAccessStage.RequirementType.Stage:
                if (difficulty == 0 && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(requirements[i].Detail))
                    return false;
                if (difficulty == 1 && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesClearedD2.ContainsKey(requirements[i].Detail))
                    return false;
                if (difficulty == 2 && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesClearedD3.ContainsKey(requirements[i].Detail))
                    return false;
                break;
            default:
                Debug.LogWarning("Stage requirement type not coded yet!");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks only the base difficulty, since IsChapterCleared receives its default. A world with
    /// no chapters counts as cleared.
    /// </summary>
    public static bool IsWorldCleared(WorldData worldData) {
        for (int i = 0; i < worldData.Chapters.Length; ++i) {
            if (!IsChapterCleared(worldData.Chapters[i]))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Every stage must pass IsStageCleared against the chapter's CreationTimestamp, so clears
    /// recorded before the chapter was created do not count.
    /// </summary>
    public static bool IsChapterCleared(ChapterData chapterData, int difficulty = 0) {
        for (int i = 0; i < chapterData.Stages.Length; ++i) {
            if (!IsStageCleared(chapterData.Stages[i], chapterData.CreationTimestamp, difficulty))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Difficulty values other than 0 to 2 skip the table check and go straight to the time
    /// comparison.
    /// </summary>
    public static bool IsStageCleared(StageData stageData, int chapterCreationTime, int difficulty = 0) {
        if (difficulty == 0) {
            if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stageData.Id))
                return false;
        } else if (difficulty == 1) {
            if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesClearedD2.ContainsKey(stageData.Id))
                return false;
        } else if (difficulty == 2) {
            if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesClearedD3.ContainsKey(stageData.Id))
                return false;
        }

        // The time is always read from the base table, even at difficulties 1 and 2, and throws if
        // the stage id is missing there.
        return (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared[stageData.Id] >= chapterCreationTime);
    }

	/// <summary>
	/// None cycles are always open. Otherwise both bounds are strict, so at the exact activate or
	/// deactivate second the chapter counts as closed.
	/// </summary>
	public static bool IsChapterCycleOpen(ChapterData chapterData) {
		if (chapterData.CycleType == CycleTypeEnum.None)
			return true;

		return (chapterData.GetActivateTime() < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp
			&& chapterData.GetDeactivateTime() > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp);
	}

	public static bool IsChapterCycleBeforeOpen(ChapterData chapterData) {
		if (chapterData.CycleType == CycleTypeEnum.None)
			return false;

		return (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp < chapterData.GetActivateTime());
	}

	public static bool IsChapterCycleEnded(ChapterData chapterData) {
		if (chapterData.CycleType == CycleTypeEnum.None)
			return false;

		return (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > chapterData.GetDeactivateTime());
	}

	/// <summary>
	/// Seconds per cycle: 86400 for daily and 604800 for weekly. Any other type gets int.MaxValue,
	/// so dividing a timestamp by it gives cycle 0.
	/// </summary>
	public static int TotalSecondsInCycle(CycleTypeEnum cycle) {
	    if (cycle == CycleTypeEnum.Daily)
	        return 86400;
	    if (cycle == CycleTypeEnum.Weekly)
	        return 86400*7;

	    return int.MaxValue;
	}

    /// <summary>
    /// Starts from not started, with the full LimitedDuration remaining. The start time is looked
    /// up under "worldId-chapterId", for example "3-12". A missing key leaves 0, which counts as
    /// not started.
    /// </summary>
    public static void ProcessTimeLimitedEvent(WorldData world, ChapterData chapter, out bool isStarted, out bool isEnded, out int remainingTime) {
        isStarted = false;
        isEnded = false;
        remainingTime = chapter.LimitedDuration;

        int startTime = -1;
        string key = world.Id.ToString() + "-" + chapter.Id.ToString();
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime.TryGetValue(key, out startTime);

        if (startTime > 0) {
            int startTimeCycle = startTime/TotalSecondsInCycle(chapter.CycleType);
            int currentTimeCycle = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp/TotalSecondsInCycle(chapter.CycleType);

            // A start from an earlier day or week is ignored, so the limit resets each cycle. For
            // example, with LimitedDuration 3600 and a start 1000 s ago in the same cycle, 2600
            // remains and isStarted is set. Once 3600 s have passed, both flags are set and the
            // remaining time is 0.
            if (startTimeCycle >= currentTimeCycle) {
                remainingTime = Mathf.Max(chapter.LimitedDuration - (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - startTime), 0);
                if (remainingTime <= 0) {
                    isStarted = true;
                    isEnded = true;
                } else {
                    isStarted = true;
                }
            }
        }
    }
}
