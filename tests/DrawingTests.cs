using System.Collections.Generic;
using GardeVik.Rendering;
using UnityEngine;
using Xunit;

namespace GardeVik.Tests
{
	public class DrawingTests : Scene
	{
		static PixelLineHelper PlaceLineHelper()
		{
			// The helper gets a material here because the test at the top shows that a null
			// LineMaterial makes DrawLine record nothing.
			var helper = new GameObject("Lines").AddComponent<PixelLineHelper>();
			helper.LineMaterial = new Material(new Shader("Line"));
			return helper;
		}

		[Fact]
		public void DrawLineDrawsTheQuadAtTheMidpointWithTheEndsTakenAtEachCall()
		{
			var helper = PlaceLineHelper();
			// No frame has run yet, so the helper has to register itself as Instance when it is
			// added.
			Assert.Same(helper, PixelLineHelper.Instance);

			// The midpoint of (1, 0, 0) and (3, 2, 0) is (2, 1, 0), which is the translation
			// checked on the first draw's matrix.
			helper.DrawLine(new Vector3(1, 0, 0), new Vector3(3, 2, 0), 2, Color.red, Color.white);
			helper.DrawLine(Vector3.zero, Vector3.one, 1, Color.black);
			helper.LineMaterial = null;
			helper.DrawLine(Vector3.zero, Vector3.one, 1, Color.black);

			// With LineMaterial set to null, the third call records no draw, so only two draws are
			// counted.
			Assert.Equal(2, Graphics.meshDraws.Count);
			var draw = Graphics.meshDraws[0];
			Near(new Vector3(2, 1, 0), draw.matrix.MultiplyPoint3x4(Vector3.zero));
			Assert.Equal(MeshTopology.Quads, draw.mesh.GetTopology(0));
			// Graphics.DrawMesh copies the block's values at each call, so the second line's
			// values cannot overwrite these even if the helper reuses one block.
			Assert.Equal(new Vector4(1, 0, 0, 0), draw.properties.Get<Vector4>("_From"));
			Assert.Equal(new Vector4(3, 2, 0, 0), draw.properties.Get<Vector4>("_To"));
			Assert.Equal(2.0f, draw.properties.Get<float>("_Width"));
			Assert.Equal((Color.red, Color.white), (draw.properties.Get<Color>("_FromColor"), draw.properties.Get<Color>("_ToColor")));
			// The shared quad's bounds are those of the last line drawn.
			Near(Vector3.one, draw.mesh.bounds.size);
		}

		[Fact]
		public void LineRenderersDrawTheirSegmentsSkippingMissingTransforms()
		{
			PlaceLineHelper();
			var circle = new GameObject("Circle").AddComponent<PixelLineRendererCircle>();
			circle.VertexCount = 6;
			circle.Radius      = 2;
			var list = new GameObject("List").AddComponent<PixelLineRendererPointList>();
			list.transform.position = new Vector3(10, 0, 0);
			list.Points     = new[] { Vector3.zero, Vector3.up };
			list.WorldSpace = false;

			PlayerLoop.RunFrame(Frame);
			// Six circle vertices give six segments, and the two-point list gives one more, so the
			// frame records 7 draws.
			Assert.Equal(7, Graphics.meshDraws.Count);
			Assert.Equal(new Vector4(0, 0, 2, 0), Graphics.meshDraws[0].properties.Get<Vector4>("_From"));
			// WorldSpace is false, so the list's local point Vector3.up is moved by the object's
			// position (10, 0, 0) to (10, 1, 0).
			Assert.Equal(new Vector4(10, 1, 0, 0), Graphics.meshDraws[6].properties.Get<Vector4>("_To"));

			Object.Destroy(circle);
			var a = new GameObject("A").transform;
			var b = new GameObject("B").transform;
			b.position = Vector3.one;
			// Segments that touch the null entry are not drawn, so only a to b is expected. The
			// test also expects no draw for the list's Points once Transforms is set.
			list.Transforms = new[] { a, null, a, b };
			PlayerLoop.RunFrame(Frame);
			var draw = Assert.Single(Graphics.meshDraws);
			Assert.Equal(new Vector4(1, 1, 1, 0), draw.properties.Get<Vector4>("_To"));
		}

		static Mesh BuiltMesh(Component renderer)
		{
			return renderer.GetComponent<MeshFilter>().sharedMesh;
		}

		[Fact]
		public void MeshRenderersBuildLineStripsAndPointsOnce()
		{
			var circle = new GameObject("Circle").AddComponent<PixelCircle>();
			circle.VertexCount = 4;
			var points = new GameObject("Points").AddComponent<PixelPoints>();
			points.Points = new List<Vector3> { Vector3.zero, Vector3.up, Vector3.right };
			points.Lines  = false;
			var vine = new GameObject("Vine").AddComponent<PixelVine>();
			vine.PointA      = new GameObject("A").transform;
			vine.PointB      = new GameObject("B").transform;
			vine.PointB.position = new Vector3(2, 0, 0);
			vine.VertexCount = 3;
			vine.transform.position = new Vector3(5, 0, 0);

			PlayerLoop.RunFrame(Frame);
			circle.VertexCount = 8;
			// VertexCount is changed after the first frame, and the asserts still find 4 vertices,
			// so the mesh is not rebuilt on later frames.
			PlayerLoop.RunFrame(Frame);

			Assert.Equal(4, BuiltMesh(circle).vertexCount);
			// The strip repeats index 0 at its end, which closes the circle.
			Assert.Equal(new[] { 0, 1, 2, 3, 0 }, BuiltMesh(circle).GetIndices(0));
			Assert.Equal(MeshTopology.LineStrip, BuiltMesh(circle).GetTopology(0));
			Assert.Equal(new[] { 0, 1, 2, 0 }, BuiltMesh(points).GetIndices(0));
			Assert.Equal(MeshTopology.Points, BuiltMesh(points).GetTopology(0));
			Assert.Equal(new[] { 0, 1, 2 }, BuiltMesh(vine).GetIndices(0));
			// The mesh is drawn with the vine's transform, so its vertices are local to it.
			Near(new Vector3(-4, -1, 0), BuiltMesh(vine).vertices[1]);
		}

		[Fact]
		public void PixelTransformsLinksNeighboursEveryFrameAroundAMissingTransform()
		{
			var lines = new GameObject("Transforms").AddComponent<PixelTransforms>();
			// The object sits at z = 1, like every T, so each vertex is expected at (i, 0, 0) in
			// its local space.
			lines.transform.position = new Vector3(0, 0, 1);
			var t = new Transform[4];
			for (var i = 0; i < t.Length; i++)
			{
				t[i] = new GameObject("T" + i).transform;
				t[i].position = new Vector3(i, 0, 1);
			}
			// The null entry splits the list into two runs, t0 to t1 and t2 to t3, and no segment
			// crosses it.
			lines.Transforms = new List<Transform> { t[0], t[1], null, t[2], t[3] };

			PlayerLoop.RunFrame(Frame);
			t[0].position = new Vector3(0, 5, 1);
			// t0 moves between the two frames, and vertices[3] is expected at its new place, so
			// this mesh is rebuilt every frame.
			PlayerLoop.RunFrame(Frame);

			// Vertices run from the last transform back: t3, t2, then t1, t0 after the gap.
			var mesh = BuiltMesh(lines);
			Assert.Equal(new[] { 0, 1, 2, 3 }, mesh.GetIndices(0));
			Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
			Near(new Vector3(3, 0, 0), mesh.vertices[0]);
			Near(new Vector3(0, 5, 0), mesh.vertices[3]);

			// With t1 destroyed after the first rebuild, t0 stands alone: vertices t3, t2, t0.
			Object.Destroy(t[1].gameObject);
			PlayerLoop.RunFrame(Frame);
			Assert.Equal(3, mesh.vertexCount);
			Assert.Equal(new[] { 0, 1 }, mesh.GetIndices(0));
		}

		[Fact]
		public void ParticlesAreDrawnAsTrailsOrPointsInLocalSpace()
		{
			var gameObject = Make("Particles");
			var particles  = gameObject.AddComponent<PixelParticleRenderer>();
			var system     = gameObject.GetComponent<ParticleSystem>();
			var builtin    = gameObject.GetComponent<ParticleSystemRenderer>();
			particles.Material = new Material(new Shader("Particles"));
			system.maxParticles    = 4;
			system.simulationSpace = ParticleSystemSimulationSpace.World;
			gameObject.transform.position = new Vector3(10, 0, 0);
			gameObject.SetActive(true);
			Assert.False(builtin.enabled);

			var red  = new ParticleSystem.Particle { position = new Vector3(11, 0, 0), velocity = new Vector3(10, 0, 0), startColor = Color.red };
			var blue = new ParticleSystem.Particle { position = new Vector3(10, 2, 0), startColor = new Color(0, 0, 1) };
			system.SetParticles(new[] { red, blue }, 2);
			PlayerLoop.RunFrame(Frame);

			// Two lines, last particle first, then a transparent vertex because the system is not full.
			var draw = Assert.Single(Graphics.meshDraws);
			Assert.Equal(MeshTopology.Lines, draw.mesh.GetTopology(0));
			// maxParticles is 4, so 8 indices are expected. The two live particles use 0 to 3, and
			// every unused slot points at the transparent vertex 4.
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 4, 4, 4 }, draw.mesh.GetIndices(0));
			Near(new Vector3(0, 0, 0), draw.mesh.vertices[2]);
			// Red is at world (11, 0, 0), which is local (1, 0, 0) with the object at (10, 0, 0).
			// Its line is expected to start at the local origin and end at that point.
			Near(new Vector3(1, 0, 0), draw.mesh.vertices[3]);
			Assert.Equal(new[] { blue.startColor, blue.startColor, Color.red, Color.red, new Color(0, 0, 0, 0) }, draw.mesh.colors);
			Near(new Vector3(10, 0, 0), draw.matrix.MultiplyPoint3x4(Vector3.zero));

			particles.Trails    = false;
			system.maxParticles = 2;
			PlayerLoop.RunFrame(Frame);
			draw = Assert.Single(Graphics.meshDraws);
			Assert.Equal(MeshTopology.Points, draw.mesh.GetTopology(0));
			Assert.Equal(new[] { 0, 1 }, draw.mesh.GetIndices(0));
			// Blue is at world (10, 2, 0), which is local (0, 2, 0). It comes first because the
			// particles are listed last first.
			Near(new Vector3(0, 2, 0), draw.mesh.vertices[0]);

			particles.enabled = false;
			Assert.True(builtin.enabled);
		}

		[Fact]
		public void QuantizedRendererSnapsAnglesAndParentPositionForTheRenderingCamera()
		{
			var camera = new GameObject("Camera").AddComponent<Camera>();
			camera.orthographic = true;
			camera.transform.position = new Vector3(0, 0, -10);
			var parent = new GameObject("Parent").transform;
			parent.position = new Vector3(0.013f, 0.021f, 0);
			parent.rotation = Quaternion.Euler(10, 100, 50);
			var snapped = Make("Snapped", parent);
			snapped.AddComponent<MeshRenderer>();
			snapped.AddComponent<QuantizedRenderer>();

			PlayerLoop.RunFrame(Frame);

			// A screen pixel is 10 / 1080 units for orthographic size 5.
			var pixel = 10.0f / 1080;
			// Each expected angle lands on a multiple of 45 degrees: 10 gives 0, 100 gives 90 and
			// 50 gives 45.
			Near(new Vector3(0, 90, 45), snapped.transform.eulerAngles);
			// 0.013 divided by a pixel of 10 / 1080 is about 1.40, and 0.021 gives about 2.27.
			// These round to 1 and 2 pixels.
			Near(new Vector3(1 * pixel, 2 * pixel, 0), snapped.transform.position);
		}

		[Fact]
		public void SpriteHelperPoolsRenderersInDrawOrderAndHidesUnusedOnes()
		{
			var camera = new GameObject("Camera").AddComponent<Camera>();
			camera.orthographic = true;
			var sprite   = new Sprite("Dot");
			var material = new Material(new Shader("Sprite"));
			// This frame runs before any sprite is drawn, so the two draws below land in one frame
			// and get sortingOrder 0 and 1.
			PlayerLoop.RunFrame(Frame);

			SpriteHelper.DrawSprite(sprite, new Vector3(1, 2, 3), Color.red);
			SpriteHelper.DrawSpritePixelPerfect(sprite, Vector3.zero, Quaternion.identity, camera, 2, Color.white, material);
			var shown = SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>();
			Assert.Equal(2, shown.Length);
			Assert.Equal((0, 1), (shown[0].sortingOrder, shown[1].sortingOrder));
			Assert.Same(sprite, shown[0].sprite);
			Near(new Vector3(1, 2, 3), shown[0].transform.position);
			Assert.Equal(Color.red, shown[0].color);
			// Two screen pixels at orthographic size 5 over 1080 rows are 2 * 10 / 1080 = 20 /
			// 1080 units.
			Near(new Vector3(20.0f / 1080, 20.0f / 1080, 2), shown[1].transform.localScale);
			Assert.Same(material, shown[1].sharedMaterial);

			PlayerLoop.RunFrame(Frame);
			SpriteHelper.DrawSprite(sprite, new Vector3(5, 5, 5));
			// In the next frame only one sprite is drawn. The first pooled renderer is reused, and
			// the second is no longer returned.
			Assert.Same(shown[0], Assert.Single(SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>()));
			Near(new Vector3(5, 5, 5), shown[0].transform.position);
		}

		[Fact]
		public void MeshAnimationWrapsFrames()
		{
			var animation = ScriptableObject.CreateInstance<MeshAnimation>();
			Assert.Equal(0, animation.FrameCount);
			// With no frames, GetFrame returns a frame with a null Mesh and does not throw.
			Assert.Null(animation.GetFrame(3).Mesh);

			var first  = new MeshAnimation.Frame { Mesh = new Mesh() };
			var second = new MeshAnimation.Frame { Mesh = new Mesh() };
			animation.Frames = new[] { first, second };
			Assert.Equal(2, animation.FrameCount);
			// Index 3 wraps over 2 frames to 3 mod 2 = 1, which is the second frame.
			Assert.Same(second.Mesh, animation.GetFrame(3).Mesh);
		}
	}
}
