/*
 * Singleton that shows a hint text following the touch position for as long as the same UI item
 * stays hit, then hides it again.
 */
using UnityEngine;
using System.Collections;

public class UIInfoHintTextController : SolvaraMonoSingleton<UIInfoHintTextController>
{
    [SerializeField] private UIInfoHintText _hintTextObj;

    public float RevealPercent
    {
        set
        {
            this._hintTextObj.Percent = value;
        }
    }

    void Start()
    {
        this.HideHintText();
    }

    public void ShowHintText()
    {
        this._hintTextObj.gameObject.SetActive(true);

        this.RevealPercent = 0f;

        StartCoroutine(this.HandleInfoTextCoroutine());
    }

    public void HideHintText()
    {
        this._hintTextObj.gameObject.SetActive(false);
    }

    IEnumerator HandleInfoTextCoroutine()
    {
        // Stores the UI item under the touch when the hint is shown; the loop ends once the
        // manager reports a different hit item.
        tk2dUIItem _hitItem = tk2dUIManager.Instance.HitUIItem;

        while (_hitItem == tk2dUIManager.Instance.HitUIItem)
        {
            Vector3 buf = Camera.main.ScreenToWorldPoint(tk2dUIManager.Instance.ResultTouch.position);
            // Places the text 100 world units above the touch point and 1 unit further along z.
            buf.y += 100f;
            buf.z = buf.z + 1;

            this._hintTextObj.transform.position = buf;

            yield return null;
        }

        this.HideHintText();
    }
}
