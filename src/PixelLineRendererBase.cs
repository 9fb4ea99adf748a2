/*
 * Base for components that, in play and edit mode, draw connected segments through PixelLineHelper
 * in each LateUpdate. Subclasses supply the points, and fewer than two points draw nothing.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	[ExecuteInEditMode]
	public class PixelLineRendererBase : MonoBehaviour
	{
		[Range(1.0f, 100.0f)]
		public float Width = 1.0f;

		public Color Color = Color.white;

		public virtual int PointCount
		{
			get
			{
				return 0;
			}
		}

		public virtual Vector3 GetPoint(int index)
		{
			return Vector3.zero;
		}

		public virtual bool PointValid(int index)
		{
			return true;
		}

		private void LateUpdate()
		{
			for (int i = 0, j = PointCount - 1; i < j; i++)
			{
				// An invalid point drops both segments that touch it, which leaves a gap instead
				// of a join across it.
				if (PointValid(i) == false || PointValid(i + 1) == false) continue;

				var pointA = GetPoint(i);
				var pointB = GetPoint(i + 1);

				PixelLineHelper.Instance.DrawLine(pointA, pointB, Width, Color);
			}
		}
	}
}
