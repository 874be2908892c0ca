/*
 * Fires a straight beam of a given radius and length that fades in, damages units found along it,
 * flickers for the hit period and then fades out. Init sizes and colours the beam sprites and the
 * blast sprites at the beam's far end, then queues HandleBeamSpriteAnimationCoroutine. That
 * coroutine runs the fade-in, a single sphere cast, the flicker and the fade-out in that order
 * before recycling the object. Damage itself is delegated to DelayedDamageCoroutine, one instance
 * per unit hit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnergyBlastProjectileEntity : BeamProjectileEntity
{
    public Transform BlastSpriteRootTransform;
    public tk2dSlicedSprite BlastBottom;
    public tk2dSlicedSprite BlastTop;
    public ParticleSystem BlastPS;

    float _length;
    List<Collider> _colliders = new List<Collider>(10);

    public override void Init(UnitEntity originator, float radius, DamageType dmgType, float length)
    {
        _originator = originator;
        _damageType = dmgType;

        // The beam top is 2 × radius wide and length − 200 tall, and the bottom is 1.3 times
        // wider; e.g. radius 50 and length 600 give 100 × 400 and 130 × 400.
        Vector2 dim = BeamTop.dimensions;
        dim.x = radius * 2f;
        dim.y = length - 200f;
        BeamTop.dimensions = dim;
        dim.x *= 1.3f;
        BeamBottom.dimensions = dim;
        BeamBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        // Blast sprites take the same widths but keep their own height, and their root moves to y
        // = length so they sit at the beam's end.
        dim = BlastTop.dimensions;
        dim.x = radius * 2f;
        BlastTop.dimensions = dim;
        dim.x *= 1.3f;
        BlastBottom.dimensions = dim;
        BlastPS.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        BlastBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        BlastSpriteRootTransform.localPosition =
            new Vector3(BlastSpriteRootTransform.localPosition.x, length, BlastSpriteRootTransform.localPosition.z);
        _radius = radius;
        _length = length;

        _colliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleBeamSpriteAnimationCoroutine());
    }

    private IEnumerator HandleBeamSpriteAnimationCoroutine()
    {
        float fadeInTime = 0.3f;
        float additionalDuration = NumberOfHits * DelayBetwHits;
        float fadeOutTime = 0.5f;
        // Widths set by Init are captured as the targets for the fade-in and the starting values
        // for the fade-out.
        float initialBeamTopX = BeamTop.dimensions.x;
        float initialBeamBottomX = BeamBottom.dimensions.x;

        float whileLoopStartTime = Time.fixedTime;
        // The shake spans the whole effect: with 3 hits 0.1 apart it lasts 0.3 + 0.3 + 0.5 = 1.1
        // seconds.
        Go.to(BeamSpriteRootTransform, fadeInTime + additionalDuration + fadeOutTime,
            new TweenConfig().
            shake(new Vector3(5f, 5f), ShakeType.Position, 1));

        ParticleSys.Play();

        // Over 0.3 seconds alpha goes from 0 to 0.9 and both widths grow from 0 to their Init
        // values; the blast sprites copy the beam's values each step.
        while ((Time.fixedTime - whileLoopStartTime) <= fadeInTime)
        {
            Color c = BeamTop.color;
            c.a = Mathf.Lerp(0f, 0.9f, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamTop.color = c;
            BlastTop.color = c;

            Vector2 dim = BeamTop.dimensions;
            dim.x = Mathf.Lerp(0f, initialBeamTopX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamTop.dimensions = dim;
            Vector2 dimTemp = BlastTop.dimensions;
            dimTemp.x = dim.x;
            BlastTop.dimensions = dimTemp;

            c = BeamBottom.color;
            c.a = BeamTop.color.a;
            BeamBottom.color = c;
            BlastBottom.color = c;
            dim = BeamBottom.dimensions;
            dim.x = Mathf.Lerp(0f, initialBeamBottomX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamBottom.dimensions = dim;
            dimTemp = BlastBottom.dimensions;
            dimTemp.x = dim.x;
            BlastBottom.dimensions = dimTemp;

            yield return null;
        }

        // Targets are gathered once, after the fade-in, by sweeping a sphere of the beam radius
        // along transform.up for the beam length, so units arriving later are not hit; each unit
        // found gets its own queued damage coroutine with DelayBetwHits and the hit point.
        RaycastHit[] hits = Physics.SphereCastAll(transform.position, _radius, transform.up, _length, (int)SphereCastLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            UnitEntity enemyUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(hits[i].collider);
            if (enemyUnit == null)
                continue;

            Vector3 point = hits[i].point;
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator
                (DelayedDamageCoroutine(DelayBetwHits, enemyUnit, point));
        }

        whileLoopStartTime = Time.time;
        float initialA = BeamBottom.color.a;

        // For NumberOfHits × DelayBetwHits seconds alpha jitters randomly up to 0.15 below its
        // fade-in value, e.g. between 0.75 and 0.9.
        while ((Time.time - whileLoopStartTime) < additionalDuration)
        {
            Color c = BeamBottom.color;
            c.a = UnityEngine.Random.Range(initialA - 0.15f, initialA);
            BeamBottom.color = c;
            BlastBottom.color = c;
            c = BeamTop.color;
            c.a = BeamBottom.color.a;
            BeamTop.color = c;
            BlastTop.color = c;

            yield return null;
        }
        ParticleSys.Stop();

        whileLoopStartTime = Time.fixedTime;
        float initialAlpha = BeamBottom.color.a;
        // Alpha and both widths are lerped from their starting values toward 0 before the object
        // returns to the pool.
        while ((Time.time - whileLoopStartTime) < fadeOutTime)
        {
            Color c = BeamBottom.color;
            c.a = Mathf.Lerp(initialAlpha, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamBottom.color = c;
            BlastBottom.color = c;
            c = BeamTop.color;
            c.a = BeamBottom.color.a;
            BeamTop.color = c;
            BlastTop.color = c;

            Vector2 dim = BeamBottom.dimensions;
            dim.x = Mathf.Lerp(initialBeamBottomX, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamBottom.dimensions = dim;
            Vector2 dimTemp = BlastBottom.dimensions;
            dimTemp.x = dim.x;
            BlastBottom.dimensions = dimTemp;
            dim = BeamTop.dimensions;
            dim.x = Mathf.Lerp(initialBeamTopX, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamTop.dimensions = dim;
            dimTemp = BlastTop.dimensions;
            dimTemp.x = dim.x;
            BlastTop.dimensions = dimTemp;

            yield return null;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
        yield break;
    }
}
