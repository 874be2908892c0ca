// Stand-in for Unity's 3D physics (UnityEngine): Rigidbody, Sphere/Box/Mesh colliders, RaycastHit and Physics.
// Simple world-space shapes (spheres, and boxes turned with the transform; lossy scale): after each FixedUpdate rigidbodies
// move by their velocity and overlapping trigger pairs get OnTriggerEnter/Stay/Exit; OverlapSphere and
// SphereCastAll test against the same shapes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		static Rigidbody() { Physics.Hook(); }
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void WakeUp() { }
	}

	/// <summary>The base shape is a box (BoxCollider's size and center; the unit box for a MeshCollider, which has no
	/// mesh data here) turned and scaled with its transform.</summary>
	public class Collider : Component
	{
		static Collider() { Physics.Hook(); }
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal virtual Vector3 BoxSize { get { return Vector3.one; } }
		internal virtual Vector3 WorldCenter { get { return transform.position; } }
		Vector3 HalfSize { get { return Vector3.Scale(BoxSize, transform.lossyScale).Abs() * 0.5f; } }

		/// <summary>World-space axis-aligned box around the shape.</summary>
		public virtual Bounds bounds
		{
			get
			{
				Quaternion q = transform.rotation;
				Vector3 h = HalfSize;
				return new Bounds(WorldCenter, ((q * new Vector3(h.x, 0, 0)).Abs() + (q * new Vector3(0, h.y, 0)).Abs() + (q * new Vector3(0, 0, h.z)).Abs()) * 2f);
			}
		}
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Vector3 min = bounds.min, max = bounds.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}
		/// <summary>The point of the shape nearest to p (p itself when inside).</summary>
		internal virtual Vector3 ClosestPoint(Vector3 p)
		{
			Quaternion q = transform.rotation;
			Vector3 h = HalfSize, l = Quaternion.Inverse(q) * (p - WorldCenter);
			return WorldCenter + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
		}
		/// <summary>Distance along dir (unit) at which a sphere from origin first touches the shape (0 if it touches at
		/// the start); -1 if never. The box is grown by the radius, so corners count a little early.</summary>
		internal virtual float Sweep(Vector3 origin, float r, Vector3 dir)
		{
			if ((ClosestPoint(origin) - origin).magnitude <= r) return 0f;
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 p = inv * (origin - WorldCenter), d = inv * dir, h = HalfSize + Vector3.one * r;
			float tMin = 0f, tMax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(p[i]) > h[i]) return -1f; continue; }
				float t1 = (-h[i] - p[i]) / d[i], t2 = (h[i] - p[i]) / d[i];
				tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
				tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
				if (tMin > tMax) return -1f;
			}
			return tMin;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }
		internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius { get { Vector3 s = transform.lossyScale.Abs(); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); } }
		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); } }
		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 d = p - WorldCenter;
			return d.magnitude <= WorldRadius ? p : WorldCenter + d.normalized * WorldRadius;
		}
		internal override float Sweep(Vector3 origin, float r, Vector3 dir)
		{
			Vector3 m = origin - WorldCenter;
			float rr = WorldRadius + r, b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - rr * rr;
			if (c <= 0f) return 0f;
			float disc = b * b - c;
			if (disc < 0f || b > 0f) return -1f;
			return -b - Mathf.Sqrt(disc);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
		internal override Vector3 BoxSize { get { return size; } }
		internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
	}

	public class MeshCollider : Collider
	{
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		static bool hooked;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static void Hook()
		{
			if (hooked) return;
			hooked = true;
			EngineHost.AfterFixedUpdate += Step;
		}

		static List<Collider> Live(int layerMask)
		{
			var list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
			return list;
		}

		static bool Overlap(Collider a, Collider b)
		{
			SphereCollider s = a as SphereCollider ?? b as SphereCollider;
			if (s == null) return a.bounds.Intersects(b.bounds);
			Collider o = s == a ? b : a;
			return (o.ClosestPoint(s.WorldCenter) - s.WorldCenter).magnitude <= s.WorldRadius;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			var found = new List<Collider>();
			foreach (Collider c in Live(layerMask))
				if ((c.ClosestPoint(position) - position).magnitude <= radius) found.Add(c);
			return found.ToArray();
		}

		/// <summary>Every collider the sphere touches moving from origin along direction up to maxDistance;
		/// one already touched at the start has distance 0 and point zero, as in Unity.</summary>
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
		{
			Vector3 dir = direction.normalized;
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live(layerMask))
			{
				float t = c.Sweep(origin, radius, dir);
				if (t < 0f || t > maxDistance) continue;
				if (t == 0f) { hits.Add(new RaycastHit { collider = c, normal = -dir }); continue; }
				Vector3 at = origin + dir * t, point = c.ClosestPoint(at);
				hits.Add(new RaycastHit { collider = c, distance = t, point = point, normal = (at - point).normalized });
			}
			return hits.ToArray();
		}

		/// <summary>The physics step: moves non-kinematic rigidbodies, then sends the trigger messages.</summary>
		static void Step()
		{
			foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>())
				if (!r.isKinematic && r.velocity != Vector3.zero) r.transform.position += r.velocity * Time.fixedDeltaTime;
			List<Collider> all = Live(-1);
			List<Rigidbody> bodies = all.ConvertAll(c => c.attachedRigidbody);
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					Rigidbody ra = bodies[i], rb = bodies[j];
					if ((ra == null && rb == null) || ra == rb) continue;
					if (Overlap(a, b)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
				}
			HashSet<(Collider, Collider)> before = touching;
			touching = now;
			foreach (var p in now) Send(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
			var alive = new HashSet<Collider>(all);
			foreach (var p in before)
				if (!now.Contains(p) && alive.Contains(p.Item1) && alive.Contains(p.Item2)) Send(p, "OnTriggerExit");
		}

		static void Send((Collider, Collider) pair, string message)
		{
			Send(pair.Item1, pair.Item2, message);
			Send(pair.Item2, pair.Item1, message);
		}

		/// <summary>Calls the message on every MonoBehaviour of the collider's object (and of its rigidbody's object).</summary>
		static void Send(Collider self, Collider other, string message)
		{
			var targets = new List<GameObject> { self.gameObject };
			Rigidbody r = self.attachedRigidbody;
			if (r != null && r.gameObject != self.gameObject) targets.Add(r.gameObject);
			foreach (GameObject go in targets)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				{
					if (mb == null || !go.activeInHierarchy || other == null) return;
					MethodInfo m = Find(mb.GetType(), message);
					if (m == null) continue;
					try { m.Invoke(mb, new object[] { other }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
		}

		static MethodInfo Find(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider) }, null);
			return methods[(type, name)] = m;
		}
	}
}
