/*
 * Runs a scripted first-battle tutorial on top of the core game: AnimateIn blocks player input and
 * starts MainCoroutine, which polls CoreGameManager's turn, wave, capture and stage-clear state
 * and launches each lesson coroutine when its moment comes. Every lesson follows the same pattern:
 * it activates _activationNode, scales _customForegroundTransform up from zero, types a line
 * through TextAppearSlowlyCoroutine held in _textAppearSlowlyJob, then clears and waits on
 * _continueBtn, which the fullscreen button sets on press. The support-skill, capture and victory
 * lessons freeze play with Time.timeScale = 0 and switch Go tweens to time-scale-independent
 * updates, restoring both before input is handed back. Helper coroutines keep two creeps alive by
 * raising their damage-immunity stack below HP thresholds until MainCoroutine clears the hold
 * flags after a turn passes. The support-skill lesson starts from a unit's AfterFSActivate event
 * and chains straight into the booster lesson.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Linq;
using Analytics=UnityEngine.Analytics.Analytics;

/// <summary>
/// All tutorial state lives in instance fields shared by the coroutines below, and every one of
/// them runs on this component through StartCoroutine, so disabling the panel's GameObject stops
/// them all together.
/// </summary>
public class CoreGameTutorialPanel2 : StackablePanel<CoreGameTutorialPanel2> {

    //SerializeFields
    [SerializeField] private GameObject _activationNode;
    /// <summary>
    /// Dimming sprite: its color is tweened to 67% black behind dialog lines and back to
    /// transparent; its world z is also read to lift unit icons in front of it.
    /// </summary>
    [SerializeField] private tk2dSprite _fader;
    /// <summary>
    /// Root of the speech box. Lessons show it by tweening scale from (0,0,1) to one and hide it
    /// the opposite way; z stays 1 so the tween only touches x and y.
    /// </summary>
    [SerializeField] private Transform _customForegroundTransform;
    /// <summary>
    /// Speaker name mesh, shifted up 30 units once when the preferred language is Arabic.
    /// </summary>
    [SerializeField] private TMPro.TextMeshPro _nameTextMesh;
    /// <summary>
    /// Target of the typing effect; the Arabic path also changes its alignment, color and spacing.
    /// </summary>
    [SerializeField] private TMPro.TextMeshPro _contentTextMesh;
    [SerializeField] private SpriteRenderer _characterSprite;
    /// <summary>
    /// Disc sprite that is placed on the first team unit and flung in the direction opposite the
    /// drag to mimic a launched shot.
    /// </summary>
    [SerializeField] private Transform _discSpriteTransform;
    /// <summary>
    /// The hand is split in two: the outer transform is positioned or moved along a path, while the
    /// inner transform and sprite carry rotation, squash and the looping bob, so their tweens never
    /// fight over the same property.
    /// </summary>
    [SerializeField] private Transform _handTransform;
    [SerializeField] private Transform _handInnerTransform;
    [SerializeField] private tk2dSprite _handSprite;
    [SerializeField] private GameObject _handGO;
    [SerializeField] private tk2dUIItem _fullscreenBtn;
    [SerializeField] private AudioClip _strikeInitSfx;
    /// <summary>
    /// Info board popped in during the support-skill lesson and shrunk out afterwards.
    /// </summary>
    [SerializeField] private Transform _comboSkillInfoBoardTransform;
    [SerializeField] private GameObject _boostersRootGO;
    /// <summary>
    /// Booster icons shown together in the deposit lesson, each scaling in with a small stagger.
    /// </summary>
    [SerializeField] private Transform[] _boostersTransform;


    //Private vars
    Job _textAppearSlowlyJob;
    /// <summary>
    /// Hand path for the drag demo in local space: index 0 is the press point, 1 the long pull, 2
    /// and 3 a sideways sweep, and the loop returns to 1 before release. Drag vectors are measured
    /// from index 0, e.g. pulling to index 1 gives (-111+203, 218+209) = (92, 427).
    /// </summary>
    readonly Vector3[] _handPos = new [] {
        new Vector3(-111, 218, 1),
        new Vector3(-203, -209, 1),
        new Vector3(-267, -187, 1),
        new Vector3(-92, -187, 1)
    };
    /// <summary>
    /// Set true by any press on the fullscreen button. Each wait first resets it to false, so a
    /// press made while text was typing does not count as the tap that dismisses the line.
    /// </summary>
    bool _continueBtn = false;
    /// <summary>
    /// Guards the one-time Arabic name offset so repeated AnimateIn calls do not push the name up
    /// again.
    /// </summary>
    bool _isInitalised = false;
    /// <summary>
    /// Extra offset for the speech box: zero by default, (0, -155, 0) on tall screens.
    /// </summary>
    Vector3 _offset;
    /// <summary>
    /// Loop flag for DragCoroutine and its two helpers; clearing it makes each of them exit at its
    /// next check.
    /// </summary>
    bool _playDragJob = true;
    /// <summary>
    /// Hold flags for the HP-holding coroutines; each coroutine sets its own flag true on start,
    /// and MainCoroutine clears both once the boss wave's first turn ends.
    /// </summary>
    bool _holdSlimeHp = true;
    bool _holdBossHp = true;
    /// <summary>
    /// Scaled-time seconds CaptureCoroutine waits before freezing; KillSlimeIfBossDiesCoroutine
    /// lowers it to 2 when it kills the second creep.
    /// </summary>
    float _captureWaitDuration = 2.5F;
    /// <summary>
    /// Typing speed in characters per unscaled second.
    /// </summary>
    float _charPerSec = 40;


    /// <summary>
    /// The offset argument is ignored and 0 is always passed to the base animation.
    /// </summary>
    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(0);
        // Any press on the fullscreen button counts as the tap that every dialog wait below
        // listens for.
        _fullscreenBtn.OnDown += () => _continueBtn = true;
        // Extents ratio check: e.g. 1080 wide by 2340 tall gives about 2.17 and moves the box down
        // 155, 1080 by 1920 gives about 1.78 and also qualifies, while 1536 by 2048 gives 1.33 and
        // keeps the offset at zero.
        if ((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75F) {
            _offset = new Vector3(0, -155, 0);
        }
        //Hardcoded to with deposits for Stage1Wave1
        for (int i = 0; i < CoreGameManager.Setup.StageData.CreepWaves.Length; i++) {
            // Sets the first deposit of every creep wave to 0% chance so no random deposit spawns
            // before DepositTutorialCoroutine sets them back to 100.
            CoreGameManager.Setup.StageData.CreepWaves[i].Deposits[0].PercentChance = 0;
        }

        if (!_isInitalised) {
            _isInitalised = true;
            // Only Arabic gets the name offset, and only on the first AnimateIn.
            if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic) {
                _nameTextMesh.transform.localPosition += new Vector3(0, 30, 0);
            }
        }


        // Base speech-box position; CaptureCoroutine re-applies the same value because
        // SkillCoroutine moves the box elsewhere.
        _customForegroundTransform.localPosition = new Vector3(0, -565, -1) + _offset;
        // Input is blocked before the coroutine starts so the player cannot act in the frames
        // before the first dialog appears.
        CoreGameInputController.Instance.EnableUserInput = false;

        // The whole tutorial sequence runs from this one coroutine and the coroutines it starts.
        StartCoroutine(MainCoroutine());
    }

    /// <summary>
    /// Ordering backbone of the tutorial: waits for TurnNumber to reach 0 (battle started), runs
    /// the drag lesson, then reacts to turn, wave, capture and stage-clear changes to start the
    /// later lessons.
    /// </summary>
    IEnumerator MainCoroutine() {
        while (CoreGameManager.Instance.TurnNumber < 0) yield return null;
        // Analytics events are sent only when the global flag is on.
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Wave 1");
        // Input is disabled again here because it can be re-enabled between AnimateIn and the
        // first turn.
        CoreGameInputController.Instance.EnableUserInput = false;
        yield return new WaitForSeconds(0.5F);

        // Awaited, so nothing below runs until the drag demo is dismissed; that lesson turns input
        // back on at its end.
        yield return StartCoroutine(DragTutorialCoroutine());
        // Clears any tilt left on the hand by the drag demo.
        _handInnerTransform.localRotation = Quaternion.identity;
        //Waiting for player to drop skill
        for (int i = 0; i < CoreGameManager.Instance.Team1PlayerUnits.Count; i++) CoreGameManager.Instance.Team1PlayerUnits[i].AfterFSActivate += HandleActivateFS;
        // During turn 0 the second creep is kept from dropping far below 200 HP: a stack is added
        // only when none is active, e.g. at 150 HP with stack 0 it becomes 1, and on later frames
        // the stack is 1 so nothing more is added. The hit that crosses 200 is not blocked, only
        // what follows.
        while(CoreGameManager.Instance.TurnNumber < 1) {
            if (CoreGameManager.Instance.CreepUnits[1].CurHp < 200 && CoreGameManager.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack <= 0) {
                CoreGameManager.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack++;
            }
            yield return null;
        }
        // Set to 0 rather than decremented, so any immunity stack present when turn 1 starts is
        // cleared.
        CoreGameManager.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack = 0;
        while (CoreGameManager.Instance.WaveNumber <= 0) yield return null;
        while (CoreGameManager.Instance.CurActivePlayerUnit == null) yield return null;

        // Reached once the wave number has passed 0 and an active player unit exists, i.e. the
        // boss wave is under way.
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Wave 2");
        // Input is re-blocked before the boss cutscene, which runs alongside this coroutine.
        CoreGameInputController.Instance.EnableUserInput = false;
        yield return new WaitForSeconds(1);

        // Not awaited; the cutscene plays while the HP holders start.
        StartCoroutine(BossAppearCoroutine());
        // Remembers the current turn so the wait below ends as soon as the turn number increases.
        int turnCount = CoreGameManager.Instance.TurnNumber;
        // Both holders set their own flags true on start, so they must be started before the flags
        // are cleared below.
        StartCoroutine(HoldSlimeHPCoroutine());
        StartCoroutine(HoldBossHPCoroutine());
        while (CoreGameManager.Instance.TurnNumber <= turnCount) yield return null;
        // Clearing the flags lets each holder exit on its next frame and reset its creep's
        // immunity stack to 0.
        _holdSlimeHp = false;
        _holdBossHp = false;

        // Active-skill lesson and the boss-death watcher run in parallel with the capture wait.
        StartCoroutine(SkillCoroutine());
        
        StartCoroutine(KillSlimeIfBossDiesCoroutine());
        // Waits until the earnings list holds at least one captured unit.
        while (CoreGameManager.Earnings.CapturedUnits.Count <= 0)
            yield return null;
        // Not awaited; the capture lesson freezes time on its own.
        StartCoroutine(CaptureCoroutine());

        // Local flag set by the stage-clear handler; the handler also sets HoldStageEndPanel so
        // the end panel waits until CongratsCoroutine clears it.
        bool _stageClear = false;
        CoreGameManager.Instance.OnStageClear += () => {
            _stageClear = true;
            CoreGameManager.Instance.HoldStageEndPanel = true;
        };
        while (!_stageClear) yield return null;
        // Victory dialog; it saves the completed flag and releases the held end panel.
        StartCoroutine(CongratsCoroutine());
    }
    /// <summary>
    /// Support-skill event handler. It unsubscribes from every team unit before starting the
    /// lesson, so only the first activation shows the lesson.
    /// </summary>
    void HandleActivateFS(UnitEntity unit) {
        for (int i = 0; i < CoreGameManager.Instance.Team1PlayerUnits.Count; i++) CoreGameManager.Instance.Team1PlayerUnits[i].AfterFSActivate -= HandleActivateFS;
        StartCoroutine(FSTutorialCoroutine());
    }

    /// <summary>
    /// Intro dialog of four lines, then a looping drag demo that runs until the player taps;
    /// afterwards the hand, disc and aim arrow are reset and input is handed back.
    /// </summary>
    IEnumerator DragTutorialCoroutine() {
        // Shows the whole tutorial overlay, including the speech box and hand.
        _activationNode.gameObject.SetActive(true);
        // Scale starts at zero on x and y so the box pops in with an ease-out over 0.5 s.
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        _nameTextMesh.text = "Ross";
        
        // Pattern used for every line: start typing, wait until typing finishes, clear
        // _continueBtn, then wait for a fresh tap.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("OOH! Look Bob, a new Battler is here!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Small hop of the portrait: 0.15 s up 50 units relative and back via a two-iteration
        // ping-pong.
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hi, my name's <#ffff44>Ross</color>; and this is <#ffff44>Bob</color>, my <#ffff44>Battle Sphere</color>."));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine( "We're the representatives of the <#ffff44>Council of Spherea</color> for the 496th annual tournament..."));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Swaps the portrait expression for the next line.
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine( "That's why you're here right? ... Good, let's get started!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

        
        // The last intro line stays on screen while the demo runs.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Battle Spheres</color> are hurled at your opponents by <#ffff44>dragging anywhere</color> on your screen!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        // Fades the fader's alpha to 0 over 0.5 s so the battlefield is fully visible during the
        // demo.
        _fader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.5F, 0);
        yield return new WaitForSeconds(0.3F);
        // Not awaited; the demo loops on its own until _playDragJob is cleared.
        StartCoroutine(DragCoroutine());
        // _continueBtn is cleared only after 4.3 s, so taps during this time are discarded and the
        // demo plays for at least that long.
        yield return new WaitForSeconds(4.3F);
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Stops the demo; the following single-frame yield gives DragCoroutine and its helpers a
        // chance to see the flag and exit before the cleanup below.
        _playDragJob = false;
        yield return null;
        _handGO.SetActive(false);
        _discSpriteTransform.gameObject.SetActive(false);
        // Cancels the simulated drag and zeroes the aim arrow so nothing from the demo stays on
        // the field.
        CoreGameInputController.Instance.CancelDrag();
        CoreGameInputController.Instance.AIDragArrow(Vector2.zero);
        _handInnerTransform.localRotation = Quaternion.identity;
        // Undoes the squash applied to the hand sprite by the demo.
        _handSprite.scale = Vector3.one;
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        yield return new WaitForSeconds(0.5F);
        // Player input is enabled only after the box has finished shrinking.
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
    }
    /// <summary>
    /// One cycle: press at index 0 with a 25 degree tilt and 0.9 squash over 0.5 s, pull to index 1
    /// over 1.3 s, sweep 1 to 2 to 3 and back to 1, then release with sound, shot effect and flung
    /// disc, then a 0.7 s pause. Every wait checks _playDragJob so a stop breaks out mid-cycle.
    /// </summary>
    IEnumerator DragCoroutine() {
        _playDragJob = true;
        _handGO.gameObject.SetActive(true);
        while (_playDragJob) {
            // Resets the aim arrow to zero at the start of each cycle.
            CoreGameInputController.Instance.AIDragArrow(Vector3.zero);
            _handTransform.localPosition = _handPos[0];
            Go.to(_handInnerTransform, 0.5F, new TweenConfig().localRotation(new Vector3(0, 0, 25), false).setEaseType(EaseType.SineInOut));
            Go.to(_handSprite, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1, 0.9F, 1), false)).setEaseType(EaseType.SineInOut));
            float t = 0;
            // Manual timer instead of WaitForSeconds so the loop can exit on the first frame after
            // the flag is cleared.
            while (t < 0.5f && _playDragJob) {
                t += Time.deltaTime;
                yield return null;
            }
            if (!_playDragJob) break;

            // The hand tween and the helper below use the same duration and end point, so the
            // arrow grows in step with the hand's movement.
            Go.to(_handTransform, 1.3F, new TweenConfig().localPosition(_handPos[1]));
            CoreGameInputController.Instance.AIDragArrow(CoreGameManager.Instance.ActiveTeamPlayerUnits[0].transform.position);
            // Arrow goes from zero to _handPos[0] - _handPos[1] = (92, 427, 0) over 1.3 s.
            yield return StartCoroutine(DragCoroutine(1.3F, _handPos[1]));
            if (!_playDragJob) break;

            Go.to(_handTransform, 0.5F, new TweenConfig().localPosition(_handPos[2]));
            // Arrow swings from (92, 427) to _handPos[0] - _handPos[2] = (156, 405) over 0.5 s.
            yield return StartCoroutine(DragCoroutine2(0.5F, _handPos[1], _handPos[2]));
            if (!_playDragJob) break;

            Go.to(_handTransform, 1F, new TweenConfig().localPosition(_handPos[3]));
            // Arrow swings from (156, 405) to _handPos[0] - _handPos[3] = (-19, 405) over 1 s.
            yield return StartCoroutine(DragCoroutine2(1F, _handPos[2], _handPos[3]));
            if (!_playDragJob) break;

            Go.to(_handTransform, 0.5F, new TweenConfig().localPosition(_handPos[1]));
            // Arrow returns to (92, 427) before the release.
            yield return StartCoroutine(DragCoroutine2(0.5F, _handPos[3], _handPos[1]));
            if (!_playDragJob) break;

            CoreGameInputController.Instance.CancelDrag();

            tk2dUIAudioManager.Instance.Play(_strikeInitSfx);
            // The velocity is set only for the Activate call and reset to zero right after, so the
            // unit is left at rest; here it is (-92, -427, 0) scaled by 1E-6.
            CoreGameManager.Instance.ActiveTeamPlayerUnits[0].MovementControl.velocity = (_handPos[0] - _handPos[1]) * 1E-6F;
            CoreGameInputController.Instance.ReleaseShotEffect.Activate(CoreGameManager.Instance.ActiveTeamPlayerUnits[0]);
            CoreGameManager.Instance.ActiveTeamPlayerUnits[0].MovementControl.velocity = Vector3.zero;

            // Hand straightens and unsquashes in 0.1 s to show the release.
            Go.to(_handInnerTransform, 0.1F, new TweenConfig().localRotation(new Vector3(0, 0, 0), false));
            Go.to(_handSprite, 0.1F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1, 1F, 1), false)).setEaseType(EaseType.SineInOut));
            _discSpriteTransform.gameObject.SetActive(true);
            // Placed on the first team unit, 100 units nearer the camera on z.
            _discSpriteTransform.transform.position = CoreGameManager.Instance.Team1PlayerUnits[0].transform.position + new Vector3(0, 0, -100);
            // Relative move by 1.5 times the release direction: (-92, -427) * 1.5 = (-138, -640.5)
            // over 0.3 s.
            Go.to(_discSpriteTransform, 0.3F, new TweenConfig().localPosition((_handPos[0] - _handPos[1]) * 1.5F, true));
            _discSpriteTransform.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.3F, 0.8F, 0);


            t = 0;
            // Pause between cycles, again cut short as soon as the flag is cleared.
            while (t < 0.7F && _playDragJob) {
                t += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Grows the arrow from zero toward _handPos[0] - end. On the last frame t / duration can
    /// exceed 1, but Vector3.Lerp clamps its factor, so the arrow ends exactly on the target.
    /// </summary>
    IEnumerator DragCoroutine(float duration, Vector3 end) {
        float t = 0;
        while (t < duration && _playDragJob) {
            t += Time.deltaTime;
            CoreGameInputController.Instance.AIDragArrow(Vector3.Lerp(Vector3.zero, _handPos[0] - end, t / duration));
            yield return null;
        }
    }
    /// <summary>
    /// Same as above but interpolates between two drag vectors, both measured from _handPos[0].
    /// </summary>
    IEnumerator DragCoroutine2(float duration, Vector3 start, Vector3 end) {
        float t = 0;
        while (t < duration && _playDragJob) {
            t += Time.deltaTime;
            CoreGameInputController.Instance.AIDragArrow(Vector3.Lerp(_handPos[0] - start, _handPos[0] - end, t / duration));
            yield return null;
        }
    }
    

    /// <summary>
    /// Support-skill lesson, started by HandleActivateFS. Freezes the game for two lines with the
    /// info board, then unfreezes and chains into DepositTutorialCoroutine.
    /// </summary>
    IEnumerator FSTutorialCoroutine() {
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Friendship/Support Skill Demo");
        CoreGameInputController.Instance.EnableUserInput = false;
        // WaitForSeconds uses scaled time, so this wait must happen before timeScale is set to 0
        // or it would never end.
        yield return new WaitForSeconds(0.35F);
        // The toast controller's time-scale control is turned off while the game is frozen and
        // turned back on after unfreezing.
        UIToastController.Instance.EnableTimeScale = false;
        Time.timeScale = 0;
        _activationNode.SetActive(true);
        // From here every new Go tween uses unscaled updates so dialog animations still play while
        // timeScale is 0; the default is restored further down.
        Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;
        // One frame passes before cancelling the field shake and animating the box.
        yield return null;
        GameField.Instance.CancelShake();
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        // Dims the field to 67% black behind the dialog.
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        _nameTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA! You activated a <#ffff44>Support Skill</color>!"));
        // Unscaled timer, because scaled delta time is zero while frozen; after 0.4 s the portrait
        // hops while typing continues.
        float t = 0;
        while (t <= 0.4f) {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        

        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _comboSkillInfoBoardTransform.gameObject.SetActive(true);
        // Go.from animates the board from zero scale up to its current scale; the handle is kept
        // so the tween can be forced to finish on tap.
        Tween tween = Go.from(_comboSkillInfoBoardTransform, 0.5F, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.BackOut));
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Support Skills</color> activate when <#ffff44>Battle Spheres</color> bump into each other!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Completing the pop-in first makes the shrink start from full scale even if the player
        // tapped early.
        tween.complete();
        Go.to(_comboSkillInfoBoardTransform, 0.5F, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.QuintIn));

        // Restores tween updates and time scale before scaled-time waits are used again.
        Go.defaultUpdateType = UpdateType.Update;
        Time.timeScale = 1;
        UIToastController.Instance.EnableTimeScale = true;
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))));
        // This scaled wait works again only because timeScale was set back to 1 above.
        yield return new WaitForSeconds(0.5F);
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);

        // Chained so the booster lesson always follows the support-skill lesson.
        StartCoroutine(DepositTutorialCoroutine());
    }

    /// <summary>
    /// Booster lesson: waits for the next turn, returns early unless the wave number is still 0,
    /// spawns a heal deposit, shows the booster icons, then sets random deposit chance back to 100
    /// and returns input.
    /// </summary>
    IEnumerator DepositTutorialCoroutine() {// Deposit

        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Game Deposits");
        CoreGameInputController.Instance.EnableUserInput = false;
        // Waits until the turn number changes from its value at entry.
        int curTurnNumber = CoreGameManager.Instance.TurnNumber;
        while (CoreGameManager.Instance.TurnNumber == curTurnNumber) yield return null;
        CoreGameInputController.Instance.EnableUserInput = false;
        // The lesson is skipped when the wave counter is no longer 0.
        if (CoreGameManager.Instance.WaveNumber != 0) yield break;

        // Creates a heal deposit at a fixed field position for the lesson.
        CoreGameManager.Instance.CreateDeposit("heal", new Vector3(50, 675));
        yield return new WaitForSeconds(1);
        _activationNode.SetActive(true);
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("YEAH! A <#ffff44>Health Booster</color>!"));
        // Places the hand at a fixed local spot, straight up.
        _handTransform.localPosition = new Vector3(-458, 77, 1);
        _handTransform.localRotation = Quaternion.identity;
        // Endless ping-pong bob of the inner hand by (25, -25) relative; the handle is kept so it
        // can be stopped at the end.
        Tween handTween = Go.to(_handInnerTransform, 0.7F, new TweenConfig().localPosition(new Vector3(25, -25), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
        _handGO.SetActive(true);
        float t = 0;
        // Portrait hops 0.5 s into typing.
        while (t <= 0.5f) {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There are a whole bunch of different <#ffff44>Boosters</color>! - Hit them with your <#ffff44>Battle Spheres</color> and find out each one does!"));
        _boostersRootGO.SetActive(true);
        // Each icon starts at zero scale with a 0.05 s stagger, so the third icon starts 0.1 s
        // after the first.
        for (int i = 0; i < _boostersTransform.Length; i++) {
            _boostersTransform[i].localScale = Vector3.zero;
            Go.to(_boostersTransform[i], 0.7F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.ElasticOut).setDelay(i * 0.05F));
        }
        t = 0;
        // Waits for the staggered pop-ins before accepting a tap.
        while (t <= 1.05f) {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;

        for (int i = 0; i < _boostersTransform.Length; i++) {
            Go.to(_boostersTransform[i], 0.7F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintIn));
        }
        _boostersRootGO.SetActive(false);
        // Completing and then destroying the looping tween stops the bob and removes it from Go.
        handTween.complete();
        handTween.destroy();
        _handGO.SetActive(false);

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))));
        
        yield return new WaitForSeconds(0.5F);
        //Hardcoded to with deposits for Stage1Wave1
        for (int i = 0; i < CoreGameManager.Setup.StageData.CreepWaves.Length; i++) {
            // Turns the first deposit of every creep wave back on at 100% chance now that deposits
            // have been introduced.
            CoreGameManager.Setup.StageData.CreepWaves[i].Deposits[0].PercentChance = 100;
        }

        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
    }

    /// <summary>
    /// Boss cutscene of four lines, running alongside MainCoroutine while the HP holders keep the
    /// boss and the second creep alive.
    /// </summary>
    IEnumerator BossAppearCoroutine() {// BossAppear
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Boss Appear Cutscene");
        CoreGameInputController.Instance.EnableUserInput = false;
        _activationNode.SetActive(true);
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        _nameTextMesh.text = "Ross";

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wh..What in the world of Spherea!?\n\nI don't remember this <#ffff44>Boss</color> being put in the Battle Test..."));
        // Portrait hops 0.5 s into the first line while it is still typing.
        yield return new WaitForSeconds(0.5F);
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Take cover! <#ffff44>Avoid her attacks</color> at all costs!! - <#ffff44>Positioning and strategy</color> are key in winning battles!"));
        _handGO.SetActive(true);
        _handTransform.localPosition = new Vector3(-151, 14, 1);
        // Outer hand loops 400 units down and back, 1 s per leg, until destroyed.
        Tween handTween = Go.to(_handTransform, 1F, new TweenConfig().localPosition(new Vector3(0, -400), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Try to aim at bosses' <#ffff44>Weak Spots</color> ... If you can!"));
        _handGO.SetActive(true);
        _handTransform.localPosition = new Vector3(-378, 185, 1);
        // The outer loop is destroyed before the inner bob starts, so only one hand tween runs at
        // a time.
        handTween.destroy();
        handTween = Go.to(_handInnerTransform, 0.7F, new TweenConfig().localPosition(new Vector3(25, -25), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Stops the bob before hiding the hand.
        handTween.destroy();
        _handGO.SetActive(false);
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You can do this!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        yield return new WaitForSeconds(0.5F);
        // Input returns only after the box has shrunk.
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
    }

    /// <summary>
    /// Active-skill lesson: makes the first unit's skill usable, lifts its icon above the fader and
    /// points the hand at it until the skill is used, then repeats for the third unit, then closes
    /// with a final line.
    /// </summary>
    IEnumerator SkillCoroutine() {// Skill
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Active Skill Demo");
        CoreGameInputController.Instance.EnableUserInput = false;
        _activationNode.SetActive(true);
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("She's too strong! Use your <#ffff44>Active Skills</color> to defeat her!"));
        yield return new WaitForSeconds(0.5F);
        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        // Moves the box to a fixed local position without _offset; CaptureCoroutine later puts it
        // back at the base position.
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().localPosition(new Vector3(0, -150, -1), false).setEaseType(EaseType.QuintInOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        yield return new WaitForSeconds(0.5F);

        // Skill made usable immediately, then the bottom panel redraws its turn counters.
        CoreGameManager.Instance.Team1PlayerUnits[0].SpecialSkillTurnsBeforeUsable = 0;
        CoreGameBtmPanel.Instance.UpdateSkillTurns();

        _handGO.SetActive(true);
        Vector3 pos = CoreGameBtmPanel.Instance.UnitIcons[0].transform.position;
        Vector3 initPos = pos;
        // The icon is raised in front of the fader by giving it the fader's z minus 1; its
        // original position is kept in initPos and restored afterwards.
        pos.z = _fader.transform.position.z - 1;
        CoreGameBtmPanel.Instance.UnitIcons[0].transform.position = pos;
        // Hand sits 15 units nearer the camera than the icon.
        _handTransform.position = CoreGameBtmPanel.Instance.UnitIcons[0].transform.position + new Vector3(0, 0, -15);
        Tween handTween = Go.to(_handInnerTransform, 0.7F, new TweenConfig().localPosition(new Vector3(25, -25), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
        _handTransform.localRotation = Quaternion.Euler(0,0,90);

        while (CoreGameManager.Instance.Team1PlayerUnits[0].SpecialSkillTurnsBeforeUsable == 0) yield return null;
        CoreGameBtmPanel.Instance.UnitIcons[0].transform.position = initPos;
        _handGO.SetActive(false);

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))) );

        // Scaled-time pause with the box hidden before the next line.
        yield return new WaitForSeconds(3.2F);

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(1, 1, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");


        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You can use as many <#ffff44>Active Skills</color> as you want during the same turn!"));
        // Same steps for the unit at index 2; the inner bob started above keeps running for this
        // icon.
        CoreGameManager.Instance.Team1PlayerUnits[2].SpecialSkillTurnsBeforeUsable = 0;
        CoreGameBtmPanel.Instance.UpdateSkillTurns();

        _handGO.SetActive(true);
        pos = CoreGameBtmPanel.Instance.UnitIcons[2].transform.position;
        initPos = pos;
        pos.z = _fader.transform.position.z - 1;
        CoreGameBtmPanel.Instance.UnitIcons[2].transform.position = pos;
        _handTransform.position = CoreGameBtmPanel.Instance.UnitIcons[2].transform.position + new Vector3(0, 0, -15);
        
        while (!_textAppearSlowlyJob.Completed) yield return null;
        while (CoreGameManager.Instance.Team1PlayerUnits[2].SpecialSkillTurnsBeforeUsable == 0) yield return null;

        // Restores the icon, then stops the bob and straightens the hand.
        CoreGameBtmPanel.Instance.UnitIcons[2].transform.position = initPos;
        _handGO.SetActive(false);
        handTween.complete();
        handTween.destroy();
        _handTransform.localRotation = Quaternion.identity;

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))) );

        // Another scaled-time pause before the final line.
        yield return new WaitForSeconds(3.3F);

        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Alright! Let's bring her down!"));
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(1, 1, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;


        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))) );
        yield return new WaitForSeconds(0.5F);
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
    }

    /// <summary>
    /// Keeps the second creep near 1200 HP while the flag is set: a stack is added only after HP is
    /// already below 1200 and no stack is active, so the hit that crosses the threshold still
    /// lands.
    /// </summary>
    IEnumerator HoldSlimeHPCoroutine() {
        _holdSlimeHp = true;
        // Creep reference is taken once, when the coroutine starts.
        CreepUnit slime = CoreGameManager.Instance.CreepUnits[1];
        while (_holdSlimeHp) {
            if (slime.CurHp < 1200 && slime.StatusControl.Parameters.DmgImmuneStack <= 0) {
                slime.StatusControl.Parameters.DmgImmuneStack++;
            }
            yield return null;
        }
        // Stack is reset to 0 on exit, removing any other immunity as well.
        slime.StatusControl.Parameters.DmgImmuneStack = 0;
    }
    /// <summary>
    /// Same holder for the boss (creep index 0) with a 2500 HP threshold.
    /// </summary>
    IEnumerator HoldBossHPCoroutine() {
        _holdBossHp = true;
        CreepUnit boss = CoreGameManager.Instance.CreepUnits[0];
        while (_holdBossHp) {
            if (boss.CurHp < 2500 && boss.StatusControl.Parameters.DmgImmuneStack <= 0) {
                boss.StatusControl.Parameters.DmgImmuneStack++;
            }
            yield return null;
        }
        boss.StatusControl.Parameters.DmgImmuneStack = 0;
    }
    /// <summary>
    /// Waits until the boss is null or at 0 HP, then kills the second creep with damage equal to
    /// its current HP and shortens the capture wait to 2 s.
    /// </summary>
    IEnumerator KillSlimeIfBossDiesCoroutine() {
        while (CoreGameManager.Instance.CreepUnits[0] != null && CoreGameManager.Instance.CreepUnits[0].CurHp > 0) yield return null;
        // Uses Unity's object-to-bool conversion, which is false for a destroyed object as well as
        // null.
        if (CoreGameManager.Instance.CreepUnits[1] && CoreGameManager.Instance.CreepUnits[1].CurHp > 0) {
            CoreGameManager.Instance.CreepUnits[1].TakeDamage(new DamageObject { OriginalDmg = CoreGameManager.Instance.CreepUnits[1].CurHp });
            _captureWaitDuration = 2;
        }
    }
    
    /// <summary>
    /// Capture lesson: waits _captureWaitDuration in scaled time, freezes the game, points the hand
    /// at the captured creep's spot and explains capturing over two lines.
    /// </summary>
    IEnumerator CaptureCoroutine() {

        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Unit Capture Cutscene");
        // Fallback position used when the second creep no longer exists.
        Vector3 creepPos = new Vector3(756, 134, -12);
        if (CoreGameManager.Instance.CreepUnits[1]) creepPos = CoreGameManager.Instance.CreepUnits[1].transform.position;
        CoreGameInputController.Instance.EnableUserInput = false;
        // Scaled wait: 2.5 s by default, 2 s if the boss-death watcher already killed the second
        // creep.
        yield return new WaitForSeconds(_captureWaitDuration);
        UIToastController.Instance.EnableTimeScale = false;
        Time.timeScale = 0;
        _activationNode.SetActive(true);
        Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;
        yield return null;
        GameField.Instance.CancelShake();
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        // Restores the base box position moved by SkillCoroutine.
        _customForegroundTransform.localPosition = new Vector3(0, -565, -1) + _offset;
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("NICE! You <#ffff44>captured</color> an enemy sphere!"));
        _handGO.SetActive(true);
        // Hand sits 4 units below and 15 nearer the camera than the creep's last position.
        _handTransform.position = creepPos + new Vector3(0, -4, -15);
        Tween handTween = Go.to(_handInnerTransform, 0.7F, new TweenConfig().localPosition(new Vector3(25, -25), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

        Go.to(_characterSprite.transform, 0.15F, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
        // Unlike the other frozen lessons, timeScale is re-applied to 0 on every frame of each
        // wait here.
        while (!_textAppearSlowlyJob.Completed) {
            Time.timeScale = 0;
            yield return null;
        }
        _continueBtn = false;
        while(!_continueBtn) {
            Time.timeScale = 0;
            yield return null;
        }
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Some enemies can be <#ffff44>captured</color> after you defeat them!"));
        while (!_textAppearSlowlyJob.Completed) {
            Time.timeScale = 0;
            yield return null;
        }
        _continueBtn = false;
        while(!_continueBtn) {
            Time.timeScale = 0;
            yield return null;
        }
        handTween.complete();
        handTween.destroy();
        _handGO.SetActive(false);
        // Restores tween updates and time scale before the scaled half-second wait below.
        Go.defaultUpdateType = UpdateType.Update;
        Time.timeScale = 1;
        UIToastController.Instance.EnableTimeScale = true;

        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        yield return new WaitForSeconds(0.5F);
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
    }

    /// <summary>
    /// Victory lesson: freezes the game for two lines, then saves that the demo was completed and
    /// releases the held stage-end panel.
    /// </summary>
    IEnumerator CongratsCoroutine() {// Congrats
        if (GameGlobals.ActivateAnalytics)
            Analytics.CustomEvent("UA: Tutorial-Victory Cutscene");
        // Moves the whole panel 100 units along its own negative z before the lesson shows.
        transform.Translate(0, 0, -100);

        CoreGameInputController.Instance.EnableUserInput = false;
        // Scaled wait, so it must run before time is frozen.
        yield return new WaitForSeconds(0.5F);
        UIToastController.Instance.EnableTimeScale = false;
        Time.timeScale = 0;
        _activationNode.SetActive(true);
        Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;
        yield return null;
        GameField.Instance.CancelShake();
        _customForegroundTransform.localScale = new Vector3(0, 0, 1);
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0.67F))));
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm...\nYou're really good at this! Are you sure it's your first time?"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;
        _characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Pick up <#ffff44>your own Battle Sphere</color>, and I'll see you in town!\n\nByeeee!"));
        while (!_textAppearSlowlyJob.Completed) yield return null;
        _continueBtn = false;
        while(!_continueBtn) yield return null;

        Go.defaultUpdateType = UpdateType.Update;
        Time.timeScale = 1;
        UIToastController.Instance.EnableTimeScale = true;
        Go.to(_customForegroundTransform, 0.5F, new TweenConfig().scale(new Vector3(0, 0, 1)).setEaseType(EaseType.QuintOut));
        Go.to(_fader, 0.5F, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(0, 0, 0, 0))));

        yield return new WaitForSeconds(0.5F);
        // Marks the demo as done in user preferences and saves local data before input returns.
        PersistentDataController.Reference.UserPref.WentThroughDemoGame = true;
        PersistentDataController.Instance.SaveLocalData();
        CoreGameInputController.Instance.EnableUserInput = true;
        _activationNode.SetActive(false);
        // Releases the end panel that the stage-clear handler in MainCoroutine held back.
        CoreGameManager.Instance.HoldStageEndPanel = false;
    }

    /// <summary>
    /// Typewriter for one line: clears the mesh, waits 0.3 s, translates if the language is not
    /// English, then reveals characters at _charPerSec using unscaled time; holding the mouse
    /// button shows the rest of the line at once.
    /// </summary>
    IEnumerator TextAppearSlowlyCoroutine(string contentText) {
        _contentTextMesh.text = string.Empty;
        StringBuilder sb = new StringBuilder();
        float t = 0;
        // Unscaled time keeps this pause running while timeScale is 0.
        while (t <= 0.3f) {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        if (PersistentDataController.Instance.User.PreferredLanguage != Language.English) {
            bool foundTranslation = true;
            string newText = string.Empty;
            // The player name replaces "playername" case-insensitively, but only when a name is
            // set.
            if (!string.IsNullOrEmpty(PersistentDataController.Instance.User.Name)) {
                newText = PersistentDataController.Instance.LanguagePack.Translate(contentText, ref foundTranslation).ReplaceInsensitive("playername", PersistentDataController.Instance.User.Name);
            } else {
                newText = PersistentDataController.Instance.LanguagePack.Translate(contentText, ref foundTranslation);
            }
            // foundTranslation is written by Translate; when it is false the source text is kept
            // and a warning is logged.
            if (foundTranslation) {
                if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic) {
                        // Arabic text is passed through Reverse and the mesh is switched to
                        // right-to-left with top-right alignment.
                        contentText = newText.Reverse();
                        _contentTextMesh.isRightToLeftText = true;
                        _contentTextMesh.alignment = TMPro.TextAlignmentOptions.TopRight;
                        _contentTextMesh.color = _contentTextMesh.colorGradient.bottomLeft;
                        // Spacing rises by 5 capped at 0, e.g. -8 becomes -3 and -2 becomes 0;
                        // line spacing rises by 10 capped at -10, e.g. -30 becomes -20 and 0
                        // becomes -10. Each Arabic line applies this again until the caps are
                        // reached.
                        _contentTextMesh.characterSpacing = Mathf.Min(_contentTextMesh.characterSpacing + 5, 0);
                        _contentTextMesh.lineSpacing = Mathf.Min(_contentTextMesh.lineSpacing + 10, -10);
                } else {
                    contentText = newText;
                }
                // Font is swapped through DynamicAssetsManager whenever a translation was found.
                _contentTextMesh.font = DynamicAssetsManager.Instance.GetFontData(false, _contentTextMesh.font);
            } else {
                Debug.LogWarning("Missing translation: " + contentText);
            }
        }
        int i = 0;
        float printTimePassed = 0;
        int charsToPrint = 0;
        while (i < contentText.Length) {
            // Holding the primary button shows the rest of the line at once, pauses 0.3 s, and
            // ends the coroutine.
            if (Input.GetMouseButton(0)) {
                _contentTextMesh.text = contentText;
                t = 0;
                while (t <= 0.3f) {
                    yield return null;
                    t += Time.unscaledDeltaTime;
                }
                break;
            }
            printTimePassed = 0;
            charsToPrint = 0;
            // Accumulates unscaled time until at least one character is due: at 40 per second a
            // 1/60 s frame gives round(0.67) = 1, and a 0.05 s frame gives 2.
            while (charsToPrint < 1) {
                yield return null;
                printTimePassed += Time.unscaledDeltaTime;
                charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
            }

            // Target index for this step, clamped to the text length.
            int j = Mathf.Clamp(i + charsToPrint, 0, contentText.Length);
            while (i < j) {
                // Rich-text tags are revealed in one step: at a '<' followed by '#', j grows by 8,
                // covering the 9 characters of "<#ffff44>"; at "</c" it grows by 7, covering the 8
                // characters of "</color>".
                if (contentText[i] == '<') {
                    if (contentText[i + 1] == '#') {
                        j += 8;
                    } else if (contentText[i + 2] == 'c') {
                        j += 7;
                    }
                }
                // Clamped again because a tag extension can push j past the end of the text.
                j = Mathf.Clamp(j, 0, contentText.Length);
                sb.Append(contentText[i]);
                i++;
            }
            // The mesh is updated once per step with everything revealed so far.
            _contentTextMesh.text = sb.ToString();
        }

    }
}
