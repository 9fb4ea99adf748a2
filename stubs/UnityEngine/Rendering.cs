// Stand-in for the Unity engine: cameras, textures, materials, shaders, meshes and renderers. Nothing
// is rasterized: a camera's render sends OnWillRenderObject and marks its target created, and
// Graphics records each DrawMesh and Blit of the frame for the host to read.
using System.Collections.Generic;
using System.Linq;
using Num = System.Numerics;

namespace UnityEngine
{
	public enum RenderingPath { Forward, DeferredShading }
	public enum RenderTextureFormat { Default, DefaultHDR }
	public enum RenderTextureReadWrite { Default }
	public enum FilterMode { Point, Bilinear }
	public enum MeshTopology { Quads, Lines, LineStrip, Points }

	public class Camera : Behaviour
	{
		public static Camera current { get; private set; }
		public bool orthographic;
		public float orthographicSize = 5.0f;
		public float fieldOfView = 60.0f;
		public int cullingMask = -1;
		public bool hdr;
		public RenderingPath renderingPath;
		public RenderTexture targetTexture;
		Matrix4x4? customProjection;

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => (float)pixelWidth / pixelHeight;

		// Unity reports deferred shading only for perspective cameras.
		public RenderingPath actualRenderingPath => !orthographic && renderingPath == RenderingPath.DeferredShading ? RenderingPath.DeferredShading : RenderingPath.Forward;

		public Matrix4x4 projectionMatrix
		{
			// The near and far planes are fixed at 0.3 and 1000 in this stub. Unity builds the
			// matrix from the camera's nearClipPlane and farClipPlane, whose defaults are those
			// same values.
			get => customProjection ?? new Matrix4x4(orthographic
				? Num.Matrix4x4.CreateOrthographic(orthographicSize * 2 * aspect, orthographicSize * 2, 0.3f, 1000)
				: Num.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView * Mathf.Deg2Rad, aspect, 0.3f, 1000));
			set => customProjection = value;
		}

		public void ResetProjectionMatrix() => customProjection = null;

		// Copies the settings and the pose, not enabled.
		public void CopyFrom(Camera other)
		{
			orthographic       = other.orthographic;
			orthographicSize   = other.orthographicSize;
			fieldOfView        = other.fieldOfView;
			cullingMask        = other.cullingMask;
			hdr                = other.hdr;
			renderingPath      = other.renderingPath;
			targetTexture      = other.targetTexture;
			customProjection   = other.customProjection;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		public void Render() => Render(targetTexture);

		void Render(RenderTexture target)
		{
			var previous = current;
			current = this;
			foreach (var renderer in PlayerLoop.Live<Renderer>())
			{
				if (!renderer.isActiveAndEnabled || (cullingMask & (1 << renderer.gameObject.layer)) == 0) continue;
				foreach (var script in renderer.GetComponents<MonoBehaviour>()) if (script.isActiveAndEnabled) Messages.Send(script, "OnWillRenderObject");
			}
			if (target != null) target.created = true;
			current = previous;
		}

		// The frame loop's part for an enabled camera: OnPreCull, the render, then OnRenderImage
		// from a temporary texture to the camera's target (null: the screen).
		internal void RenderFrame()
		{
			foreach (var script in GetComponents<MonoBehaviour>()) if (script.isActiveAndEnabled) Messages.Send(script, "OnPreCull");
			var effects = GetComponents<MonoBehaviour>().Where(s => s.isActiveAndEnabled && Messages.Find(s, "OnRenderImage") != null).ToList();
			if (effects.Count == 0)
			{
				Render();
				return;
			}
			var source = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24);
			Render(source);
			// Each effect here gets the same source and the camera's target. Unity chains several
			// OnRenderImage effects instead, passing one effect's destination on as the next one's
			// source.
			foreach (var effect in effects) Messages.Send(effect, "OnRenderImage", source, targetTexture);
			RenderTexture.ReleaseTemporary(source);
		}
	}

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
	}

	public class RenderTexture : Texture
	{
		internal bool created;
		public int antiAliasing;

		public bool IsCreated() => created;

		/// <summary>
		/// This stub ignores depthBuffer, format and readWrite and makes a new texture on every
		/// call. Unity's GetTemporary can hand back a released texture from its pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
			RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
		{
			return new RenderTexture { width = width, height = height, antiAliasing = antiAliasing };
		}

		public static void ReleaseTemporary(RenderTexture temp) => temp.created = false;
	}

	/// <summary>
	/// The values set on a material, a property block or the shader globals, by property id.
	/// </summary>
	public class Properties : Dictionary<int, object>
	{
		public Properties() { }
		public Properties(Properties other) : base(other) { }
		public T Get<T>(string name) => (T)this[Shader.PropertyToID(name)];
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static readonly Properties globals = new Properties();

		// Unity loads shaders from assets; the host makes them here.
		public Shader(string name) { this.name = name; }

		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
			return id;
		}

		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
	}

	public class Material : Object
	{
		public readonly Properties properties = new Properties();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; }

		public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => properties[nameID] = value;
		public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
		public void SetMatrix(int nameID, Matrix4x4 value) => properties[nameID] = value;
	}

	public class MaterialPropertyBlock
	{
		public readonly Properties properties = new Properties();

		public void SetFloat(int nameID, float value) => properties[nameID] = value;
		public void SetColor(int nameID, Color value) => properties[nameID] = value;
		public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
	}

	public static class Graphics
	{
		public struct MeshDraw { public Mesh mesh; public Matrix4x4 matrix; public Material material; public int layer; public Properties properties; }
		public struct BlitCall { public Texture source; public RenderTexture dest; public Material material; public int pass; }

		public static readonly List<MeshDraw> meshDraws = new List<MeshDraw>();
		public static readonly List<BlitCall> blits = new List<BlitCall>();

		// The block's values are taken at the time of the call.
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null)
		{
			// The camera and submeshIndex arguments are ignored here. Unity draws the mesh only in
			// the given camera when one is passed.
			meshDraws.Add(new MeshDraw { mesh = mesh, matrix = matrix, material = material, layer = layer, properties = new Properties(properties?.properties ?? new Properties()) });
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1)
		{
			blits.Add(new BlitCall { source = source, dest = dest, material = mat, pass = pass });
			if (dest != null) dest.created = true;
		}
	}

	public class Mesh : Object
	{
		readonly Dictionary<int, (int[] indices, MeshTopology topology)> submeshes = new Dictionary<int, (int[], MeshTopology)>();
		public Vector3[] vertices = new Vector3[0];
		public Color[] colors = new Color[0];
		public Bounds bounds;

		public int vertexCount => vertices.Length;

		public void MarkDynamic() { }
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => submeshes[submesh] = ((int[])indices.Clone(), topology);
		public int[] GetIndices(int submesh) => submeshes[submesh].indices;
		public MeshTopology GetTopology(int submesh) => submeshes[submesh].topology;

		public void Clear()
		{
			vertices = new Vector3[0];
			colors   = new Color[0];
			submeshes.Clear();
		}

		public void RecalculateBounds()
		{
			bounds = vertices.Length > 0 ? new Bounds(vertices[0], Vector3.zero) : new Bounds();
			foreach (var vertex in vertices) bounds.Encapsulate(vertex);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Renderer : Behaviour
	{
		public Material sharedMaterial;
		public int sortingOrder;
		public Properties properties;

		public void SetPropertyBlock(MaterialPropertyBlock block) => properties = new Properties(block.properties);
	}

	public class MeshRenderer : Renderer { }

	public class Sprite : Object
	{
		// Unity imports sprites from assets; the host makes them here.
		public Sprite(string name) { this.name = name; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
}
