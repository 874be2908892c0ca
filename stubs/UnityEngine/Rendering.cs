// Stand-in for Unity's cameras, renderers, particles, audio, Canvas, RectTransform and immediate-mode GUI
// (UnityEngine): nothing is drawn or heard; members keep their values. An orthographic camera maps screen pixels
// to world units around its position; a particle system that does not loop stops playing after its duration
// and particle lifetime. GUI keeps the labels and textures of the last repaint with their boxes on the screen,
// for the start's screen to list.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled) return c;
				return null;
			}
		}
		/// <summary>Half the view height in world units; by default one world unit per screen pixel.</summary>
		public float orthographicSize { get; set; } = Screen.height / 2f;
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float s = 2f * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * s, c.y + (position.y - Screen.height / 2f) * s, c.z + position.z);
		}
	}

	public class Renderer : Component
	{
		Material materialValue;
		public bool enabled { get; set; } = true;
		public Material material { get { return materialValue ?? (materialValue = new Material()); } set { materialValue = value; } }
		/// <summary>Nothing is drawn: visible while enabled on an active object.</summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		/// <summary>The sprite's box in world space.</summary>
		public Bounds bounds
		{
			get
			{
				Bounds b = sprite != null ? sprite.bounds : new Bounds();
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale.Abs()));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public enum ParticleSystemSimulationSpace { Local, World, Custom }

	public class ParticleSystem : Component
	{
		float playedAt;
		bool playing;

		public float emissionRate { get; set; } = 10f;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public bool isPlaying { get { return playing && (loop || Time.time - playedAt < duration + startLifetime); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { playing = true; playedAt = Time.time; }
		public void Stop() { playing = false; }
		public void Clear() { }
		public void Emit(int count) { }
	}

	public class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public void Play() { }
		public void Stop() { }
	}

	public class Canvas : Behaviour
	{
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIContent
	{
		public string text { get; set; }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		/// <summary>No font metrics here: each character is half the font size wide, a line 1.2 times its height.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13;
			return new Vector2((content.text ?? "").Length * size * 0.5f, size * 1.2f);
		}
	}

	public static class GUI
	{
		// a GUI point p is at offset + scale * p on the screen (GUIUtility.ScaleAroundPivot sets them); groups are in GUI points
		internal static Vector2 scale = new Vector2(1f, 1f), offset;
		static readonly Stack<Rect> groups = new Stack<Rect>();

		/// <summary>What the last repaint drew, for the start's screen: each label's "text" or texture's name with its box
		/// in screen pixels from the top left, cut to its group.</summary>
		public static readonly List<KeyValuePair<string, Rect>> drawn = new List<KeyValuePair<string, Rect>>();

		// before the repaint's OnGUI calls: nothing drawn yet, no group, no scale
		internal static void BeginRepaint()
		{
			drawn.Clear();
			groups.Clear();
			scale = new Vector2(1f, 1f);
			offset = Vector2.zero;
		}

		static void Draw(string what, Rect r)
		{
			if (string.IsNullOrEmpty(what)) return;
			if (groups.Count > 0)
			{
				Rect g = groups.Peek();
				float x = Mathf.Max(g.x + r.x, g.x), y = Mathf.Max(g.y + r.y, g.y);
				r = new Rect(x, y, Mathf.Min(g.x + r.xMax, g.xMax) - x, Mathf.Min(g.y + r.yMax, g.yMax) - y);
				if (r.width <= 0f || r.height <= 0f) return;
			}
			drawn.Add(new KeyValuePair<string, Rect>(what, new Rect(offset.x + scale.x * r.x, offset.y + scale.y * r.y, scale.x * r.width, scale.y * r.height)));
		}

		public static void BeginGroup(Rect position)
		{
			Rect parent = groups.Count > 0 ? groups.Peek() : new Rect();
			groups.Push(new Rect(parent.x + position.x, parent.y + position.y, position.width, position.height));
		}
		public static void EndGroup() { groups.Pop(); }
		/// <summary>The text's own box: its size at the style's font size, within the position.</summary>
		public static void Label(Rect position, string text, GUIStyle style)
		{
			Vector2 size = style.CalcSize(new GUIContent(text));
			Draw(string.IsNullOrEmpty(text) ? null : "\"" + text + "\"", new Rect(position.x, position.y, Mathf.Min(size.x, position.width), Mathf.Min(size.y, position.height)));
		}
		public static void DrawTexture(Rect position, Texture image) { Draw(image.name, position); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Draw(image.name, position); }
	}

	public static class GUIUtility
	{
		/// <summary>Scales what is drawn next around the pivot, after the scale already in force.</summary>
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			GUI.offset = new Vector2(pivotPoint.x + scale.x * (GUI.offset.x - pivotPoint.x), pivotPoint.y + scale.y * (GUI.offset.y - pivotPoint.y));
			GUI.scale = new Vector2(scale.x * GUI.scale.x, scale.y * GUI.scale.y);
		}
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

	/// <summary>The GUI event being handled: the engine's loop sets a key event for each key that went down or up, then a repaint.</summary>
	public class Event
	{
		public static Event current { get; set; } = new Event();
		public EventType type { get; set; } = EventType.Repaint;
		public KeyCode keyCode { get; set; }
	}
}
