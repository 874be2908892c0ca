using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The game-over banner stays up after it has popped in; onComplete runs then. Only a revive
/// takes it away, through Deactivate.
/// </summary>
public class UIGameOverTitleAnimation : BaseTitleAnimation
{
	protected override IEnumerator ActivateCoroutine(Action onComplete)
	{
		yield return StartCoroutine(AnimateInCoroutine());
		yield return new WaitForSeconds(HoldDuration);

		if (onComplete != null)
			onComplete();
	}
}
