using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelVine : PixelMeshRendererBase
	{
		public Transform PointA;
		public Transform PointB;

		[Range(0.01f, 10.0f)]
		public float DroopHeight = 1.0f;

		[Range(2, 100)]
		public int VertexCount = 10;

		private Vector3 GetPoint(int index)
		{
			var a = PointA != null ? PointA.position : transform.position;
			// With no end point the vine runs one unit to the right of the start.
			var b = PointB != null ? PointB.position : a + Vector3.right;
			// t runs from 0 at the first vertex to 1 at the last; e.g. 10 vertices gives steps of
			// 1/9.
			var t = index / (VertexCount - 1.0f);
			// The sag is largest at the middle (t = 0.5) and zero at both ends.
			var h = Mathf.Sin(t * Mathf.PI) * -DroopHeight;

			return Vector3.Lerp(a, b, t) + new Vector3(0.0f, h, 0.0f);
		}

		public override void OnRebuildMesh()
		{
			var points = new List<Vector3>();

			for (var i = 0; i < VertexCount; i++)
			{
				points.Add(transform.InverseTransformPoint(GetPoint(i)));
			}

			// The points are taken in world space and stored relative to this object, because the
			// mesh is drawn with this object's transform.
			pixelMesh.SetNodesSimple(points, IsDynamic, MeshTopology, false);
		}
	}
}
