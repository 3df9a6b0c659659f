// Stand-in for the Unity engine: colliders, rigidbodies (state only) and Physics queries that test the
// scene's colliders by their world bounds and layers. No simulation, no trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_Enabled = true;
		private bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		/// <summary>The world axis-aligned box around the collider.</summary>
		public Bounds bounds { get { return Physics.WorldBounds(transform, LocalBounds()); } }

		/// <summary>
		/// Tests the ray against the collider's world axis-aligned bounds, not against its real
		/// shape as Unity does. A rotated box or a sphere is therefore hit anywhere inside its
		/// enclosing box.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			Bounds b = bounds;
			if (!Physics.RayAabb(ray.origin, ray.direction, b.min, b.max, out t, out n) || t < 0f || t > maxDistance) return false;
			hitInfo = new RaycastHit { m_Collider = this, point = ray.GetPoint(t), normal = n, distance = t };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 m_Center;
		private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		internal override Bounds LocalBounds() { return new Bounds(m_Center, m_Size); }
	}

	public class SphereCollider : Collider
	{
		private Vector3 m_Center;
		/// <summary>
		/// The radius has no public property in this stub and stays at 0.5, while Unity's
		/// SphereCollider exposes radius.
		/// </summary>
		private float m_Radius = 0.5f;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		internal override Bounds LocalBounds() { return new Bounds(m_Center, Vector3.one * (2f * m_Radius)); }
	}

	public class CapsuleCollider : Collider
	{
		private Vector3 m_Center;
		/// <summary>
		/// Radius, height and direction stay at these defaults, because this stub exposes no
		/// properties for them as Unity's CapsuleCollider does.
		/// </summary>
		private float m_Radius = 0.5f;
		private float m_Height = 2f;
		private int m_Direction = 1;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		internal override Bounds LocalBounds()
		{
			Vector3 s = Vector3.one * (2f * m_Radius);
			s[Mathf.Clamp(m_Direction, 0, 2)] = Mathf.Max(m_Height, 2f * m_Radius);
			return new Bounds(m_Center, s);
		}
	}

	public class MeshCollider : Collider
	{
		private Mesh m_SharedMesh;

		public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }
		/// <summary>
		/// A collider with no mesh counts as a unit box around its origin here, whereas in Unity a
		/// MeshCollider without a mesh has nothing to hit.
		/// </summary>
		internal override Bounds LocalBounds() { return m_SharedMesh != null ? m_SharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one); }
	}

	public class Collider2D : Behaviour
	{
		private bool m_IsTrigger;

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
	}

	public class BoxCollider2D : Collider2D
	{
		private Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		/// <summary>
		/// Sets the transform at once, while Unity's MovePosition applies the move during the next
		/// physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
	}

	public class Rigidbody2D : Component
	{
		private Vector2 m_Velocity;
		private float m_AngularVelocity;
		private bool m_IsKinematic;
		private float m_Mass = 1f;

		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
			else m_Velocity += force / m_Mass * Time.fixedDeltaTime;
		}
		/// <summary>
		/// Does nothing here, whereas Unity's Rigidbody2D.Sleep puts the body to sleep until it is
		/// woken.
		/// </summary>
		public void Sleep() { }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static bool queriesHitTriggers { get; set; } = true;

		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
				b.Encapsulate(m.MultiplyPoint3x4(corner));
			}
			return b;
		}

		/// <summary>Ray (origin, dir) against a box: entry distance (negative when the origin is inside) and face normal.</summary>
		internal static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out Vector3 normal)
		{
			tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-12f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				float sign = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
				if (t1 > tEnter)
				{
					tEnter = t1;
					normal = Vector3.zero;
					normal[i] = sign;
				}
				if (t2 < tExit) tExit = t2;
				if (tEnter > tExit) return false;
			}
			return tExit >= 0f;
		}

		private static bool HitsTriggers(QueryTriggerInteraction q)
		{
			return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
		}

		private static IEnumerable<Collider> SceneColliders(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = HitsTriggers(q);
			foreach (GameObject go in Engine.s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
				foreach (Component c in go.m_Components)
				{
					Collider col = c as Collider;
					if (col != null && !col.m_Destroyed && col.enabled && (triggers || !col.isTrigger)) yield return col;
				}
			}
		}

		/// <summary>Sweeps the segment p1-p2 grown by radius along dir; hits sorted by distance.</summary>
		private static List<RaycastHit> Sweep(Vector3 p1, Vector3 p2, float radius, Vector3 dir, float maxDistance, int layerMask, QueryTriggerInteraction q, bool keepStartOverlaps)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = dir.normalized;
			if (d.sqrMagnitude < 0.5f) return hits;
			Vector3 o = (p1 + p2) * 0.5f;
			Vector3 h = (p2 - p1) * 0.5f;
			// Sphere and capsule casts are modelled by growing each target box by the radius plus
			// the segment's half-extent. Near box edges and corners, hits therefore come earlier
			// than Unity's rounded shapes would give.
			Vector3 grow = new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z)) + Vector3.one * radius;
			foreach (Collider c in SceneColliders(layerMask, q))
			{
				Bounds b = c.bounds;
				float t;
				Vector3 n;
				if (!RayAabb(o, d, b.min - grow, b.max + grow, out t, out n) || t > maxDistance) continue;
				if (t < 0f)
				{
					if (!keepStartOverlaps) continue;
					hits.Add(new RaycastHit { m_Collider = c, point = Vector3.zero, normal = -d, distance = 0f });
					continue;
				}
				Vector3 at = o + d * t;
				hits.Add(new RaycastHit { m_Collider = c, point = radius > 0f || h != Vector3.zero ? b.ClosestPoint(at) : at, normal = n, distance = t });
			}
			// Hits come nearest first, while Unity's SphereCastAll and CapsuleCastAll return them
			// in no guaranteed order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h;
			return Raycast(origin, direction, out h, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return First(Sweep(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return First(Sweep(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h;
			return CapsuleCast(point1, point2, radius, direction, out h, maxDistance, layerMask, queryTriggerInteraction);
		}
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return First(Sweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}
		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Sweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}
	}
}
