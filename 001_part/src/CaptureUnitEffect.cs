/*
 * Animates a captured-unit disc. It starts invisible; after 0.5 s it fades in, grows and bounces
 * down from a height. It then flies on a curved path to the captured-units counter and returns to
 * the pool.
 */
using UnityEngine;
using System.Collections;

public class CaptureUnitEffect : SolvaraMonoBehaviour {
	[SerializeField]
	private tk2dSprite _sprite;
	private float _dropHeight;

	public void Activate(int rarity, float dropHeight) {
		_sprite.color = new Color(1f, 1f, 1f, 0f);
		_sprite.scale = Vector3.zero;
		_sprite.transform.localRotation = Quaternion.identity;
		// Rarity 1 or 2 gives discSmall1, and rarity 6 or higher gives discSmall4.
		_sprite.SetSprite("discSmall" + Mathf.Clamp(rarity - 1, 1, 4));
		_dropHeight = dropHeight;

		StartCoroutine(ActivateCoroutine());
	}

	private IEnumerator ActivateCoroutine() {
		yield return new WaitForSeconds(0.5f);

		Go.to(_sprite, 1f, new TweenConfig ().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
		Go.to(_sprite, 1f, new TweenConfig ().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one)).setEaseType(EaseType.QuadOut));
		Go.from(transform, 1f, new TweenConfig ().localPosition(new Vector3(0f, _dropHeight, 0f), true).setEaseType(EaseType.BounceOut));

		yield return new WaitForSeconds(1.5f);

		Vector3[] path = new Vector3[3];
		path[0] = transform.position;
		path[2] = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CapturedUnitsCountTextMesh.transform.position;
		path[2].z = path[0].z;
		Quaternion quart = Quaternion.AngleAxis(90f, Vector3.forward);
		int sign = MyRandom.Sign;
		// The control point sits an eighth of the way along the path, pushed sideways by a quarter
		// of its length. From (0,0) to (8,0), it is (1, 2) or (1, -2), depending on sign.
		path[1] = (path[2] - path[0]) / 8 + path[0] + (quart * (path[2] - path[0]) / 4) * sign;

		Go.to(transform, 1f, new TweenConfig ().positionPath(new GoSpline(path)).setEaseType(EaseType.QuintIn));
		Go.to(_sprite.transform, 1f, new TweenConfig ().localRotation(new Vector3(0f, 0f, sign * -90f)).setEaseType(EaseType.QuintIn));

		yield return new WaitForSeconds(1f);

		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
