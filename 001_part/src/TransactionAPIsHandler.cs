/*
 * Drives a screen that requests unfulfilled exchanges, lists them in a dropdown, and fulfils the
 * one selected. Button handlers start requests on the MelveLor singleton; the two completion
 * handlers read the returned results, keep unfilledExchanges and the dropdown options in matching
 * order, and report the outcome through TestMelveLor.
 */
using System.Collections.Generic;
using MelveLor;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


public class TransactionAPIsHandler : BaseScreenHandler
{
	public Dropdown ddUnfulFilledExchangeList;
	public Button btnGetUnfulFilledEx;
	public Button btnGetFulFilledEx;

	/// <summary>
	/// Kept in the same order as the dropdown options, so a dropdown index selects the matching
	/// exchange.
	/// </summary>
	public List<MelveLor.Exchange> unfilledExchanges = new List<MelveLor.Exchange>();

    /// ---- BUTTONS EVENTS FUNCTIONS ---- 
    public void OnBtnGetUnfilFillExchangesClicked()
    {
		unfilledExchanges.Clear();
		ddUnfulFilledExchangeList.ClearOptions();
		MelveLor.MelveLor.Instance.GetUnFullFilledExchanges(string.Empty);
    }

	public void OnGetUnFulFillExchangeComplete(IResult result)
	{
		GetUnFullFilledExchangesResult _result = (GetUnFullFilledExchangesResult) result;
		Debug.Log("OnGetUnFulFillExchangeComplete transaction list size : " + _result.Exchanges.Count);

		List<string> _UnFulFilledOptions = new List<string>();
	
		Debug.Log("Message : " + _result.Message);
		Debug.Log("Succeeded : " + _result.Succeeded);
		Debug.Log("ErrorCode : " + _result.ErrorCode);




		// Filling both in one loop keeps indices aligned: option 2 maps to unfilledExchanges[2].
		foreach (MelveLor.Exchange ex in _result.Exchanges) 
		{ 
			unfilledExchanges.Add (ex);
			_UnFulFilledOptions.Add (ex.ExchangeOptionIdentifier);
		}

		ddUnfulFilledExchangeList.AddOptions (_UnFulFilledOptions);
		TestMelveLor.GetInstance().ShowResultCallAPIs( btnGetUnfulFilledEx.transform.position, "Get UnFulFilled completed", _result.Succeeded);
	}
		

    public void OnBtnGetFulFillExchangeClicked()
    {
		int ddIndex = ddUnfulFilledExchangeList.value;

		// With nothing listed, no fulfil request is sent.
		if (unfilledExchanges.Count < 1) {
			return;
		}

		MelveLor.MelveLor.Instance.FullFillExchange(unfilledExchanges[ddIndex].TransactionId.ToString());
    }

    public void OnGetFulFillExchangeComplete(IResult result)
    {
		var _result = result as FullFillExchangeResult;

		foreach (MelveLor.Exchange ex in unfilledExchanges) {
			if (ex.TransactionId == _result.Exchange.TransactionId) {
				// Breaking right after Remove is required; continuing the foreach over a modified
				// list throws.
				unfilledExchanges.Remove (ex);
				break;
			}
		}

		List<string> _UnFulFilledOptions = new List<string>();

		foreach (MelveLor.Exchange ex in unfilledExchanges) {
			_UnFulFilledOptions.Add (ex.ExchangeOptionIdentifier);
		}

		// Rebuilding the options from the remaining list keeps indices aligned after the removal.
		ddUnfulFilledExchangeList.ClearOptions ();
		ddUnfulFilledExchangeList.AddOptions (_UnFulFilledOptions);


		TestMelveLor.GetInstance().ShowResultCallAPIs( btnGetUnfulFilledEx.transform.position, "FulFilled completed", _result.Succeeded);
    }


}
