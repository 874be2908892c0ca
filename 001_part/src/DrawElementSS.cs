/*
 * Sends out a wave from the caster that drains ATK from each enemy sharing the caster's element,
 * then gives the summed amount to the active player unit for Duration turns. Activate spawns a
 * pooled wave and listens to its WaveHitsUnit event. Each hit applies a negative status and adds
 * to _statStolen, and a null hit marks the end of the wave. At the end, the aura tweens to the
 * active unit if needed, WaitForAuraTweenComplete applies the boost and restores input, and
 * Deactivate runs. User input stays disabled from Activate until one of these two end paths.
 */
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

public class DrawElementSS : SpecialSkillBase
{
	[BitMask(typeof(ModifierTypeEnum))]
	public ModifierTypeEnum Modifiers;
	
	public float BasePercent;
	public float PercentGainPerLvl = 10f;
	public int Duration = 1;

	public WaveProjectileEntity WaveProjectilePrefab;
	public PowerBoostEffect PowerBoostPrefab;
	public PowerSapEffect PowerNerfEffect;

	GameObject _waveGO;
	int _statStolen;

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		// Fills a pool of five sap effects ahead of time so that each hit can take one from it.
		ObjectPoolManager.CreatePool(
				PowerNerfEffect.gameObject, 
				5
			);
	}

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Steals " + (BasePercent + PercentGainPerLvl * (skillLvl-1)).ToString("#0.#%") + " of ATK from each foe of this sphere's element and applies it to the active unit for " + 
			Duration + ((Duration > 1) ? " turns." : " turn.");
	}

	public override void Activate()
	{
		base.Activate();

		// Reset on every cast, because the end path uses this total to decide whether a boost is
		// applied.
		_statStolen = 0;

		CoreGameInputController.Instance.EnableUserInput = false;

		_waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
		WaveProjectileEntity wpe = _waveGO.GetComponent<WaveProjectileEntity>();
		wpe.WaveHitsUnit += this.HandleWaveHitsUnit;
		wpe.Init(
			_unitEntity, 
			28f, 
			1f, 
			false
			);
	}

	public override void Deactivate ()
	{
		base.Deactivate();
		
		WaveProjectileEntity wpe = _waveGO.GetComponent<WaveProjectileEntity>();
		// The end path may already have unhooked this handler; in C#, removing a delegate that
		// isn't subscribed does nothing.
		wpe.WaveHitsUnit -= this.HandleWaveHitsUnit;
	}

	void HandleWaveHitsUnit(UnitEntity unitAffected)
	{	
		// A null unit is the signal that the wave has ended.
		if (unitAffected == null)
		{
			WaveProjectileEntity wpe = _waveGO.GetComponent<WaveProjectileEntity>();
			wpe.WaveHitsUnit -= this.HandleWaveHitsUnit;

			if (_statStolen > 0)
			{
				if (CoreGameManager.Instance.CurActivePlayerUnit != _unitEntity)
				{
					_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);	
				}

				CoreGameFixedUpdateController.Instance.AddFixedEnumerator(this.WaitForAuraTweenComplete());
			}
			else
			{
				CoreGameInputController.Instance.EnableUserInput = true;
				this.Deactivate();
			}

			return;
		}

		// Allies, and enemies of another element, are ignored.
		if (unitAffected.TeamIndex == _unitEntity.TeamIndex || unitAffected.AssignedUnitData.Elem != _unitEntity.AssignedUnitData.Elem)
		{
			return;
		}

		ShakeTarget(unitAffected);

		if (PowerNerfEffect != null)
		{
			GameObject go = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject);
			PowerSapEffect pse = go.GetComponent<PowerSapEffect>();
			pse.Color = SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem);
			pse.transform.parent = unitAffected.transform;
			pse.transform.localPosition = new Vector3(0, 0, -1);
			pse.Activate();
		}

		// For example, a foe with UAtk 500 at a 0.2 fraction yields floor(100) = 100. Two such
		// foes plus one with UAtk 300 add up to 100 + 100 + 60 = 260.
		int targetHealth = Mathf.Max(
				Mathf.FloorToInt(unitAffected.UAtk * (BasePercent + PercentGainPerLvl * (_skillLvl-1))), 
				0
			);

		_statStolen += targetHealth;

		ModifierTypeHelper.SetStatusOnTarget(
			unitAffected, 
			Modifiers, 
			_unitEntity, 
			this.name,
			-(BasePercent + PercentGainPerLvl * (_skillLvl-1)),
			Duration
		);
	}

	/// <summary>
	/// Shakes the sprite parent rather than the unit root, for 0.25 s, with a (30, 30, 0) position
	/// offset.
	/// </summary>
	void ShakeTarget(UnitEntity target)
	{
		Go.to(target.SpriteParentTransform, 0.25f, 
			new TweenConfig().shake(
				new Vector3(30, 30, 0), ShakeType.Position)
		);
	}

	IEnumerator WaitForAuraTweenComplete()
	{
		// Waits 1.25× the tween duration, but only when the aura had to travel to another unit.
		if (CoreGameManager.Instance.CurActivePlayerUnit != _unitEntity)
		{
			float t = 0f;
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.25f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}

		GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
		PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
		effectGO.transform.parent = CoreGameManager.Instance.CurActivePlayerUnit.transform;
		effect.Play(CoreGameManager.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

		// Passes the summed integer total as the status value, whereas each foe received a negated
		// fraction.
		ModifierTypeHelper.SetStatusOnTarget(
			CoreGameManager.Instance.CurActivePlayerUnit,
			Modifiers, 
			_unitEntity, 
			this.name, 
			_statStolen, 
			Duration
		);	

		CoreGameInputController.Instance.EnableUserInput = true;

		this.Deactivate();
	}	
}
