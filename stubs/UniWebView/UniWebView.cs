// Stand-in for UniWebView: a web view that displays nothing. Load really fetches its url (WWW) and raises
// OnLoadComplete with the outcome; it keeps its url, insets and settings, and whether it is shown.
using System.Collections;
using UnityEngine;

/// <summary>
/// A load shows the view before raising OnLoadComplete only if it succeeded and
/// autoShowWhenLoadComplete is set; Show and Hide just set isShowing, and CleanCache and GoBack do
/// nothing.
/// </summary>
public struct UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

public class UniWebViewHelper
{
	public static int screenWidth { get { return Screen.width; } }
	public static int screenHeight { get { return Screen.height; } }
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public string url;
	public UniWebViewEdgeInsets insets;
	public bool loadOnStart, autoShowWhenLoadComplete, backButtonEnable = true;
	public bool isShowing { get; private set; }
	bool _showSpinnerWhenLoading = true, _useWideViewPort;

	public void CleanCache() { }
	public void SetShowSpinnerWhenLoading(bool show) { _showSpinnerWhenLoading = show; }
	public void SetUseWideViewPort(bool use) { _useWideViewPort = use; }
	public void Load() { StartCoroutine(load()); }
	public void Show(bool fade = false) { isShowing = true; }
	public void Hide(bool fade = false) { isShowing = false; }
	public void GoBack() { }

	IEnumerator load()
	{
		var www = new WWW(url);
		yield return www;
		bool success = string.IsNullOrEmpty(www.error);
		if (success && autoShowWhenLoadComplete)
			Show();
		if (OnLoadComplete != null)
			OnLoadComplete(this, success, www.error);
	}
}
