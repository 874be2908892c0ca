/*
 * Dialog offering a gem option, a watch-ad option and cancel, sized like a message box around its
 * body text. UpdatePanel lays out the title, the body and all three buttons from the measured body
 * height, always reserving button space. AnimateIn re-subscribes the panel's handlers and
 * AnimateOut clears all three buttons' click events.
 */
using TMPro;
using UnityEngine;

public class GemOrAdDialogPanel : StackablePanel<GemOrAdDialogPanel> {
    public GameObject TitleGO;
    public TextMeshPro Title;
    public TextMeshPro DialogBoxText;
    public tk2dUIItem GemBtn;
    public tk2dUIItem ViewAdBtn;
    public tk2dUIItem CancelBtn;
    public TextMeshPro GemButtonText;
    public tk2dSlicedSprite Background;
    public tk2dSprite Decal;
    private bool _autoAnimateOut = true;

    protected override bool DestroyAfterAnimateOut {
        get { return false; }
    }

    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(offset);

        GemBtn.OnClick -= HandleGemBtnButtonPressedEvent;
        // The gem and ad buttons share one handler, which closes the panel only when
        // autoAnimateOut is set.
        ViewAdBtn.OnClick -= HandleGemBtnButtonPressedEvent;
        CancelBtn.OnClick -= HandleCancelBtnButtonPressedEvent;

        GemBtn.OnClick += HandleGemBtnButtonPressedEvent;
        ViewAdBtn.OnClick += HandleGemBtnButtonPressedEvent;
        CancelBtn.OnClick += HandleCancelBtnButtonPressedEvent;
    }

    public override void AnimateOut(bool setInactive = false) {
        base.AnimateOut(setInactive);

        GemBtn.DeleteOnClickEvents();
        ViewAdBtn.DeleteOnClickEvents();
        CancelBtn.DeleteOnClickEvents();
    }

    private void HandleGemBtnButtonPressedEvent() {
        if (this._autoAnimateOut) {
            AnimateOut();
        }
    }

    private void HandleCancelBtnButtonPressedEvent() {
        // Clicks are ignored while the cancel button is hidden.
        if (!CancelBtn.gameObject.activeSelf) {
            return;
        }

        if (this._autoAnimateOut) {
            AnimateOut();
        }
    }

    public void UpdatePanel(string title, string dialogBoxText, string gemBtnText, bool autoAnimateOut = true) {
        this._autoAnimateOut = autoAnimateOut;
        float height = Utility.CalculateTextHeight(DialogBoxText, dialogBoxText);
        float backgroundHeight = 0;

        // Unlike the two-button dialog, the title offset of 95 and the 160 units of button space
        // are always applied, because the buttons are always present.
        if (title != null && title.Length > 0) {
            TitleGO.SetActive(true);
            Title.text = title;
            Vector3 titlePos = TitleGO.transform.localPosition;
            titlePos.y = height / 2;
            titlePos.y += 95;
            TitleGO.transform.localPosition = titlePos;

            Vector3 dialogBoxPos = DialogBoxText.transform.localPosition;
            dialogBoxPos.y = 10;
            DialogBoxText.transform.localPosition = dialogBoxPos;
            backgroundHeight += 300f + height;
        } else {
            TitleGO.SetActive(false);

            Vector3 dialogBoxPos = DialogBoxText.transform.localPosition;
            dialogBoxPos.y = 75;
            DialogBoxText.transform.localPosition = dialogBoxPos;
            backgroundHeight += 160f + height;
        }
        DialogBoxText.text = dialogBoxText;

        GemButtonText.text = gemBtnText;
        // All three buttons get the same y, 100 below the body centre plus half the body height;
        // their x positions are left as set in the scene. For example, with a title and a body
        // height of 100 they land at 10 - 100 - 50 = -140.
        Vector3 pos = CancelBtn.transform.localPosition;
        pos.y = DialogBoxText.transform.localPosition.y - 100 - height / 2;
        CancelBtn.transform.localPosition = pos;
        pos = GemBtn.transform.localPosition;
        pos.y = DialogBoxText.transform.localPosition.y - 100 - height / 2;
        GemBtn.transform.localPosition = pos;
        pos = ViewAdBtn.transform.localPosition;
        pos.y = DialogBoxText.transform.localPosition.y - 100 - height / 2;
        ViewAdBtn.transform.localPosition = pos;

        backgroundHeight += 160f;

        Background.dimensions = new Vector2(950, backgroundHeight);
        // The decal appears only from a background height of 520, at -(height - 560) / 2.
        if (backgroundHeight < 520f) {
            Decal.gameObject.SetActive(false);
        } else {
            Decal.gameObject.SetActive(true);

            Vector3 decalPos = Decal.transform.localPosition;
            decalPos.y = -(backgroundHeight - 560) / 2;
            Decal.transform.localPosition = decalPos;
        }
    }
}
