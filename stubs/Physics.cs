// Stand-in for the game engine's physics, meshes and cameras. There is no solver: a body moves by
// its velocity and gravity, joints and contacts are not simulated (the host reports contacts),
// and a raycast is a ray-triangle test against the enabled mesh colliders. Written from the calls
// in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Impulse
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotation = 112
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			velocity += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;
		}

		/// <summary>
		/// One fixed step: gravity, then the move by velocity, unless the body is kinematic or its
		/// position is frozen.
		/// </summary>
		internal void step(float dt)
		{
			if (isKinematic || (constraints & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition)
				return;
			if (useGravity)
				velocity += Physics.gravity * dt;
			transform.position = transform.position + velocity * dt;
		}
	}

	public class CharacterJoint : Component
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float height;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	/// <summary>
	/// A contact as the host reports it to OnCollisionEnter.
	/// </summary>
	public class Collision
	{
		public GameObject gameObject;
		public ContactPoint[] contacts;
		public Vector3 relativeVelocity;
		public Collider collider;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask)
		{
			return mask.value;
		}

		public static implicit operator LayerMask(int value)
		{
			return new LayerMask { value = value };
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>
		/// The nearest hit on an enabled mesh collider of an active object on one of the mask's
		/// layers, within maxDistance; both faces of a triangle count.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float best = maxDistance;
			bool hit = false;
			foreach (var go in EngineHost.objects.ToArray())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				var coll = go.GetComponent<MeshCollider>();
				if (coll == null || !coll.enabled || coll.sharedMesh == null)
					continue;
				Vector3[] verts = coll.sharedMesh.vertices;
				int[] tris = coll.sharedMesh.triangles;
				for (int i = 0; i < verts.Length; i++)
					verts[i] = go.transform.TransformPoint(verts[i]);
				for (int t = 0; t + 2 < tris.Length; t += 3)
				{
					float d = intersect(ray, verts[tris[t]], verts[tris[t + 1]], verts[tris[t + 2]]);
					if (d >= 0f && d <= best)
					{
						best = d;
						hit = true;
						hitInfo.collider = coll;
						hitInfo.distance = d;
						hitInfo.point = ray.GetPoint(d);
					}
				}
			}
			return hit;
		}

		static float intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 p = Vector3.Cross(ray.direction, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-8f)
				return -1f;
			Vector3 s = ray.origin - a;
			float u = Vector3.Dot(s, p) / det;
			if (u < 0f || u > 1f)
				return -1f;
			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(ray.direction, q) / det;
			if (v < 0f || u + v > 1f)
				return -1f;
			return Vector3.Dot(e2, q) / det;
		}
	}

	/// <summary>
	/// A perspective camera looking along its transform's forward, over the whole screen.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;

		float tanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		float aspect { get { return (float)Screen.width / Screen.height; } }

		public Ray ScreenPointToRay(Vector3 screenPoint)
		{
			float nx = screenPoint.x / Screen.width * 2f - 1f;
			float ny = screenPoint.y / Screen.height * 2f - 1f;
			Vector3 dir = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
			return new Ray(transform.position, transform.rotation * dir);
		}

		/// <summary>
		/// Pixels from the bottom left, and the depth in front of the camera as z.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float x = (local.x / (local.z * tanHalf * aspect) + 1f) * 0.5f * Screen.width;
			float y = (local.y / (local.z * tanHalf) + 1f) * 0.5f * Screen.height;
			return new Vector3(x, y, local.z);
		}
	}

	/// <summary>
	/// Mesh data. As in the engine, the array getters hand out copies.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] nrms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		int[] tris = new int[0];
		public Bounds bounds;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])nrms.Clone(); } set { nrms = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
		public int vertexCount { get { return verts.Length; } }

		public void Clear()
		{
			verts = new Vector3[0];
			nrms = new Vector3[0];
			uvs = new Vector2[0];
			cols = new Color[0];
			tris = new int[0];
		}

		/// <summary>
		/// Each vertex gets the normalised sum of the face normals of its triangles.
		/// </summary>
		public void RecalculateNormals()
		{
			var sum = new Vector3[verts.Length];
			for (int t = 0; t + 2 < tris.Length; t += 3)
			{
				Vector3 n = Vector3.Cross(verts[tris[t + 1]] - verts[tris[t]], verts[tris[t + 2]] - verts[tris[t]]);
				for (int k = 0; k < 3; k++)
					sum[tris[t + k]] += n;
			}
			for (int i = 0; i < sum.Length; i++)
				sum[i] = sum[i].normalized;
			nrms = sum;
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = verts[0];
			Vector3 max = verts[0];
			foreach (var v in verts)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds { min = min, max = max };
		}

		internal Mesh copy()
		{
			var m = new Mesh { verts = verts, nrms = nrms, uvs = uvs, cols = cols, tris = tris, bounds = bounds };
			m.name = name + " Instance";
			return m;
		}
	}

	public struct Bounds
	{
		public Vector3 min;
		public Vector3 max;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[NonSerialized] Mesh ownMesh;

		/// <summary>
		/// The first read gives the filter its own copy of sharedMesh, which then becomes its
		/// shared mesh too.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (ownMesh == null || sharedMesh != ownMesh)
				{
					ownMesh = sharedMesh == null ? new Mesh() : sharedMesh.copy();
					sharedMesh = ownMesh;
				}
				return ownMesh;
			}
			set { ownMesh = value; sharedMesh = value; }
		}
	}
}
