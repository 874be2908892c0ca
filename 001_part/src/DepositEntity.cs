/*
 * Base for board pickups. Initialise resets the turn countdown and pops the sprite in, and
 * OnNewTurn counts turns down and destroys the deposit when they run out. Activate plays the
 * pickup sound and updates a stage-wide collection record before subclasses apply their effect.
 */
using System.Collections;
using UnityEngine;


public abstract class DepositEntity : GameEntity {
	[System.NonSerialized]
	public int Remaining;
	[System.NonSerialized]
	public int Duration = 3;
	[System.NonSerialized]
	public float Boost = 1f;

	[SerializeField]
	protected tk2dSprite _sprite;
	public tk2dSprite Sprite { get { return _sprite; } }

	public AudioClip ActivateSfx;

	public ParticleSystem InitialisedParticleSys;

	public Collider ColliderCast;

	/// <summary>
	/// Static, so every deposit shares one counter; it is copied into the persisted record whenever
	/// it exceeds the stored best.
	/// </summary>
	public static int OneStageMostBoostsCollected = 0;

	public virtual void Initialise() {
		Remaining = Duration;

		Sprite.scale = new Vector3(0, 0, 1);

		Go.to(Sprite, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one))
											.setEaseType(EaseType.ElasticOut)
		);
		this.collider.enabled = true;
		ColliderCast.enabled = true;
	}

	public virtual void CleanUp() {
		Destroy(this.gameObject);
	}

	/// <summary>
	/// With the default Duration of 3, the third call brings Remaining to 0 and destroys the
	/// deposit.
	/// </summary>
	public virtual void OnNewTurn() {
		Remaining--;

		if (Remaining <= 0)
			CleanUp();
	}

	public virtual void Activate(WanJiaQiu unit) {
		tk2dUIAudioManager.Instance.Play(this.ActivateSfx);

		OneStageMostBoostsCollected++;
		if (OneStageMostBoostsCollected > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostBoostsCollected)
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostBoostsCollected = OneStageMostBoostsCollected;
	}

	protected virtual Job AnimateIntoPlay() {
		return Job.Make(AnimateIntoPlayCoroutine());
	}

	IEnumerator AnimateIntoPlayCoroutine() {
		_sprite.transform.localScale = new Vector3(3, 3, 1);

		Go.to(_sprite.transform, .7f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.ExpoOut));

		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_sprite.gameObject, .7f, 0, 1);

		InitialisedParticleSys.Play();

		yield return new WaitForSeconds(.7f);
	}

	/// <summary>
	/// Returns null here, and the subclasses shown override it because they subscribe to the
	/// returned job's jobComplete.
	/// </summary>
	protected virtual Job AnimateActivated() {
		return null;
	}
}
