/*
 * Abstract base for unit status effects, serialized to JSON, with the affected unit assigned
 * through Initialise. The originator is stored as a team index and a unit index rather than a
 * reference, and is resolved against the game manager's unit lists on each read. Remaining counts
 * down once per UpdateDuration call, and the status then removes itself through the affected
 * unit's StatusControl.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public abstract class StatusData {
	/// <summary>
	/// A value of -1 means no originator.
	/// </summary>
	private int _orignatorTeamIdx = -1;
	private int _originatorUnitIdx = -1;

	#region JSON properties

	public virtual string Name { get; set; }

	/// <summary>
	/// Team 0 reads the creep list, while teams 1 and 2 read the player team lists. An unset or
	/// out-of-range index gives null.
	/// </summary>
	[JsonIgnore]
	public UnitEntity Originator {
		get {
			if (_orignatorTeamIdx == 0 && _originatorUnitIdx >= 0 && _originatorUnitIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count)
				return SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[_originatorUnitIdx];

			if (_orignatorTeamIdx == 1 && _originatorUnitIdx >= 0 && _originatorUnitIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count)
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[_originatorUnitIdx];

			if (_orignatorTeamIdx == 2 && _originatorUnitIdx >= 0 && _originatorUnitIdx < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count)
				return SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[_originatorUnitIdx];

			return null;
		}
	}

	[JsonIgnore]
	public abstract string Description { get; }

	[JsonIgnore]
	public abstract string ShortForm { get; }

	[JsonIgnore]
	public UnitEntity AffectedUnit { get; private set; }

	[JsonIgnore]
	public virtual int StatusEffectPriority { get { return 0; } }

	[JsonIgnore]
	public abstract BuffTypeEnum BuffType { get; }

	[JsonIgnore]
	public virtual bool IsActive { get { return false; } }

	public int Duration;
	private int _remaining;
	public virtual int Remaining { get { return _remaining; } set { _remaining = value; } }

	public virtual int OrignatorTeamIdx {
		get { return _orignatorTeamIdx; }
		set { _orignatorTeamIdx = value; }
	}

	public virtual int OriginatorUnitIdx {
		get { return _originatorUnitIdx; }
		set { _originatorUnitIdx = value; }
	}

	#endregion

	#region Initialization and Destruction methods

	/// <summary>
	/// A status may be assigned to only one unit; a second call throws. When reloading from a save,
	/// Remaining and the originator's indices are kept instead of reset.
	/// </summary>
	public virtual void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		if (this.AffectedUnit != null)
			throw new Exception("This status is already assigned to another unit!");

		this.AffectedUnit = affectedUnit;

		if (originator != null) {
			_orignatorTeamIdx = originator.TeamIndex;
			_originatorUnitIdx = originator.UnitIdx;
		} else if (!reinitFromSave) {
			_orignatorTeamIdx = -1;
			_originatorUnitIdx = -1;
		}

		if (!reinitFromSave)
			this._remaining = this.Duration;
	}

	/// <summary>
	/// When called from outside, this asks the unit's StatusControl to remove the status. When the
	/// controller itself calls, only CleanUp runs instead of asking it again.
	/// </summary>
	public void RemoveFromTarget(bool calledFromController) {
		if (!calledFromController)
			AffectedUnit.StatusControl.Remove(this);
		else
			this.CleanUp();
	}

	public virtual void CleanUp() { }

	#endregion

	#region Methods

	public virtual void UpdateTurnStart() { }

	public virtual void UpdateTurnEnd() { }

	/// <summary>
	/// A Duration of 3 means removal on the third call. A Duration of 0 is removed on the first
	/// call, as Remaining drops to -1.
	/// </summary>
	protected virtual void UpdateDuration() {
		// Infinite duration cannot automatically go down
		if (Duration < 0)
			return;

		this._remaining--;
		if (this._remaining <= 0)
			AffectedUnit.StatusControl.Remove(this);
	}

	public virtual GameObject CreateStatusAnimation() { return null; }

	public virtual void DissolveStatusAnimation() { }

	#endregion

	public enum BuffTypeEnum {
		Positive,
		Neutral,
		Negative
	}
}
