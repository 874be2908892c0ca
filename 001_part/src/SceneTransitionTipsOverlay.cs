/*
 * Shows a loading overlay during a scene change. AnimateIn takes the next free stackable-panel
 * slot and places the panel in front of other panels. It then fades in and starts two coroutines.
 * One instantiates a tip prefab after half the fade time. The other waits for AllowSceneChange,
 * loads SceneToLoad in the background for at least a minimum time, and may wait for a tap when
 * AllowPause is set. Only then does it fade the camera and let the new scene activate. AnimateOut
 * releases the slot, stops the coroutines and destroys the tip.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransitionTipsOverlay : StackablePanel<SceneTransitionTipsOverlay>
{
	/// <summary>
	/// Static, so the tip rotation continues across overlays. It starts from the server timestamp
	/// on the first show and goes up by one for each tip shown.
	/// </summary>
	static int _indexer = -1;
	
	[SerializeField]
	private GameObject[] _tipPrefabs;
	[SerializeField]
	private tk2dUIItem _continueBtn;
	[SerializeField]
	private Transform _tipsDisplayRootTransform;
	[SerializeField]
	private ParticleSystem _highlightReadyPS;

	[SerializeField]
	private TextMeshPro _indicatorText;
	[SerializeField]
	private TextMeshPro _readyText;
	
	[SerializeField]
	private SpriteRenderer _unitSprite;
	
	[SerializeField]
	private AudioClip _readySfx;

	[System.NonSerialized]
	public string SceneToLoad;
	
	[System.NonSerialized]
	public bool AllowSceneChange = true;
	
	[System.NonSerialized]
	public bool AllowPause = true;

	[System.NonSerialized]
	public float FadeInTime = 1.5f;
	
	private TweenFlow _faderTween;
	private GameObject _instantiatedGO;
	
	public override void AnimateIn (float offset = 0)
	{
		// Do nothing if we are already showing - ignore all multiple clicks
		if(_isShowing)
			return;

		_isShowing = true;

		// Showing all the tips in a sequence - increasing list number until we run out
		// Wrapping around the list to the desired number (helps when the number of tips changes)
		if (_indexer < 0)
			_indexer = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		
		// Keeps the overlay at z -500 or nearer to the camera than that, whatever the stacks
		// contain.
		const float panelDepthOffset = -500.0f;
		float targetDepth = panelDepthOffset;
		// Scans down from the top for the free slot just above the occupied ones. With stacks [A,
		// null, null], slot 2 is skipped because slot 1 is empty, slot 1 is taken, and A's depth
		// becomes the base.
		for(int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if(StackablePanelStacks.Stacks[i] == null)
			{
				if(i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
				{
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					if(i - 1 >= 0)
					{
						targetDepth = StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
					}
					break;
				}
			}
		}
		
		// Also stays in front of the current non-stackable panel, since the smaller z is the
		// nearer one.
		if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			targetDepth = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, targetDepth);
		}
		targetDepth = Mathf.Min(panelDepthOffset, targetDepth);
		
		// Fly in
		if(_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Each slot moves 50 further forward. In slot 1 with a base of -600, z is -600 - 100 =
		// -700.
		transform.localPosition = new Vector3(0.0f, 0.0f, (targetDepth - (_stackId + 1) * 50.0f) + offset);

		// Hide "READY" text for now
		_readyText.gameObject.SetActive(false);
		
		// Fade in
		if(_faderTween != null && _faderTween.state == TweenState.Running)
		{
			// Completing a running fade first stops two fades from fighting over the same alpha.
			_faderTween.complete();
		}
		_faderTween = _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(FadeInTime, 0.0f, 1.0f, null, 0.0f, asTweenFlow: true);
		
		StartCoroutine(WaitForGoAheadCoroutine());
		StartCoroutine(WaitAndShowTipsCoroutine());

		// The loader icon unit comes from the seconds since start, taken modulo MaxUnitNumShown.
		int unitNumber = (int)Time.time % LoadSpinnerDialogPanel.MaxUnitNumShown;
		Sprite iconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(unitNumber);
		_unitSprite.sprite = iconSprite;
	}

	public override void AnimateOut (bool setInactive = true)
	{
		// Do nothing if we are already not showing
		if(!_isShowing)
			return;
		
		_isShowing = false;
		
		// Clears the slot so the next stackable panel can take it, then moves the panel off
		// screen.
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;
		transform.parent = null;
		transform.localPosition = new Vector3(-2000.0f, -2000.0f, 0.0f);

		_highlightReadyPS.Stop();
		// Stops any pending tip spawn and load wait. A load whose camera fade has already started
		// is not affected.
		StopAllCoroutines();
		Destroy(_instantiatedGO);

		// Fade out and destroy
		if(_faderTween != null && _faderTween.state == TweenState.Running)
		{
			_faderTween.complete();
		}
		_faderTween = _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.0f, 0.0f, asTweenFlow: true);
	}

	private IEnumerator WaitAndShowTipsCoroutine()
	{
		// Waits half the fade, 0.75 s with the default 1.5 s, so the tip appears as the background
		// becomes visible.
		yield return new WaitForSeconds(FadeInTime/2);
		// The modulo wraps the rotation, so a large timestamp seed or a change in the number of
		// prefabs still picks a valid tip.
		_instantiatedGO = (GameObject)Instantiate(_tipPrefabs[_indexer % _tipPrefabs.Length]);
		_indexer++;
		_instantiatedGO.transform.parent = _tipsDisplayRootTransform;
		_instantiatedGO.transform.localPosition = Vector3.zero;

		// Tell the tip to initialise
		SceneTransitionTipsBase tip = _instantiatedGO.GetComponent<SceneTransitionTipsBase>();
		if(tip != null)
		{
			tip.Initialise();
		}
	}
	
	private IEnumerator WaitForGoAheadCoroutine()
	{
		float startTime = Time.realtimeSinceStartup;
		while (!AllowSceneChange)
		{
			// Cycles the dots 2.5 times a second through four states, one full cycle per 1.6 s. At
			// 1.0 s the index is 2, which shows "Loading..".
			int indicatorIdx = Mathf.FloorToInt(Time.realtimeSinceStartup * 2.5f) % 4;
			if (indicatorIdx == 0)
				_indicatorText.text = "Loading";
			else if (indicatorIdx == 1)
				_indicatorText.text = "Loading.";
			else if (indicatorIdx == 2)
				_indicatorText.text = "Loading..";
			else
				_indicatorText.text = "Loading...";

			yield return null;
		}
		
		AsyncOperation asyncOp = SceneManager.LoadSceneAsync(SceneToLoad);
		// Activation is held back so the new scene cannot replace this overlay before the minimum
		// time and the optional tap.
		asyncOp.allowSceneActivation = false;
		
		// Waits until the load is almost done and at least FadeInTime + 1.5 s, 3 s by default, has
		// passed since the coroutine started. Time spent waiting for AllowSceneChange counts
		// toward that minimum.
		while (asyncOp.progress < 0.85f || Time.realtimeSinceStartup - startTime < FadeInTime + 1.5f )
		{
			int indicatorIdx = Mathf.FloorToInt(Time.realtimeSinceStartup * 2.5f) % 4;
			if (indicatorIdx == 0)
				_indicatorText.text = "Loading";
			else if (indicatorIdx == 1)
				_indicatorText.text = "Loading.";
			else if (indicatorIdx == 2)
				_indicatorText.text = "Loading..";
			else
				_indicatorText.text = "Loading...";

			yield return null;
		}

		if(AllowPause)
		{
			// Make the "READY" text visible
			_readyText.gameObject.SetActive(true);
			_highlightReadyPS.Play();
			
			_indicatorText.gameObject.SetActive(false);
			_indicatorText.text = "Tap to Continue";
			
			tk2dUIAudioManager.Instance.Play(_readySfx);
			
			// Waits for a press and then for its release, so the scene activates only once the tap
			// ends.
			while (!_continueBtn.IsPressed)
				yield return null;
			
			while (_continueBtn.IsPressed)
				yield return null;
		}

		// Fade to white first to mask loading - When completed, allow scene change
		FadeCamera.FadeOut(0.1f, () => { asyncOp.allowSceneActivation = true; });
	}
}
