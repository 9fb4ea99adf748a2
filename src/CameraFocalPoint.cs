using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	/// <summary>
	/// A point the camera keeps in view while this component is enabled; PixelCamera enables the
	/// ones under the current shot.
	/// </summary>
	public class CameraFocalPoint : MonoBehaviour
	{
		private static List<CameraFocalPoint> enabledPoints = new List<CameraFocalPoint>();

		private void OnEnable()
		{
			enabledPoints.Add(this);
		}

		private void OnDisable()
		{
			enabledPoints.Remove(this);
		}

		/// <summary>
		/// Bounds of the enabled focal points in the camera's local space; with none they are empty
		/// at the origin, so the camera stays where it is.
		/// </summary>
		public static Bounds GetLocalBounds(Camera camera)
		{
			var bounds = new Bounds(Vector3.zero, Vector3.zero);

			for (var i = 0; i < enabledPoints.Count; i++)
			{
				var localPoint = camera.transform.InverseTransformPoint(enabledPoints[i].transform.position);

				if (i == 0)
				{
					bounds = new Bounds(localPoint, Vector3.zero);
				}
				else
				{
					bounds.Encapsulate(localPoint);
				}
			}

			return bounds;
		}
	}
}
