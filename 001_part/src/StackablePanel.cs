/*
 * Popup panels layered in a fixed ten-slot stack. Opening takes the slot just above the highest
 * occupied one and places the panel 50 z-units per slot in front of the panel below and of the
 * current full-screen panel. Closing frees the slot at once; after a 0.35 s shrink the panel is
 * parked off screen and then deactivated or destroyed.
 */
using UnityEngine;

public static class StackablePanelStacks
{
	public static PanelBase[] Stacks = new PanelBase[10];
}

public abstract class StackablePanel<T> : SolvaraMonoSingletonPanel<T> where T : SolvaraMonoSingletonPanel<T>
{
	[SerializeField]
	protected tk2dBaseSprite _backgroundFader;
	[SerializeField] 
	protected Transform _foregroundTransform;
	protected AbstractTween _animateTween;
	protected int _stackId = -1;

	public override void AnimateIn(float offset = 0)
	{
		if (_isShowing)
		{
			return;
		}

		_isShowing = true;

		float offsetZ = 0f;
		// Scanning down from the top, the first empty slot whose lower neighbour is filled, or
		// slot 0, is taken. For example, [A, empty, B, empty…] gives slot 3.
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null)
			{
				if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
				{
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					if (i - 1 >= 0)
					{
						offsetZ = StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
					}
					break;
				}
			}
		}

		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			offsetZ = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, offsetZ);
		}

		// z is clamped to at most -500. An empty stack in slot 0 gives -500 - 1 × 50 = -550 plus
		// offset, and slot 2 over a panel at z -600 gives -600 - 3 × 50 = -750.
		if (offsetZ > -500f)
		{
			offsetZ = -500f;
		}

		if ((_animateTween != null) && (_animateTween.state == TweenState.Running))
		{
			_animateTween.destroy();
		}

		gameObject.SetActive(true);

		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		transform.localPosition = new Vector3(0f, 0f, offsetZ - (_stackId + 1) * 50 + offset);

		if (_foregroundTransform != null)
		{
			// The foreground starts at 1% scale and grows to full size over 0.35 s, while the
			// fader fades in. Both tweens are inserted at time 0 so they run together.
			_foregroundTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		}

		var flow = new TweenFlow();
		if (_backgroundFader != null)
		{
			flow.insert(0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.35f, 0f, 0.75f, null, 0f, true, EaseType.Linear));
		}
		if (_foregroundTransform != null)
		{
			flow.insert(0f, Go.to(_foregroundTransform, 0.35f, new TweenConfig().scale(1f, false).setEaseType(EaseType.QuintOut)));
		}
		flow.play();
		_animateTween = flow;
	}

	public override void AnimateOut(bool setInactive = false)
	{
		if (!_isShowing)
		{
			return;
		}

		_isShowing = false;

		// The slot is freed immediately, so another panel can take it while this one is still
		// shrinking.
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;

		transform.parent = null;

		var flow = new TweenFlow();
		if (_backgroundFader != null)
		{
			flow.insert(0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.35f, 0f, null, 0f, true, EaseType.Linear));
		}
		if (_foregroundTransform != null)
		{
			flow.insert(0f, Go.to(_foregroundTransform, 0.35f, new TweenConfig().scale(0f, false).setEaseType(EaseType.QuintOut)));
		}
		flow.play();
		flow.setOnCompleteHandler(delegate(AbstractTween obj)
			{
				// Checking _isShowing stops the handler from parking or deactivating a panel that
				// was reopened during the shrink.
				if (transform && !_isShowing)
				{
					transform.localPosition = new Vector3(-2000f, -2000f, 0f);
					if (DestroyAfterAnimateOut)
					{
						Destroy(gameObject);
					}
					else if (!_doNotDeactivateAfterAnimateOut)
					{
						gameObject.SetActive(false);
					}
				}
			});

		_animateTween = flow;
	}
}
