/*
 * Animates a dropped coin, orb, gem or event token. The icon pops out with a hop and a bounce,
 * then vanishes in a particle burst while a floating amount label rises and fades, and the object
 * returns to the pool. Activate picks the icon and resets the label; AnimationCoroutine then runs
 * the timed sequence.
 */
using UnityEngine;
using System.Collections;

public class CurrencyDropEffect : SolvaraMonoBehaviour {
	public enum CurrencyType {
		Coin,
		Orb,
		Gem,
	    EventToken
    }

	[SerializeField]
	private tk2dSprite _sprite;
	[SerializeField]
	private ParticleSystem _particle;
	[SerializeField]
	private GameObject _floatingAmtGO;
	[SerializeField]
	private Transform _floatingAmtTransform;
	[SerializeField]
	private TMPro.TextMeshPro _amtText;
	[SerializeField]
	private tk2dSprite _floatingAmtSprite;

	/// <summary>
	/// Sprite ids are looked up once, on the first Activate of any instance, and shared by all. The
	/// only guard is whether the coin id is unset, so the event token sprite name is read from user
	/// data just that once.
	/// </summary>
	private static int _coinSpriteId = -1;
	private static int _orbSpriteId = -1;
	private static int _gemSpriteId = -1;
    private static int _eventTokenSpriteId = -1;

	public void Activate(CurrencyType type, float amount, float dropHeight) {
		if (_coinSpriteId < 0) {
			_coinSpriteId = _sprite.GetSpriteIdByName("iconCurrencyCoins");
			_orbSpriteId = _sprite.GetSpriteIdByName("iconCurrencyOrbs");
			_gemSpriteId = _sprite.GetSpriteIdByName("iconCurrencyGems");
		    _eventTokenSpriteId = _sprite.GetSpriteIdByName(SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventTokenSprite);
		}

		switch (type) {
		case CurrencyType.Gem:
			_sprite.SetSprite(_gemSpriteId);
			_floatingAmtSprite.SetSprite(_gemSpriteId);
			break;
		case CurrencyType.Orb:
			_sprite.SetSprite(_orbSpriteId);
			_floatingAmtSprite.SetSprite(_orbSpriteId);
			break;
	    case CurrencyType.EventToken:
	        _sprite.SetSprite(_eventTokenSpriteId);
	        _floatingAmtSprite.SetSprite(_eventTokenSpriteId);
	        break;
		// Coin, and any type not listed above, uses the coin icon.
		default:
			_sprite.SetSprite(_coinSpriteId);
			_floatingAmtSprite.SetSprite(_coinSpriteId);
			break;
		}

		Vector3 pos = _floatingAmtSprite.gameObject.transform.localPosition;
		_amtText.text = amount.ToString();
		// Moves the icon right by half the text's width, so it sits beside the amount text.
		pos.x = Utility.CalculateTextWidth(_amtText, _amtText.text) / 2f;
		_floatingAmtSprite.gameObject.transform.localPosition = pos;

		// Reset here because a pooled object keeps the label's risen position from its previous
		// use.
		_floatingAmtTransform.localPosition = Vector3.zero;
		_floatingAmtGO.SetActive(false);

		StartCoroutine(AnimationCoroutine(dropHeight));
	}

	private IEnumerator AnimationCoroutine(float dropHeight) {
		float upHeight = dropHeight * Random.Range(0.75f, 1.25f);
		Vector3 delta = (Vector3)Random.insideUnitCircle * dropHeight;

		// Three relative moves overlap: a 1 s drift within a circle of radius dropHeight, a 0.25 s
		// hop up, and then a bounce down by the hop plus dropHeight. With dropHeight 40 and a hop
		// of 50, the icon rises 50, falls 90 and lands 40 below its start, plus the drift.
		Go.to(transform, 1f, new TweenConfig ().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(delta)));
		Go.to(transform, 0.25f, new TweenConfig ().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, upHeight, 0f))).setEaseType(EaseType.CircOut));
		Go.to(transform, 0.75f, new TweenConfig ().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, -upHeight - dropHeight, 0f))).setEaseType(EaseType.BounceOut).setDelay(0.25f));

		_sprite.color = Color.white;
		_sprite.scale = Vector3.zero;

		Go.to(_sprite, 1f, new TweenConfig ().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one * 1.5f)).setEaseType(EaseType.CircOut));

		yield return new WaitForSeconds(1f);

		Go.to(_sprite, 0.1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
		_particle.Play();
		_floatingAmtGO.SetActive(true);

		Go.to(_floatingAmtTransform, 1.5f, new TweenConfig ().addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0f, 80f, 0f))).setEaseType(EaseType.QuintOut));
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_floatingAmtGO, 1.5f, 1f, 0f);

		yield return new WaitForSeconds(1.5f);

		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
