using UnityEngine;

/// <summary>
/// Basic Singleton for managers and services. Services keep themselves across scenes by calling
/// DontDestroyOnLoad in their own Awake; scene managers live and die with their scene.
/// </summary>
public abstract class SolvaraMonoSingleton<T> : SolvaraMonoBehaviour where T : SolvaraMonoSingleton<T>
{
	/// <summary>
	/// Singleton design pattern
	/// </summary>
	protected static T _instance;
	public static T Instance
	{
		get
		{
			// Lookup order is: the cached instance, then one found in the scene, then a new
			// GameObject.
			if (!_instance)
			{
				_instance = FindObjectOfType(typeof(T)) as T;

				if (!_instance)
				{
					_instance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>(); // Add it to a new gameobject

					if (!_instance && Application.isEditor) // Ensure it gets assigned;
						Debug.LogError("Problem during the creation of " + typeof(T).ToString());
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// Never creates an instance. It returns null until one exists.
	/// </summary>
	public static T Reference
	{
		get
		{
			return _instance;
		}
	}

	protected virtual void Awake()
	{
		// The first instance to wake keeps the slot.
		if (!_instance)
			_instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}
}
