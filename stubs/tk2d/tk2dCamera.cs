// Stand-in for 2D Toolkit's cameras (tk2d): tk2dCamera (native resolution, zoom, the world rectangle on screen,
// its Unity camera), tk2dCameraAnchor (sticks to the upper left of the screen) and tk2dUICamera (marks a UI camera).
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static tk2dCamera instance;

	/// <summary>The scene's tk2d camera; one is made when there is none.</summary>
	public static tk2dCamera Instance
	{
		get
		{
			if (!instance) instance = FindObjectOfType<tk2dCamera>();
			if (!instance) instance = new GameObject("tk2dCamera").AddComponent<tk2dCamera>();
			return instance;
		}
	}

	public int nativeResolutionWidth = 1080, nativeResolutionHeight = 1920;
	public float ZoomFactor = 1f;

	/// <summary>A tk2d camera sits on a Unity camera (Camera.main).</summary>
	void Awake()
	{
		if (!GetComponent<Camera>()) gameObject.AddComponent<Camera>();
	}

	/// <summary>The Unity camera on the object, sized to show ScreenExtents.</summary>
	public Camera ScreenCamera
	{
		get
		{
			Camera camera = GetComponent<Camera>();
			if (!camera) camera = gameObject.AddComponent<Camera>();
			camera.orthographicSize = ScreenExtents.height / 2f;
			return camera;
		}
	}

	/// <summary>The world rectangle the screen shows, centred on the camera: the native width over the zoom, the
	/// height from the screen's aspect.</summary>
	public Rect ScreenExtents
	{
		get
		{
			float width = nativeResolutionWidth / ZoomFactor;
			float height = Screen.width > 0 ? width * Screen.height / Screen.width : nativeResolutionHeight / ZoomFactor;
			Vector3 position = transform.position;
			return new Rect(position.x - width / 2f, position.y - height / 2f, width, height);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public tk2dUICamera AnchorCamera { get; set; }

	/// <summary>Moves the anchor to the upper left corner of its camera's screen, keeping its depth.</summary>
	public void ForceUpdateTransform()
	{
		tk2dCamera camera = AnchorCamera ? AnchorCamera.GetComponent<tk2dCamera>() : null;
		Rect extents = (camera ? camera : tk2dCamera.Instance).ScreenExtents;
		transform.position = new Vector3(extents.xMin, extents.yMax, transform.position.z);
	}
}

public class tk2dUICamera : MonoBehaviour { }
