/*
 * Mail message deserialized with Newtonsoft.Json; "_id" fills MongoId, and Timestamp reads the
 * id's first eight hex digits as a cached number.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class MailData 
{
	[JsonProperty(PropertyName = "_id")]
	public string MongoId;
	public string Title;
	public string Body;
	public RewardData Reward;
	public int ExpiryTime;
    public int SortPriority;
	
	private int _timestampCache = -1;
	
	/// <summary>
	/// A null id yields 0; an id shorter than eight characters makes Substring throw.
	/// </summary>
	[JsonIgnore]
	public int Timestamp { get { if (_timestampCache < 0) { _timestampCache = MongoId == null ? 0 : System.Convert.ToInt32(MongoId.Substring(0, 8), 16); } return _timestampCache; } }
}
