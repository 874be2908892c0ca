/*
 * Moves and zooms a tk2d camera from input: a two-finger pinch scales its ZoomFactor, while one
 * finger or the left mouse button (in the editor) drags its local position, and letting go of a
 * fast drag adds a fling. Each Update runs zooming before panning. Both steps only set target
 * values, then ease the camera toward them. The pan target is clamped to a box built from the
 * bounds, the native resolution, the current zoom and the position captured in Start, so Start
 * must run before PanTo or Reset rely on those values. Panning pauses while a panel, the left bar
 * or the full-frame chat is showing; zooming pauses only for panels.
 */
using UnityEngine;

public class CameraPinchZoom : SolvaraMonoSingleton<CameraPinchZoom> {
	
	[SerializeField] private tk2dCamera _tk2dCamera;
	[SerializeField] private tk2dUIItem _dragUIItem;
	[SerializeField] private BoxCollider _dragCollider;
	
	/// <summary>
	/// Size of the pannable area in world units; any excess over the native resolution extends the
	/// pan limit by that much.
	/// </summary>
	[SerializeField] private float _boundsX;
	[SerializeField] private float _boundsY;
	
	/// <summary>
	/// Captured in Start; Reset returns here, and the upper pan limits are measured from it.
	/// </summary>
	private Vector3 _cameraOffsetOnStart;
	private float _zoomFactorOnStart;
	
	// Camera Panning
	private bool _isPanning;
	private int _panTouchId0;
	/// <summary>
	/// Camera position and screen point at the start of a drag; each frame the offset is measured
	/// against these anchors, not frame to frame.
	/// </summary>
	private Vector2 _initPanCameraWorldPos;
	private Vector3 _targetPanCameraWorldPos;
	private Vector2 _initPanTouchPos;
	/// <summary>
	/// The last two screen points recorded while dragging, newest in Frame1; on release they give
	/// the fling velocity, and they are zeroed whenever no drag is active.
	/// </summary>
	private Vector3 _prevFrame1PanCameraTouchPos;
	private Vector3 _prevFrame2PanCameraTouchPos;
	
	// Camera Zooming
	public float MinScaleFactor = 1.0f;
	public float MaxScaleFactor = 2.5f;
	private bool _isZooming;
	private float _initZoomDist;
	private float _initZoomFactor;
	private float _targetZoomFactor;
	private int _zoomTouchId0;
	private int _zoomTouchId1;
	
	public void SetBounds(float x, float y) 
	{
		_boundsX = x;
		_boundsY = y;
		_dragCollider.size = new Vector3(x, y, 1.0f);
		// Centering at half the size makes the box span from the local origin to (x, y) instead of
		// around it.
		_dragCollider.center = _dragCollider.size / 2f;
	}
	
	public void SetZoom(float min, float max) 
	{
		MinScaleFactor = min;
		MaxScaleFactor = max;
	}
	
	public void Reset(bool immediate = false) 
	{
		// Without immediate, only the zoom target changes; UpdateZooming eases toward it, and the
		// position stays put.
		_targetZoomFactor = _zoomFactorOnStart;
		if (immediate) 
		{
			_tk2dCamera.ZoomFactor = _targetZoomFactor;
			_tk2dCamera.transform.localPosition = _cameraOffsetOnStart;
		}
	}
	
	public void PanTo(Vector2 worldPos, bool immediate = false) 
	{
		_targetPanCameraWorldPos = worldPos;
		_targetPanCameraWorldPos.z = _tk2dCamera.transform.localPosition.z;
		
		if (immediate) 
		{
			float boundsXDiff = _boundsX - _tk2dCamera.nativeResolutionWidth;
			float boundsYDiff = _boundsY - _tk2dCamera.nativeResolutionHeight;
			// Example: native width 1024 at zoom 2 gives (1024 - 512) / 2 = 256; with _boundsX
			// 1536 the diff is 512, so x may reach start x + 768.
			float maxPanX = (_tk2dCamera.nativeResolutionWidth - _tk2dCamera.nativeResolutionWidth / _tk2dCamera.ZoomFactor)/2f + boundsXDiff;
			float maxPanY = (_tk2dCamera.nativeResolutionHeight - _tk2dCamera.nativeResolutionHeight / _tk2dCamera.ZoomFactor)/2f + boundsYDiff;
			// The lower limit is half the native size, not an offset from the start position.
			_targetPanCameraWorldPos.x = Mathf.Clamp(_targetPanCameraWorldPos.x, _tk2dCamera.nativeResolutionWidth / 2, _cameraOffsetOnStart.x + maxPanX);
			_targetPanCameraWorldPos.y = Mathf.Clamp(_targetPanCameraWorldPos.y, _tk2dCamera.nativeResolutionHeight / 2, _cameraOffsetOnStart.y + maxPanY);
			_targetPanCameraWorldPos.z = _tk2dCamera.transform.localPosition.z;
			_tk2dCamera.transform.localPosition = _targetPanCameraWorldPos;
		}
	}
	
	void Start() 
	{
		_targetZoomFactor = _tk2dCamera.ZoomFactor;
		_zoomFactorOnStart = _tk2dCamera.ZoomFactor;
		_targetPanCameraWorldPos = _tk2dCamera.transform.localPosition;
		_cameraOffsetOnStart = _tk2dCamera.transform.localPosition;
	}
	
	void Update() 
	{
		UpdateZooming();
		UpdatePanning();
	}
	
	private void UpdatePanning() 
	{
		// && binds tighter than ||, so the first test is "not in editor and no touches"; any true
		// term ends or blocks the drag.
		if (!Application.isEditor && Input.touchCount < 1 || NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0] || 
			(Application.isEditor && !Input.GetMouseButton(0)) || SolvaraMonoSingleton<MainMenuTopBar>.Instance.IsLeftBarActive || SolvaraMonoSingleton<ChatInterface>.Instance.IsFullFrameShowing) 
		{
			if (_isPanning) 
			{
				// Older sample minus newer gives the same sign as the drag offset, so the fling
				// continues the drag. Example: 30 units in 0.02 s is 30 / 0.02 / 15 = 100 units,
				// and the fling is capped at 250.
				Vector2 currWorldPos = _tk2dCamera.ScreenCamera.ScreenToWorldPoint(_prevFrame2PanCameraTouchPos);
				Vector2 prevWorldPos = _tk2dCamera.ScreenCamera.ScreenToWorldPoint(_prevFrame1PanCameraTouchPos);
				Vector3 worldPosDiff = currWorldPos - prevWorldPos;
				if (worldPosDiff.sqrMagnitude > 500) 
				{
					_targetPanCameraWorldPos += Vector3.ClampMagnitude((worldPosDiff / Time.deltaTime) / 15f, 250f);
				}
			}
			_prevFrame1PanCameraTouchPos = Vector3.zero;
			_prevFrame2PanCameraTouchPos = Vector3.zero;
			_isPanning = false;
		} 
		else 
		{
			if (Input.touchCount > 0) 
			{
				// A new first finger restarts the drag from its own point, so the camera does not
				// jump.
				if (Input.GetTouch(0).fingerId != _panTouchId0) 
				{
					_isPanning = false;
				}
			}
			
			if (!_isPanning) 
			{
				_isPanning = true;
				if (Input.touchCount > 0) 
				{
					_initPanTouchPos = Input.GetTouch(0).position;
				}
				else 
				{
					_initPanTouchPos = Input.mousePosition;
				}
				_initPanCameraWorldPos = _tk2dCamera.transform.localPosition;
				_targetPanCameraWorldPos = _tk2dCamera.transform.localPosition;
			
				if (Input.touchCount > 0) 
				{
					_panTouchId0 = Input.GetTouch(0).fingerId;
				}
			} 
			else 
			{
				Vector2 initWorldPos = _tk2dCamera.ScreenCamera.ScreenToWorldPoint(_initPanTouchPos);
				Vector2 currTouchPos = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
				Vector2 currWorldPos = _tk2dCamera.ScreenCamera.ScreenToWorldPoint(currTouchPos);
				
				// Anchor minus current moves the camera against the finger, so content follows it;
				// a squared distance of 500 (about 22.4 units) is a dead zone that taps do not
				// cross.
				Vector2 worldPosDiff = initWorldPos - currWorldPos;
				if (worldPosDiff.sqrMagnitude > 500) 
				{
					_targetPanCameraWorldPos = _initPanCameraWorldPos + worldPosDiff; 
					
					_prevFrame2PanCameraTouchPos = _prevFrame1PanCameraTouchPos;
					_prevFrame1PanCameraTouchPos = currTouchPos;
					
					if (_dragUIItem != null) 
					{
						// Clears presses held by children of the drag item once a drag takes
						// effect.
						tk2dUIManager.Instance.OverrideClearAllChildrenPresses(_dragUIItem); 
					}
				}
			}
		}
		
		// Runs every frame, even when idle, so a zoom change also pulls an out-of-range camera
		// back inside.
		float boundsXDiff = _boundsX - _tk2dCamera.nativeResolutionWidth;
		float boundsYDiff = _boundsY - _tk2dCamera.nativeResolutionHeight;
		float maxPanX = (_tk2dCamera.nativeResolutionWidth - _tk2dCamera.nativeResolutionWidth / _tk2dCamera.ZoomFactor)/2f + boundsXDiff;
		float maxPanY = (_tk2dCamera.nativeResolutionHeight - _tk2dCamera.nativeResolutionHeight / _tk2dCamera.ZoomFactor)/2f + boundsYDiff;
		_targetPanCameraWorldPos.x = Mathf.Clamp(_targetPanCameraWorldPos.x, _tk2dCamera.nativeResolutionWidth / 2, _cameraOffsetOnStart.x + maxPanX);
		_targetPanCameraWorldPos.y = Mathf.Clamp(_targetPanCameraWorldPos.y, _tk2dCamera.nativeResolutionHeight / 2, _cameraOffsetOnStart.y + maxPanY);
		_targetPanCameraWorldPos.z = _tk2dCamera.transform.localPosition.z;
		// Eases 10 × deltaTime of the remaining distance per frame, about a sixth at 60 fps.
		_tk2dCamera.transform.localPosition = Vector3.Lerp(_tk2dCamera.transform.localPosition, _targetPanCameraWorldPos, Time.deltaTime * 10f); 
	}
	
	private void UpdateZooming() 
	{
		if (Input.touchCount < 2 || NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0]) 
		{
			_isZooming = false;
		} 
		else 
		{
			// Changed finger ids re-anchor the pinch rather than reuse the old distance.
			if (Input.GetTouch(0).fingerId != _zoomTouchId0 || Input.GetTouch(1).fingerId != _zoomTouchId1) 
			{
				_isZooming = false;
			}
		
			if (!_isZooming) 
			{
				_isZooming = true;
				_initZoomDist = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
				_initZoomFactor = _tk2dCamera.ZoomFactor;
				_targetZoomFactor = _tk2dCamera.ZoomFactor;
				_zoomTouchId0 = Input.GetTouch(0).fingerId;
				_zoomTouchId1 = Input.GetTouch(1).fingerId;
				if (_dragUIItem != null) 
				{
					tk2dUIManager.Instance.OverrideClearAllChildrenPresses(_dragUIItem); 
				}
			} 
			else 
			{
				float zoomDist = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
				// Scale follows the ratio of finger spread: from 200 px at factor 1 to 300 px
				// gives 1.5.
				_targetZoomFactor = _initZoomFactor * zoomDist / _initZoomDist;
				_targetZoomFactor = Mathf.Clamp(_targetZoomFactor, MinScaleFactor, MaxScaleFactor);
			}
		}
		
		// Editor arrow keys nudge the target by 0.01 per frame, even while panels are open.
		if (Application.isEditor) 
		{
			if (Input.GetKey(KeyCode.UpArrow)) 
			{
				_targetZoomFactor += 0.01f;
			}
			if (Input.GetKey(KeyCode.DownArrow)) 
			{
				_targetZoomFactor -= 0.01f;
			}
		}
		
		// Clamped again so key nudges also respect the limits; then eased at 15 × deltaTime.
		_targetZoomFactor = Mathf.Clamp(_targetZoomFactor, MinScaleFactor, MaxScaleFactor);
		_tk2dCamera.ZoomFactor = Mathf.Lerp(_tk2dCamera.ZoomFactor, _targetZoomFactor, Time.deltaTime * 15f);
	}
}
