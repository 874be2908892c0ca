/*
 * Shows the main menu tutorial panel with its own stacking and entrance animation. AnimateIn
 * claims a slot in the shared StackablePanelStacks array, parents the panel to the camera's center
 * anchor at a depth set by that slot, and grows the foreground from zero scale while fading the
 * background fader.
 */
using UnityEngine;

public class MainMenuTutorialPanel : StackablePanel<MainMenuTutorialPanel> {
	public TMPro.TextMeshPro TitleTextMesh;
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro ContentTextMesh;
	public tk2dSprite PointerSprite;
	public SpriteRenderer TutorialSprite;
	#region local methods
	
	public tk2dBaseSprite BackgroundFader {
		get {
			return _backgroundFader;
		}
	}
	
	public Transform ForegroundTransform {
		get {
			return _foregroundTransform;
		}
	}

	Vector3 _offset = Vector3.zero;
	bool _isInitalised = false;
	public override void AnimateIn(float offset = 0) {
		if(_isShowing) {
			return;
		}
		_isShowing = true;
		
		_doNotDeactivateAfterAnimateOut = true;
		// Scans from the top for the empty slot just above the filled run, e.g. [A, B, null, null]
		// yields slot 2.
		for(var i=StackablePanelStacks.Stacks.Length-1; i>=0; i--) {
			if(StackablePanelStacks.Stacks[i] == null) {
				if(i == 0 || StackablePanelStacks.Stacks[i-1] != null) {
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					break;
				}
			}
		}

		// Runs once: tall screens, height over width above 1.75, shift the foreground down 155,
		// and Arabic raises the name label 30.
		if(!_isInitalised) {
			_isInitalised = true;
			if((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75f) {
				_offset = new Vector3(0, -155f, 0);
			}

			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic) {
				NameTextMesh.transform.localPosition = NameTextMesh.transform.localPosition + new Vector3(0, 30f, 0);
			}
		}
		
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Each slot moves 50 further along negative z, e.g. slot 2 gives -600 plus offset.
		transform.localPosition = new Vector3(0,0,-500f - _stackId*50 + offset);
		if(_foregroundTransform != null) {
			_foregroundTransform.localPosition = new Vector3(0, -625f, -1f) + _offset;
						
			_foregroundTransform.localScale = Vector3.zero;
		}
		
		// A running tween is destroyed first so two animations do not drive the panel at once.
		if(_animateTween != null && _animateTween.state == TweenState.Running) {
			_animateTween.destroy();
		}
		
		var tweenFlow = new TweenFlow();
		tweenFlow.insert(0, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.7f, 0f, 0.4f));
		if(_foregroundTransform != null) {
			tweenFlow.insert(0, Go.to(_foregroundTransform, 0.5f, new TweenConfig().scale(1f, false).setEaseType(EaseType.QuintOut)));
		}
		tweenFlow.play();
		
		_animateTween = tweenFlow;
	}
	#endregion
}
