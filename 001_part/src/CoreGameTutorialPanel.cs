/*
 * Modal tutorial popup that blocks game input while it is shown and re-enables input when it
 * animates out. It displays the single node object chosen by NodesEnum and, by default, closes
 * when Ok is pressed.
 */
using UnityEngine;

public class CoreGameTutorialPanel : StackablePanel<CoreGameTutorialPanel>
{
    public enum NodesEnum
    {
        HowToShoot,
        BonusOnWalls,
        FriendSkill,
        PierceShot,
        Weakness,
        ActiveSkill,
        Capture,
    }

    [SerializeField]
    private TMPro.TextMeshPro _titleTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro _instructionTextMesh;
    [SerializeField]
    private tk2dUIItem _okBtn;

    [SerializeField]
    private GameObject[] _nodes;

    private bool _isInitialised = false;
    /// <summary>
    /// When false, pressing Ok leaves the panel open, and callers can attach their own handling
    /// through OkBtn.
    /// </summary>
    [System.NonSerialized]
    public bool AnimateOutOnOkPressed = true;

    public TMPro.TextMeshPro TitleTextMesh
    {
        get
        {
            return this._titleTextMesh;
        }
    }
    public TMPro.TextMeshPro InstructionTextMesh
    {
        get
        {
            return this._instructionTextMesh;
        }
    }
    public tk2dUIItem OkBtn
    {
        get
        {
            return this._okBtn;
        }
    }

    public override void AnimateIn(float offset = 0f)
    {
        base.AnimateIn(offset);

        if (!this._isInitialised)
        {
            this._isInitialised = true;

            this._okBtn.OnClick += () =>
            {
                if (this.AnimateOutOnOkPressed)
                {
                    this.AnimateOut();
                }
            };
        }

        // Input is disabled on every opening; AnimateOut re-enables it.
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
    }

    public override void AnimateOut(bool setInactive = false)
    {
        base.AnimateOut(setInactive);

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }

    public void ShowNode(NodesEnum node)
    {
        // Activates only the node whose index equals the enum value and skips null entries. For
        // example, Weakness (4) shows _nodes[4] and hides the rest, while a value past the array's
        // end hides every node.
        for (int i = 0; i < this._nodes.Length; i++)
        {
            if (this._nodes[i] != null)
            {
                this._nodes[i].gameObject.SetActive(i == (int)node);
            }
        }
    }
}
