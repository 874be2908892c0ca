/// <summary>
/// Blazing Burst with spores: the same bursts around the caster, kept as its own skill asset so
/// FullBloomSS can load it by name and fire its bursts at random spots.
/// </summary>
public class SporeBurstFS : BlazingBurstFS
{
}
