/*
 * Fills a stats pane with a unit's icon, lore, level, cost, HP/ATK/SPD/REC and experience. The
 * data can come from a unit definition plus a user's unit, from a definition alone as an unknown
 * unit, or from a battle unit entity. UpdateUIWithAddition derives the level from the user's total
 * experience and can preview added experience. It folds bless bonuses and stat deltas into integer
 * additions and passes them to UpdateUI(UnitData, ...), which computes each displayed stat. It
 * then colours the level and stats green or red to mark gains and losses.
 */
using UnityEngine;
using TMPro;
public class UnitStatsPane : SolvaraMonoBehaviour {
    [SerializeField]
    tk2dSprite IconSprite;
    public TextMeshPro LevelTextMesh;
    public TextMeshPro LoreTextMesh;
    [SerializeField]
    TextMeshPro CostTextMesh;
    [SerializeField]
    TextMeshPro HpTextMesh;
    [SerializeField]
    TextMeshPro AtkTextMesh;
    [SerializeField]
    TextMeshPro RecTextMesh;
    [SerializeField]
    TextMeshPro SpdTextMesh;
    [SerializeField]
    GameObject _expRootNode;
    [SerializeField]
    tk2dUIProgressBar ExpProgressBar;
    [SerializeField]
    TextMeshPro ExpToLvlTextMesh;


    [SerializeField]
    tk2dSlicedSprite _backgroundSlicedSprite;
    public tk2dSlicedSprite BackgroundSlicedSprite
    {
        get { return _backgroundSlicedSprite; }
    }

    public GameObject ExpRootNode { get { return _expRootNode; } }

    /// <summary>
    /// When additionalExp is positive the pane previews the level and experience after adding it.
    /// The level text turns green only if that preview reaches a higher level than the current one.
    /// </summary>
    public void UpdateUIWithAddition(UnitData unitGameData, UserUnitData userUnitData, int additionalExp = 0, float addHp = 0f, float addAtk = 0f, float addSpd = 0f, float addRec = 0f)
    {
        int currLevel = 0;
        int curLvlExp = 0;
        // Splits total experience into a level and the experience within that level, returned
        // through the ref arguments.
        UserUnitData.CalculateCurLvlAndExp(userUnitData.Exp, unitGameData.ExpCurve, unitGameData.MaxLvl, ref currLevel, ref curLvlExp);

        if (additionalExp > 0)
        {
            int newCurLevel = 0;
            int newCurLvlExp = 0;
            UserUnitData.CalculateCurLvlAndExp(userUnitData.Exp + additionalExp, unitGameData.ExpCurve, unitGameData.MaxLvl, ref newCurLevel, ref newCurLvlExp);

            // Each bless addition is floored after the delta is added. For example, HpBless 3 with
            // HPBlessMult 2.5 and addHp 1 gives floor(8.5) = 8 extra HP.
            UpdateUI(unitGameData, userUnitData.AttrType, newCurLevel, newCurLvlExp, Mathf.FloorToInt(userUnitData.HpBless * unitGameData.HPBlessMult + addHp), Mathf.FloorToInt(userUnitData.AtkBless * unitGameData.AtkBlessMult + addAtk), Mathf.FloorToInt(userUnitData.SpdBless * unitGameData.SpdBlessMult + addSpd), Mathf.FloorToInt(userUnitData.RecBless * unitGameData.RecBlessMult + addRec));
            LevelTextMesh.color = newCurLevel > currLevel ? SolvaraColor.Green : Color.white;
        }
        else
        {
            UpdateUI(unitGameData, userUnitData.AttrType, currLevel, curLvlExp, Mathf.FloorToInt(userUnitData.HpBless * unitGameData.HPBlessMult + addHp), Mathf.FloorToInt(userUnitData.AtkBless * unitGameData.AtkBlessMult + addAtk), Mathf.FloorToInt(userUnitData.SpdBless * unitGameData.SpdBlessMult + addSpd), Mathf.FloorToInt(userUnitData.RecBless * unitGameData.RecBlessMult + addRec));
            LevelTextMesh.color = Color.white;
        }

        // The colour follows only the sign of the passed delta, not the bless bonus, so a unit
        // with bless but zero delta stays white.
        HpTextMesh.color = (addHp == 0) ? Color.white : ((addHp > 0) ? SolvaraColor.Green : SolvaraColor.Red);
        AtkTextMesh.color = (addAtk == 0) ? Color.white : ((addAtk > 0) ? SolvaraColor.Green : SolvaraColor.Red);
        SpdTextMesh.color = (addSpd == 0) ? Color.white : ((addSpd > 0) ? SolvaraColor.Green : SolvaraColor.Red);
        RecTextMesh.color = (addRec == 0) ? Color.white : ((addRec > 0) ? SolvaraColor.Green : SolvaraColor.Red);
    }

    public void UpdateUI(UnitData unitGameData, AttributeTypeEnum attrType, int curLevel, int curLvlExp, int addHp = 0, int addAtk = 0, int addSpd = 0, int addRec = 0)
    {
        var spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitGameData.Id);
        if (IconSprite != null)
            IconSprite.SetSprite(spriteCollection, unitGameData.Id.ToString());
        if (LoreTextMesh != null)
            LoreTextMesh.text = LoreTextMesh != null ? unitGameData.Lore : string.Empty;
        if (LevelTextMesh != null)
            LevelTextMesh.text = curLevel + "/" + unitGameData.MaxLvl;
        if (CostTextMesh != null)
            CostTextMesh.text = unitGameData.Cost.ToString();
        // Each stat is base plus gain for every level above 1, times the attribute multiplier,
        // plus the addition, then floored. For example, HPBase 100, HPGain 10, level 5 and
        // multiplier 1.2 give (100+40)*1.2 = 168 before addHp.
        int hp = Mathf.FloorToInt((unitGameData.HPBase + unitGameData.HPGain * (curLevel - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, attrType) + addHp);
        HpTextMesh.text = hp.ToString();
        int atk = Mathf.FloorToInt((unitGameData.AtkBase + unitGameData.AtkGain * (curLevel - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, attrType) + addAtk);
        AtkTextMesh.text = atk.ToString();
        int spd = Mathf.FloorToInt((unitGameData.SpdBase + unitGameData.SpdGain * (curLevel - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, attrType) + addSpd);
        SpdTextMesh.text = spd.ToString();
        int rec = Mathf.FloorToInt((unitGameData.RecBase + unitGameData.RecGain * (curLevel - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, attrType) + addRec);
        RecTextMesh.text = rec.ToString();

        if (ExpProgressBar != null || ExpToLvlTextMesh != null)
        {
            // Below the cap the text reads exp/required and the bar shows their ratio, e.g. 30 of
            // 120 gives 0.25.
            if (curLevel < unitGameData.MaxLvl)
            {
                var reqExp = UserUnitData.ExpRequiredToReachNextLevel(curLevel, unitGameData.ExpCurve);
                ExpToLvlTextMesh.text = curLvlExp + "/" + reqExp;
                ExpProgressBar.Value = (float)curLvlExp / reqExp;
            }
            else
            {
                // At or above the cap the text shows the required amount over itself and the bar
                // is full, whatever curLvlExp holds.
                var reqExp = UserUnitData.ExpRequiredToReachNextLevel(curLevel, unitGameData.ExpCurve);
                ExpToLvlTextMesh.text = reqExp + "/" + reqExp;
                ExpProgressBar.Value = 1f;
            }
        }
    }

    public void UpdateUIUnknown(UnitData unitGameData)
    {
        // Uses the sprite collection for unit id 1 and the "unknown" sprite. Lore, experience and
        // text colours are left as they were.
        var spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
        IconSprite.SetSprite(spriteCollection, "unknown");
        CostTextMesh.text = HpTextMesh.text = AtkTextMesh.text = SpdTextMesh.text = RecTextMesh.text = "???";
        LevelTextMesh.text = "1/" + unitGameData.MaxLvl;
    }

    public void UpdateUI(UnitEntity unitEntity)
    {
        var spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitEntity.AssignedUnitData.Id);
        IconSprite.SetSprite(spriteCollection, unitEntity.AssignedUnitData.Id.ToString());
        // Max keeps the denominator from being lower than the level, e.g. level 12 with MaxLvl 10
        // shows "12/12".
        LevelTextMesh.text = unitEntity.Level + "/" + Mathf.Max(unitEntity.Level, unitEntity.AssignedUnitData.MaxLvl);
        CostTextMesh.text = unitEntity.AssignedUnitData.Cost.ToString();

        HpTextMesh.text = unitEntity.TotHp.ToString();
        // Each total is compared with its matching U value: equal is white, higher is green, lower
        // is red.
        if (unitEntity.TotHp == unitEntity.UHp)
            HpTextMesh.color = Color.white;
        else if (unitEntity.TotHp > unitEntity.UHp)
            HpTextMesh.color = SolvaraColor.Green;
        else
            HpTextMesh.color = SolvaraColor.Red;

        AtkTextMesh.text = unitEntity.TotAtk.ToString();
        if (unitEntity.TotAtk == unitEntity.UAtk)
            AtkTextMesh.color = Color.white;
        else if (unitEntity.TotAtk > unitEntity.UAtk)
            AtkTextMesh.color = SolvaraColor.Green;
        else
            AtkTextMesh.color = SolvaraColor.Red;

        RecTextMesh.text = unitEntity.TotRec.ToString();
        if (unitEntity.TotRec == unitEntity.URec)
            RecTextMesh.color = Color.white;
        else if (unitEntity.TotRec > unitEntity.URec)
            RecTextMesh.color = SolvaraColor.Green;
        else
            RecTextMesh.color = SolvaraColor.Red;

        SpdTextMesh.text = unitEntity.TotSpd.ToString();
        if (unitEntity.TotSpd == unitEntity.USpd)
            SpdTextMesh.color = Color.white;
        else if (unitEntity.TotSpd > unitEntity.USpd)
            SpdTextMesh.color = SolvaraColor.Green;
        else
            SpdTextMesh.color = SolvaraColor.Red;
    }
}
