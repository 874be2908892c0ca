/*
 * Plays a healing effect on a target: Init stores the unit and starts both particle systems,
 * tinting the sky-ray system first when a colour is given.
 */
using System;
using UnityEngine;

public class HealingWaveEntity : SolvaraMonoBehaviour
{
    public static float AnimationDuration = 0.7f;
    public ParticleSystem SkyRayParticleSys;
    public ParticleSystem SparklyParticleSys;
    [NonSerialized]
    protected UnitEntity _target;

    public void Init(UnitEntity target, Color? auraColour = null)
    {
        _target = target;

        if (auraColour != null)
        {
            SkyRayParticleSys.startColor = (Color)auraColour;
        }
        SkyRayParticleSys.Play();
        SparklyParticleSys.Play();
    }
}
