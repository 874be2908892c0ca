/*
 * Extension methods that fade every tk2d sprite under a GameObject, and optionally every
 * TextMeshPro text, including inactive children and the root itself. Forms with a from value first
 * snap all alphas to it. Every form then builds one TweenFlow in TweenAlphaRecursively, with one
 * GoKit tween per component inserted at time 0. Each tween keeps its component's RGB and changes
 * only alpha. The flow is already playing when handed back.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Fades everything under a game object: its tk2d sprites, and with TextMeshPro its texts too. The
/// forms with from first set that alpha. The fades play at once, together in a TweenFlow that gets
/// onComplete and is returned when asTweenFlow (e.g. to insert into another flow or to complete it).
/// </summary>
public static class SolvaraGoKit
{
	public static TweenFlow TweenTk2dTextMeshProInstancesAlphaRecursively(this GameObject go, float duration, float from, float to, Action<AbstractTween> onComplete = null, float delay = 0f, bool asTweenFlow = true, EaseType easeType = EaseType.Linear)
	{
		// The alpha is set before the tweens are built, so each color property reads it as its
		// start value in prepareForUse.
		SetAlphaRecursively(go, true, from);
		return TweenAlphaRecursively(go, true, duration, to, onComplete, delay, asTweenFlow, easeType);
	}

	public static TweenFlow TweenTk2dTextMeshProInstancesAlphaRecursively(this GameObject go, float duration, float to, Action<AbstractTween> onComplete = null, float delay = 0f, bool asTweenFlow = true, EaseType easeType = EaseType.Linear)
	{
		return TweenAlphaRecursively(go, true, duration, to, onComplete, delay, asTweenFlow, easeType);
	}

	public static TweenFlow TweenTk2dInstancesAlphaRecursively(this GameObject go, float duration, float from, float to, Action<AbstractTween> onComplete = null, float delay = 0f, bool asTweenFlow = true, EaseType easeType = EaseType.Linear)
	{
		SetAlphaRecursively(go, false, from);
		return TweenAlphaRecursively(go, false, duration, to, onComplete, delay, asTweenFlow, easeType);
	}

	public static TweenFlow TweenTk2dInstancesAlphaRecursively(this GameObject go, float duration, float to, Action<AbstractTween> onComplete = null, float delay = 0f, bool asTweenFlow = true, EaseType easeType = EaseType.Linear)
	{
		return TweenAlphaRecursively(go, false, duration, to, onComplete, delay, asTweenFlow, easeType);
	}

	private static void SetAlphaRecursively(GameObject go, bool withTextMeshPro, float alpha)
	{
		// Passing true includes inactive objects, so hidden children also get the alpha and show
		// it when they are enabled.
		foreach (tk2dBaseSprite sprite in go.GetComponentsInChildren<tk2dBaseSprite>(true))
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
		}

		if (!withTextMeshPro)
			return;

		foreach (TextMeshPro text in go.GetComponentsInChildren<TextMeshPro>(true))
		{
			Color color = text.color;
			color.a = alpha;
			text.color = color;
		}
	}

	private static TweenFlow TweenAlphaRecursively(GameObject go, bool withTextMeshPro, float duration, float alpha, Action<AbstractTween> onComplete, float delay, bool asTweenFlow, EaseType easeType)
	{
		TweenFlow flow = new TweenFlow();

		foreach (tk2dBaseSprite sprite in go.GetComponentsInChildren<tk2dBaseSprite>(true))
		{
			// The end color is the component's current color with only alpha replaced; for
			// example, (1, 0.5, 0, 1) faded to 0 ends at (1, 0.5, 0, 0).
			Color color = sprite.color;
			color.a = alpha;
			// All tweens start at offset 0 with the same duration, delay and ease, so they finish
			// together.
			flow.insert(0f, Go.to(sprite, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color)).setDelay(delay).setEaseType(easeType)));
		}

		if (withTextMeshPro)
		{
			foreach (TextMeshPro text in go.GetComponentsInChildren<TextMeshPro>(true))
			{
				Color color = text.color;
				color.a = alpha;
				flow.insert(0f, Go.to(text, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(color)).setDelay(delay).setEaseType(easeType)));
			}
		}

		if (onComplete != null)
			flow.setOnCompleteHandler(onComplete);
		// The flow always plays; asTweenFlow only decides whether the caller gets a handle to it.
		// With false the fade still runs, and onComplete still fires.
		flow.play();

		return asTweenFlow ? flow : null;
	}
}
