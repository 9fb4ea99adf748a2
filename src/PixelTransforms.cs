/*
 * Rebuilds, on every frame, a line mesh that joins the listed Transforms. Their world positions
 * are converted into this object's local space, and null entries are skipped, which breaks the
 * chain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelTransforms : PixelMeshRendererBase
	{
		public List<Transform> Transforms;

		private List<Vector3> points = new List<Vector3>();

		private int[] indices;

		private int indexedVertexCount;

		public override bool IsDynamic
		{
			get
			{
				return true;
			}
		}

		public override MeshTopology MeshTopology
		{
			get
			{
				return MeshTopology.Lines;
			}
		}

		private void BuildIndexBuffer()
		{
			// Built once and then cached; rebuilt when the number of non-null Transforms changes.
			if (indices != null && indexedVertexCount == points.Count) return;

			// This walks Transforms in the same reverse order as OnRebuildMesh, so the vertex
			// numbers match, and adds a segment only between consecutive non-null entries.
			// Example: [A, null, B, C] gives vertices C,B,A and only the indices 0,1.
			var list = new List<int>();
			var last = 0;

			var hasValid     = false;
			var lastHasValid = false;

			for (var i = Transforms.Count - 1; i >= 0; i--)
			{
				var tr = Transforms[i];

				lastHasValid = hasValid;
				hasValid     = tr != null;

				if (hasValid == true)
				{
					if (lastHasValid == true)
					{
						list.Add(last - 1);
						list.Add(last);
					}

					last += 1;
				}
			}

			indices = list.ToArray();
			indexedVertexCount = last;
		}

		public override void OnRebuildMesh()
		{
			points.Clear();

			var trans = transform;

			for (var i = Transforms.Count - 1; i >= 0; i--)
			{
				var tr = Transforms[i];

				if (tr != null)
				{
					var localPosition = trans.InverseTransformPoint(tr.position);

					points.Add(localPosition);
				}
			}

			BuildIndexBuffer();

			pixelMesh.SetVertices(points);
			pixelMesh.SetIndices(indices, MeshTopology);
		}
	}
}
