// Stand-in for the game engine's transforms: a position, rotation and scale relative to a
// parent, with the world-space maths the scripts rely on, and the UI's rectangle transform.
// Written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[NonSerialized] Transform parentXform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentXform; }
			set { SetParent(value, true); }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (parentXform != null)
				parentXform.children.Remove(this);
			parentXform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		public Vector3 position
		{
			get { return parentXform == null ? localPosition : parentXform.TransformPoint(localPosition); }
			set { localPosition = parentXform == null ? value : parentXform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentXform == null ? localRotation : parentXform.rotation * localRotation; }
			set { localRotation = parentXform == null ? value : Quaternion.Inverse(parentXform.rotation) * value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentXform == null ? inParent : parentXform.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 inParent = parentXform == null ? point : parentXform.InverseTransformPoint(point);
			Vector3 local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
		}

		/// <summary>
		/// Moves along the transform's own axes.
		/// </summary>
		public void Translate(float x, float y, float z)
		{
			position = position + rotation * new Vector3(x, y, z);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero)
				rotation = Quaternion.LookRotation(dir);
		}
	}

	/// <summary>
	/// A UI rectangle. Its anchors are taken as one point, so the rectangle is sizeDelta wide and
	/// high around the pivot at its position, and offsetMin/offsetMax are its corners relative to
	/// that point.
	/// </summary>
	public class RectTransform : Transform
	{
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition;

		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
			set { setCorners(value, offsetMax); }
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y)); }
			set { setCorners(offsetMin, value); }
		}

		void setCorners(Vector2 min, Vector2 max)
		{
			sizeDelta = max - min;
			anchoredPosition = min + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// For a screen-space canvas (no camera) the local point is the screen point taken into the
		/// rectangle's own space.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}
	}
}
