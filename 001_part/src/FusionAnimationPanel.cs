using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Plays a fusion or an evolution: the material units fly into the main unit, which then shows as
/// MainUnitFused with its level before and after and, for a fusion, how well it went. Set
/// MainUnitInitialClone and MaterialUnitsNum before the request, MainUnitFused (and Multiplier)
/// on its answer, then AnimateIn.
/// </summary>
public class FusionAnimationPanel : StackablePanel<FusionAnimationPanel>
{
	[SerializeField]
	private SpriteRenderer _mainUnitSprite;
	[SerializeField]
	private FusionAnimationMaterialUnitItem _materialUnitTemplate;
	[SerializeField]
	private TextMeshPro _levelTextMesh;
	[SerializeField]
	private TextMeshPro _resultTextMesh;
	[SerializeField]
	private tk2dUIItem _closeBtn;
	[SerializeField]
	private AudioClip _fuseSfx;

	private bool _isInitialised;

	public UserUnitData MainUnitInitialClone { get; set; }
	public UserUnitData MainUnitFused { get; set; }
	public int[] MaterialUnitsNum { get; set; }

	/// <summary>
	/// The fusion's bonus: 1 normal, above 1 great, 2 or more super. Back to 1 on close, since an
	/// evolution does not set it.
	/// </summary>
	public float Multiplier { get; set; }

	protected override void Awake()
	{
		base.Awake();
		Multiplier = 1f;
	}

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			_closeBtn.OnClick += () => AnimateOut(false);
		}

		StartCoroutine(AnimationCoroutine());
	}

	public override void AnimateOut(bool setInactive = false)
	{
		Multiplier = 1f;
		base.AnimateOut(setInactive);
	}

	private IEnumerator AnimationCoroutine()
	{
		_closeBtn.gameObject.SetActive(false);
		_resultTextMesh.gameObject.SetActive(false);
		_mainUnitSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnitInitialClone.UnitNum);
		_levelTextMesh.text = "Lv " + CalculateLvl(MainUnitInitialClone);

		// The materials start in a row below the main unit and fly in one after another.
		int count = MaterialUnitsNum == null ? 0 : MaterialUnitsNum.Length;
		var items = new FusionAnimationMaterialUnitItem[count];
		for (int i = 0; i < count; i++)
		{
			items[i] = (FusionAnimationMaterialUnitItem)Instantiate(_materialUnitTemplate);
			items[i].transform.parent = _materialUnitTemplate.transform.parent;
			items[i].transform.position = _mainUnitSprite.transform.position + new Vector3((i - (count - 1) / 2f) * 150f, -400f, 0f);
			items[i].UnitSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MaterialUnitsNum[i]);
			items[i].gameObject.SetActive(true);
			Go.to(items[i].transform, 0.5f, new TweenConfig().position(_mainUnitSprite.transform.position).setDelay(0.1f * i).setEaseType(EaseType.QuadIn));
		}

		yield return new WaitForSeconds(0.5f + 0.1f * count);

		for (int i = 0; i < count; i++)
		{
			Destroy(items[i].gameObject);
		}
		tk2dUIAudioManager.Instance.Play(_fuseSfx);

		_mainUnitSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnitFused.UnitNum);
		_levelTextMesh.text = "Lv " + CalculateLvl(MainUnitInitialClone) + " > Lv " + CalculateLvl(MainUnitFused);
		_resultTextMesh.text = Multiplier >= 2f ? "SUPER SUCCESS!" : Multiplier > 1f ? "GREAT SUCCESS!" : "SUCCESS!";
		_resultTextMesh.gameObject.SetActive(true);
		_closeBtn.gameObject.SetActive(true);
	}

	private static int CalculateLvl(UserUnitData unit)
	{
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unit.UnitNum);
		return unit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
	}
}
