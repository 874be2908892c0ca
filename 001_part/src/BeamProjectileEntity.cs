/*
 * Fires a beam along transform.up. Init sizes and colours the sprites and schedules an animation
 * coroutine on the fixed-update controller. That coroutine fades the beam in, sphere-casts once,
 * starts a damage coroutine for each unit hit, flickers, fades out and returns the object to the
 * pool. Enemies take NumberOfHits hits spaced by DelayBetwHits, while same-team units may instead
 * have their friend skill activated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeamProjectileEntity : FriendshipSkillEntity {
	public Transform BeamSpriteRootTransform;

	public tk2dSlicedSprite BeamBottom;

	public tk2dSlicedSprite BeamTop;

	public LayerMask SphereCastLayer;

	protected float _radius;

	[System.NonSerialized]
	public bool ActivateOthersFS;

	/// <summary>
	/// NonSerialized, so inspector values are ignored; with the defaults the hit phase lasts 3 ×
	/// 0.05 = 0.15 seconds.
	/// </summary>
	[System.NonSerialized]
	public int NumberOfHits = 3;

	[System.NonSerialized]
	public float DelayBetwHits = .05f;

	[System.NonSerialized]
	public int Damage;

	protected DamageType _damageType;

	/// <summary>
	/// Maintained by the trigger callbacks and cleared in Init and on pool recycle, so a reused
	/// beam starts with an empty list.
	/// </summary>
	private List<Collider> _intersectedColliders = new List<Collider>(10);

	public virtual void Init(UnitEntity originator, float radius, DamageType dmgType, float length = 0f) {
		_originator = originator;

		_damageType = dmgType;

		var dimen = BeamTop.dimensions;
		// The top sprite matches the sphere-cast diameter and the bottom is 1.3 times wider, so a
		// radius of 20 gives widths of 40 and 52.
		dimen.x = radius * 2;
		BeamTop.dimensions = dimen;
		dimen.x *= 1.3f;
		BeamBottom.dimensions = dimen;
		BeamBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
		ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

		_radius = radius;

		_intersectedColliders.Clear();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleBeamSpriteAnimationCoroutine());
	}

	public override void OnObjPoolRecycle() {
		_intersectedColliders.Clear();

		base.OnObjPoolRecycle();
	}

	protected void OnTriggerEnter(Collider other) {
		_intersectedColliders.Add(other);
	}

	protected void OnTriggerExit(Collider other) {
		_intersectedColliders.Remove(other);
	}

	IEnumerator HandleBeamSpriteAnimationCoroutine() {
		const float fadeInTime = .3f;
		var additionalDuration = NumberOfHits * DelayBetwHits;
		const float fadeOutTime = .5f;

		var initialTopX = BeamTop.dimensions.x;
		var initialBottomX = BeamBottom.dimensions.x;

		var whileLoopStartTime = Time.fixedTime;

		Go.to(BeamSpriteRootTransform, fadeInTime + additionalDuration + fadeOutTime, new TweenConfig().shake(new Vector3(5, 5), ShakeType.Position, 1, true));
		ParticleSys.Play();

		// Fade-in over 0.3 seconds: alpha rises from 0 to 0.9 and both sprites widen from 0 to
		// their Init widths.
		while (Time.fixedTime - whileLoopStartTime <= fadeInTime) {
			var colorTop = BeamTop.color;
			colorTop.a = Mathf.Lerp(0f, .9f, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
			BeamTop.color = colorTop;
			var dimensionsTop = BeamTop.dimensions;
			dimensionsTop.x = Mathf.Lerp(0f, initialTopX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
			BeamTop.dimensions = dimensionsTop;

			var colorBtm = BeamBottom.color;
			colorBtm.a = colorTop.a;
			BeamBottom.color = colorBtm;
			var dimensionsBtm = BeamBottom.dimensions;
			dimensionsBtm.x = Mathf.Lerp(0f, initialBottomX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
			BeamBottom.dimensions = dimensionsBtm;

			yield return null;
		}

		// Targets are chosen once, after the fade-in, and colliders that do not resolve to a unit
		// are skipped.
		var hits = Physics.SphereCastAll(transform.position, _radius, transform.up, 3000f, SphereCastLayer);

		for (var x = 0; x < hits.Length; x++) {
			var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(hits[x].collider);

			if (unit != null) {
				var hitPos = hits[x].point;

				SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DelayedDamageCoroutine(DelayBetwHits, unit, hitPos));
			}
		}

		whileLoopStartTime = Time.time;

		var initialA = BeamBottom.color.a;

		// Flicker: both sprites share a random alpha up to 0.15 below the faded-in level for as
		// long as the hits take.
		while (Time.time - whileLoopStartTime < additionalDuration) {
			var colorBtm = BeamBottom.color;
			colorBtm.a = Random.Range(initialA - .15f, initialA);
			BeamBottom.color = colorBtm;
			var colorTop = BeamTop.color;
			colorTop.a = colorBtm.a;
			BeamTop.color = colorTop;

			yield return null;
		}

		ParticleSys.Stop();

		whileLoopStartTime = Time.fixedTime;

		var initialAlpha = BeamBottom.color.a;

		while (Time.time - whileLoopStartTime < fadeOutTime) {
			var colorBtm = BeamBottom.color;
			colorBtm.a = Mathf.Lerp(initialAlpha, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
			BeamBottom.color = colorBtm;
			var colorTop = BeamTop.color;
			colorTop.a = colorBtm.a;
			BeamTop.color = colorTop;
			var dimensionsBtm = BeamBottom.dimensions;
			dimensionsBtm.x = Mathf.Lerp(initialBottomX, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
			BeamBottom.dimensions = dimensionsBtm;
			var dimensionsTop = BeamTop.dimensions;
			dimensionsTop.x = Mathf.Lerp(initialTopX, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
			BeamTop.dimensions = dimensionsTop;

			yield return null;
		}

		// The damage coroutines run separately and are not waited on here.
		ObjectPoolManager.RecycleToPool(this.gameObject);
	}

	protected IEnumerator DelayedDamageCoroutine(float delay, UnitEntity unit, Vector3 hitPos) {
		for (var i = 0; i < NumberOfHits; i++) {
			if (unit != null && _originator != null) {
				// A same-team unit ends the coroutine on its first pass, so it takes no damage,
				// and its friend skill fires at most once and only when ActivateOthersFS is set.
				// For enemies, the last argument passed to the callbacks is true only on the final
				// hit.
				if (unit.TeamIndex == _originator.TeamIndex) {
					if (ActivateOthersFS) {
						var wjq = unit as WanJiaQiu;

						if (wjq != null)
							wjq.ActivateFriendSkill(_originator);
					}

					yield break;
				} else {
					var dmgObj = _originator.CreateDamageObj(unit, hitPos, Damage, _damageType);

					if (BeforeFSDamageTarget != null)
						BeforeFSDamageTarget.Invoke(this, dmgObj, i == NumberOfHits - 1);

					_originator.DealDamageToTargetInDmgObj(dmgObj);

					if (AfterFSDamageTarget != null)
						AfterFSDamageTarget.Invoke(this, dmgObj, i == NumberOfHits - 1);

					CreateHitEffect(dmgObj);
				}
			}

			var t = 0f;

			// Sums fixed ticks until they pass delay, so a delay of 0.05 with a fixedDeltaTime of
			// 0.02 waits three ticks (0.02, 0.04, 0.06).
			while (t <= delay) {
				yield return null;

				t += Time.fixedDeltaTime;
			}
		}
	}
}
