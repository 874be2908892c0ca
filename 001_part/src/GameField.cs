using UnityEngine;

public class GameField : SolvaraMonoSingleton<GameField> {
    public static readonly float BackgroundZLayer = 10f;

    /// <summary>
    /// A new background spawns this far above the field, and the outgoing one slides the same
    /// distance below it.
    /// </summary>
    public static readonly float NewBgSpawnOffset = 1850.0f;
    public static readonly float BgTweenDuration = 2.5f;

    public tk2dUIItem GameFieldUIItem;

    public WallEntity LeftWall;
    public WallEntity RightWall;
    public WallEntity BtmWall;
    public WallEntity TopWall;

    private WallEntity[] _wallEntities;

    /// <summary>
    /// The array is built on first access from the four wall fields, in the order left, right,
    /// bottom, top. Later reassignments of those fields are not reflected in it.
    /// </summary>
    public WallEntity[] WallEntities {
        get {
            if (_wallEntities == null) {
                _wallEntities = new WallEntity[] {LeftWall, RightWall, BtmWall, TopWall};
            }

            return _wallEntities;
        }
    }

    /// <summary>
    /// A wall matches if the collider is either its trigger or its non-trigger collider. The method
    /// returns null when no wall matches.
    /// </summary>
    public WallEntity GetColliderWallEntity(Collider collider) {
        if (WallEntities != null) {
            for (int i = 0; i < WallEntities.Length; i++)
                if (collider == WallEntities[i].TriggerCollider || collider == WallEntities[i].NonTriggerCollider) {
                    return WallEntities[i];
                }
        }

        return null;
    }

    private Transform _curBgTransform;

    /// <summary>
    /// Zero means the camera position has not been recorded yet.
    /// </summary>
    private Vector3 _initCam = Vector3.zero;

    private Tween _shakeTween;

    public void Initialise() {
        // In Arena and Duel modes the field moves down 40 local units. Each call shifts it again,
        // so two calls move it 80.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel) {
            var pos = transform.localPosition;
            pos.y -= 40;

            transform.localPosition = pos;
        }
    }

    public void SetBackground(string backgroundName) {
        // The old background is destroyed at once, with no transition.
        if (_curBgTransform != null) {
            Destroy(_curBgTransform.gameObject);
        }
        var environment = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetEnvironmentByName(backgroundName);

        var go = Instantiate(environment);
        _curBgTransform = go;
        _curBgTransform.parent = transform;
        _curBgTransform.localPosition = new Vector3(0, 0, BackgroundZLayer);
    }

    public void TweenToNewBackground(string backgroundName) {
        var environment = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetEnvironmentByName(backgroundName);

        var newGo = Instantiate(environment);
        newGo.parent = transform;
        // The new background starts at y 1850 and z 11. Over 2.5 seconds it eases to y 0, z 10.
        newGo.localPosition = new Vector3(0, NewBgSpawnOffset, BackgroundZLayer + 1);

        Go.to(newGo,
            BgTweenDuration,
            new TweenConfig().localPosition(new Vector3(0, 0, BackgroundZLayer))
                .setEaseType(EaseType.QuadInOut));

        if (_curBgTransform != null) {
            // This local copy keeps the completion handler pointed at the old background, because
            // _curBgTransform is reassigned below before the tween ends.
            var oldBgTransform = _curBgTransform;
            Tween oldTween = Go.to(oldBgTransform,
                BgTweenDuration,
                new TweenConfig().localPosition(new Vector3(0,
                        -NewBgSpawnOffset,
                        BackgroundZLayer - 1))
                    .setEaseType(EaseType.QuadInOut));
            oldTween.setOnCompleteHandler(delegate { Destroy(oldBgTransform.gameObject); });
        }

        _curBgTransform = newGo;
    }

    public void ShakeField(float amt = 25) {
        if (_initCam == Vector3.zero) {
            _initCam = tk2dCamera.Instance.transform.localPosition;
        }

        TweenConfig tconfig =
            new TweenConfig().shake(new Vector3(amt, amt, 0), ShakeType.Position, 1);

        // A running shake is completed first, so two shakes never drive the camera transform at
        // once.
        if (_shakeTween != null && _shakeTween.state == TweenState.Running) {
            _shakeTween.complete();
        }

        // The camera shakes for half a second, by amt on x and y.
        _shakeTween = Go.to(tk2dCamera.Instance.transform, 0.5f, tconfig);
    }

    public void CancelShake() {
        if (_shakeTween != null) {
            _shakeTween.complete();
        }
    }
}
