// Stand-in for the Unity player loop (UnityEngine): the objects, the lifecycle calls (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Instantiate's copy, placeholders for unset
// serialized references, scene loading and simulated time. The start and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> live = new List<Component>();
		static readonly List<Component> toStart = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Func<bool>> pending = new List<Func<bool>>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>(), copiedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Type[] coreTypes = { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject) };
		internal static Scene activeScene = new Scene { name = "", buildIndex = -1 };
		static int sceneRequest = -1, phase;
		static AsyncOperation sceneOperation;
		static float nextFixedTime;
		static string resourcesPath;
		const int PlaceholderDepth = 4;

		public static string ResourcesPath
		{
			get { return resourcesPath ?? (resourcesPath = FindResources()); }
			set { resourcesPath = value; }
		}
		public static bool QuitRequested { get; internal set; }
		public static event Action AfterFixedUpdate;

		static string FindResources()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string path = Path.Combine(d.FullName, "001_part", "Resources");
					if (Directory.Exists(path)) return path;
				}
			return Path.Combine(Directory.GetCurrentDirectory(), "001_part", "Resources");
		}

		#region Player

		/// <summary>A fresh player: every object destroyed, no scene loaded, time at zero, PlayerPrefs read again from persistentDataPath. Registered scenes stay.</summary>
		public static void Reset(string persistentDataPath)
		{
			// no coroutine runs again, not even one waiting on a coroutine that the destruction stops
			foreach (Coroutine co in coroutines) co.done = true;
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentValue == null) DestroyNow(go);
			objects.Clear(); live.Clear(); toStart.Clear(); coroutines.Clear(); destroyQueue.Clear(); Resources.cache.Clear();
			lock (pending) pending.Clear();
			activeScene = new Scene { name = "", buildIndex = -1 };
			sceneRequest = -1; sceneOperation = null;
			Time.timeValue = Time.unscaledTimeValue = Time.levelLoadTime = nextFixedTime = 0f;
			Time.fixedTime = 0f; Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; Time.deltaTimeValue = 1f / 60f;
			QuitRequested = false;
			Directory.CreateDirectory(persistentDataPath);
			Application.persistentDataPath = persistentDataPath;
			PlayerPrefs.Forget();
		}

		public static void RegisterScene(int buildIndex, string name, Action builder) { scenes[buildIndex] = new KeyValuePair<string, Action>(name, builder); }

		/// <summary>A new active GameObject with T; its unset serialized references get placeholders before Awake runs.</summary>
		public static T CreateSceneObject<T>(string name) where T : Component
		{
			var go = new GameObject(name, false);
			T c = (T)go.Add(typeof(T));
			Fill(c, 0);
			go.inSceneRoot = true;
			Refresh(go);
			return c;
		}

		public static void FillPlaceholders(Component c) { Fill(c, 0); }

		public static void RegisterPending(Func<bool> isDone) { lock (pending) pending.Add(isDone); }

		/// <summary>Calls OnApplicationPause(paused) on the enabled components, as the player does when the app goes to or leaves the background.</summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach (Component c in live.ToArray())
			{
				MethodInfo m = FindMethod(c.GetType(), "OnApplicationPause", true);
				if (m != null && c.enabledCalled && !c.destroyed) Invoke(c, m, new object[] { paused });
			}
		}

		public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !QuitRequested; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}
		public static void RunSeconds(float s) { RunFrames((int)Math.Ceiling(s * 60f - 0.001f)); }

		static void Frame()
		{
			WaitForPending();
			RunStarts();
			Time.inFixedStep = true;
			for (; nextFixedTime <= Time.timeValue; nextFixedTime += Time.fixedDeltaTime)
			{
				Time.fixedTime = nextFixedTime;
				CallAll("FixedUpdate");
				if (AfterFixedUpdate != null) AfterFixedUpdate();
				ResumeCoroutines(1);
			}
			Time.inFixedStep = false;
			RunStarts();
			CallAll("Update");
			ResumeCoroutines(0);
			CallAll("LateUpdate");
			foreach (Event e in Input.KeyEvents())
			{
				Event.current = e;
				CallAll("OnGUI");
			}
			Event.current = new Event();
			GUI.BeginRepaint();
			CallAll("OnGUI");
			ResumeCoroutines(2);
			foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
				if (d.Value <= Time.timeValue)
				{
					destroyQueue.Remove(d);
					DestroyNow(d.Key);
				}
			LoadRequestedScene();
			Time.frameCount++;
			// Every frame lasts exactly 1/60 s here, so deltaTime is always timeScale/60 and
			// unscaledTime grows by 1/60 a frame, unlike Unity, where both follow the real time
			// each frame takes.
			Time.deltaTimeValue = Time.timeScale / 60f;
			Time.timeValue += Time.deltaTimeValue;
			Time.unscaledTimeValue += 1f / 60f;
		}

		static void WaitForPending()
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				lock (pending)
				{
					pending.RemoveAll(p => p());
					if (pending.Count == 0) return;
					if (watch.Elapsed.TotalSeconds > 15)
					{
						Debug.LogWarning("EngineHost: " + pending.Count + " pending operation(s) still not done after 15 s");
						pending.Clear();
						return;
					}
				}
				Thread.Sleep(1);
			}
		}

		#endregion

		#region Lifecycle

		// brings a MonoBehaviour's state in line with its object: Awake once it is live, OnEnable/OnDisable as it turns on/off
		internal static void Refresh(GameObject go)
		{
			foreach (GameObject g in go.Subtree(true).ToArray())
				foreach (Component c in g.components.ToArray()) Refresh(c);
		}
		internal static void Refresh(Component c)
		{
			if (c.destroyed || !(c is MonoBehaviour)) return;
			bool alive = c.gameObject.activeInHierarchy;
			if (alive && !c.awoken)
			{
				c.awoken = true;
				live.Add(c);
				Call(c, "Awake");
				alive = c.gameObject.activeInHierarchy && !c.destroyed;
			}
			if (!alive) ((MonoBehaviour)c).StopAllCoroutines();
			bool enabled = alive && c.awoken && ((Behaviour)c).enabledValue;
			if (enabled == c.enabledCalled) return;
			c.enabledCalled = enabled;
			if (enabled && !c.started && !toStart.Contains(c)) toStart.Add(c);
			Call(c, enabled ? "OnEnable" : "OnDisable");
		}

		static void RunStarts()
		{
			while (toStart.Count > 0)
			{
				Component c = toStart[0];
				toStart.RemoveAt(0);
				if (c.destroyed || !c.enabledCalled || c.started) continue;
				c.started = true;
				Call(c, "Start");
			}
		}

		static void CallAll(string method)
		{
			foreach (Component c in live.ToArray())
				if (c.started && c.enabledCalled && !c.destroyed) Call(c, method);
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
		{
			var key = (type, name, withArgument);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && x.GetParameters().Length == (withArgument ? 1 : 0));
			return methods[key] = m;
		}

		// a lifecycle message; an IEnumerator one (e.g. IEnumerator Start) runs as a coroutine
		internal static void Call(Object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, false);
			if (m == null) return;
			var routine = Invoke(target, m, null) as IEnumerator;
			if (routine != null && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, routine);
		}

		internal static object Invoke(object target, MethodInfo method, object[] arguments)
		{
			try { return method.Invoke(target, arguments); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static void QueueDestroy(Object obj, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				GameObject[] all = go.Subtree(true).ToArray();
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray()) Kill(c);
				if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
				foreach (GameObject g in all)
				{
					g.destroyed = true;
					objects.Remove(g);
				}
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component)
			{
				Kill((Component)obj);
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
			else
			{
				Call(obj, "OnDisable");
				Call(obj, "OnDestroy");
				obj.destroyed = true;
			}
		}

		static void Kill(Component c)
		{
			if (c.destroyed) return;
			if (c.enabledCalled)
			{
				c.enabledCalled = false;
				Call(c, "OnDisable");
			}
			if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
			live.Remove(c);
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			owner.routines.Add(co);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(Coroutine co)
		{
			if (co.done) return;
			co.done = true;
			coroutines.Remove(co);
			co.owner.routines.Remove(co);
			foreach (Coroutine waiter in co.waiters)
				if (!waiter.done && waiter.waitFor == co) Step(waiter);
		}

		// runs the coroutine to its next yield and notes what it waits for
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					StopCoroutine(co);
					return;
				}
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) StopCoroutine(co);
					continue;
				}
				object wait = top.Current;
				if (wait is IEnumerator)
				{
					co.stack.Push((IEnumerator)wait);
					continue;
				}
				var inner = wait as Coroutine;
				if (inner != null)
				{
					if (inner.done) continue;
					inner.waiters.Add(co);
				}
				co.waitFor = wait;
				co.yieldFrame = Time.frameCount;
				co.yieldPhase = phase;
				if (wait is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)wait).seconds;
				return;
			}
		}

		// kind 0: after Update (null, WaitForSeconds, AsyncOperation, anything else), 1: after a fixed step, 2: end of frame
		static void ResumeCoroutines(int kind)
		{
			phase++;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.yieldPhase >= phase) continue;
				object w = co.waitFor;
				bool due = w is WaitForFixedUpdate ? kind == 1 : w is WaitForEndOfFrame ? kind == 2 : w is Coroutine ? false
					: kind == 0 && co.yieldFrame < Time.frameCount && (w is WaitForSeconds ? Time.timeValue >= co.resumeAt : !(w is AsyncOperation) || ((AsyncOperation)w).isDone);
				if (due) Step(co);
			}
		}

		#endregion

		#region Scenes

		internal static int SceneIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in scenes)
				if (string.Equals(s.Value.Key, name, StringComparison.OrdinalIgnoreCase)) return s.Key;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			return -1;
		}

		internal static AsyncOperation RequestScene(int buildIndex, AsyncOperation operation)
		{
			if (buildIndex < 0) return operation;
			if (!scenes.ContainsKey(buildIndex))
			{
				Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
				return operation;
			}
			sceneRequest = buildIndex;
			sceneOperation = operation;
			return operation;
		}

		// at the end of a frame: the old scene's objects (but those kept by DontDestroyOnLoad) go, the builder makes the new one
		static void LoadRequestedScene()
		{
			if (sceneRequest < 0) return;
			AsyncOperation operation = sceneOperation;
			if (operation != null && !operation.allowSceneActivation)
			{
				operation.progress = 0.9f;
				return;
			}
			int index = sceneRequest;
			sceneRequest = -1;
			sceneOperation = null;
			foreach (GameObject go in objects.ToArray())
				if (go.inSceneRoot && go.transform.parentValue == null && !go.keepOnLoad) DestroyNow(go);
			activeScene = new Scene { name = scenes[index].Key, buildIndex = index };
			Time.levelLoadTime = Time.timeValue;
			try { scenes[index].Value(); }
			catch (Exception e) { Debug.LogException(e); }
			if (operation != null)
			{
				operation.progress = 1f;
				operation.isDone = true;
			}
		}

		#endregion

		#region Serialized fields, Instantiate, placeholders

		static bool IsCore(Type t) { return Array.IndexOf(coreTypes, t) >= 0; }
		static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// the element type of an array or List<> of UnityEngine.Object, else null
		internal static Type ObjectElementType(Type t)
		{
			Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			return e != null && typeof(Object).IsAssignableFrom(e) ? e : null;
		}

		static bool IsSerializableElement(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (!t.IsGenericType && !t.IsArray && !t.IsAbstract && t != typeof(object) && !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t.IsSerializable));
		}
		static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
			return IsSerializableElement(t);
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (!serializedFields.TryGetValue(type, out fields))
				serializedFields[type] = fields = Fields(type).Where(f => !f.IsInitOnly && !f.IsNotSerialized
					&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType)).ToArray();
			return fields;
		}

		// what Instantiate copies: the serialized fields of the game's types, every field (but events) of the stand-ins' types
		static FieldInfo[] CopiedFields(Type type)
		{
			FieldInfo[] fields;
			if (!copiedFields.TryGetValue(type, out fields))
				copiedFields[type] = fields = Fields(type).Where(f => IsStandIn(f.DeclaringType) ? !typeof(Delegate).IsAssignableFrom(f.FieldType)
					: SerializedFields(type).Contains(f)).ToArray();
			return fields;
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; !IsCore(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Type type = original.GetType();
				if (original is ScriptableObject) return ScriptableObject.Create(type, original.name + "(Clone)", so => CopyFields(original, so, null));
				var copy = (Object)Activator.CreateInstance(type, true);
				CopyFields(original, copy, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyHierarchy(source, null, map);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = rotation ?? source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			root.inSceneRoot = true;
			Refresh(root);
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, false) { layer = source.layer, activeSelfValue = source.activeSelfValue };
			Transform from = source.transform, to = go.transform;
			map[source] = go;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (parent != null)
			{
				to.parentValue = parent;
				parent.children.Add(to);
			}
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = go.Add(c.GetType());
				map[c] = copy;
				if (c is Behaviour) ((Behaviour)copy).enabledValue = ((Behaviour)c).enabledValue;
			}
			foreach (Transform child in from.children) CopyHierarchy(child.gameObject, to, map);
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in from is Object ? CopiedFields(from.GetType()) : SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
		}

		// references into the copied hierarchy go to the copies; arrays, lists and [Serializable] objects are copied
		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			Object reference = value as Object;
			Object copy;
			if ((object)reference != null) return map != null && map.TryGetValue(reference, out copy) ? copy : reference;
			if (value == null || value is string || value.GetType().IsValueType || depth > 10) return value;
			Type type = value.GetType();
			if (value is Array)
			{
				var array = (Array)((Array)value).Clone();
				for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (IsStandIn(type) || !IsSerializableElement(type)) return value;
			object clone = New(type);
			foreach (FieldInfo f in SerializedFields(type)) f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
			return clone;
		}

		/// <summary>
		/// Unity's serialized defaults and blank placeholders for a prefab's or scene object's unset serialized fields:
		/// widgets (the stand-ins' components, Transform) and GameObjects get a child object named after the field,
		/// the game's own components an inactive prefab, art and ScriptableObjects a blank asset; arrays and lists of
		/// them stay empty unless they hold null entries (a count given in a prefab description); a null string,
		/// array, list or [Serializable] object becomes empty.
		/// </summary>
		internal static void Fill(Object target, int depth)
		{
			if (depth > PlaceholderDepth) return;
			GameObject owner = (target as Component)?.gameObject;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				Type type = f.FieldType, element = ObjectElementType(type);
				object value = f.GetValue(target);
				if (element != null && value != null)
				{
					var list = (IList)value;
					for (int i = 0; i < list.Count; i++)
						if (list[i] as Object == null) list[i] = Placeholder(element, f.Name, owner, depth);
				}
				else if (typeof(Object).IsAssignableFrom(type))
				{
					if (value as Object == null) f.SetValue(target, Placeholder(type, f.Name, owner, depth));
				}
				else if (value == null)
					f.SetValue(target, type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
						: New(type));
			}
		}

		static object New(Type type)
		{
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>
		/// Unity leaves an unassigned serialized object reference null, so game code that checks
		/// such a field for null finds an object here where in Unity it would find none.
		/// </summary>
		static Object Placeholder(Type type, string name, GameObject owner, int depth)
		{
			if (type.IsAbstract) return null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var go = new GameObject(name, false);
				if (owner != null && IsStandIn(type)) go.transform.SetParent(owner.transform, false);
				Component c = type == typeof(GameObject) ? null : go.GetComponent(type) ?? go.Add(type);
				if (c != null) Fill(c, depth + 1);
				Refresh(go);
				return c ?? (Object)go;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.Create(type, name, null);
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		#endregion
	}
}
