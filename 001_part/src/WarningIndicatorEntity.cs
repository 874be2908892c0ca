/*
 * A blinking warning marker with an optional line pointing back to a source. A Job ping-pongs its
 * alpha until CleanUp kills the job and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WarningIndicatorEntity : GameEntity {
	public tk2dSlicedSprite IndicatorSprite;
	public tk2dTiledSprite IndicatorLineSprite;
	public tk2dSprite IndicatorLineCoverSprite;
	public GameObject MasksGO;
	public tk2dUIMask LeftMask;
	public tk2dUIMask RightMask;

	private Job _blinkingWarningJob;

	public void Activate(float lowestAlpha = 0.1f, float highestAlpha = 0.5f) {
		// Calling this again while the marker is blinking keeps the running job and its original
		// alpha range.
		if (_blinkingWarningJob == null || _blinkingWarningJob.Running == false) {
			_blinkingWarningJob = Job.Make(BlinkingWarningCoroutine(lowestAlpha, highestAlpha));
		}
	}

	private IEnumerator BlinkingWarningCoroutine(float lowestAlpha, float highestAlpha) {
		float time = 0f;
		float blinkTime = 1.1f;
		float initialAlpha = lowestAlpha;
		float finalAlpha = highestAlpha;
		Color col = IndicatorSprite.color;
		while (this) {
			time += Time.deltaTime;
			col.a = Mathf.Lerp(initialAlpha, finalAlpha, time / blinkTime);
			IndicatorSprite.color = col;
			// Line sprites get double the marker's alpha; for example, 0.5 becomes 1.
			col.a *= 2;
			if (IndicatorLineSprite)
				IndicatorLineSprite.color = col;
			if (IndicatorLineCoverSprite)
				IndicatorLineCoverSprite.color = col;

			// Every 1.1 s the endpoints swap, so the alpha fades up and then back down.
			if (time >= blinkTime) {
				time = 0;
				float tempAlpha = initialAlpha;
				initialAlpha = finalAlpha;
				finalAlpha = tempAlpha;
			}
			yield return null;
		}
	}

	public void CleanUp() {
		if (_blinkingWarningJob != null)
			_blinkingWarningJob.Kill();
		Destroy(gameObject);
	}

	/// <summary>
	/// For example, a from value of (3, 4) gives a length of 5 and an angle of -36.87 degrees.
	/// Points to the right turn the line clockwise.
	/// </summary>
	public void SetLine(Vector3 from) {
		IndicatorLineSprite.gameObject.SetActive(true);
		IndicatorLineCoverSprite.gameObject.SetActive(true);
		float angle = Vector2.Angle(from, Vector2.up);
		if (from.x > 0)
			angle *= -1;

		// The height is divided by scale.y so that the drawn line is from.magnitude long.
		IndicatorLineSprite.dimensions = new Vector2(IndicatorLineSprite.dimensions.x, from.magnitude / IndicatorLineSprite.scale.y);
		IndicatorLineSprite.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
	}
}
