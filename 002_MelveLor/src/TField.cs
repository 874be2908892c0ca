using UnityEngine;

namespace MelveLor
{
	/// <summary>
	/// A one-line text field of the login and register screens. The owner screen places it (x, y,
	/// width, height, cmY for its scroll), calls Update each frame, passes keys to keyPressed while it
	/// has the focus and paints paintedText itself. Only one field has the focus at a time.
	/// </summary>
	public class TField : IKbAction
	{
		public static int TEXT_GAP_X = 10;

		private static TField focused;

		public int x;

		public int y;

		public int width;

		public int height;

		public int cmY;

		/// <summary>
		/// Zero or less: shifts the text left so the caret stays inside the field.
		/// </summary>
		public int offsetX;

		public int caretPos;

		public bool showSubTextField;

		public bool autoScaleScreen;

		/// <summary>
		/// The hint shown while the field is empty.
		/// </summary>
		public string sDefaust;

		/// <summary>
		/// The text as shown: one '*' per character for ipKeyboard.PASS.
		/// </summary>
		public string paintedText = string.Empty;

		public IChatable parentScr;

		/// <summary>
		/// Performed when the text is finished (Return, or the system keyboard's done).
		/// </summary>
		public IAction action;

		private string text = string.Empty;

		private int inputType;

		private int maxTextLenght = 500;

		public TField(string sDefaust, IChatable parentScr, IAction action)
		{
			this.sDefaust = sDefaust;
			this.parentScr = parentScr;
			this.action = action;
		}

		public void setFocus(bool isFocus)
		{
			if (isFocus)
			{
				TField.focused = this;
			}
			else if (TField.focused == this)
			{
				TField.focused = null;
			}
		}

		public bool isFocused()
		{
			return TField.focused == this;
		}

		/// <summary>
		/// ipKeyboard.TEXT, NUMBERIC (digits only) or PASS (masked).
		/// </summary>
		public void setIputType(int type)
		{
			this.inputType = type;
			this.setText(this.text);
		}

		public void setMaxTextLenght(int max)
		{
			this.maxTextLenght = max;
		}

		public string getText()
		{
			return this.text;
		}

		/// <summary>
		/// Puts the caret at the end.
		/// </summary>
		public void setText(string st)
		{
			this.text = st;
			this.caretPos = st.Length;
			this.updatePaintedText();
		}

		/// <summary>
		/// A click on the field takes the focus (and opens the system keyboard on a phone); a click
		/// elsewhere drops it.
		/// </summary>
		public void Update()
		{
			if (!CanvasBraroLin.isPointerClick)
			{
				return;
			}
			if (CanvasBraroLin.IsPoint(this.x, this.y - this.cmY, this.width, this.height))
			{
				CanvasBraroLin.isPointerClick = false;
				this.setFocus(true);
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					ipKeyboard.openKeyBoard(this.sDefaust, this.inputType, this.text, this, false);
				}
			}
			else
			{
				this.setFocus(false);
			}
		}

		/// <summary>
		/// The system keyboard's text replaces the field's.
		/// </summary>
		public void perform(string st)
		{
			this.setText(st);
			if (this.action != null)
			{
				this.action.perform();
			}
		}

		/// <summary>
		/// Takes MyKeyMap codes: a character is inserted at the caret (up to the maximum length),
		/// Backspace (-8) deletes before it, Left (-3) and Right (-4) move it, Return (-5) finishes.
		/// </summary>
		public void keyPressed(int keyCode)
		{
			if (keyCode == -8 && this.caretPos > 0)
			{
				this.text = this.text.Remove(this.caretPos - 1, 1);
				this.caretPos--;
			}
			else if (keyCode == -3 && this.caretPos > 0)
			{
				this.caretPos--;
			}
			else if (keyCode == -4 && this.caretPos < this.text.Length)
			{
				this.caretPos++;
			}
			else if (keyCode == -5)
			{
				this.setFocus(false);
				if (this.action != null)
				{
					this.action.perform();
				}
			}
			else if (keyCode > 0 && this.text.Length < this.maxTextLenght && (this.inputType != ipKeyboard.NUMBERIC || char.IsDigit((char)keyCode)))
			{
				this.text = this.text.Insert(this.caretPos, ((char)keyCode).ToString());
				this.caretPos++;
			}
			this.updatePaintedText();
		}

		private void updatePaintedText()
		{
			this.paintedText = (this.inputType == ipKeyboard.PASS) ? new string('*', this.text.Length) : this.text;
			int caretX = CanvasBraroLin.fontBook17.getWidth(this.paintedText.Substring(0, this.caretPos));
			this.offsetX = Mathf.Min(0, this.width - 2 * TField.TEXT_GAP_X - caretX);
		}
	}
}
