/*
 * Plays the full-screen summon reveal for a set of summoned units. AnimateIn claims a slot in
 * StackablePanelStacks, fades the background to black and starts AnimationCoroutine. The coroutine
 * picks the highest-rarity unit and runs a timed sequence of portal, disc, floor crack and unit
 * reveal, with effects that grow with that rarity. It waits on the close button once before the
 * unit appears, and again for up to 3 seconds afterwards. RotateTransformJob coroutines spin the
 * portal and motif, reading _slowRotations and _isShowing as shared flags. The sequence ends by
 * handing off to the multi-result panel or the unit description panel and calling AnimateOut,
 * which frees the stack slot and clears SummonedUnits.
 */
using UnityEngine;
using System.Collections;

public class SummonAnimationPanel : StackablePanel<SummonAnimationPanel>
{
    /// <summary>
    /// Title gradient colors per rarity tier: Color1 fills the top corners and Color2 the bottom
    /// corners of the rarity text, and tiers 3 and 4 share the same top color.
    /// </summary>
    private static readonly Color rare3Color1 = new Color(1f, 1f, 0.8f, 1);
    private static readonly Color rare3Color2 = new Color(0.93f, 0.72f, 0.36f, 1);
    private static readonly Color rare4Color1 = new Color(1f, 1f, 0.8f, 1);
    private static readonly Color rare4Color2 = new Color(1, 0.88f, 0, 1);
    private static readonly Color rare5Color1 = SolvaraColor.Critical1;
    private static readonly Color rare5Color2 = SolvaraColor.Critical2;

    [SerializeField]
    private tk2dUIItem _closePanelBtn = null;

    [SerializeField]
    private GameObject _visibleNodeGO = null;

    [SerializeField]
    private Transform _motifTransform = null;
    [SerializeField]
    private tk2dSprite _motifGlowSprite = null;
    [SerializeField]
    private ParticleSystem _motifParticle = null;

    [SerializeField]
    private Transform _portalTransform = null;
    [SerializeField]
    private tk2dSprite _portalSprite = null;
    [SerializeField]
    private ParticleSystem _starParticle = null;
    [SerializeField]
    private ParticleSystem _multiStarParticle = null;
    [SerializeField]
    private ParticleSystem _lightningStormParticle = null;
    [SerializeField]
    private ParticleSystem _portalLightningParticle = null;

    [SerializeField]
    private tk2dSprite _diskSprite = null;
    [SerializeField]
    private ParticleSystem _diskSpriteTrailParticle = null;
    [SerializeField]
    private Transform _diskTravelStartPoint = null;
    [SerializeField]
    private Transform _diskTravelMidPoint = null;
    [SerializeField]
    private Transform _diskTravelBouncePoint = null;
    [SerializeField]
    private Transform _diskTravelEndPoint = null;

    [SerializeField]
    private GameObject _floorCrackGO = null;
    [SerializeField]
    private Transform _floorCrackTransform = null;
    [SerializeField]
    private tk2dSprite _floorCrackRockSprite = null;
    [SerializeField]
    private tk2dSprite _floorCrackSprite = null;
    [SerializeField]
    private ParticleSystem _floorSmashParticle = null;
    [SerializeField]
    private ParticleSystem _diskSpriteReactionParticle = null;
    [SerializeField]
    private ParticleSystem _diskSpriteExplosionParticle = null;
    [SerializeField]
    private ParticleSystem _diskSpriteElectricParticle = null;

    [SerializeField]
    private ParticleSystem _sunraysParticle = null;
    [SerializeField]
    private ParticleSystem _glowParticle = null;

    [SerializeField]
    private GameObject _handNode = null;
    [SerializeField]
    private Transform _handSpriteTransform = null;

    [SerializeField]
    private GameObject _unitNode = null;
    [SerializeField]
    private SpriteRenderer _unitSprite = null;
    [SerializeField]
    private TMPro.TextMeshPro _rarityTextMesh = null;

    [SerializeField]
    private AudioClip _summonCrashAudioSfx = null;
    [SerializeField]
    private AudioClip _summonCrashRareAudioSfx = null;
    [SerializeField]
    private AudioClip _summonAppearAudioSfx = null;

    /// <summary>
    /// Set by the close button and polled by AnimationCoroutine; it is cleared at the start of each
    /// run and again before the final wait, so one tap advances only one step.
    /// </summary>
    private bool _skip = false;
    /// <summary>
    /// Guards the one-time close-button subscription so repeated AnimateIn calls don't stack
    /// handlers.
    /// </summary>
    private bool _isInitialised;
    /// <summary>
    /// Once true, RotateTransformJob leaves its speed-up phase and starts slowing down; it is reset
    /// to false at the start of each run.
    /// </summary>
    private bool _slowRotations;

    /// <summary>
    /// Must be set before AnimateIn, since the coroutine reads its Length and each unit's UnitNum;
    /// AnimateOut sets it back to null.
    /// </summary>
    public UserUnitData[] SummonedUnits { get; set; }

    public override void AnimateIn(float offset = 0)
    {
        if (_isShowing)
        {
            return;
        }
        _isShowing = true;
        // Find next non-occupied stack
        for (var i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
        {
            if (StackablePanelStacks.Stacks[i] == null)
            {
                // Scanning from the top, a slot is taken only if it is empty and is either slot 0
                // or directly above an occupied slot. With [A, null, B, null] this picks 3, and
                // with [A, null, null, null] it picks 1. If every slot is filled, _stackId is not
                // assigned.
                if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
                {
                    _stackId = i;
                    StackablePanelStacks.Stacks[i] = this;
                    break;
                }
            }
        }
        transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
        // Each stack level sits 50 units further along negative z than the one below it, starting
        // at -500 for slot 0.
        transform.localPosition = new Vector3(0, 0, -500 - _stackId * 50);
        // Content stays hidden while the fader goes from clear to black over 0.7 s, and the
        // coroutine waits the same 0.7 s before revealing it.
        _visibleNodeGO.SetActive(false);
        _backgroundFader.gameObject.SetActive(true);
        _backgroundFader.color = Color.clear;
        Go.to(_backgroundFader, 0.7f, new TweenConfig()
               .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));

        if (!_isInitialised)
        {
            _isInitialised = true;
            _closePanelBtn.OnClick += () => { _skip = true; };
        }
        StartCoroutine(AnimationCoroutine());
    }



    public override void AnimateOut(bool setInactive = false)
    {
        if (!_isShowing)
        {
            return;
        }

        _isShowing = false;
        // Frees the stack slot at once, while the fade tweens below keep running with the panel
        // detached.
        StackablePanelStacks.Stacks[_stackId] = null;
        _stackId = -1;
        transform.parent = null;
        // Fades to black over 0.7 s, hides the content, fades back to clear, and only then parks
        // the panel off-screen at (-2000, -2000).
        var tween = Go.to(_backgroundFader, 0.7f, new TweenConfig()
               .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));
        tween.setOnCompleteHandler((obj) =>
        {
            _visibleNodeGO.SetActive(false);
            var closeTween = Go.to(_backgroundFader, 0.7f, new TweenConfig()
                                   .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
            closeTween.setOnCompleteHandler((obj2) =>
            {
                transform.localPosition = new Vector3(-2000, -2000, 0);
            });
        });
        // The multi-unit handoff gives this array to SummonMultiResultPanel before calling
        // AnimateOut, so that panel still holds it after this line.
        SummonedUnits = null;
    }

    private IEnumerator AnimationCoroutine()
    {
        // Drops any tap left over from a previous run, so the first wait for the close button
        // isn't passed by mistake.
        _skip = false;

        UserUnitData strongestSummon = null;
        if (SummonedUnits != null)
        {
            int unitRarity = 0;
            // Keeps the first unit with the strictly highest rarity, so rarities [3, 5, 5, 2]
            // select index 1.
            for (int i = 0; i < SummonedUnits.Length; i++)
            {
                var unitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(SummonedUnits[i].UnitNum);
                if (unitGameData.Rarity > unitRarity)
                {
                    unitRarity = unitGameData.Rarity;
                    strongestSummon = SummonedUnits[i];
                }
            }
        }

        var unitGameData2 = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(strongestSummon.UnitNum);
        bool showRareTitle = false;
        // Rarity 5 and above, 4, and 3 each set a title and a gradient. Below 3 no title is shown,
        // and the text mesh keeps whatever text it had.
        if (unitGameData2.Rarity >= 5)
        {
            _rarityTextMesh.text = "MEGA RARE!";
            showRareTitle = true;
            _rarityTextMesh.enableVertexGradient = true;
            _rarityTextMesh.colorGradient = new TMPro.VertexGradient() {
                topLeft = rare5Color1, topRight = rare5Color1, bottomLeft = rare5Color2, bottomRight = rare5Color2
            };
        }
        else if (unitGameData2.Rarity >= 4)
        {
            _rarityTextMesh.text = "SUPER RARE!";
            showRareTitle = true;
            _rarityTextMesh.enableVertexGradient = true;
            _rarityTextMesh.colorGradient = new TMPro.VertexGradient() {
                topLeft = rare4Color1, topRight = rare4Color1, bottomLeft = rare4Color2, bottomRight = rare4Color2
            };
        } else if (unitGameData2.Rarity >= 3)
        {
            _rarityTextMesh.text = "RARE!";
            showRareTitle = true;
            _rarityTextMesh.enableVertexGradient = true;
            _rarityTextMesh.colorGradient = new TMPro.VertexGradient() {
                topLeft = rare3Color1, topRight = rare3Color1, bottomLeft = rare3Color2, bottomRight = rare3Color2
            };
        }
        // Stays hidden until the disc launches, and is then shown only if showRareTitle is set.
        _rarityTextMesh.gameObject.SetActive(false);

        var sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(strongestSummon.UnitNum);
        if (sprite != null)
        {
            _unitSprite.sprite = sprite;
            // Resets y because the upward drift tween later in the sequence is destroyed partway,
            // which leaves the sprite raised. When no portrait is found, the previous sprite and
            // position remain.
            var p = _unitSprite.transform.localPosition;
            p.y = 0;
            _unitSprite.transform.localPosition = p;
        }

        _slowRotations = false;

        _handNode.SetActive(false);

        // The same instance is reused across summons, so the glow, portal scale, rotations, unit,
        // crack and disc go back to their start state here.
        _motifGlowSprite.color = SolvaraColor.Transparent;
        _portalSprite.scale = Vector3.zero;
        _portalTransform.localRotation = Quaternion.identity;
        _motifTransform.localRotation = Quaternion.identity;

        _unitNode.SetActive(false);
        _floorCrackGO.SetActive(false);
        _diskSprite.gameObject.SetActive(true);
        _diskSprite.transform.localScale = new Vector3(0, 0, 1);

        yield return new WaitForSeconds(0.7f);
        Go.to(_backgroundFader, 0.5f, new TweenConfig()
               .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
        _visibleNodeGO.SetActive(true);

        // Rarity 4 and up starts the lightning storm and the rare crash sound 0.7 s earlier than
        // lower rarities get the normal crash sound.
        if (unitGameData2.Rarity >= 4) {
            _lightningStormParticle.Play();
            tk2dUIAudioManager.Instance.Play(_summonCrashRareAudioSfx);
            tk2dUIAudioManager.Instance.FadeBgmForSeconds(8f, 0.25f);
        }


        yield return new WaitForSeconds(0.7f);

        if (unitGameData2.Rarity < 4) {
            tk2dUIAudioManager.Instance.Play(_summonCrashAudioSfx);
            tk2dUIAudioManager.Instance.FadeBgmForSeconds(8f, 0.25f);
        }

        Go.to(_motifGlowSprite, 0.5f, new TweenConfig()
                .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(1, 1, 0.67f, 0.32f)))
                .setEaseType(EaseType.BackOut));
        if (unitGameData2.Rarity >= 3) {
            _motifParticle.Emit(150);
        } else {
            _motifParticle.Emit(50);
        }
        // The portal grows from zero to 4x scale over 1 s, or to 8x when more than one unit was
        // summoned.
        var portalScale = new Vector3(4, 4, 1);
        if (SummonedUnits.Length > 1) {
            portalScale *= 2f;
        }
        Go.to(_portalSprite, 1.0f, new TweenConfig()
                .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(portalScale, false)));

        // Direction -2 for the portal and 0.5 for the motif (started 0.25 s later) make them turn
        // opposite ways at different speeds.
        StartCoroutine(RotateTransformJob(_portalTransform, -2));

        yield return new WaitForSeconds(0.25f);

        StartCoroutine(RotateTransformJob(_motifTransform, 0.5f));

        // Rarity 5 and up turns the lightning and portal red, and rarity 4 uses cyan lightning
        // with a white portal; both add 0.25 s and end the storm. Lower rarities only set the
        // portal white.
        if (unitGameData2.Rarity >= 5)
        {
            yield return new WaitForSeconds(0.25f);
            _lightningStormParticle.Stop();
            _portalLightningParticle.Play();
            _portalLightningParticle.startColor = new Color(1, 0, 0, 1);
            _portalSprite.color = new Color(1, 0, 0, 1);

        } else if (unitGameData2.Rarity >= 4)
        {
            yield return new WaitForSeconds(0.25f);
            _lightningStormParticle.Stop();
            _portalLightningParticle.Play();
            _portalLightningParticle.startColor = new Color(0, 1, 1, 1);
            _portalSprite.color = new Color(1, 1, 1, 1);
            
        } else
        {
            _portalSprite.color = new Color(1, 1, 1, 1);
        }

        yield return new WaitForSeconds(0.75f);
        if (SummonedUnits.Length > 1)
        {
            _multiStarParticle.Play();
        }
        _starParticle.Play();

        if (showRareTitle)
        {
            _rarityTextMesh.gameObject.SetActive(true);
            _rarityTextMesh.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            Go.to(_rarityTextMesh.transform, 0.5f, new TweenConfig()
               .scale(Vector3.one, false)
                   .setEaseType(EaseType.ElasticOut));
        }
        _diskSpriteTrailParticle.Play();
        // The sprite name uses rarity minus one, clamped to 1..4: rarity 1 or 2 gives disc1,
        // rarity 3 gives disc2, and rarity 5 or more gives disc4.
        _diskSprite.SetSprite("disc" + Mathf.Clamp(unitGameData2.Rarity - 1, 1, 4));
        // Trail start size grows from 0 to 600 over the same 1.1 s as the disc's ExpoIn scale-up,
        // so the trail widens with the disc.
        StartCoroutine(ScaleParticleSizeCoroutine(_diskSpriteTrailParticle, 0, 600, 1.1f));

        _diskSprite.transform.localPosition = _diskTravelStartPoint.localPosition;
        Go.to(_diskSprite.transform, 1.1f, new TweenConfig()
               .scale(Vector3.one, false)
               .setEaseType(EaseType.ExpoIn));
        // The spline runs through the world positions of the start, mid and bounce points in 1 s,
        // while the 1.1 s scale tween is still running.
        var path = new Vector3[] { _diskTravelStartPoint.position,
            _diskTravelMidPoint.position,
            _diskTravelBouncePoint.position
        };
        var spline = new GoSpline(path, false);
        Go.to(_diskSprite.transform, 1f, new TweenConfig()
               .positionPath(spline)
              .setEaseType(EaseType.QuartIn));
        yield return new WaitForSeconds(1f);

        // Impact: the rotation jobs start slowing, the portal shrinks and fades over 0.25 s, the
        // disc snaps to the end point in 0.1 s, and the content shakes by up to 50 units.
        _slowRotations = true;
        Go.to(_portalSprite, 0.25f, new TweenConfig()
               .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(0, 0, 1), false)));

        var c = _portalSprite.color;
        c.a = 0f;
        Go.to(_portalSprite, 0.25f, new TweenConfig()
               .addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(c)));

        _portalLightningParticle.Stop();

        Go.to(_diskSprite.transform, 0.1f, new TweenConfig()
              .localPosition(_diskTravelEndPoint.localPosition, false));

        Go.to(_visibleNodeGO.transform, 0.2f, new TweenConfig()
            .shake(new Vector3(50, 50, 0), ShakeType.Position));

        _floorSmashParticle.Play();
        _diskSpriteElectricParticle.Play();

        yield return new WaitForSeconds(0.05f);

        // The crack appears 0.05 s after impact, is colored by the unit's element, and scales up
        // from zero over 0.15 s.
        _floorCrackGO.SetActive(true);
        _floorCrackRockSprite.color = SolvaraColor.GetElementColor1(unitGameData2.Elem);
        _floorCrackSprite.color = SolvaraColor.GetElementColor2(unitGameData2.Elem);

        Go.from(_floorCrackTransform, 0.15f, new TweenConfig()
               .scale(new Vector3(0, 0, 1), false));

        var t = Time.realtimeSinceStartup;
        // Holds on the cracked disc until the close button is tapped; a tap made earlier in the
        // sequence passes straight through.
        while (!_skip)
        {
            yield return null;
        }

        // Reveal timing: the appear sound plays, reaction particles start at 0.1 s, the explosion
        // at 0.9 s, and the unit replaces the disc at 1.1 s.
        tk2dUIAudioManager.Instance.Play(_summonAppearAudioSfx);
        yield return new WaitForSeconds(0.1f);

        _diskSpriteReactionParticle.Play();

        yield return new WaitForSeconds(0.8f);

        _diskSpriteExplosionParticle.Play();
        _diskSpriteElectricParticle.Stop();

        yield return new WaitForSeconds(0.2f);

        _unitNode.SetActive(true);
        _diskSprite.gameObject.SetActive(false);

        _floorCrackGO.SetActive(false);
        _diskSpriteTrailParticle.Stop();

        // Relative tween that drifts the portrait 200 units up over 10 s. It is destroyed after
        // the wait below, so only part of the drift plays.
        var unitSpriteTween = Go.to(_unitSprite.transform, 10.0f, new TweenConfig()
              .localPosition(new Vector3(0, 200, 0), true)
              );

        _sunraysParticle.Play();
        _glowParticle.Play();

        // Cleared so the tap that started the reveal doesn't end this wait; the wait ends on a new
        // tap or after 3 s of real time.
        _skip = false;
        t = Time.realtimeSinceStartup;
        while (!_skip && Time.realtimeSinceStartup - t < 3f)
        {
            yield return null;
        }

        unitSpriteTween.destroy();

        _sunraysParticle.Stop();
        _glowParticle.Stop();

        // For several units, the whole array goes to the multi-result panel after 0.5 s, and it
        // must be passed before AnimateOut nulls SummonedUnits here.
        if (SummonedUnits.Length > 1) {
            yield return new WaitForSeconds(0.5f);
            SolvaraMonoSingletonPanel<SummonMultiResultPanel>.Instance.SummonedUnits = SummonedUnits;
            SolvaraMonoSingletonPanel<SummonMultiResultPanel>.Instance.AnimateIn();
			AnimateOut(false);
        } else {
			// For a single unit, the description panel shows strongestSummon as a user unit and
			// returns to the summon panel, unless another back target is already set.
			if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall == null)
			{
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<SummonPanel>.Instance;
			}
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = strongestSummon;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.ShowShareBtn = true;

			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(strongestSummon.UnitNum);
			AnimateOut(false);
		}
    }

    /// <summary>
    /// Spins a transform about z in three phases, with each per-frame step scaled by direction
    /// times 10. It speeds up until _slowRotations, slows down over 2.1 s, then crawls until within
    /// 1 degree of zero. Each phase also ends when the panel stops showing.
    /// </summary>
    private IEnumerator RotateTransformJob(Transform transform, float direction)
    {
        var rotationStartTime = Time.timeSinceLevelLoad;
        while (!_slowRotations && _isShowing)
        {
            // The step is min(elapsed, 3) squared. With direction -2 it is -20 degrees per frame
            // at 1 s, and it caps at -180 from 3 s on.
            transform.Rotate(new Vector3(0, 0, Mathf.Pow(Mathf.Min(Time.timeSinceLevelLoad - rotationStartTime, 3f), 2f) * direction * 10f));
            yield return null;
        }
        rotationStartTime = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - rotationStartTime < 2.1f && _isShowing)
        {
            // The step falls as (2.5 - elapsed) squared, from 6.25 at the start to 0.16 when the
            // 2.1 s is up, so the Min with 10 never applies.
            transform.Rotate(new Vector3(0, 0, Mathf.Pow(Mathf.Max(Mathf.Min(2.5f - (Time.timeSinceLevelLoad - rotationStartTime), 10f), 0f), 2f) * direction * 10f));
            yield return null;
        }

        while (Mathf.Abs(Mathf.DeltaAngle(transform.localRotation.eulerAngles.z, 0f)) > 1f && _isShowing )
        {
            // The crawl keeps the 0.4 squared step that phase two ended on, so the speed stays
            // continuous as the transform settles near zero.
            transform.Rotate(new Vector3(0, 0, Mathf.Pow(0.4f, 2f) * direction * 10f));
            yield return null;
        }
    }

    /// <summary>
    /// Counts the duration down by scaled Time.deltaTime one frame at a time; a duration of zero or
    /// less ends without yielding.
    /// </summary>
    private IEnumerator WaitForSecondsCoroutine(float duration)
    {
        float t = duration;
        while (t > 0)
        {
            t -= Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator ScaleParticleSizeCoroutine(ParticleSystem ps, float begin_, float end_, float duration_)
    {
        float t = 0;
        while (t < duration_)
        {
            t += Time.deltaTime;
            // Passes elapsed time, start, change (end minus begin) and duration; the last frame
            // can use an elapsed time slightly over duration.
            ps.startSize = Exponential.EaseIn(t, begin_, end_ - begin_, duration_);
            yield return null;
        }
    }
}
