/*
 * First-run panel where the player picks one of three starting units. Clicking a unit button
 * switches from the selection view to a details view filled with that unit and its evolved form.
 * The OK button then opens the login panel, and the select-again button returns to the selection
 * view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitialUnitSelectionPanel : NonStackablePanel<InitialUnitSelectionPanel> {
    [SerializeField]
    private TextMeshPro _titleText;
    [SerializeField]
    private GameObject _initialSelectionNode;
    [SerializeField]
    private tk2dUIItem[] _unitSelectionBtns;
    [SerializeField]
    private GameObject _descriptionNode;
    [SerializeField]
    private InitialUnitSelectionPanelScrollItem _unitDetailsItem;
    [SerializeField]
    private tk2dUIItem _okBtn;
    [SerializeField]
    private tk2dUIItem _selectAgainBtn;

    private int _selectedUnitIdx;

    private bool _isInitialised;

    private bool _handlersAdded;

    public int SelectedUnitNum {
        get {
            // Index 0 until a unit is clicked, so the default is unit 1.
            return InitialMonsterNums[_selectedUnitIdx];
        }
    }

    /// <summary>
    /// Parallel arrays: button i shows InitialMonsterNums[i] with InitialMonsterEvolvedNums[i] as
    /// its evolved form.
    /// </summary>
    private static int[] InitialMonsterNums = { 1, 5, 9 };
    private static int[] InitialMonsterEvolvedNums = { 3, 7, 11 };

    public override void AnimateIn(float offset = 0) {
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English) {
            // Outside English, a title that still starts with "Select" makes the panel reload the
            // active scene.
            if (_titleText.text.StartsWith("Select")) {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }
        if (!_isInitialised) {
            _isInitialised = true;

            _initialSelectionNode.SetActive(true);
            _descriptionNode.SetActive(false);
        }
        base.AnimateIn(offset);

        // These handlers are added once, the first time the panel opens.
        if (!_handlersAdded) {
            _handlersAdded = true;
            for (int i = 0; i < _unitSelectionBtns.Length; i++) {
                // Copies the loop index so each button's delegate keeps its own value rather than
                // the final one.
                int idx = i;
                _unitSelectionBtns[i].OnClick += delegate {
                    HandleUnitClicked(idx);
                };
            }
            _okBtn.OnClick += delegate {
                SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn();
            };
            _selectAgainBtn.OnClick += delegate {
                _initialSelectionNode.SetActive(true);
                _descriptionNode.SetActive(false);
            };
        }
    }

    private void HandleUnitClicked(int idx) {
        _selectedUnitIdx = idx;
        _initialSelectionNode.SetActive(false);
        _descriptionNode.SetActive(true);

        _unitDetailsItem.UpdateUI(InitialMonsterNums[idx], InitialMonsterEvolvedNums[idx]);
    }
}
