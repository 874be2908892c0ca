// Stand-in for Unity's Resources (UnityEngine): Load reads <EngineHost.ResourcesPath>/<path>.<ext>:
// a JSON {"type": "X", ...fields} is a ScriptableObject X, {"components": [{"type": "X", ...fields}, ...]} a prefab
// GameObject (not in the scene; an inline part may name the "parent" part it goes under and be "active": false; a
// reference field "." is the component of the field's type on the part's own object, added when it has none);
// other files are TextAssets; missing art loads as a blank asset, anything else as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new ObjectReferenceConverter() }
		});

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			Object asset;
			if (!cache.TryGetValue(path, out asset)) cache[path] = asset = LoadFile(path);
			if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)asset).GetComponent(type);
			if (asset == null && type.Assembly == typeof(Object).Assembly && !type.IsAbstract && type != typeof(Object)
				&& type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
				cache[path] = asset;
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

		static Object LoadFile(string path)
		{
			string dir = Path.Combine(EngineHost.ResourcesPath, Path.GetDirectoryName(path) ?? ""), name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => f.EndsWith(".json") ? 0 : 1).FirstOrDefault();
			if (file == null) return null;
			if (file.EndsWith(".json"))
			{
				JObject json = null;
				try { json = JObject.Parse(File.ReadAllText(file)); } catch (JsonException) { }
				if (json != null && (json["type"] != null || json["components"] != null)) return Build(json, name, null);
			}
			return new TextAsset(File.ReadAllBytes(file)) { name = name };
		}

		// the prefab object whose components are being populated: inline objects of its fields become its children (a
		// prefab loaded by its path is a root of its own)
		static GameObject owner;

		internal static Object Build(JObject json, string name, GameObject parent)
		{
			if (json["components"] == null) return ScriptableObject.Create(FindType((string)json["type"]), name, so => { Populate(json, so); EngineHost.Fill(so, 0); });
			// a "parent" part is one described before this one
			var go = new GameObject(name, false) { activeSelfValue = (bool?)json["active"] ?? true };
			if (parent != null) go.transform.SetParent(json["parent"] != null ? parent.transform.Find((string)json["parent"]) : parent.transform, false);
			GameObject outer = owner;
			owner = go;
			try
			{
				foreach (JObject c in json["components"])
				{
					Type type = FindType((string)c["type"]);
					Populate(c, go.GetComponent(type) ?? go.Add(type));
				}
			}
			finally { owner = outer; }
			foreach (Component c in go.components.ToArray()) EngineHost.Fill(c, 0);
			return go;
		}

		static void Populate(JObject json, object target)
		{
			json.Remove("type");
			json.Remove("components");
			// a Transform entry places the part: its properties (localPosition, localScale, ...) are set one by one
			if (target is Transform) foreach (JProperty p in json.Properties()) typeof(Transform).GetProperty(p.Name).SetValue(target, p.Value.ToObject(typeof(Transform).GetProperty(p.Name).PropertyType));
			else using (JsonReader reader = json.CreateReader()) serializer.Populate(reader, target);
		}

		internal static Type FindType(string name)
		{
			Type t;
			if (!types.TryGetValue(name, out t))
				types[name] = t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).FirstOrDefault(x => x != null);
			if (t == null) throw new TypeLoadException("Resources: no type " + name);
			return t;
		}

		// Unity's serialized fields (public or [SerializeField]) for the game's types; the stand-ins' own types as usual
		class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (objectType.Assembly == typeof(Object).Assembly || objectType.Assembly == typeof(object).Assembly) return base.GetSerializableMembers(objectType);
				return EngineHost.SerializedFields(objectType).Cast<MemberInfo>().ToList();
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (member is FieldInfo) property.Readable = property.Writable = true;
				return property;
			}
		}

		// a UnityEngine.Object field: a string is a Resources path, an object an inline asset; for an array/list of
		// them an integer is a count of placeholders (filled by EngineHost.Fill)
		class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanWrite { get { return false; } }
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType) || EngineHost.ObjectElementType(objectType) != null; }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				string field = reader.Path.Split('.').Last().Split('[')[0];
				JToken token = JToken.Load(reader);
				Type element = EngineHost.ObjectElementType(objectType);
				if (element != null)
				{
					object[] items = token.Type == JTokenType.Integer ? new object[(int)token] : token.Select(x => x.ToObject(element, serializer)).ToArray();
					IList list = objectType.IsArray ? Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(objectType);
					for (int i = 0; i < items.Length; i++)
						if (objectType.IsArray) list[i] = items[i]; else list.Add(items[i]);
					return list;
				}
				if (token.Type == JTokenType.String && (string)token == ".") return owner.GetComponent(objectType) ?? owner.Add(objectType);
				if (token.Type == JTokenType.String) return Load((string)token, objectType);
				Object built = token.Type == JTokenType.Object ? Build((JObject)token, field.Length > 0 ? field : objectType.Name, owner) : null;
				return built is GameObject && typeof(Component).IsAssignableFrom(objectType) ? ((GameObject)built).GetComponent(objectType) : built;
			}
		}
	}
}
