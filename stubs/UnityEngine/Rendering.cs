// Stand-in for Unity's cameras, renderers, particles, audio, Canvas, RectTransform and immediate-mode GUI
// (UnityEngine): nothing is drawn or heard; members keep their values. An orthographic camera maps screen pixels
// to world units around its position; a particle system that does not loop stops playing after its duration
// and particle lifetime.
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
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
	}

	public static class GUIUtility
	{
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

	/// <summary>The GUI event being handled; a repaint unless the start or a test sets a key event.</summary>
	public class Event
	{
		public static Event current { get; set; } = new Event();
		public EventType type { get; set; } = EventType.Repaint;
		public KeyCode keyCode { get; set; }
	}
}
