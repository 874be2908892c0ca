/*
 * Base for screens: each virtual hook (Update, UpdateKey, Paint, KeyPressed) does nothing until a
 * subclass overrides it.
 */
namespace MelveLor
{
    public class BaseScr
    {
        public BaseScr()
        {
           
        }

        public virtual void Update()
        {
        }

        public virtual void UpdateKey()
        {
        }

        public virtual void Paint(MyGraphics g)
        {
        }

        public virtual void KeyPressed(int keyCode)
        {
        }
    }
}
