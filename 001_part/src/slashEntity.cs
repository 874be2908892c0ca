/*
 * Performs a straight slash. A box trigger sized to the slash length collects overlapping
 * colliders while a sprite sweeps across, and after 0.2 s each collected unit is processed once.
 * Init sets the colour and sizes the collider and sprites from HalfLength and Width, then
 * schedules ActivateCoroutine, so HalfLength, Width and PercentOfUnitAtk must be set before Init.
 * Colliders are only ever added to the list, never removed, so any collider that entered during
 * the sweep is included.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlashEntity : FriendshipSkillEntity {
    public BoxCollider BoxCollider;
    public tk2dSlicedSprite SlashBtmSprite, SlashTopSprite;
    public GameObject SlashGO;
    [System.NonSerialized]
    public float PercentOfUnitAtk;
    [System.NonSerialized]
    public float HalfLength = 350f;
    [System.NonSerialized]
    public float Width = 35f;
    [System.NonSerialized]
    public bool ActivateOthersFS;

    private List<Collider> _intersectedColliders = new List<Collider>(10);

    private void OnEnable() {
        SlashGO.SetActive(false);
        SlashGO.transform.localScale = Vector3.one;
        _intersectedColliders.Clear();
    }

    public void Init(UnitEntity originator) {
        _originator = originator;
        SlashBtmSprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(originator.AssignedUnitData.Elem);
        Vector3 curSize = BoxCollider.size;
        // The box spans the full slash: a HalfLength of 350 gives a collider 700 wide and 35 high.
        curSize.x = HalfLength * 2;
        curSize.y = Width;
        BoxCollider.size = curSize;

        Vector2 sliceDims = SlashBtmSprite.dimensions;
        sliceDims.y = Width;
        SlashBtmSprite.dimensions = sliceDims;
        sliceDims = SlashTopSprite.dimensions;
        sliceDims.y = Width;
        SlashTopSprite.dimensions = sliceDims;

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    public override void OnObjPoolRecycle () {
        _intersectedColliders.Clear();
        base.OnObjPoolRecycle ();
    }

    void OnTriggerEnter(Collider other) {
        _intersectedColliders.Add(other);
    }

    private IEnumerator ActivateCoroutine() {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SlashGO, .2f, 0f, 1f);
        var pos = SlashGO.transform.localPosition;
        // Starts near the right end (350-115 = 235 with the default length), then tweens to
        // -HalfLength while stretching x by HalfLength/57.5, which is about 6.1 for 350.
        pos.x = HalfLength - 115;
        pos.y = 0f;
        SlashGO.transform.localPosition = pos;
        SlashGO.SetActive(true);
        Go.to(SlashGO.transform, .2f, new TweenConfig().localPosition(new Vector3(-HalfLength, 0f, pos.z)).scale( new Vector3(HalfLength/57.5f, 1f, 1f)).setEaseType(EaseType.QuadIn));

        float t = 0f;
        while (t < .2f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        for (int i = 0; i < _intersectedColliders.Count; i++) {
            // Skips entries whose collider has been destroyed since it entered.
            if (_intersectedColliders[i] == null) continue;
            UnitEntity unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(_intersectedColliders[i]);
            if (unit == null) continue;
            if (unit.TeamIndex != _originator.TeamIndex) {
                DamageObject dmgObj = _originator.CreateDamageObj(unit, unit.transform.position, PercentOfUnitAtk, DamageType.FS);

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

        // Fades out over 0.3 s after a 0.4 s delay, which fits inside the 0.7 s wait before
        // recycling.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SlashGO, 0.3f, 1f, 0f, null, 0.4f, true, EaseType.QuadOut);

        t = 0f;
        while (t < .7f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        ObjectPoolManager.RecycleToPool(gameObject);
        _intersectedColliders.Clear();
    }
}
