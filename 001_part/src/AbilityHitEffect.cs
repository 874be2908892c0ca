/*
 * Spawns a pooled hit flash at a jittered position, plays the hit sound, then over half a second
 * grows the sprite from zero while fading it out, and returns it to the pool. Two static counters,
 * shared by all instances, give each hit in one turn its own depth.
 */
using UnityEngine;
using System.Collections;

public class AbilityHitEffect : PooledAnimationEffect {
    /// <summary>
    /// This is the turn that _numCountOnFrame is counting for. When the game's turn number changes,
    /// the count restarts at zero.
    /// </summary>
    private static int _turnLastCount = 0;
    private static int _numCountOnFrame = 0;
    private readonly float SCALE_UP_DURATION = 0.5f;
    private readonly float FADE_OFF_DURATION = 0.5f;

    public tk2dSprite Sprite;
    public AudioClip GetHitSfx;

    /// <summary>
    /// Always throws, so callers must use the overload that takes a position and an element.
    /// </summary>
    public override void Activate() {
        throw new System.Exception("User overloaded function instead!");
    }

    public void Activate(Vector3 position, ElementEnum element, float maxRadius = -1) {
        if (_turnLastCount != SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) {
            _turnLastCount = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
            _numCountOnFrame = 0;
        }

        if (maxRadius < 0)
            maxRadius = Sprite.CurrentSprite.boundsData[1].x;

        // The target scale is the radius over half the sprite's bounds width, times a random 0.8
        // to 1. With the default radius, this gives 1.6 to 2.0.
        float scaleTo = (maxRadius / (Sprite.CurrentSprite.boundsData[1].x/2.0f) * Random.Range(0.8f, 1f));
        position.x += Random.Range(-maxRadius/4.0f, maxRadius/4.0f);
        position.y += Random.Range(-maxRadius/4.0f, maxRadius/4.0f);
        // The 0.001 step per hit keeps hits from the same turn at distinct depths; for example,
        // the third hit of a turn sits at z = -23.002.
        position.z = -23 - (0.001f * _numCountOnFrame);
        _numCountOnFrame++;

        transform.position = position;

        tk2dUIAudioManager.Instance.Play(GetHitSfx);
        StartCoroutine(ActivateCoroutine(scaleTo));
    }

    IEnumerator ActivateCoroutine(float scaleTo) {
        Vector3 scale = new Vector3(0f, 0f, 1f);
        float t = 0f;
        Color color = Sprite.color;

        // Both durations are 0.5, so the fade and the growth finish together, after which the
        // object is recycled.
        while(t <= FADE_OFF_DURATION) {
            t += Time.deltaTime;
            color.a = Mathf.Lerp(1f, 0f, t/FADE_OFF_DURATION);
            Sprite.color = color;

            scale.x = scale.y = Quintic.EaseOut(t, 0f, scaleTo, SCALE_UP_DURATION);
            Sprite.scale = scale;

            yield return null;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
