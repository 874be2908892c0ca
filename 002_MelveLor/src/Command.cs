namespace MelveLor
{
	public interface IAction
	{
		void perform();
	}

	public class Command
	{
		public string caption;

		public IAction action;

		/// <summary>
		/// sbyte keeps these indexes and indexImage within -128 to 127.
		/// </summary>
		public sbyte indexMenu;		// index cua Menu se hien thi Command
		public sbyte subIndex;			// index trong Menu se hien thi Command
		public sbyte indexImage;

		// inherit-type variables
		public int x, y;					//cac gia tri x va y cua cmd
		public BaseScr pointer;			// nguoi khoi tao command
	}
}
