/*
 * Generic singleton base for panels: Instance finds the scene object of type T or, if there is
 * none, instantiates the prefab at the Resources path "panels/" plus the type name, such as
 * "panels/ShopPanel".
 */
using UnityEngine;

public abstract class SolvaraMonoSingletonPanel<T> : PanelBase where T : SolvaraMonoSingletonPanel<T> {
    //------------------------------------------------------------------------------------------------------------------------//
    // BASE  //

    protected static T _instance;

    public static T Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(T)) as T;

                if (_instance == null) {
                    Object prefabObject = Resources.Load("panels/" + typeof(T).ToString());
                    GameObject obj = Instantiate(prefabObject) as GameObject;
                    _instance = obj.GetComponent<T>();

                    if (Debug.isDebugBuild) {
                        Debug.Log("No instance of " + typeof(T).ToString() + ", a new one is created.");
                    }                    

                    if (_instance == null && Application.isEditor) {
                        Debug.LogError("Problem during the creation of " + typeof(T).ToString());
                    }
                }

                // InstanceContructor runs only when this getter fills _instance, not when Awake
                // has already set it.
                if (_instance != null){
                    _instance.InstanceContructor();
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns the current instance without searching or creating one, so the result may be null.
    /// </summary>
    public static T Reference {
        get {
            return _instance;
        }
    }

    //------------------------------------------------------------------------------------------------------------------------//

    protected virtual void Awake() {
        // The first Awake wins; later copies leave _instance unchanged.
        if (_instance == null) {
            _instance = this as T;
        }
    }

    protected virtual void OnDestroy() {
        // Any destroyed copy clears _instance, so the next Instance call searches again.
        _instance = null;
    }

    protected virtual void InstanceContructor() {

    }
}
