// Stand-in for Unity's asset types (UnityEngine): TextAsset (text and bytes of a Resources file) and blank
// placeholders for art (sprites, textures of 1x1, silent audio, fonts, materials, shaders, meshes).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] data) { this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
	}

	public class Sprite : Object
	{
		// a blank sprite is 100x100 pixels, as the tk2d stand-in's blank sprites are
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f)); } }
	}

	public class Texture : Object
	{
		internal int widthValue = 1, heightValue = 1;
		public int width { get { return widthValue; } }
		public int height { get { return heightValue; } }
	}

	public class Texture2D : Texture
	{
		Color[] pixels = new Color[1];
		Texture2D() { }
		public Texture2D(int width, int height)
		{
			widthValue = width;
			heightValue = height;
			pixels = new Color[width * height];
		}
		public void SetPixel(int x, int y, Color color) { pixels[y * widthValue + x] = color; }
		/// <summary>
		/// Does nothing in this stub, while Unity's Apply uploads the changed pixels to the
		/// graphics card.
		/// </summary>
		public void Apply() { }
		/// <summary>Nothing is drawn here, so the screen reads as it stands in the texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		/// <summary>The pixels as an 8-bit RGBA PNG.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new System.IO.MemoryStream();
			for (int y = heightValue - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < widthValue; x++)
				{
					Color c = pixels[y * widthValue + x];
					foreach (float v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255));
				}
			}
			var idat = new System.IO.MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(idat, System.IO.Compression.CompressionLevel.Optimal, true)) raw.WriteTo(z);
			var png = new System.IO.MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, widthValue);
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(new System.Span<byte>(header, 4, 4), heightValue);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", idat.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(System.IO.Stream png, string type, byte[] data)
		{
			byte[] head = new byte[8];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Linq.Enumerable.Concat(System.Linq.Enumerable.Skip(head, 4), data))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			byte[] tail = new byte[4];
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
			png.Write(head); png.Write(data); png.Write(tail);
		}
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Always 0 in this stub, unlike Unity, where it is the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}
	public class Font : Object { }
	public class Mesh : Object { }

	public class Material : Object
	{
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Gives a new shader for any name in this stub, while Unity returns null when no shader
		/// has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
