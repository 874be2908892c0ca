/*
 * A callback contract like IAction, but perform receives a text argument.
 */
namespace MelveLor
{
	public interface IKbAction
	{
		void perform(string text);
	}
}
