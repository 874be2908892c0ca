// Stand-in for Unity's Input, Touch, Screen and TouchScreenKeyboard (UnityEngine): state that the start or a test
// sets (nothing pressed by default); a press or release counts as "Down"/"Up" in the next frame run only, and a key's
// also comes to OnGUI in that frame as a key event.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
	}

	public static class Input
	{
		// per key or mouse button: the frame it went down and the frame it went up (held in between)
		static readonly Dictionary<object, int[]> frames = new Dictionary<object, int[]>();

		public static Vector3 mousePosition { get; set; }
		/// <summary>Set by the start or a test: the fingers on the screen.</summary>
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>Presses (down true) or releases a key from the next frame run on; GetKeyDown/GetKeyUp answer true in that frame only.</summary>
		public static void SetKey(KeyCode key, bool down) { Set(key, down); }
		/// <summary>A tap: down during the next frame run, up in the frame after it.</summary>
		public static void PressKey(KeyCode key) { frames[key] = new[] { Time.frameCount, Time.frameCount + 1 }; }
		public static void SetMouseButton(int button, bool down) { Set(button, down); }
		public static void ResetState() { frames.Clear(); mousePosition = Vector3.zero; touches = new Touch[0]; }

		// Time.frameCount counts up at the end of a frame, so between frames it is the number of the frame that runs next
		static void Set(object k, bool down)
		{
			if (down == Held(k)) return;
			if (down) frames[k] = new[] { Time.frameCount, int.MaxValue }; else frames[k][1] = Time.frameCount;
		}
		static int[] Of(object k) { int[] f; return frames.TryGetValue(k, out f) ? f : new[] { -1, -1 }; }
		static bool Held(object k) { int[] f = Of(k); return f[0] <= Time.frameCount && Time.frameCount < f[1]; }

		public static bool GetKey(KeyCode key) { return Held(key); }
		public static bool GetKeyDown(KeyCode key) { return Of(key)[0] == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return Of(key)[1] == Time.frameCount; }
		public static bool GetMouseButton(int button) { return Held(button); }
		public static bool GetMouseButtonDown(int button) { return Of(button)[0] == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return Of(button)[1] == Time.frameCount; }

		/// <summary>The GUI events of this frame: a KeyDown for each key that went down in it, a KeyUp for each that went up.</summary>
		internal static List<Event> KeyEvents()
		{
			var events = new List<Event>();
			foreach (KeyValuePair<object, int[]> k in frames)
				if (k.Key is KeyCode && (k.Value[0] == Time.frameCount || k.Value[1] == Time.frameCount))
					events.Add(new Event { type = k.Value[0] == Time.frameCount ? EventType.KeyDown : EventType.KeyUp, keyCode = (KeyCode)k.Key });
			return events;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	/// <summary>The on-screen keyboard: no device keyboard shows; text and done are set by whoever types.</summary>
	public class TouchScreenKeyboard
	{
		static TouchScreenKeyboard opened;
		public static bool visible { get; set; }
		/// <summary>The keyboard on the screen (the last one opened, while visible): the one the start types into.</summary>
		public static TouchScreenKeyboard shown { get { return visible ? opened : null; } }
		public string text { get; set; }
		public bool done { get; set; }
		public bool wasCanceled { get; set; }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			visible = true;
			return opened = new TouchScreenKeyboard { text = text };
		}
	}
}
