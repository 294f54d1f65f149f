// Stand-in for the Unity engine (Camera, colliders, Physics, Physics2D): orthographic views and ray tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Always an orthographic view of orthographicSize half-height over the camera's pixel rect.
	public sealed class Camera : Behaviour
	{
		float? fixedAspect;

		/// <summary>
		/// orthographic is only stored: ScreenToWorldPoint and WorldToScreenPoint always use
		/// orthographic formulas, even when it is false. Unity uses a perspective projection when
		/// it is false.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public float pixelWidth { get { return rect.width * Screen.width; } }
		public float pixelHeight { get { return rect.height * Screen.height; } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }

		public float aspect
		{
			get { return fixedAspect ?? (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { fixedAspect = value; }
		}

		// Enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Behaviour b in Engine.behaviours)
				{
					Camera c = b as Camera;
					if (c != null && c.isActiveAndEnabled) list.Add(c);
				}
				return list.ToArray();
			}
		}

		// The ray starts on the near plane, as in Unity.
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
		}

		// position.z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float vx = r.width > 0f ? (position.x - r.x) / r.width * 2f - 1f : 0f;
			float vy = r.height > 0f ? (position.y - r.y) / r.height * 2f - 1f : 0f;
			Transform t = transform;
			return t.position + t.right * (vx * orthographicSize * aspect) + t.up * (vy * orthographicSize) + t.forward * position.z;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			Transform t = transform;
			Vector3 d = position - t.position;
			float vx = Vector3.Dot(d, t.right) / (orthographicSize * aspect);
			float vy = Vector3.Dot(d, t.up) / orthographicSize;
			return new Vector3(r.x + (vx + 1f) / 2f * r.width, r.y + (vy + 1f) / 2f * r.height, Vector3.Dot(d, t.forward));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		// Nearest BoxCollider on an active object; the box is tested in the collider's local space.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			// Only BoxCollider components are tested, so a ray never reports sphere, capsule, mesh
			// or other colliders, which Unity would hit.
			foreach (BoxCollider box in Resources.FindObjectsOfTypeAll<BoxCollider>())
			{
				if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Transform t = box.transform;
				Vector3 o = t.InverseTransformPoint(ray.origin) - box.center;
				Vector3 d = t.InverseTransformVector(ray.direction);
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					float half = Math.Abs(box.size[i]) / 2f;
					if (Math.Abs(d[i]) < 1e-9f)
					{
						miss = Math.Abs(o[i]) > half;
						continue;
					}
					float a = (-half - o[i]) / d[i], b = (half - o[i]) / d[i];
					near = Math.Max(near, Math.Min(a, b));
					far = Math.Min(far, Math.Max(a, b));
					miss = near > far;
				}
				// A ray starting inside the box does not hit it, as in Unity.
				if (miss || near < 0f || near > maxDistance || (hit && near >= hitInfo.distance)) continue;
				hit = true;
				hitInfo.collider = box;
				hitInfo.distance = near;
				hitInfo.point = ray.GetPoint(near);
			}
			return hit;
		}
	}

	public static class Physics2D
	{
		// BoxCollider2D boxes lie in the plane of their transform; hits are sorted nearest first.
		public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			// Only BoxCollider2D boxes are tested. Circles, polygons and other 2D colliders are
			// never hit here, unlike Unity.
			foreach (BoxCollider2D box in Resources.FindObjectsOfTypeAll<BoxCollider2D>())
			{
				if (!box.isActiveAndEnabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Transform t = box.transform;
				Vector3 n = t.forward;
				float denom = Vector3.Dot(ray.direction, n);
				if (Math.Abs(denom) < 1e-9f) continue;
				float dist = Vector3.Dot(t.position - ray.origin, n) / denom;
				if (dist < 0f || dist > distance) continue;
				Vector3 p = ray.GetPoint(dist);
				Vector3 l = t.InverseTransformPoint(p);
				if (Math.Abs(l.x - box.offset.x) > Math.Abs(box.size.x) / 2f || Math.Abs(l.y - box.offset.y) > Math.Abs(box.size.y) / 2f) continue;
				hits.Add(new RaycastHit2D { collider = box, point = p, distance = dist });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			int count = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < count; i++) results[i] = hits[i];
			return count;
		}
	}
}
