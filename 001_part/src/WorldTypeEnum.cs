/// <summary>
/// The kind of world a stage belongs to. The tutorial's world type is 0, the story.
/// </summary>
public enum WorldTypeEnum
{
	Story,
	Event,
	BattleTower
}
