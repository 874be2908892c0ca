/// <summary>
/// A battle tower leaderboard entry: the furthest stage reached and the turns taken to get there.
/// </summary>
[System.Serializable]
public class BattleTowerRankedUserData : RankedUserData {

    public int                  Exp;
    public int                  StageNum;
    public int                  TurnsTaken;

    //————————————————————————————————————————————————————————————————————————————————————

    public int CalculateCurLvl(){
        int curLvl = 1;
        int curExp = 0;

        UserProgress.CalculateCurLvlAndExp(Exp, out curLvl, out curExp);

        return curLvl;
    }

    //————————————————————————————————————————————————————————————————————————————————————
}
