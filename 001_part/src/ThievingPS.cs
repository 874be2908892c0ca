/*
 * When this unit leaves the game while still alive, it takes a share of the player's earned coins.
 * It shows a coin effect at the coins counter for the amount taken.
 */
using UnityEngine;

// Prefix: PS => Passive Skill
public class ThievingPS : PassiveSkillBase
{
    public CurrencyDropEffect CurrencyPrefab;
    public float PercentToSteal = 2.0f;
    public float GainPerLvl = 0.2f;
    
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Steals " + (PercentToSteal + GainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of the Battler's collected coins when unit runs away";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.OnRemoveFromGame +=
            (UnitEntity obj) =>
            {
                // A CurHp above 0 means the unit left without dying, so the steal only runs on
                // escape and not on defeat.
                if (obj.CurHp > 0)
                {
                    // The value is negated to a loss, and Floor rounds the loss down. For example,
                    // 150 coins at a 0.05 rate gives 7.5, then 7, then -7.
                    int numToSteal = -Mathf.FloorToInt(CoreGameManager.Earnings.CoinsEarned * (PercentToSteal + GainPerLvl * (skillLvl - 1)));
                    Vector3 currencyPosition = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGainedTextMesh.transform.parent.GetComponentInChildren<tk2dSprite>().transform.position;
                    // The coin effect spawns 15 above the counter's sprite and 21 toward the
                    // camera on z.
                    GameObject instance = ObjectPoolManager.InstantiateGO(CurrencyPrefab.gameObject, currencyPosition + new Vector3(0.0f, 15.0f, -21.0f), Quaternion.identity);
                    CurrencyDropEffect currency = instance.GetComponent<CurrencyDropEffect>();
                    currency.Activate(CurrencyDropEffect.CurrencyType.Coin, numToSteal, 12.0f);

                    CoreGameManager.Instance.AddCoins(numToSteal);
                }
            };
    }
}
