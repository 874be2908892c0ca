/*
 * Reusable message box with a title, body text and up to two buttons. UpdatePanel sizes and places
 * everything from the measured height of the body text and from which button labels are non-null.
 * ShowNumButtons then shows and centres the chosen buttons. AnimateIn subscribes the panel's own
 * click handlers and AnimateOut clears the buttons' click events, so the handlers are attached
 * afresh on each open.
 */
using TMPro;
using UnityEngine;

public class DialogPanel : StackablePanel<DialogPanel> {
    public GameObject TitleGO;
    public TextMeshPro Title;
    public TextMeshPro DialogBoxText;
    public tk2dUIItem OkBtn;
    public tk2dUIItem CancelBtn;
    public TextMeshPro OkayButtonText;
    public TextMeshPro CancelButtonText;
    public tk2dBaseSprite OkBtnFrame;
    public tk2dBaseSprite CancelBtnFrame;
    public tk2dSlicedSprite Background;
    public tk2dSprite Decal;
    private bool _autoAnimateOut = true;

    protected override bool DestroyAfterAnimateOut {
        get { return false; }
    }

    public override void AnimateIn(float offset = 0) {
        base.AnimateIn(offset);

        // Removing before adding keeps each handler subscribed only once if AnimateIn runs again
        // without an AnimateOut in between.
        OkBtn.OnClick -= HandleOkBtnButtonPressedEvent;
        CancelBtn.OnClick -= HandleCancelBtnButtonPressedEvent;

        OkBtn.OnClick += HandleOkBtnButtonPressedEvent;
        CancelBtn.OnClick += HandleCancelBtnButtonPressedEvent;
    }

    public override void AnimateOut(bool setInactive = false) {
        base.AnimateOut(setInactive);

        OkBtn.DeleteOnClickEvents();
        CancelBtn.DeleteOnClickEvents();
    }

    private void HandleOkBtnButtonPressedEvent() {
        // With autoAnimateOut false, a click leaves the panel open.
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

    /// <summary>
    /// A null button label hides that button; an empty or null title hides the title. Worked case:
    /// with a title, two buttons and a body height of 100, the title sits at y 145, the body at 10,
    /// the buttons at -140, and the background is 300 + 100 + 160 = 560 tall.
    /// </summary>
    public void UpdatePanel(string title, string dialogBoxText, string okBtnText, string cancelBtnText = null, bool autoAnimateOut = true, bool colorBtns = false) {
        this._autoAnimateOut = autoAnimateOut;
        float height = Utility.CalculateTextHeight(DialogBoxText, dialogBoxText);
        float backgroundHeight = 0;

        if (title != null && title.Length > 0) {
            TitleGO.SetActive(true);
            Title.text = title;
            Vector3 titlePos = TitleGO.transform.localPosition;
            titlePos.y = height / 2;
            if (okBtnText != null || cancelBtnText != null) {
                titlePos.y += 95;
            }
            TitleGO.transform.localPosition = titlePos;

            Vector3 dialogBoxPos = DialogBoxText.transform.localPosition;
            dialogBoxPos.y = 10;
            if (okBtnText == null && cancelBtnText == null) {
                dialogBoxPos.y -= 90;
            }
            DialogBoxText.transform.localPosition = dialogBoxPos;
            backgroundHeight += 300f + height;
        } else {
            TitleGO.SetActive(false);

            Vector3 dialogBoxPos = DialogBoxText.transform.localPosition;
            // Without a title or buttons the body text is centred at y 0; with buttons it is
            // raised to 75.
            if (okBtnText == null && cancelBtnText == null) { // Special case if no btns
                dialogBoxPos.y = 0;
            } else {
                dialogBoxPos.y = 75;
            }
            DialogBoxText.transform.localPosition = dialogBoxPos;
            backgroundHeight += 160f + height;
        }
        DialogBoxText.text = dialogBoxText;

        if (okBtnText != null) {
            OkayButtonText.text = okBtnText;
            Vector3 newPos = OkBtn.transform.localPosition;
            // Buttons sit 100 units below the body text's centre, plus half the body height.
            newPos.y = DialogBoxText.transform.localPosition.y - 100 - height / 2;
            OkBtn.transform.localPosition = newPos;
        }
        if (cancelBtnText != null) {
            CancelButtonText.text = cancelBtnText;
            Vector3 newPos = CancelBtn.transform.localPosition;
            newPos.y = DialogBoxText.transform.localPosition.y - 100 - height / 2;
            CancelBtn.transform.localPosition = newPos;
        }
        if (okBtnText != null || cancelBtnText != null) {
            backgroundHeight += 160f;
        }

        Background.dimensions = new Vector2(950, backgroundHeight);
        // The decal shows only on backgrounds at least 520 tall and is placed at -(height - 560) /
        // 2, so a 560 background puts it at 0 and a 660 one at -50.
        if (backgroundHeight < 520f) {
            Decal.gameObject.SetActive(false);
        } else {
            Decal.gameObject.SetActive(true);

            Vector3 decalPos = Decal.transform.localPosition;
            decalPos.y = -(backgroundHeight - 560) / 2;
            Decal.transform.localPosition = decalPos;
        }

        // With colorBtns the buttons are green and red; otherwise both take the orange frame.
        if (colorBtns) {
            OkBtnFrame.SetSprite("sliceSpriteButtonGreen");
            CancelBtnFrame.SetSprite("sliceSpriteButtonRed");
        } else {
            OkBtnFrame.SetSprite("sliceSpriteButtonOrange");
            CancelBtnFrame.SetSprite(OkBtnFrame.spriteId);
        }

        ShowNumButtons(okBtnText != null, cancelBtnText != null);
    }

    private void ShowNumButtons(bool leftBtn, bool rightBtn) {
        OkBtn.gameObject.SetActive(leftBtn);
        CancelBtn.gameObject.SetActive(rightBtn);

        if (!leftBtn && !rightBtn) { return; }

        // Two buttons go 180 units either side of centre, both on the OK button's y; a single
        // button is centred on x 0.
        if (leftBtn && rightBtn) {
            Vector3 pos = OkBtn.transform.localPosition;
            pos.x = -180;
            OkBtn.transform.localPosition = pos;
            pos.x = 180;
            CancelBtn.transform.localPosition = pos;
        }else if (leftBtn && !rightBtn) {
            Vector3 pos = OkBtn.transform.localPosition;
            pos.x = 0;
            OkBtn.transform.localPosition = pos;
        }else if (!leftBtn && rightBtn) {
            Vector3 pos = CancelBtn.transform.localPosition;
            pos.x = 0;
            CancelBtn.transform.localPosition = pos;
        }
    }
}
