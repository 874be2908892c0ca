/*
 * Growable list over an ArrayList; removeElementAt ignores out-of-range indices instead of
 * throwing.
 */
using System;
using System.Collections;

namespace MelveLor
{
	public class MyVector
	{
		private ArrayList a;
		public MyVector ()
		{
			a = new ArrayList ();
		}
		
		public void addElement (Object o)
		{
			a.Add (o);
		}
		public int size ()
		{
			return a.Count;
		}
		public void removeElementAt (int i)
		{
			if (i >= 0 && i < a.Count) {
				a.RemoveAt (i);
			}
		}
	}
}
