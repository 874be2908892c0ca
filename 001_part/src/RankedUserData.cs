/*
 * Ranked-player records as parsed from JSON, with "_id" mapped to MongoId. ArenaHallOfFamerData
 * adds arena wins, rating and a League value that arrives as a stored number instead of being
 * computed the way ArenaOpponentData computes it.
 */
using Newtonsoft.Json;

[System.Serializable]
public class RankedUserData {

    [JsonProperty("_id")]
    public string               MongoId;

    public string               Name;
    public int                  Rank;
    public UserUnitData[]       LastVictoriousTeam;       // Full Data Returned by server

    //————————————————————————————————————————————————————————————————————————————————————
}


[System.Serializable]
public class ArenaHallOfFamerData : RankedUserData {

    public int                  ArenaWins;
    public int                  Rating;
    public int                  League;

    //————————————————————————————————————————————————————————————————————————————————————
}
