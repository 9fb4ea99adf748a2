/*
 * Before each camera renders the object, snaps its rotation to multiples of AngleStep and its
 * position to that camera's pixel grid.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class QuantizedRenderer : MonoBehaviour
	{
		public bool  QuantizePosition = true;
		public bool  QuantizeAngles   = true;
		public float AngleStep        = 45.0f;

		private void OnWillRenderObject()
		{
			if (QuantizeAngles == true)
			{
				// Clearing the local angles makes the world angles the parent's, which are then
				// floored; a parent yaw of 100 with step 45 gives 90.
				transform.localEulerAngles = Vector3.zero;

				var newAngle = transform.eulerAngles;

				newAngle.x = Mathf.Floor(newAngle.x / AngleStep) * AngleStep;
				newAngle.y = Mathf.Floor(newAngle.y / AngleStep) * AngleStep;
				newAngle.z = Mathf.Floor(newAngle.z / AngleStep) * AngleStep;

				transform.eulerAngles = newAngle;
			}
			
			if (QuantizePosition == true)
			{
				var currentCamera = Camera.current;

				if (currentCamera != null)
				{
					var parent = transform.parent;
					var point      = parent != null ? parent.position : transform.position;
					var localPoint = currentCamera.transform.InverseTransformPoint(point);
					var pixelSizeX = currentCamera.PixelPhysicalSizeX();
					var pixelSizeY = currentCamera.PixelPhysicalSizeY();

					// The parent's position, or this object's position when it has no parent, is
					// floored in camera x and y; with a value of 0.1, 1.234 becomes 1.2 and -0.05
					// becomes -0.1. The object is then placed there, so any offset from its parent
					// is lost.
					localPoint.x = Mathf.Floor(localPoint.x / pixelSizeX) * pixelSizeX;
					localPoint.y = Mathf.Floor(localPoint.y / pixelSizeY) * pixelSizeY;

					transform.position = currentCamera.transform.TransformPoint(localPoint);
				}
			}
		}
	}
}
