using System.Collections;
using UnityEngine;

/// <summary>
/// Bottom bar of the main menu: one button per section, the highlight of the section shown, and
/// the map's mail and mission buttons (AdditionalUI). Home closes whatever full-screen panel is up
/// and returns to the adventure map.
/// </summary>
public class MainMenuBtmBar : SolvaraMonoSingleton<MainMenuBtmBar> {
	public enum Buttons {
		Home,
		Units,
		Summon,
		Social,
		Shop,
		Settings
	}

	public tk2dUIItem HomeBtn;
	public tk2dUIItem UnitsBtn;
	public tk2dUIItem SummonBtn;
	public tk2dUIItem SocialBtn;
	public tk2dUIItem ShopBtn;
	public tk2dUIItem SettingsBtn;

	public AdventureMapAdditionalUI AdditionalUI;

	/// <summary>
	/// One highlight per button, in the order of Buttons.
	/// </summary>
	[SerializeField]
	private GameObject[] _btnHighlightGOs;

	#region unity methods
	/// <summary>
	/// The additional UI counts mail and missions, so it waits for the user data.
	/// </summary>
	IEnumerator Start() {
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			yield return null;
		}
		while (!SolvaraMonoSingleton<UserDataService>.Instance.IsUserDataPulled) {
			yield return null;
		}

		HomeBtn.OnClick += HandleHomeBtnOnClick;
		UnitsBtn.OnClick += () => SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn();
		SummonBtn.OnClick += () => SolvaraMonoSingletonPanel<SummonPanel>.Instance.AnimateIn();
		SocialBtn.OnClick += () => SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
		ShopBtn.OnClick += () => {
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Main);
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
		};
		SettingsBtn.OnClick += () => SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();

		AdditionalUI.Initialise();
		HighlightBtn(Buttons.Home);
	}
	#endregion

	/// <summary>
	/// Same as tapping Home.
	/// </summary>
	public void TriggerHomeBtn() {
		HandleHomeBtnOnClick();
	}

	public void HighlightBtn(Buttons btn) {
		for (int i = 0; i < _btnHighlightGOs.Length; i++) {
			_btnHighlightGOs[i].SetActive(i == (int)btn);
		}
	}

	private void HandleHomeBtnOnClick() {
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null) {
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);
		}
		HighlightBtn(Buttons.Home);
	}
}
