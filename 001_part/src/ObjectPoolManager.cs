using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ObjectPool per prefab. The manager lives in the scene: its pooled objects are its children and
/// go with it when the scene changes, and a new manager starts with no pools.
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
	private static ObjectPoolManager _instance;

	private Dictionary<GameObject, ObjectPool> _pools = new Dictionary<GameObject, ObjectPool>();
	/// <summary>
	/// The pool each object handed out came from, so it can be recycled to it.
	/// </summary>
	private Dictionary<GameObject, ObjectPool> _poolOfObject = new Dictionary<GameObject, ObjectPool>();

	private static ObjectPoolManager Instance
	{
		get
		{
			if (!_instance)
				_instance = new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();

			return _instance;
		}
	}

	/// <summary>
	/// Makes numberToInitialise inactive copies of the prefab ready. For a prefab already pooled,
	/// strictMode tops the pool up to that many; otherwise the pool is kept as it is.
	/// </summary>
	public static void CreatePool(GameObject prefab, int numberToInitialise, bool strictMode = true)
	{
		ObjectPool pool;
		if (!Instance._pools.TryGetValue(prefab, out pool))
		{
			pool = new ObjectPool();
			pool.prefab = prefab;
			pool.numberToInitialise = numberToInitialise;
			pool.Initialise(Instance);
			Instance._pools.Add(prefab, pool);
		}
		else if (strictMode && pool.Count < numberToInitialise)
		{
			pool.AddPool(numberToInitialise - pool.Count);
		}
	}

	public static GameObject InstantiateGO(GameObject prefab)
	{
		return InstantiateGO(prefab, Vector3.zero, Quaternion.identity);
	}

	public static GameObject InstantiateGO(GameObject prefab, Vector3 position)
	{
		return InstantiateGO(prefab, position, Quaternion.identity);
	}

	/// <summary>
	/// Takes a copy of the prefab from its pool (a prefab with no pool gets an empty one).
	/// </summary>
	public static GameObject InstantiateGO(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		CreatePool(prefab, 0, false);
		ObjectPool pool = Instance._pools[prefab];
		GameObject obj = pool.InstantiateFromPool(position, rotation);
		Instance._poolOfObject[obj] = pool;
		return obj;
	}

	/// <summary>
	/// Returns the object to the pool it came from; an object from no pool is destroyed.
	/// </summary>
	public static void RecycleToPool(GameObject obj)
	{
		ObjectPool pool;
		if (Instance._poolOfObject.TryGetValue(obj, out pool))
			pool.RecycleToPool(obj);
		else
			Destroy(obj);
	}

	public static void RecycleToPool(GameObject obj, float delay)
	{
		Instance.StartCoroutine(Instance.RecycleToPoolCoroutine(obj, delay));
	}

	private IEnumerator RecycleToPoolCoroutine(GameObject obj, float delay)
	{
		yield return new WaitForSeconds(delay);

		// The object may have gone with its scene meanwhile.
		if (obj)
			RecycleToPool(obj);
	}
}
