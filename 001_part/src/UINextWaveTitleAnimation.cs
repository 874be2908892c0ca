using TMPro;
using UnityEngine;

/// <summary>
/// The next-wave banner, showing the wave as "WAVE 2/3".
/// </summary>
public class UINextWaveTitleAnimation : BaseTitleAnimation
{
	[SerializeField]
	private TextMeshPro _waveTextMesh;

	/// <summary>
	/// One-based, as shown.
	/// </summary>
	public int WaveNumber { get; set; }
	public int TotalWaves { get; set; }

	protected override void PrepareTitle()
	{
		_waveTextMesh.text = "WAVE " + WaveNumber + "/" + TotalWaves;
	}
}
