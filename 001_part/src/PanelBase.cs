/*
 * Base for all panels: holds the back button and the showing flag, and leaves AnimateIn and
 * AnimateOut to subclasses. DestroyAfterAnimateOut is false unless overridden, so hidden panels
 * are deactivated rather than destroyed.
 */
using UnityEngine;

public abstract class PanelBase : SolvaraMonoBehaviour
{
	[SerializeField]
	protected tk2dUIItem _backBtn;
	protected bool _isShowing = false;
	/// <summary>
	/// Read by StackablePanel's close handler to keep a hidden panel active.
	/// </summary>
	protected bool _doNotDeactivateAfterAnimateOut = false;

	public virtual bool IsShowing
	{
		get
		{
			return _isShowing;
		}
	}

	public virtual tk2dUIItem BackBtn
	{
		get
		{
			return _backBtn;
		}
	}

	public abstract void AnimateIn(float offset = 0);
	public abstract void AnimateOut(bool setInactive = true);

	protected virtual bool DestroyAfterAnimateOut
	{
		get
		{
			return false;
		}
	}
}
