/*
 * Supplies points on a world-space ellipse around this object. The last point, at a full turn,
 * repeats the first and closes the loop, so 10 vertices give 11 points and 10 segments.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelLineRendererCircle : PixelLineRendererBase
	{
		[Range( 0.01f, 100f)]
		public float Radius = 1.0f;

		[Range( 0.1f, 10.0f)]
		public float RatioZ = 1.0f;

		[Range( 3, 100)]
		public int VertexCount = 10;

		public override int PointCount
		{
			get
			{
				return VertexCount + 1;
			}
		}

		public override Vector3 GetPoint(int index)
		{
			var t = (float)index / VertexCount * Mathf.PI * 2.0f;
			var p = new Vector3(Mathf.Sin(t), 0.0f, Mathf.Cos(t));

			p.x *= Radius;
			p.z *= Radius * RatioZ;

			return transform.TransformPoint(p);
		}
	}
}
