/*
 * Unity component that drives the canvas. Awake creates the graphics, the canvas and the global
 * images and selects English. Each frame, mouse input becomes canvas pointer events before the
 * canvas Update and UpdateKey run, so screens see this frame's clicks. OnGUI forwards mapped key
 * events and paints on Repaint.
 */
using UnityEngine;

namespace MelveLor
{
	public class MainBraroLin : MonoBehaviour
	{
		public static MyGraphics g;

		public static bool isWP;

		public static bool isAndroid;

		public static bool isIOS;

		private void Awake()
		{
			ScaleGUI.initScaleGUI();
			g = new MyGraphics();
			CanvasBraroLin.me = new CanvasBraroLin();
			ResGame.LoadGlobalImg();
			MyLanguage.SetLanguage(MyLanguage.ENG);
		}

		private void OnGUI()
		{
			if (Event.current != null && Event.current.type == EventType.KeyDown)
			{
				int num = MyKeyMap.map(Event.current.keyCode);
				// Keys that map to 0 are ignored.
				if (num != 0)
				{
					CanvasBraroLin.OnKeyPressed(num);
				}
			}
			if (Event.current != null && Event.current.type == EventType.KeyUp)
			{
				int num2 = MyKeyMap.map(Event.current.keyCode);
				if (num2 != 0)
				{
					CanvasBraroLin.OnKeyReleased(num2);
				}
			}
			if (Event.current.type.Equals(EventType.Repaint))
			{
				// scaleH is used for both axes, so the drawing keeps its aspect ratio.
				GUIUtility.ScaleAroundPivot(new Vector2(ScaleGUI.scaleH, ScaleGUI.scaleH), Vector2.zero);
				CanvasBraroLin.me.Paint(g);
			}
		}

		private void Update()
		{
			this.CheckInput();
			CanvasBraroLin.me.Update();
			CanvasBraroLin.me.UpdateKey();
			this.ShowDebugLog();
			ipKeyboard.update();
		}

		private void ShowDebugLog()
		{
			if (Out.showPhoneLog || Out.showPhoneLogError)
			{
				if (Out.listDebug.size() > 0)
				{
					// The log is trimmed by one entry per frame while it holds more than 20
					// entries.
					if (Out.listDebug.size() > 20)
					{
						Out.listDebug.removeElementAt(0);
					}
				}
			}
		}

		private void CheckInput()
		{
			if (Input.GetMouseButton(0))
			{
				Vector3 mousePosition = Input.mousePosition;
				// Unity's mouse y counts up from the bottom, so it is flipped against
				// Screen.height before scaling. Dragged is sent before Pressed in the frame of a
				// new press.
				CanvasBraroLin.PointerDragged((int)ScaleGUI.scaleX(mousePosition.x), (int)ScaleGUI.scaleY((float)Screen.height - mousePosition.y));
			}
			if (Input.GetMouseButtonDown(0))
			{
				Vector3 mousePosition2 = Input.mousePosition;
				CanvasBraroLin.PointerPressed((int)ScaleGUI.scaleX(mousePosition2.x), (int)ScaleGUI.scaleY((float)Screen.height - mousePosition2.y));
			}
			if (Input.GetMouseButtonUp(0))
			{
				Vector3 mousePosition3 = Input.mousePosition;
				CanvasBraroLin.PointerReleased((int)ScaleGUI.scaleX(mousePosition3.x), (int)ScaleGUI.scaleY((float)Screen.height - mousePosition3.y));
			}
		}
	}
}
