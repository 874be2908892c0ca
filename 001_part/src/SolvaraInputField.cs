/*
 * Exposes the base InputField's protected touch keyboard as a read-only property.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolvaraInputField : InputField
{
    new public TouchScreenKeyboard Keyboard
    {
        get
        {
            return m_Keyboard;
        }
    }
}
