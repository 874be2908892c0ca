/*
 * Holds the global UI state in static fields and routes each frame through it. Paint draws screen,
 * then dialog, then popup, so later layers cover earlier ones. Update and key presses go only to
 * the topmost active layer, with the chat text field taking keys before all others. Pointer
 * callbacks store the latest position and flags that screens read through IsPoint. The constructor
 * reads the scaled size and loads every font, so the font fields stay null until an instance
 * exists.
 */
namespace MelveLor
{
    public class CanvasBraroLin
	{
        /// <summary>
        /// px/py hold the latest pointer position; pxL/pyL keep where the current press began,
        /// since only PointerPressed sets them.
        /// </summary>
        public static int px, py, pxL, pyL;
        public static int gameTick;
        public static int w, h;
        /// <summary>
        /// None of these flags is reset per frame in this class; each keeps its value until the
        /// next pointer callback changes it.
        /// </summary>
        public static bool isPointerClick, isPointerDown, isPointerRelease, isPointerDrag, isPointerMove;
        public static MyScreen currentScreen;
        public static Popup currentPopup;
        public static Dialog currentDialog;
        public static CanvasBraroLin me;
        public static bool isKeyBoard = false;
        public static HDFont fontChatB;
        public static HDFont blackF;
        public static HDFont text25;
        public static HDFont text32;

        public static HDFont fontBook16, fontBold16;
        public static HDFont fontBook17, fontBold17;
        public static HDFont fontBook25, fontBold25;
        public static HDFont fontBook20, fontBold20;
        public static HDFont fontBook30, fontBold30;

		public CanvasBraroLin()
		{
         
            // The casts truncate the scaled size; Update rereads it every frame so w and h follow
            // size changes.
            w = (int)ScaleGUI.WIDTH;
            h = (int)ScaleGUI.HEIGHT;

            initFont();
		}

		/// <summary>
		/// Drawing order sets stacking: a popup paints over a dialog, which paints over the screen.
		/// </summary>
		public void  Paint(MyGraphics g)
		{
            if (currentScreen != null)
            {
                currentScreen.Paint(g);
            }
            if (currentDialog != null)
            {
                currentDialog.Paint(g);
            }
            if (currentPopup != null)
            {
                currentPopup.Paint(g);
            }
		}
		
		public void Update()
		{
            w = (int)ScaleGUI.WIDTH;
            h = (int)ScaleGUI.HEIGHT;

			// Only one layer updates per frame: a popup blocks the dialog and screen, and a dialog
			// blocks the screen.
			if(currentPopup != null) {
				currentPopup.Update();
			}else if(currentDialog != null){
                currentDialog.Update();
			}else if(currentScreen != null){
                currentScreen.Update();
			}
		}

        public void UpdateKey()
        {
            if (ChatTextField.isShow)
            {
                ChatTextField.gI().UpdateKey();
            }
            else if (currentPopup != null)
            {
                currentPopup.UpdateKey();
            }
            else
            {
                // With a dialog open, the screen still gets UpdateKey only when the dialog sets
                // canUpdateKeyScreen; with no dialog it always does.
                if (currentDialog != null)
                {
                    currentDialog.UpdateKey();
                }
                if (currentScreen != null && (currentDialog == null || currentDialog.canUpdateKeyScreen))
                {
                    currentScreen.UpdateKey();
                }
            }
        }

        public static void ResetTrans(MyGraphics g)
        {
            // Moving back by the current offset cancels any accumulated translation, e.g. an
            // offset of (30, 40) returns to (0, 0), before the clip is reset to the full canvas.
            g.translate(-g.getTranslateX(), -g.getTranslateY());
            g.setClip(0, 0, CanvasBraroLin.w, CanvasBraroLin.h);
        }

        /// <summary>
        /// Inclusive hit test on the last pointer position; with x=10 and w=20, both px=10 and
        /// px=30 count as inside. The w and h parameters hide the static size fields here.
        /// </summary>
        public static bool IsPoint(float x, float y, float w, float h)
        {
            if (px >= x && px <= x + w && py >= y && py <= y + h) return true;
            return false;
        }

        public void initFont()
        {
            // Each font loads from ResGame.sPath plus a file name; for some the third argument
            // differs from the name's suffix, e.g. GothamRnd-Book16 gets 19.
            fontChatB = new HDFont(0, ResGame.sPath + "vo", 25, 0, 0);
            blackF = new HDFont(0, ResGame.sPath + "vo", 25, 0, 0);
            text25 = new HDFont(0, ResGame.sPath + "MyriadPro-BoldCond25", 25, 0, 0);
            text32 = new HDFont(0, ResGame.sPath + "MyriadPro-BoldCond32", 32, 0, 0);

            fontBook16 = new HDFont(0, ResGame.sPath + "GothamRnd-Book16", 19, 0, 0);
            fontBold16 = new HDFont(0, ResGame.sPath + "GothamRnd-Bold16", 19, 0, 0);
            fontBook17 = new HDFont(0, ResGame.sPath + "GothamRnd-Book17", 23, 0, 0);
            fontBold17 = new HDFont(0, ResGame.sPath + "GothamRnd-Bold17", 23, 0, 0);
            fontBook25 = new HDFont(0, ResGame.sPath + "GothamRnd-Book25", 25, 0, 0);
            fontBold25 = new HDFont(0, ResGame.sPath + "GothamRnd-Bold25", 25, 0, 0);
            fontBook20 = new HDFont(0, ResGame.sPath + "GothamRnd-Book20", 20, 0, 0);
            fontBold20 = new HDFont(0, ResGame.sPath + "GothamRnd-Bold20", 20, 0, 0);
            // The 30 fonts reuse the 20 files, passing 30 as the third argument.
            fontBook30 = new HDFont(0, ResGame.sPath + "GothamRnd-Book20", 30, 0, 0);
            fontBold30 = new HDFont(0, ResGame.sPath + "GothamRnd-Bold20", 30, 0, 0);
        }

        public static void OnKeyPressed(int keyCode)
        {
            MapKeyPress(keyCode);
        }

        public static void OnKeyReleased(int keyCode)
        {
        }

        /// <summary>
        /// Unlike UpdateKey, a key press goes to exactly one receiver: chat field, else popup, else
        /// dialog, else screen.
        /// </summary>
        public static void MapKeyPress(int keyCode)
        {
            if (ChatTextField.isShow)
            {
                ChatTextField.gI().keyPressed(keyCode);
            }
            else if (CanvasBraroLin.currentPopup != null)
            {
                CanvasBraroLin.currentPopup.KeyPressed(keyCode);
            }
            else if (CanvasBraroLin.currentDialog != null)
            {
                CanvasBraroLin.currentDialog.KeyPressed(keyCode);
            }
            else if (currentScreen != null)
            {
                currentScreen.KeyPressed(keyCode);
            }
        }

        public static void PointerPressed(int x, int y)
        {
            // A press starts a new gesture, so the release, drag and move flags from the previous
            // one are cleared.
            isPointerRelease = false;
            isPointerDrag = false;
            isPointerMove = false;
            isPointerClick = true;
            isPointerDown = true;

            pxL = x;
            pyL = y;

            px = x;
            py = y;
        }

        public static void PointerReleased(int x, int y)
        {

            // Release leaves isPointerMove set, so a finished drag stays visible until the next
            // press clears it.
            isPointerDown = false;
            isPointerDrag = false;
            isPointerClick = false;
            isPointerRelease = true;

            px = x;
            py = y;
        }

        public static void PointerDragged(int x, int y)
        {

            // Only px/py move during a drag, so px - pxL gives the distance from the press point.
            px = x;
            py = y;
            isPointerDrag = true;
            isPointerMove = true;
            isPointerClick = false;

        }
    }
}
