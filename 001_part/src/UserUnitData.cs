using UnityEngine;
using System;
using Newtonsoft.Json;

/// <summary> Stores unit exclusive information to be saved in persistent file. </summary>
[Serializable]
public class UserUnitData
{
    [JsonProperty(PropertyName = "_id")]
    public string MongoId;
    public int UnitNum;
    public int Exp;
    public int HpBless;
    public int AtkBless;
    public int SpdBless;
    public int RecBless;
    public int SSExp;
    public int FSExp;
    public int PS1Exp;
    public int PS2Exp;
    public int PS3Exp;
    public AttributeTypeEnum AttrType;
    public bool Lock; // used for material units

    /// <summary>
    /// -1 marks that the value is not computed yet. Clone copies the cached value.
    /// </summary>
    private int _timestampCache = -1;
    [JsonIgnore]
    public int TimeStamp
    {
        get
        {
            if (_timestampCache < 0)
            {
                // Reads the first 8 characters of the id as hex. An id shorter than 8 characters
                // throws. A null id gives 0.
                _timestampCache = (MongoId == null ? 0 : Convert.ToInt32(MongoId.Substring(0, 8), 16));
            }
            return _timestampCache;
        }
    }

    [JsonIgnore]
    public int SSLvl { get { return CalculateCurSkillLvl(SSExp, GameGlobals.MaxSkillLvl); } }
    [JsonIgnore]
    public int FSLvl { get { return CalculateCurSkillLvl(FSExp, GameGlobals.MaxSkillLvl); } }
    [JsonIgnore]
    public int PS1Lvl { get { return CalculateCurSkillLvl(PS1Exp, GameGlobals.MaxSkillLvl); } }
    [JsonIgnore]
    public int PS2Lvl { get { return CalculateCurSkillLvl(PS2Exp, GameGlobals.MaxSkillLvl); } }
    [JsonIgnore]
    public int PS3Lvl { get { return CalculateCurSkillLvl(PS3Exp, GameGlobals.MaxSkillLvl); } }

    public int GetPSLvl(int idx)
    {
        switch (idx)
        {
            case 0:
                return PS1Lvl;
            case 1:
                return PS2Lvl;
            case 2:
                return PS3Lvl;
        }
        // An index outside 0 to 2 returns level 1.
        return 1;
    }

    /// <summary>
    /// Rows are indexed by AttributeTypeEnum and columns by AttributeEnum, so the order of rows and
    /// columns must match those enums.
    /// </summary>
    private static float[,] multipliers = new float[,]
    {
        //attributes:      (hp)   (atk)   (spd)  (rec)
        { 1f,     1f,     1f,     1f     }, //no type
        { 1.15f,  .95f,   .95f,   .975f  }, //attack
        { .95f,   1.15f,  .95f,   .975f  }, //speed
        { .95f,   .95f,   1.20f,  .975f  }, //intel
        { .95f,   .95f,   .95f,   1.075f }, //def
        { 1.30f,  .90f,   .90f,   .95f   }, //tank
        { .90f,   1.30f,  .90f,   .95f   }, //DPS
        { .90f,   .90f,   1.30f,  .95f   }, //mage
        { .90f,   .90f,   .90f,   1.125f }, //balanced
    };

    public UserUnitData Clone()
    {
        // Shallow copy; the fields are value types or strings, so the copy does not share mutable
        // state.
        var clone = this.MemberwiseClone() as UserUnitData;
        return clone;
    }
    #region Methods
    /// <summary> Calculates the fraction of exp gained toward the next level. </summary>
    public float CalculateExpPercentageToReachNxtLvl(int expCurve, int maxLvl)
    {
        var lvl = 1;
        var curLvlExp = 0;
        CalculateCurLvlAndExp(Exp, expCurve, maxLvl, ref lvl, ref curLvlExp);
        return curLvlExp / (float)ExpRequiredToReachNextLevel(lvl, expCurve);
    }

    /// <summary> Calculates the unit's level based on accumulated experience. </summary>
    public int CalculateCurLvl(int expCurve, int maxLvl)
    {
        var lvl = 1;
        var curLvlExp = 0;
        CalculateCurLvlAndExp(Exp, expCurve, maxLvl, ref lvl, ref curLvlExp);
        return lvl;
    }

    /// <summary> Calculates the unit's current level exp based on the total exp accumulated. </summary>
    public int CalculateCurLvlExp(int expCurve, int maxLvl)
    {
        var lvl = 1;
        var curLvlExp = 0;
        CalculateCurLvlAndExp(Exp, expCurve, maxLvl, ref lvl, ref curLvlExp);
        return curLvlExp;
    }

    /// <summary> Calculates the exp still required to reach the next level. </summary>
    public int CalculateCurExpRequiredToReachNextLevel(int expCurve, int maxLvl)
    {
        var lvl = 1;
        var curLvlExp = 0;
        CalculateCurLvlAndExp(Exp, expCurve, maxLvl, ref lvl, ref curLvlExp);
        return ExpRequiredToReachNextLevel(lvl, expCurve) - curLvlExp;
    }

    /// <summary> Sets the unit exp to correspond to the given level. </summary>
    public void SetExpToLvl(int lvl, int expCurve, int maxLvl)
    {        
        for (int i = 1; i < lvl; ++i){
            // Each step adds the exp left to the next level onto the existing Exp, so the result
            // is level lvl only when starting from a level-1 unit with 0 exp.
            Exp += CalculateCurExpRequiredToReachNextLevel(expCurve, maxLvl);
        }
    }

    /// <summary>
    /// Calculates the an in game unit's level based on it's exp stored, and returns it's exp in that level.
    /// Since unit level is dynamically calculated now, every change to the data of the mechanics here will affect ALL units on updates.
    /// </summary>
    public static void CalculateCurLvlAndExp(int totalExp, int expCurve, int maxLvl, ref int lvl, ref int expAtLvl)
    {
        // A curve of 0 or less is treated as 1, so each level still costs at least 1 exp and the
        // loop ends.
        if (expCurve <= 0) expCurve = 1;
        lvl = 1;
        expAtLvl = totalExp;
        int expRequired;
        while (expAtLvl >= (expRequired = ExpRequiredToReachNextLevel(lvl, expCurve)))
        {
            // At max level the exp left over is discarded, so the level never goes above maxLvl.
            if (lvl == maxLvl)
            {
                expAtLvl = 0;
                return;
            }
            expAtLvl -= expRequired;
            lvl++;
        }
    }

    /// <summary> Returns the exp required to reach the next level, based on the unit's curve exp multiplier. </summary>
    public static int ExpRequiredToReachNextLevel(int curLvl, int expCurve)
    {
        // Level 1 costs just expCurve, since 0 to any positive power is 0. With curve 10, level 2
        // costs floor(2.929 × 1 × 10 + 10) = 39.
        return Mathf.FloorToInt(2.929f * Mathf.Pow(curLvl - 1, 1.478f) * expCurve + (expCurve));
    }

    /// <summary> Calculates a skill's level based on the current exp. </summary>
    public static int CalculateCurSkillLvl(int totalExp, int maxLvl)
    {
        // Skill exp 0 gives level 1, each exp point adds one level, and the result is capped at
        // maxLvl.
        var lvl = Mathf.Clamp(totalExp + 1, 1, maxLvl);
        return lvl;
    }

    #endregion

    public static float GetAttrTypeMultiplier(AttributeEnum attribute, AttributeTypeEnum unitType)
    {   
        int i = (int)unitType;
        int j = (int)attribute;
        return multipliers[i, j];
    }
}
