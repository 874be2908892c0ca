namespace MelveLor
{
    /// <summary>
    /// Base for popups. A single popup is current at a time, held in CanvasBraroLin.currentPopup.
    /// </summary>
    public class Popup : BaseScr
    {
        public Popup()
            : base()
        {
        }

        public int x, y, w, h;


        public virtual void Show()
        {
            CanvasBraroLin.currentPopup = this;
        }

        public virtual void Done()
        {
            CanvasBraroLin.currentPopup = null;
        }
    }
}
