namespace MelveLor
{
	/// <summary>
	/// Marks a screen that can own text fields (every MyScreen); a TField keeps its owner by this type.
	/// </summary>
	public interface IChatable
	{
	}
}
