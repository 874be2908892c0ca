/*
 * Lets the player pick a new username and submit it, charging nothing for the first change and 100
 * gems for each later one. AnimateIn sets the cost label and wires the buttons. The confirm click
 * then runs BSNameCheckValid, checks the gem balance, and calls RenameUsername. Every outcome is
 * reported through the shared DialogPanel singleton. Handlers added to its buttons remove
 * themselves when they run, so a later use of the dialog does not fire them again. After a
 * successful rename the user data is reset and PreLoadScene is loaded.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class ChangeNamePanel : NonStackablePanel<ChangeNamePanel>
{
	public TextMeshProTextInput NameInput;
	public GameObject AlphaNumericHint;
	public tk2dUIItem ConfirmBtn;
	
	public TextMeshPro CostTextmesh;
	public tk2dSprite GemSprite;
	
	/// <summary>
	/// AnimateIn runs on every show, and this flag makes the button handlers attach only on the
	/// first one so a click never fires twice.
	/// </summary>
	bool _isInitialised;
	
	public override void AnimateIn (float offset = 0)
	{
		base.AnimateIn(offset);
		
		if (!_isInitialised)
		{
			_isInitialised = true;
			ConfirmBtn.OnClick += HandleConfirmOnClick;
			_backBtn.OnClick += () => { AnimateOut(); };
		}
		
		// TotalNameChanges of 0 means the change is free, so the gem icon is hidden and the label
		// sits at x 0. Any higher count shows the gem and the "100" price shifted to x -17.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0)
		{
			GemSprite.gameObject.SetActive(true);
			CostTextmesh.text = "100";
			Vector3 pos = CostTextmesh.transform.localPosition;
			pos.x = -17;
			CostTextmesh.transform.localPosition = pos;
		}
		else
		{
			GemSprite.gameObject.SetActive(false);
			CostTextmesh.text = "1st time FREE";
			Vector3 pos = CostTextmesh.transform.localPosition;
			pos.x = 0;
			CostTextmesh.transform.localPosition = pos;
		}
	}
	
	void HandleConfirmOnClick ()
	{
		if (!BSNameCheckValid())
		{
			return;
		}
		
		// The gem check applies only after the first change. For example, 1 earlier change with 99
		// gems opens the purchase prompt instead of renaming.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < 100)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);
			// Both handlers are added together and each removes both, so pressing either button
			// leaves neither attached to the shared dialog.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandlePurchaseGemOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandlePurchaseGemCancelOnClick;
			return;
		}

		string newName = NameInput.Text.Trim();
		// The callback's first argument selects the success or error dialog, and on failure its
		// second argument is shown as the message.
		SolvaraMonoSingleton<UserDataService>.Instance.RenameUsername(newName, 
			(arg1, arg2)=>
			{
					if (arg1)
					{
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", "Your username has been changed!\nBattle Spheres will re-load.", "Ok", null, true, false);
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleAfterChangeNameOkOnClick;
					}
					else
					{
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", arg2, "Ok", null, true, false);
					}
			});
	}
	
	void HandleAfterChangeNameOkOnClick()
	{
		// Detaches itself before reloading so the shared OkBtn no longer runs this handler.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleAfterChangeNameOkOnClick;
		SolvaraMonoSingleton<UserDataService>.Instance.Reset();
		UnityEngine.SceneManagement.SceneManager.LoadScene("PreLoadScene");
	}
	
	void HandlePurchaseGemOnClick()
	{
		// Detaches both prompt handlers first, then opens the shop on its gem section.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}
	
	void HandlePurchaseGemCancelOnClick()
	{
		// Cancel only detaches the prompt handlers and leaves the rename unfinished.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
	}
	
	bool BSNameCheckValid ()
	{
		bool isValid = true;
		
		// Allows one or more ASCII letters, digits, dots, hyphens or underscores, and rejects
		// spaces and empty text.
		string patternToMatch = "^[a-zA-Z0-9.\\-_]+$";
		
		// The character rule is enforced only in the RestOfWorld region, and there it runs first.
		// An empty name therefore gets the character message rather than "cannot be empty". Other
		// regions go straight to the length checks.
		if (!System.Text.RegularExpressions.Regex.IsMatch(NameInput.Text, patternToMatch) && GameGlobals.Region == ReleaseRegion.RestOfWorld)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
			{
			case Language.Arabic:
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should contain only alphanumeric characters.", "Ok", null, true, false);
				break;
			default:
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username can contain only alphanumeric and the following special characters [-/./_].", "Ok", null, true, false);
				break;
			}
			isValid = false;
		}
		else if (NameInput.Text.Length <= 0)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Username cannot be empty.", "Ok", null, true, false);
			isValid = false;
		}			
		else if (NameInput.Text.Length < 4)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok", null, true, false);
			isValid = false;
		}
		else if(NameInput.Text.Length != NameInput.Text.TrimEnd(' ').Length)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should not contain spaces at the end.", "Ok", null, true, false);
			isValid = false;
		}
		else if(NameInput.Text.Length > 16)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok", null, true, false);
			isValid = false;
		}
		
		return isValid;
	}	
}
