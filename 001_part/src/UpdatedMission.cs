/// <summary>
/// Progress of a self-recording mission changed on the client, sent with a stage result.
/// </summary>
[System.Serializable]
public class UpdatedMission {
    public int Id;
    public int CurValue;
}
