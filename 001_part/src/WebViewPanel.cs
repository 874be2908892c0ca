/*
 * Shows a web page in a native UniWebView laid over a tk2d panel frame. The parameterless
 * AnimateIn opens the news page with user and build query arguments; the url overload opens a
 * given page under a POLICY title. Both overloads size the frame on the first show, add a fresh
 * UniWebView component, set screen-proportional insets and start loading. A coroutine animates a
 * loading label until OnLoadComplete sets _isShowing, and a failed load closes the panel.
 * AnimateOut hides the view, records the view time in user preferences and destroys the panel's
 * GameObject, so a later show needs a new panel instance.
 */
using System.Collections;
using Prime31;
using TMPro;
using UnityEngine;

public class WebViewPanel : SolvaraMonoSingletonPanel<WebViewPanel> {
    //————————————————————————————————————————————————————————————————————————————————————

    public static bool ShowNews = false;

    //————————————————————————————————————————————————————————————————————————————————————

    [SerializeField]
    private GameObject		_headerRootGO;

    /// <summary>
    /// Re-anchored to the UI camera on every show and updated at once, so the frame is placed
    /// before the page loads.
    /// </summary>
    [SerializeField]
    private tk2dCameraAnchor	_cameraAnchor;
    [SerializeField]
    private tk2dUIItem		_closeBtn;
    [SerializeField]
    private TextMeshPro		_titleTextMesh;
    [SerializeField]
    private TextMeshPro		_loadingTextMesh;

    [SerializeField]
    private tk2dSlicedSprite	_frame;
    [SerializeField]
    private tk2dSlicedSprite	_bg;
    [SerializeField]
    private tk2dSlicedSprite	_bevel;
    [SerializeField]
    private tk2dSprite		_overlay;

    /// <summary>
    /// Guards the one-time frame sizing and button wiring shared by both AnimateIn overloads.
    /// </summary>
    private bool		_isInitialised = false;
    /// <summary>
    /// Holds the current web view. AnimateOut and OnWebViewShouldClose set it to null, and
    /// AnimateOut returns early when it is null.
    /// </summary>
    private UniWebView	_webView = null;

    //————————————————————————————————————————————————————————————————————————————————————

    public override bool	IsShowing {
        // Follows the header's active state, not _isShowing, so it is true from AnimateIn until
        // close, including while the page is still loading.
        get {
            return _headerRootGO.activeSelf;
        }
    }
    public tk2dUIItem		CloseBtn {
        get {
            return _closeBtn;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————
#region NEWS
    public override void AnimateIn(float offset = 0.0f) {
        // The news overload always uses z -1000 and ignores offset; the url overload uses offset
        // as z.
        transform.position = new Vector3(0, 0, -1000);
        if (!_isInitialised) {
            _isInitialised = true;

            _closeBtn.OnClick	+= HandleCloseBtnOnClick;

            // Adjust dimensions to fit whole screen in editor
            Vector2 dimension = _bg.dimensions;
            // Heights come from the camera's screen extents. For example, a height of 1920 gives a
            // background of 1894, a frame of 1932 and a bevel of 1695.
            dimension.y = tk2dCamera.Instance.ScreenExtents.height - 26;
            _bg.dimensions = dimension;
            dimension = _frame.dimensions;
            dimension.y = tk2dCamera.Instance.ScreenExtents.height + 12;
            _frame.dimensions = dimension;
            dimension = _bevel.dimensions;
            dimension.y = tk2dCamera.Instance.ScreenExtents.height - 225;
            _bevel.dimensions = dimension;
            _overlay.transform.position = new Vector3(_overlay.transform.position.x, _bg.transform.position.y - _bg.dimensions.y + _overlay.GetBounds().max.y, _overlay.transform.position.z);

            // Back moves through the web view's own history, while the close button shuts the
            // panel.
            _backBtn.OnClick	+= HandleBackBtnOnClick;
            _backBtn.gameObject.SetActive(true);
        }

        _headerRootGO.SetActive(true);
        // _isShowing stays false until a load succeeds, and the loading-dots coroutine runs until
        // it turns true.
        _isShowing = false;

        _cameraAnchor.AnchorCamera = tk2dUIManager.Instance.GetUICameraForControl(gameObject);
        _cameraAnchor.ForceUpdateTransform();

        // A new UniWebView component is added on every show. Auto-show is off, so the page appears
        // only when OnLoadComplete reports success.
        _webView = gameObject.AddComponent<UniWebView>();
        _webView.OnLoadComplete += OnLoadComplete;
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        _webView.autoShowWhenLoadComplete = false;
        _webView.loadOnStart = false;
        _webView.backButtonEnable = false;
        _webView.CleanCache();
        _webView.SetShowSpinnerWhenLoading(false);

        // The query carries the user's MongoId, the build, the platform, the language as its
        // integer enum value and the region.
        string urlArgs = "?uid="+SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId+"&build="+GameGlobals.Build+"&os="+Application.platform+"&lan="+((int)SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)+"&region="+GameGlobals.Region;
        _webView.url = GameGlobals.WebServerAddrHttp+"/news/index.php"+urlArgs;

        // Adds a side margin when the screen is wider than 0.677 of its height, splitting the
        // extra width evenly. On 1440 x 1920, 1920 x 0.677 is about 1300, so each side gets about
        // 70 px; narrower screens get 0.
        float offsetBorder = Mathf.Max(0, (UniWebViewHelper.screenWidth - (UniWebViewHelper.screenHeight * 0.677f)) / 2);

        // Scales 185 px per 1920 of height. When height divided by width is under 1.7, the divisor
        // 1620 gives a larger top inset: on 1440 x 1920 (ratio 1.33) it is 219 instead of 185.
        int topInset = (int) (UniWebViewHelper.screenHeight * 185f / 1920);
        if ((float)UniWebViewHelper.screenHeight / (float)UniWebViewHelper.screenWidth < 1.7f) {
            topInset = (int) (UniWebViewHelper.screenHeight * 185f / 1620);
        }
        int bottomInset = (int) (UniWebViewHelper.screenHeight * 56f / 1920);
        // On 1440 x 1920 the bottom inset is 56, and each side is 1440 x 45 / 1080 = 60 plus the
        // 70 border, which truncates to 130.
        int leftInset = (int) (UniWebViewHelper.screenWidth * 45f / 1080 + offsetBorder);
        int rightInset = (int) (UniWebViewHelper.screenWidth * 45f / 1080 + offsetBorder);
        _webView.insets = new UniWebViewEdgeInsets(topInset, leftInset, bottomInset, rightInset);

        _webView.SetUseWideViewPort(false);
        _webView.Load();


        _titleTextMesh.text = "NEWS";

        StartCoroutine(AnimateLoadingTextWithDots());
    }

    /// <summary>
    /// Uses the same setup as the news overload, but loads url as given with no added query
    /// arguments and uses offset as the panel's z.
    /// </summary>
    public void AnimateIn(string url, float offset = 0.0f) {
        transform.position = new Vector3(0, 0, offset);
        if (!_isInitialised) {
            _isInitialised = true;

            _closeBtn.OnClick	+= HandleCloseBtnOnClick;

            // Adjust dimensions to fit whole screen in editor
            Vector2 dimension = _bg.dimensions;
            dimension.y = tk2dCamera.Instance.ScreenExtents.height - 26;
            _bg.dimensions = dimension;
            dimension = _frame.dimensions;
            dimension.y = tk2dCamera.Instance.ScreenExtents.height + 12;
            _frame.dimensions = dimension;
            dimension = _bevel.dimensions;
            dimension.y = tk2dCamera.Instance.ScreenExtents.height - 225;
            _bevel.dimensions = dimension;
            _overlay.transform.position = new Vector3(_overlay.transform.position.x, _bg.transform.position.y - _bg.dimensions.y + _overlay.GetBounds().max.y, _overlay.transform.position.z);

            _backBtn.OnClick	+= HandleBackBtnOnClick;
            _backBtn.gameObject.SetActive(true);
        }

        _headerRootGO.SetActive(true);
        _isShowing = false;

        _cameraAnchor.AnchorCamera = tk2dUIManager.Instance.GetUICameraForControl(gameObject);
        _cameraAnchor.ForceUpdateTransform();

        _webView = gameObject.AddComponent<UniWebView>();
        _webView.OnLoadComplete += OnLoadComplete;
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        _webView.autoShowWhenLoadComplete = false;
        _webView.loadOnStart = false;
        _webView.backButtonEnable = false;
        _webView.CleanCache();
        _webView.SetShowSpinnerWhenLoading(false);

        _webView.url = url;

        float offsetBorder = Mathf.Max(0, (UniWebViewHelper.screenWidth - (UniWebViewHelper.screenHeight * 0.677f)) / 2);

        int topInset = (int) (UniWebViewHelper.screenHeight * 185f / 1920);
        if ((float)UniWebViewHelper.screenHeight / (float)UniWebViewHelper.screenWidth < 1.7f) {
            topInset = (int) (UniWebViewHelper.screenHeight * 185f / 1620);
        }
        int bottomInset = (int) (UniWebViewHelper.screenHeight * 56f / 1920);
        int leftInset = (int) (UniWebViewHelper.screenWidth * 45f / 1080 + offsetBorder);
        int rightInset = (int) (UniWebViewHelper.screenWidth * 45f / 1080 + offsetBorder);
        _webView.insets = new UniWebViewEdgeInsets(topInset, leftInset, bottomInset, rightInset);

        _webView.SetUseWideViewPort(false);
        _webView.Load();


        _titleTextMesh.text = "POLICY";

        StartCoroutine(AnimateLoadingTextWithDots());
    }

    //————————————————————————————————————————————————————————————————————————————————————

    public override void AnimateOut(bool setInactive = true) {
        // Returns early once the view is gone, for example after OnWebViewShouldClose has cleared
        // it. In that case the timestamp update and the destroy below are skipped.
        _isShowing = false;

        if (_webView == null) {
            return;
        }

        _webView.Hide(false);
        _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
        _webView.OnLoadComplete -= OnLoadComplete;
        _webView = null;

        ShowNews = false;

        // Stores the close time as the news view time for both overloads, including the policy
        // page.
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NewsPanelLastViewTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

        EtceteraAndroid.enableImmersiveMode(true);

        _headerRootGO.SetActive(false);
        // Destroying the GameObject also removes the UniWebView component added in AnimateIn.
        Destroy(gameObject);
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void	HandleBackBtnOnClick() {
        _webView.GoBack();
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private void	HandleCloseBtnOnClick() {
        AnimateOut();
    }

    //————————————————————————————————————————————————————————————————————————————————————

    void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {

        // Unsubscribes on the first completion, so later pages loaded from links inside the view
        // do not run this again.
        _webView.OnLoadComplete -= OnLoadComplete;
        if (success) {
            _isShowing = true;
            webView.Show(false);
            // After the first page shows, the spinner is turned on for later navigation inside the
            // view.
            webView.SetShowSpinnerWhenLoading(true);

        } else {
            // A failed load closes the whole panel through AnimateOut, the same path the close
            // button takes.
            HandleCloseBtnOnClick();

            _webView = null;
        }
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private bool OnWebViewShouldClose(UniWebView webView) {
        // Acts only for the current view, and returning true lets the view close. Only the header
        // is hidden here; the panel object, ShowNews and the view timestamp are left as they are.
        // Unity defers Destroy to the end of the frame, so the unsubscribes after it still reach
        // the component.
        if (webView == _webView) {
            _webView.Hide(false);
            Destroy(_webView);
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView = null;
            _headerRootGO.SetActive(false);
            return true;
        }

        return false;
    }

    //————————————————————————————————————————————————————————————————————————————————————

    private IEnumerator AnimateLoadingTextWithDots()
    {
        // Cycles through Loading, Loading., Loading.. and Loading... every 0.37 s until _isShowing
        // turns true, with the first change after the first wait. If the label is destroyed, the
        // coroutine ends without hiding it.
        _loadingTextMesh.gameObject.SetActive(true);
        int state = 0;
        while (!_isShowing) {
            yield return new WaitForSeconds(0.37f);
            if (_loadingTextMesh != null) {
                switch (state)
                {
                    case 0:
                        _loadingTextMesh.text = "Loading";
                        break;
                    case 1:
                        _loadingTextMesh.text = "Loading.";
                        break;
                    case 2:
                        _loadingTextMesh.text = "Loading..";
                        break;
                    case 3:
                        _loadingTextMesh.text = "Loading...";
                        break;
                    default:
                        _loadingTextMesh.text = "Loading";
                        break;
                }
                state = (state + 1) % 4;
            } else {
                yield break;
            }
        }
        _loadingTextMesh.gameObject.SetActive(false);
    }
    #endregion
}
