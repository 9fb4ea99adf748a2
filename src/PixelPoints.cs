/*
 * Builds the mesh from the Points list as given, in local space, with the index list closed back
 * to the first point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelPoints : PixelMeshRendererBase
	{
		public List<Vector3> Points;

		public override void OnRebuildMesh()
		{
			pixelMesh.SetNodesSimple(Points, IsDynamic, MeshTopology, true);
		}
	}
}
