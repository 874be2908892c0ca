/*
 * Displays one arena opponent row, whose AttachedOpponent is set by other code. FlashEarnings runs
 * a Job that cross-fades the valor and stamina earning icons and labels. It starts with stamina
 * visible and valor transparent, then swaps the two every 1.5 seconds using 0.5-second tweens. The
 * loop runs while an opponent is attached and the ArenaPanel's battlers tab is active. The coin
 * earning widgets are never animated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArenaPanelBattlerScrollItem : SolvaraMonoBehaviour
{
    #region From Editor 
	
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro LvlNWinsTextMesh;
	
	public tk2dSprite LeagueIcon;
	public TMPro.TextMeshPro RatingTextMesh;
	
	public TMPro.TextMeshPro CoinEarnTextMesh;
	public TMPro.TextMeshPro ValorEarnTextMesh;
	public TMPro.TextMeshPro StaminaEarnTextMesh;
	
	public tk2dSprite CoinEarnSprite;
	public tk2dSprite ValorEarnSprite;
	public tk2dSprite StaminaEarnSprite;

	public tk2dUIItem BattleBtn;
	public tk2dBaseSprite BattleBtnSlicedSprite;
	public TMPro.TextMeshPro BattleBtnTextmesh;
	
	public TeamPanelUnitIcon[] UnitIcons;

    #endregion

    #region Local Variables

	private Job _job;

    #endregion

    #region Public properties

    public ArenaOpponentData AttachedOpponent { get; set; }

    #endregion
	
	#region Public methods
	
	/// <summary>
	/// Killing a running job first means each row has at most one flash loop started through this
	/// method.
	/// </summary>
	public void FlashEarnings()
	{
		if (_job != null && _job.Running)
		{
			_job.Kill();
		}
		
		_job = Job.Make(FlashEarningsCoroutine());
	}
	
	#endregion
	
	#region Local methods
	
	IEnumerator FlashEarningsCoroutine()
	{
		// Stale tweens from an earlier loop are killed so they cannot fade over the reset colours
		// set below.
		Go.killAllTweensWithTarget(ValorEarnSprite);
		Go.killAllTweensWithTarget(StaminaEarnSprite);

		Go.killAllTweensWithTarget(ValorEarnTextMesh);
		Go.killAllTweensWithTarget(StaminaEarnTextMesh);
		
		ValorEarnSprite.color = SolvaraColor.Transparent;
		StaminaEarnSprite.color = Color.white;
		
		ValorEarnTextMesh.color = SolvaraColor.Transparent;
		StaminaEarnTextMesh.color = Color.white;
		
		// Waits one frame after the reset before the first fade.
		yield return null;
		
		while(AttachedOpponent != null
			&& SolvaraMonoSingletonPanel<ArenaPanel>.Instance.BattlersTab.gameObject.activeSelf)
		{
			Go.to(StaminaEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
			Go.to(ValorEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
			
			Go.to(StaminaEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(SolvaraColor.Transparent)));
			Go.to(ValorEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(Color.white)));
			
			yield return new WaitForSeconds(1.5f);

            // The tab is checked again mid-cycle, so leaving the tab stops the loop before the
            // fade back. The loop condition covers the end of each cycle.
            if (!SolvaraMonoSingletonPanel<ArenaPanel>.Instance.BattlersTab.gameObject.activeSelf)
            {
                yield break;
            }
            
			Go.to(ValorEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
			Go.to(StaminaEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
			
			Go.to(StaminaEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(Color.white)));
			Go.to(ValorEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(SolvaraColor.Transparent)));
			
			yield return new WaitForSeconds(1.5f);
		}
	}

	#endregion
	
}
