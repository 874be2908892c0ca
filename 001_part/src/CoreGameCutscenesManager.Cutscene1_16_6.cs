/*
 * Runs one scripted story sequence as a coroutine on the cutscenes manager, driving the
 * CutscenesPanel singleton's three portrait slots, title text and text bubble. Each spoken line is
 * started with TextAppearSlowlyCoroutine, stored in the shared _textAppearSlowlyJob field and
 * polled frame by frame until Completed before the next step. Midway it animates the panel out and
 * waits on WaitForVictoryCoroutine for normal play to end. After that it spawns a boss creep with
 * 1 HP and plays timed effects and screen fades around player unit index 4. It then forces that
 * unit's special skill and hits the creep for 9999 before closing with further dialog. The later
 * steps index Team1PlayerUnits up to 4, so that list must hold at least five entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json.Serialization;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Called as a coroutine, since it yields, so the waits and polling loops below span many
    /// frames. Fades started with StartCoroutine without yield run alongside the following steps
    /// rather than blocking them.
    /// </summary>
    private IEnumerator Cutscene1_16_6Coroutine() {
        // Slot 0 is the left portrait, slot 1 the right one and slot 2 the centred boss portrait.
        // Only the left slot starts visible.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].gameObject.SetActive (false);
        // fullAlpha leaves a sprite untinted. fullBlackAlpha multiplies it down to 30% brightness
        // at 80% opacity and is used at 259 to dim the silent speaker.
        Color fullAlpha = new Color (1, 1, 1, 1);
        Color fullBlackAlpha = new Color (0.3f, 0.3f, 0.3f, 0.8f);

        //left
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraGood");
        // The two slots use different z values (0.4 and 0.5), so they sit at different depths.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-240, 500, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].color = fullAlpha;

        //right
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform.localPosition = new Vector3 (260, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].color = fullAlpha;

        // The portraits are configured before this wait, so they are already in place when
        // AnimateIn runs.
        yield return StartCoroutine (WaitForGameFieldSetCoroutine ());

        //cutscene animate in
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);

        // The title is set before the text job starts, so the speaker's name shows as the line
        // begins to appear.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        // The job wraps the text-reveal coroutine. Reassigning the field drops the reference to
        // the previous, already completed job.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("What are the three of you doing here!? This is no place for neophytes like yourselves!", true));

        // Yielding null resumes next frame, so this loop blocks the cutscene until the reveal
        // reports Completed. The same pattern follows every dialog line.
        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Speaker changes are done by toggling which slot is active rather than by moving the
        // portraits.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // The bubble's x scale mirrors it horizontally: 1 when the right slot speaks, -1 when the
        // left slot speaks, as at 59.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("<#ffff44>Lady Svara</color>!! We were worried!\n\nWait.. where's everyone else??", false));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The right portrait's sprite changes only after the line has finished. The loop below
        // then holds until a left-button press is seen in the frame it goes down.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobRossAngry");
        while (!Input.GetMouseButtonDown (0)) {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Don't worry child, we have this all under control...", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The boss portrait comes from the current stage's BossUnitId. It starts far above the
        // view at y 1800 and scaled 1.8.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit (CoreGameManager.Setup.StageData.BossUnitId);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].transform.localPosition = new Vector3 (0, 1800, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].transform.localScale = new Vector3 (1.8f, 1.8f, 1.0f);

        // With the relative flag true the offset is added to the start position, so over 0.3 s the
        // portrait drops from y 1800 to 1800 − 1675 = 125.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(0, -1675, 0), true)
        );

        // Also relative: the left slot slides from x −240 to −1240 and the right slot from 260 to
        // 1260, clearing the centre. These tweens are not awaited, so the boss line at 82 starts
        // while they run.
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(-1000, 0, 0), true)
        );
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform, 0.3f, new TweenConfig()
            .localPosition(new Vector3(1000, 0, 0), true)
        );
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Dracalea";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("THIS IS THE <#ffff44>DRAGON GATE</color>! WHO GOES THERE?", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }


        // The panel animates out and control returns to regular play. The coroutine resumes only
        // after WaitForVictoryCoroutine finishes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

        yield return StartCoroutine (WaitForVictoryCoroutine ());

        // Each non-null player unit's special-skill counter is set to 10. Unit 4 is later set back
        // to 0 at 325, so only its counter differs from the rest.
        for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; i++) {
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits [i] == null) {
                continue;
            }
            SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits [i].SpecialSkillTurnsBeforeUsable = 10;
        }

        // The left and right slots are repositioned here because the tweens at 75 and 78 moved
        // them 1000 units off to the sides.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [2].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraBaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (-230, 500, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform.localPosition = new Vector3 (325, 370, 0.5f);
        // The background fader is hidden for the spawned creep and unit moves, and is shown again
        // at 358.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.BackgroundFader.gameObject.SetActive(false);

        //spawn dracalea
        CreepUnitData[] creepUnits = new CreepUnitData[1];
        // A single hand-built creep definition is marked IsBoss with HP 1. The 9999-damage hit at
        // 352 is far above that.
        creepUnits [0] = new CreepUnitData ();
        creepUnits [0].UnitNum = 1;
        creepUnits [0].SpriteRadius = 100;
        creepUnits [0].ColliderType = ColliderTypeEnum.Box;
        creepUnits [0].Radius = 200;
        creepUnits [0].HalfHeight = 400;
        creepUnits [0].Lvl = 100;
        creepUnits [0].Atk = 100;
        creepUnits [0].HP = 1;
        creepUnits [0].Rec = 100;
        creepUnits [0].FS = null;
        creepUnits [0].Passives = null;
        creepUnits [0].IsBoss = true;
        creepUnits [0].X = 550;
        creepUnits [0].Y = 1150;
        // The spawn call adds the creep to CoreGameManager.CreepUnits, which the loop below then
        // searches.
        SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepUnits (creepUnits, true, false, null, null);
        CreepUnit creep = null;
        // Takes the first non-null creep in the list and restyles it with a cutscene sprite. It
        // hides its WeaknessAngle object and disables its tk2dUIItem component. Every later use of
        // creep, at 174, 189, 229 and 351, reads it directly, so this search must find one.
        for (int j = 0; j < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count; j++) {
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits [j] != null) {
                creep = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits [j];
                creep.Sprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("svaraStageBoss");
                creep.WeaknessAngle.SetActive (false);
                creep.GetComponent<tk2dUIItem> ().enabled = false;
                break;
            }
        }

        //move player units  
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(180, 400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[1].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(350, 400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(550, 525, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(750, 400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[3].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(920, 400, 0),false)
        );


        //cutscene animate in
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);
        // The shadowflame particle runs while the left slot speaks. It is stopped at 194 and 310
        // and replayed at 258.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play ();

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Enough! You meddlesome little fiends... There's no stopping what's coming for <#ffff44>Spherea</color>!", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraBadHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        // This line is started but not awaited yet, so the projectile visual below is spawned
        // while the text is appearing.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Hmmmm.. I guess we'll start with you three! Mwrahaahahaha!", true));

        //spawn homing projectile
        GameObject homingParticle = (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill (SkillType.fs, "Homing Shot") as HomingFS).ProjectilePrefab.gameObject;
        // The pooled homing projectile appears at the creep's world position offset by (−20, −50,
        // 0). The shockwaves at 189 and 229 use the same offset.
        HomingProjectileEntity homingEntity = (ObjectPoolManager.InstantiateGO (homingParticle, creep.transform.position + new Vector3 (-20, -50, 0), Quaternion.identity)).GetComponent<HomingProjectileEntity> ();
        // Disabling the entity script and making its rigidbody kinematic leaves only the particle
        // effect. No script update or physics moves it.
        homingEntity.enabled = false;
        homingEntity.rigidbody.isKinematic = true;
        homingEntity.ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor (ElementEnum.Dark);
        homingEntity.ParticleSys.Play ();
        homingEntity.transform.parent = transform;

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The projectile visual is hidden as soon as the line finishes. The shockwave takes over
        // from here.
        homingEntity.gameObject.SetActive (false);

        // Svara shoots a shockwave
        GameObject wave = (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Shockwave") as ShockwaveFS).ShockwaveEffect.gameObject;
        // The first shockwave is created and coloured now but only activated at 224, after the
        // units have moved.
        ParticleAnimationEffect effect = (ObjectPoolManager.InstantiateGO (wave, creep.transform.position + new Vector3 (-20, -50, 0), Quaternion.identity)).GetComponent<ParticleAnimationEffect> ();
        effect.ParticleSys.startColor = SolvaraColor.GetElementColor1(ElementEnum.Dark);
        effect.transform.parent = transform;

        //hide background
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Stop ();

        // The fade to opaque black lasts 4.7 s. That equals the waits that follow (1 + 2.3 + 0.7 +
        // 0.7), so the screen is fully black just as the fade back starts at 242.
        StartCoroutine (ScreenFadeToColour (new Color (0, 0, 0, 1), 4.7f));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (false);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("NOO! Ross.. STAND BACK!", true));

        //move player units  
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].transform, 0.5f, new TweenConfig()
            .localPosition(new Vector3(180, -400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[1].transform, 0.5f, new TweenConfig()
            .localPosition(new Vector3(350, -400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.5f, new TweenConfig()
            .localPosition(new Vector3(550, 640, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].transform, 0.5f, new TweenConfig()
            .localPosition(new Vector3(750, -400, 0),false)
        );
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[3].transform, 0.5f, new TweenConfig()
            .localPosition(new Vector3(920, -400, 0),false)
        );

        // This gives the 0.5 s unit tweens time to finish before the first shockwave fires.
        yield return new WaitForSeconds(1);

        // Svara shoots a shockwave
        effect.Activate();

        yield return new WaitForSeconds (2.3f);

        // Svara shoots a shockwave
        effect = (ObjectPoolManager.InstantiateGO (wave, creep.transform.position + new Vector3 (-20, -50, 0), Quaternion.identity)).GetComponent<ParticleAnimationEffect> ();
        effect.ParticleSys.startColor = SolvaraColor.GetElementColor1(ElementEnum.Dark);
        effect.transform.parent = transform;
        effect.Activate();

        // The foreground stays hidden through the death beat and comes back at 252, once the fade
        // back has run its full 2.7 s.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        yield return new WaitForSeconds (0.7f);

        //bob dies
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].AnimateDead();

        yield return new WaitForSeconds (0.7f);

        // Fades back to transparent over 2.7 s. The text job starts at the same moment, and the
        // wait at 251 matches the fade length.
        StartCoroutine (ScreenFadeToColour (new Color (0, 0, 0, 0), 2.7f));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("BOB!!! Bob.. No Bob... Please wake up!!! Please...", true));

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossCrying");
        // The right slot is re-placed at (325, 440) with a new sprite before the wait, so it is
        // ready when the foreground reappears.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].transform.localPosition = new Vector3 (325, 440, 0.5f);

        yield return new WaitForSeconds (2.7f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play ();
        // The right portrait stays visible but is dimmed with fullBlackAlpha while the left slot
        // speaks. It is brought back to full colour at 308.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].color = fullBlackAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraBaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Impossible! How are you still alive!", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // SwitchPriority is called with the same two slots here and again at 279, around the
        // single line spoken from the right slot.
        SwitchPriority (SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0], SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1]);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("*Weeping*", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        SwitchPriority (SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0], SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1]);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("ladySvaraBaHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (-1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("WHAT?! No... <#ffff44>Tears of the Goddess</color>... This can't be happening!", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        // The fade to white lasts 1.7 s, matched by the wait. The fade back takes 0.3 s inside a
        // 0.4 s wait, so it ends 0.1 s before the revive begins.
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 1), 1.7f));
        yield return new WaitForSeconds (1.7f);
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 0), 0.3f));
        yield return new WaitForSeconds (0.4f);

        //bob is being revived
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].AnimateRevive();
        // After the revive animation, unit 4's sprite is replaced with the disc sprite returned
        // for unit id 350. It is then tweened to y 630.
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].Sprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(350);

        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.7f, new TweenConfig()
            .localPosition(new Vector3(550, 630, 0),false)
        );

        // This wait of 1.3 s outlasts the 0.7 s tween, so the unit has settled before the portrait
        // appears.
        yield return new WaitForSeconds (1.3f);

        //rochbert revived
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("bobBigHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Stop ();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Rochbert, Guardian of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (1, 1, 1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("RRrWrrrRRR! I am revived!\n\nYOU WILL PAY FOR WHAT YOU HAVE DONE, <#ffff44>SVARA</color>!", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        //activate bob's skill, and end cutscene
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4];
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet = false;
        SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].SpecialSkillTurnsBeforeUsable = 0;
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].ActivateSpecialSkill ();
        // The unit's world position is recorded here, so the loop at 332 can detect when it starts
        // to move.
        Vector3 initPos = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform.position;

        // The foreground and screen fader are switched off so the play field is unobstructed
        // during the move. The fader is re-enabled at 336 before it is used again.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive (false);

        // Waits frame by frame while unit 4 stays at initPos. Unity's Vector3 equality allows a
        // tiny tolerance, so only real movement ends the loop, and the cutscene waits for as long
        // as the unit stays put.
        while (initPos == SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform.position) {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive (true);
        // There are two white flashes, each fading in over 0.4 s. The field shakes 0.2 s into
        // each, and the second shake is immediately followed by the hit on the creep.
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 1), 0.4f));

        yield return new WaitForSeconds (0.2f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField (25f);

        yield return new WaitForSeconds (0.7f);
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 0), 0.4f));

        yield return new WaitForSeconds (0.2f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField (25f);
        // The damage object carries 9999 Light damage. Its world position is 50 units above the
        // creep's centre.
        DamageObject dmgObj = new DamageObject ();
        dmgObj.OriginalDmg = 9999;
        dmgObj.Element = ElementEnum.Light;

        dmgObj.WorldPos = (Vector2)creep.transform.position + new Vector2 (0, 50);
        creep.TakeDamage (dmgObj);
        yield return new WaitForSeconds (0.2f);
        // A 1.7 s fade to white is awaited, then a 3.7 s fade back runs while the wait at 367
        // holds for the same 3.7 s.
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 1), 1.7f));
        yield return new WaitForSeconds (1.7f);
        StartCoroutine (ScreenFadeToColour (new Color (1, 1, 1, 0), 3.7f));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.BackgroundFader.gameObject.SetActive (true);
        // The closing speaker reuses slot 0 but centred at x 0. The bubble is mirrored as for a
        // left-slot speaker.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossBigHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].transform.localPosition = new Vector3 (0, 500, 0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [0].gameObject.SetActive (true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites [1].gameObject.SetActive (false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Roslinda, Goddess of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3 (-1, 1, 1);
        // The content text is cleared so the previous line does not show during the 3.7 s wait
        // before the next reveal.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = string.Empty;
        yield return new WaitForSeconds (3.7f);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Thank you, my <#ffff44>Guardian</color>...\n\nMy mind is clear now! I am the <#ffff44>Goddess of Light</color> and with me are the memories of ages past...", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // The closing lines run back to back with the same speaker, so only the text changes
        // between them.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("My Sisters and I have defended <#ffff44>Spherea</color> countless times before, and our return does not bode well for the land..", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("Evil brews in the depths, and the <#ffff44>Council's</color> ploy kept all this hidden!", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine ("I must go warn the others.. I already feel their waking presence...", true));

        while (!_textAppearSlowlyJob.Completed) {
            yield return null;
        }

        // Animating the panel out is the last step; the coroutine ends right after it.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);

    }


}
