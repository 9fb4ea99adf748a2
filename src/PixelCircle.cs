/*
 * Builds a static mesh of VertexCount points on an ellipse in the local XZ plane, Radius wide in x
 * and Radius * RatioZ in z, starting at +z. With closeLoop the indices return to point 0, so 4
 * points give 0,1,2,3,0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelCircle : PixelMeshRendererBase
	{
		[Range( 0.01f, 100f)]
		public float Radius = 1.0f;

		[Range( 0.1f, 10.0f)]
		public float RatioZ = 1.0f;

		[Range( 3, 100)]
		public int VertexCount = 10;

		private Vector3 GetPoint(int index)
		{
			var t = (float)index / VertexCount * Mathf.PI * 2.0f;
			var p = new Vector3(Mathf.Sin(t), 0.0f, Mathf.Cos(t));

			p.x *= Radius;
			p.z *= Radius * RatioZ;

			return p;
		}

		public override void OnRebuildMesh()
		{
			var points = new List<Vector3>();

			for (var i = 0; i < VertexCount; i++)
			{
				points.Add(GetPoint(i));
			}

			pixelMesh.SetNodesSimple(points, IsDynamic, MeshTopology, true);
		}
	}
}
