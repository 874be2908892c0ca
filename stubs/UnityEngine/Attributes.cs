// Stand-in for Unity's serialization and inspector attributes (UnityEngine): SerializeField marks a private field
// as serialized (EngineHost's JSON loading, Instantiate and placeholders read it); the others only mark.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public abstract class PropertyAttribute : Attribute { }

	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;
		public SpaceAttribute(float height) { this.height = height; }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	public sealed class MultilineAttribute : PropertyAttribute
	{
		public readonly int lines;
		public MultilineAttribute() : this(3) { }
		public MultilineAttribute(int lines) { this.lines = lines; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class SelectionBaseAttribute : Attribute { }
}
