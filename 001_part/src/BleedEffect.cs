/*
 * Plays a bleed particle system, stops it after its duration, then recycles the object after one
 * more duration. Both waits run through the core game's fixed-update enumerator list.
 */
using UnityEngine;

public class BleedEffect : BaseAnimationEffect {
    [SerializeField]
    private ParticleSystem _bleedPS;

    public override void Activate() {
		if(_bleedPS)
            _bleedPS.Play();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_bleedPS.duration, delegate {
			Deactivate();
		}));
	}

	public override void Deactivate() {
		if(_bleedPS)
			_bleedPS.Stop();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_bleedPS.duration, delegate {
			ObjectPoolManager.RecycleToPool(gameObject);
		}));
	}
}
