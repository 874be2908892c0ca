// Stand-in for TextMesh Pro (TMPro): TextMeshPro keeps its text and style values and estimates its bounds from the
// text (rich-text tags left out) and the font size; TMP_FontAsset, VertexGradient and TextAlignmentOptions as called.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, TopRight }

	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;
		public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
	}

	public class TMP_FontAsset : ScriptableObject
	{
		public Material material = new Material();
	}

	public class TextMeshPro : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
		public VertexGradient colorGradient = new VertexGradient(Color.white);
		public bool enableVertexGradient;
		public TMP_FontAsset font;
		public float fontSize = 36f;
		public TextAlignmentOptions alignment;
		public bool isRightToLeftText;
		/// <summary>Extra space between characters and between lines, in hundredths of the font size.</summary>
		public float characterSpacing, lineSpacing;
		/// <summary>Set when the text is not to be translated.</summary>
		public bool doNotTranslate;

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		void Awake()
		{
			if (!GetComponent<Renderer>()) gameObject.AddComponent<MeshRenderer>();
		}

		/// <summary>Local bounds, centred: the longest line at half the font size a character, one font size a line.</summary>
		public Bounds bounds
		{
			get { return Measure(text); }
		}

		/// <summary>The size the given text would take in this label.</summary>
		public Vector2 GetPreferredValues(string value) { return Measure(value).size; }

		Bounds Measure(string value)
		{
			{
				string[] lines = Regex.Replace(value ?? "", "<[^>]*>", "").Split('\n');
				float width = lines.Max(l => l.Length) * fontSize * (0.5f + characterSpacing / 100f);
				float height = lines.Length * fontSize * (1f + lineSpacing / 100f);
				return new Bounds(Vector3.zero, new Vector3(Mathf.Max(width, 0f), Mathf.Max(height, 0f), 0f));
			}
		}

		/// <summary>The bounds always follow the current text, so there is no mesh to rebuild.</summary>
		public void ForceMeshUpdate() { }
	}
}
