using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A banner across the field: it pops in, holds for HoldDuration and pops out again. The
/// coroutine returned by Activate ends when the banner is gone, so callers can wait for it.
/// </summary>
public class BaseTitleAnimation : SolvaraMonoBehaviour
{
	[SerializeField]
	protected GameObject _rootNode;
	[SerializeField]
	protected Transform _titleTransform;
	[SerializeField]
	protected AudioClip _sfx;

	public float TweenDuration = 0.3f;
	public float HoldDuration = 0.8f;

	protected virtual void Awake()
	{
		_rootNode.SetActive(false);
	}

	/// <summary>
	/// The banner's object may wait inactive until its first showing; only its root node hides.
	/// </summary>
	public Coroutine Activate(Action onComplete)
	{
		gameObject.SetActive(true);
		return StartCoroutine(ActivateCoroutine(onComplete));
	}

	public virtual Coroutine Deactivate()
	{
		return StartCoroutine(AnimateOutCoroutine());
	}

	/// <summary>
	/// Subclasses fill in their texts and sprites here, just before the banner shows.
	/// </summary>
	protected virtual void PrepareTitle()
	{
	}

	protected virtual IEnumerator ActivateCoroutine(Action onComplete)
	{
		yield return StartCoroutine(AnimateInCoroutine());
		yield return new WaitForSeconds(HoldDuration);
		yield return StartCoroutine(AnimateOutCoroutine());

		if (onComplete != null)
			onComplete();
	}

	protected IEnumerator AnimateInCoroutine()
	{
		PrepareTitle();
		_rootNode.SetActive(true);
		if (_sfx != null)
			tk2dUIAudioManager.Instance.Play(_sfx);
		_titleTransform.localScale = Vector3.zero;
		Go.to(_titleTransform, TweenDuration, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.BackOut));
		yield return new WaitForSeconds(TweenDuration);
	}

	protected IEnumerator AnimateOutCoroutine()
	{
		Go.to(_titleTransform, TweenDuration, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.BackIn));
		yield return new WaitForSeconds(TweenDuration);
		_rootNode.SetActive(false);
	}
}
