/*
 * Serializable unit definition read from JSON, where "_id" maps to Id. It holds asset bundle ids
 * with their versions, base stats with gain values and bless multipliers, skill names, and fusion,
 * sale and evolution values.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class UnitData : EntityData {
    [JsonProperty(PropertyName = "_id")]
    public int Id;
    public int PortraitBundle;
    public int PortraitBundleVersion;
    public int IconBundle;
    public int IconBundleVersion;
    public int CreepBundle;
    public int CreepBundleVersion;
    public int DiscBundle;
    public int DiscBundleVersion;
    public int SSBundleVersion;
    public int FSBundleVersion;
    public int PSBundleVersion;
    public string Name;
    public ElementEnum Elem;
    public string Race;
    public int Rarity;
    public int Cost;
    public int MaxLvl;
	public int Radius;
    public int HPBase;
    public float HPGain;
    public int AtkBase;
    public float AtkGain;
    public int SpdBase;
    public float SpdGain;
    public int RecBase;
    public float RecGain;
    public string SS;
    public string FS;
	public string[] Passives;
	/// <summary>
	/// These defaults apply when the JSON omits the field: ExpCurve is 100 and both sell values are
	/// 0.
	/// </summary>
	public int ExpCurve = 100;
    public float HPBlessMult;
    public float AtkBlessMult;
    public float SpdBlessMult;
    public float RecBlessMult;
    public string HitEffect;
	public int FusionExp;
	public int SellValue = 0;
	public int SellValueLvl = 0;
	public EvolveData[] EvolvedForms;
	public int IsToastWhenSummon;
	public int IsToastWhenCapture;
	public string Lore;
}
