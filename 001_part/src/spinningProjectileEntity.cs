/*
 * Runs a projectile whose top sprite spins without stopping and fades out, recycling itself when
 * the fade finishes. Duration must be set before Init, because it fixes the fade delay at Duration
 * minus 0.5 s.
 */
using UnityEngine;

public class SpinningProjectileEntity : ProjectileEntity {
    [System.NonSerialized]
    public float Duration;

    private Tween rotationTween;

    public override void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing, float splashRadius, bool persist, float radius, DamageType dmgType = DamageType.FS) {
        // Resets the rotation so that a pooled instance starts its spin from zero.
        SpriteTop.transform.localRotation = Quaternion.identity;
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, radius, dmgType);

        rotationTween = Go.to(SpriteTop.transform, 0.4f, new TweenConfig().localRotation(new Vector3(0f, 0f, 360f)).setIterations(-1));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SpriteTop.gameObject, .5f, 1f, 0f, delegate(AbstractTween c) {
            ObjectPoolManager.RecycleToPool(this.gameObject);
            // Stops the endlessly repeating rotation tween once the object has been recycled.
            rotationTween.destroy();
        }, Duration - .5f, true, EaseType.QuadIn);
    }
}
