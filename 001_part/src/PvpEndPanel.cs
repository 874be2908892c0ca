/*
 * Shows the end-of-match PvP result. It closes other open panels, shows the victory or defeat
 * title and fills the team's unit icons. It then counts the rating change, coins, stamina, gems
 * and glory up from zero in parallel coroutines; on a win it also spins the flares, loops
 * fireworks and plays a count sound. A background press sets Time.timeScale to 2 to hurry the
 * count, and the count coroutine resets it to 1 before showing OK. OK stops the fireworks, may
 * show a review request and then leaves the game.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class PvpEndPanel : StackablePanel<PvpEndPanel>
{
	[SerializeField]
	private ParticleSystem _fireworksParticleSystem;


    [SerializeField]
    private GameObject _victoryTitleGO;
	[SerializeField]
	private Transform _victoryFlareTransform;
	[SerializeField]
	private Transform _victoryFlare2Transform;
	[SerializeField]
	private tk2dSprite _victoryTitleSprite;
	[SerializeField]
	private GameObject _defeatTitleGO;
    [SerializeField]
    private tk2dSprite _defeatTitleSprite;

    [SerializeField]
    private TextMeshPro _player1Name;
	[SerializeField]
	private TeamPanelUnitIcon[] _player1UnitIcons;
	[SerializeField]
	private tk2dSprite _player1LeagueIcon;
	[SerializeField]
	private TextMeshPro _player1LeagueTextmesh;
	[SerializeField]
	private TextMeshPro _player1RatingTextMesh;
    [SerializeField]
    private TextMeshPro _player1RatingChangeTextMesh;
    [SerializeField]
    private SolvaraProgressBar _player1RatingProgressBar;
    [SerializeField]
    private ParticleSystem _leagueUpParticleSystem;
    [SerializeField]
    private ParticleSystem _leagueDownParticleSystem;

    [SerializeField]
	private TextMeshPro _coinsTextmesh;
	[SerializeField]
	private TextMeshPro _gemsTextmesh;
	[SerializeField]
	private TextMeshPro _gloryTextmesh;
	[SerializeField]
	private TextMeshPro _staminaTextmesh;
	[SerializeField]
	private tk2dUIItem _okBtn;
    [SerializeField]
    private tk2dUIItem _bgBtn;
    
	[SerializeField]
	private AudioClip _expIncreaseSfx;
	[SerializeField]
	private AudioClip[] _fireworkSfxs;
	
	private bool _isInitialised;
	/// <summary>
	/// Set by the OK handler to end FireworksCoroutine; it is checked in the burst loop as well, so
	/// the loop stops after the current wait.
	/// </summary>
	private bool _stopFireworks;


    public override void AnimateIn(float offset = 0)
	{
		// Every other visible panel, stackable or not, is closed first so the result screen stands
		// alone.
		for (int a = 0; a < StackablePanelStacks.Stacks.Length; a++)
		{
			if (StackablePanelStacks.Stacks[a] != null && StackablePanelStacks.Stacks[a].IsShowing)
			{
				StackablePanelStacks.Stacks[a].AnimateOut(true);
			}
		}
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);
		}
	
		base.AnimateIn(offset);
		// Handlers are added only on the first show; adding them on every show would fire them
		// several times per click.
		if (!_isInitialised)
		{
			_isInitialised = true;
			if (PersistentDataController.Instance.User.PreferredLanguage != Language.English)
			{
                // Localized titles are found by appending "_" and the language to the current
                // sprite name, so the collection needs such a sprite for each non-English
                // language.
                _victoryTitleSprite.SetSprite(_victoryTitleSprite.CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
                _defeatTitleSprite.SetSprite(_defeatTitleSprite.CurrentSprite.name + "_" + PersistentDataController.Instance.User.PreferredLanguage);
            }
			_okBtn.OnClick += HandleOkBtnClicked;
			_bgBtn.OnDown += HandleBgOnDown;
		}
		StartCoroutine(StartAnimationCoroutine());
	}
	
	private void HandleOkBtnClicked()
    {
		// Disabling the button keeps a second click from starting a second leave coroutine.
		// Time.timeScale is reset here because a background press may have left it at 2.
		_okBtn.enabled = false;
		_stopFireworks = true;
		StartCoroutine(WaitForSubmitGameBeforeLeavingGameCoroutine());
		Time.timeScale = 1;
	}
	
	private void HandleBgOnDown()
	{
		if (CoreGameManager.Instance.Team1CurHP < 0)
		{
			return;
		}
		// Once the OK button is visible the counting has ended, so the speed-up is ignored.
		if (_okBtn.gameObject.activeSelf)
		{
			return;
		}
		if (_isShowing == false)
		{
			return;
		}
		Time.timeScale = 2;
	}

    private IEnumerator WaitForSubmitGameBeforeLeavingGameCoroutine()
    {
        // The review panel is shown only under all of these conditions: China region, a win, level
        // above 8, no opt-out and an expired hibernate timestamp. LeaveGame then waits until that
        // panel closes.
        if (GameGlobals.Region == ReleaseRegion.China
                    && CoreGameManager.Instance.Team1CurHP > 0 && PersistentDataController.Instance.User.Progression.CalculateCurLvl() > 8 
            && PersistentDataController.Instance.User.StopAskForReview == false && PersistentDataController.Instance.UserPref.AskForReviewHibernateTimestamp < GeneralService.Instance.ServerTimestamp)
        {
            AskForReviewPanel.Instance.AnimateIn();
            while (AskForReviewPanel.Instance.IsShowing)
            {
                yield return null;
            }
        }

        CoreGameManager.Instance.LeaveGame();
    }
	
	private IEnumerator StartAnimationCoroutine()
	{
		// Hidden until the counters finish, so the player can't leave mid-animation.
		_okBtn.gameObject.SetActive(false);
		_player1Name.text = PersistentDataController.Instance.User.Name;
		
		for (int a = 0; a < _player1UnitIcons.Length; a++)
		{
			// Slots past the team's length or holding null get the "blank" sprite from unit 1's
			// icon collection and no level text.
			if (a >= CoreGameManager.Setup.Team1StartingUnits.Length || CoreGameManager.Setup.Team1StartingUnits[a] == null)
			{
				var spriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(1);
				_player1UnitIcons[a].IconSprite.SetSprite(spriteCollection, "blank");
				_player1UnitIcons[a].LevelTextMesh.text = string.Empty;
			}
			else
			{
				var spriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(CoreGameManager.Setup.Team1StartingUnits[a].UnitNum);
				_player1UnitIcons[a].IconSprite.SetSprite(spriteCollection, CoreGameManager.Setup.Team1StartingUnits[a].UnitNum.ToString());
				var unitData = UnitDataService.Instance.GetLocalGameUnitData(CoreGameManager.Setup.Team1StartingUnits[a].UnitNum);
				int curLvl = CoreGameManager.Setup.Team1StartingUnits[a].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
				_player1UnitIcons[a].LevelTextMesh.text = "Lv " + curLvl;
			}
		}
		int curLeagueIdx = 0;
		// Scans leagues from the highest index down and takes the first whose rank rule and
		// ReqRating are both met. The rank rule passes when MyRank is at or under ReqRank, or when
		// ReqRank is 0 (no rule). Index 0 is the fallback. With ReqRatings 0, 100, 300, 600, no
		// rank rules and MyRating 150, the result is index 1.
		for (int a = ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1; a >= 0; a--)
		{
			var reward = ArenaService.Instance.ArenaWeeklyRewardsList[a];
			if (ArenaService.Instance.MyRank <= reward.ReqRank || reward.ReqRank == 0)
			{
				if (ArenaService.Instance.MyRating >= reward.ReqRating)
				{
					curLeagueIdx = a;
					break;
				}
			}
		}
		// The next index is clamped to the last entry. Continuing the example: the text reads
		// "150/300" and the bar is (150-100)/(300-100) = 0.25.
		var nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx+1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
		var curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
		_player1RatingTextMesh.text = ArenaService.Instance.MyRating + "/" + nextLeague.ReqRating;
        _player1RatingProgressBar.Value = (ArenaService.Instance.MyRating - curLeague.ReqRating)/(float)(nextLeague.ReqRating - curLeague.ReqRating);

        if (CoreGameManager.Instance.Team1CurHP > 0)
		{
            // Placeholders until AnimatePvpPointsTextmeshToValueCoroutine writes the signed
            // change.
            _player1RatingChangeTextMesh.text = "+0";
		}
		else
		{
            _player1RatingChangeTextMesh.text = "-0";
		}
		
		
		_player1LeagueIcon.SetSprite("iconLeague" + ArenaService.Instance.MyLeague);
		_player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(ArenaService.Instance.MyLeague);
		_coinsTextmesh.text = "0";
        _staminaTextmesh.text = "0";
        _gemsTextmesh.text = "0";
        _gloryTextmesh.text = "0";

		int pointsUserGained = 0;
		if (CoreGameManager.Instance.Team1CurHP > 0)
		{
			pointsUserGained = ArenaService.Instance.CurArenaGame.RatingIfWin;
			_defeatTitleGO.SetActive(false);
			_victoryTitleGO.SetActive(true);
			// The two flares each turn a full circle every 10 seconds, in opposite directions,
			// repeating.
			Go.to(_victoryFlareTransform, 10f, new TweenConfig().localRotation(new Vector3(0f, 0f, -360f), false).setIterations(-1));
			Go.to(_victoryFlare2Transform, 10f, new TweenConfig().localRotation(new Vector3(0f, 0f, 360f), false).setIterations(-1));
			StartCoroutine(FireworksCoroutine());
		}
		else
		{
			pointsUserGained = ArenaService.Instance.CurArenaGame.RatingIfLose;
            _defeatTitleGO.SetActive(true);
			_victoryTitleGO.SetActive(false);
		}
		
		
		// WaitForSeconds and Time.deltaTime both scale with Time.timeScale, so a background press
		// shortens these waits and the counters.
		yield return new WaitForSeconds(0.5f);
		float duration = 1.3f;
		// The rating count starts from MyRatingAtStartOfMatch and moves by RatingIfWin or
		// RatingIfLose.
		StartCoroutine(AnimatePvpPointsTextmeshToValueCoroutine(ArenaService.Instance.MyRatingAtStartOfMatch, pointsUserGained, duration));
		StartCoroutine(AnimateTextmeshToValueCoroutine(_coinsTextmesh, CoreGameManager.Earnings.CoinsEarned, duration));
		StartCoroutine(AnimateTextmeshToValueCoroutine(_staminaTextmesh, CoreGameManager.Earnings.StaminaEarned, duration));
		StartCoroutine(AnimateTextmeshToValueCoroutine(_gemsTextmesh, CoreGameManager.Earnings.GemsEarned, duration));
		StartCoroutine(AnimateTextmeshToValueCoroutine(_gloryTextmesh, CoreGameManager.Earnings.ValorEarned, duration));
		if (CoreGameManager.Instance.Team1CurHP > 0)
		{
			StartCoroutine(PlayTextIncreaseSfxCoroutine(duration));
		}
		
		yield return new WaitForSeconds(duration);
		// Normal speed is restored before OK appears a frame later; after that HandleBgOnDown no
		// longer changes the time scale.
		Time.timeScale = 1;
		yield return null;
		_okBtn.gameObject.SetActive(true);
	}
	
	private IEnumerator FireworksCoroutine()
	{
		Vector3 pos = _fireworksParticleSystem.transform.localPosition;
		int audioClipCurIdx = 0;
		while (!_stopFireworks)
		{
			// Integer Random.Range excludes its upper bound, so each round has 3 to 5 bursts. Each
			// burst is placed at a random local position within ±400 by ±550.
			int bursts = Random.Range(3, 6);
			for (int a = 0; a < bursts && !_stopFireworks; a++)
			{
				pos.x = Random.Range(-400f, 400f);
				pos.y = Random.Range(-550f, 550f);
				_fireworksParticleSystem.transform.localPosition = pos;
				_fireworksParticleSystem.Play();
				// Firework clips play in order, wrapping back to the first.
				if (audioClipCurIdx >= _fireworkSfxs.Length)
				{
					audioClipCurIdx = 0;
				}
				tk2dUIAudioManager.Instance.Play(_fireworkSfxs[audioClipCurIdx]);
				audioClipCurIdx++;
				yield return new WaitForSeconds(Random.Range(0.5f, 0.7f));
			}
			yield return new WaitForSeconds(Random.Range(1f, 2f));
		}
	}
	
	private IEnumerator PlayTextIncreaseSfxCoroutine(float duration)
	{
		float t = 0;
		float lastTimePlayedExpUpSound = 0;
		while (t < duration)
		{
			t += Time.deltaTime;
			// The clip restarts only after its full length has passed since the last start, so
			// plays don't overlap.
			if (Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length)
			{
				tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
				lastTimePlayedExpUpSound = Time.time;
			}
			yield return null;
		}
	}
	
	private IEnumerator AnimatePvpPointsTextmeshToValueCoroutine(int initialRating, int delta, float duration)
	{
		float t = 0;
		float val = 0;
		int intBuf = 0;
		int displayedValue = -1;
	
	
	
		// Same lookup as in StartAnimationCoroutine, but based on the rating at the start of the
		// match, so the league can then step up or down as the counted rating crosses thresholds.
		int curLeagueIdx = 0;
		for (int a = ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1; a >= 0; a--)
		{
			var reward = ArenaService.Instance.ArenaWeeklyRewardsList[a];
			if (ArenaService.Instance.MyRank <= reward.ReqRank || reward.ReqRank == 0)
			{
				if (initialRating >= reward.ReqRating)
				{
					curLeagueIdx = a;
					break;
				}
			}
		}
		var nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx+1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
		var curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
	
		while (t < duration)
		{
			t += Time.deltaTime;
			// On the last frame t passes duration, but Mathf.Lerp clamps its factor to 1, so the
			// final value equals delta exactly.
			val = Mathf.Lerp(0, delta, t / duration);
			intBuf = Mathf.RoundToInt(val);
			// The text, league changes and tick sound run only when the rounded value changes, not
			// every frame.
			if (displayedValue != intBuf)
			{
				displayedValue = intBuf;
				// Promotion needs three things: a rating strictly above the next league's
				// ReqRating, a league above the current one, and that league's rank rule met.
				// Example with leagues 0, 100, 300, 600, start 290 and delta +20: at +11 the
				// rating is 301 > 300, so the index becomes 2 and the text reads "301/600".
				if (delta > 0 && (initialRating + intBuf > nextLeague.ReqRating) && curLeagueIdx < ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)
				{
					if (nextLeague.ReqRank <= 0 || ArenaService.Instance.MyRank < nextLeague.ReqRank)
					{
						curLeagueIdx++;
                        curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                        nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx+1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                        _leagueUpParticleSystem.Play();
                        _player1LeagueIcon.SetSprite("iconLeague" + curLeagueIdx);
                        _player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(curLeagueIdx);
                    }
				}
				else if (delta < 0 && (initialRating + intBuf < curLeague.ReqRating) && curLeagueIdx > 0)
				{
					Debug.Log(initialRating + " " + intBuf);
					curLeagueIdx--;
                    curLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                    nextLeague = ArenaService.Instance.ArenaWeeklyRewardsList[Mathf.Min(curLeagueIdx+1, ArenaService.Instance.ArenaWeeklyRewardsList.Count - 1)];
                    _leagueDownParticleSystem.Play();
                    _player1LeagueIcon.SetSprite("iconLeague" + curLeagueIdx);
                    _player1LeagueTextmesh.text = ArenaService.Instance.LeagueToString(curLeagueIdx);
				}
            
                _player1RatingChangeTextMesh.text = intBuf >= 0 ? "+" + intBuf : intBuf.ToString();
                // The shown rating is floored at 0.
                _player1RatingTextMesh.text = Mathf.Max(initialRating + intBuf, 0) + "/" + nextLeague.ReqRating;
            
				tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
			}
            // The bar uses the unrounded value, so it moves smoothly between text updates.
            _player1RatingProgressBar.Value = (initialRating + val - curLeague.ReqRating)/(float)(nextLeague.ReqRating - curLeague.ReqRating);
			yield return null;
		}
	}
	
	private IEnumerator AnimateTextmeshToValueCoroutine(TextMeshPro textmesh, int value, float duration)
	{
		float t = 0;
		float val = 0;
		while (t < duration)
		{
			t += Time.deltaTime;
			// Uses the same clamped Lerp, counting from 0 to value over duration and writing the
			// text every frame.
			val = Mathf.Lerp(0, value, t / duration);
			textmesh.text = Mathf.RoundToInt(val).ToString();
			yield return null;
		}
	}
}
