/*
 * Base for components that feed a PixelMesh to the MeshFilter, rebuilding in LateUpdate in play
 * and edit mode. Dynamic subclasses rebuild on every frame. Static ones rebuild only while the
 * mesh is missing or empty, so input changes made after a mesh with vertices exists do not show.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	[ExecuteInEditMode]
	public class PixelMeshRendererBase : MonoBehaviour
	{
		public PixelMesh pixelMesh = new PixelMesh();
		public bool      Lines = true;

		private MeshFilter attachedMeshFilter;

		private MeshFilter AttachedMeshFilter
		{
			get
			{
				if (attachedMeshFilter == null)
				{
					attachedMeshFilter = GetComponent<MeshFilter>();
				}

				return attachedMeshFilter;
			}
		}

		public virtual bool IsDynamic
		{
			get
			{
				return false;
			}
		}

		public virtual MeshTopology MeshTopology
		{
			get
			{
				return Lines == true ? MeshTopology.LineStrip : MeshTopology.Points;
			}
		}

		public virtual void OnRebuildMesh()
		{

		}

		private void LateUpdate()
		{
			if (pixelMesh.IsValid == false || IsDynamic == true)
			{
				pixelMesh.BeginNodes(IsDynamic);
				OnRebuildMesh();
				pixelMesh.EndNodes();

				if (pixelMesh.IsValid == true)
				{
					AttachedMeshFilter.sharedMesh = pixelMesh.SharedMesh;
				}
			}
		}
	}
}
