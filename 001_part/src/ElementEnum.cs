/// <summary>
/// Unit elements. SolvaraColor.ElementColor1/2 and ExplosionEntity's spikes are indexed by the value, so keep the order.
/// </summary>
public enum ElementEnum
{
	Fire,
	Water,
	Nature,
	Light,
	Dark
}
