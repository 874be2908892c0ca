/*
 * A Battle Tower world that builds its stage nodes on first Initialise. It initialises the scene
 * nodes, then appends one clone of the template per stage up to the current stage number, with
 * NodeIds starting at 1. The clones sit in a three-column zigzag that climbs 462 units per row.
 * Camera Y bounds and the background size are then set to fit.
 */
using UnityEngine;

[System.Serializable]
public class AdventureMapBattleTowerWorld : AdventureMapWorld {

	public tk2dTiledSprite BackgroundTile;
	public tk2dSlicedSprite SkySprite;

	public AdventureMapBattleTowerStageNode StageBtnTemplate;

	private int[] spawnXPos = {235, 550, 843};
	private int[] spawnYPos = { 10, 70, 225 };
	private int spawnyPosIncrNxtLayer = 462;
	private int spawnYPosInit = 760;

	public override void Initialise() {
		if (!_isInitialised) {
			_isInitialised = true;

			for (int a = 0; a < Nodes.Length; a++) {
				Nodes [a].Initialise ();
			}

			int numStages = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum;
			int prevArrayLength = Nodes.Length;
			System.Array.Resize<AdventureMapNode> (ref Nodes, Nodes.Length + numStages);
			int lastYPos = 0;
			// Example: a = 4 gives column 1, yOffset 1×462+70 = 532, so the node sits at x 550, y
			// 1292.
			for (int a = 0; a < numStages; a++) {
				int mod = a % 3;
				int yOffset = (a / 3) * spawnyPosIncrNxtLayer + spawnYPos[mod % 3];
				var stageBtn = (AdventureMapBattleTowerStageNode)GameObject.Instantiate(StageBtnTemplate, new Vector3(spawnXPos[mod], 
					spawnYPosInit + yOffset, StageBtnTemplate.transform.position.z), Quaternion.identity);
				stageBtn.gameObject.SetActive (true);
				stageBtn.WorldId = GameGlobals.BATTLE_TOWER_WORLD_ID;
				stageBtn.NodeId = a + 1;
				stageBtn.Initialise ();

				// The clone is created at its world position first. Assigning the parent
				// afterwards keeps that world position.
				stageBtn.transform.parent = StageBtnTemplate.transform.parent;
				Nodes [prevArrayLength + a] = stageBtn;
				lastYPos = spawnYPosInit + yOffset;
			}

			// Leaves 600 units above the top stage, with at least 1980. For example, five stages
			// end at y 1292, so 1892 becomes 1980. With zero stages the bounds are 1980.
			CameraYBounds = Mathf.Max(lastYPos + 600, 1980);
			BackgroundTile.dimensions = new Vector2 (540, CameraYBounds / 2);
			SkySprite.dimensions = new Vector2 (640, CameraYBounds);

            StageBtnTemplate.gameObject.SetActive(false);
		}
	}

}
