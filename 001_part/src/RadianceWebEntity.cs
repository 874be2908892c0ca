/*
 * Forwards every trigger contact whose collider carries a UnitEntity to OnCollideWithUnit, with no
 * team filtering. On disable it destroys the first child TrailRenderer component and re-activates
 * the particle object.
 */
using UnityEngine;

public class RadianceWebEntity : FriendshipSkillEntity
{
    public System.Action<UnitEntity> OnCollideWithUnit;
    public TrailRenderer[] TrailPrefabs;

    private void OnTriggerEnter(Collider other)
    {
        UnitEntity unitEntity = other.GetComponent<UnitEntity>();

        if (unitEntity != null && OnCollideWithUnit != null)
        {
            OnCollideWithUnit(unitEntity);
        }
    }

    private void OnDisable()
    {
        Destroy(GetComponentInChildren<TrailRenderer>());
        ParticleSys.gameObject.SetActive(true);
    }
}
