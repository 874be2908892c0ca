/*
 * Shows an evolution result as a stacked panel, lets the player tap it to open the evolved unit's
 * description, and then fades it out and moves it off-screen. AnimateIn and AnimateOut work as a
 * pair around the shared StackablePanelStacks array: the first claims a slot and sets its depth
 * from that slot, and the second frees the slot. Taps act only while _enableInput is set.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvolveAnimationPanel : StackablePanel<EvolveAnimationPanel> {
	public tk2dUIItem BackgroundBtn;
	public tk2dSprite UnitSprite;
	public tk2dSprite AdditiveFlareSprite;
	public tk2dSprite AdditiveFlareSprite2;
	public tk2dSprite DiskSprite;
	public ParticleSystem EvolvingParticleSystem;
	public ParticleSystem AuraParticleSystem;
	public TMPro.TextMeshPro SkillUpTextMesh;
	public TMPro.TextMeshPro RarityTextMesh;
	public ParticleSystem RarityParticleSystem;
	[NonSerializedAttribute]
	public UserUnitData BaseFormUnitClone;
	[NonSerializedAttribute]
	public UserUnitData EvolvedUnit;
	[NonSerializedAttribute]
	public int[] EvolveUnitsNum;
	bool _enableInput = false;
	bool _isInitialised;

	public override void AnimateIn (float offset = 0f)
	{
		if (_isShowing)
		{
			return;
		}

		_isShowing = true;

		// Special panel stacking because this panel requires animation
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; --i)
		{
			// Scanning from the top down, this takes the highest empty slot whose lower neighbour
			// is filled, or slot 0; with [A, null, null, null] that is slot 1. If every slot is
			// full, _stackId keeps its earlier value.
			if (StackablePanelStacks.Stacks[i] == null && (i == 0 || StackablePanelStacks.Stacks[i - 1] != null))
			{
				_stackId = i;
				StackablePanelStacks.Stacks[i] = this;
				break;
			}
		}


		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Each stack level sits 50 units further along negative z: slot 0 at -500, slot 1 at -550.
		transform.localPosition = new Vector3(0f, 0f, -500f - _stackId * 50f);

		// Subscribes the tap handler only on the first showing, so repeated AnimateIn calls don't
		// add duplicate handlers.
		if (!_isInitialised)
		{
			_isInitialised = true;
			BackgroundBtn.OnClick += delegate {

				// Show Unit Evolved Unit Description Panel
				if (_enableInput == true) {
					// The unit is handed over before AnimateIn so the description panel builds
					// from it; AnimateOut below clears EvolvedUnit, so this order matters.
					SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
					SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = EvolvedUnit;
					SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance;
					AnimateOut(setInactive: true);
	
					// Forcefully stop all ParticleSystem so that the next EvolveAnimation doesn't get caught
					// up displaying the effects of the previous EvolveAnimation in a single frame (wait till
					// the next update before Stop can be called)
					AuraParticleSystem.Stop();
					RarityParticleSystem.Stop();
				}
			};
		}

		StartCoroutine(AnimationCoroutine());
	}

	public override void AnimateOut (bool setInactive)
	{
		if (!_isShowing)
		{
			return;
		}

		_isShowing = false;
		EvolvedUnit = null;

		// Special panel stacking because this panel requires animation
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;
		transform.parent = null;

		TweenFlow tweenFlow = new TweenFlow();
		tweenFlow.insert(0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.5f, 0f));
		tweenFlow.insert(0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(gameObject, 0.5f, 0f));
		tweenFlow.play();
		tweenFlow.setOnCompleteHandler(delegate {
			transform.localPosition = new Vector3(-2000f, -2000f, 0f);
		});
	}

	IEnumerator AnimationCoroutine()
	{
		yield return null;
	}

	IEnumerator WaitForSecondsCoroutine(float duration)
	{
		float startTime = duration;
		while(startTime > 0f)
		{
			startTime -= Time.deltaTime;
			yield return null;
		}
	}
}
