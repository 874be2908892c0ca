using TMPro;
using UnityEngine;

/// <summary>
/// Horizontal slider: dragging the knob along a bar of BarLength units sets Value (0..1), shown as
/// a percentage.
/// </summary>
public class SolvaraSliderBar : SolvaraMonoBehaviour
{
	public tk2dUIItem KnobBtn;
	public Transform KnobTransform;
	public TextMeshPro ValueTextMesh;
	public float BarLength = 400f;

	private float _value;

	public float Value
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			// The bar is centred on this transform, so 0 sits at -BarLength / 2.
			KnobTransform.localPosition = new Vector3((_value - 0.5f) * BarLength, KnobTransform.localPosition.y, KnobTransform.localPosition.z);
			ValueTextMesh.text = Mathf.RoundToInt(_value * 100f) + "%";
		}
	}

	private void Update()
	{
		if (!KnobBtn.IsPressed)
			return;

		Vector3 touchWorldPos = Camera.main.ScreenToWorldPoint(tk2dUIManager.Instance.ResultTouch.position);
		Value = (touchWorldPos.x - transform.position.x) / BarLength + 0.5f;
	}
}
