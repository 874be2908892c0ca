namespace MelveLor
{
    /// <summary>
    /// Base for full screens. Only one screen is current at a time, held in
    /// CanvasBraroLin.currentScreen.
    /// </summary>
    public class MyScreen : BaseScr, IChatable
    {
        public MyScreen()
            : base()
        {
        }

        public int x, y, w, h;

        public virtual void Show()
        {
            CanvasBraroLin.currentScreen = this;
        }

        public override void UpdateKey()
        {

        }

        public override void Update()
        {

        }

        public override void Paint(MyGraphics g)
        {
        }

        /// <summary>
        /// Clears the current screen, even if another screen has since been shown.
        /// </summary>
        public virtual void Close()
        {
            CanvasBraroLin.currentScreen = null;
        }
    }
}
