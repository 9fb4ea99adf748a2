/*
 * Supplies points from whichever array is longer. Transforms is used only when strictly longer,
 * and its null entries count as gaps. Otherwise Points is used, read as world positions or, with
 * WorldSpace off, as positions local to this object.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelLineRendererPointList : PixelLineRendererBase
	{
		public Transform[] Transforms;
		public Vector3[]   Points;
		public bool        WorldSpace = true;

		public override int PointCount
		{
			get
			{
				return Mathf.Max(Transforms != null ? Transforms.Length : 0, Points != null ? Points.Length : 0);
			}
		}

		public override Vector3 GetPoint(int index)
		{
			if (Transforms.Length > Points.Length)
			{
				return Transforms[index].position;
			}

			return WorldSpace == true ? Points[index] : transform.TransformPoint(Points[index]);
		}

		public override bool PointValid(int index)
		{
			if (Transforms.Length > Points.Length)
			{
				return Transforms[index] != null;
			}

			return true;
		}
	}
}
