/*
 * Shows a release-shot burst at a unit, facing opposite its velocity. A head-wave sprite stays on
 * the unit, follows its heading and fades with its speed until the unit slows down.
 */
using System.Collections;
using UnityEngine;

public class ReleaseShotEffect : SolvaraMonoBehaviour
{
	private static Vector3 _unitAnchor = new Vector3(0f, 0f, 0.01f);

	private static Vector3 _headWaveScaleFrom = new Vector3(0.6f, 1f, 0.01f);

	private static Vector3 _headWaveScaleTo = new Vector3(0.85f, 0.6f, 0.01f);

	private static Color _colorFrom = new Color(1f, 0.3f, 0.3f, 0.7f);

	[SerializeField]
	private ParticleSystem _releaseShotPS;

	[SerializeField]
	private tk2dSprite _headWaveSprite;

	private void Start()
	{
		_headWaveSprite.color = SolvaraColor.Transparent;
	}

	public void Activate(WanJiaQiu userUnit)
	{
		base.transform.position = userUnit.transform.position + _unitAnchor;
		// 57.29578 converts radians to degrees, and the 180-degree offset points the burst
		// backward.
		base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(userUnit.MovementControl.velocity.y, userUnit.MovementControl.velocity.x) * 57.29578f + 180f);
		_releaseShotPS.Play();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine(userUnit));
	}

	private IEnumerator ActivateCoroutine(WanJiaQiu curUserUnit)
	{
		_headWaveSprite.transform.parent = curUserUnit.transform;
		_headWaveSprite.transform.localPosition = -_unitAnchor;
		float mag;
		// The loop ends once squared speed is 100 or less, that is a speed of 10. Each pass uses
		// the value read before its wait. Both lerps clamp: at speed 1000 the scale t is about
		// 0.17 and the colour t about 0.83.
		while ((mag = curUserUnit.MovementControl.velocity.sqrMagnitude) > 100f)
		{
			yield return new WaitForEndOfFrame();
			_headWaveSprite.scale = Vector3.Lerp(_headWaveScaleTo, _headWaveScaleFrom, mag / 6000000f);
			_headWaveSprite.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(curUserUnit.MovementControl.velocity.y, curUserUnit.MovementControl.velocity.x) * 57.29578f + 270f);
			_headWaveSprite.color = Color.Lerp(SolvaraColor.Transparent, _colorFrom, mag / 1200000f);
		}
		_headWaveSprite.color = SolvaraColor.Transparent;
	}
}
