/*
 * Plays a two-slash attack flourish. Both slashes sweep from right to left while growing to full
 * width, and boast lines burst. The whole object then fades out and is recycled after 0.4 s. The
 * two Play overloads match except that one tints the boast lines. Both return null, so callers
 * have nothing to wait on.
 */
using UnityEngine;

public class PrecisionAssaultEffect : MonoBehaviour
{
	public tk2dSprite SlashBtnSpriteLeft;

	public tk2dSprite SlashBtmSpriteRight;

	[SerializeField]
	private ParticleSystem _boastLines;

	[SerializeField]
	private Transform _slashTransformLeft;

	[SerializeField]
	private Transform _slashTransformRight;

	public Coroutine Play()
	{
		// Each play resets the slashes, because the tweens leave them at x -1500 with full scale.
		// An x scale of 0 makes each slash start with no width.
		_slashTransformLeft.localPosition = new Vector3(1500f, 0f, 0f);
		_slashTransformLeft.localScale = new Vector3(0f, 1f, 1f);
		_slashTransformRight.localPosition = new Vector3(1500f, 0f, 0f);
		_slashTransformRight.localScale = new Vector3(0f, 1f, 1f);
		Go.to(_slashTransformLeft, 0.4f, new TweenConfig().localPosition(new Vector3(-1500f, 0f, 0f), useLocalPosition: true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.4f, new TweenConfig().localPosition(new Vector3(-1500f, 0f, 0f), useLocalPosition: true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformLeft, 0.15f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.15f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuadOut));
		_boastLines.Play();
		// Alpha fades from 1 to 0 over 0.25 s after a 0.15 s delay. It ends at 0.4 s, when the
		// delayed recycle fires.
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(base.gameObject, 0.25f, 1f, 0f, null, 0.15f, true, EaseType.QuadIn);
		ObjectPoolManager.RecycleToPool(base.gameObject, 0.4f);
		return null;
	}

	public Coroutine Play(Color color)
	{
		_slashTransformLeft.localPosition = new Vector3(1500f, 0f, 0f);
		_slashTransformLeft.localScale = new Vector3(0f, 1f, 1f);
		_slashTransformRight.localPosition = new Vector3(1500f, 0f, 0f);
		_slashTransformRight.localScale = new Vector3(0f, 1f, 1f);
		Go.to(_slashTransformLeft, 0.4f, new TweenConfig().localPosition(new Vector3(-1500f, 0f, 0f), useLocalPosition: true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.4f, new TweenConfig().localPosition(new Vector3(-1500f, 0f, 0f), useLocalPosition: true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformLeft, 0.15f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.15f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuadOut));
		_boastLines.startColor = color;
		_boastLines.Play();
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(base.gameObject, 0.25f, 1f, 0f, null, 0.15f, true, EaseType.QuadIn);
		ObjectPoolManager.RecycleToPool(base.gameObject, 0.4f);
		return null;
	}
}
