// Stand-in for Unity's 2D physics (UnityEngine): rigidbodies and box colliders as axis-aligned boxes.
// Each fixed step moves the dynamic bodies by gravity and velocity, pushes them out of solid colliders
// along the shallower axis, and sends the trigger and collision messages of the pairs that touch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		internal Vector2? moveTo;

		public Vector2 velocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public bool isKinematic;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
			velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);

		/// <summary>Moves the body there at the next fixed step.</summary>
		public void MovePosition(Vector2 position) { moveTo = position; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal virtual Vector2 Size => Vector2.zero;
		internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy && !gameObject.isAsset;

		internal void Box(out Vector2 center, out Vector2 half)
		{
			center = transform.TransformPoint(offset);
			Vector3 scale = transform.lossyScale;
			half = new Vector2(Math.Abs(Size.x * scale.x) / 2f, Math.Abs(Size.y * scale.y) / 2f);
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		internal override Vector2 Size => size;
	}

	public struct ContactPoint2D
	{
		public Vector2 normal;
		public Vector2 point;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
		public bool enabled => true;
		public ContactPoint2D[] contacts { get; internal set; }
	}

	public static class Physics2D
	{
		static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
		static Dictionary<(int, int), (Collider2D a, Collider2D b)> touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();

		public static Vector2 gravity = new Vector2(0f, -9.81f);

		static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
		{
			if (ignore)
				ignored.Add(Key(collider1, collider2));
			else
				ignored.Remove(Key(collider1, collider2));
		}

		internal static void Reset()
		{
			ignored.Clear();
			touching.Clear();
		}

		/// <summary>Overlap of two boxes along each axis: positive where they overlap, zero where they touch.</summary>
		static Vector2 Overlap(Collider2D a, Collider2D b, out Vector2 delta)
		{
			a.Box(out Vector2 ca, out Vector2 ha);
			b.Box(out Vector2 cb, out Vector2 hb);
			delta = ca - cb;
			return new Vector2(ha.x + hb.x - Math.Abs(delta.x), ha.y + hb.y - Math.Abs(delta.y));
		}

		internal static void Step(float dt)
		{
			List<(Collider2D col, Rigidbody2D body)> colliders = new List<(Collider2D, Rigidbody2D)>();
			foreach (Component c in Host.components.ToArray())
				if (c is Collider2D col && col.Live)
					colliders.Add((col, col.GetComponentInParent<Rigidbody2D>()));
			foreach (Component c in Host.components.ToArray())
			{
				if (!(c is Rigidbody2D body) || body.destroyed || !body.gameObject.activeInHierarchy || body.gameObject.isAsset)
					continue;
				if (body.moveTo.HasValue)
				{
					Vector3 p = body.transform.position;
					body.transform.position = new Vector3(body.moveTo.Value.x, body.moveTo.Value.y, p.z);
					body.moveTo = null;
				}
				if (!body.isKinematic)
					body.velocity += gravity * body.gravityScale * dt;
				body.transform.position += (Vector3)(body.velocity * dt);
				if (!body.isKinematic)
					PushOut(body, colliders);
			}

			Dictionary<(int, int), (Collider2D a, Collider2D b)> now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					(Collider2D a, Rigidbody2D ba) = colliders[i];
					(Collider2D b, Rigidbody2D bb) = colliders[j];
					// A kinematic body still gets collision messages here against a collider with
					// no body or against another kinematic body, unlike Unity, where by default a
					// kinematic body makes contacts only with dynamic bodies.
					if ((ba == null && bb == null) || ba == (object)bb || ignored.Contains(Key(a, b)))
						continue;
					Vector2 o = Overlap(a, b, out _);
					if (o.x >= -1e-3f && o.y >= -1e-3f)
						now[Key(a, b)] = (a, b);
				}
			foreach (var pair in now)
				Send(pair.Value.a, pair.Value.b, touching.ContainsKey(pair.Key) ? "Stay" : "Enter");
			foreach (var pair in touching)
				if (!now.ContainsKey(pair.Key))
					Send(pair.Value.a, pair.Value.b, "Exit");
			touching = now;
		}

		static void PushOut(Rigidbody2D body, List<(Collider2D col, Rigidbody2D body)> colliders)
		{
			foreach (Collider2D mine in body.GetComponents<Collider2D>())
			{
				if (!mine.Live || mine.isTrigger)
					continue;
				foreach ((Collider2D other, Rigidbody2D otherBody) in colliders)
				{
					if (other.isTrigger || otherBody == (object)body || ignored.Contains(Key(mine, other)))
						continue;
					Vector2 o = Overlap(mine, other, out Vector2 delta);
					if (o.x <= 0f || o.y <= 0f)
						continue;
					if (o.x < o.y)
					{
						float dir = Mathf.Sign(delta.x);
						body.transform.position += new Vector3(dir * o.x, 0f, 0f);
						if (body.velocity.x * dir < 0f)
							body.velocity.x = 0f;
					}
					else
					{
						float dir = Mathf.Sign(delta.y);
						body.transform.position += new Vector3(0f, dir * o.y, 0f);
						if (body.velocity.y * dir < 0f)
							body.velocity.y = 0f;
					}
				}
			}
		}

		static void Send(Collider2D a, Collider2D b, string phase)
		{
			bool trigger = a.isTrigger || b.isTrigger;
			Vector2 o = Overlap(a, b, out Vector2 delta);
			Vector2 normal = o.x < o.y ? new Vector2(Mathf.Sign(delta.x), 0f) : new Vector2(0f, Mathf.Sign(delta.y));
			Deliver(a, b, trigger, phase, normal);
			Deliver(b, a, trigger, phase, -normal);
		}

		/// <summary>Sends the message to the receiver's scripts; the normal points from the other collider to the receiver.</summary>
		static void Deliver(Collider2D receiver, Collider2D other, bool trigger, string phase, Vector2 normal)
		{
			if (receiver.destroyed || !receiver.gameObject.activeInHierarchy)
				return;
			// The contact point is the other object's position here, unlike Unity, which gives a
			// point where the two shapes touch.
			object arg = trigger ? (object)other : new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { normal = normal, point = other.transform.position } } };
			foreach (MonoBehaviour mb in receiver.GetComponents<MonoBehaviour>())
				Host.Send(mb, (trigger ? "OnTrigger" : "OnCollision") + phase + "2D", arg);
		}
	}
}
