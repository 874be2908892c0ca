/*
 * Runs a scripted two-part dialogue for one stage. It waits for the game field to be ready, plays
 * a chain of speaker lines, hides the panel for the fight, waits for victory, then plays a second
 * chain mixed with borrowed skill effects. Everything runs in one coroutine, so its yields decide
 * the order, and stopping it partway skips every later step. Nearly every speaker is drawn in the
 * single CutsceneSprites[0] slot by swapping its sprite, scale and local position, while the sign
 * of TextBubble's x scale picks the bubble's side. Each line is started as a job stored in
 * _textAppearSlowlyJob and polled until Completed before the next speaker is set up, and the
 * effects are pooled copies of prefabs held by skills that DynamicAssetsManager loads by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager> {

    /// <summary>
    /// Both cutscenes live in this one method, so the second part can only start once
    /// WaitForVictoryCoroutine returns. Because Unity stops a MonoBehaviour's coroutines when its
    /// object is deactivated, this manager must stay active through the whole fight for the second
    /// part to run.
    /// </summary>
    private IEnumerator Cutscene2_20_7Coroutine() {
        // Yielding on a nested StartCoroutine suspends this method until
        // WaitForGameFieldSetCoroutine finishes, so no panel element is touched before then.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());

        // First cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);

        // Slot 0 is the only portrait used in the first part. Every later speaker reuses it by
        // replacing its sprite, scale and local position rather than enabling another slot.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        // The flame particle is positioned only here. Later steps in the first part just toggle it
        // active and restart Play around each Xenoasia line, so its position carries over
        // unchanged.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.transform.localPosition = new Vector3(170, 195, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        // Each speaker block follows the same order: sprite, scale, local position, bubble scale,
        // title, then text. The text is started last so the portrait and name are already in place
        // when the line begins to appear.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // The x of each portrait placement pairs with the bubble's x scale below. Every negative x
        // used in this method is matched by a bubble scale of -1, and every positive x by 1, so
        // the bubble side follows the speaker's side.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        // The bubble scale persists on the shared panel between lines, so it is set again for each
        // new speaker. An x of -1 mirrors the bubble horizontally.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        // The member field is overwritten for every line. The previous job has already reported
        // Completed by the time it is replaced, so no running line loses its only reference.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ah... you made it, little goddesses! Just in time for my grand finale!", true));
        // This polls once per frame. Without this loop, the next speaker's sprite and title would
        // overwrite the panel while the line is still appearing. If the job never completes, the
        // cutscene stalls here.
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The flame is hidden whenever someone other than Xenoasia speaks. It is re-enabled, and
        // Play called again, at her next line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What are you talking about...?", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No.. you can't be planning to...!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // Reactivating the object alone would not restart emission, so Play is called again after
        // SetActive.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Oh yes, hello again, my dear dragonlord, how has death been treating you?", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenorosZombie");
        // A negative x scale mirrors this portrait. In the first part, only this portrait and the
        // later Godfrey one are mirrored.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 505, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoros";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("How could you do this to me...", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaNeutral");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Adorable isn't he? Now, die, little goddesses!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // The same portrait name is placed at -182 here but at 182 earlier, with the bubble
        // flipped to match, so the speaker appears on the opposite side this time.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross, watch out...! ARGHH!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossCrying");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // This mirrors the earlier Ross placement at -240 onto x 240, with the bubble set to 1 to
        // match.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Scylla!!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The same speaker continues, so only the sprite changes. Scale, position, bubble side and
        // title are all left from the previous block.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Xenoasia, how dare you!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfrey";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("SCYLLAAAA!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The panel is animated out before gameplay resumes. This coroutine then stays suspended
        // for the whole fight until WaitForVictoryCoroutine ends, and nothing in between touches
        // the panel from here.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield return StartCoroutine(WaitForVictoryCoroutine());

        // Second cutscene
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0);

        // Slot 1 is hidden at the start of the second part. Slot 0 is not re-enabled here, so it
        // depends on still being active from the first part, where it was switched on and never
        // switched off.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You're pretty good for a zombie, I'll give you that!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You sure talk big for a little girl. Now... die!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-182, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylla";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("No.. you... DON'T!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // Only the particle prefab is taken from the loaded skill object. The cast requires
        // LoadSkill to return a SoulHarvestSS for this name. Otherwise a non-null result throws
        // InvalidCastException, and a null result fails at the member access.
        GameObject harvestGO = ((SoulHarvestSS) SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ss, "Soul Harvest")).HarvestPS.gameObject;
        // The pooled copy spawns at the portrait's world position with z reduced by one, so it
        // sits one unit closer along z than the portrait itself.
        ParticleSystem harvestPS = ObjectPoolManager.InstantiateGO(harvestGO, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position + new Vector3(0, 0, -1), Quaternion.identity).GetComponent<ParticleSystem>();
        // GetComponentsInChildren also returns the root's own ParticleSystem, so the loop below
        // recolours and loops the root as well as every child system.
        ParticleSystem[] particles = harvestPS.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particles.Length; i++) {
            // Every system gets the water element colour and is set to loop. Because of the loop
            // setting, the effect keeps emitting until the explicit Stop after the flash rather
            // than ending on its own.
            particles[i].startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(ElementEnum.Water);
            particles[i].loop = true;
        }
        harvestPS.Play();
        // The effect is parented under this manager after it starts playing. The harvestPS local
        // stays the only handle used to stop it later.
        harvestPS.transform.parent = transform;

        // Timeline from here: after 2 s of harvest, the field shakes and the white fade starts. A
        // second shake follows 0.2 s later, and the portrait swap and fade back come 0.7 s after
        // that, 0.9 s after the fade began.
        yield return new WaitForSeconds(2);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive(true);
        // The fade is started without a yield, so it runs alongside the waits and shakes below.
        // ScreenFader is activated first so the fade has a visible object to drive.
        StartCoroutine(ScreenFadeToColour(new Color(1,1,1,1), 0.4f));
        yield return new WaitForSeconds(0.2f);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        yield return new WaitForSeconds(0.7f);
        // The speaker changes to the larger sprite while the screen is still in its white fade,
        // before the fade back to transparent is started on the following line.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        // Alpha 0 reverses the earlier fade. This call is also not yielded on, so the harvest stop
        // and shake below happen during it.
        StartCoroutine(ScreenFadeToColour(new Color(1, 1, 1, 0), 0.4f));

        yield return new WaitForSeconds(0.2f);
        // Stop ends emission on the looping harvest effect 0.2 s after the fade back starts,
        // together with the third shake.
        harvestPS.Stop();
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        // Unlike the dialogue lines, this pause waits for input directly. GetMouseButton reports a
        // held button, so a left button already down when this loop is reached lets it pass on the
        // first check.
        while (!Input.GetMouseButton(0)) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("...!!! You, no it can't be..!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylladreis, Goddess of Water";
        // The line is started without waiting on it. The seven bursts below spawn while its text
        // is still appearing, and the wait for it comes after the loop.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Yeah that's right, take that!", true));

        // The explosion prefab is read once from the loaded Blazing Burst skill and reused for
        // every burst in both burst loops. The cast carries the same type requirement as the
        // earlier skill load.
        GameObject burstGO = ((BlazingBurstFS) SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Blazing Burst")).ExplosionPrefab.gameObject;
        // This makes seven bursts. The first spawns immediately, and each later one waits a short
        // gap.
        for (int i = 0; i < 7; ++i) {
            if (i > 0) {
                float t = 0;
                // The timer adds Time.fixedDeltaTime once per rendered frame until it exceeds
                // 0.03. With Unity's default fixed step of 0.02, t reaches 0.02 after one frame
                // and 0.04 after two, so each gap is two frames whatever the frame rate.
                while (t <= 0.03f) {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
            // Each burst lands at a random offset, x from 155 to 900 and y from 250 to 1200, added
            // to the GameField's world position. Its z is 0.5 beyond the portrait's world z.
            Vector3 burstPos = new Vector3(UnityRandom.Instance.Range(155, 900) + SolvaraMonoSingleton<GameField>.Instance.transform.position.x, UnityRandom.Instance.Range(250, 1200) + SolvaraMonoSingleton<GameField>.Instance.transform.position.y, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position.z + 0.5f);
            // The skill is loaded again on every burst only to read its activation sound, which is
            // played once per explosion.
            tk2dUIAudioManager.Instance.Play(((BlazingBurstFS) SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Blazing Burst")).ActivateSkillSfx);
            var go = ObjectPoolManager.InstantiateGO(burstGO.gameObject, burstPos, Quaternion.identity);
            ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();
            // Each explosion is initialised with the water element and 330, and VisualIntensity is
            // set to that same number. NameToLayer returns -1 when no layer has the given name.
            explosion.Init(ElementEnum.Water, 330, LayerMask.NameToLayer("ColliderCast"));
            explosion.VisualIntensity = 330;
        }

        // This waits for the line started before the burst loop. If it finished during the bursts,
        // the check passes at once.
        while (!_textAppearSlowlyJob.Completed) { yield return null; }
        
        // No speaker setup comes before this line, so it is shown with the water goddess's
        // portrait, title and left-side bubble from the previous block.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross, are you alright?", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 440, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("SCYLLA! YOU DID IT! YOUR POWERS! YOU...", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("xenoasiaDying");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(85, 500, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Xenoasia";
        // The flame is re-enabled and restarted here for the dying Xenoasia sprite, following the
        // same on-for-her, off-for-others pattern as earlier.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("!!!!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylladreis, Goddess of Water";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's finish her!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The Precision Assault prefab is loaded once and spawned three times at a fixed world
        // point (540, 1000). Its z is 0.3 beyond the portrait's world z, unlike the bursts, which
        // are offset from the GameField.
        GameObject assaultGO = ((PrecisionAssaultSS) SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ss, "Precision Assault")).PrecisionAssaultPrefab.gameObject;
        PrecisionAssaultEffect assaultEffect = ObjectPoolManager.InstantiateGO(assaultGO, new Vector3(540,1000, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position.z + 0.3f), Quaternion.identity).GetComponent<PrecisionAssaultEffect>();
        // The water colour's alpha is replaced with the alpha already on the first copy's left
        // sprite. The tint therefore keeps that sprite's transparency, and this same colour is
        // reused for all three copies.
        Color c = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(ElementEnum.Water);
        c.a = assaultEffect.SlashBtnSpriteLeft.color.a;
        assaultEffect.SlashBtnSpriteLeft.color = c;
        assaultEffect.SlashBtmSpriteRight.color = c;
        // Play receives the same colour that was applied to both slash sprites, so the three
        // copies share one tint.
        assaultEffect.Play(c);
        // The second slash follows the first after 0.3 s.
        yield return new WaitForSeconds(0.3f);
        PrecisionAssaultEffect assaultEffect1 = ObjectPoolManager.InstantiateGO(assaultGO, new Vector3(540, 1000, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position.z + 0.3f), Quaternion.identity).GetComponent<PrecisionAssaultEffect>();
        assaultEffect1.SlashBtnSpriteLeft.color = c;
        assaultEffect1.SlashBtmSpriteRight.color = c;
        assaultEffect1.Play(c);

        // Three more bursts follow, with the same two-frame gaps as before but 500 in place of
        // 330. The second slash is already playing while they spawn.
        for (int i = 0; i < 3; ++i) {
            if (i > 0) {
                float t = 0;
                while (t <= 0.03f) {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }
            Vector3 burstPos = new Vector3(UnityRandom.Instance.Range(155, 900) + SolvaraMonoSingleton<GameField>.Instance.transform.position.x, UnityRandom.Instance.Range(250, 1200) + SolvaraMonoSingleton<GameField>.Instance.transform.position.y, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position.z + 0.5f);
            tk2dUIAudioManager.Instance.Play(((BlazingBurstFS) SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Blazing Burst")).ActivateSkillSfx);
            var go = ObjectPoolManager.InstantiateGO(burstGO.gameObject, burstPos, Quaternion.identity);
            ExplosionEntity explosion = go.GetComponent<ExplosionEntity>();
            explosion.Init(ElementEnum.Water, 500, LayerMask.NameToLayer("ColliderCast"));
            explosion.VisualIntensity = 500;
        }

        // The third slash spawns 0.3 s after the last burst. The dialogue then resumes without
        // waiting for any of the slashes to finish.
        yield return new WaitForSeconds(0.3f);
        PrecisionAssaultEffect assaultEffect2 = ObjectPoolManager.InstantiateGO(assaultGO, new Vector3(540, 1000, SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.position.z + 0.3f), Quaternion.identity).GetComponent<PrecisionAssaultEffect>();
        assaultEffect2.SlashBtnSpriteLeft.color = c;
        assaultEffect2.SlashBtmSpriteRight.color = c; 
        assaultEffect2.Play(c);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylladreis, Goddess of Water";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We... We did it!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The portrait is hidden for an unseen speaker titled ???, with a field shake at the same
        // moment. The portrait is re-enabled before the next named speaker appears.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "???";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RAWRRRRRRRRRRRRRRRRR!!!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylladreis, Goddess of Water";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What was that?!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("godfreyBigHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // This portrait uses a unique spot, x 185 and y 555, set higher than the other placements.
        // Its bubble is set to 1, matching the positive x.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(185, 555, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Godfreidson, Guardian of Water";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("IT'S ME!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("scyllaBigAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-100, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Scylladreis, Goddess of Water";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You're... HUGE!!!! AND COOL!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The same hide, shake and ??? pattern repeats for the second roar. Slot 0 is switched
        // back on in the following block.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "???";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("ERRRRRRRRRRRRRRRAAAAAAAAAAAAAAAAAAAWRGHHHHHHHH!!!!!", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetCutsceneSpriteByName("rossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localScale = new Vector3(1, 1, 1);
        // Ross is placed at y 515 here rather than at the 440 used for his earlier placements.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(240, 515, 0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That wasn't... Godfrey...? Did we miss something....?", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // Slot 0 is left inactive when the panel animates out. The first part of this method
        // re-enables it, but the second part does not.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1, 1, 1);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Disembodied voice";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ha... haa... haa... I left you... a present... little goddessesssss...", true));
        while (!_textAppearSlowlyJob.Completed) { yield return null; }

        // The coroutine ends right after the panel starts animating out. Nothing here waits for
        // that animation to finish.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut(false);
        yield break;
    }
}
