/*
 * Wires the map's extra buttons and keeps their badges up to date. The mail and mission buttons
 * open their panels only when no blocking panel is showing. Three hotkeys move the marker to the
 * current world's CoOp, Events or Arena node and then run that node's reaction. Initialise sets
 * the counts once and subscribes to MailService and MissionService events that refresh them; each
 * call adds another set of handlers. OnDestroy destroys the looping punch tweens and unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class AdventureMapAdditionalUI : SolvaraMonoBehaviour {

	[SerializeField]
	private tk2dUIItem _mailBtn;
	[SerializeField]
	private GameObject _mailCountNode;
	[SerializeField]
	private TextMeshPro _mailCountTextMesh;
	[SerializeField]
	private tk2dUIItem _missionBtn;
	public tk2dUIItem QuestBtn {
		get { return _missionBtn; }
	}
	[SerializeField]
	private GameObject _missionCountNode;
	[SerializeField]
	private TextMeshPro _missionCountTextMesh;
	[SerializeField]
	private TextMeshPro _missionEventTextMesh;

	[SerializeField]
	private tk2dUIItem _coOpHotkey;
	[SerializeField]
	private tk2dUIItem _eventsHotkey;
	[SerializeField]
	private tk2dUIItem _arenasHotkey;

	public void Initialise() {
		_mailBtn.OnClick += delegate {
			// Mail is blocked by a non-stackable panel or by anything in the first stackable
			// stack. Missions check only the non-stackable panel.
			if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0]) {
				return;
			}

			SolvaraMonoSingletonPanel<MailPanel>.Instance.AnimateIn();
		};
		_missionBtn.OnClick += delegate {
			if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel) {
				return;
			}
			SolvaraMonoSingletonPanel<MissionPanel>.Instance.AnimateIn();
		};

		_coOpHotkey.OnClick += delegate {
			// Animates the hop and centres the camera. Because MoveToNodeIfExistInCurWorld calls
			// back even when the node is missing, the reaction still runs in a world without that
			// node.
			SolvaraMonoSingleton<AdventureMap>.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.CoOp, delegate {
				AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.CoOp);
			}, false, true);
        };
		_eventsHotkey.OnClick += delegate {
			SolvaraMonoSingleton<AdventureMap>.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.Events, delegate {
				AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.Events);
			}, false, true);
        };
		_arenasHotkey.OnClick += delegate {
			SolvaraMonoSingleton<AdventureMap>.Instance.MoveToNodeIfExistInCurWorld(AdvMapNodeType.Arena, delegate {
				AdventureMapSpecialNodeBtn.SpecialNodeReaction(AdvMapNodeType.Arena);
			}, false, true);
        };

		// Counts are drawn once now, so the badges are right before any service event arrives.
		UpdateMailCount ();
		UpdateMissionCount ();
		// Both mailbox changes and mail accepts recount. The success flag and rewards are ignored.
		SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete += HandleOnMailboxChangeComplete;
		SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete += HandleOnMailboxChangeComplete;
		SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete += HandleOnMissionListUpdateComplete;
	}

	private void OnDestroy() {
		if (_eventMissionTextPunchTween != null) {
			_eventMissionTextPunchTween.destroy ();
		}
		if (_missionBtnPunchTween != null) {
			_missionBtnPunchTween.destroy ();
		}
		if (_mailBtnPunchTween != null) {
			_mailBtnPunchTween.destroy ();
		}

		// Unsubscribes only when the service's Reference is set.
		if (SolvaraMonoSingleton<MailService>.Reference) {
			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete -= HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete -= HandleOnMailboxChangeComplete;
		}
		if (SolvaraMonoSingleton<MissionService>.Reference) {
			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete -= HandleOnMissionListUpdateComplete;
		}
	}

	private void HandleOnMailboxChangeComplete(bool success, List<RewardData> rewards) {
		UpdateMailCount ();
	}

	private void HandleOnMissionListUpdateComplete(bool success, List<RewardData> rewards, string mission) {
		UpdateMissionCount ();
	}


	private Tween _mailBtnPunchTween;
	/// <summary>
	/// Shows the mail count and starts one endless 5-degree punch rotation, which is reused while
	/// mail remains. Rotation is reset to upright before the tween starts and after it stops, so
	/// the shake stays centred on zero.
	/// </summary>
	private void UpdateMailCount() {
		if (SolvaraMonoSingleton<MailService>.Instance.MailList.Count > 0) {
			_mailCountNode.SetActive (true);
			_mailCountTextMesh.text = SolvaraMonoSingleton<MailService>.Instance.MailList.Count.ToString ();

			if (_mailBtnPunchTween == null) {
				_mailBtn.transform.localRotation = Quaternion.identity;
				_mailBtnPunchTween = Go.to (_mailBtn.transform, 1.5f, new TweenConfig ()
					.localRotation (new Vector3(0f, 0f, 5f))
					.setEaseType (EaseType.Punch)
					.setIterations (-1));
			}
		} else {
			if (_mailBtnPunchTween != null) {
				_mailBtnPunchTween.complete ();
				_mailBtnPunchTween.destroy ();
				_mailBtnPunchTween = null;
				_mailBtn.transform.localRotation = Quaternion.identity;
			}
			_mailCountNode.SetActive (false);
		}
	}

	private Tween _missionBtnPunchTween;
	private Tween _eventMissionTextPunchTween;
	/// <summary>
	/// The badge counts complete but unclaimed daily, event and lifetime missions. Example: daily
	/// missions incomplete, complete-unclaimed and claimed, plus two complete-unclaimed event
	/// missions, give 3. The event label works differently: it shows while any event mission is
	/// unclaimed, even an incomplete one that adds nothing to the count.
	/// </summary>
	public void UpdateMissionCount() {
		int totalUnclaimed = 0;
		int totalUncompleted = 0;

		for (int a = 0; a < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; a++) {
			if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions [a].IsComplete) {
				totalUncompleted++;
			} else if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions [a].Claimed) {
				totalUnclaimed++;
			}
		}
		// The event list may be null. The loop condition checks that before reading Count.
		for (int a = 0; SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null && a < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; a++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions [a].IsComplete && 
				!SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions [a].Claimed) {
				totalUnclaimed++;
			}
		}
		for (int a = 0; a < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; a++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions [a].IsComplete && 
				!SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions [a].Claimed) {
				totalUnclaimed++;
			}
		}

		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count > 0) {
			bool isHasUnclaimed = false;
			for (int a = 0; a < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; a++) {
				if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions [a].Claimed) {
					isHasUnclaimed = true;
					break;
				}
			}

			if (isHasUnclaimed) {
				_missionEventTextMesh.gameObject.SetActive (true);
				if (_eventMissionTextPunchTween == null) {
					// Endless punch on the event label's text scale, created only once while the
					// label stays shown.
					_eventMissionTextPunchTween = Go.to (_missionEventTextMesh, 1f, new TweenConfig ()
						.addTweenProperty (new SolvaraGoKitTextMeshProScaleTweenProperty(62f))
						.setEaseType (EaseType.Punch)
						.setIterations (-1));
				}
			} else {
				_missionEventTextMesh.gameObject.SetActive (false);
				if (_eventMissionTextPunchTween != null) {
					_eventMissionTextPunchTween.destroy ();
					_eventMissionTextPunchTween = null;
				}
			}
		} else {
			_missionEventTextMesh.gameObject.SetActive (false);
			if (_eventMissionTextPunchTween != null) {
				_eventMissionTextPunchTween.destroy ();
				_eventMissionTextPunchTween = null;
			}
		}

		if (totalUnclaimed > 0) {
			_missionCountNode.SetActive (true);
			_missionCountTextMesh.text = totalUnclaimed.ToString ();

			if (_missionBtnPunchTween == null) {
				_missionBtn.transform.localRotation = Quaternion.identity;
				_missionBtnPunchTween = Go.to (_missionBtn.transform, 1.5f, new TweenConfig ()
					.localRotation (new Vector3(0f, 0f, 5f))
					.setEaseType (EaseType.Punch)
					.setIterations (-1));
			}
		} else {
			if (_missionBtnPunchTween != null) {
				_missionBtnPunchTween.destroy ();
				_missionBtnPunchTween = null;
				// Resets rotation after destroying the tween, so the button does not stay tilted
				// mid-punch.
				_missionBtn.transform.localRotation = Quaternion.identity;
			}
			_missionCountNode.SetActive (false);
		}
	}
}
