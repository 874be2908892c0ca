/*
 * Explosion variant whose Init only recolours the particle systems by the originator's element,
 * leaving their scale, size and spike effects as authored, then emits the wave and queues the
 * inherited damage coroutine.
 */
using UnityEngine;

public class ExplosionEntity_Splinter : ExplosionEntity
{
    public override void Init(UnitEntity originator, float radius, LayerMask layer)
    {
        _originator = originator;
        _radius = radius;
        _layer = layer;

        if (ParticleSys != null)
        {
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit(VisualIntensity);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }
}
