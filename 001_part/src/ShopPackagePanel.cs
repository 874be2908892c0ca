/*
 * Shows one in-app purchase package as a panel. Each AnimateIn looks up the store product for
 * PackageData: a region-specific item on Android in China, the standard Unity product otherwise.
 * It then fills in the price, purchase limit and expiry countdown, and shows either the package
 * image or, when the texture is missing or 8x8, a grid of pooled reward items. While the panel is
 * open it listens for OnTransactionComplete to refresh the purchases-left label or close.
 * AnimateOut unsubscribes, recycles the pooled items and stops the countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopPackagePanel : NonStackablePanel<ShopPackagePanel>
{
	[SerializeField]
	TMPro.TextMeshPro _expiryTextMesh = null;
	[SerializeField]
	Renderer _packageImage = null;
	[SerializeField]
	tk2dSlicedSprite _bg = null;
	[SerializeField]
	tk2dUIScrollableArea _packageScrollableArea = null;
	[SerializeField]
	TMPro.TextMeshPro _packageNameTextMesh = null;
	[SerializeField]
	ShopPackageItem _packageItemTemplate = null;
	[SerializeField]
	GameObject _additionalDescriptionNode = null;
	[SerializeField]
	TMPro.TextMeshPro _descriptionTextMesh = null;
	[SerializeField]
	ShopPackageItem _packageUnitTemplate = null;
	[SerializeField]
	Transform _btmMaskTransform = null;
	[SerializeField]
	tk2dUIItem _buyBtn = null;
	[SerializeField]
	TMPro.TextMeshPro _purchasesLeftTextMesh = null;
	[SerializeField]
	TMPro.TextMeshPro _buyBtnTextMesh = null;

	/// <summary>
	/// Must be assigned before AnimateIn, which reads it at almost every step.
	/// </summary>
	public IAPService.IAPPackage PackageData;
	/// <summary>
	/// Only one of these two is filled per open, chosen by the same region and platform test that
	/// the buy handler repeats.
	/// </summary>
	Product _iapItem = null;
	IAPService.ItemData _iapItemCN = null;
	/// <summary>
	/// Holds only pooled clones; the template itself is reused as the first grid slot and is never
	/// recycled.
	/// </summary>
	List<ShopPackageItem> _activePackageItems = new List<ShopPackageItem> (5);
	List<ShopPackageItem> _activePackageUnits = new List<ShopPackageItem> (5);
	/// <summary>
	/// Pools, click handlers and the tall-screen layout shift are set up once, so the 245-unit
	/// offset does not pile up on every reopen.
	/// </summary>
	bool _isInitialised = false;
	Coroutine _countdownCoroutine = null;

	public TMPro.TextMeshPro PurchasesLeftTextMesh { get { return _purchasesLeftTextMesh; } }

	public override void AnimateIn (float offset = 0)
	{
		base.AnimateIn (offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			ObjectPoolManager.CreatePool (_packageItemTemplate.gameObject, 5, false);
			ObjectPoolManager.CreatePool (_packageUnitTemplate.gameObject, 5, false);

			_buyBtn.OnClick += HandleBuyIAPItemOnClick;
			_backBtn.OnClick += HandleBackBtnOnClick;

			// On screens taller than 1.75 times their width (1920 by 1080 gives about 1.78), the
			// mask and button move down 245 while the background and scroll area grow by the same
			// amount.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				Vector3 tempPos = _btmMaskTransform.localPosition;
				tempPos.y -= 245f;
				_btmMaskTransform.localPosition = tempPos;

				tempPos = _buyBtn.transform.localPosition;
				tempPos.y -= 245f;
				_buyBtn.transform.localPosition = tempPos;

				Vector2 tempDim = _bg.dimensions;
				tempDim.y += 245f;
				_bg.dimensions = tempDim;

				_packageScrollableArea.VisibleAreaLength += 245f;
			}
		}

		if (GameGlobals.Region == ReleaseRegion.China && Application.platform == RuntimePlatform.Android)
		{
			_iapItemCN = IAPService.Instance.GetIAPItemCN (PackageData.PackageId);

			// Returning here closes the panel before the transaction listener is subscribed.
			if (_iapItemCN == null)
			{
				AnimateOut ();
				DialogPanel.Instance.UpdatePanel ("Unavailable", "This package is no longer available.", "OK");
				DialogPanel.Instance.AnimateIn ();
				return;
			}
		}
		else
		{
			_iapItem = IAPService.Instance.GetIAPItem (PackageData.PackageId);

			if (_iapItem == null)
			{
				AnimateOut ();
				DialogPanel.Instance.UpdatePanel ("Unavailable", "This package is no longer available.", "OK");
				DialogPanel.Instance.AnimateIn ();
				return;
			}
		}

		// A positive limit shows the remaining count and moves the price label down to -23 to make
		// room; otherwise the label sits centred at 0.
		if (PackageData.MaxPurchases > 0)
		{
			_purchasesLeftTextMesh.text = "Purchases Left: " + PackageData.MaxPurchases;
			_buyBtnTextMesh.transform.localPosition = new Vector3(_buyBtnTextMesh.transform.localPosition.x, -23f, _buyBtnTextMesh.transform.localPosition.z);
		}
		else
		{
			_purchasesLeftTextMesh.text = string.Empty;
			_buyBtnTextMesh.transform.localPosition = new Vector3(_buyBtnTextMesh.transform.localPosition.x, 0, _buyBtnTextMesh.transform.localPosition.z);
		}

		if (GameGlobals.Region == ReleaseRegion.China && Application.platform == RuntimePlatform.Android)
		{
			// "n0" gives whole numbers with group separators, so 6480 shows as 6,480 under a
			// culture that uses commas.
			_buyBtnTextMesh.text = _iapItemCN.CNItemData.RegionCurrency + " " + _iapItemCN.CNItemData.RegionPrice.ToString ("n0");
		}
		else
		{
			_buyBtnTextMesh.text = _iapItem.metadata.localizedPriceString;
		}

		// Package ids starting with this prefix get no expiry text and no countdown.
		if (PackageData.PackageId.StartsWith ("caromsub"))
		{
			_expiryTextMesh.text = string.Empty;
		}
		else
		{
			_expiryTextMesh.text = "Offer ends in: " + Utility.SecondsToString (PackageData.EndTimestamp - GeneralService.Instance.TryGetServerTime, true);
			// Stopping the previous countdown keeps repeated opens from leaving two coroutines
			// running.
			if (_countdownCoroutine != null)
			{
				StopCoroutine (_countdownCoroutine);
			}
			_countdownCoroutine = StartCoroutine (CountdownCoroutine ());
		}

		_packageImage.material.mainTexture = PackageData.PackageTexture;
		_packageImage.gameObject.SetActive (true);
		_packageScrollableArea.gameObject.SetActive (false);

		// An 8x8 texture is handled the same as a missing one; in the Northeast and China regions
		// the panel closes instead, and AnimateOut stops the countdown just started.
		if (PackageData.PackageTexture == null || (PackageData.PackageTexture.height == 8 && PackageData.PackageTexture.width == 8))
		{
			if (GameGlobals.Region == ReleaseRegion.Northeast || GameGlobals.Region == ReleaseRegion.China)
			{
				AnimateOut ();
				return;
			}
			else
			{
				_packageImage.gameObject.SetActive (false);
				_packageScrollableArea.gameObject.SetActive (true);
				_packageNameTextMesh.text = PackageData.PackageName;

				List<RewardData> rewardList = new List<RewardData> ();
				// Starts as the template, so a reward at index 0 fills the template rather than a
				// clone.
				ShopPackageItem shopPackageItem = _packageItemTemplate;

				// Unit rewards are set aside for the second grid; other rewards go into a
				// five-column grid spaced 160 across and 170 down. With four clones active,
				// count+1 is 5, giving column 0, row 1, 170 below.
				for (int ctr = 0; ctr < PackageData.PackageRewards.Length; ctr++)
				{
					if (PackageData.PackageRewards [ctr].Type == RewardData.RewardTypeEnum.Unit)
					{
						rewardList.Add (PackageData.PackageRewards [ctr]);
					}
					else
					{
						// Cloning depends on the array index, not on how many non-unit rewards
						// came before.
						if (ctr > 0)
						{
							GameObject shopPackageItemGO = ObjectPoolManager.InstantiateGO (_packageItemTemplate.gameObject, new Vector3 (_packageItemTemplate.transform.position.x + ((_activePackageItems.Count + 1) % 5) * 160f, _packageItemTemplate.transform.position.y - ((_activePackageItems.Count + 1) / 5) * 170f, shopPackageItem.transform.position.z));
							shopPackageItem = shopPackageItemGO.GetComponent<ShopPackageItem> ();
							shopPackageItem.transform.parent = _packageItemTemplate.transform.parent;
							_activePackageItems.Add (shopPackageItem);
						}

						shopPackageItem.IconSprite.SetSprite (PackageData.PackageRewards [ctr].ItemIcon);
						shopPackageItem.DescriptionTextMesh.text = PackageData.PackageRewards [ctr].Qty.ToString ();
					}
				}

				if (string.IsNullOrEmpty (PackageData.AdditionalDescription))
				{
					_additionalDescriptionNode.SetActive (false);
				}
				else
				{
					_additionalDescriptionNode.SetActive (true);
					// Placed 200 below the last item laid out, whether that is a clone or the
					// template.
					_additionalDescriptionNode.transform.position = new Vector3 (_additionalDescriptionNode.transform.position.x, shopPackageItem.transform.position.y - 200f, _additionalDescriptionNode.transform.position.z);

					_descriptionTextMesh.text = PackageData.AdditionalDescription;
					shopPackageItem = _packageUnitTemplate;
					// The unit grid starts below the description: the measured text height plus
					// 110.
					shopPackageItem.transform.position = new Vector3 (shopPackageItem.transform.position.x, _descriptionTextMesh.transform.position.y - Utility.CalculateTextHeight (_descriptionTextMesh, PackageData.AdditionalDescription) - 110f, shopPackageItem.transform.position.z);

					// Unit rewards are laid out only inside this branch, so a package with no
					// additional description shows none of them.
					for (int ctr = 0; ctr < rewardList.Count; ctr++)
					{
						if (ctr > 0)
						{
							GameObject shopPackageItemGO = ObjectPoolManager.InstantiateGO (_packageUnitTemplate.gameObject, new Vector3 (_packageUnitTemplate.transform.position.x + ((_activePackageUnits.Count + 1) % 5) * 160f, _packageUnitTemplate.transform.position.y - ((_activePackageUnits.Count + 1) / 5) * 170f, shopPackageItem.transform.position.z));
							shopPackageItem = shopPackageItemGO.GetComponent<ShopPackageItem> ();
							shopPackageItem.transform.parent = _packageUnitTemplate.transform.parent;
							_activePackageUnits.Add (shopPackageItem);
						}

						// Params[0] picks both the icon collection and the sprite name.
						tk2dSpriteCollectionData unitCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit (rewardList [ctr].Params [0]);
						shopPackageItem.IconSprite.SetSprite (unitCollection, rewardList [ctr].Params [0].ToString ());
						// A quantity of 1 is left blank.
						shopPackageItem.DescriptionTextMesh.text = rewardList [ctr].Qty > 1 ? rewardList [ctr].Qty.ToString () : string.Empty;
					}
				}
	
				// Measuring one frame later lets the new item positions take effect before the
				// scroll length is computed.
				StartCoroutine (Utility.WaitForFrameCallBackCoroutine (() =>
				{
					_packageScrollableArea.ContentLength = _packageScrollableArea.MeasureContentLength ();
				}));
			}
		}

		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.Equals ("MainMenuScene", StringComparison.OrdinalIgnoreCase))
		{
			MainMenuBtmBar.Instance.HighlightBtn (MainMenuBtmBar.Buttons.Shop);
		}

		// Removing before adding keeps exactly one subscription across repeated opens.
		IAPService.Instance.OnTransactionComplete -= HandleOnTransactionComplete;
		IAPService.Instance.OnTransactionComplete += HandleOnTransactionComplete;
	}

	public override void AnimateOut (bool setInactiveAfterAnimateOut = true)
	{
		// Unsubscribing first stops a late transaction callback from acting on a closing panel.
		IAPService.Instance.OnTransactionComplete -= HandleOnTransactionComplete;

		for (int ctr = 0; ctr < _activePackageItems.Count; ctr++)
		{
			ObjectPoolManager.RecycleToPool (_activePackageItems [ctr].gameObject);
		}

		_activePackageItems.Clear ();

		for (int ctr = 0; ctr < _activePackageUnits.Count; ctr++)
		{
			ObjectPoolManager.RecycleToPool (_activePackageUnits [ctr].gameObject);
		}

		_activePackageUnits.Clear ();
		if (_countdownCoroutine != null)
		{
			StopCoroutine (_countdownCoroutine);
			_countdownCoroutine = null;
		}
		base.AnimateOut (setInactiveAfterAnimateOut);
	}

	void HandleBackBtnOnClick ()
	{
		// In the main menu, back goes through the bottom bar's home button instead of closing this
		// panel directly.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name.Equals ("MainMenuScene", StringComparison.OrdinalIgnoreCase))
		{
			MainMenuBtmBar.Instance.TriggerHomeBtn ();
		}
		else
		{
			AnimateOut ();
		}
	}

	void HandleBuyIAPItemOnClick ()
	{
		// The id is stored on the service and saved locally before purchase;
		// HandleOnTransactionComplete later finds the package through CurrentPackageId.
		IAPService.Instance.CurrentPackageId = PackageData._id;
		PersistentDataController.Instance.UserPref.LastPackageId = PackageData._id;
		PersistentDataController.Instance.SaveLocalData ();

		if (GameGlobals.Region == ReleaseRegion.China && Application.platform == RuntimePlatform.Android)
		{
			IAPService.Instance.PurchaseIAPItem (_iapItemCN.ProductId);
		}
		else
		{
			IAPService.Instance.PurchaseIAPItem (_iapItem.definition.id);
		}
	}

	void HandleOnTransactionComplete ()
	{
		// Looks up the package by the service's CurrentPackageId, not by PackageData. Null or a
		// zero limit closes the panel, a positive limit updates the label through the singleton,
		// and a negative limit changes nothing.
		IAPService.IAPPackage package = IAPService.Instance.GetIAPPackage (IAPService.Instance.CurrentPackageId);

		if (package == null || package.MaxPurchases == 0)
		{
			AnimateOut ();
		}
		else if (package.MaxPurchases > 0)
		{
			ShopPackagePanel.Instance.PurchasesLeftTextMesh.text = "Purchases Left: " + package.MaxPurchases;
		}
	}

	IEnumerator CountdownCoroutine ()
	{
		// If the offer has already ended, the loop is skipped and the panel closes at once with
		// the expired dialog.
		int timeLeft = PackageData.EndTimestamp - GeneralService.Instance.TryGetServerTime;

		while (timeLeft > 0)
		{
			timeLeft = PackageData.EndTimestamp - GeneralService.Instance.TryGetServerTime;
			_expiryTextMesh.text = "Offer ends in: " + Utility.SecondsToString (timeLeft, true);

			// Server time is re-read on each pass; the text refreshes every 30 s while more than
			// 45 s remain, then every 0.5 s.
			if (timeLeft > 45f)
			{
				yield return new WaitForSeconds (30f);
			}
			else
			{
				yield return new WaitForSeconds (0.5f);
			}
		}

		AnimateOut ();
		DialogPanel.Instance.UpdatePanel ("Unavailable", "The offer has expired.", "OK");
		DialogPanel.Instance.AnimateIn ();
	}
}
