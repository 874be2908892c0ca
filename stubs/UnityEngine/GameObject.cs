// Stand-in for Unity's GameObject and Component (UnityEngine): components, active state (activeSelf,
// activeInHierarchy), layer, name, Find, AddComponent/GetComponent(s)/InChildren/InParent, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true, keepOnLoad, inSceneRoot;
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components) AddComponent(type);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			inSceneRoot = inScene;
			// a RectTransform, which UI and TextMeshPro objects carry in Unity, serves every object here
			components.Add(new RectTransform { gameObjectValue = this });
			EngineHost.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		// active along the parent chain, whether or not the hierarchy is in the scene (a prefab's)
		internal bool activeChain { get { Transform p = transform.parentValue; return activeSelfValue && (p == null || p.gameObject.activeChain); } }
		internal bool inScene { get { return transform.root.gameObject.inSceneRoot; } }
		public bool activeInHierarchy { get { return !destroyed && activeChain && inScene; } }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			EngineHost.Refresh(this);
		}

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in EngineHost.objects.ToArray())
			{
				if (go.name != parts[0] || !go.activeInHierarchy || (rooted && go.transform.parentValue != null)) continue;
				Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		// creates the component without lifecycle calls (EngineHost.Refresh brings it to life)
		internal Component Add(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectValue = this;
			components.Add(c);
			return c;
		}
		public Component AddComponent(Type type)
		{
			Component c = Add(type);
			EngineHost.Refresh(this);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		internal IEnumerable<GameObject> Subtree(bool includeInactive)
		{
			if (!includeInactive && !activeChain) yield break;
			yield return this;
			foreach (Transform child in transform.children.ToArray())
				foreach (GameObject go in child.gameObject.Subtree(includeInactive))
					yield return go;
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return Subtree(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentValue)
				if (t.gameObject.activeChain && t.gameObject.GetComponent(typeof(T)) != null) return t.gameObject.GetComponent<T>();
			return default(T);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				MethodInfo m = EngineHost.FindMethod(c.GetType(), methodName, true) ?? EngineHost.FindMethod(c.GetType(), methodName, false);
				if (m == null) continue;
				received = true;
				EngineHost.Invoke(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectValue;
		internal bool awoken, enabledCalled, started;
		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue.transform; } }
		public override string name { get { return gameObjectValue.name; } set { gameObjectValue.name = value; } }

		public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObjectValue.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObjectValue.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectValue.SendMessage(methodName, value, options); }
	}
}
