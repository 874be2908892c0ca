/*
 * Overlay panel shown during cutscenes, with a skip button that cancels the running cutscene.
 * AnimateIn does its own stack placement: it claims a free slot in the shared panel stack and does
 * one-time layout for tall screens and the back button. It then fades the background in while the
 * foreground scales up from zero, revealing the back button when that finishes. AnimateOut clears
 * the game manager's three hold flags before passing control to the base class.
 */
using TMPro;
using UnityEngine;

public class CutscenesPanel : StackablePanel<CutscenesPanel> {
    public tk2dSprite ScreenFader;
    public TextMeshPro TitleTextMesh;
    public TextMeshPro ContentTextMesh;
    public tk2dBaseSprite TextBubble;
    public SpriteRenderer[] CutsceneSprites;
    public tk2dSprite[] GUISprites;
    public ParticleSystem ShadowflameParticle;

    private bool _isInitialised;

    private Vector3 _offset = Vector3.zero;

    public tk2dBaseSprite BackgroundFader {
        get { return _backgroundFader; }
    }

    public Transform ForegroundTransform {
        get { return _foregroundTransform; }
    }

    protected override bool DestroyAfterAnimateOut {
        get { return false; }
    }

    public override void AnimateIn(float offset = 0) {
        // Opening again while already showing, or while leaving the game, does nothing.
        if (_isShowing || SolvaraMonoSingleton<CoreGameManager>.Instance.IsLeavingGame) {
            return;
        }

        _isShowing = true;
        _doNotDeactivateAfterAnimateOut = true;

        this.gameObject.SetActive(true);
        // Scans from the top slot down and takes the free slot directly above the highest occupied
        // one, or slot 0; with slots 0 and 1 taken in a stack of five, slot 2 is claimed. If every
        // slot is taken, _stackId keeps its old value.
        for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--) {
            if (StackablePanelStacks.Stacks[i] == null) {
                if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null) {
                    _stackId = i;
                    StackablePanelStacks.Stacks[i] = this;
                    break;
                }
            }
        }

        if (!_isInitialised) {
            _isInitialised = true;

            // Support tall screens
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
                _offset = new Vector3(0, -155f, 0);
            }
            _backBtn.transform.position -= _offset;
            _foregroundTransform.position += _offset;
            _backBtn.gameObject.SetActive(false);
            _backBtn.OnClick += HandleBackBtnOnClick;

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic) {
                TitleTextMesh.transform.localPosition += new Vector3(0, 30, 0);
            }
        }
        ScreenFader.gameObject.SetActive(false);

        transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
        // Each stack level sits 50 units nearer on z, so slot 2 gives -600 plus the offset
        // argument.
        transform.localPosition = new Vector3(0, 0, -500 - _stackId * 50 + offset);
        if (_foregroundTransform != null) {
            _foregroundTransform.localScale = Vector3.zero;
        }

        // A tween still running from an earlier open is destroyed before the new one starts.
        if (_animateTween != null && _animateTween.state == TweenState.Running) {
            _animateTween.destroy();
        }

        TweenFlow flow = new TweenFlow();
        flow.insert(0, _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.7f, 0, 0.7f));
        if (_foregroundTransform != null) {
            flow.insert(0, Go.to(_foregroundTransform, 0.5f, new TweenConfig().scale(1, false).
                setEaseType(EaseType.QuintOut).
                onComplete(a => {
                    _backBtn.gameObject.SetActive(true);
                })
            ));
        }
        flow.play();
        _animateTween = flow;
    }

    private void HandleBackBtnOnClick() {
        SolvaraMonoSingleton<CoreGameCutscenesManager>.Instance.Skip();

        AnimateOut(false);
    }

    public override void AnimateOut(bool setInactive = false) {
        _backBtn.gameObject.SetActive(false);

        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageStart = false;
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
        SolvaraMonoSingleton<CoreGameManager>.Instance.HoldBeforeBossMove = false;
        base.AnimateOut(setInactive);
    }
}
