/*
 * Sets up an explosion that takes its colours from the originator's element and emits a wave burst
 * right away, then runs the inherited activation coroutine on the fixed-update controller.
 */
using UnityEngine;

public class StompEntity : ExplosionEntity {
    public override void Init(UnitEntity originator, float radius, LayerMask layer) {
        _originator = originator;
        _radius = radius;
        _layer = layer;

        if (_glowPS != null) {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            if (ParticleSys == null) {
                // Falls back to the glow system when no main particle system is assigned.
                ParticleSys = _glowPS;
            }
        }

        if (_wavePS != null) {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit(VisualIntensity);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }
}
