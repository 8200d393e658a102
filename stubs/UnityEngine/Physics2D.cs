// Stand-in for Unity (not the engine): plain 2D physics over axis-aligned bounds: Rigidbody2D, colliders, raycasts and contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	public enum ForceMode2D { Force, Impulse }
	[Flags]
	public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		/// <summary>The layer table the start fills (Unity's project settings).</summary>
		public static readonly Dictionary<string, int> Layers = new Dictionary<string, int> { { "Default", 0 } };
		/// <summary>
		/// The table starts with Default alone. Any other name gives -1 until it is added,
		/// including Unity's built-in layers such as Ignore Raycast.
		/// </summary>
		public static int NameToLayer(string name) { return Layers.TryGetValue(name, out int l) ? l : -1; }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public RigidbodyConstraints2D constraints;
		public bool simulated = true;
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
		public float rotation { get { return transform.eulerAngles.z; } set { transform.eulerAngles = new Vector3(0, 0, value); } }
		public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (bodyType != RigidbodyType2D.Dynamic) return;
			velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
		public bool IsTouching(Collider2D other) { return Live && other != null && other.Live && Physics2D.Overlap(bounds, other.bounds, 0); }
		protected Vector3 Center { get { Vector3 s = transform.lossyScale; return transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0); } }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public override Bounds bounds
		{
			// The box stays on the world axes whatever the transform's rotation, while Unity turns
			// it with the object.
			get { Vector3 s = transform.lossyScale; return new Bounds(Center, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0)); }
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public override Bounds bounds
		{
			// Contacts, pushes and raycasts all use this square, so a circle acts as a box. Unity
			// tests the circle shape itself.
			get { Vector3 s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); return new Bounds(Center, new Vector3(r * 2, r * 2, 0)); }
		}
	}


	public struct ContactPoint2D
	{
		public Vector2 point;
		public Vector2 normal;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
		public Vector2 relativeVelocity { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody2D rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public const int DefaultRaycastLayers = ~4;
		public static bool queriesHitTriggers = true;
		static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

		internal static void Reset() { contacts.Clear(); }

		internal static IEnumerable<Collider2D> Colliders()
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (c is Collider2D col && col.enabled) yield return col;
			}
		}

		internal static bool Overlap(Bounds a, Bounds b, float slack)
		{
			return a.min.x < b.max.x + slack && a.max.x > b.min.x - slack && a.min.y < b.max.y + slack && a.max.y > b.min.y - slack;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			Vector2 d = direction.normalized;
			RaycastHit2D best = default(RaycastHit2D);
			float bestT = float.PositiveInfinity;
			foreach (Collider2D c in Colliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !queriesHitTriggers) continue;
				Bounds b = c.bounds;
				float tmin = 0, tmax = distance;
				Vector2 normal = Vector2.zero;
				if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref tmin, ref tmax, ref normal, Vector2.right)) continue;
				if (!Slab(origin.y, d.y, b.min.y, b.max.y, ref tmin, ref tmax, ref normal, Vector2.up)) continue;
				if (tmin < bestT)
				{
					bestT = tmin;
					best = new RaycastHit2D { collider = c, point = origin + d * tmin, normal = normal, distance = tmin, fraction = float.IsInfinity(distance) ? 0 : tmin / distance };
				}
			}
			return best;
		}

		static bool Slab(float o, float d, float min, float max, ref float tmin, ref float tmax, ref Vector2 normal, Vector2 axis)
		{
			if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
			float t1 = (min - o) / d, t2 = (max - o) / d;
			Vector2 n = -axis * Math.Sign(d);
			if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
			if (t1 > tmin) { tmin = t1; normal = n; }
			if (t2 < tmax) tmax = t2;
			return tmin <= tmax;
		}

		public static Collider2D OverlapPoint(Vector2 p, int layerMask = DefaultRaycastLayers)
		{
			// This and OverlapCircle return trigger colliders even when queriesHitTriggers is
			// false. Unity applies that setting to all its queries.
			return Colliders().FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.Contains(p));
		}

		public static Collider2D OverlapCircle(Vector2 p, float r, int layerMask = DefaultRaycastLayers)
		{
			Bounds b = new Bounds(p, new Vector3(r * 2, r * 2, 0));
			return Colliders().FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Overlap(b, c.bounds, 0));
		}

		/// <summary>Moves the bodies, pushes dynamic bodies out of solid colliders and sends the contact messages.</summary>
		internal static void Step(float dt)
		{
			var cols = Colliders().ToList();
			var bodies = Engine.FindAll(typeof(Rigidbody2D)).Cast<Rigidbody2D>().Where(b => b.simulated).ToList();
			var moved = new Dictionary<Rigidbody2D, Vector2>();
			foreach (Rigidbody2D rb in bodies)
			{
				if (rb.bodyType == RigidbodyType2D.Static) continue;
				if (rb.bodyType == RigidbodyType2D.Dynamic) rb.velocity += gravity * rb.gravityScale * dt;
				if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) rb.velocity.x = 0;
				if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) rb.velocity.y = 0;
				rb.transform.position += (Vector3)(rb.velocity * dt);
				moved[rb] = rb.velocity * dt;
			}
			// Each dynamic body is moved fully out of every solid collider not on it, other
			// dynamic bodies included. Mass plays no part and nothing rotates, whereas Unity
			// shares the push between dynamic bodies by mass.
			foreach (Rigidbody2D rb in bodies.Where(b => b.bodyType == RigidbodyType2D.Dynamic))
				foreach (Collider2D mine in cols.Where(c => !c.isTrigger && c.attachedRigidbody == rb))
					foreach (Collider2D other in cols)
					{
						if (other.isTrigger || other.attachedRigidbody == rb) continue;
						Bounds a = mine.bounds, b = other.bounds;
						// Where it was before this step's move tells the side it came in by, as contacts do: one that was above or
						// below lands (so it slides over a row of tiles, and a fast fall does not pass through), one beside is pushed back.
						Vector2 d = moved.TryGetValue(rb, out Vector2 m) ? m : Vector2.zero;
						Bounds was = a, swept = new Bounds(a.center - (Vector3)d / 2, a.size + new Vector3(Math.Abs(d.x), Math.Abs(d.y), 0));
						was.center -= (Vector3)d;
						if (!Overlap(swept, b, 0)) continue;
						float dx = was.center.x < b.center.x ? b.min.x - a.max.x : b.max.x - a.min.x;
						float dy = was.center.y < b.center.y ? b.min.y - a.max.y : b.max.y - a.min.y;
						bool apartY = was.min.y >= b.max.y - 0.01f || was.max.y <= b.min.y + 0.01f, apartX = was.min.x >= b.max.x - 0.01f || was.max.x <= b.min.x + 0.01f;
						if (apartY ? false : apartX || Math.Abs(dx) < Math.Abs(dy))
						{
							rb.transform.position += new Vector3(dx, 0, 0);
							if (rb.velocity.x * dx < 0) rb.velocity.x = 0;
						}
						else
						{
							rb.transform.position += new Vector3(0, dy, 0);
							if (rb.velocity.y * dy < 0) rb.velocity.y = 0;
						}
					}

			var now = new HashSet<(Collider2D, Collider2D)>();
			var withBody = cols.Where(c => c.attachedRigidbody != null && c.attachedRigidbody.simulated).ToList();
			foreach (Collider2D a in withBody)
				foreach (Collider2D b in cols)
				{
					if (a == b || a.attachedRigidbody == b.attachedRigidbody) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && a.attachedRigidbody.bodyType != RigidbodyType2D.Dynamic && (b.attachedRigidbody == null || b.attachedRigidbody.bodyType != RigidbodyType2D.Dynamic)) continue;
					if (!Overlap(a.bounds, b.bounds, trigger ? 0 : 0.05f)) continue;
					var key = a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
					now.Add(key);
				}
			foreach (var pair in now.ToArray())
				Send(pair, contacts.Contains(pair) ? "Stay" : "Enter");
			foreach (var pair in contacts)
				if (!now.Contains(pair)) Send(pair, "Exit");
			contacts = now;
		}

		static void Send((Collider2D, Collider2D) pair, string phase)
		{
			Collider2D a = pair.Item1, b = pair.Item2;
			bool trigger = a.isTrigger || b.isTrigger;
			Deliver(a, b, trigger, phase);
			Deliver(b, a, trigger, phase);
		}

		static void Deliver(Collider2D self, Collider2D other, bool trigger, string phase)
		{
			if (self.destroyed || other.destroyed) return;
			object arg = other;
			if (!trigger)
			{
				Vector2 rv = (other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector2.zero) - (self.attachedRigidbody != null ? self.attachedRigidbody.velocity : Vector2.zero);
				Vector2 point = (Vector2)(self.bounds.center + other.bounds.center) / 2;
				// The one contact point is the midpoint between the two centers, and its normal
				// runs along the line between them. Unity reports the surface point and the
				// surface normal instead.
				arg = new Collision2D { collider = other, otherCollider = self, relativeVelocity = rv, contacts = new[] { new ContactPoint2D { point = point, normal = ((Vector2)(self.bounds.center - other.bounds.center)).normalized } } };
			}
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			var targets = new List<GameObject> { self.gameObject };
			Rigidbody2D rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
			foreach (GameObject go in targets)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && go.activeInHierarchy)
						Engine.Call(mb, message, arg, true);
		}
	}
}
