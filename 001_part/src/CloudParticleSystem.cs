using UnityEngine;

/// <summary>
/// Clouds drifting over the adventure map, spread over the shown world's bounds.
/// </summary>
public class CloudParticleSystem : SolvaraMonoBehaviour {

	[SerializeField]
	private ParticleSystem _particleSys;

	/// <summary>
	/// Centres the emitter on the world and stretches it to the world's size, then restarts it.
	/// </summary>
	public void ResetNStart(float xBounds, float yBounds) {
		transform.localPosition = new Vector3(xBounds / 2f, yBounds / 2f, transform.localPosition.z);
		transform.localScale = new Vector3(xBounds, yBounds, 1f);
		_particleSys.Stop();
		_particleSys.Play();
	}
}
