/// <summary>
/// A co-op leaderboard entry, ranked by the number of co-op games played.
/// </summary>
[System.Serializable]
public class CoOpRankedUserData : RankedUserData {

    public int                  NumOfCoOp;

    //————————————————————————————————————————————————————————————————————————————————————
}
