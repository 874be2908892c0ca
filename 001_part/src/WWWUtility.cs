using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Requests that are made again until they succeed. result gets each reply and tells whether it was
/// handled: false makes the request again.
/// </summary>
public static class WWWUtility
{
	/// <summary>
	/// Seconds between an unsuccessful request and the next try.
	/// </summary>
	private const float RETRY_DELAY = 1f;

	public static Job RepeatIfUnsucessfulJob(string url, Func<WWW, bool> result)
	{
		return RepeatIfUnsucessfulJob(url, null, result);
	}

	/// <summary>
	/// Makes the request (a GET without a form, else a POST) again after a short wait until result
	/// returns true.
	/// </summary>
	public static Job RepeatIfUnsucessfulJob(string url, WWWForm form, Func<WWW, bool> result)
	{
		return Job.Make(RepeatIfUnsucessfulCoroutine(url, form, result));
	}

	/// <summary>
	/// As RepeatIfUnsucessfulJob, with the load spinner up during each request when showLoad, and,
	/// when showDialog, a dialog after an unsuccessful one: the request is made again when the player
	/// presses Retry.
	/// </summary>
	public static Job DialogIfUnsucessfulJob(string url, WWWForm form, bool showLoad, bool showDialog, Func<WWW, bool> result)
	{
		return Job.Make(DialogIfUnsucessfulCoroutine(url, form, showLoad, showDialog, result));
	}

	private static IEnumerator RepeatIfUnsucessfulCoroutine(string url, WWWForm form, Func<WWW, bool> result)
	{
		while (true)
		{
			WWW www = new WWW(url, form);
			yield return www;

			if (result(www))
				yield break;

			yield return new WaitForSeconds(RETRY_DELAY);
		}
	}

	private static IEnumerator DialogIfUnsucessfulCoroutine(string url, WWWForm form, bool showLoad, bool showDialog, Func<WWW, bool> result)
	{
		while (true)
		{
			if (showLoad)
				SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn();

			WWW www = new WWW(url, form);
			yield return www;

			// The spinner is down before result runs, so that dialogs it opens are not hidden.
			if (showLoad)
				SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut();

			if (result(www))
				yield break;

			if (showDialog)
			{
				bool retry = false;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Connection Error", "Could not reach the server. Please try again.", "Retry", null, true, false);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += () => retry = true;

				while (!retry)
					yield return null;
			}
			else
			{
				yield return new WaitForSeconds(RETRY_DELAY);
			}
		}
	}
}
