/*
 * Maps Unity KeyCode values to integer key codes through a static Hashtable that the static
 * constructor fills once. Letters map to lowercase ASCII (A to 97, Z to 122), digits and
 * punctuation map to their ASCII characters, and Space maps to 32. Arrows, Return, Backspace, F1
 * and F2 get negative codes.
 */
using System.Collections;
using UnityEngine;

namespace MelveLor
{

	public class MyKeyMap
	{
		private static Hashtable h;

		/// <summary>
		/// Runs once, before the first use of map; Hashtable.Add would throw if a KeyCode were
		/// listed twice.
		/// </summary>
		static MyKeyMap ()
		{
			h = new Hashtable ();
			h.Add(KeyCode.A, 97);
			h.Add(KeyCode.B, 98);
			h.Add(KeyCode.C, 99);
			h.Add(KeyCode.D, 100);
			h.Add(KeyCode.E, 101);
			h.Add(KeyCode.F, 102);
			h.Add(KeyCode.G, 103);
			h.Add(KeyCode.H, 104);
			h.Add(KeyCode.I, 105);
			h.Add(KeyCode.J, 106);
			h.Add(KeyCode.K, 107);
			h.Add(KeyCode.L, 108);
			h.Add(KeyCode.M, 109);
			h.Add(KeyCode.N, 110);
			h.Add(KeyCode.O, 111);
			h.Add(KeyCode.P, 112);
			h.Add(KeyCode.Q, 113);
			h.Add(KeyCode.R, 114);
			h.Add(KeyCode.S, 115);
			h.Add(KeyCode.T, 116);
			h.Add(KeyCode.U, 117);
			h.Add(KeyCode.V, 118);
			h.Add(KeyCode.W, 119);
			h.Add(KeyCode.X, 120);
			h.Add(KeyCode.Y, 121);
			h.Add(KeyCode.Z, 122);
			h.Add(KeyCode.Alpha0, 48);
			h.Add(KeyCode.Alpha1, 49);
			h.Add(KeyCode.Alpha2, 50);
			h.Add(KeyCode.Alpha3, 51);
			h.Add(KeyCode.Alpha4, 52);
			h.Add(KeyCode.Alpha5, 53);
			h.Add(KeyCode.Alpha6, 54);
			h.Add(KeyCode.Alpha7, 55);
			h.Add(KeyCode.Alpha8, 56);
			h.Add(KeyCode.Alpha9, 57);
			h.Add(KeyCode.Space, 32);
			h.Add(KeyCode.F1, -21);
			h.Add(KeyCode.F2, -22);
			h.Add(KeyCode.UpArrow, -1);
			h.Add(KeyCode.DownArrow, -2);
			h.Add(KeyCode.LeftArrow, -3);
			h.Add(KeyCode.RightArrow, -4);
			h.Add(KeyCode.Backspace, -8);
			h.Add(KeyCode.Return, -5);
			h.Add(KeyCode.Period, 46);
			h.Add(KeyCode.At, 64);
			h.Add(KeyCode.Exclaim, 33);
			h.Add(KeyCode.Hash, 35);
			h.Add(KeyCode.Dollar, 36);
			h.Add(KeyCode.Ampersand, 38);
			h.Add(KeyCode.LeftParen, 40);
			h.Add(KeyCode.RightParen, 41);
			h.Add(KeyCode.Asterisk, 42);
			h.Add(KeyCode.Plus, 43);
			h.Add(KeyCode.Minus, 45);
			h.Add(KeyCode.Slash, 47);
			h.Add(KeyCode.Colon, 58);
			h.Add(KeyCode.Semicolon, 59);
			h.Add(KeyCode.Less, 60);
			h.Add(KeyCode.Equals, 61);
			h.Add(KeyCode.Greater, 62);
			h.Add(KeyCode.Question, 63);
			h.Add(KeyCode.LeftBracket, 91);
			h.Add(KeyCode.RightBracket, 93);
			h.Add(KeyCode.Caret, 94);
			h.Add(KeyCode.Underscore, 95);
			h.Add(KeyCode.BackQuote, 96);
		}

		/// <summary>
		/// Returns the code for k, or 0 for any key not in the table, so 0 means unmapped. For
		/// example, KeyCode.A gives 97 and KeyCode.Tab gives 0.
		/// </summary>
		public static int map (KeyCode k)
		{
			object o = h [k];
			if (o == null) {
				return 0;
			}
			return (int)o;
		}
	}
}
