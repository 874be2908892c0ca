/*
 * Attaches a toxic-fumes effect to the caster, plays the fumes, pulses the frame sprite and
 * deactivates after one fumes duration. CasterUnit must be set before Activate.
 */
using UnityEngine;

public class ToxicFumesEffect : BaseAnimationEffect
{
	[SerializeField]
	private ParticleSystem _fumesPS;

	[SerializeField]
	private tk2dSprite _frameSprite;

	public readonly float Duration = 1.5f;

	public UnitEntity CasterUnit { get; set; }

	public override void Activate()
	{
		base.transform.parent = CasterUnit.transform;
		base.transform.localPosition = new Vector3(0f, 0f, 0.1f);
		if ((bool)_fumesPS)
		{
			_fumesPS.Play();
		}
		if ((bool)_frameSprite)
		{
			// Alpha rises to 0.6 over 0.7 s, then after 0.3 s falls to 0 over 0.7 s, 1.7 s in all.
			Color color = _frameSprite.color;
			color.a = 0.6f;
			Go.to(_frameSprite, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color)).setEaseType(EaseType.QuadIn).onComplete(delegate
			{
				color.a = 0f;
				Go.to(_frameSprite, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color)).setDelay(0.3f).setEaseType(EaseType.QuadOut));
			}));
		}
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_fumesPS.duration, delegate
		{
			Deactivate();
		}));
	}

	public override void Deactivate()
	{
		if ((bool)_fumesPS)
		{
			_fumesPS.Stop();
		}
		// Recycling waits another fumes duration so emitted particles can die out.
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(_fumesPS.duration, delegate
		{
			ObjectPoolManager.RecycleToPool(base.gameObject);
		}));
	}
}
