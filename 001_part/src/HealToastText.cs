/*
 * Places a heal amount beside a heart sprite, fades the group in, floats it up and fades it out.
 * It then returns the toast to the pool. Callers run PlayCoroutine themselves.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class HealToastText : SolvaraMonoBehaviour
{
	public GameObject HealAmtNodeGO;

	public Transform HealAmtNodeTransform;

	public TextMeshPro HealAmtText;

	public tk2dSprite HeartSprite;

	public IEnumerator PlayCoroutine()
	{
		Vector3 localPosition = HeartSprite.transform.localPosition;
		// The heart sits half the text width to the right, and the text shifts left by half the
		// heart's scaled bounds x value.
		localPosition.x = Utility.CalculateTextWidth(HealAmtText, HealAmtText.text) / 2f;
		HeartSprite.transform.localPosition = localPosition;
		localPosition = HealAmtText.transform.localPosition;
		localPosition.x = (0f - HeartSprite.GetCurrentSpriteDef().boundsData[1].x) * HeartSprite.scale.x / 2f;
		HealAmtText.transform.localPosition = localPosition;
		HealAmtNodeGO.SetActive(value: true);
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HealAmtNodeGO, 0.3f, 0f, 1f, null, 0f, asTweenFlow: true);
		Go.to(HealAmtNodeTransform, 1f, new TweenConfig().localPosition(new Vector3(0f, 50f, 0f), useLocalPosition: true).setEaseType(EaseType.CubicInOut));
		// 0.7 s plus the 0.3 s fade equals the 1 s rise, so recycling lands as the movement ends.
		yield return new WaitForSeconds(0.7f);
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HealAmtNodeGO, 0.3f, 0f, null, 0f, true);
		yield return new WaitForSeconds(0.3f);
		ObjectPoolManager.RecycleToPool(base.gameObject);
	}
}
