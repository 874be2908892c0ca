/*
 * Base for game objects: caches Collider and Rigidbody lookups and provides empty hooks that
 * subclasses override for object-pool recycling and instantiation.
 */
using UnityEngine;

public class GameEntity : SolvaraMonoBehaviour, IExtraPoolingProcedures {
	[SerializeField]
	protected tk2dUIItem _uiItem;
	public tk2dUIItem UIItem { get { return _uiItem; } }

	protected Collider cachedCollider;
	public new Collider collider {
		get {
			// A destroyed Unity object compares false, so the getter returns null instead of
			// querying it.
			if (!this)	return null;

			if (cachedCollider == null)
				cachedCollider = GetComponent<Collider>();

			return cachedCollider;
		}
	}

	private Rigidbody cachedRigidbody;
	public new Rigidbody rigidbody {
		get {
			if (!this)	return null;

			if (cachedRigidbody == null)
				cachedRigidbody = GetComponent<Rigidbody>();

			return cachedRigidbody;
		}
	}

	public virtual void OnObjPoolRecycle() {
	}
	public virtual void OnObjPoolInstantiate() {
	}
}
