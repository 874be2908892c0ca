/*
 * Keeps one player marker on one of several map worlds and moves it between the nodes of the
 * active world. A world change shows only that world's root object, sets the camera bounds, zoom
 * and marker scale for it, and places the marker at once. A move within a world either snaps the
 * marker or runs a hopping tween as a Job. Lookups scan the serialized world array by WorldId. The
 * current world id and current node are shared by moves, centering and the disable methods. Moves
 * and world changes write the last visited world, node type and index to user preferences, and
 * Start restores from those values.
 */
using UnityEngine;
using System.Collections;

public class AdventureMap : SolvaraMonoSingleton<AdventureMap> {

	[SerializeField]
	private Transform _playerSpriteRootTransform;
	public Transform PlayerSpriteRootTransform {
		get { return _playerSpriteRootTransform; }
	}
	[SerializeField]
	private SpriteRenderer _playerSprite;
	[SerializeField]
	private TrailRenderer _playerSpriteTrail;
	[SerializeField]
	private AudioClip _playerSpriteTravelSfx;

	[SerializeField]
	private CloudParticleSystem _cloudSystem;

	[SerializeField]
	private AdventureMapWorld[] _worlds;

	private SolvaraMonoBehaviour _playerMarkerCurNode;
	/// <summary>
	/// Holds -1000 until Start or ChangeWorld sets it. HandlePlayerMoveToNode saves this value as
	/// LastVisitedWorld, whatever the target node's own world is.
	/// </summary>
	private int _playerMarkerCurrentWorldId = -1000;
	public int CurWorldId {
		get { return _playerMarkerCurrentWorldId; }
	}

	/// <summary>
	/// Running move or centering animation. Each new animation kills an unfinished one first, so
	/// only one coroutine tweens the marker at a time.
	/// </summary>
	private Job _playerMovingNodeJob;

	public void UpdateLeaderUnit(int unitNumber) {
		_playerSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit (unitNumber);
	}

	/// <summary>
	/// Asks for the first chapter node of world 1. Through FindNode's fallback, this can return
	/// another active chapter node when id 1 is missing or hidden.
	/// </summary>
	public AdventureMapNode TutorialChapter {
		get { return FindNode (1, AdvMapNodeType.AdventureChapter, 1); }
	}

	/// <summary>
	/// Scans nodes in array order and skips inactive ones and nodes of other types. An exact NodeId
	/// match wins. The first later node whose id is above nodeIdx returns the match seen before it.
	/// If neither happens, the last match seen is returned. Example: chapters 1, 2, 4 and a request
	/// for 3 give node 2. With the default 0, node 1 is stored and node 2 then returns it. Returns
	/// null if the world or any matching active node is missing.
	/// </summary>
	public AdventureMapNode FindNode(int worldId, AdvMapNodeType type, int nodeIdx = 0) {
		AdventureMapWorld world = null;
		for (int a = 0; a < _worlds.Length; a++) {
			if (worldId == _worlds [a].WorldId) {
				world = _worlds [a];
				break;
			}
		}

		AdventureMapNode prevNode = null;
		if (world != null) {
			for (int a = 0; a < world.Nodes.Length; a++) {
				if (world.Nodes [a].gameObject.activeSelf && type == world.Nodes [a].NodeType) {
					if (world.Nodes [a].NodeId == nodeIdx) {
						return world.Nodes [a];
					} else if(prevNode != null && world.Nodes[a].NodeId > nodeIdx) {
						// return previous
						return prevNode;
					} else {
						prevNode = world.Nodes [a];
					}
				}
			}
		}


		return prevNode;
	}

	/// <summary>
	/// Looks only at active WorldPortal and BattleTowerEnterPortal nodes in world worldId, and
	/// picks the one whose WorldId field equals worldIdParam. ChangeWorld passes the id of the
	/// world being left.
	/// </summary>
	public AdventureMapNode FindWorldPortalNode(int worldId, int worldIdParam) {
		AdventureMapWorld world = null;
		for (int a = 0; a < _worlds.Length; a++) {
			if (worldId == _worlds [a].WorldId) {
				world = _worlds [a];
				break;
			}
		}

		if (world != null) {
			for (int a = 0; a < world.Nodes.Length; a++) {
				if (world.Nodes [a].gameObject.activeSelf) {
					if (world.Nodes [a].NodeType == AdvMapNodeType.WorldPortal || world.Nodes [a].NodeType == AdvMapNodeType.BattleTowerEnterPortal) {
						if (worldIdParam == world.Nodes [a].WorldId) {
							return world.Nodes [a];
						}
					}
				}
			}
		}

		// A world portal to that world doesn't exist!

		return null;
	}

	/// <summary>
	/// Ignores type, active state and NodeId, and treats nodeIdx as an array position clamped into
	/// range. For example, 10 with four nodes gives Nodes[3].
	/// </summary>
	public AdventureMapNode FindNodeAnyType(int worldId, int nodeIdx = 0) {
		AdventureMapWorld world = null;
		for (int a = 0; a < _worlds.Length; a++) {
			if (worldId == _worlds [a].WorldId) {
				world = _worlds [a];
				break;
			}
		}

		if (world != null) {
			return world.Nodes [Mathf.Clamp (nodeIdx, 0, world.Nodes.Length - 1)];
		}
		return null;
	}

	/// <summary>
	/// Uses FindNode's default index, so the first active node of that type in the current world is
	/// the target. The callback still runs when no such node exists.
	/// </summary>
	public void MoveToNodeIfExistInCurWorld(AdvMapNodeType nodeType, System.Action onComplete, bool immediate = false, bool animateCentering = false) {
		AdventureMapNode nodeToMove = FindNode (_playerMarkerCurrentWorldId, nodeType);
		if (nodeToMove != null) {
			HandlePlayerMoveToNode (nodeToMove, onComplete, immediate, animateCentering);
		} else {
			if (onComplete != null) {
				onComplete ();
			}
		}
	}

	/// <summary>
	/// Preferences are written before anything else, so a click on the node the marker already
	/// holds still records it.
	/// </summary>
	public void HandlePlayerMoveToNode(AdventureMapNode node, System.Action onComplete, bool immediate = false, bool animateCentering = false) {
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = _playerMarkerCurrentWorldId;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = node.NodeType;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = node.NodeId;

		// Clicking the node the marker already holds plays no move. The callback runs at once, and
		// with animateCentering the camera re-centres.
		if (node == _playerMarkerCurNode) {
            if (onComplete != null) {
                onComplete ();
            }
			if (animateCentering) {
				CenterOnPlayerCurrentPosition ();
			}
			return;
		}
		// The current node is set before the animation ends. A second click on the same node
		// during the hop takes the early return above.
		_playerMarkerCurNode = node;
		var finalPos = node.transform.position;

		if (!immediate) {
			if (_playerMovingNodeJob != null && !_playerMovingNodeJob.Completed) {
				_playerMovingNodeJob.Kill ();
			}
			// The same position is used for the camera target and the marker target, and
			// animatePiece is true, so the hop plays.
			_playerMovingNodeJob = Job.Make (AnimateMapAndUserPieceCoroutine (finalPos, finalPos, onComplete, animateCentering, true));
		} else {
			var playerNewPos = finalPos;
			// Only x and y come from the node. The marker keeps its own z depth.
			playerNewPos.z = _playerSpriteRootTransform.position.z;
			_playerSpriteRootTransform.position = playerNewPos;
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo (finalPos, true);
			if (onComplete != null) {
				onComplete ();
			}
		}
	}

	/// <summary>
	/// This is in real time and not using a map node of the battle tower.
	/// </summary>
	public void ChangeWorldToBattleTower() {
		// The stage number is used as the node index. If that stage node is missing or hidden,
		// FindNode falls back to a nearby lower stage.
		ChangeWorld (GameGlobals.BATTLE_TOWER_WORLD_ID, AdvMapNodeType.BattleTowerStage, SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum);
	}

	/// <summary>
	/// An unknown worldId returns before anything changes. Otherwise only the target world's root
	/// is shown, and the camera limits and marker scale are taken from that world. A landing node
	/// is chosen: for WorldPortal, the portal matching the world being left; otherwise FindNode by
	/// type and index; if either finds nothing, the world's first node. The marker is then placed
	/// at once, with no animation.
	/// </summary>
	public void ChangeWorld(int worldId, AdvMapNodeType goToNodeType, int idx = 0) {
		AdventureMapWorld world = null;
		for (int a = 0; a < _worlds.Length; a++) {
			if (_worlds [a].WorldId == worldId) {
				world = _worlds [a];
				break;
			}
		}
		if (world == null) {
			return;
		}

		world.Initialise ();
		for (int a = 0; a < _worlds.Length; a++) {
			if (world == _worlds [a]) {
				_worlds [a].Node.SetActive (true);
			} else {
				_worlds [a].Node.SetActive (false);
			}
		}

		SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetBounds (world.CameraXBounds, world.CameraYBounds);
		SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetZoom (world.ZoomMinBounds, world.ZoomMaxBounds);
		_playerSprite.transform.localScale = new Vector3(world.PlayerSpriteSize, world.PlayerSpriteSize, 1f);

		AdventureMapNode lastVisitedNode = null;
		if (goToNodeType == AdvMapNodeType.WorldPortal) {
			// Must run before the current world id is overwritten below, because it needs the id
			// of the world being left.
			lastVisitedNode = FindWorldPortalNode (worldId, _playerMarkerCurrentWorldId);
		} else {
			lastVisitedNode = FindNode (worldId, goToNodeType, idx);
		}
		if (lastVisitedNode == null) {
			lastVisitedNode = FindNodeAnyType (worldId);
		}

		if(lastVisitedNode != null) {
			var lastVisitedPos = lastVisitedNode.transform.position;
			var playerNewPos = lastVisitedPos;
			playerNewPos.z = _playerSpriteRootTransform.position.z;

			_playerSpriteRootTransform.position = playerNewPos;
			_playerMarkerCurNode = lastVisitedNode;
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo (lastVisitedPos, true);
		}
		_playerMarkerCurrentWorldId = worldId;
		_playerSpriteTrail.gameObject.SetActive (false);

		// The saved node type is the requested goToNodeType, even when the fallback landed on a
		// node of another type.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = worldId;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = lastVisitedNode.NodeId;
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = goToNodeType;
	}

	/// <summary>
	/// Needs a current node, set by a move or ChangeWorld. With animatePiece false the coroutine
	/// snaps the marker to that node and pans the camera, and no callback runs.
	/// </summary>
	public void CenterOnPlayerCurrentPosition() {
		var playerPos = _playerMarkerCurNode.transform.position;
		if (_playerMovingNodeJob != null && !_playerMovingNodeJob.Completed) {
			_playerMovingNodeJob.Kill ();
		}
		_playerMovingNodeJob = Job.Make (AnimateMapAndUserPieceCoroutine (playerPos, playerPos, null, true, false));
	}

	/// <summary>
	/// Uses the current world id directly as a position in _worlds, so that id must be a valid
	/// array index. Hidden nodes are skipped by FindNode and FindWorldPortalNode, so later lookups
	/// for those types return null.
	/// </summary>
	public void DisableSpecialNodes() {
		for (int a = 0; a < _worlds [_playerMarkerCurrentWorldId].Nodes.Length; a++) {
			if (_worlds [_playerMarkerCurrentWorldId].Nodes [a].NodeType != AdvMapNodeType.AdventureChapter) {
				_worlds [_playerMarkerCurrentWorldId].Nodes [a].gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Same rule as above: the current world id must be a valid array index, and every node of any
	/// other type is hidden.
	/// </summary>
	public void DisableNodesExcept(AdvMapNodeType type) {
		for (int a = 0; a < _worlds [_playerMarkerCurrentWorldId].Nodes.Length; a++) {
			if (_worlds [_playerMarkerCurrentWorldId].Nodes [a].NodeType != type) {
				_worlds [_playerMarkerCurrentWorldId].Nodes [a].gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Hop length is distance divided by 1080, clamped to 0.7–1.1 s. For example, 540 units gives
	/// 0.5, clamped to 0.7; 1000 gives about 0.93; 2000 gives 1.85, clamped to 1.1. mapPosition is
	/// a Vector2, so the camera target keeps only x and y.
	/// </summary>
	private IEnumerator AnimateMapAndUserPieceCoroutine(Vector2 mapPosition, Vector3 playerPosition, System.Action onComplete, bool animateCentering, bool animatePiece = true) {
		var finalPos = playerPosition;
		finalPos.z = _playerSpriteRootTransform.position.z;

		var duration = (playerPosition - _playerSpriteRootTransform.position).magnitude / 1080f;
		duration = Mathf.Clamp (duration, 0.7f, 1.1f);

		if (animatePiece) {
			var initialPos = _playerSpriteRootTransform.position;

			var path = (finalPos - initialPos);
			float distance = path.magnitude;

			var tween1 = Go.to (_playerSpriteRootTransform, duration, new TweenConfig ().position (finalPos));
			tk2dUIAudioManager.Instance.Play (_playerSpriteTravelSfx);

			// The root slides the whole way while the child sprite hops on top. The first hop
			// rises distance/3 over 0–30% of the time and falls 30–60%. The second hop is half as
			// high over 60–80% and 80–100%. Each rise and fall cancel, so the sprite ends at its
			// starting local offset. Example: 900 units gives hops of 300 and 150.
			float amplitude = distance / 3f;
			var tween2 = Go.to (_playerSprite.transform, duration * 0.3f, new TweenConfig ()
				.addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, amplitude, 0)))
				.setEaseType (EaseType.QuadOut));
			var tween3 = Go.to (_playerSprite.transform, duration * 0.3f, new TweenConfig ()
				.addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -amplitude, 0)))
				.setEaseType (EaseType.QuadIn)
				.setDelay(duration * 0.3f));

			amplitude = amplitude * 0.5f;
			var tween22 = Go.to (_playerSprite.transform, duration * 0.2f, new TweenConfig ()
				.addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, amplitude, 0)))
				.setEaseType (EaseType.QuadOut)
				.setDelay(duration * 0.6f));
			tween22.setOnStartHandler (delegate(AbstractTween obj) {
				tk2dUIAudioManager.Instance.Play (_playerSpriteTravelSfx);
			});
			var tween33 = Go.to (_playerSprite.transform, duration * 0.2f, new TweenConfig ()
				.addTweenProperty(new SolvaraGoKitMoveAddTransformTweenProperty(new Vector3(0, -amplitude, 0)))
				.setEaseType (EaseType.QuadIn)
				.setDelay(duration * 0.8f));

			_playerSpriteTrail.gameObject.SetActive (true);
		} else {
			// The centering branch snaps the marker straight to the target.
			_playerSpriteRootTransform.position = finalPos;
		}

		if (animateCentering) {
			SolvaraMonoSingleton<CameraPinchZoom>.Instance.PanTo (mapPosition);
		}
			
		// The callback fires once the tweens have had the full duration. The trail stays on for
		// another half second before it is hidden.
		yield return new WaitForSeconds (duration);
		if (onComplete != null) {
			onComplete ();
		}
		yield return new WaitForSeconds (0.5f);
		_playerSpriteTrail.gameObject.SetActive (false);

    }

	#region overrides


    /// <summary>
    /// Waits frame by frame until persistent data, dynamic assets and world data are all ready,
    /// because every later step reads them.
    /// </summary>
    IEnumerator Start ()
    {
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
            yield return null;
        }

		while (!SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete) {
			yield return null;
		}

		while (!SolvaraMonoSingleton<WorldDataService>.Instance.IsWorldDataPulled) {
			yield return null;
		}

		// A negative saved world counts as a first run and starts at world 1, chapter 1.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld < 0) {
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = 1;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = 1;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = AdvMapNodeType.AdventureChapter;
		}

		// Start at world portal if the current has expired
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld == GameGlobals.BATTLE_TOWER_WORLD_ID && 
			SolvaraMonoSingleton<BattleTowerService>.Instance.CurSeason != SolvaraMonoSingleton<BattleTowerService>.Instance.CurDataSeason) {
			// When the saved world is the Battle Tower and the season no longer matches the data
			// season, the marker starts at the first active BattleTowerEnterPortal node in world
			// 0.
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld = 0;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx = 0;
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType = AdvMapNodeType.BattleTowerEnterPortal;
		}

		_playerMarkerCurrentWorldId = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld;
        // Only the saved world is initialised, given the camera limits and marker scale, and has
        // its clouds reset. All other world roots are hidden.
        for (int a = 0; a < _worlds.Length; a++) {
			bool isCurrentWorld = _worlds[a].WorldId == SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld;
			if (isCurrentWorld) {
				_worlds [a].Initialise ();
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetBounds (_worlds[a].CameraXBounds, _worlds[a].CameraYBounds);
				SolvaraMonoSingleton<CameraPinchZoom>.Instance.SetZoom (_worlds[a].ZoomMinBounds, _worlds[a].ZoomMaxBounds);
				_playerSprite.transform.localScale = new Vector3(_worlds[a].PlayerSpriteSize, _worlds[a].PlayerSpriteSize, 1f);

				_cloudSystem.ResetNStart (_worlds [a].CameraXBounds, _worlds [a].CameraYBounds);
			}
            _worlds[a].Node.SetActive(isCurrentWorld);
        }
		AdventureMapNode lastVisitedNode = FindNode(SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld, SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeType, 
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedNodeIdx);
		if (lastVisitedNode == null) {
			lastVisitedNode = FindNodeAnyType (_playerMarkerCurrentWorldId);
		}
		if (lastVisitedNode != null) {
			// The current node is still null here, so this is an immediate snap and pan. The
			// animateCentering flag only matters on the same-node path.
			HandlePlayerMoveToNode (lastVisitedNode, null, true, true);
		}

		UpdateLeaderUnit (SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit.UnitNum);
		_playerSpriteTrail.gameObject.SetActive (false);
    }

    #endregion
}
