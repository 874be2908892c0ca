using UnityEngine;

/// <summary>
/// The "hold for details" hint over a pressed unit; its bar fills as the press is held.
/// </summary>
public class UIInfoHintText : SolvaraMonoBehaviour
{
	[SerializeField]
	private SolvaraProgressBar _progressBar;

	/// <summary>
	/// 0 when the press starts, 1 or more once the hold has lasted long enough.
	/// </summary>
	public float Percent
	{
		set { _progressBar.Value = Mathf.Clamp01(value); }
	}
}
