/*
 * Holds a unit's statuses and their shared stat parameters, and picks which status shows its
 * animation. Add and Remove keep the list and the animated status in step. The turn updates give
 * each status its start or end tick. Only Statuses and Parameters are data members, so the
 * animated status is not part of the contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public class StatusController : Controller
{
	private StatusData _statusGivingAnimation;

	[DataMember]
	public List<StatusData> Statuses = new List<StatusData>();

	[DataMember]
	public StatusParameters Parameters = new StatusParameters();

	public Action<StatusData> BeforeAddingStatus;

	public Action<StatusData> AfterAddingStatus;

	public UnitEntity Parent { get; private set; }

	public bool CanAttackMove => true;

	public bool CanActivateSS => true;

	public bool CanActivateFS => true;

	public bool CanActivatePassive => true;

	public bool IsActive
	{
		get
		{
			for (int i = 0; i < Statuses.Count; i++)
			{
				if (Statuses[i].IsActive)
				{
					return true;
				}
			}
			return false;
		}
	}

	public StatusController(UnitEntity parent)
	{
		Parent = parent;
	}

	public void Add(StatusData status, UnitEntity originator)
	{
		if (BeforeAddingStatus != null)
		{
			BeforeAddingStatus(status);
		}
		// A status is taken only if its duration is nonzero and it is not negative while
		// StatusImmuneStack is above zero. BeforeAddingStatus still runs for rejected statuses,
		// and nothing blocks duplicates.
		if (status.Duration != 0 && (Parameters.StatusImmuneStack <= 0 || status.BuffType != StatusData.BuffTypeEnum.Negative))
		{
			Statuses.Add(status);
			status.Initialise(Parent, originator, false);
			SelectAndPlayStatusEffect();
			if (AfterAddingStatus != null)
			{
				AfterAddingStatus(status);
			}
		}
	}

	public bool Remove(StatusData status)
	{
		// Remove refuses any status with Duration -1. Matching is by reference, and removing the
		// animated status dissolves its animation and picks the next one.
		if (status == null || status.Duration == -1)
		{
			return false;
		}
		for (int i = 0; i < Statuses.Count; i++)
		{
			if (Statuses[i] == status)
			{
				Statuses[i].RemoveFromTarget(true);
				Statuses.RemoveAt(i);
				if (status == _statusGivingAnimation)
				{
					_statusGivingAnimation.DissolveStatusAnimation();
					_statusGivingAnimation = null;
					SelectAndPlayStatusEffect();
				}
				return true;
			}
		}
		return false;
	}

	public T Find<T>(string name = null, UnitEntity originator = null) where T : StatusData
	{
		for (int i = 0; i < Statuses.Count; i++)
		{
			if (originator != null && Statuses[i].Originator != originator)
			{
				continue;
			}
			T val = Statuses[i] as T;
			if (val == null)
			{
				continue;
			}
			if (name != null && !val.Name.Equals(name, StringComparison.Ordinal))
			{
				continue;
			}
			return val;
		}
		return null;
	}

	public void ReInitialiseStatuses()
	{
		for (int i = 0; i < Statuses.Count; i++)
		{
			Statuses[i].Initialise(Parent, null, true);
		}
	}

	internal void UpdateDurationsAtStartTurn()
	{
		// The loop runs over a copy, so changes to Statuses during an update do not shift it.
		StatusData[] array = Statuses.ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i].UpdateTurnStart();
			}
		}
	}

	internal void UpdateDurationsAtEndTurn()
	{
		StatusData[] array = Statuses.ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i].UpdateTurnEnd();
			}
		}
	}

	private void SelectAndPlayStatusEffect()
	{
		StatusData statusData = null;
		for (int i = 0; i < Statuses.Count; i++)
		{
			// The highest positive priority wins and ties go to the later entry, so priorities 2,
			// 3, 3 select the third. With none above zero, the current animation is kept.
			if (Statuses[i].StatusEffectPriority > 0 && (statusData == null || Statuses[i].StatusEffectPriority >= statusData.StatusEffectPriority))
			{
				statusData = Statuses[i];
			}
		}
		if (statusData != null)
		{
			if (_statusGivingAnimation == statusData)
			{
				return;
			}
			if (_statusGivingAnimation != null)
			{
				_statusGivingAnimation.DissolveStatusAnimation();
			}
			statusData.CreateStatusAnimation();
			_statusGivingAnimation = statusData;
		}
	}
}
