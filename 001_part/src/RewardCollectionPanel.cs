/*
 * Shows a popup that lists collected rewards as icons plus one text line per reward, over a
 * continuously spinning flare. Assigning Rewards fills the icons and the text and resizes the
 * background and Ok button to fit the count. AnimateIn plays the sound and starts the flare tween,
 * and it wires the Ok button only once. AnimateOut destroys a running flare tween before the base
 * hide.
 */
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class RewardCollectionPanel : StackablePanel<RewardCollectionPanel>
{
	[SerializeField]
	private AudioClip _sfx;
	[SerializeField]
	private tk2dSpriteCollectionData _guiCollection;
	[SerializeField]
	private Transform _flareSpriteTransform;
	[SerializeField]
	private tk2dSlicedSprite _bgSlicedSprite;
	[SerializeField]
	private TextMeshPro TitleTextMesh;
	[SerializeField]
	private TextMeshPro DialogBoxText;
	
	[SerializeField]
	private tk2dUIItem OkBtn;
	public PanelRewardCollectionIcon[] Icons;
	
	private Tween _flareTween;
	private bool _isInitialised;
	
	public string RewardText
	{
		get
		{
			return DialogBoxText.text;
		}
	}
	
	public RewardData[] Rewards
	{
		set
		{
			StringBuilder stringBuilder = new StringBuilder(128);
			// The loop runs over the icon slots, so rewards past Icons.Length get neither an icon
			// nor a text line, and unused slots are hidden.
			for (int i = 0; i < Icons.Length; i++)
			{
				if (i < value.Length)
				{
					if (i > 0)
					{
						stringBuilder.Append("\n");
					}

					Icons[i].gameObject.SetActive(true);
					if (value[i].Type == RewardData.RewardTypeEnum.Unit || value[i].Type == RewardData.RewardTypeEnum.Shard)
					{
						// Unit and Shard rewards use Params[0] as the unit number, both to choose
						// the sprite collection and as the sprite name.
						tk2dSpriteCollectionData spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(value[i].Params[0]);
						Icons[i].Icon.SetSprite(spriteCollection, value[i].Params[0].ToString());
						if (value[i].Type == RewardData.RewardTypeEnum.Unit)
						{
							stringBuilder.Append(SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(value[i].Params[0]).Name + " x " + value[i].Qty);
						}
						else
						{
							stringBuilder.Append(SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(value[i].Params[0]).Name + " Shard x " + value[i].Qty);
						}
					}
					else
					{
						Icons[i].Icon.SetSprite(_guiCollection, value[i].ItemIcon);
						// The regex puts a space before each capital that does not start a word,
						// so an enum name like "AbcDef" is shown as "Abc Def x 3".
						stringBuilder.Append(Regex.Replace(value[i].Type.ToString(), @"(\B[A-Z])", " $1") + " x " + value[i].Qty);
					}

					// A quantity of 1 or less leaves the badge empty, since the text line already
					// shows it.
					if (value[i].Qty > 1)
					{
						Icons[i].QtyTextMesh.text = value[i].Qty.ToString();
					}
					else
					{
						Icons[i].QtyTextMesh.text = string.Empty;
					}
					
					string iconOverlay = value[i].IconOverlay;
					if (iconOverlay == null)
					{
						Icons[i].IconOverlay.gameObject.SetActive(false);
					}
					else
					{
						Icons[i].IconOverlay.gameObject.SetActive(true);
						Icons[i].IconOverlay.SetSprite(iconOverlay);
					}

					// Adjust the placement based on how many icons we have
					Vector3 iconLocalPosition = Icons[i].transform.localPosition;
					// Centres the row with 136-unit spacing. With 3 rewards the icons sit at x
					// -136, 0 and 136.
					iconLocalPosition.x = 136.0f * i - ((value.Length - 1) * 68.0f);
					Icons[i].transform.localPosition = iconLocalPosition;
				}
				else
				{
					Icons[i].gameObject.SetActive(false);
				}
			}

			// Update the dialog text and position the okay button accordingly
			DialogBoxText.text = stringBuilder.ToString();
			// Width grows by 250 only per whole 6 rewards through integer division, so 1 to 5 give
			// 800 and 6 gives 1050. Height adds 40 for each reward past the first, so 3 rewards
			// give 680.
			_bgSlicedSprite.dimensions = new Vector2(800.0f + value.Length / 6 * 250.0f, 600.0f + (value.Length - 1) * 40);
			// The Ok button moves down 40 per extra text line. With 3 rewards it sits at y -265.
			OkBtn.transform.localPosition = new Vector3(0, -185.0f - ((value.Length - 1) * 40), OkBtn.transform.localPosition.z);
		}
	}
	
	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);
		
		tk2dUIAudioManager.Instance.Play(_sfx);
		// Turns the flare through -360 degrees every 20 seconds. An iteration count of -1 repeats
		// it without end until AnimateOut destroys it.
		_flareTween = Go.to(_flareSpriteTransform, 20, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));

		if(!_isInitialised)
		{
			_isInitialised = true;
			OkBtn.OnClick += HandleOkBtnButtonPressedEvent;
		}
	}

	public override void AnimateOut (bool setInactive = true)
	{
		// Only a running tween is destroyed, so a tween that has already stopped is left as it is.
		if (_flareTween != null && _flareTween.state == TweenState.Running)
		{
			_flareTween.destroy();
			_flareTween = null;
		}

		base.AnimateOut (setInactive);
	}

	private void HandleOkBtnButtonPressedEvent()
	{
		AnimateOut();
	}
}
