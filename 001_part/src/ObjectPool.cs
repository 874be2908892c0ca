/*
 * Recycles instances of one prefab through a queue of inactive GameObjects parked under the
 * manager's transform. Initialise must run first, because it creates the queue and stores the
 * manager that AddPool and RecycleToPool parent objects to. InstantiateFromPool takes an object
 * from the queue, or makes a new one when the queue is empty. RecycleToPool puts objects back in
 * the queue. Both methods call the hooks on every IExtraPoolingProcedures component in the
 * object's hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ObjectPool
{
  public GameObject prefab;
  public int numberToInitialise;
  private Queue<GameObject> pool;
  private ObjectPoolManager poolManager;

  public int Count
  {
    get
    {
      return this.pool.Count;
    }
  }

  /// <summary>
  /// Creates numberToInitialise inactive instances; a value of zero or less leaves the queue empty.
  /// </summary>
  public void Initialise(ObjectPoolManager poolManager)
  {
    this.pool = new Queue<GameObject>();
    this.poolManager = poolManager;
    for (int index = 0; index < this.numberToInitialise; ++index)
    {
      GameObject gameObject = Object.Instantiate<GameObject>(this.prefab, Vector3.zero, Quaternion.identity);
      gameObject.SetActive(false);
      gameObject.transform.SetParent(poolManager.transform);
      this.pool.Enqueue(gameObject);
    }
  }

  /// <summary>
  /// Needs Initialise to have run first, because it adds to the queue and parents objects to the
  /// manager stored there.
  /// </summary>
  public void AddPool(int numberToInitialise)
  {
    for (int index = 0; index < numberToInitialise; ++index)
    {
      GameObject gameObject = Object.Instantiate<GameObject>(this.prefab, Vector3.zero, Quaternion.identity);
      gameObject.SetActive(false);
      gameObject.transform.SetParent(this.poolManager.transform);
      this.pool.Enqueue(gameObject);
    }
  }

  public GameObject InstantiateFromPool(Vector3 position, Quaternion rotation)
  {
    GameObject gameObject;
    // When the queue is empty, the pool builds a new instance at the requested position and
    // rotation. That object gets no OnObjPoolInstantiate call and stays out of the queue until it
    // is recycled.
    if (this.pool.Count <= 0)
    {
      gameObject = Object.Instantiate<GameObject>(this.prefab, position, rotation);
    }
    else
    {
      gameObject = this.pool.Dequeue();
      gameObject.SetActive(true);
      foreach (Component componentsInChild in gameObject.GetComponentsInChildren<Component>())
      {
        IExtraPoolingProcedures poolingProcedures = componentsInChild as IExtraPoolingProcedures;
        if (poolingProcedures != null)
          poolingProcedures.OnObjPoolInstantiate();
      }
      // Unparents the object from the manager before placing it, so the position and rotation are
      // set in world space.
      gameObject.transform.SetParent(null);
      gameObject.transform.position = position;
      gameObject.transform.rotation = rotation;
    }
    return gameObject;
  }

  public void RecycleToPool(GameObject obj)
  {
    // An object that is already in the queue is not added again. The editor logs it, and player
    // builds return silently.
    if (this.pool.Contains(obj))
    {
      if (!Application.isEditor)
        return;
      Debug.Log("No point recycling recycled obj" + obj.name);
    }
    else
    {
      // Recycle hooks run while the object is still active, before it is hidden and reparented.
      foreach (Component componentsInChild in obj.GetComponentsInChildren<Component>())
      {
        IExtraPoolingProcedures poolingProcedures = componentsInChild as IExtraPoolingProcedures;
        if (poolingProcedures != null)
          poolingProcedures.OnObjPoolRecycle();
      }
      obj.SetActive(false);
      obj.transform.SetParent(this.poolManager.transform);
      this.pool.Enqueue(obj);
    }
  }
}
