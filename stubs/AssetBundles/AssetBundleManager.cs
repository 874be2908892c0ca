// Stand-in for Unity's AssetBundleManager sample (AssetBundles) and the AssetBundle it loads: no bundle is
// downloaded; a bundle asked for is loaded at once, and every asset in it is a blank placeholder (a blank art
// asset, or for a GameObject or component a blank prefab), made once per name and type.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;

		public LoadedAssetBundle(AssetBundle assetBundle) { m_AssetBundle = assetBundle; }
	}

	public class AssetBundleLoadAssetOperation : IEnumerator
	{
		readonly Object _asset;

		public AssetBundleLoadAssetOperation(Object asset) { _asset = asset; }

		public T GetAsset<T>() where T : Object { return _asset as T; }
		public object Current { get { return null; } }
		public bool MoveNext() { return false; }
		public void Reset() { }
	}

	public class AssetBundleManager
	{
		public static string BaseDownloadingURL = "";
		/// <summary>Nothing is ever downloading.</summary>
		public static WWW CurrentDownloadingWWW { get { return null; } }
		static readonly Dictionary<string, LoadedAssetBundle> _loaded = new Dictionary<string, LoadedAssetBundle>();

		/// <summary>There is no manifest to fetch: nothing to wait for.</summary>
		public static AssetBundleLoadAssetOperation Initialize() { return null; }

		public static void LoadAssetBundle(string assetBundleName)
		{
			if (!_loaded.ContainsKey(assetBundleName))
				_loaded[assetBundleName] = new LoadedAssetBundle(new AssetBundle { name = assetBundleName });
		}

		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			LoadedAssetBundle bundle;
			error = _loaded.TryGetValue(assetBundleName, out bundle) ? null : "AssetBundle " + assetBundleName + " is not loaded.";
			return bundle;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			LoadAssetBundle(assetBundleName);
			return new AssetBundleLoadAssetOperation(_loaded[assetBundleName].m_AssetBundle.LoadAsset(assetName, type));
		}

		public static void UnloadAssetBundle(string assetBundleName) { _loaded.Remove(assetBundleName); }
	}
}

namespace UnityEngine
{
	/// <summary>Stand-in for Unity's AssetBundle: it holds a blank placeholder under every name.</summary>
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

		public bool Contains(string name) { return true; }

		public Object LoadAsset(string name, Type type)
		{
			Object asset;
			string key = type.FullName + "/" + name;
			if (!_assets.TryGetValue(key, out asset) || asset == null)
				_assets[key] = asset = blank(name, type);
			return asset;
		}

		static Object blank(string name, Type type)
		{
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
			{
				var art = (Object)Activator.CreateInstance(type, true);
				art.name = name;
				return art;
			}
			var prefab = new GameObject(name, false);
			var component = type == typeof(GameObject) ? null : prefab.GetComponent(type) ?? prefab.AddComponent(type);
			if (component != null)
				EngineHost.FillPlaceholders(component);
			return component ?? (Object)prefab;
		}
	}

	/// <summary>Stand-in for Unity's Caching: there is no bundle cache to clean.</summary>
	public static class Caching
	{
		public static bool CleanCache() { return true; }
	}
}
