using System.Collections;
using UnityEngine;

/// <summary>
/// Blocking "please wait" overlay: a spinning disc of one of the first units. The overload with a
/// timeout closes it by itself when no answer comes in time.
/// </summary>
public class LoadSpinnerDialogPanel : StackablePanel<LoadSpinnerDialogPanel>
{
	/// <summary>
	/// Unit numbers below this have disc sprites that the spinners pick from.
	/// </summary>
	public static readonly int MaxUnitNumShown = 12;

	[SerializeField]
	private SpriteRenderer _unitSprite;
	[SerializeField]
	private Transform _spinTransform;

	/// <summary>
	/// Counts the shows, so a timeout only closes the show that started it.
	/// </summary>
	private int _showCount;

	public override void AnimateIn(float offset = 0)
	{
		_showCount++;
		if (_isShowing)
			return;

		base.AnimateIn(offset);
		_unitSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(Random.Range(1, MaxUnitNumShown));
	}

	public void AnimateIn(float offset, float timeoutSecs)
	{
		AnimateIn(offset);
		StartCoroutine(TimeoutCoroutine(_showCount, timeoutSecs));
	}

	private IEnumerator TimeoutCoroutine(int showCount, float timeoutSecs)
	{
		yield return new WaitForSeconds(timeoutSecs);
		if (_isShowing && showCount == _showCount)
			AnimateOut(false);
	}

	private void Update()
	{
		if (_isShowing)
			_spinTransform.Rotate(new Vector3(0f, 0f, -360f * Time.deltaTime));
	}
}
