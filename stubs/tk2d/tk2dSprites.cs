// Stand-in for 2D Toolkit's sprites (tk2d): tk2dSpriteDefinition, tk2dSpriteCollectionData, tk2dSystem, tk2dBaseSprite
// and tk2dSprite/tk2dSlicedSprite/tk2dTiledSprite/tk2dClippedSprite. Art is blank: a collection is a list of sprite
// names (a name it lacks is added), each a 100x100 square; sprites keep their sprite, colour, scale and dimensions.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	/// <summary>[0] centre, [1] size of the sprite in units.</summary>
	public Vector3[] boundsData = { Vector3.zero, new Vector3(100f, 100f, 0f) };
	public Vector2 texelSize = Vector2.one;
	public Bounds GetBounds() { return new Bounds(boundsData[0], boundsData[1]); }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	readonly List<tk2dSpriteDefinition> definitions = new List<tk2dSpriteDefinition>();
	static tk2dSpriteCollectionData shared;

	/// <summary>The collection of sprites that were given none: one for the game, kept across scenes.</summary>
	internal static tk2dSpriteCollectionData Shared
	{
		get
		{
			if (!shared)
			{
				var go = new GameObject("tk2dSpriteCollectionData");
				DontDestroyOnLoad(go);
				shared = go.AddComponent<tk2dSpriteCollectionData>();
			}
			return shared;
		}
	}

	/// <summary>Id of the named sprite; a name not in the collection is added (blank art). An empty name has none: -1.</summary>
	public int GetSpriteIdByName(string name)
	{
		if (string.IsNullOrEmpty(name)) return -1;
		int id = definitions.FindIndex(d => d.name == name);
		if (id < 0)
		{
			id = definitions.Count;
			definitions.Add(new tk2dSpriteDefinition { name = name });
		}
		return id;
	}

	internal tk2dSpriteDefinition Definition(int id)
	{
		id = Mathf.Max(id, 0);
		while (definitions.Count <= id) definitions.Add(new tk2dSpriteDefinition { name = "sprite" + definitions.Count });
		return definitions[id];
	}
}

public static class tk2dSystem
{
	public static T LoadResourceByName<T>(string name) where T : Object { return Resources.Load<T>(name); }
}

public class tk2dBaseSprite : MonoBehaviour
{
	tk2dSpriteCollectionData collection;
	int _spriteId;
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	void Awake()
	{
		if (!GetComponent<Renderer>()) gameObject.AddComponent<MeshRenderer>();
	}

	public tk2dSpriteCollectionData Collection
	{
		get { if (!collection) collection = tk2dSpriteCollectionData.Shared; return collection; }
		set { collection = value; }
	}
	public int spriteId { get { return _spriteId; } set { _spriteId = Mathf.Max(value, 0); } }
	public tk2dSpriteDefinition CurrentSprite { get { return Collection.Definition(_spriteId); } }
	public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }
	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	public bool SetSprite(int newSpriteId) { spriteId = newSpriteId; return true; }
	public bool SetSprite(string spriteName) { return SetSprite(Collection, spriteName); }
	public bool SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) { Collection = newCollection; return SetSprite(newSpriteId); }
	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		int id = newCollection.GetSpriteIdByName(spriteName);
		if (id < 0) return false;
		Collection = newCollection;
		return SetSprite(id);
	}

	/// <summary>A flip is the sign of the scale on that axis.</summary>
	public bool FlipX { get { return scale.x < 0f; } set { scale.x = value ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x); } }
	public bool FlipY { get { return scale.y < 0f; } set { scale.y = value ? -Mathf.Abs(scale.y) : Mathf.Abs(scale.y); } }

	/// <summary>Size of the sprite before scaling: the definition's, or the dimensions of a sized sprite.</summary>
	internal virtual Vector3 UnscaledSize { get { return CurrentSprite.boundsData[1]; } }

	/// <summary>Local bounds, centred on the sprite, scaled.</summary>
	public Bounds GetBounds()
	{
		Vector3 size = UnscaledSize;
		return new Bounds(CurrentSprite.boundsData[0], new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)));
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(100f, 100f);
	public float borderLeft, borderRight;
	internal override Vector3 UnscaledSize { get { return dimensions; } }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(100f, 100f);
	internal override Vector3 UnscaledSize { get { return dimensions; } }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 clipTopRight = Vector2.one;
}
