/*
 * Holds a unit's stat modifiers. Additive bonuses default to 0 and multipliers to 1, except
 * DmgReductionMult, which starts at 0. Critical damage defaults to 2, and the push and speed-loss
 * factors default to the private constants. Stack fields count as on when above zero, as IsFlying
 * reads FlyingStack and StatusController.Add reads StatusImmuneStack.
 */
using System;

[Serializable]
public class StatusParameters
{
	private static readonly float PUSH_STRENGTH_MULTIPLER = 0.55f;

	private static readonly float VEL_LOSS_PER_ATK_MULTIPLIER = 0.8f;

	private static readonly float VEL_LOSS_PER_WALL_HIT_MULTIPLIER = 0.9f;

	public int AtkBonus;

	public int HpBonus;

	public int SpdBonus;

	public int RecBonus;

	public float AtkMult = 1f;

	public float HpMult = 1f;

	public float SpdMult = 1f;

	public float RecMult = 1f;

	public float CriticalPctChance;

	public float CriticalDmgPct = 2f;

	public int FlyingStack;

	public int StatusImmuneStack;

	public int DmgImmuneStack;

	public int StunStack;

	public int GroundedStack;

	public int FesterStack;

	public int DmgBonus;

	public int FSDmgBonus;

	public int StrikeDmgBonus;

	public int DmgReduction;

	public float DmgReductionMult;

	public float DmgMult = 1f;

	public float FSDmgMultiplier = 1f;

	public float FSMultiplier = 1f;

	public float StrikeDmgMultiplier = 1f;

	public float SpeedMultPerEnemyHit = VEL_LOSS_PER_ATK_MULTIPLIER;

	public float SpeedLossPerWallHit = VEL_LOSS_PER_WALL_HIT_MULTIPLIER;

	public float FriendPushStrength = PUSH_STRENGTH_MULTIPLER;

	public bool AffectedByAura;

	public bool Machine;

	public bool IsFlying => FlyingStack > 0;
}
