/// <summary>
/// One arena league: what it takes to be in it, the weekly rewards it pays and what each match won
/// in it earns. The list is ordered from the lowest league up, and the index is the league number.
/// </summary>
[System.Serializable]
public class ArenaWeeklyRewards {

    public string               Name;
    public int                  ReqRating;
    /// <summary> 0 means no rank is required. </summary>
    public int                  ReqRank;
    public RewardData[]         Rewards;

    public int                  MatchWonCoins;
    public int                  MatchWonValor;
    public int                  MatchWonStamina;

    //————————————————————————————————————————————————————————————————————————————————————
}
