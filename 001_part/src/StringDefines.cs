/// <summary>
/// Holds the GameObject names and file paths that the demo scene code compares against, so
/// TestMelveLor.Awake and TrackingScreenHandler.Awake match child names with these fields instead
/// of literals. Every field is public static and not readonly. If an object in the scene is renamed
/// without changing its field here, the lookup finds nothing and the handler field it would fill
/// keeps its default null.
/// </summary>
public class StringDefines {
	public StringDefines()
	{
	}
	
	/// <summary>
	/// Names of the demo panels under pnContent; TestMelveLor maps each one to its handler
	/// component by this name.
	/// </summary>
	public static string spnTracking = "pnTracking";
	/// <summary>
	/// Each of these names must equal a direct child of pnContent, because TestMelveLor.Awake looks
	/// no deeper than that.
	/// </summary>
	public static string spnPaymentGateway = "pnPaymentGateway";
	public static string spnAccountAPIs = "pnAccountAPIs";
	public static string spnTransactionAPIs = "pnTransactionAPIs";
	public static string spnGameAPIs = "pnGameAPIs";
	public static string spnVersionChangeLog = "pnVersionChangeLog";
	
	/// <summary>
	/// TestMelveLor.Awake uses this name twice: once for a direct child of the canvas, and again
	/// for that child's own child carrying the ResultTextHandler.
	/// </summary>
	public static string stxtCallAPIsResult = "txtCallAPIsResult";
	
	/// <summary>
	/// TrackingScreenHandler shows exactly one of these two panels at a time.
	/// </summary>
	public static string sPnContentWhenPlaygoundNotInitYet = "pnContentWhenPlaygoundNotInitYet";
	public static string sPnContentWhenPlaygoundInited = "pnContentWhenPlaygoundInited";
	
	public static string stgDevServer = "tgDevServer";
	public static string stgLiveServer = "tgLiveServer";
	
	public static string sddGUID = "ddGUID";
	public static string sifNewGID = "ifNewGID";
	
	public static string stxtAppInfo = "txtAppInfo";
	public static string sbtnPlaygroundInit = "btnPlaygroundInit";
	public static string sbtnLogin = "btnLogin";
	public static string stxtGUID = "txtGUID";
	
	public static string spnContent = "pnContent";
	public static string sScrollView = "ScrollView";
	public static string sViewport = "Viewport";
	public static string sContent = "Content";

	
	public static string spnAccount = "pnAccount";
	public static string stxtAccount = "txtAccount";
	public static string stxtEmail = "txtEmail";
	
	public static string spnServerInfo = "pnServerInfo";
	public static string stgServerType = "tgServerType";
	
	public static string slblGameID = "lblGameID";
	
	public static string sbtnLogOut = "btnLogOut";
	
	public static string spnEventTrackingActions = "pnEventTrackingActions";
	
	public static string stxtNewScreenName = "txtNewScreenName";
	
	public static string stxtLevelName = "txtLevelName";
	public static string stxtLevelNumber = "txtLevelNumber";
	
	public static string stxtName = "txtName";
	public static string stxtReward = "txtReward";
	
	public static string sGUID_listPathAndNameInit = "Assets/Resources/GUID_list.txt";
	public static string sGUID_FileNameInDevice = "/GUID_list.txt";
}
