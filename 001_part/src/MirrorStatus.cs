using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Each negative status a foe puts on this unit has ReflectChance to be taken off again and put
/// on that foe instead.
/// </summary>
public class MirrorStatus : StatusData {
	public float ReflectChance;

	public override string Description { get { return ReflectChance.ToString("#0.#%") + " chance to mirror negative statuses back at its foe."; } }
	public override string ShortForm { get { return "MIRROR"; } }

	public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false) {
		base.Initialise(affectedUnit, originator, reinitFromSave);
		// The hook is added even on save reload, since event handlers are not restored from data.
		AffectedUnit.StatusControl.AfterAddingStatus -= HandleAfterAddingStatus;
		AffectedUnit.StatusControl.AfterAddingStatus += HandleAfterAddingStatus;
	}

	public override void CleanUp () {
		AffectedUnit.StatusControl.AfterAddingStatus -= HandleAfterAddingStatus;
		base.CleanUp();
	}

	public override void UpdateTurnEnd () {
		base.UpdateDuration();
	}

	/// <summary>
	/// Runs once the status is on, so its originator is known. The status comes off this unit and
	/// a copy with the same values goes on the foe, with this unit as its originator.
	/// </summary>
	private void HandleAfterAddingStatus (StatusData status) {
		UnitEntity foe = status.Originator;
		if (status.BuffType != BuffTypeEnum.Negative || foe == null || foe.TeamIndex == AffectedUnit.TeamIndex)
			return;
		if (Random.Range(0f, 1f) >= ReflectChance)
			return;

		AffectedUnit.StatusControl.Remove(status);
		StatusData mirrored = (StatusData)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(status), status.GetType());
		foe.StatusControl.Add(mirrored, AffectedUnit);
		SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(AffectedUnit.transform.position, "MIRROR", SolvaraColor.Reflect1, SolvaraColor.Reflect2, 0.8f);
	}
}
