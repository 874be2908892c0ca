/*
 * Base for objects spawned by friendship skills, holding the originating unit, a sprite and
 * callback hooks; when the pool recycles one, OnCleanUp runs before the base recycle logic.
 */
using UnityEngine;
using System;

public class FriendshipSkillEntity : GameEntity
{
    public ParticleSystem ParticleSys;
	[SerializeField] protected tk2dSprite _sprite;
	protected UnitEntity _originator;

	public tk2dSprite Sprite {
		get { return _sprite; }
	}

	public Action<FriendshipSkillEntity, UnitEntity> FindUnitsInFS;
	public Action<FriendshipSkillEntity, DamageObject, bool> BeforeFSDamageTarget;
	public Action<FriendshipSkillEntity, DamageObject, bool> AfterFSDamageTarget;
	public Action<FriendshipSkillEntity> OnCleanUp;

	protected void CreateHitEffect(DamageObject dmgObj)
	{
		SolvaraMonoSingleton<UIToastController>.Instance.CreateHitEffect(dmgObj, 100f);
	}

	public override void OnObjPoolRecycle()
	{
		if (OnCleanUp != null)
			OnCleanUp(this);
		base.OnObjPoolRecycle();
	}
}
