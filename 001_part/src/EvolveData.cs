/*
 * Serializable evolution entry: the target unit number and its coin cost.
 */
using System;

[Serializable]
public class EvolveData {
	public int EvolveToUnitNum;
	public int CoinCost;
}
