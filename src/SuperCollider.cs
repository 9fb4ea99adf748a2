using UnityEngine;

namespace GardeVik.Rendering
{
	public static class SuperCollider
	{
		/// <summary>
		/// The point of the collider nearest to the given point, which is the point itself when it
		/// lies inside; worked out in the collider's local space.
		/// </summary>
		public static Vector3 ClosestPointInCollider(Collider collider, Vector3 point)
		{
			var localPoint = collider.transform.InverseTransformPoint(point);
			var box        = collider as BoxCollider;
			var sphere     = collider as SphereCollider;

			if (box != null)
			{
				var min = box.center - box.size / 2.0f;
				var max = box.center + box.size / 2.0f;

				localPoint.x = Mathf.Clamp(localPoint.x, min.x, max.x);
				localPoint.y = Mathf.Clamp(localPoint.y, min.y, max.y);
				localPoint.z = Mathf.Clamp(localPoint.z, min.z, max.z);
			}
			else if (sphere != null)
			{
				var offset = localPoint - sphere.center;

				if (offset.magnitude > sphere.radius)
				{
					localPoint = sphere.center + offset / offset.magnitude * sphere.radius;
				}
			}

			return collider.transform.TransformPoint(localPoint);
		}
	}
}
