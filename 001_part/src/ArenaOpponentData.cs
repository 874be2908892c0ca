/*
 * Holds one arena opponent as parsed from JSON, with the server's "_id" key mapped to MongoId. It
 * derives two values: a level computed from total Exp by UserProgress, and a league index found by
 * matching Rank and Rating against the weekly rewards list on the ArenaService singleton.
 */
using Newtonsoft.Json;

[System.Serializable]
public class ArenaOpponentData {

    [JsonProperty("_id")]
    public string               MongoId;

    public string               Name;
    public int                  Exp;
    public int                  ArenaWins;
    public int                  Rank;
    public int                  Rating;
    public bool                 Defeated;
    public bool                 DefeatedBy;

    public UserUnitData[]       ArenaDefenseTeam;       // Full Data Returned by server
    
    //————————————————————————————————————————————————————————————————————————————————————

    public int CalculateCurLvl(){
        int curLvl = 1;
        int curExp = 0;

        // Only the level is returned; the experience within that level, written to curExp, is
        // dropped.
        UserProgress.CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        return curLvl;
    }

    public int League
    {
        get
        {
            if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList == null) {
                return 0;
            }

            // Scans from the last tier down and returns the first index where ReqRank is 0 or at
            // least Rank and ReqRating is at most Rating. For example, Rank 5 and Rating 2100
            // against tier 2 needing rank 10 and rating 2000 returns 2. No match returns 0, as a
            // null list does.
            for (int i = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count - 1; i >= 0; i--)
            {
                ArenaWeeklyRewards rewards = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[i];
                if ((Rank <= rewards.ReqRank || rewards.ReqRank == 0) && (Rating >= rewards.ReqRating))
                {
                    return i;
                }
            }

            return 0;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————
}
