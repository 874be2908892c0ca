/*
 * Turns a press, drag and release on the game field into a launch of the current active unit, and
 * mirrors drags that come from the network or the AI. Init caches the arrow parts and subscribes
 * to the field's down and release events. A press starts a per-frame coroutine that stretches and
 * turns the arrow and drives particles, sound and a shake of the unit; in Coop or Duel it also
 * sends the angle. Release calls AttackMovePlayerUnit, which turns the pull vector into a
 * direction and a power from 0 to 1. The shared _isDragging flag ends each loop, and
 * _dragMagnitudeBuf carries the current pull length between them.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CoreGameInputController : SolvaraMonoSingleton<CoreGameInputController> {
    /// <summary>
    /// Pull lengths are in world units from ScreenToWorldPoint. A release below the minimum is
    /// ignored by default, and power saturates at the maximum.
    /// </summary>
    public readonly static float MIN_LENGTH_OF_PULL = 100f;
    public readonly static float MAX_LENGTH_OF_PULL = 350f;

    public ReleaseShotEffect ReleaseShotEffect;

    public ParticleSystem DragPS;

    public tk2dSprite DragArrow;

    public AudioSource DragAudioSrc;

    /// <summary>
    /// Static, with -1 meaning not yet looked up, so the sprite ids are fetched once and shared by
    /// every instance.
    /// </summary>
    private static int _dragArrowNormalSpriteId = -1;
    private static int _dragArrowPierceSpriteId = -1;
    Transform _dragArrowTransform;
    GameObject _dragArrowGO;
    Transform _dragPSTransform;
    float _arrowHeight;
    bool _isDragging = false;
    /// <summary>
    /// Current pull length. The local and network drags write it, a launch resets it, and the
    /// vibration coroutine reads it each frame.
    /// </summary>
    float _dragMagnitudeBuf;
    Vector2 _downPosition;
    Job _handleDraggingArrowJob;

    float _networkTargetRotation = 0f;
    Job _handleNetworkDragginArrowJob;
    Job _handleActiveUnitVibrationJob;

    bool _enableUserInput = true;
    public bool EnableUserInput {
        get {
            return _enableUserInput;
        }
        set {
            _enableUserInput = value;
        }
    }

    protected override void Awake() {
        base.Awake();

        // The arrow stays hidden until a drag passes the minimum pull.
        DragArrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Must run before any drag: the coroutines use the cached transforms and _arrowHeight, which
    /// are set only here.
    /// </summary>
    public void Init() {
        if (_dragArrowNormalSpriteId < 0) {
            _dragArrowNormalSpriteId = DragArrow.GetSpriteIdByName("dragArrow");
            _dragArrowPierceSpriteId = DragArrow.GetSpriteIdByName("dragArrowPierce");
        }

        _dragArrowTransform = DragArrow.transform;
        _dragArrowGO = DragArrow.gameObject;
        _dragPSTransform = DragPS.transform;
        _arrowHeight = DragArrow.CurrentSprite.GetBounds().size.y;

        SolvaraMonoSingleton<GameField>.Instance.GameFieldUIItem.OnDown += HandlePlayFieldOnDown;
        SolvaraMonoSingleton<GameField>.Instance.GameFieldUIItem.OnRelease += HandlePlayFieldOnRelease;
    }

    /// <summary>
    /// Repeated calls only update the magnitude and rotation that the running coroutine reads; a
    /// new coroutine starts only when none exists or the last one has completed.
    /// </summary>
    public void OnNetworkReceiveArrowDrag(float magnitude, float rotation) {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) {
            return;
        }
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) {
            return;
        }

        _isDragging = true;
        _dragMagnitudeBuf = magnitude;
        _networkTargetRotation = rotation;
        if (_handleNetworkDragginArrowJob == null || _handleNetworkDragginArrowJob.Completed) {
            _handleNetworkDragginArrowJob = Job.Make(HandleNetworkOthersDraggingArrowCoroutine());
        }
    }

    /// <summary>
    /// worldPos is used as the pull vector itself, not as a point, because checkInput is false. A
    /// new coroutine starts only when _handleDraggingArrowJob is null, and that coroutine clears
    /// the field when it ends.
    /// </summary>
    public void AIDragArrow(Vector2 worldPos) {
        _isDragging = true;
        _downPosition = worldPos;
        if (_handleDraggingArrowJob == null) {
            _handleDraggingArrowJob = Job.Make(HandleDraggingArrowCoroutine(false));
        }
    }

    #region Input Controls

    /// <summary>
    /// A press counts only if input is enabled, this client owns the active unit, the unit exists
    /// and it has not moved yet.
    /// </summary>
    void HandlePlayFieldOnDown() {
        if (!_enableUserInput) {
            return;
        }

        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) {
            return;
        }
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) {
            return;
        }
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) {
            return;
        }

        _isDragging = true;
        _downPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);

        // Killing the old job first keeps a single local drag coroutine running.
        if (_handleDraggingArrowJob != null) {
            _handleDraggingArrowJob.Kill();
        }
        _handleDraggingArrowJob = Job.Make(HandleDraggingArrowCoroutine());
    }

    void HandlePlayFieldOnRelease() {
        if (!_enableUserInput) {
            return;
        }

        // A release without a matching press does nothing.
        if (!_isDragging) {
            return;
        }

        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) {
            return;
        }
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null) {
            return;
        }
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) {
            return;
        }

        // Cleared before the launch, so the drag coroutine exits on its next frame.
        _isDragging = false;

        WanJiaQiu playerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        if (playerUnit != null) {
            AttackMovePlayerUnit(playerUnit);
        }
    }
    
    #endregion

    /// <summary>
    /// With checkInput false, _downPosition is taken as the pull vector instead of reading the
    /// pointer.
    /// </summary>
    IEnumerator HandleDraggingArrowCoroutine(bool checkInput = true) {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit) {
            // The pierce arrow is shown while FlyingStack is above 0.
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.StatusControl.Parameters.FlyingStack > 0) {
                DragArrow.SetSprite(_dragArrowPierceSpriteId);
            } else {
                DragArrow.SetSprite(_dragArrowNormalSpriteId);
            }
        }

        DragPS.Play();
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn) {
            DragAudioSrc.Play();
        }

        while (_isDragging && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit) {

            Vector2 diff = Vector2.zero;
            if (checkInput) {
                // diff points from the pointer to the press point, opposite to the drag. For
                // example, pressing at (0,0) and dragging to (0,-200) gives (0,200), a length of
                // 200.
                diff = _downPosition - (Vector2)tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
            } else {
                diff = _downPosition;
            }
            _dragMagnitudeBuf = diff.magnitude;

            if (_dragMagnitudeBuf > MIN_LENGTH_OF_PULL) {
                _dragArrowGO.SetActive(true);
                // Vibration starts once when the pull crosses the minimum and is killed when the
                // pull drops back below it.
                if (_handleActiveUnitVibrationJob == null || !_handleActiveUnitVibrationJob.Running) {
                    _handleActiveUnitVibrationJob = Job.Make(HandleActiveUnitVibrationCoroutine(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit));
                }
            } else {
                _dragArrowGO.SetActive(false);
                if (_handleActiveUnitVibrationJob != null) {
                    _handleActiveUnitVibrationJob.Kill();
                }
            }

            // Lerp clamps its factor to 0..1. If the sprite is 50 units tall, a 175 pull gives
            // Lerp(0, 7, 0.5) * 2 = 7.
            float yScale = Mathf.Lerp(0f, MAX_LENGTH_OF_PULL / _arrowHeight, _dragMagnitudeBuf / MAX_LENGTH_OF_PULL) * 2f;

            Vector2 dragArrowScale = DragArrow.scale;
            dragArrowScale.y = yScale;
            DragArrow.scale = dragArrowScale;

            _dragArrowTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward * 1.1f; ;
            _dragPSTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward;

            // The rate is 0 up to the minimum pull. For example, a 275 pull gives (275 - 100) /
            // 350 = 0.5, or 75.
            DragPS.emissionRate = Mathf.Lerp(0f, 150f, (_dragMagnitudeBuf - MIN_LENGTH_OF_PULL) / MAX_LENGTH_OF_PULL);

            // A z rotation of angle − 90 turns the sprite's local +Y onto diff. For diff (0,200)
            // the angle is 90, so z is 0.
            float rotation = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            _dragArrowTransform.rotation = Quaternion.Euler(0f, 0f, rotation - 90f);

            // Rises with pull up to 350. For example, a 175 pull gives pitch 2.5 and volume 0.175.
            DragAudioSrc.pitch = Mathf.Lerp(2f, 3f, _dragMagnitudeBuf / MAX_LENGTH_OF_PULL);
            DragAudioSrc.volume = Mathf.Lerp(0f, 0.35f, _dragMagnitudeBuf / MAX_LENGTH_OF_PULL);

            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel) {
                if (_dragMagnitudeBuf > MIN_LENGTH_OF_PULL) {
                    // Sent every frame while the pull is above the minimum, so the other client
                    // can mirror the arrow.
                    SolvaraMonoSingleton<CoreGameNetworkController>.Instance.UpdateAngle(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx, _dragMagnitudeBuf, rotation);
                }
            }
            yield return null;
        }

        // Clearing _handleDraggingArrowJob at the end lets AIDragArrow start a new drag.
        DragAudioSrc.Stop();
        DragPS.Stop();
        _dragArrowGO.SetActive(false);

        if (_handleActiveUnitVibrationJob != null) {
            _handleActiveUnitVibrationJob.Kill();
        }
        _handleActiveUnitVibrationJob = null;
        _handleDraggingArrowJob = null;
    }

    /// <summary>
    /// Mirrors a remote drag from the values stored by OnNetworkReceiveArrowDrag. It plays no sound
    /// and sends nothing.
    /// </summary>
    IEnumerator HandleNetworkOthersDraggingArrowCoroutine() {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit) {
            _dragArrowTransform.rotation = Quaternion.Euler(0f, 0f, _networkTargetRotation - 90f);
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.StatusControl.Parameters.IsFlying) {
                DragArrow.SetSprite(_dragArrowPierceSpriteId);
            } else {
                DragArrow.SetSprite(_dragArrowNormalSpriteId);
            }
        }

        DragPS.Play();

        while (_isDragging && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit) {
            if (_dragMagnitudeBuf > MIN_LENGTH_OF_PULL) {
                _dragArrowGO.SetActive(true);
                if (_handleActiveUnitVibrationJob == null || !_handleActiveUnitVibrationJob.Running) {
                    _handleActiveUnitVibrationJob = Job.Make(HandleActiveUnitVibrationCoroutine(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit));
                }
            } else {
                _dragArrowGO.SetActive(false);
                if (_handleActiveUnitVibrationJob != null) {
                    _handleActiveUnitVibrationJob.Kill();
                }
            }

            float yScale = Mathf.Lerp(0f, MAX_LENGTH_OF_PULL / _arrowHeight, _dragMagnitudeBuf / MAX_LENGTH_OF_PULL) * 2f;

            Vector2 dragArrowScale = DragArrow.scale;
            // Eases toward the target with factor deltaTime * 3 (about 5% per frame at 60 fps), so
            // the remote arrow trails the received values smoothly.
            dragArrowScale.y = Mathf.Lerp(dragArrowScale.y, yScale, Time.deltaTime * 3f);
            DragArrow.scale = dragArrowScale;

            _dragArrowTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward * 1.1f; ;
            _dragArrowTransform.rotation = Quaternion.Lerp(_dragArrowTransform.rotation, Quaternion.Euler(0f, 0f, _networkTargetRotation - 90f), Time.deltaTime * 3f);
            _dragPSTransform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position + Vector3.forward;

            DragPS.emissionRate = Mathf.Lerp(0f, 150f, (_dragMagnitudeBuf - MIN_LENGTH_OF_PULL) / MAX_LENGTH_OF_PULL);

            yield return null;
        }

        DragPS.Stop();
        _dragArrowGO.SetActive(false);
        if (_handleActiveUnitVibrationJob != null) {
            _handleActiveUnitVibrationJob.Kill();
        }
        _handleActiveUnitVibrationJob = null;
    }

    void AttackMovePlayerUnit(WanJiaQiu playerUnit) {
        // The pointer is read at release time, so the pull is measured to where the finger or
        // mouse lifted.
        Vector2 dragAngleAndPwr = _downPosition - (Vector2)tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
        AttackMovePlayerUnit(playerUnit, dragAngleAndPwr);
    }

    /// <summary>
    /// Clears _isDragging even when the pull is too short, so a short release ends the drag without
    /// launching. Passing returnIfLessThanMinPull as false launches any length.
    /// </summary>
    public void AttackMovePlayerUnit(WanJiaQiu playerUnit, Vector2 dragAngleAndPwr, bool returnIfLessThanMinPull = true, bool sendThroughNetwork = true) {
        if (playerUnit.HasMadeMoveYet) {
            return;
        }

        _isDragging = false;

        float dragPwr = dragAngleAndPwr.magnitude;
        if (returnIfLessThanMinPull && dragPwr < MIN_LENGTH_OF_PULL) {
            return;
        }

        Vector2 dragDirection = dragAngleAndPwr / dragPwr;
        // For example, a 225 pull gives (225 - 100) / 250 = 0.5; 100 or less gives 0, and 350 or
        // more gives 1.
        float normalizedDragPwr = Mathf.Clamp01((dragPwr - MIN_LENGTH_OF_PULL) / (MAX_LENGTH_OF_PULL - MIN_LENGTH_OF_PULL));

        playerUnit.AttackMove(dragDirection, normalizedDragPwr, false);

        // The raw pull vector, not the normalized power, is sent; only in Coop or Duel and only by
        // the owner of the active unit.
        if (sendThroughNetwork) {
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel) {
                if (SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) {
                    SolvaraMonoSingleton<CoreGameNetworkController>.Instance.ReleaseShot(dragAngleAndPwr);
                }
            }
        }

        // Resetting the buffer drops the vibration amplitude to 0.
        _dragMagnitudeBuf = 0f;

        // Effect and shake only for a real pull; the shake runs from 7 to 20, so power 0.5 gives
        // 13.5.
        if (dragPwr >= MIN_LENGTH_OF_PULL) {
            ReleaseShotEffect.Activate(playerUnit);
            SolvaraMonoSingleton<GameField>.Instance.ShakeField(Mathf.Lerp(7f, 20f, normalizedDragPwr));
        }
    }

    public void ForceTurnOver() {
        // A zero vector with the minimum check off gives power 0, and 0 is below the minimum, so
        // the effect and shake are skipped.
        AttackMovePlayerUnit(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, Vector3.zero, false);
    }

    /// <summary>
    /// Only clears the flag; the running loops see it next frame and clean up, and no launch
    /// happens.
    /// </summary>
    public void CancelDrag() {
        _isDragging = false;
    }

    /// <summary>
    /// Sways the sprite's x as sin(t * 50) * pull / 30, with the pull clamped to 350, for up to
    /// about 11.7. For example, a pull of 150 gives ±5. When dragging stops, x returns to 0 and y
    /// and z keep their starting values.
    /// </summary>
    IEnumerator HandleActiveUnitVibrationCoroutine(WanJiaQiu unit) {
        Transform t = unit.SpriteParentTransform;
        float timeOffset = 0f;
        Vector3 buf = t.localPosition;
        while (_isDragging) {
            float mag = Mathf.Clamp(_dragMagnitudeBuf, 0f, MAX_LENGTH_OF_PULL);
            buf.x = (Mathf.Sin(timeOffset * 50f)) * (mag / 30f);
            t.localPosition = buf;
            timeOffset += Time.deltaTime;
            yield return null;
        }
        buf.x = 0f;
        t.localPosition = buf;
    }
}
