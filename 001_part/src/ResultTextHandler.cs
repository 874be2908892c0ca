/*
 * Pop-up result message. ShowResult activates it, moves its parent to the given position and wraps
 * the text in blue rich-text colour tags for success or red for failure. OnResultEndShow hides it
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultTextHandler : MonoBehaviour {

    public Text txtMessage;

    public void ShowResult(Vector3 a_v3Pos, string a_sMessage, bool a_bSuccess = true)
    {
        this.gameObject.SetActive(true);
        this.gameObject.transform.parent.position = a_v3Pos;

        if (a_bSuccess)
        {
            txtMessage.text = "<color=blue>" + a_sMessage + "</color>";
        }
        else
        {
            txtMessage.text = "<color=red>" + a_sMessage + "</color>";
        }
        
    }

    public void OnResultEndShow()
    {
        this.gameObject.SetActive(false);
    }
}
