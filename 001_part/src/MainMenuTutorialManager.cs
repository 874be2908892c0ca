/*
 * Runs the main menu's guided tutorials as coroutines that walk the player through the adventure
 * map, fusion, evolving, summoning, team setup, quests and the arena. Start waits for persistent
 * data, then reads cleared stages, owned units, gems, team slots and preferences to pick one
 * tutorial coroutine, which it keeps in _tutorialJob and waits on. Each tutorial drives the shared
 * MainMenuTutorialPanel step by step. It types a message through TextAppearSlowlyCoroutine,
 * tracked in _textAppearSlowlyJob, and waits for a tap. It then re-parents the looping pointer
 * onto a target control through MovePointerToCoroutine and polls panel IsShowing flags until the
 * player opens that target. The fusion, evolve and gacha tutorials chain into the next step by
 * replacing _tutorialJob, and finishing is recorded as a server-time timestamp, a local save and
 * CompleteTutorial.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;

/// <summary>
/// Every tutorial step reads and writes the same singleton panels, so at most one tutorial sequence
/// should be driving MainMenuTutorialPanel at a time. The fields below carry the state shared
/// between the coroutines.
/// </summary>
public class MainMenuTutorialManager : SolvaraMonoBehaviour
{
	/// <summary>
	/// Looping pointer-bob tween. MovePointerToCoroutine destroys it if it is still running before
	/// it starts another one, so only one bob animation moves the pointer at a time.
	/// </summary>
	Tween _animatePtrTween;
	/// <summary>
	/// Top-level tutorial job that Start waits on and kills on F10, and that OnDestroy kills. The
	/// fusion, evolve and gacha tutorials overwrite it with the next tutorial, so Start's wait loop
	/// follows the chain instead of ending when the first job finishes.
	/// </summary>
	Job _tutorialJob;
	/// <summary>
	/// Latest typing job. Nearly every step waits for its Completed flag before it accepts a tap,
	/// and each new message overwrites it.
	/// </summary>
	Job _textAppearSlowlyJob;
	/// <summary>
	/// Chapter node on the adventure map, captured from AdventureMap.TutorialChapter when the
	/// adventure tutorial begins. Its world position is pulled forward for highlighting and
	/// restored once the AdventurePanel opens.
	/// </summary>
	AdventureMapNode _tutorialChapterBtn;
	/// <summary>
	/// Typing speed in characters per second for TextAppearSlowlyCoroutine. At 40, 0.1 s of
	/// unscaled time rounds to 4 characters.
	/// </summary>
	float _charPerSec = 40;

	/// <summary>
	/// Unity runs an IEnumerator Start as a coroutine, so this can wait across frames. The
	/// if/else-if chain is ordered by stage progress: 1-1-1, then 1-1-2, then 1-1-3, then 1-2-1.
	/// The first stage key not yet cleared decides which tutorial runs, and the arena check
	/// afterwards is independent of that chain. The gacha tutorial calls Start again through
	/// Job.Make, so this method must stay re-entrant. It only starts jobs and reads state until the
	/// final teardown.
	/// </summary>
	IEnumerator Start()
	{
		// Every branch below reads User, Units, TeamData and UserPref, so nothing may run before
		// the data controller reports that it is initialised. The loop yields one frame at a time.
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}

		// Check for tutorial cleared
		if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-1"))
		{
			// First stage 1-1-1 not cleared: the first adventure tutorial runs. Argument 1 selects
			// its texts and the first stage entry in the stage list.
			if (GameGlobals.ActivateAnalytics)
				Analytics.CustomEvent("UA: Start Adventure Tutorial");

			_tutorialJob = Job.Make(StartAdventureTutorial(1));
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-1") &&
				 !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-2"))
		{
			// Fusion tutorial
			bool fusionUnitFound = false;

			// Stage 1-1-1 is cleared but 1-1-2 is not. If the player owns the fusion tutorial
			// unit, the fusion tutorial runs, and it starts adventure tutorial 2 itself when the
			// fusion animation appears. The break stops after the first match, so duplicate copies
			// of the unit start only one job.
			for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++)
			{
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].UnitNum == TutorialUnits.FUSION_UNIT)
				{
					fusionUnitFound = true;
					_tutorialJob = Job.Make(StartFusionTutorialCoroutine());
					break;
				}
			} 

			// Without the fusion unit the fusion lesson is skipped and the player goes straight to
			// the second adventure tutorial.
			if (!fusionUnitFound)
			{
				_tutorialJob = Job.Make(StartAdventureTutorial(2));
			}
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-2")
				&& !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-3") )
		{
			// Evolve tutorial
			bool evolveUnit1Found = false;
			// Both flags build up across different units rather than within one unit. For example,
			// if unit 0 is EVOLVE_UNIT and unit 3 is EVOLVE_MAT_1, the evolve tutorial starts at i
			// = 3.
			bool evolveUnit2Found = false;

			// Scans owned units for both evolve tutorial units. The check after the two ifs means
			// the job starts on the first index at which both have been seen, and the loop then
			// breaks.
			for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i++)
			{
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].UnitNum == TutorialUnits.EVOLVE_MAT_1)
				{
					evolveUnit1Found = true;
				}
				
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].UnitNum == TutorialUnits.EVOLVE_UNIT)
				{
					evolveUnit2Found = true;
				}

				if (evolveUnit1Found && evolveUnit2Found)
				{
					_tutorialJob = Job.Make(StartEvolveTutorialCoroutine());
					break;
				}
			}

			// This runs only if the scan ended without seeing both units. If it found both, the
			// evolve job already exists and this condition is false. Missing either unit goes to
			// adventure tutorial 3.
			if (!evolveUnit1Found || !evolveUnit2Found)
			{
				_tutorialJob = Job.Make(StartAdventureTutorial(3));
			}
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-1-3") &&
				!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-2-1"))
		{
			// Between stages 1-1-3 and 1-2-1 the summon lesson runs when the player has at least
			// 50 gems and has spent under 50 summoning. For example, Gems 60 with
			// GemsUsedToSummonUnits 0 starts it, while GemsUsedToSummonUnits 50 falls through to
			// the team check.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= 50 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits < 50)
			{
				_tutorialJob = Job.Make(StartGachaTutorialCoroutine());
			}
			else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits >= 50 &&
			         SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex == 0 &&
			         SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > 2 &&
			         !SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughTeamEquipTutorial)
			{
				// Check for empty teams available to place monster in
				int filledTeamSlot = 0;
				// openSlot stays -1 until the first empty slot is found. openSlotCost is the total
				// cost of the units already in team 0, not the cost of the open slot.
				int openSlot = -1;
				int openSlotCost = 0;

				// Walks team 0 once. It counts filled slots, adds each filled unit's Cost looked
				// up through UnitDataService, and records the index of the first null slot. Later
				// empty slots are ignored because openSlot is no longer negative.
				for (int slot = 0; slot < SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[0].Length; slot++)
				{
					if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[0][slot] != null)
					{
						filledTeamSlot++;
						openSlotCost += SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeamSlot(0, slot).UnitNum).Cost;
					}
					else if (openSlot < 0)
					{
						openSlot = slot;								
					}
				}

				// The team-equip lesson runs only for a sparse, cheap team: at most two filled
				// slots whose costs add up to 15 or less. For example, two units costing 5 and 8
				// give 13, which passes, but a third filled slot or costs of 9 and 8 (17) do not.
				if (filledTeamSlot <= 2 && openSlotCost <= 15)
				{
					_tutorialJob = Job.Make(StartEquipMonsterTutorial(openSlot));
				}
				else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AchievementsClaimed == 0)
				{
					// When the team is too full or too costly for the equip lesson, the
					// achievement lesson runs only if no achievement has been claimed yet.
					// Otherwise no tutorial job is started here.
					_tutorialJob = Job.Make(CollectAchievementTutorialCoroutine());
				}
			}
			else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp == 0)
			{
				// No summon or team lesson applies and completion was never recorded. A zero
				// timestamp works as the "not finished" marker, so setting it to server time,
				// saving locally and calling CompleteTutorial marks the tutorial done once.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
				SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
			}
		}
		else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp == 0)
		{
			// Stage 1-2-1 or later is cleared, which is past every guided stage. Completion is
			// recorded the same way, and only while the timestamp is still zero, so later launches
			// skip this.
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
			SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
		} 

		// Offered at player level 6 or higher, with no arena attempts and the preference flag
		// unset. It reassigns _tutorialJob after the chain above, so Start waits on the arena job
		// from here on. The arena coroutine itself first waits for the news view and web view to
		// be dealt with.
		if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughArenaTutorial && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() >= 6 && 
		    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesAttempted <= 0)
		{
			_tutorialJob = Job.Make(StartArenaTutorialCoroutine());
		}

		// Yields while a tutorial job is running. Pressing F10 breaks out early. If no job was
		// made, the loop ends at once and the teardown below is skipped.
		while (!Input.GetKeyDown(KeyCode.F10) && _tutorialJob != null && _tutorialJob.Running)
		{
			yield return null;
		}

		// Reached with a running job only when F10 ended the wait. The job is killed, and the
		// pointer is hidden and re-parented to this object so it is not left under a menu control.
		// The character sprite is hidden and the panel animates out.
		if (_tutorialJob != null && _tutorialJob.Running)
		{			
			_tutorialJob.Kill();
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = transform;
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.gameObject.SetActive(false);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(false);
		}
	}

	/// <summary>
	/// Kills only the top-level tutorial job when this object goes away. Coroutines started with
	/// StartCoroutine on this component stop along with it under Unity's rules.
	/// </summary>
	void OnDestroy()
	{
		if (_tutorialJob != null)
		{
			_tutorialJob.Kill ();
		}
	}

	/// <summary>
	/// Guides the player from wherever they are to a stage start button. If a non-stackable panel
	/// is open it first sends them home, then through the world portal if the current world is not
	/// 1. It then highlights the chapter node, stage entry num - 1, the friend list step and
	/// finally the pre-battle start button. num (1 to 3) picks the messages and the stage entry.
	/// The coroutine ends with the pointer left bobbing on the pre-battle start button.
	/// </summary>
	IEnumerator StartAdventureTutorial(int num)
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Tutorial Adventure Stage " + num);

		// Holds off while a fusion animation or unit description is showing. Each Reference check
		// comes before its Instance, so a panel that does not exist simply does not block.
		while ((SolvaraMonoSingletonPanel<FusionAnimationPanel>.Reference && SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing) || 
		       (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Reference && SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing)) {
			yield return null;
		}
		
		// AnimateIn(0) is called on the same shared panel that every tutorial here uses.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		_tutorialChapterBtn = SolvaraMonoSingleton<AdventureMap>.Instance.TutorialChapter;
		// Two diagonal two-point splines. path ends at (10,-10) and path1 at (10,10).
		// MovePointerToCoroutine uses only nodes[1] times 2, so the pointer bobs by (20,-20) for
		// path and by (20,20) for path1, relative to where it is placed.
		Vector3[] vectors = { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(vectors);
		vectors = new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		GoSpline path1 = new GoSpline(vectors);

		// A second wait on the fusion animation panel only, made after the tutorial panel has been
		// animated in.
		while (SolvaraMonoSingletonPanel<FusionAnimationPanel>.Reference && SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		// Some full-screen panel is covering the map, so the player is first guided to the Home
		// button on the bottom bar.
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
		{
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
			// The pointer is turned 90 degrees for bottom-bar buttons and turned back to 0 once
			// the panel closes.
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 300, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
			
			Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ADVENTURE";

			// The colour tag in this text is printed whole by TextAppearSlowlyCoroutine's tag
			// handling rather than letter by letter.
			_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go back to the <#ffff44>World Map</color>."));
			
			// Lets the text finish typing before a tap counts. A tap that skips the typing is not
			// also taken as the tap below.
			while (!_textAppearSlowlyJob.Completed)
			{
				yield return null;
			}

			// GetMouseButtonDown is true only on the frame the press starts, so a new tap is
			// needed after the text finishes.
			while (!Input.GetMouseButtonDown(0))
			{
				yield return null;
			}
			
			// Shrinks the dialog over 0.3 s and waits the same 0.3 s, so the next step begins once
			// the tween has finished.
			Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
			yield return new WaitForSeconds(.3f);

			// The Home button's world position is saved, the pointer is made its child, and the
			// button is moved to 50 below the foreground's z so it stands out from the tutorial
			// overlay. The saved position is put back after the panel closes.
			var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position;
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform;
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
			// The offset (160, 220) is in the Home button's local space because the pointer is now
			// its child.
			StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

			// Waits until no non-stackable panel is displayed, which happens once the player has
			// gone home.
			while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
			{
				yield return null;
			}

			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = oldBtnPos;
		}

		// From here both routes, with or without the Home detour, share the same map dialog setup.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ADVENTURE";
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(350, 300, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		// The foreground is set to scale zero just before tweening it to one, so it pops in even
		// if an earlier tween left it at another scale.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.localScale = Vector3.zero;
		
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		
		// Map pinch-zoom and this object's UI camera are turned off while the player follows the
		// map pointer. The UI camera is turned back on once the AdventurePanel is open.
		SolvaraMonoSingleton<CameraPinchZoom>.Instance.enabled = false;
		tk2dUICamera uiCam = tk2dUIManager.Instance.GetUICameraForControl(this.gameObject);
		uiCam.enabled = false;


		// Not in world 1 yet, so the player is first sent through the world portal returned by
		// FindNode(0, WorldPortal, 1).
		if (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 1)
		{
			_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hi, I'm Bob! Let's get started in Reyn Peninsular!"));

			AdventureMapNode node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.WorldPortal, 1);
			Vector3 btnPos = node.transform.position;
			// Only z changes, to 50 below the foreground, so the portal node keeps its screen
			// position and draws in front of the overlay.
			node.transform.position = new Vector3(btnPos.x, btnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

			// Pans the map camera onto the raised node.
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(node.transform.position, true);

			// The player sprite root is set to one below the node's local z so it keeps a fixed
			// depth relative to the raised node.
			Vector3 playerSpritePos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
			playerSpritePos.z = node.transform.localPosition.z - 1;
			SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = playerSpritePos;
			// The pointer is moved to the AdventureMap layer so it is drawn with the map objects.
			// Later steps set it back to MyUI for UI panels.
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
			// Only the fader's renderer is disabled, so the map is not darkened while the object
			// stays active.
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.GetComponent<Renderer>().enabled = false;

			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = node.transform;
			StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150), 0));
			// Every map node except world portals is disabled, leaving the portal as the only
			// usable node.
			SolvaraMonoSingleton<AdventureMap>.Instance.DisableNodesExcept(AdvMapNodeType.WorldPortal);

			while (!_textAppearSlowlyJob.Completed)
			{
				yield return null;
			}

			// Yields until the map reports world 1, which means the player has used the portal.
			while (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 1)
			{
				yield return null;
			}
		}
		
		// chapterBtnPos keeps the original world position so it can be restored once the
		// AdventurePanel opens. Only z is changed, to 50 below the foreground.
		Vector3 chapterBtnPos = _tutorialChapterBtn.transform.position;
		_tutorialChapterBtn.transform.position = new Vector3(chapterBtnPos.x, chapterBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		Vector3 pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
		// As with the portal, the player sprite sits one below the chapter node in local z.
		pos.z = _tutorialChapterBtn.transform.localPosition.z - 1;
		SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.GetComponent<Renderer>().enabled = false;
		
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = _tutorialChapterBtn.transform;
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150), 0));
		SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo(_tutorialChapterBtn.transform.position, true);
		// Special map nodes are disabled so the chapter node is the main target.
		SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();

		// num picks the greeting. Any value other than 1, 2 or 3 starts no new text, so the wait
		// below would check the previous typing job.
		switch (num)
		{
			case 1:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's check Collie Town out!"));
				break;

			case 2:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You're awesome! Let's go on another adventure together!"));
				break;

			case 3:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WOW! That was amazing! Don't forget little Bob when you're the top Battler in Spherea!"));
				break;
		}

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Waits for the AdventurePanel, which opens when the player taps the chapter node.
		while (!SolvaraMonoSingletonPanel<AdventurePanel>.Instance.IsShowing)
		{
			yield return null;
		}

		// Main pointer move part
		_tutorialChapterBtn.transform.position = chapterBtnPos;
		// The pointer is hidden before the scroll list is repositioned, then shown again by the
		// next MovePointerToCoroutine call.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// The stage quick-scroll value is set before item instances are read, so the positions
		// used below are taken at that scroll value.
		SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollableArea.Value = 1;
		// Shrinks the dialog over 0.1 s and waits for the tween before swapping the character
		// sprite.
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .1f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.1f);

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(350, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);

		// Uses stage entry num - 1, so num 1 highlights the first instance and num 3 the third.
		// The cast requires these list instances to be AdventurePanelStageScrollItem.
		AdventurePanelStageScrollItem scrollItem = (AdventurePanelStageScrollItem) SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1];
		scrollItem.transform.position = new Vector3(scrollItem.transform.position.x, scrollItem.transform.position.y,
		                                            SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		// The UI camera is turned back on because the next targets are UI panels rather than map
		// nodes.
		uiCam.enabled = true;

		// The pointer goes back to the MyUI layer for the panel controls.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("MyUI");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.GetComponent<Renderer>().enabled = false;
		// The pointer is parented to the single-player start button, and the co-op button
		// component is disabled so the single-player start is the route offered.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = scrollItem.StartSPBtn.transform;
		scrollItem.StartCoOpBtn.enabled = false;
		
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(200, -100), SolvaraMonoSingletonPanel<AdventurePanel>.Instance.TweenDuration));
		
		// Yields until the AdventurePanel closes, which happens once a stage start has been
		// chosen.
		while (SolvaraMonoSingletonPanel<AdventurePanel>.Instance.IsShowing)
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, 0.3f, new TweenConfig().scale(Vector3.one));

		// Restore the stage item's depth.
		Vector3 position = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1].transform.localPosition;
		// The stage item's local z is set straight to -1 rather than restored from a saved value.
		position.z = -1;
		SolvaraMonoSingletonPanel<AdventurePanel>.Instance.StageQuickScroll.ScrollListItemInstances[num - 1].transform.localPosition = position;

		// The pointer is hidden until the friend list step places it again.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);

		switch (num)
		{
			case 1:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Ross helped us pick an <#ffff44>ally</color> for our adventure! C'mon!"));
				break;
				
			case 2:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There are tons of Battlers on Spherea that you can adventure with!"));
				break;
				
			case 3:
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's make even more <#ffff44>friends</color> and grow powerful together!"));
				break;
		}

		// FriendListPanel receives the raised depth (foreground z minus 50) and the pointer sprite
		// for its own tutorial layout.
		SolvaraMonoSingletonPanel<FriendListPanel>.Instance.QuestTutorialSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                   SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite);
		
		// The offset (450, -140) is in whatever parent the pointer has at this moment.
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(450, -140), SolvaraMonoSingletonPanel<FriendListPanel>.Instance.TweenDuration));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// The last step waits for the pre-battle panel.
		while (!SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsShowing)
		{
			yield return null;
		}

		// The pointer is hidden and the dialog foreground is deactivated, then the pointer is
		// parented to StartBtn, which is a Transform here. StartBtn is raised to 50 below the
		// foreground's z and the pointer bobs there.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn;
		SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position = new Vector3(SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position.x,
		                                                                               SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StartBtn.position.y,
		                                                                               SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(280, -150), SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.TweenDuration));
	}

	/// <summary>
	/// Teaches fusion. Bottom-bar Units button, then the level-up button, then the inventory grid
	/// to pick a base unit, then the FusionPanel grid to pick material, then the Fuse button. The
	/// Fuse button is enabled only while at least one unit is selected. When the fusion animation
	/// panel appears, this hands off to adventure tutorial 2, which begins by waiting for that
	/// animation to finish.
	/// </summary>
	IEnumerator StartFusionTutorialCoroutine()
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Fusion Tutorial");

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		// Same pair of diagonal bob paths as the other tutorials: path bobs down-right and path1
		// up-right.
		Vector3[] path1nodes = { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(path1nodes);
		Vector3[] path2nodes = { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		GoSpline path1 = new GoSpline(path2nodes);

		// Special map nodes are disabled behind the dialog.
		SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "FUSION";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let me show you how to <#ffff44>level up</color> your <#ffff44>Battle Spheres</color>!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// A 90-degree pointer for the bottom-bar Units button, reset to 0 once UnitsPanel shows.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
		// The Units button is raised in z for highlighting. Its world position is saved here and
		// restored after UnitsPanel opens.
		var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

		while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;

		// The local position is saved for the restore at the inventory step. The world position is
		// only used to raise the button's z.
		var oldLvlUpBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.localPosition;
		oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform;
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		// The inventory filter is forced to TIME and the user's units are re-sorted before the
		// selection grid is set up for the tutorial.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();

		StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

		// Waits until the player opens the inventory through the level-up button.
		while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// The level-up button is put back from its saved local position.
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.LevelUpBtn.transform.localPosition = oldLvlUpBtnLocalPos;
		// The grid gets the raised depth and the pointer, with null as the third argument. The
		// evolve tutorial passes the selected-units list there instead.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                                        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, null);

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("First, select the <#ffff44>Battle Sphere</color> that you would like to <#ffff44>level up</color>."));
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);

		// The pointer is offset (125, -145) inside whatever parent the grid setup gave it.
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Waits for FusionPanel, which opens once a base unit is picked.
		while (!SolvaraMonoSingletonPanel<FusionPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		// Character hop: a relative +50 y tween of 0.15 s with two ping-pong iterations, so it
		// goes up and back down in about 0.3 s.
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform, .15f, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select the others that you want to <#ffff44>fuse</color> to the <#ffff44>Battle Sphere</color>."));
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<FusionPanel>.Instance.TweenDuration));
		// The inventory grid's tutorial state is cleared because FusionPanel has its own grid.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// The Fuse button's parent world position is saved. The parent, not the button, is raised,
		// and is restored after the fusion animation starts.
		var oldFuseBtnParentPos = SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position;
		SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, null);
		SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position = new Vector3(oldFuseBtnParentPos.x, oldFuseBtnParentPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		// The Fuse button starts disabled so the player has to pick material first.
		SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = false;

		// Remembers whether the pointer is currently on the Fuse button, so each branch below runs
		// only on a change in selection.
		var hasSelected = false;

		// Polls every frame until the fusion animation shows. Example: selecting one unit enables
		// Fuse and moves the pointer to it, and clearing back to zero disables Fuse, reruns the
		// grid setup and points back at the grid. Frames with no change start no pointer
		// coroutine.
		while (!SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
		{
			if (!hasSelected && SolvaraMonoSingletonPanel<FusionPanel>.Instance.SelectedUnits > 0)
			{
				hasSelected = true;
				SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = true;
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform;
				StartCoroutine(MovePointerToCoroutine(path, new Vector2(170, -130), 0));
			}
			else if (hasSelected && SolvaraMonoSingletonPanel<FusionPanel>.Instance.SelectedUnits <= 0)
			{
				hasSelected = false;
				SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.enabled = false;
				SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
				                                                                        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, null);
				StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), 0));
			}

			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// Chains into adventure tutorial 2 through _tutorialJob, so Start keeps waiting. Cleanup
		// continues in this coroutine after the new job is made.
		_tutorialJob = Job.Make(StartAdventureTutorial(2));
		SolvaraMonoSingletonPanel<FusionPanel>.Instance.UnitsGrid.TutorialUnitCleanUp();
		// The Fuse button's parent is put back from the saved world position.
		SolvaraMonoSingletonPanel<FusionPanel>.Instance.FuseBtn.transform.parent.position = oldFuseBtnParentPos;

		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: End Fusion Tutorial");
	}

	/// <summary>
	/// Teaches evolving along the same route as fusion: Units button, then evolve button, then
	/// inventory grid, then EvolvePanel grid, then Evolve button. The button follows the count of
	/// selected units. When the fusion animation panel shows, the panel animates out, the fader
	/// object is reactivated, and adventure tutorial 3 is chained through _tutorialJob.
	/// </summary>
	IEnumerator StartEvolveTutorialCoroutine()
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Evolve Tutorial");

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		var path1nodes = new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(path1nodes);
		var path2nodes = new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		var path1 = new GoSpline(path2nodes);

		// Special map nodes are disabled behind the dialog, as in fusion.
		SolvaraMonoSingleton<AdventureMap>.Instance.DisableSpecialNodes();
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "EVOLVE";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's find out how to <#ffff44>evolve</color> the <#ffff44>Battle Spheres</color> that you have!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// A 90-degree pointer for the bottom-bar button, reset after UnitsPanel opens.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
		var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

		while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;

		// The evolve button's local position is kept for the restore. Its world position is used
		// only to raise its z.
		var oldEvolveBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.localPosition;
		oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform;
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		// The same TIME filter and re-sort as the fusion tutorial, done before the grid setup.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

		while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// The evolve button is restored from its saved local position once the inventory is open.
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.EvolveBtn.transform.localPosition = oldEvolveBtnLocalPos;
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("First, select the <#ffff44>Battle Sphere</color> that you would like to <#ffff44>evolve</color>."));
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
		// The inventory grid is set up with the raised depth and the pointer, and no selected
		// list.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                                        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, null);
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Waits for EvolvePanel, which opens once a unit to evolve is picked.
		while (!SolvaraMonoSingletonPanel<EvolvePanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		// The same 0.3 s up-and-down hop of the character as in fusion.
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform, .15f, new TweenConfig().localPosition(new Vector3(0, 50, 0), true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select the required number of other spheres to start <#ffff44>evolving</color>."));
		// The inventory grid's tutorial state is cleared now that EvolvePanel is open.
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// The Evolve button's parent world position is saved. The parent is raised and restored
		// after the animation starts.
		var oldEvolveBtnParentPos = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position;
		// This grid setup also receives EvolvePanel's SelectedUnits list.
		SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                                 SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits);
		SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position = new Vector3(oldEvolveBtnParentPos.x, oldEvolveBtnParentPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = false;
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<EvolvePanel>.Instance.TweenDuration));

		// One more tap is waited for before selection tracking begins.
		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		// The last seen selection count. It starts at -1 so the first frame always matches one
		// branch. Example: 0 selected takes the second branch at once (0 is not -1), disabling
		// Evolve. Selecting 1, then 2, each takes the first branch and moves the pointer onto
		// Evolve again.
		var hasSelected = -1;

		// Polls until the fusion animation panel shows, which this tutorial also uses as its end
		// signal.
		while (!SolvaraMonoSingletonPanel<FusionAnimationPanel>.Instance.IsShowing)
		{
			if (SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count >= 1 && hasSelected != SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count)
			{
				hasSelected = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count;
				SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = true;
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform;
				StartCoroutine(MovePointerToCoroutine(path, new Vector2(170, -130), SolvaraMonoSingletonPanel<EvolvePanel>.Instance.TweenDuration));
			}
			else if (SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count < 1 && hasSelected != SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count)
			{
				hasSelected = SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits.Count;
				SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.enabled = false;
				SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
				                                                                                 SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, SolvaraMonoSingletonPanel<EvolvePanel>.Instance.SelectedUnits);
				StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), 0));
			}

			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// Animates the tutorial panel out before chaining adventure tutorial 3, which animates it
		// back in.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(false);
		_tutorialJob = Job.Make(StartAdventureTutorial(3));
		SolvaraMonoSingletonPanel<EvolvePanel>.Instance.UnitsSelectionGrid.TutorialUnitCleanUp();
		SolvaraMonoSingletonPanel<EvolvePanel>.Instance.EvolveBtn.transform.parent.position = oldEvolveBtnParentPos;	
		// The fader object is turned back on, because the adventure step relies on it being active
		// when it disables its renderer.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(true);

		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: End Evolve Tutorial");
	}
	
	/// <summary>
	/// Teaches summoning: a dialog, then the Summon button, then a second dialog on SummonPanel,
	/// then the highlighted summon button and active scroll item. When the summon animation panel
	/// shows, the panel animates out and Start is run again as _tutorialJob, so the next tutorial
	/// is chosen from the updated records.
	/// </summary>
	IEnumerator StartGachaTutorialCoroutine()
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Gacha Tutorial");

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		var path1nodes = new[] { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(path1nodes);
		var path2nodes = new[] { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		var path1 = new GoSpline(path2nodes);

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "SUMMONING";
		// The 50 in the text matches the gem threshold Start checks before choosing this tutorial.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WOW! You've earned 50 <#ffff44>Gems</color> already! This will get you a powerful <#ffff44>Battle Sphere</color> for sure! C'mon!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// A 90-degree pointer for the bottom-bar Summon button, reset once SummonPanel shows.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
		// The Summon button's world position is saved before its z is raised, and restored after
		// SummonPanel opens.
		var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform;
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

		// Waits until the player opens SummonPanel.
		while (!SolvaraMonoSingletonPanel<SummonPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.SummonBtn.transform.position = oldBtnPos;

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I heard the <#ffff44>Battle Spheres</color> from the <#ffff44>Premium Summon</color> are awesome!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// GachaTutorialSetup is called before the pointer is parented to SummonPanel's summon
		// button.
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.GachaTutorialSetup();
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform;
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(210, -130), SolvaraMonoSingletonPanel<SummonPanel>.Instance.TweenDuration));

		// Local positions are saved for the restore. The world positions read after them are used
		// only to raise z.
		var oldSummonBtnLocalPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.localPosition;
		var oldSummonScrollItemLocalPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.localPosition;

		oldBtnPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.position;
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		
		oldBtnPos = SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.position;
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		// Waits for the summon animation, which starts once the player summons.
		while (!SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(false);
		// Runs Start again as the new _tutorialJob, so the tutorial choice is made again from
		// fresh records. If the summon brought GemsUsedToSummonUnits to 50 and the team rules
		// hold, the equip tutorial is picked, and that tutorial first waits for the summon
		// animation to close.
		_tutorialJob = Job.Make(Start());
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.SummonBtn.transform.localPosition = oldSummonBtnLocalPos;
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.ActiveSummonScrollItem.transform.localPosition = oldSummonScrollItemLocalPos;
		
		// GachaTutorialCompleted is called after both highlighted objects are restored.
		SolvaraMonoSingletonPanel<SummonPanel>.Instance.GachaTutorialCompleted();

		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: End Gacha Tutorial");
	}

	/// <summary>
	/// Teaches putting a unit on team 0. Units button, then Team Setup, then team slot openSlot,
	/// then the inventory grid, back to TeamPanel and a closing message. It then sets
	/// WentThroughTeamEquipTutorial and starts the achievement lesson. openSlot is the first empty
	/// index of team 0 found by Start.
	/// </summary>
	IEnumerator StartEquipMonsterTutorial(int openSlot)
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Equip Unit Tutorial");

		// Holds off while the summon animation or a unit description is showing, which is how this
		// waits out the gacha tutorial's ending.
		while (SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.IsShowing || 
		       SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		Vector3[] path1nodes = { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(path1nodes);
		Vector3[] path2nodes = { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		GoSpline path1 = new GoSpline(path2nodes);

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "TEAM SETUP";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's learn how to place the new <#ffff44>Battle Sphere</color> on your team!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// A 90-degree pointer for the bottom-bar Units button, reset after UnitsPanel opens.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
		var oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform;
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

		while (!SolvaraMonoSingletonPanel<UnitsPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.UnitsBtn.transform.position = oldBtnPos;

		// The Team Setup button's local position is kept for the restore. Its world position is
		// used only to raise z.
		var oldTeamSetupBtnLocalPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.localPosition;
		oldBtnPos = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform;
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		StartCoroutine(MovePointerToCoroutine(path, new Vector2(215, -150), SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TweenDuration));

		// Waits until the player opens TeamPanel through the Team Setup button.
		while (!SolvaraMonoSingletonPanel<TeamPanel>.Instance.IsShowing)
		{
			yield return null;
		}
		
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// Team Setup is restored from its saved local position once TeamPanel shows.
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.TeamSetupBtn.transform.localPosition = oldTeamSetupBtnLocalPos;
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Tap on the empty slot to place your new <#ffff44>Battle Sphere</color> there."));
		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));

		yield return new WaitForSeconds(.3f);

		// Team scrolling is disabled so the highlighted icon stays where the pointer is.
		// ScrollItems[0] is team 0, the same team Start scanned for openSlot. The icon at openSlot
		// is raised in z only.
		SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollableArea.enabled = false;
		SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position = new Vector3(SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position.x,
		                                                                                                              SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform.position.y,
		                                                                                                              SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[openSlot].transform;
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<TeamPanel>.Instance.TweenDuration));

		// The TIME filter and unit re-sort are applied before the inventory that the empty slot
		// opens.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.InventoryFilter = InventoryFilterEnum.TIME;
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.SortUnits();

		// Waits for the inventory, which opens when the player taps the empty slot.
		while (!SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// Scrolling is turned back on, and every team 0 icon's local z is set to -1, not just the
		// raised one.
		SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollableArea.enabled = true;
		for (int i = 0; i < SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons.Length; i++)
		{
			SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition = new Vector3(SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition.x,
			                                                                                                            SolvaraMonoSingletonPanel<TeamPanel>.Instance.ScrollItems[0].UnitIcons[i].transform.localPosition.y, -1);
		}
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitSetup(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50,
		                                                                                        SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite, null);

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Now, select your new <#ffff44>Battle Sphere</color>."));
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(125, -145), SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.TweenDuration));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Waits for TeamPanel to show again after a unit has been chosen in the inventory.
		while (!SolvaraMonoSingletonPanel<TeamPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.UnitSelectionGrid.TutorialUnitCleanUp();
		// The preference flag is set, so Start's equip branch is no longer taken on later runs.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughTeamEquipTutorial = true;

		// The pointer is re-parented to this object so it does not stay under a team icon.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = transform;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "TEAM SETUP";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Your team looks so much stronger now!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Uses the held state, so a press that is still down when the text finishes passes this
		// wait at once.
		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: End Equip Unit Tutorial");

		// Started with StartCoroutine, not Job.Make. This equip job therefore finishes here, and
		// Start's wait loop can end while the achievement lesson keeps running on this component.
		StartCoroutine(CollectAchievementTutorialCoroutine());
	}

	/// <summary>
	/// Teaches quests and claiming a reward. It goes home first if a full-screen panel is open,
	/// then to the Quest button, the achievement tab, and the first complete unclaimed entry's
	/// collect button. After a closing message and a tap, it records completion with a server-time
	/// timestamp, a local save and CompleteTutorial, then animates the panel out.
	/// </summary>
	IEnumerator CollectAchievementTutorialCoroutine()
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Collect Achievement Tutorial");

		Vector3[] path1nodes = { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		GoSpline path = new GoSpline(path1nodes);
		Vector3[] path2nodes = { new Vector3(-10, -10, 0), new Vector3(10, 10, 0) };
		GoSpline path1 = new GoSpline(path2nodes);
		// oldBtnPos is reused for each highlighted button in turn, so it holds only the most
		// recent saved position.
		Vector3 oldBtnPos;

		// Some full-screen panel is open, so the player is sent to Home first, the same way as in
		// the adventure tutorial.
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
		{
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "QUESTS";
			_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Let's go collect your reward for completing the tutorial!"));

			while (!_textAppearSlowlyJob.Completed)
			{
				yield return null;
			}
			
			// A fixed 0.3 s pause, so the press that skipped the typing is not taken as the tap
			// below.
			yield return new WaitForSeconds(.3f);

			while (!Input.GetMouseButton(0))
			{
				yield return null;
			}

			Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
			yield return new WaitForSeconds(.3f);

			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 90);
			// The Home button's position is saved, the button is raised, and it is restored once
			// no non-stackable panel is shown.
			oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position;
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform;
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
			
			StartCoroutine(MovePointerToCoroutine(path1, new Vector2(160, 220), 0));

			while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
			{
				yield return null;
			}

			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.eulerAngles = new Vector3(0, 0, 0);
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HomeBtn.transform.position = oldBtnPos;
			Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
		}
		
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "QUESTS";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Look at the <#ffff44>Quest Board</color> to review your progress and claim awesome rewards!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		yield return new WaitForSeconds(.3f);

		// The Quest button under AdditionalUI is raised and the pointer is put on it. It is
		// restored when MissionPanel opens.
		oldBtnPos = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform;
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(110, -130), 0));

		while (!SolvaraMonoSingletonPanel<MissionPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.QuestBtn.transform.position = oldBtnPos;

		// The achievement tab button is raised the same way, and only its z is restored after the
		// list switches.
		oldBtnPos = SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform;
		SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);

		StartCoroutine(MovePointerToCoroutine(path, new Vector2(200, -100), 0));

		// Yields until MissionPanel shows the Lifetime list, which is set when the achievement tab
		// is chosen.
		while (SolvaraMonoSingletonPanel<MissionPanel>.Instance.MissionListType != MissionPanel.MissionListDisplay.Lifetime)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position = new Vector3(SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position.x,
		                                                                                             SolvaraMonoSingletonPanel<MissionPanel>.Instance.AchievementBtn.transform.position.y, oldBtnPos.z);

		MissionPanelScrollItem missionItem = null;
		MissionData missionData = null;

		// Scans only the displayed scroll items for the first entry that has an attached mission,
		// is complete and is not claimed. The break keeps missionItem on that entry. If none
		// match, missionData stays null and missionItem ends on the last item scanned.
		for (int i = 0; i < SolvaraMonoSingletonPanel<MissionPanel>.Instance.QuickScrollableArea.ScrollListDisplayCount; i++)
		{
			missionItem = (MissionPanelScrollItem)SolvaraMonoSingletonPanel<MissionPanel>.Instance.QuickScrollableArea.ScrollListItemInstances[i];

			if (missionItem.AttachedMission != null && missionItem.AttachedMission.IsComplete && !missionItem.AttachedMission.Claimed)
			{
				missionData = missionItem.AttachedMission;
				// The dialog grows back only when a claimable entry is found. The other case is
				// handled after the claim wait.
				Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ACHIEVEMENTS";
				_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Looks like we're done with this one... <#ffff44>Claim your reward</color>!"));

				// The collect button's position is saved for the restore after the claim. The
				// button is raised and the pointer points at it.
				oldBtnPos = missionItem.CollectBtn.transform.position;
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = missionItem.CollectBtn.transform;
				missionItem.CollectBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
				StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -100), 0));
				break;
			}
		}

		// If no entry matched, this is the earlier Quest Board text job, which has already
		// finished, so the wait passes straight away.
		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// This waits until the chosen achievement, if one was found, has been claimed. missionData
		// is set only in the loop above.
		while (missionData != null && !missionData.Claimed)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		// A found entry gets its collect button put back. With no entry, the dialog, which was
		// shrunk before the Quest button step, is grown again here instead.
		if (missionData != null)
			missionItem.CollectBtn.transform.position = oldBtnPos;
		else
			Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(250, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "GOOD LUCK";
		// The player's NameForTranslation is placed inside a colour tag. TextAppearSlowlyCoroutine
		// prints the tags whole but still types the name letter by letter.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Awesome, <#ffff44>" + 
		                                                          SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation +
		                                                          "</color>! I am sure you'll do well at the <#ffff44>496th games</color>! Time for you to be off on your own... don't worry Ross and I will be around!"));

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		// Waits for any reward collection panel opened by the claim to close before the final tap.
		while (SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		// Completion is recorded the same way as Start's shortcut branches: server time as the
		// timestamp, then a local save, then CompleteTutorial.
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		SolvaraMonoSingleton<UserUnitDataService>.Instance.CompleteTutorial();
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(false);

		// With analytics on, this sends the end event and also calls the external
		// tutorial-complete tracking.
		if (GameGlobals.ActivateAnalytics)
		{
			Analytics.CustomEvent("UA: End Collect Achievement Tutorial");
			MelveLor.BraroLinAnalytics.endTutorialCompleteTracking();
		}
	}

	/// <summary>
	/// Introduces the arena. It waits for the news view and any web view, then shows a level
	/// message with UI input off. It walks the player to world 0 through the portal if needed, then
	/// to the arena node, and highlights that node until ArenaPanel opens. It then restores what it
	/// moved, sets WentThroughArenaTutorial and saves.
	/// </summary>
	IEnumerator StartArenaTutorialCoroutine()
	{
		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: Start Arena Tutorial");

		// Integer division by 86400 puts both timestamps into whole periods, so this waits until
		// the news panel was last viewed in the same period as the server time. For example,
		// 172800 and 190000 both give 2, while 100000 gives 1 and keeps waiting.
		while (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NewsPanelLastViewTimestamp / 86400 != SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime/86400)
			yield return null;


		// The Reference check comes first, so a missing web view does not block.
		while (SolvaraMonoSingletonPanel<WebViewPanel>.Reference && SolvaraMonoSingletonPanel<WebViewPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateIn(0);
		// The fader object is turned off for the message and turned back on when the arena node is
		// highlighted.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(false);
		Vector3[] path1nodes = { new Vector3(-10, 10, 0), new Vector3(10, -10, 0) };
		var path = new GoSpline(path1nodes);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition = new Vector3(300, 350, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TutorialSprite.transform.localPosition.z);
		// The foreground is set to zero scale right before the tween to one, so it pops in.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.localScale = Vector3.zero;

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .5f, new TweenConfig().scale(Vector3.one));

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.TitleTextMesh.text = "ARENA";
		// The current level is inserted into the message, so it reads 6 or more at this point.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wow, <#ffff44>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.NameForTranslation +
		                                                          "</color>, I've never seen anyone reach level " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() +
		                                                          " so fast! You can now do battle in the 496th games' preparatory <#ffff44>Arena</color>!"));
		// UI input and this object's UI camera are turned off while the player sprite walks. Input
		// comes back once the walk reaches the arena node, and the camera once ArenaPanel opens.
		tk2dUIManager.Instance.InputEnabled = false;
		tk2dUICamera uiCamera = tk2dUIManager.Instance.GetUICameraForControl(this.gameObject);
		uiCamera.enabled = false;

		while (!_textAppearSlowlyJob.Completed)
		{
			yield return null;
		}

		while (!Input.GetMouseButton(0))
		{
			yield return null;
		}

		// carryOn is set only by the move callback, and is reset before the second walk so each
		// wait uses its own completion.
		var carryOn = false;
		AdventureMapNode node = null;
		// Outside world 0, the player first walks to the current world's portal node. The lambda
		// passed to HandlePlayerMoveToNode sets carryOn when the move ends, then the world is
		// changed to 0.
		if (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 0)
		{
			node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId, AdvMapNodeType.WorldPortal, 0);
			SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(node, () => carryOn = true, false, true);

			// A fixed 0.3 s pause before polling the move callback.
			yield return new WaitForSeconds(.3f);

			while (!carryOn)
			{
				yield return null;
			}

			SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(0, AdvMapNodeType.WorldPortal, 1);

			// A pause after ChangeWorld before looking up the arena node in world 0.
			yield return new WaitForSeconds(.3f);

		}

		carryOn = false;
		// In world 0 the player walks to the arena node, and the coroutine waits for the callback
		// in the same way.
		node = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.Arena, 0);
		SolvaraMonoSingleton<AdventureMap>.Instance.HandlePlayerMoveToNode(node, () => carryOn = true, false, true);

		while (!carryOn)
		{
			yield return null;
		}
		
		tk2dUIManager.Instance.InputEnabled = true;

		AdventureMapNode arenaBtn = SolvaraMonoSingleton<AdventureMap>.Instance.FindNode(0, AdvMapNodeType.Arena, 0);
		// The arena node's world position is saved for the restore after ArenaPanel opens.
		var oldBtnPos = arenaBtn.transform.position;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = arenaBtn.transform;
		// The pointer goes onto the AdventureMap layer so it is drawn with the map. It is set back
		// to MyUI afterwards.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("AdventureMap");

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(true);
		// The fader's local position is saved. The fader is then active with its renderer off,
		// parented to the arena node at local (0,0,1), and given the map layer. All of this is
		// undone after ArenaPanel opens.
		Vector3 oldBgPos = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.GetComponent<Renderer>().enabled = false;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.parent = arenaBtn.transform;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition = new Vector3(0,0,1);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.layer = LayerMask.NameToLayer("AdventureMap");

		Vector3 pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
		// The player sprite root is moved 650 lower in local z while the arena node is
		// highlighted.
		pos.z -= 650;
		SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;

		// Only z changes, to 50 below the foreground, so the arena node keeps its screen position.
		arenaBtn.transform.position = new Vector3(oldBtnPos.x, oldBtnPos.y, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform.position.z - 50);
		StartCoroutine(MovePointerToCoroutine(path, new Vector2(150, -150), 0));

		// Waits until the player taps the arena node and ArenaPanel shows.
		while (!SolvaraMonoSingletonPanel<ArenaPanel>.Instance.IsShowing)
		{
			yield return null;
		}

		Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ForegroundTransform, .3f, new TweenConfig().scale(Vector3.zero));
		// The UI camera turned off before the walk is turned back on.
		uiCamera.enabled = true;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.layer = LayerMask.NameToLayer("MyUI");
		// Pointer and fader return to this object, with the fader's saved local position and the
		// MyUI layer, so later tutorials find them where they expect.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.parent = this.transform;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.parent = this.transform;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.transform.localPosition = oldBgPos;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.layer = LayerMask.NameToLayer("MyUI");
		node.transform.position = oldBtnPos;

		pos = SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition;
		// The player sprite root gets 600 added back to its local z.
		pos.z += 600;
		SolvaraMonoSingleton<AdventureMap>.Instance.PlayerSpriteRootTransform.localPosition = pos;

		// The flag stops Start from offering the arena lesson again, and it is saved locally
		// straight away.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughArenaTutorial = true;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.BackgroundFader.gameObject.SetActive(false);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.AnimateOut(false);

		if (GameGlobals.ActivateAnalytics)
			Analytics.CustomEvent("UA: End Arena Tutorial");
	}

	/// <summary>
	/// Types contentText into the panel's content text a few characters per frame, at _charPerSec
	/// on unscaled time. A held mouse button shows the rest at once. For non-English players the
	/// text is first replaced by its translation, and Arabic gets reversed text and right-to-left
	/// styling. Colour tags are added to the output whole rather than split across updates.
	/// </summary>
	IEnumerator TextAppearSlowlyCoroutine(string contentText)
	{
		// The old message is cleared at once and typing begins after a 0.3 s delay.
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = string.Empty;
		StringBuilder sb = new StringBuilder();

		yield return new WaitForSeconds(.3f);

		// Only non-English users are translated. A missing translation leaves the English text in
		// place and logs a warning.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
		{
			var translationFound = true;
			string trans = string.Empty;
			
			if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name))
			{
				// Username is empty.
				trans = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref translationFound);
			}
			else 
			{
				// Username is NOT empty.
				trans = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref translationFound).ReplaceInsensitive("playername", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
			}
			
			
			if (translationFound)
			{
				// Good to go
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
				{
					// For Arabic the translated text is passed through Reverse, and the text mesh
					// is set to right-to-left, top-right alignment, with its colour taken from the
					// gradient's bottom-left.
					contentText = trans.Reverse();
					SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.isRightToLeftText = true;
					SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.alignment = TextAlignmentOptions.TopRight;
					SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.color = SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.colorGradient.bottomLeft;
					// Spacing is raised on every Arabic message but capped. characterSpacing -8
					// becomes -3 and -2 becomes 0, while lineSpacing -30 becomes -20 and -15
					// becomes -10. Repeated messages climb to those caps of 0 and -10.
					SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.characterSpacing = Mathf.Min(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.characterSpacing + 5f, 0);
					SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.lineSpacing = Mathf.Min(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.lineSpacing + 10f, -10);
				}
				else
				{
					contentText = trans;
				}
				// The font is swapped through DynamicAssetsManager only when a translation was
				// found.
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.font);
			}
			else
			{
				Debug.LogWarning("Missing translation: " + contentText);
			}
		}

		var i = 0;
		var printTimePassed = 0f;
		var charsToPrint = 0;
		
		// Each pass either finishes at once on a held button or adds the characters earned since
		// the last update.
		while (i < contentText.Length)
		{
			// Skip current textmesh
			if (Input.GetMouseButton(0))
			{
				// The full text is shown, and the 0.3 s wait keeps the same press from being read
				// at once as the caller's next tap.
				SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = contentText;
				yield return new WaitForSeconds(.3f);
				break;
			}
			
			printTimePassed = 0;
			charsToPrint = 0;

			// Unscaled time builds up frame by frame until it rounds to at least one character. At
			// 40 per second, a 0.016 s frame gives 0.64, which rounds to 1 character per frame.
			// Two 0.01 s frames give 0.4 and then 0.8, so the first character shows on the second
			// frame.
			while (charsToPrint < 1)
			{
				yield return null;
				printTimePassed += Time.unscaledDeltaTime;
				charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
			}
			
			// The end of this batch is clamped to the text length, so a long stall cannot run past
			// the string.
			var charsEnd = Mathf.Clamp(i + charsToPrint, 0, contentText.Length);
			
			while (i < charsEnd)
			{
				// On a tag start, the batch end is pushed past the tag. For "<#ffff44>", the '#'
				// adds 8, so the '<' and the 8 characters after it go out together. For
				// "</color>", 'c' at i + 2 adds 7, covering all 8 characters. The text mesh never
				// gets half a tag.
				if (contentText[i] == '<')
				{
					if (contentText[i + 1] == '#')
						charsEnd += 8;
					else if (contentText[i + 2] == 'c')
						charsEnd += 7;
				}
				// The end is clamped again after each extension, so a tag near the end cannot push
				// it past the string.
				charsEnd = Mathf.Clamp(charsEnd, 0, contentText.Length);
				sb.Append(contentText[i]);
				i++;
			}
			
			// The whole text built so far is assigned after each batch, not only the new
			// characters.
			SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.ContentTextMesh.text = sb.ToString();
		}
	}

	/// <summary>
	/// Puts the pointer at toPos in the local space of its current parent, at z -20, shows it, and
	/// starts an endless ping-pong bob. Callers re-parent the pointer before calling, so toPos is
	/// always relative to the control being highlighted.
	/// </summary>
	IEnumerator MovePointerToCoroutine(GoSpline path, Vector2 toPos, float duration)
	{
		// A still-running bob tween is destroyed, so a newly placed pointer is not also moved by
		// the old tween.
		if (_animatePtrTween != null && _animatePtrTween.state == TweenState.Running)
			_animatePtrTween.destroy();

		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.localScale = Vector3.one;
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform.localPosition = new Vector3(toPos.x, toPos.y, -20);
		SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.gameObject.SetActive(true);
		// A 0.6 s relative local-position tween to path.nodes[1] times 2, looping without end in
		// ping-pong. For path, (10,-10) becomes an offset of (20,-20). For path1, (10,10) becomes
		// (20,20).
		_animatePtrTween = Go.to(SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Instance.PointerSprite.transform, .6f, new TweenConfig().localPosition(path.nodes[1] * 2, true).setIterations(-1, LoopType.PingPong));

		// Yields one frame, so callers can start this with StartCoroutine.
		yield return null;
	}
}
