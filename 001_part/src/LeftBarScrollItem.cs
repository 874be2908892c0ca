/*
 * Scroll item showing the time left on a limited IAP package, updated once a second until the end
 * timestamp passes, after which the top bar rebuilds its left-bar list.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LeftBarScrollItem : SolvaraMonoBehaviour {
    public tk2dUIItem Btn;
    public tk2dSprite IconSprite;
    public TextMeshPro DescriptionTextMesh;
    public IAPService.IAPPackage AssociatedIAPPackageData;

    /// <summary>
    /// Holds timeLeft % 60 from the last text update; the text is rewritten only when that value
    /// changes.
    /// </summary>
    private int _multipleOf60 = -1;
    private Coroutine _countdownCoroutine;

    public void StartCountdown() {
        if (AssociatedIAPPackageData != null) {
            _countdownCoroutine = StartCoroutine(CountdownCoroutine());
        } else {
            // Without a package no countdown runs and the description is left blank.
            this.DescriptionTextMesh.text = string.Empty;
        }
    }

    public void StopCountdown() {
        if (_countdownCoroutine != null) {
            StopCoroutine(_countdownCoroutine);
            _countdownCoroutine = null;
        }
    }

    private IEnumerator CountdownCoroutine() {
        int timeLeft = AssociatedIAPPackageData.EndTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

        // If the package has already ended, the loop is skipped and only the final one-second wait
        // remains.
        while (timeLeft > 0) {
            timeLeft = AssociatedIAPPackageData.EndTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

            int newMultiple = timeLeft % 60;
            if (newMultiple != _multipleOf60) {
                this.DescriptionTextMesh.text = Utility.SecondsToString(timeLeft, false);
                _multipleOf60 = newMultiple;
            }

            yield return new WaitForSeconds(1f);
        }

        // When time's up, remove the IAP Package
        yield return new WaitForSeconds(1f);

        SolvaraMonoSingleton<MainMenuTopBar>.Instance.UpdateLeftBarUI();
    }
}
