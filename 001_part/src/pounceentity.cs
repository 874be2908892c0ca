/*
 * Sizes the inherited explosion particles from the radius and emits the element-tinted wave right
 * away in Init. It then schedules the inherited ActivateCoroutine on the fixed-update controller.
 */
using UnityEngine;

public class PounceEntity : ExplosionEntity
{
    public override void Init(UnitEntity originator, float radius, LayerMask layer)
    {
        _originator = originator;
        _radius = radius;
        _layer = layer;

        // Uses the same scale rule as the lob explosion: a radius of 300 gives (300 - 280) × 2 =
        // 40, and any radius up to 281 gives 2.
        float visualScale = Mathf.Clamp(radius - 280f, 1f, 1000f) * 2f;

        if (ParticleSys != null)
        {
            ParticleSys.transform.localScale = new Vector3(visualScale, visualScale, 1f);
            ParticleSys.startSize = radius * 2f;
        }
        if (_glowPS != null)
        {
            _glowPS.startSize = (float)radius / 1.6f;
            if (ParticleSys == null)
            {
                ParticleSys = _glowPS;
            }
        }
        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit(VisualIntensity);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }
}
