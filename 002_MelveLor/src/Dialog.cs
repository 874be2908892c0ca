/*
 * A BaseScr screen with two boolean update flags, both false by default.
 */
namespace MelveLor
{
	public class Dialog : BaseScr
	{
		public bool canUpdateScreen;
		public bool canUpdateKeyScreen;

		public Dialog()
		{

		}
	}
}
