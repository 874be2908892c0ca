/*
 * Asset with the connection type, release region, build number and server addresses that
 * GameGlobals reads; values saved in the asset override these field defaults.
 */
using UnityEngine;

[System.Serializable]
public class GameGlobalsSO : ScriptableObject 
{
    public ServerTypeEnum ConnectionType;
    public ReleaseRegion Region;
    public string PhotonBuildString;

    public string LiveWebServerAddr = "https://game-server.example/carom/";
    public string ChinaWebServerAddr = "https://game-server.example/carom/";
    public string MiddleEastWebServerAddr = "https://game-server.example/carom/";
    public string StagingWebServerAddr = "http://game-server.example/staging/carom/";

    public string ChatServerStaging = "http://game-server.example/carom/";
    public string ChatServerLive = "http://game-server.example/carom/";
    public string ChatServerChina = "http://game-server.example/carom/";
    public string ChatServerMENA = "http://game-server.example/carom/";

    public int Build = 1;
}
