/*
 * Base for full-screen panels of which one is shown at a time, tracked in
 * NonStackablePanelCurrentDisplay.CurrentDisplayedPanel. AnimateIn claims that slot, slides the
 * previous panel out, and slides this one in from the right. AnimateOut slides it further right,
 * then deactivates or destroys it. The _isShowing flag makes repeated calls to either method
 * return early.
 */
using UnityEngine;

public abstract class NonStackablePanel<T> : SolvaraMonoSingletonPanel<T> where T : SolvaraMonoSingletonPanel<T>
{
	[SerializeField]
	private Transform _foregroundTransform;
	[SerializeField]
	private tk2dSprite _backgroundFader;
	protected Tween _animateTween;
	protected Tween _fadeTween;
	/// <summary>
	/// Gives the running slide tween's duration, or 0 when no slide is running.
	/// </summary>
	public float TweenDuration
	{
		get
		{
			if ((_animateTween != null) && (_animateTween.state == TweenState.Running))
			{
				return _animateTween.duration;
			}

			return 0f;
		}
	}

	public override void AnimateIn(float offset = 0)
	{
		if (_isShowing)
		{
			return;
		}

		gameObject.SetActive(true);

		var previousActivePanel = NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
		// The new panel is registered before the previous one animates out. That AnimateOut then
		// finds itself no longer current and leaves this registration in place.
		NonStackablePanelCurrentDisplay.CurrentDisplayedPanel = this;

		float delay = 0f;
		if (previousActivePanel != null)
		{
			// The 0.3 s delay matches the previous panel's 0.3 s slide-out.
			delay = 0.3f;

			previousActivePanel.AnimateOut(true);
		}

		_isShowing = true;

		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.UnstackablePanelAnchor.transform;

		Transform targetTransform = _foregroundTransform;

		if (_foregroundTransform)
		{
			transform.localPosition = Vector3.zero;
			targetTransform = _foregroundTransform;
		}
		else
		{
			targetTransform = transform;
		}

		// Starts 1080 units to the right at z -150 + offset, then eases to x 0 and z -100 + offset
		// over 0.7 s.
		targetTransform.localPosition = new Vector3(1080f, 0f, -150 + offset);

		if ((_animateTween != null) && (_animateTween.state == TweenState.Running))
		{
			_animateTween.destroy();
		}

		_animateTween = Go.to(targetTransform, 0.7f, new TweenConfig().localPosition(new Vector3(0f, 0f, -100 + offset), false).setEaseType(EaseType.QuintOut).setDelay(delay));

		if (_backgroundFader != null)
		{
			if ((_fadeTween != null) && (_fadeTween.state == TweenState.Running))
			{
				_fadeTween.destroy();
			}
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.5f, 0f, 0.85f, null, 0f, true, EaseType.Linear);
		}
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut = true)
	{
		if (!_isShowing)
		{
			return;
		}

		_isShowing = false;

		// Clears the registration only if this panel still holds it, so a newer panel isn't
		// unregistered.
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel == this)
		{
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel = null;
		}

		if ((_animateTween != null) && (_animateTween.state == TweenState.Running))
		{
			_animateTween.destroy();
		}

		var animateTargetTransform = _foregroundTransform;
		if (animateTargetTransform == null)
		{
			animateTargetTransform = transform;
		}

		// Moves 1200 units right of the current position, because this localPosition call is
		// relative, over 0.3 s.
		_animateTween = Go.to(animateTargetTransform, 0.3f, new TweenConfig().localPosition(new Vector3(1200f, 0f, 0f), true).setEaseType(EaseType.QuadOut));
		// When the slide ends the panel is unparented. If asked to deactivate, it is destroyed
		// when DestroyAfterAnimateOut is true, otherwise set inactive.
		_animateTween.setOnCompleteHandler(delegate(AbstractTween a)
			{
				transform.parent = null;
				_animateTween = null;

				if (setInactiveAfterAnimateOut)
				{
					if (DestroyAfterAnimateOut)
					{
						Destroy(gameObject);
					}
					else
					{
						gameObject.SetActive(false);
					}
				}
			});

		if (_backgroundFader != null)
		{
			if ((_fadeTween != null) && (_fadeTween.state == TweenState.Running))
			{
				_fadeTween.destroy();
			}

			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.7f, 0f, null, 0f, true, EaseType.Linear);

		}
	}
}
