using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The fade that ends a scene: onComplete runs when the fade is over (it usually activates the next
/// scene). Unscaled time, so a paused battle still fades.
/// </summary>
public class FadeCamera : MonoBehaviour
{
	public static void FadeOut(float duration, Action onComplete)
	{
		FadeCamera fadeCamera = new GameObject("FadeCamera").AddComponent<FadeCamera>();
		fadeCamera.StartCoroutine(fadeCamera.FadeOutCoroutine(duration, onComplete));
	}

	private IEnumerator FadeOutCoroutine(float duration, Action onComplete)
	{
		float t = 0f;
		while (t < duration)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		onComplete();
		Destroy(gameObject);
	}
}
