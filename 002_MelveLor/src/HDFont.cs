using System.Collections.Generic;
using UnityEngine;

namespace MelveLor
{
	/// <summary>
	/// A FontX over a font loaded from Resources, drawn through MyGraphics at a fixed pixel size.
	/// </summary>
	public class HDFont : FontX
	{
		private GUIStyle style = new GUIStyle();

		private int size;

		private int offsetX;

		private int offsetY;

		/// <summary>
		/// type is the FontStyle (0 normal, 1 bold); offsetX and offsetY shift everything drawn.
		/// </summary>
		public HDFont(int type, string path, int size, int offsetX, int offsetY)
		{
			this.style.font = Resources.Load<Font>(path);
			this.style.fontSize = size;
			this.style.fontStyle = (FontStyle)type;
			this.size = size;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
		}

		/// <summary>
		/// align is FontX.LEFT, RIGHT or CENTER around x. Colours are packed 0xRRGGBB; typeBorder 1 first
		/// draws the text in colorBorder one pixel down and right.
		/// </summary>
		public void DrawString(MyGraphics g, string st, int x, int y, int align, int color, int colorBorder, int typeBorder)
		{
			if (align == FontX.CENTER)
			{
				x -= this.getWidth(st) / 2;
			}
			else if (align == FontX.RIGHT)
			{
				x -= this.getWidth(st);
			}
			if (typeBorder == 1)
			{
				this.style.normal.textColor = HDFont.ToColor(colorBorder);
				g.drawString(st, x + this.offsetX + 1, y + this.offsetY + 1, this.style, CanvasBraroLin.w);
			}
			this.style.normal.textColor = HDFont.ToColor(color);
			g.drawString(st, x + this.offsetX, y + this.offsetY, this.style, CanvasBraroLin.w);
		}

		public override int getWidth(string st)
		{
			return (int)this.style.CalcSize(new GUIContent(st)).x;
		}

		public override int getHeight()
		{
			return this.size;
		}

		/// <summary>
		/// Breaks src at spaces into lines no wider than lineWidth; a single word wider than that keeps a
		/// line of its own. Empty text gives one empty line.
		/// </summary>
		public override string[] splitFontBStrInLine(string src, int lineWidth)
		{
			List<string> lines = new List<string>();
			string line = string.Empty;
			foreach (string word in src.Split(' '))
			{
				string next = (line.Length == 0) ? word : (line + " " + word);
				if (line.Length > 0 && this.getWidth(next) > lineWidth)
				{
					lines.Add(line);
					line = word;
				}
				else
				{
					line = next;
				}
			}
			lines.Add(line);
			return lines.ToArray();
		}

		private static Color ToColor(int rgb)
		{
			return new Color((float)((rgb >> 16) & 0xff) / 255f, (float)((rgb >> 8) & 0xff) / 255f, (float)(rgb & 0xff) / 255f);
		}
	}
}
