/*
 * Shows a caster's aura and can spread copies of it to allies or enemies. Copies are cloned from
 * this object and attached to the caster, then reparented and tweened onto their targets. The
 * original tracks them in _children so that its Deactivate stops them too. CasterUnit must be set
 * before Activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitEntitySSAuraAnimationEffect : BaseAnimationEffect
{
	public static float TransferTweenDuration = 0.75f;

	[SerializeField]
	private ParticleSystem _particleSys;

	private List<UnitEntitySSAuraAnimationEffect> _children = new List<UnitEntitySSAuraAnimationEffect>();

	public UnitEntity CasterUnit { get; set; }

	public override void Activate()
	{
		base.transform.parent = CasterUnit.transform;
		base.transform.localPosition = new Vector3(0f, 0f, 0.1f);
		if ((bool)_particleSys)
		{
			_particleSys.startColor = SolvaraColor.GetElementColor2(CasterUnit.AssignedUnitData.Elem);
			_particleSys.Play();
		}
	}

	public void TransferToUnitTween(UnitEntity toUnit)
	{
		float z = 0.1f;
		// Creep targets get z -10 and other units 0.1; a null target leaves the effect where it
		// is.
		if (toUnit as CreepUnit != null)
		{
			z = -10f;
		}
		if (toUnit == null)
		{
			return;
		}
		base.transform.parent = toUnit.transform;
		Go.to(base.transform, TransferTweenDuration, new TweenConfig().localPosition(new Vector3(0f, 0f, z)).setEaseType(EaseType.CubicInOut));
	}

	public void TransferToAllAllyTween()
	{
		UnitEntity[] unitsFromTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(CasterUnit.TeamIndex);
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			// Empty slots and the caster itself are skipped; every other teammate gets one clone,
			// which starts at the caster's position.
			if (unitsFromTeam[i] != null && !(unitsFromTeam[i] == CasterUnit))
			{
				GameObject gameObject = ObjectPoolManager.InstantiateGO(base.gameObject, CasterUnit.transform.position, Quaternion.identity);
				UnitEntitySSAuraAnimationEffect component = gameObject.GetComponent<UnitEntitySSAuraAnimationEffect>();
				component.CasterUnit = CasterUnit;
				// Activate parents the clone to the caster first, so the transfer tween starts
				// from the caster.
				component.Activate();
				component.TransferToUnitTween(unitsFromTeam[i]);
				_children.Add(component);
			}
		}
	}

	public void TransferToAllEnemiesTween()
	{
		// Works like the ally version but over the opposing team's slots.
		UnitEntity[] unitsFromTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(CasterUnit.TeamIndex));
		for (int i = 0; i < unitsFromTeam.Length; i++)
		{
			if (unitsFromTeam[i] != null && !(unitsFromTeam[i] == CasterUnit))
			{
				GameObject gameObject = ObjectPoolManager.InstantiateGO(base.gameObject, CasterUnit.transform.position, Quaternion.identity);
				UnitEntitySSAuraAnimationEffect component = gameObject.GetComponent<UnitEntitySSAuraAnimationEffect>();
				component.CasterUnit = CasterUnit;
				component.Activate();
				component.TransferToUnitTween(unitsFromTeam[i]);
				_children.Add(component);
			}
		}
	}

	public override void Deactivate()
	{
		// An inactive object is skipped outright, matching the activeSelf check made for each
		// child.
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		if ((bool)_particleSys)
		{
			_particleSys.Stop();
		}
		// Children are deactivated and then removed from the list.
		for (int i = 0; i < _children.Count; i++)
		{
			if (_children[i] != null && _children[i].gameObject.activeSelf)
			{
				_children[i].Deactivate();
			}
		}
		_children.Clear();
		if ((bool)_particleSys)
		{
			// Recycling waits 1.5 particle lifetimes so the stopped aura can fade; a lifetime of 2
			// s gives a 3 s wait.
			StartCoroutine(Utility.WaitForSecondsCallBackCoroutine(_particleSys.startLifetime * 1.5f, delegate
			{
				ObjectPoolManager.RecycleToPool(base.gameObject);
			}));
		}
	}

	private IEnumerator DeactivateAfterTime(float seconds)
	{
		float t = 0f;
		while (t <= seconds)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		Deactivate();
	}
}
