/*
 * Grows a tendril trigger from its origin along a facing direction and damages units of other
 * teams on contact. Init rotates the body, sets the particle speed from the length, starts the
 * collider at zero height and schedules ActivateCoroutine. That coroutine lengthens the collider
 * over the particle lifetime, then recycles the object after a further 0.7 s.
 */
using UnityEngine;
using System.Collections;

public class TendrilEntity : FriendshipSkillEntity {
    public BoxCollider BoxCollider;

    [System.NonSerialized]
    public int Damage;
    [System.NonSerialized]
    public bool ActivateOthersFS;

    private float _length;

    public void Init(UnitEntity originator, Vector2 facing, float length) {
        _originator = originator;
        _length = length;
        // Converts facing to degrees (57.29578 per radian) and subtracts 90 so that the local y
        // axis points along facing; a facing of (1,0) gives -90.
        GetComponent<Rigidbody>().rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(facing.y, facing.x) * 57.29578F - 90f);
        ParticleSys.startSpeed = length;
        ParticleSys.startColor = SolvaraColor.GetElementColor1(_originator.AssignedUnitData.Elem);
        BoxCollider.size = new Vector3(85f, 0f, 1f);
        BoxCollider.center = new Vector3(0f, 0f, 1f);
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    /// <summary>
    /// Damage is applied on entry only, so a unit is processed once per contact.
    /// </summary>
    void OnTriggerEnter(Collider other) {
         var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
         if (unit == null) return;

        if (unit.TeamIndex != _originator.TeamIndex) {
            DamageObject dmgObj = _originator.CreateDamageObj(unit, 
                other.ClosestPointOnBounds(transform.position), 
                Damage, DamageType.FS);

            if (BeforeFSDamageTarget != null) {
                BeforeFSDamageTarget(this, dmgObj, true);
            }

            _originator.DealDamageToTargetInDmgObj(dmgObj);

            if (AfterFSDamageTarget != null) {
                AfterFSDamageTarget(this, dmgObj, true);
            }

            CreateHitEffect(dmgObj);
        } else if (ActivateOthersFS) {
            var wanjiaqiu = unit as WanJiaQiu;
            if (wanjiaqiu != null) {
                wanjiaqiu.ActivateFriendSkill(_originator);
            }
        } 
    }

    IEnumerator ActivateCoroutine() {
        Vector3 size = BoxCollider.size;
        Vector3 center = BoxCollider.center;
        float t = 0f;
        float curLength = 1f;
        while (t < ParticleSys.startLifetime) {
            yield return null;
            // Eases the length toward _length + 40, covering 2.5*dt of the remaining gap each
            // step. Setting the center to half the length keeps the base of the box at the origin
            // while it grows.
            curLength = Mathf.Lerp(curLength, _length + 40f, 2.5f*Time.fixedDeltaTime);
            size.y = curLength;
            center.y = curLength/2;
            BoxCollider.size = size;
            BoxCollider.center = center;
            t += Time.fixedDeltaTime;
        }

        t = 0f;
        while (t < .7f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
