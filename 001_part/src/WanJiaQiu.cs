/*
 * A player disc in a turn-based flick battle. Its stats are built from base values, level gain, an
 * attribute multiplier, bless points and status modifiers. On its turn the disc launches at a
 * speed taken from those stats. A fixed-step enumerator then switches its drag between moving,
 * braking and stationary values until it stops. Trigger callbacks handle contact with allies
 * (friendship skill and push), enemies (bounce and strike damage), walls (reflection and speed
 * loss) and deposits. Team HP lives on CoreGameManager per team, and Init must run before
 * InitSkillAndStatus, because only Init sets _userUnitData.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[SelectionBase]
public partial class WanJiaQiu : UnitEntity
{
	/// <summary>
	/// Exposed through ColliderCast. Init sets its radius to 0.9 times the unit radius through a
	/// SphereCollider cast, so it is expected to be a SphereCollider.
	/// </summary>
	[SerializeField]
	protected Collider _colliderCast;

	/// <summary>
	/// Init gives it a depth offset per unit index. In Arena and Duel, discs not on the local team
	/// get the remote highlight, tinted red and spinning.
	/// </summary>
	[SerializeField]
	private tk2dSprite _glowSprite;

	/// <summary>
	/// Shows either the seconds left in the turn or a "P&lt;n&gt;" player label, placed at the
	/// bottom edge of the disc.
	/// </summary>
	[SerializeField]
	private TextMeshPro _playerIdxTextMesh;

	/// <summary>
	/// Played by Init only for units whose rarity is 5 or higher.
	/// </summary>
	[SerializeField]
	private ParticleSystem _rarity5ParticleSys;

	/// <summary>
	/// Indexed by the unit's element value. Init instantiates the matching prefab and parents it to
	/// this disc.
	/// </summary>
	[SerializeField]
	private TrailRenderer[] _trailPrefabs;

	/// <summary>
	/// Played on every wall bounce in OnTriggerEnter, whichever disc is active.
	/// </summary>
	[SerializeField]
	protected AudioClip _wallBounceSfx;

	/// <summary>
	/// Played by AttackMove only once the power is positive.
	/// </summary>
	[SerializeField]
	protected AudioClip _strikeInitSfx;

	/// <summary>
	/// Played for each strike the active disc lands, and also read by other code through
	/// StrikeHitSfx.
	/// </summary>
	[SerializeField]
	protected AudioClip _strikeHitSfx;

	/// <summary>
	/// Set by Init. Every stat getter reads AttrType and the bless values from it, so the getters
	/// need Init to have run first.
	/// </summary>
	private UserUnitData _userUnitData;

	/// <summary>
	/// Starts empty so the loop in IsActive works before InitSkillAndStatus replaces it with the
	/// passives that loaded.
	/// </summary>
	private PassiveSkillBase[] _passiveSkills = new PassiveSkillBase[0];

	/// <summary>
	/// Stays null when the unit has no friendship skill name or its asset fails to load.
	/// </summary>
	private FriendshipSkillBase _friendshipSkill;

	/// <summary>
	/// Stays null without a special skill. The cooldown setter ignores writes while it is null.
	/// </summary>
	private SpecialSkillBase _specialSkill;

	/// <summary>
	/// True means no launch is pending. It starts true, UpdateStartTurn clears it only for the
	/// active disc, and AttackMove sets it again.
	/// </summary>
	private bool _attackMoveYetOnCurTurn = true;

	/// <summary>
	/// Limits friendship activation to once per turn. UpdateStartTurn clears it.
	/// </summary>
	private bool _isFriendshipSkillActivated;

	/// <summary>
	/// Turns left before the special skill can fire. It is decremented in UpdateStartTurn and reset
	/// by ActivateSpecialSkill.
	/// </summary>
	private ObscuredInt _ssCooldown = 0;

	/// <summary>
	/// Seconds of low-drag gliding before braking drag takes over. A negative value means braking
	/// from the first step.
	/// </summary>
	private float _moveTime;

	/// <summary>
	/// Advanced by AttackMoveDragCoroutine each fixed step. While it is still 0, OnTriggerStay
	/// treats an enemy overlap as a strike.
	/// </summary>
	private float _moveTimeElapsed;

	private SphereCollider _sphereCollider;

	/// <summary>
	/// Loaded from Resources under "hitFx/" plus the unit's hit effect name. When it is null,
	/// strikes spawn no effect.
	/// </summary>
	private GameObject _hitPrefab;

	private TrailRenderer _trailRender;

	/// <summary>
	/// Reset at each turn start. It counts wall bounces and strikes toward the owner's one-turn
	/// ricochet record.
	/// </summary>
	private int _oneTurnRiccochetCount;

	/// <summary>
	/// Shared by all discs and reset by every Init call. It counts friendship activations across
	/// the whole team for the record check in ActivateFriendSkill.
	/// </summary>
	private static int _oneStageMostFriendsActivated = 0;

	/// <summary>
	/// OnTriggerEnter ignores contacts while the fixed-update frame count is at or below this
	/// value. A bounce sets it to the next frame so the same overlap is not handled twice.
	/// </summary>
	[NonSerialized]
	public int PhysicsIgnoreFrame = -1;

	/// <summary>
	/// Glide drag of a launched disc. AttackMove lowers it when the speed stat exceeds the cap.
	/// </summary>
	public static readonly float DRAG_MOVING = 0.5f;

	/// <summary>
	/// Applied once the move time is spent or the speed falls below 700 (squared 490000).
	/// </summary>
	private static readonly float DRAG_BRAKING = 5f;

	/// <summary>
	/// Drag for discs that are not moving this turn, and the drag every glide ends on.
	/// </summary>
	private static readonly float DRAG_STATIONARY = 3f;

	/// <summary>
	/// Added to the speed stat before clamping to the 200..550 range.
	/// </summary>
	public static readonly int BASE_SPD_TO_VEL = 100;

	/// <summary>
	/// Converts clamped speed into velocity units. The 550 cap gives 550 * 11.5 = 6325.
	/// </summary>
	public static readonly float ATTACK_MOVE_SPD_TO_VEL_MULTIPLER = 11.5f;

	/// <summary>
	/// 700 squared. Below this speed the braking drag applies even inside the move time.
	/// </summary>
	private static readonly float BRAKING_SQR_MAGNITUDE = 490000f;

	/// <summary>
	/// 15 squared. Below this speed the glide ends with velocity zeroed, and IsActive no longer
	/// reports motion.
	/// </summary>
	private static readonly float STOP_SQR_MAGNITUDE = 225f;

	public static readonly float HIT_EFFECT_Z_LAYER = -5f;

	/// <summary>
	/// Move time in seconds is TotSpd / 275 - 0.75, scaled by power.
	/// </summary>
	private static readonly float SPD_TO_MOVE_TIME_SEC = 275f;

	private static readonly float BASE_MOVE_TIME = -0.75f;

	public static readonly int MIN_SPD = 200;

	public static readonly int MAX_SPD = 550;

	/// <summary>
	/// Drag is cut by this much for each speed point above MAX_SPD. Example: 150 points over gives
	/// 0.0375 less.
	/// </summary>
	private static readonly float DRAG_REDUCTION_OVER_MAX_SPD = 0.00025f;

	/// <summary>
	/// Filled on first access through the rigidbody property.
	/// </summary>
	private Rigidbody _cachedRigidbody;

	/// <summary>
	/// Lets the "Pn" label be written once instead of on every call. It is cleared while the
	/// countdown is shown.
	/// </summary>
	private bool _isTextmeshDisplayingPlayerIdx;

	/// <summary>
	/// Last second written, so the text is rewritten only when the count changes.
	/// </summary>
	private int _secsLeftDisplay;

	/// <summary>
	/// Turn number of the last push. Starting at -1 lets a disc be pushed on any turn number 0 or
	/// above.
	/// </summary>
	private int _lastPushedTurn = -1;

	/// <summary>
	/// Rendered frame of the last creep contact of a non-active disc. The snap-out in
	/// OnTriggerEnter runs only when more than 5 frames have passed since then.
	/// </summary>
	private int _lastOverlapCheckFrame = -1;

	/// <summary>
	/// The drag enumerator registered with CoreGameFixedUpdateController. A new launch removes the
	/// old one first so two enumerators never set drag at once.
	/// </summary>
	private IEnumerator _fixedUpdateEnumerator;

	/// <summary>
	/// Null when no hit effect asset loaded.
	/// </summary>
	public GameObject HitPrefab
	{
		get
		{
			return this._hitPrefab;
		}
	}

	public AudioClip StrikeHitSfx
	{
		get
		{
			return this._strikeHitSfx;
		}
	}

	public float TimeElapsed
	{
		get
		{
			return this._moveTimeElapsed;
		}
	}

	/// <summary>
	/// Setting this true without calling ActivateFriendSkill blocks activation for the rest of the
	/// turn.
	/// </summary>
	public bool IsFriendshipSkillActivated
	{
		get
		{
			return this._isFriendshipSkillActivated;
		}
		set
		{
			this._isFriendshipSkillActivated = value;
		}
	}

	public override Collider ColliderCast
	{
		get
		{
			return this._colliderCast;
		}
	}

	public TrailRenderer Trail
	{
		get
		{
			return this._trailRender;
		}
	}

	/// <summary>
	/// Hides the inherited rigidbody with a cached lookup. It retries the lookup while the cached
	/// value is still null.
	/// </summary>
	public new Rigidbody rigidbody
	{
		get
		{
			if (this._cachedRigidbody == null)
			{
				this._cachedRigidbody = base.rigidbody;
			}
			return this._cachedRigidbody;
		}
	}

	/// <summary>
	/// The base value is scaled by the HP attribute multiplier, then HP bless times HPBlessMult is
	/// added and the sum floored. Results above 100000 quit the application.
	/// </summary>
	public override int UHp
	{
		get
		{
			int num = Mathf.FloorToInt((float)base.UHp * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, this._userUnitData.AttrType) + (float)this._userUnitData.HpBless * AssignedUnitData.HPBlessMult);
			if (num > 100000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	public override int TotHp
	{
		get
		{
			int num = 0;
			// Level scaling: HPBase 1000 and HPGain 20 at level 11 give 1000 + 20 * 10 = 1200.
			int num2 = this._unitData.HPBase + Mathf.FloorToInt((float)this._unitData.HPGain * (float)((int)this._unitLvl - 1));
			num2 = Mathf.FloorToInt((float)num2 * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, this._userUnitData.AttrType));
			num2 += Mathf.FloorToInt((float)this._userUnitData.HpBless * AssignedUnitData.HPBlessMult);
			num += num2;
			// A flat status bonus comes first, then (HpMult - 1) times num2. With num2 1200 and
			// HpMult 1.25 that adds 300. Each percentage bonus uses num2, not the running total,
			// so the bonuses add rather than compound.
			num += this.StatusControl.Parameters.HpBonus;
			num += Mathf.FloorToInt((float)num2 * (this.StatusControl.Parameters.HpMult - 1f));
			// The setup HP bonus applies only to the local player's team.
			if (CoreGameManager.Setup.TeamIdx == this._teamIdx)
			{
				num += Mathf.FloorToInt((float)num2 * CoreGameManager.Setup.HpBonusMultiplier);
			}
			// Arena and Duel add a level-based bonus from ArenaService. The local team uses the
			// user's current progression level, and the other team uses OpponentLevel.
			if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
			{
				if (CoreGameManager.Setup.TeamIdx == this._teamIdx)
				{
					num += Mathf.FloorToInt((float)num2 * ArenaService.Instance.CalBonusHpMultiplier(PersistentDataController.Instance.User.Progression.CalculateCurLvl()));
				}
				else
				{
					num += Mathf.FloorToInt((float)num2 * ArenaService.Instance.CalBonusHpMultiplier(CoreGameManager.Setup.OpponentLevel));
				}
			}
			return num;
		}
	}

	public override int UAtk
	{
		get
		{
			// Same scheme as UHp with the ATK multiplier and ATK bless. Results above 10000 quit
			// the application.
			int num = Mathf.FloorToInt((float)base.UAtk * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, this._userUnitData.AttrType) + (float)this._userUnitData.AtkBless * AssignedUnitData.AtkBlessMult);
			if (num > 10000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	/// <summary>
	/// Same layering as TotHp, without the arena term. The result is floored at 0.
	/// </summary>
	public override int TotAtk
	{
		get
		{
			int num = 0;
			int num2 = this._unitData.AtkBase + Mathf.FloorToInt((float)this._unitData.AtkGain * (float)((int)this._unitLvl - 1));
			num2 = Mathf.FloorToInt((float)num2 * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, this._userUnitData.AttrType));
			num2 += Mathf.FloorToInt((float)this._userUnitData.AtkBless * AssignedUnitData.AtkBlessMult);
			num += num2;
			num += this.StatusControl.Parameters.AtkBonus;
			num += Mathf.FloorToInt((float)num2 * (this.StatusControl.Parameters.AtkMult - 1f));
			if (CoreGameManager.Setup.TeamIdx == this._teamIdx)
			{
				num += Mathf.FloorToInt((float)num2 * CoreGameManager.Setup.AtkBonusMultiplier);
			}
			// Stops a negative AtkBonus, or an AtkMult below 1, from driving attack below zero.
			num = Mathf.Max(num, 0);
			return num;
		}
	}

	public override int USpd
	{
		get
		{
			// AttackMove uses this for launch speed and Push uses it as the divisor. Results above
			// 10000 quit the application.
			int num = Mathf.FloorToInt((float)base.USpd * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, this._userUnitData.AttrType) + (float)this._userUnitData.SpdBless * AssignedUnitData.SpdBlessMult);
			if (num > 10000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	/// <summary>
	/// Floored at 0 before the 10000 check. It drives move time, push strength and
	/// SetVelocityMultBasedOnMax.
	/// </summary>
	public override int TotSpd
	{
		get
		{
			int num = 0;
			int num2 = this._unitData.SpdBase + Mathf.FloorToInt((float)this._unitData.SpdGain * (float)((int)this._unitLvl - 1));
			num2 = Mathf.FloorToInt((float)num2 * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, this._userUnitData.AttrType));
			num2 += Mathf.FloorToInt((float)this._userUnitData.SpdBless * AssignedUnitData.SpdBlessMult);
			num += num2;
			num += this.StatusControl.Parameters.SpdBonus;
			num += Mathf.FloorToInt((float)num2 * (this.StatusControl.Parameters.SpdMult - 1f));
			num = Mathf.Max(num, 0);
			if (num > 10000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	public override int URec
	{
		get
		{
			// Same scheme with the REC multiplier and REC bless, including the 10000 quit check.
			int num = Mathf.FloorToInt((float)base.URec * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, this._userUnitData.AttrType) + (float)this._userUnitData.RecBless * AssignedUnitData.RecBlessMult);
			if (num > 10000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	/// <summary>
	/// Same layering as TotSpd with the REC values: no team bonus, floored at 0, and the 10000
	/// check.
	/// </summary>
	public override int TotRec
	{
		get
		{
			int num = 0;
			int num2 = this._unitData.RecBase + Mathf.FloorToInt((float)this._unitData.RecGain * (float)((int)this._unitLvl - 1));
			num2 = Mathf.FloorToInt((float)num2 * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, this._userUnitData.AttrType));
			num2 += Mathf.FloorToInt((float)this._userUnitData.RecBless * AssignedUnitData.RecBlessMult);
			num += num2;
			num += this.StatusControl.Parameters.RecBonus;
			num += Mathf.FloorToInt((float)num2 * (this.StatusControl.Parameters.RecMult - 1f));
			num = Mathf.Max(num, 0);
			if (num > 10000)
			{
				Application.Quit();
			}
			return num;
		}
	}

	public UserUnitData AssignedUserUnitData
	{
		get
		{
			return this._userUnitData;
		}
	}

	/// <summary>
	/// The setter caps the value at the skill's Cooldown, so setting 10 with Cooldown 8 stores 8.
	/// Writes are dropped when no special skill is loaded.
	/// </summary>
	public int SpecialSkillTurnsBeforeUsable
	{
		get
		{
			return this._ssCooldown;
		}
		set
		{
			if (this._specialSkill == null)
			{
				return;
			}
			this._ssCooldown = Mathf.Min(this._specialSkill.Cooldown, value);
		}
	}

	/// <summary>
	/// Also true for every disc that is not the active one this turn.
	/// </summary>
	public bool HasMadeMoveYet
	{
		get
		{
			return this._attackMoveYetOnCurTurn;
		}
		set
		{
			this._attackMoveYetOnCurTurn = value;
		}
	}

	public SphereCollider ColliderSphere
	{
		get
		{
			if (this._sphereCollider == null)
			{
				this._sphereCollider = (base.collider as SphereCollider);
			}
			return this._sphereCollider;
		}
	}

	/// <summary>
	/// Checks run in order. Moving faster than 15 means active. A stunned disc at speed 1 or less
	/// is inactive even with its launch pending. Otherwise the disc is active if it is the active
	/// unit with a pending launch, any friendship or passive skill is running, or the status
	/// controller reports activity.
	/// </summary>
	public override bool IsActive
	{
		get
		{
			float sqrMagnitude = this._mvtControl.velocity.sqrMagnitude;
			if (sqrMagnitude >= WanJiaQiu.STOP_SQR_MAGNITUDE)
			{
				return true;
			}
			if (this.StatusControl.Parameters.StunStack > 0 && sqrMagnitude <= 1f)
			{
				return false;
			}
			if (CoreGameManager.Instance.CurActivePlayerUnit == this && !this._attackMoveYetOnCurTurn)
			{
				return true;
			}
			if (this._isFriendshipSkillActivated && this._friendshipSkill != null && this._friendshipSkill.IsActive)
			{
				return true;
			}
			if (this._friendshipSkill != null && this._friendshipSkill.IsActive)
			{
				return true;
			}
			if (this._passiveSkills != null)
			{
				for (int i = 0; i < this._passiveSkills.Length; i++)
				{
					if (this._passiveSkills[i].IsActive)
					{
						return true;
					}
				}
			}
			return this._statusController.IsActive;
		}
	}

	/// <summary>
	/// HP is a shared team pool. Team index 1 reads Team1, and any other index reads Team2.
	/// </summary>
	public override int CurHp
	{
		get
		{
			if (this.TeamIndex == 1)
			{
				return CoreGameManager.Instance.Team1CurHP;
			}
			return CoreGameManager.Instance.Team2CurHP;
		}
		// With Fester stacks, increases are dropped and decreases still apply. Pool 500 with
		// FesterStack 1: setting 600 keeps 500, and setting 450 stores 450.
		set
		{
			if (this.StatusControl.Parameters.FesterStack > 0 && ((this.TeamIndex == 1 && value > CoreGameManager.Instance.Team1CurHP) || (this.TeamIndex == 2 && value > CoreGameManager.Instance.Team2CurHP)))
			{
				return;
			}
			if (this.TeamIndex == 1)
			{
				CoreGameManager.Instance.Team1CurHP = value;
				return;
			}
			CoreGameManager.Instance.Team2CurHP = value;
		}
	}

	public int TotalTeamHp
	{
		get
		{
			if (this.TeamIndex == 1)
			{
				return CoreGameManager.Instance.Team1MaxHP;
			}
			return CoreGameManager.Instance.Team2MaxHP;
		}
	}

	public SpecialSkillBase SSSkillBase
	{
		get
		{
			return this._specialSkill;
		}
	}

	public FriendshipSkillBase FSSkill
	{
		get
		{
			return this._friendshipSkill;
		}
	}

	/// <summary>
	/// Lays out the sprite, glow, shadow, labels and colliders from unitData.Radius, initialises at
	/// the level computed from the experience curve, loads the hit effect pool and creates the
	/// element trail.
	/// </summary>
	public void Init(int teamIdx, int unitIdx, UnitData unitData, UserUnitData playerUnitData)
	{
		this._userUnitData = playerUnitData;
		Vector3 localPosition = base._sprite.transform.localPosition;
		// unitIdx 0 puts the sprite at z -0.4 and the glow at 0.41, while unitIdx 3 gives -0.1 and
		// 0.11, so each disc gets its own depth.
		localPosition.z = (float)(4 - unitIdx) * -0.1f;
		base._sprite.transform.localPosition = localPosition;
		localPosition = this._glowSprite.transform.localPosition;
		localPosition.z = (float)(4 - unitIdx) * 0.1f + 0.01f;
		this._glowSprite.transform.localPosition = localPosition;
		if (unitData.Rarity >= 5)
		{
			this._rarity5ParticleSys.Play();
		}
		this.Init(teamIdx, unitIdx, unitData, this._userUnitData.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl));
		if (this._sphereCollider == null)
		{
			this._sphereCollider = (base.collider as SphereCollider);
		}
		Sprite discSpriteByUnit = DynamicAssetsManager.Instance.GetDiscSpriteByUnit(playerUnitData.UnitNum);
		base._sprite.sprite = discSpriteByUnit;
		base._shadow.sprite = discSpriteByUnit;
		Vector2 vector = base._sprite.sprite.bounds.size;
		// (x + y) / 4 is the mean half-extent, so the sprite is scaled until that equals Radius. A
		// 2 by 2 sprite with radius 30 gets scale 30.
		float num = unitData.Radius / ((vector.x + vector.y) / 4f);
		base._sprite.transform.localScale = new Vector3(num, num, 1f);
		// The shadow is flattened to 35% height and placed 0.85 radius below the centre.
		base._shadow.transform.localScale = new Vector3(num, num * 0.35f, 1f);
		base._shadow.transform.localPosition = new Vector3(0f, -unitData.Radius * 0.85f, base._shadow.transform.localPosition.z);
		// For opponents in Arena and Duel, the red highlight keeps the glow's alpha, is sized to 3
		// times the radius, and rotates a full turn every 10 seconds without end.
		if ((CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel) && teamIdx != CoreGameManager.Setup.TeamIdx)
		{
			this._glowSprite.SetSprite("unitHighlightRemote");
			Color color = SolvaraColor.Red;
			color.a = this._glowSprite.color.a;
			this._glowSprite.color = color;
			vector = (Vector2)this._glowSprite.CurrentSprite.boundsData[1];
			num = unitData.Radius / vector.x * 3f;
			this._glowSprite.scale = new Vector2(num, num);
			Go.to(this._glowSprite.transform, 10f, new TweenConfig().localRotation(new Vector3(0f, 0f, -360f), false).setIterations(-1));
		}
		else
		{
			vector = (Vector2)this._glowSprite.CurrentSprite.boundsData[1];
			num = unitData.Radius / vector.x * 2.75f;
			this._glowSprite.scale = new Vector2(num, num);
		}
		// The status display sits at the top edge and starts hidden. The label sits at the bottom
		// edge.
		localPosition = this._statusDisplayRootNode.transform.localPosition;
		localPosition.y = unitData.Radius;
		this._statusDisplayRootNode.transform.localPosition = localPosition;
		this._statusDisplayRootNode.SetActive(false);
		localPosition = this._playerIdxTextMesh.transform.localPosition;
		localPosition.y = -unitData.Radius;
		this._playerIdxTextMesh.transform.localPosition = localPosition;
		// Both colliders are 90% of the visual radius.
		this._sphereCollider.radius = unitData.Radius * 0.9f;
		(this._colliderCast as SphereCollider).radius = unitData.Radius * 0.9f;
		this._mvtControl.drag = WanJiaQiu.DRAG_STATIONARY;
		this._hitPrefab = (Resources.Load("hitFx/" + this._unitData.HitEffect) as GameObject);
		if (this._hitPrefab != null)
		{
			// Five instances are pre-created so strikes reuse pooled effects.
			ObjectPoolManager.CreatePool(this._hitPrefab, 5, false);
		}
		this.UpdateTimeLeftAndPlayerTurnText(false);
		// Resets the shared friendship counter for a new stage.
		WanJiaQiu._oneStageMostFriendsActivated = 0;
		// The trail starts 0.01 behind on z and is parented so it follows the disc.
		this._trailRender = (UnityEngine.Object.Instantiate<TrailRenderer>(this._trailPrefabs[(int)unitData.Elem], base.transform.position + new Vector3(0f, 0f, 0.01f), Quaternion.identity) as TrailRenderer);
		this._trailRender.transform.parent = base.transform;
	}

	/// <summary>
	/// Loads the friendship, special and passive skills, instantiates a copy of each for this disc
	/// and initialises it with the levels from _userUnitData. Skills whose asset fails to load are
	/// skipped.
	/// </summary>
	public void InitSkillAndStatus()
	{
		if (this._unitData.FS.Length > 0)
		{
			UnityEngine.Object unityEngineObject = DynamicAssetsManager.Instance.LoadSkill(SkillType.fs, this._unitData.FS);
			if (unityEngineObject != null)
			{
				this._friendshipSkill = (UnityEngine.Object.Instantiate(unityEngineObject) as FriendshipSkillBase);
				this._friendshipSkill.name = unityEngineObject.name;
				this._friendshipSkill.Init(this, this._userUnitData.FSLvl);
			}
		}
		if (this._unitData.SS.Length > 0)
		{
			UnityEngine.Object unityEngineObject2 = DynamicAssetsManager.Instance.LoadSkill(SkillType.ss, this._unitData.SS);
			if (unityEngineObject2 != null)
			{
				this._specialSkill = (UnityEngine.Object.Instantiate(unityEngineObject2) as SpecialSkillBase);
				this._specialSkill.Init(this, this._userUnitData.SSLvl);
				this._specialSkill.name = unityEngineObject2.name;
				// Arena and Duel start at half the cooldown, rounded up: Cooldown 7 gives 4, and 8
				// gives 4. Other modes start at the full cooldown.
				if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
				{
					this.SpecialSkillTurnsBeforeUsable = (this._specialSkill.Cooldown + 1) / 2;
				}
				else
				{
					this.SpecialSkillTurnsBeforeUsable = this._specialSkill.Cooldown;
				}
			}
		}
		if (this._unitData.Passives != null)
		{
			List<PassiveSkillBase> list = new List<PassiveSkillBase>(this._unitData.Passives.Length);
			for (int i = 0; i < this._unitData.Passives.Length; i++)
			{
				UnityEngine.Object unityEngineObject3 = DynamicAssetsManager.Instance.LoadSkill(SkillType.ps, this._unitData.Passives[i]);
				if (unityEngineObject3 != null)
				{
					PassiveSkillBase passiveSkillBase = UnityEngine.Object.Instantiate(unityEngineObject3) as PassiveSkillBase;
					passiveSkillBase.name = unityEngineObject3.name;
					list.Add(passiveSkillBase);
					// The level is read by the index in unitData.Passives, so a passive that fails
					// to load does not shift the levels of the ones after it.
					int pslvl = this._userUnitData.GetPSLvl(i);
					passiveSkillBase.Init(this, pslvl);
				}
			}
			this._passiveSkills = list.ToArray();
		}
	}

	public override void UpdateStartTurn()
	{
		base.UpdateStartTurn();
		this._isFriendshipSkillActivated = false;
		this._moveTime = 0f;
		// The cooldown drops by one only when it is positive and this disc's team is the active
		// team. Team 1 needs turn number above 0, while team 2 counts from turn 0. Arena and Duel
		// always count, and other modes count only when PlayerLastTurnDmg is above 0.
		if (this._ssCooldown > 0 && CoreGameManager.Instance.CurActiveTeamIdx == this._teamIdx && ((this._teamIdx == 1 && CoreGameManager.Instance.TurnNumber > 0) || (this._teamIdx == 2 && CoreGameManager.Instance.TurnNumber >= 0)) && (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel || UIToastController.Instance.PlayerLastTurnDmg > 0))
		{
			this._ssCooldown = this._ssCooldown - 1;
		}
		this._oneTurnRiccochetCount = 0;
		// Every disc stops at turn start. Only the active disc gets glide drag and a pending
		// launch.
		this._mvtControl.velocity = Vector3.zero;
		if (CoreGameManager.Instance.CurActivePlayerUnit == this)
		{
			this._attackMoveYetOnCurTurn = false;
			this._mvtControl.drag = WanJiaQiu.DRAG_MOVING;
		}
		else
		{
			this._attackMoveYetOnCurTurn = true;
			this._mvtControl.drag = WanJiaQiu.DRAG_STATIONARY;
		}
	}

	public override void UpdateEndTurn()
	{
		base.UpdateEndTurn();
		this._mvtControl.velocity = Vector3.zero;
		// A special skill still running at turn end is deactivated.
		if (this._specialSkill != null && this._specialSkill.IsActive)
		{
			this._specialSkill.Deactivate();
		}
	}

	/// <summary>
	/// Returns false when stunned or already activated this turn. Otherwise it marks the activation
	/// even when no friendship skill exists, runs the skill, and fires AfterFSActivate in both
	/// cases. The shared stage counter updates the user's record when it exceeds it.
	/// </summary>
	public bool ActivateFriendSkill(UnitEntity originator = null)
	{
		if (this._statusController.Parameters.StunStack > 0)
		{
			return false;
		}
		if (this._isFriendshipSkillActivated)
		{
			return false;
		}
		this._isFriendshipSkillActivated = true;
		if (this._friendshipSkill != null)
		{
			if (this.BeforeFSActivate != null)
			{
				this.BeforeFSActivate(this._friendshipSkill, originator);
			}
			this._friendshipSkill.Activate();
			WanJiaQiu._oneStageMostFriendsActivated++;
			if (WanJiaQiu._oneStageMostFriendsActivated > PersistentDataController.Instance.User.Records.ClientUpdated.OneStageMostFriendsActivated)
			{
				PersistentDataController.Instance.User.Records.ClientUpdated.OneStageMostFriendsActivated = WanJiaQiu._oneStageMostFriendsActivated;
			}
		}
		if (this.AfterFSActivate != null)
		{
			this.AfterFSActivate(this);
		}
		return true;
	}

	/// <summary>
	/// Does nothing while on cooldown or without a skill. The cooldown is reset immediately, before
	/// the skill actually fires. Activation statistics count only for the local team.
	/// </summary>
	public void ActivateSpecialSkill()
	{
		if (this.SpecialSkillTurnsBeforeUsable > 0)
		{
			return;
		}
		if (this._specialSkill == null)
		{
			return;
		}
		Coroutine activateSSCoroutine = UITurnTitleController.Instance.ShowActivateSS(this);
		if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			this.SpecialSkillTurnsBeforeUsable = (this._specialSkill.Cooldown + 1) / 2;
		}
		else
		{
			this.SpecialSkillTurnsBeforeUsable = this._specialSkill.Cooldown;
		}
		base.StartCoroutine(this.WaitForActivateSSAnimationCoroutine(activateSSCoroutine));
		CoreGameMissionsController.Instance.ReportActivateSS(this);
		if (this._teamIdx == CoreGameManager.Setup.TeamIdx)
		{
			PersistentDataController.Instance.User.Records.ClientUpdated.ActiveSkillActivations++;
		}
	}

	/// <summary>
	/// The aura starts at once. The skill itself activates only after the UI banner coroutine
	/// finishes, and then AfterSSActivate fires.
	/// </summary>
	private IEnumerator WaitForActivateSSAnimationCoroutine(Coroutine activateSSCoroutine)
	{
		this._specialSkill.ActivateAura();
		yield return activateSSCoroutine;
		this._specialSkill.Activate();
		if (this.AfterSSActivate != null)
		{
			this.AfterSSActivate(this._specialSkill);
		}
		yield break;
	}

	public bool Pushable
	{
		get
		{
			return this._lastPushedTurn != CoreGameManager.Instance.TurnNumber;
		}
	}

	/// <summary>
	/// An ally can be pushed at most once per turn number. Push strength is scaled by TotSpd (at
	/// least 200) over USpd, capped at 1. Example: TotSpd 150, USpd 400 gives 200 / 400 = 0.5.
	/// </summary>
	public void Push(Vector2 incomingVelocity, bool mainUnitPush = false)
	{
		if (this._lastPushedTurn == CoreGameManager.Instance.TurnNumber)
		{
			return;
		}
		this._lastPushedTurn = CoreGameManager.Instance.TurnNumber;
		this._mvtControl.velocity = incomingVelocity * this.StatusControl.Parameters.FriendPushStrength * Mathf.Clamp01((float)Mathf.Max(this.TotSpd, WanJiaQiu.MIN_SPD) / (float)this.USpd);
	}

	public override void SetVelocityMultBasedOnCur(float mult01, bool affectMoveTime = false)
	{
		// Example: mult01 0.8 turns a speed of 1000 into 800. With affectMoveTime, a move time of
		// 1.0 becomes 0.8.
		this._mvtControl.velocity *= mult01;
		if (affectMoveTime)
		{
			this._moveTime *= mult01;
		}
	}

	/// <summary>
	/// Keeps the direction and sets the magnitude from TotSpd. TotSpd 400 and mult01 0.5 give
	/// floor(500 * 0.5) = 250, so speed 2875 and move time (1.4545 - 0.75) * 0.5 ≈ 0.35 s. A zero
	/// velocity stays zero.
	/// </summary>
	public void SetVelocityMultBasedOnMax(float mult01)
	{
		int a = Mathf.Max(0, this.TotSpd + WanJiaQiu.BASE_SPD_TO_VEL);
		int num = Mathf.Clamp(Mathf.FloorToInt((float)a * mult01), WanJiaQiu.MIN_SPD, WanJiaQiu.MAX_SPD);
		this._mvtControl.velocity = this._mvtControl.velocity.normalized * (float)num * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		this._moveTime = ((float)this.TotSpd / WanJiaQiu.SPD_TO_MOVE_TIME_SEC + WanJiaQiu.BASE_MOVE_TIME) * mult01;
		this._moveTimeElapsed = 0f;
	}

	public void AddVelocityMultBasedOnMax(float mult01)
	{
		// Adds mult01 times the clamped speed along the current direction. TotSpd 300 and mult01
		// 0.25 add 400 * 0.25 * 11.5 = 1150, so 3000 becomes 4150. The total is capped at 6325.
		int a = Mathf.Max(0, this.TotSpd + WanJiaQiu.BASE_SPD_TO_VEL);
		int num = Mathf.Clamp(a, WanJiaQiu.MIN_SPD, WanJiaQiu.MAX_SPD);
		float d = (float)num * mult01 * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		float magnitude = this._mvtControl.velocity.magnitude;
		// A negative mult01 that would reverse the disc stops it and clears the move time instead.
		if (magnitude + d < 0f)
		{
			this._mvtControl.velocity = Vector3.zero;
			this._moveTime = 0f;
			return;
		}
		this._mvtControl.velocity = this._mvtControl.velocity / magnitude * Mathf.Min(magnitude + d, (float)WanJiaQiu.MAX_SPD * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER);
		float num2 = ((float)this.TotSpd / WanJiaQiu.SPD_TO_MOVE_TIME_SEC + WanJiaQiu.BASE_MOVE_TIME) * mult01;
		// A positive mult01 only ever extends the move time, and a negative one only ever shortens
		// it.
		if (mult01 > 0f)
		{
			this._moveTime += Mathf.Max(num2, 0f);
		}
		else
		{
			this._moveTime += Mathf.Min(num2, 0f);
		}
		// The elapsed time moves back by num2, or forward when num2 is negative, and never drops
		// below 0.
		this._moveTimeElapsed = Mathf.Max(this._moveTimeElapsed - num2, 0f);
	}

	/// <summary>
	/// Launches the active disc once per turn, unless ignoreCheck is set. Example: USpd 300 gives
	/// a = 400, which is inside 200..550, so nothing is over the cap and drag stays 0.5. At full
	/// power the speed is 400 * 11.5 = 4600. With USpd 600, a = 700 is capped to 550 and the extra
	/// 150 lowers drag to 0.5 - 0.0375 = 0.4625. Drag never goes below 0.1.
	/// </summary>
	public void AttackMove(Vector2 directionNormalised, float power01, bool ignoreCheck = false)
	{
		// ignoreCheck skips the once-per-turn gate and leaves the moved flag unchanged.
		if (!ignoreCheck)
		{
			if (this._attackMoveYetOnCurTurn)
			{
				return;
			}
			this._attackMoveYetOnCurTurn = true;
		}
		// With the check on, a zero-power launch still uses up the turn's move.
		if (power01 <= 0f)
		{
			return;
		}
		if (this.OnUnitAttackMove != null)
		{
			this.OnUnitAttackMove(power01);
		}
		tk2dUIAudioManager.Instance.Play(this._strikeInitSfx);
		// Launch speed comes from USpd, while move time below comes from TotSpd, so status
		// bonuses change how long the disc glides but not how fast it starts.
		int a = Mathf.Max(0, this.USpd + WanJiaQiu.BASE_SPD_TO_VEL);
		int num = Mathf.Clamp(a, WanJiaQiu.MIN_SPD, WanJiaQiu.MAX_SPD);
		int num2 = a - num;
		float drag = Math.Max(WanJiaQiu.DRAG_MOVING - WanJiaQiu.DRAG_REDUCTION_OVER_MAX_SPD * (float)num2, 0.1f);
		this._mvtControl.velocity = directionNormalised * (float)num * power01 * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER;
		// Example: TotSpd 550 gives 550 / 275 - 0.75 = 1.25 s at full power. A TotSpd below
		// about 206 gives a negative time, which means braking starts on the first step.
		this._moveTime = ((float)this.TotSpd / WanJiaQiu.SPD_TO_MOVE_TIME_SEC + WanJiaQiu.BASE_MOVE_TIME) * power01;
		// A running drag enumerator is replaced so that only the newest launch controls drag.
		if (this._fixedUpdateEnumerator != null)
		{
			CoreGameFixedUpdateController.Instance.RemoveFixedEnumerator(this._fixedUpdateEnumerator);
		}
		this._fixedUpdateEnumerator = this.AttackMoveDragCoroutine(drag);
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator(this._fixedUpdateEnumerator);
	}

	/// <summary>
	/// Rebuilds statuses and the per-turn move flag and drag the same way UpdateStartTurn does,
	/// without touching velocity or cooldown.
	/// </summary>
	public void RefreshFromLoadState()
	{
		this.StatusControl.ReInitialiseStatuses();
		if (CoreGameManager.Instance.CurActivePlayerUnit == this)
		{
			this._attackMoveYetOnCurTurn = false;
			this._mvtControl.drag = WanJiaQiu.DRAG_MOVING;
		}
		else
		{
			this._attackMoveYetOnCurTurn = true;
			this._mvtControl.drag = WanJiaQiu.DRAG_STATIONARY;
		}
	}

	public void AnimateDead()
	{
		// Stops the float animation and velocity, hops 100 up and back over 0.4 s, tilts -90
		// degrees and greys the sprite.
		this._tweenfloatSpriteAnimation = false;
		this._mvtControl.velocity = Vector3.zero;
		Go.to(this._spriteParentTransform, 0.2f, new TweenConfig().localPosition(new Vector3(0f, 100f, 0f), false).setEaseType(EaseType.CubicOut));
		Go.to(this._spriteParentTransform, 0.2f, new TweenConfig().localPosition(Vector3.zero, false).setEaseType(EaseType.CubicIn).setDelay(0.2f));
		Go.to(this._spriteParentTransform, 0.4f, new TweenConfig().localRotation(new Vector3(0f, 0f, -90f), false).setEaseType(EaseType.QuadIn));
		Go.to(this._sprite, 0.4f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(Color.grey)));
	}

	public void AnimateRevive()
	{
		// Hops 150 up, restores white colour and rotation, and restarts the float animation when
		// the rotation tween completes.
		Go.to(this._spriteParentTransform, 0.25f, new TweenConfig().localPosition(new Vector3(0f, 150f, 0f), false).setEaseType(EaseType.CubicOut));
		Go.to(this._spriteParentTransform, 0.25f, new TweenConfig().localPosition(Vector3.zero, false).setEaseType(EaseType.CubicIn).setDelay(0.25f));
		Go.to(this._sprite, 0.25f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(Color.white)));
		Tween tween = Go.to(this._spriteParentTransform, 0.5f, new TweenConfig().localRotation(Vector3.zero, false).setEaseType(EaseType.CubicIn));
		tween.setOnCompleteHandler(delegate(AbstractTween obj)
		{
			base.StartCoroutine(this.FloatSpriteAnimationCoroutine());
		});
	}

	/// <summary>
	/// Arena and Story hide the label. Coop and Duel show the remaining seconds to the owner
	/// before the move, and the player number otherwise. Text is rewritten only when it changes.
	/// </summary>
	public void UpdateTimeLeftAndPlayerTurnText(bool forceRefresh = false)
	{
		if (CoreGameManager.Setup.GameMode == GameModeEnum.Story || CoreGameManager.Setup.GameMode == GameModeEnum.Arena)
		{
			if (this._playerIdxTextMesh.gameObject.activeSelf)
			{
				this._playerIdxTextMesh.gameObject.SetActive(false);
				return;
			}
		}
		else if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
		{
			if (this._teamIdx == 1)
			{
				// The colour comes from the player who controls this unit's slot.
				this._playerIdxTextMesh.color = SolvaraColor.PlayersColor[CoreGameManager.Setup.Team1UnitsPlayerIdx[this._unitIdx]];
			}
			else
			{
				this._playerIdxTextMesh.color = SolvaraColor.PlayersColor[CoreGameManager.Setup.Team2UnitsPlayerIdx[this._unitIdx]];
			}
			// The countdown is shown only on the owner's client, and only before the launch.
			if (CoreGameManager.Instance.CurActivePlayerUnit == this && CoreGameManager.Instance.IsOwnerOfCurActivePlayerUnit && !this.HasMadeMoveYet)
			{
				int secsLeftForTurn = CoreGameManager.Instance.SecsLeftForTurn;
				if (this._secsLeftDisplay != secsLeftForTurn)
				{
					this._playerIdxTextMesh.text = secsLeftForTurn.ToString();
					this._secsLeftDisplay = secsLeftForTurn;
				}
				this._isTextmeshDisplayingPlayerIdx = false;
				return;
			}
			if (!this._isTextmeshDisplayingPlayerIdx || forceRefresh)
			{
				if (this._teamIdx == 1)
				{
					// Player indices are zero-based, so index 0 is shown as "P1".
					this._playerIdxTextMesh.text = "P" + (CoreGameManager.Setup.Team1UnitsPlayerIdx[this._unitIdx] + 1).ToString();
				}
				else
				{
					this._playerIdxTextMesh.text = "P" + (CoreGameManager.Setup.Team2UnitsPlayerIdx[this._unitIdx] + 1).ToString();
				}
				this._isTextmeshDisplayingPlayerIdx = true;
			}
		}
	}

	public override void TakeDamage(DamageObject damage)
	{
		base.TakeDamage(damage);
	}

	private void FixedUpdate()
	{
		// Movement is stepped on every physics update by the movement controller.
		this._mvtControl.MyFixedUpdate();
	}

	/// <summary>
	/// Handles contacts in a fixed order: allies, then enemies (creeps or other-team discs), then
	/// walls, then deposits. The ally and enemy paths return early, so AfterTriggerEnter fires only
	/// for the wall, deposit and other paths.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (this.PhysicsIgnoreFrame >= CoreGameFixedUpdateController.Instance.FrameCount)
		{
			return;
		}
		WanJiaQiu colliderPlayerUnit = CoreGameManager.Instance.GetColliderPlayerUnit(other);
		// A same-team disc that is not the active one triggers its friendship skill only when its
		// team is the active team. It is then pushed if it has not been pushed this turn.
		if (colliderPlayerUnit != null && colliderPlayerUnit.TeamIndex == this._teamIdx && colliderPlayerUnit != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			if (CoreGameManager.Instance.CurActiveTeamIdx == colliderPlayerUnit.TeamIndex)
			{
				colliderPlayerUnit.ActivateFriendSkill(this);
			}
			if (colliderPlayerUnit.Pushable)
			{
				// Estimates where this disc was one step ago. The push points from there to the
				// ally and carries this disc's full speed.
				Vector3 vector = base.transform.position - this._mvtControl.velocity * Time.fixedDeltaTime;
				Vector2 incomingVelocity = colliderPlayerUnit.transform.position - vector;
				colliderPlayerUnit.Push(incomingVelocity * this._mvtControl.velocity.magnitude / incomingVelocity.magnitude, CoreGameManager.Instance.CurActivePlayerUnit == this);
				if (this.CollidedWithUserUnit != null)
				{
					Vector2 arg = other.ClosestPointOnBounds(vector);
					this.CollidedWithUserUnit(colliderPlayerUnit, arg);
				}
			}
			else if (this.CollidedWithUserUnit != null)
			{
				Vector2 arg2 = other.ClosestPointOnBounds(colliderPlayerUnit.transform.position);
				this.CollidedWithUserUnit(colliderPlayerUnit, arg2);
			}
			return;
		}
		CreepUnit colliderCreepUnit = CoreGameManager.Instance.GetColliderCreepUnit(other);
		UnitEntity unitEntity = null;
		if (colliderCreepUnit != null)
		{
			unitEntity = colliderCreepUnit;
		}
		else if (colliderPlayerUnit != null && colliderPlayerUnit.TeamIndex != this._teamIdx)
		{
			unitEntity = colliderPlayerUnit;
		}
		if (unitEntity != null)
		{
			Vector3 velocity = this._mvtControl.velocity;
			// The point two last-frame steps back is used as the pre-contact position for the side
			// test and the contact point.
			Vector3 vector2 = this._mvtControl.velLastFrame * Time.fixedDeltaTime;
			Vector3 vector3 = base.transform.position - vector2 * 2f;
			Vector2 extents = unitEntity.collider.bounds.extents;
			Vector3 vector4 = vector3 - unitEntity.transform.position;
			if (Debug.isDebugBuild)
			{
				Debug.DrawLine(base.transform.position, unitEntity.transform.position, Color.white, 1f);
			}
			// A Flying active disc passes through enemies without bouncing but still strikes them.
			if ((CoreGameManager.Instance.CurActivePlayerUnit == this && this.StatusControl.Parameters.FlyingStack <= 0) || CoreGameManager.Instance.CurActivePlayerUnit != this)
			{
				// Compares how far the offset lies outside the target's extents on each axis.
				// Offset (50, 10) with extents (30, 30) gives 20 against -20, a side hit, so x
				// flips if the disc was moving toward the target. The disc then backs off one step
				// and ignores the next frame.
				if (Mathf.Abs(vector4.x) - extents.x > Math.Abs(vector4.y) - extents.y)
				{
					if ((vector4.x > 0f && velocity.x < 0f) || (vector4.x < 0f && velocity.x > 0f))
					{
						base.transform.position -= vector2;
						this.PhysicsIgnoreFrame = CoreGameFixedUpdateController.Instance.FrameCount + 1;
						velocity.x = this._mvtControl.velLastFrame.x * -1f;
					}
				}
				else if ((vector4.y > 0f && velocity.y < 0f) || (vector4.y < 0f && velocity.y > 0f))
				{
					base.transform.position -= vector2;
					this.PhysicsIgnoreFrame = CoreGameFixedUpdateController.Instance.FrameCount + 1;
					velocity.y = this._mvtControl.velLastFrame.y * -1f;
				}
			}
			this._mvtControl.velocity = velocity;
			if (CoreGameManager.Instance.CurActivePlayerUnit == this)
			{
				// Only the active disc loses speed per hit and deals strike damage through
				// BeforeStrikeHit, then the damage, then AfterStrikeHit.
				this.SetVelocityMultBasedOnCur(this.StatusControl.Parameters.SpeedMultPerEnemyHit, false);
				Vector2 vector5 = other.ClosestPointOnBounds(vector3);
				tk2dUIAudioManager.Instance.Play(this._strikeHitSfx);
				DamageObject damageObject = base.CreateDamageObj(unitEntity, vector5, 1f, DamageType.Strike);
				if (this.BeforeStrikeHit != null)
				{
					this.BeforeStrikeHit(damageObject);
				}
				base.DealDamageToTargetInDmgObj(damageObject);
				if (this.AfterStrikeHit != null)
				{
					this.AfterStrikeHit(damageObject);
				}
				// Speeds above about 1414 (squared 2,000,000) add slow motion and a field shake.
				if (velocity.sqrMagnitude > 2000000f)
				{
					UIToastController.Instance.StrikeSlowMotion();
					GameField.Instance.ShakeField(15f);
				}
				if (this._hitPrefab != null)
				{
					GameObject gameObject = ObjectPoolManager.InstantiateGO(this._hitPrefab, new Vector3(vector5.x, vector5.y, WanJiaQiu.HIT_EFFECT_Z_LAYER), Quaternion.identity);
					PooledAnimationEffect component = gameObject.GetComponent<PooledAnimationEffect>();
					component.transform.position = new Vector3(vector5.x, vector5.y, WanJiaQiu.HIT_EFFECT_Z_LAYER);
					component.Activate();
				}
				this.UpdateRiccochetCount();
			}
			// A non-active disc touching a creep is moved to exactly touching distance (the sum of
			// both radii) along the offset. Every contact refreshes the frame, so repeated
			// contacts within 5 frames skip the move.
			if (CoreGameManager.Instance.CurActivePlayerUnit != this && colliderCreepUnit != null)
			{
				if (Time.frameCount - this._lastOverlapCheckFrame > 5)
				{
					vector4.z = 0f;
					float num = colliderCreepUnit.AssignedCreepUnitData.Radius + this._unitData.Radius;
					Vector3 localPosition = colliderCreepUnit.transform.localPosition + vector4.normalized * num;
					localPosition.z = base.transform.localPosition.z;
					base.transform.localPosition = localPosition;
				}
				this._lastOverlapCheckFrame = Time.frameCount;
			}
			if (this.CollidedWithEnemyUnit != null)
			{
				Vector2 arg3 = other.ClosestPointOnBounds(vector3);
				this.CollidedWithEnemyUnit(unitEntity, arg3);
			}
			return;
		}
		WallEntity colliderWallEntity = CoreGameManager.Instance.GetColliderWallEntity(other);
		if (colliderWallEntity != null)
		{
			tk2dUIAudioManager.Instance.Play(this._wallBounceSfx);
			Vector3 velocity2 = this._mvtControl.velocity;
			// A component flips only when it points against the wall's push axis. Push axis (1, 0)
			// with velocity x -300 gives +300.
			if (colliderWallEntity.PushAxis.x != 0f && Mathf.Sign(velocity2.x) != Mathf.Sign(colliderWallEntity.PushAxis.x))
			{
				velocity2.x *= -1f;
			}
			if (colliderWallEntity.PushAxis.y != 0f && System.Math.Sign(velocity2.y) != Mathf.Sign(colliderWallEntity.PushAxis.y))
			{
				velocity2.y *= -1f;
			}
			this._mvtControl.velocity = velocity2;
			this.SetVelocityMultBasedOnCur(this.StatusControl.Parameters.SpeedLossPerWallHit, false);
			if (this.CollidedWithWall != null && CoreGameManager.Instance.CurActivePlayerUnit == this)
			{
				this.CollidedWithWall(base.transform.position);
			}
			this.UpdateRiccochetCount();
		}
		// Deposits activate only for the active disc moving faster than about 3.9 (squared 15).
		// The exit path below requires 5 (squared 25).
		if (CoreGameManager.Instance.CurActivePlayerUnit == this && this._mvtControl.velocity.sqrMagnitude > 15f)
		{
			DepositEntity colliderDepositEntity = CoreGameManager.Instance.GetColliderDepositEntity(other);
			if (colliderDepositEntity != null)
			{
				if (this.BeforeActivateDeposit != null)
				{
					this.BeforeActivateDeposit(colliderDepositEntity);
				}
				colliderDepositEntity.Activate(this);
			}
		}
		if (this.AfterTriggerEnter != null)
		{
			this.AfterTriggerEnter(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (this.PhysicsIgnoreFrame == Time.frameCount)
		{
			return;
		}
		if (CoreGameManager.Instance.CurActivePlayerUnit == this)
		{
			if (this._mvtControl.velocity.sqrMagnitude > 25f)
			{
				DepositEntity colliderDepositEntity = CoreGameManager.Instance.GetColliderDepositEntity(other);
				if (colliderDepositEntity != null)
				{
					if (this.BeforeActivateDeposit != null)
					{
						this.BeforeActivateDeposit(colliderDepositEntity);
					}
					colliderDepositEntity.Activate(this);
				}
			}
		}
		if (this.AfterTriggerEnter != null)
		{
			this.AfterTriggerEnter(other);
		}
	}

	/// <summary>
	/// Handles overlaps that persist. Trigger walls keep reflecting velocity, and moving discs keep
	/// pushing allies. Enemies are struck and bounced only while _moveTimeElapsed is still 0, for
	/// example when a launch starts inside an enemy.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		WallEntity colliderWallEntity = CoreGameManager.Instance.GetColliderWallEntity(other);
		if (colliderWallEntity != null && other.isTrigger)
		{
			Vector3 velocity = this._mvtControl.velocity;
			if (colliderWallEntity.PushAxis.x != 0f && Mathf.Sign(velocity.x) != Mathf.Sign(colliderWallEntity.PushAxis.x))
			{
				velocity.x *= -1f;
			}
			if (colliderWallEntity.PushAxis.y != 0f && System.Math.Sign(velocity.y) != Mathf.Sign(colliderWallEntity.PushAxis.y))
			{
				velocity.y *= -1f;
			}
			this._mvtControl.velocity = velocity;
			return;
		}
		WanJiaQiu colliderPlayerUnit = CoreGameManager.Instance.GetColliderPlayerUnit(other);
		if (colliderPlayerUnit != null && colliderPlayerUnit.TeamIndex == this._teamIdx && colliderPlayerUnit != CoreGameManager.Instance.CurActivePlayerUnit && colliderPlayerUnit.Pushable && this._mvtControl.velocity.sqrMagnitude > 25f)
		{
			if (CoreGameManager.Instance.CurActiveTeamIdx == colliderPlayerUnit.TeamIndex)
			{
				colliderPlayerUnit.ActivateFriendSkill(this);
			}
			Vector3 vector = base.transform.position - this._mvtControl.velocity * Time.fixedDeltaTime;
			Vector2 incomingVelocity = colliderPlayerUnit.transform.position - vector;
			colliderPlayerUnit.Push(incomingVelocity * this._mvtControl.velocity.magnitude / incomingVelocity.magnitude, CoreGameManager.Instance.CurActivePlayerUnit == this);
			return;
		}
		CreepUnit colliderCreepUnit = CoreGameManager.Instance.GetColliderCreepUnit(other);
		UnitEntity unitEntity = null;
		if (colliderCreepUnit != null)
		{
			unitEntity = colliderCreepUnit;
		}
		else if (colliderPlayerUnit != null && colliderPlayerUnit.TeamIndex != this._teamIdx)
		{
			unitEntity = colliderPlayerUnit;
		}
		if (unitEntity != null)
		{
			Vector3 originalVelocity = this._mvtControl.velocity;
			float sqrMagnitude = originalVelocity.sqrMagnitude;
			if (this._moveTimeElapsed == 0f && sqrMagnitude > 1f)
			{
				Vector3 vector2 = base.transform.position - this._mvtControl.velocity * Time.fixedDeltaTime;
				if (CoreGameManager.Instance.CurActivePlayerUnit == this)
				{
					Vector2 vector3 = other.ClosestPointOnBounds(vector2);
					tk2dUIAudioManager.Instance.Play(this._strikeHitSfx);
					// The strike here skips BeforeStrikeHit, unlike OnTriggerEnter.
					DamageObject damageObject = base.CreateDamageObj(unitEntity, vector3, 1f, DamageType.Strike);
					base.DealDamageToTargetInDmgObj(damageObject);
					if (this.AfterStrikeHit != null)
					{
						this.AfterStrikeHit(damageObject);
					}
					if (originalVelocity.sqrMagnitude > 2000000f)
					{
						UIToastController.Instance.StrikeSlowMotion();
						GameField.Instance.ShakeField(15f);
					}
					if (this._hitPrefab != null)
					{
						GameObject gameObject = ObjectPoolManager.InstantiateGO(this._hitPrefab, new Vector3(vector3.x, vector3.y, WanJiaQiu.HIT_EFFECT_Z_LAYER), Quaternion.identity);
						PooledAnimationEffect component = gameObject.GetComponent<PooledAnimationEffect>();
						component.transform.position = new Vector3(vector3.x, vector3.y, WanJiaQiu.HIT_EFFECT_Z_LAYER);
						component.Activate();
					}
					this.UpdateRiccochetCount();
				}
				Vector2 extents = unitEntity.collider.bounds.extents;
				Vector3 vector4 = vector2 - unitEntity.transform.position;
				if ((CoreGameManager.Instance.CurActivePlayerUnit == this && this.StatusControl.Parameters.FlyingStack <= 0) || CoreGameManager.Instance.CurActivePlayerUnit != this)
				{
					if (Mathf.Abs(vector4.x) - extents.x > Math.Abs(vector4.y) - extents.y)
					{
						if ((vector4.x > 0f && originalVelocity.x < 0f) || (vector4.x < 0f && originalVelocity.x > 0f))
						{
							originalVelocity.x *= -1f;
						}
					}
					else if ((vector4.y > 0f && originalVelocity.y < 0f) || (vector4.y < 0f && originalVelocity.y > 0f))
					{
						originalVelocity.y *= -1f;
					}
					// Velocity is written back only on the bounce path, so a Flying active disc
					// keeps its course.
					this._mvtControl.velocity = originalVelocity;
				}
			}
		}
	}

	/// <summary>
	/// Each fixed step applies braking drag once the move time is spent or the speed is below 700,
	/// and glide drag otherwise. TotSpd 550 at full power glides 1.25 s at drag 0.5 before drag 5.
	/// Below speed 15 the disc stops and gets stationary drag.
	/// </summary>
	private IEnumerator AttackMoveDragCoroutine(float movingDrag)
	{
		this._moveTimeElapsed = 0f;
		float sqrMagnitude;
		for (;;)
		{
			sqrMagnitude = this._mvtControl.velocity.sqrMagnitude;
			if (sqrMagnitude < WanJiaQiu.STOP_SQR_MAGNITUDE)
			{
				break;
			}
			if (this._moveTimeElapsed > this._moveTime || sqrMagnitude < WanJiaQiu.BRAKING_SQR_MAGNITUDE)
			{
				this._mvtControl.drag = WanJiaQiu.DRAG_BRAKING;
			}
			else
			{
				this._mvtControl.drag = movingDrag;
			}
			yield return null;
			this._moveTimeElapsed += Time.fixedDeltaTime;
		}
		this._mvtControl.drag = WanJiaQiu.DRAG_STATIONARY;
		this._mvtControl.velocity = Vector3.zero;
		yield break;
	}

	/// <summary>
	/// The guard checks whether this client owns the current active unit, not whether this disc is
	/// active. When the count beats the user's one-turn record, the record is raised to match.
	/// </summary>
	private void UpdateRiccochetCount()
	{
		if (!CoreGameManager.Instance.IsOwnerOfCurActivePlayerUnit)
		{
			return;
		}
		this._oneTurnRiccochetCount++;
		if (this._oneTurnRiccochetCount > PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostRicochets)
		{
			PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostRicochets = this._oneTurnRiccochetCount;
		}
	}
}
