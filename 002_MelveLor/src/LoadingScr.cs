namespace MelveLor
{
	/// <summary>
	/// The wait sign over a screen while its request is out. As the current dialog it holds back the
	/// screen's updates and keys until Close.
	/// </summary>
	public class LoadingScr : Dialog
	{
		private static LoadingScr me;

		public static LoadingScr gI()
		{
			if (LoadingScr.me == null)
			{
				LoadingScr.me = new LoadingScr();
			}
			return LoadingScr.me;
		}

		public void Show()
		{
			CanvasBraroLin.currentDialog = this;
		}

		public void Close()
		{
			if (CanvasBraroLin.currentDialog == this)
			{
				CanvasBraroLin.currentDialog = null;
			}
		}

		public override void Paint(MyGraphics g)
		{
			CanvasBraroLin.ResetTrans(g);
			g.drawImage(ResGame.imgLoading, CanvasBraroLin.w / 2, CanvasBraroLin.h / 2, MyGraphics.HCENTER | MyGraphics.VCENTER);
		}
	}
}
