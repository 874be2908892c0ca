using System;
using UnityEngine;

/// <summary>
/// Marks an enum field whose value is a combination of the flags of propType, so the inspector shows
/// it as a mask.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
	public Type propType;

	public BitMaskAttribute(Type aType)
	{
		propType = aType;
	}
}
