/*
 * Scene singleton that draws line segments for one frame by submitting a shared quad with
 * LineMaterial. It passes the endpoints, width and end colours to the shader through one reused
 * property block. A caller must call DrawLine again on every frame the line should show.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelLineHelper : Singleton<PixelLineHelper>
	{
		private Mesh                    quadMesh;
		private MaterialPropertyBlock   block;
		private ShaderProperty          FromProp      = new ShaderProperty("_From");
		private ShaderProperty          ToProp        = new ShaderProperty("_To");
		private ShaderProperty          WidthProp     = new ShaderProperty("_Width");
		private ShaderProperty          FromColorProp = new ShaderProperty("_FromColor");
		private ShaderProperty          ToColorProp   = new ShaderProperty("_ToColor");
		public  Material                LineMaterial;

		private Mesh QuadMesh
		{
			get
			{
				// The quad is rebuilt if its mesh object was destroyed. Its four corners form a
				// unit square around the origin, and the reversed index order sets its winding.
				if (quadMesh == null || quadMesh.WasDestroyed())
				{
					quadMesh          = new Mesh();
					quadMesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0.0f), new Vector3( 0.5f, -0.5f, 0.0f), new Vector3( 0.5f,  0.5f, 0.0f), new Vector3(-0.5f,  0.5f, 0.0f) };
					quadMesh.SetIndices(new int[] { 3, 2, 1, 0 }, MeshTopology.Quads, 0);
				}

				return quadMesh;
			}
		}

		private void OnDestroy()
		{
			if (quadMesh != null)
			{
				Object.DestroyImmediate(quadMesh);
			}
		}

		public void DrawLine(Vector3 from, Vector3 to, float width, Color color)
		{
			DrawLine(from, to, width, color, color);
		}

		public void DrawLine(Vector3 from, Vector3 to, float width, Color fromColor, Color toColor)
		{
			if (this.WasDestroyed() == true) return; // NOTE: This will prevent things from drawing during edit mode when the scene changes

			if (LineMaterial == null) return;

			var midpoint = (from + to) / 2.0f;
			var dir = to - from;
			// The matrix only moves the quad to the midpoint, with no rotation or scale, so
			// direction and length reach the material only through the _From and _To values.
			var mat = Matrix4x4.TRS(midpoint, Quaternion.identity, Vector3.one);

			// The bounds span the segment's extent on each axis around the midpoint; for example,
			// (0,0,0) to (2,-1,0) gives size (2,1,0).
			QuadMesh.bounds = new Bounds(Vector3.zero, new Vector3(Mathf.Abs(dir.x), Mathf.Abs(dir.y), Mathf.Abs(dir.z)));

			if (block == null) block = new MaterialPropertyBlock();

			block.SetVector(FromProp.ID, from);
			block.SetVector(ToProp.ID, to);
			block.SetFloat(WidthProp.ID, width);
			block.SetColor(FromColorProp.ID, fromColor);
			block.SetColor(ToColorProp.ID, toColor);

			Graphics.DrawMesh(QuadMesh, mat, LineMaterial, gameObject.layer, null, 0, block);
		}
	}
}
