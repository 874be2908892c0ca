using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Scene-wide singleton for the battle's floating texts and hit flashes. It also keeps the turn's
/// combo count and the player's damage of the last turn, and plays the slow-motion moments.
/// </summary>
public class UIToastController : SolvaraMonoSingleton<UIToastController>
{
    #region Inspector Variables

    [SerializeField] private TextMeshPro _textToastPrefab;
    [SerializeField] private HealToastText _healToastPrefab;
    [SerializeField] private AbilityHitEffect _hitEffectPrefab;
    [SerializeField] private TextMeshPro _comboTextMesh;
    [SerializeField] private AudioClip _getHitSfx;

    #endregion

    private static readonly float TOAST_Z_POS = -25f;
    private static readonly float TOAST_DURATION = 0.8f;

    private int _curTurnDmg;
    private Coroutine _slowMotionCoroutine;

    public AudioClip GetHitSfx { get { return _getHitSfx; } }

    /// <summary>
    /// Damage the local player's team dealt during its last finished turn. Zero means the turn was
    /// skipped or missed.
    /// </summary>
    public int PlayerLastTurnDmg { get; private set; }

    /// <summary>
    /// Hits landed by the active team this turn, shown as the combo counter.
    /// </summary>
    public int HitCount { get; private set; }

    /// <summary>
    /// While false the slow-motion moments leave Time.timeScale alone, so a paused cutscene stays
    /// paused.
    /// </summary>
    public bool EnableTimeScale { get; set; }

    protected override void Awake()
    {
        base.Awake();
        EnableTimeScale = true;
        _comboTextMesh.gameObject.SetActive(false);
    }

    public Color GetElementColor(ElementEnum elem)
    {
        return SolvaraColor.GetElementColor2(elem);
    }

    /// <summary>
    /// Text that rises from pos and disappears; the two colours run from top to bottom.
    /// </summary>
    public void CreateTextToast(Vector3 pos, string text, Color color1, Color color2, float scale = 1f)
    {
        GameObject go = ObjectPoolManager.InstantiateGO(_textToastPrefab.gameObject, new Vector3(pos.x, pos.y, TOAST_Z_POS), Quaternion.identity);
        TextMeshPro textMesh = go.GetComponent<TextMeshPro>();
        textMesh.text = text;
        textMesh.enableVertexGradient = true;
        textMesh.colorGradient = new VertexGradient() { topLeft = color1, topRight = color1, bottomLeft = color2, bottomRight = color2 };
        go.transform.localScale = new Vector3(scale, scale, 1f);
        Go.to(go.transform, TOAST_DURATION, new TweenConfig().position(new Vector3(0f, 60f, 0f), true).setEaseType(EaseType.QuintOut));
        ObjectPoolManager.RecycleToPool(go, TOAST_DURATION);
    }

    /// <summary>
    /// Shows the hit's total in its element's colours, larger when the target is weak to it. Each
    /// hit counts toward the combo, and hits by the local player's team on its own turn toward
    /// PlayerLastTurnDmg.
    /// </summary>
    public void CreateDamageToast(DamageObject damage)
    {
        int total = damage.OriginalDmg + damage.AdditionalDmg;
        bool isWeak = damage.Element != null && damage.Target != null && damage.Target.IsWeakToElement(damage.Element.Value);
        if (isWeak)
            CreateTextToast(damage.WorldPos, total.ToString(), SolvaraColor.Weakness1, SolvaraColor.Weakness2, 1.2f);
        else if (damage.Element != null)
            CreateTextToast(damage.WorldPos, total.ToString(), SolvaraColor.GetElementColor1(damage.Element.Value), SolvaraColor.GetElementColor2(damage.Element.Value), 1f);
        else
            CreateTextToast(damage.WorldPos, total.ToString(), Color.white, Color.white, 1f);

        if (damage.Originator == null || damage.Originator.TeamIndex != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx)
            return;

        HitCount++;
        if (HitCount > 1)
        {
            _comboTextMesh.gameObject.SetActive(true);
            _comboTextMesh.text = HitCount + " HITS";
        }

        if (damage.Originator.TeamIndex == CoreGameManager.Setup.TeamIdx)
            _curTurnDmg += total;
    }

    public void CreateHealTextToast(Vector3 pos, int healAmt, int teamIdx)
    {
        CreateHealTextToast(null, pos, healAmt, teamIdx);
    }

    /// <summary>
    /// The heart and amount follow followTransform when one is given. Heals on the local player's
    /// team read green, heals on the other side red.
    /// </summary>
    public void CreateHealTextToast(Transform followTransform, Vector3 pos, int healAmt, int teamIdx)
    {
        GameObject go = ObjectPoolManager.InstantiateGO(_healToastPrefab.gameObject, new Vector3(pos.x, pos.y, TOAST_Z_POS), Quaternion.identity);
        go.transform.parent = followTransform;
        HealToastText toast = go.GetComponent<HealToastText>();
        toast.HealAmtText.text = "+" + healAmt;
        toast.HealAmtText.color = teamIdx == CoreGameManager.Setup.TeamIdx ? SolvaraColor.Green : SolvaraColor.Red;
        toast.StartCoroutine(toast.PlayCoroutine());
    }

    /// <summary>
    /// A flash of the damage's element where it landed, at most maxRadius across.
    /// </summary>
    public void CreateHitEffect(DamageObject dmgObj, float maxRadius)
    {
        ElementEnum element = dmgObj.Element != null ? dmgObj.Element.Value : (dmgObj.Originator != null ? dmgObj.Originator.AssignedUnitData.Elem : ElementEnum.Fire);
        GameObject go = ObjectPoolManager.InstantiateGO(_hitEffectPrefab.gameObject);
        go.GetComponent<AbilityHitEffect>().Activate(dmgObj.WorldPos, element, maxRadius);
    }

    /// <summary>
    /// Called when a turn ends. At the end of the local player's turn its damage becomes
    /// PlayerLastTurnDmg; the combo counter restarts after every turn.
    /// </summary>
    public void ResetForNewTurn()
    {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx == CoreGameManager.Setup.TeamIdx)
        {
            PlayerLastTurnDmg = _curTurnDmg;
            _curTurnDmg = 0;
        }
        HitCount = 0;
        _comboTextMesh.gameObject.SetActive(false);
    }

    /// <summary>
    /// A very short slow-down on a fast strike.
    /// </summary>
    public void StrikeSlowMotion()
    {
        PlaySlowMotion(0.25f, 0.1f);
    }

    /// <summary>
    /// A second of slow motion when a side is wiped out.
    /// </summary>
    public void BossDeathSlowMotion()
    {
        PlaySlowMotion(0.2f, 1f);
    }

    private void PlaySlowMotion(float timeScale, float realDuration)
    {
        if (!EnableTimeScale)
            return;

        if (_slowMotionCoroutine != null)
            StopCoroutine(_slowMotionCoroutine);
        _slowMotionCoroutine = StartCoroutine(SlowMotionCoroutine(timeScale, realDuration));
    }

    /// <summary>
    /// The duration is counted in unscaled time, since the scaled clock is the one slowed down.
    /// </summary>
    private IEnumerator SlowMotionCoroutine(float timeScale, float realDuration)
    {
        Time.timeScale = timeScale;
        float t = 0f;
        while (t < realDuration)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        if (EnableTimeScale)
            Time.timeScale = 1f;
        _slowMotionCoroutine = null;
    }
}
