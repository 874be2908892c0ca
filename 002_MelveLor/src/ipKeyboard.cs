/*
 * Wraps Unity's on-screen keyboard: openKeyBoard stores the callback and opens the keyboard, then
 * update must be polled to pass on the typed text once input is done or cancelled. On iPhone, an
 * open chat field takes the result instead of the callbacks.
 */
using UnityEngine;
namespace MelveLor
{
    public class ipKeyboard
    {
        public static TouchScreenKeyboard tk;
        public static int TEXT = 0;
        public static int NUMBERIC = 1;
        public static int PASS = 2;
        public static IKbAction act;
        public static IKbAction actCancel;
        public static int typeInput = 0;
        public static bool isReset = false;
        public static bool isInput = false;
        public static bool isDoneKB = false;
        public static void openKeyBoard(string caption, int type, string text, IKbAction action, bool hideInput)
        {
            // Password text is kept out of the log.
            Out.Log("Open Keyboard: " + (type == PASS ? "" : text) + " caption " + caption);
            act = action;
            typeInput = type;
            isInput = hideInput;
            // TEXT and PASS get an ASCII keyboard and any other type a number pad; PASS also turns
            // on secure entry.
            TouchScreenKeyboardType ktype = (type == 0 || type == 2) ? TouchScreenKeyboardType.ASCIICapable : TouchScreenKeyboardType.NumberPad;
            tk = TouchScreenKeyboard.Open(text, ktype, false, false, (type == 2), false, caption);
            isReset = true;
        }
       public static void update()
        {
            if (tk != null)
            {
                if (tk.done && !tk.wasCanceled)
                {
                    if (ChatTextField.isOpenChat && Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        ChatTextField.isOpenChat = false;
                        ChatTextField.isShow = false;
                        ChatTextField.gI().doChatIOS(tk.text);
                    }
                    else if (act != null) act.perform(tk.text);
                    // Clearing tk delivers each result once, so later update calls do nothing
                    // until the keyboard is reopened.
                    tk = null;
                }
                else if (tk.wasCanceled)
                {
                    if (ChatTextField.isOpenChat && Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        ChatTextField.isOpenChat = false;
                        ChatTextField.isShow = false;
                        ChatTextField.gI().doChatIOS("");
                    }
                    else if (actCancel != null) actCancel.perform("");
                    tk = null;
                }
            }
        }

        public static bool isOpen()
        {
            return TouchScreenKeyboard.visible;
        }

    }
}
