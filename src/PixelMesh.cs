/*
 * Wraps one Unity Mesh for point and line drawing. A rebuild calls BeginNodes, which creates the
 * mesh once and clears it, then the vertex and index setters, then EndNodes to recompute bounds.
 * IsValid reports whether a mesh with vertices exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelMesh
	{
		public bool IsValid
		{
			get
			{
				return SharedMesh != null && SharedMesh.vertexCount > 0;
			}
		}

		public Mesh SharedMesh { get; private set; }

		public virtual void OnBuildNodes()
		{
		}

		public virtual void BeginNodes(bool isDynamic)
		{
			if (SharedMesh == null)
			{
				SharedMesh = new Mesh();
			}

			if (isDynamic == true)
			{
				SharedMesh.MarkDynamic();
			}

			SharedMesh.Clear();
		}

		public void SetVertices(List<Vector3> vertices)
		{
			SharedMesh.SetVertices(vertices);
		}

		private int[] indices;

		public void SetIndices(int[] indices, MeshTopology meshTopology)
		{
			// With no vertices the index call is skipped, and the mesh is left without indices.
			if (SharedMesh.vertexCount > 0)
			{
				SharedMesh.SetIndices(indices, meshTopology, 0);
			}
		}

		public void SetColors(List<Color> colors)
		{
			SharedMesh.SetColors(colors);
		}

		public void SetPointsSimple(List<Vector3> vertices, bool isDynamic)
		{
			SetNodesSimple(vertices, isDynamic, MeshTopology.Points, false);
		}

		public void SetLinesSimple(List<Vector3> vertices, bool isDynamic)
		{
			SetNodesSimple(vertices, isDynamic, MeshTopology.Lines, false);
		}

		public void SetLineStripSimple(List<Vector3> vertices, bool isDynamic, bool closeLoop = false)
		{
			SetNodesSimple(vertices, isDynamic, MeshTopology.LineStrip, closeLoop);
		}

		public void SetNodesSimple(List<Vector3> vertices, bool isDynamic, MeshTopology meshTopology, bool closeLoop = false)
		{
			SharedMesh.SetVertices(vertices);

			var vertCount = vertices.Count;
			var indexCount = closeLoop == true ? vertCount + 1 : vertCount;

			// The sequential index array is kept only for dynamic meshes and is reused while the
			// count matches. With closeLoop it gets one extra entry back to vertex 0, so 3
			// vertices give 0,1,2,0.
			if (indices == null || indices.Length != indexCount)
			{
				indices = new int[indexCount];

				for (var i = 0; i < indexCount; i++)
				{
					indices[i] = i;
				}

				if (closeLoop == true)
				{
					indices[indexCount - 1] = 0;
				}
			}

			SharedMesh.SetIndices(indices, meshTopology, 0);

			if (isDynamic == false)
			{
				indices = null;
			}
		}

		public virtual void EndNodes()
		{
			SharedMesh.RecalculateBounds();
		}
	}
}
