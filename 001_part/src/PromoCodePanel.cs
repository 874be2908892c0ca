/*
 * Runs one stacked panel in two modes. OK either sends a trimmed referral code to UserDataService
 * or sends a name and password to restore an account. Handlers are attached once, on the first
 * AnimateIn. The promo result does not come back as a callback; it arrives later through the
 * service's OnUsePromoCodeComplete event, and both outcomes show in the shared DialogPanel. A
 * successful restore saves local data, and the dialog's OK then resets the service and loads the
 * preload scene.
 */
using UnityEngine;

/// <summary>
/// Code entry. PromoCode claims a referral or promo code; AccountRestore takes a user name and
/// password and reloads the game under the restored account. Call SetDisplayType after AnimateIn.
/// </summary>
public class PromoCodePanel : StackablePanel<PromoCodePanel>
{
	public enum Mode
	{
		PromoCode,
		AccountRestore
	}

	[SerializeField]
	private TMPro.TextMeshPro _titleTextMesh;
	[SerializeField]
	private TextMeshProTextInput _codeInput;
	[SerializeField]
	private TextMeshProTextInput _passwordInput;
	[SerializeField]
	private tk2dUIItem _okBtn;

	private Mode _mode;
	/// <summary>
	/// Set on the first AnimateIn so each handler is attached only once; without it every reopening
	/// would add another copy, and one click would fire several times.
	/// </summary>
	private bool _isInitialised;

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += () => AnimateOut(false);
			_okBtn.OnClick += HandleOkBtnOnClick;
			SolvaraMonoSingleton<UserDataService>.Instance.OnUsePromoCodeComplete += HandleOnUsePromoCodeComplete;
		}
	}

	protected override void OnDestroy()
	{
		// Reference is read instead of Instance because Instance would create a new service object
		// during teardown. The _isInitialised check skips panels that were never shown and so
		// never subscribed.
		if (_isInitialised && SolvaraMonoSingleton<UserDataService>.Reference)
			SolvaraMonoSingleton<UserDataService>.Reference.OnUsePromoCodeComplete -= HandleOnUsePromoCodeComplete;
		base.OnDestroy();
	}

	public void SetDisplayType(Mode mode)
	{
		_mode = mode;
		_titleTextMesh.text = mode == Mode.AccountRestore ? "RESTORE ACCOUNT" : "PROMO CODE";
		_passwordInput.gameObject.SetActive(mode == Mode.AccountRestore);
		// Both fields are cleared on every mode switch, so text typed in one mode never carries
		// into the other.
		_codeInput.Text = string.Empty;
		_passwordInput.Text = string.Empty;
	}

	private void HandleOkBtnOnClick()
	{
		if (_codeInput.Text.Length <= 0)
			return;

		if (_mode == Mode.PromoCode)
		{
			// Only this path trims. Its outcome is not returned here but arrives in
			// HandleOnUsePromoCodeComplete.
			SolvaraMonoSingleton<UserDataService>.Instance.EnterReferralCode(_codeInput.Text.Trim());
			return;
		}

		SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingPassword(_codeInput.Text, _passwordInput.Text, (success, text) =>
		{
			// A failure already shows the server's message.
			if (!success)
				return;

			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", "Your account has been restored!\nBattle Spheres will re-load.", "Ok", null, true, false);
			// This handler is added once per successful restore and removes itself when clicked,
			// so the shared OK button does not keep it.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleAfterRestoreOkOnClick;
		});
	}

	private void HandleAfterRestoreOkOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleAfterRestoreOkOnClick;
		// Everything is pulled again for the restored account from the preload scene.
		SolvaraMonoSingleton<UserDataService>.Instance.Reset();
		UnityEngine.SceneManagement.SceneManager.LoadScene("PreLoadScene");
	}

	private void HandleOnUsePromoCodeComplete(bool success, UserDataService.PromoCodeReturnData returnData)
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
		if (success)
		{
			// The panel closes only on success, so after an error the code stays in the field.
			// When the server text is empty, a default message is shown instead.
			AnimateOut(false);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", string.IsNullOrEmpty(returnData.Text) ? "Your rewards have been sent!" : returnData.Text, "Ok", null, true, false);
		}
		else
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "This code is invalid or has already been used.", "Ok", null, true, false);
		}
	}
}
