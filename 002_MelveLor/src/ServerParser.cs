/*
 * Holds tracking and purchase values, and parses a Unity WWW response into any Result subtype.
 * TrackingResult's settable properties mirror the parameter names of HookPlugin's native calls, so
 * one object can carry the arguments for login, screen, level, achievement and purchase tracking.
 * Its other properties are get-only and read private fields that only code inside the class can
 * assign. WWWParser.Parse creates an empty result and lets that object fill itself from the
 * response.
 */
using UnityEngine;

namespace MelveLor
{
	public class TrackingResult
	{
		public string Game_ID {get;set;}
		public string App_Name {get;set;}
		public string AppId_Android {get;set;}
		public string App_ID {get;set;}
		public string versionAndroid {get;set;}
		public string currency {get;set;}

		/// <summary>
		/// Get-only: the value comes from the private field mUrl.
		/// </summary>
		public string url{get{return this.mUrl;}}

		public string userName {get;set;}
		public string countryCode {get;set;}
		public string title{get{return this.mTitle;}}

		public string screenName {get;set;}
		public string levelName {get;set;}
		public int levelNumber {get;set;}
		public string achievementName {get;set;}
		public string achievementReward{get;set;}

		public string itemID{get{return this.mItemID;}}
		public float priceItem{ get{ return this.mPriceItem;}}
		public float cost{ get {return this.mCost;}}

		/// <summary>
		/// These six purchase properties line up, in meaning and name, with purchaseTracking's
		/// parameters.
		/// </summary>
		public string transaction_id {get;set;}
		public string exchange_option_type {get;set;}
		public string exchange_option_identifier {get;set;}
		public double fenroria_token_value {get;set;}
		public int quantity {get;set;}
		public bool is_free {get;set;}
		public string segregation {get;set;}

		private string mUrl, mTitle, mItemID;
		private float mPriceItem, mCost;

		/// <summary>
		/// These getters expose the private key, app and version fields through names ending in IP.
		/// </summary>
		public string privateKeyIP{get{return this.privateKey;}}
		public string publicKeyIP{get{return this.publicKey;}}
		public string notifyUrlIP{get{return this.notifyUrl;}}
		public string appIdIP{get{return this.appId;}}
		public string versionIP{get{return this.version;}}
		public string waresName{get{return this.mWaresName;}}

		private string privateKey, publicKey, notifyUrl, appId, version, mWaresName;

		public TrackingResult ()
		{
		}
	}

	public class WWWParser
	{
		/// <summary>
		/// The new() constraint allows the parameterless construction. TryParse then reads the
		/// response into the new object. The instance is returned whether or not parsing worked, so
		/// callers must check the object itself.
		/// </summary>
		public static T Parse<T>(WWW www) where T : Result, new()
		{
			T result = new T ();
			result.TryParse (www);

			return result;
		}
	}
}
