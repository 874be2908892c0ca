/*
 * Plays a one-shot strike effect, applies an already prepared damage object after a short delay,
 * then returns itself to the object pool. Init stores the attacker and the damage, tints the
 * sprite by element, and schedules ActivateCoroutine on the fixed-update controller. OnEnable
 * resets the strike object so that a pooled instance starts hidden and at unit scale.
 */
using UnityEngine;
using System.Collections;

public class StrikeEntity : SolvaraMonoBehaviour {
    public tk2dSlicedSprite StrikeBtmSprite;
    public GameObject StrikeGO;
    protected UnitEntity _originator;
    protected DamageObject _dmgObj;

    private void OnEnable() {
        StrikeGO.SetActive(false);
        StrikeGO.transform.localScale = Vector3.one;
    }

    public void Init(UnitEntity originator, DamageObject dmgObj) {
        _originator = originator;
        _dmgObj = dmgObj;
        StrikeBtmSprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(originator.AssignedUnitData.Elem);
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private IEnumerator ActivateCoroutine() {
        StrikeGO.transform.localPosition = new Vector3(-225f, 0f, 0f);
        StrikeGO.SetActive(true);
        Go.to(StrikeGO.transform, .25f, new TweenConfig().scale(new Vector3(4f, 1f, 1f)));

        float t = 0f;
        // Counts fixed steps until 0.2 s have passed, so the hit lands just before the 0.25 s
        // scale tween ends.
        while (t < .2f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<UIToastController>.Instance.CreateHitEffect(_dmgObj, 125f);
        _originator.DealDamageToTargetInDmgObj(_dmgObj);
        t = 0f;
        while (t <= .7f) {
            yield return null;
            t += Time.fixedDeltaTime;
        }
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
