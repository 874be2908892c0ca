/// <summary>
/// How a battle is played: alone against creeps (Story), together (Coop), or against another player's team.
/// </summary>
public enum GameModeEnum
{
	Story,
	Coop,
	Duel,
	Arena
}
