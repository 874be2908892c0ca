/*
 * Shows an element-tinted strike sliding in from TweenAmount to its anchor. It deals the stored
 * damage near the end of the slide, then fades out and returns to the pool, all inside a coroutine
 * run by the fixed-update controller.
 */
using UnityEngine;

public class JabEntity : FriendshipSkillEntity
{
    private static readonly float _tweenSpd = 450f;
    public tk2dSprite[] StrikeBtmSprite;
    public GameObject StrikeGO;

    [System.NonSerialized]
    public float TweenAmount;

    protected DamageObject _dmgObj;

    /// <summary>
    /// Resets the strike every time the pooled object is enabled, so it starts hidden and at normal
    /// scale.
    /// </summary>
    private void OnEnable()
    {
        StrikeGO.SetActive(false);
        StrikeGO.transform.localScale = Vector3.one;
    }

    public void Init(UnitEntity originator, DamageObject dmgObj)
    {
        _originator = originator;
        _dmgObj = dmgObj;

        for (int i = 0; i < StrikeBtmSprite.Length; i++)
        {
            StrikeBtmSprite[i].color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(originator.AssignedUnitData.Elem);
        }

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private System.Collections.IEnumerator ActivateCoroutine()
    {
        StrikeGO.transform.localPosition = new Vector3(TweenAmount, 0f, StrikeGO.transform.localPosition.z);
        StrikeGO.SetActive(true);

        // The relative move of -TweenAmount ends at local x 0. The duration is TweenAmount / 450,
        // so 225 units takes 0.5 s, with the fade-in covering the first 10%.
        Go.to(StrikeGO.transform, TweenAmount / _tweenSpd, new TweenConfig().localPosition(new Vector3(-TweenAmount, 0f, 0f), true).setEaseType(EaseType.QuadOut));

        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(StrikeGO, (TweenAmount / _tweenSpd) * 0.1f, 0f, 1f);

        float timeElapsed = 0f;
        // Damage lands at 90% of the slide, which is 0.45 s in that example, counted in fixed
        // steps.
        while (timeElapsed < (TweenAmount / _tweenSpd) * 0.9f)
        {
            yield return null;
            timeElapsed += Time.fixedDeltaTime;
        }

        if (_dmgObj != null)
        {
            SolvaraMonoSingleton<UIToastController>.Instance.CreateHitEffect(_dmgObj, 50f);
            _originator.DealDamageToTargetInDmgObj(_dmgObj);
        }

        SolvaraGoKit.TweenTk2dInstancesAlphaRecursively(StrikeGO, 0.35f, 0f, null, 0f, true, EaseType.Linear);

        timeElapsed = 0f;
        while (timeElapsed <= 0.35f)
        {
            yield return null;
            timeElapsed += Time.fixedDeltaTime;
        };

        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
