using System.Collections.Generic;
using GardeVik.Rendering;
using UnityEngine;
using Xunit;

namespace GardeVik.Tests
{
	public class RenderProbe : MonoBehaviour
	{
		public List<Camera> Cameras;

		private void OnWillRenderObject()
		{
			Cameras.Add(Camera.current);
		}
	}

	public class PixelCameraTests : Scene
	{
		const float Unit = 10.0f / 240.0f; // one low-resolution pixel: orthographic size 5 over 240 rows

		[Fact]
		public void RendersPixCamIntoTheFrameBufferAndBlitsItZoomed()
		{
			var pixCam = new GameObject("PixCam").AddComponent<Camera>();
			var probe  = new GameObject("Probe");
			probe.AddComponent<MeshRenderer>();
			var seen = probe.AddComponent<RenderProbe>();
			var pixelCamera = MakePixelCamera();
			pixelCamera.Zoom = 2;
			Assert.Same(pixCam, pixelCamera.PixCam);
			// PixCam exists before the pixel camera is made and is expected to be adopted and
			// disabled, so the frame loop does not render it on its own.
			Assert.False(pixCam.enabled);

			PlayerLoop.RunFrame(Frame);

			var frameBuffer = pixCam.targetTexture;
			// 240 rows at the 1920 by 1080 screen's aspect give 240 * 1920 / 1080 = 426.67, and
			// the width is expected as 426.
			Assert.Equal((426, 240, 1), (frameBuffer.width, frameBuffer.height, frameBuffer.antiAliasing));
			// Only PixCam drew the scene: the main camera's mask was 0 while it rendered.
			Assert.Equal(new[] { pixCam }, seen.Cameras);
			var blit = Assert.Single(Graphics.blits);
			Assert.Same(frameBuffer, blit.source);
			Assert.Same(pixelCamera.BlitterMat, blit.material);
			Assert.Equal(2.0f, pixelCamera.BlitterMat.properties.Get<float>("Zoom"));
			// The mask is expected back at -1 after the frame, even though it was 0 while the main
			// camera rendered.
			Assert.Equal(-1, pixelCamera.AttachedCamera.cullingMask);
		}

		[Fact]
		public void SnapsPixCamToWholePixelsAndShakesIt()
		{
			var pixelCamera = MakePixelCamera();
			pixelCamera.transform.position = new Vector3(0.05f, -0.03f, -10);

			PlayerLoop.RunFrame(Frame);

			// 0.05 / Unit = 1.2 rounds to 1, and -0.03 / Unit = -0.72 rounds to -1, so PixCam is
			// expected at (Unit, -Unit).
			Near(new Vector3(Unit, -Unit, 0), Vector3.Scale(pixelCamera.PixCam.transform.position, new Vector3(1, 1, 0)));
			var scroll = Shader.globals.Get<Vector4>("CameraScroll");
			// CameraScroll is expected to hold the snapped offset negated and divided by
			// PixDimensionX and PixDimensionY.
			Assert.Equal(-Unit / pixelCamera.PixDimensionX, scroll.x, 5);
			Assert.Equal(Unit / pixelCamera.PixDimensionY, scroll.y, 5);

			pixelCamera.Shake = 1;
			PlayerLoop.RunFrame(Frame);

			var shaken = pixelCamera.PixCam.transform.position;
			Assert.NotEqual(Unit, shaken.x, 3);
			// The shake moves PixCam away from the unshaken x, but both axes are expected to stay
			// on whole pixels.
			Assert.Equal(Mathf.Round(shaken.x / Unit), shaken.x / Unit, 3);
			Assert.Equal(Mathf.Round(shaken.y / Unit), shaken.y / Unit, 3);
		}

		[Fact]
		public void SmoothAndDiagonalPixelsPadTheFrameBuffer()
		{
			var pixelCamera = MakePixelCamera();
			pixelCamera.Smooth       = true;
			pixelCamera.AntiAliasing = PixelCamera.AntiAliasingMode.x4;
			PlayerLoop.RunFrame(Frame);

			var frameBuffer = pixelCamera.PixCam.targetTexture;
			// Smooth adds one pixel on each side: 426 + 2 and 240 + 2. The x4 mode sets the
			// texture's antiAliasing to 4.
			Assert.Equal((428, 242, 4), (frameBuffer.width, frameBuffer.height, frameBuffer.antiAliasing));
			Assert.Equal(2.0f / 426 + 1, pixelCamera.BlitterMat.properties.Get<float>("Zoom"), 5);

			pixelCamera.Smooth         = false;
			pixelCamera.DiagonalPixels = true;
			PlayerLoop.RunFrame(Frame);

			// The square covers the screen turned 45 degrees, and the blit turns it back.
			frameBuffer = pixelCamera.PixCam.targetTexture;
			// A square turned 45 degrees that covers a 426 by 240 rectangle needs a side of (426 +
			// 240) / sqrt(2), about 470.9, which is expected as 471.
			Assert.Equal((471, 471), (frameBuffer.width, frameBuffer.height));
			var rotation = pixelCamera.BlitterMat.properties.Get<Matrix4x4>("RotationMatrix");
			Near(new Vector3(0.7071f, -0.7071f, 0), rotation.MultiplyPoint3x4(Vector3.right));
		}

		[Fact]
		public void BlitsPlainlyWithoutBlitterMatAndRendersDeferredOrthographic()
		{
			var pixelCamera = MakePixelCamera();
			pixelCamera.BlitterMat = null;
			pixelCamera.AttachedCamera.renderingPath = RenderingPath.DeferredShading;

			PlayerLoop.RunFrame(Frame);

			var frameBuffer = pixelCamera.PixCam.targetTexture;
			Assert.True(frameBuffer.IsCreated());
			Assert.False(pixelCamera.PixCam.orthographic);
			var blit = Assert.Single(Graphics.blits);
			Assert.Same(frameBuffer, blit.source);
			Assert.Null(blit.material);
		}

		[Fact]
		public void EditModeWithoutVisualizationPassesTheImageThroughAndKeepsTheCullingMask()
		{
			Application.isPlaying = false;
			var pixelCamera = MakePixelCamera();
			pixelCamera.VisualizeInEditMode = false;

			PlayerLoop.RunFrame(Frame);

			// In edit mode with visualization off, the blit's source is expected to be something
			// other than the frame buffer, and the mask is left unchanged.
			Assert.NotSame(pixelCamera.PixCam.targetTexture, Assert.Single(Graphics.blits).source);
			Assert.Equal(-1, pixelCamera.AttachedCamera.cullingMask);
		}

		[Fact]
		public void SwitchingShotsMovesFocalPointsAndTheCamera()
		{
			var first  = MakeShot(new Vector3(0, 0, -10), new Vector3(1, 0, 0));
			var second = MakeShot(new Vector3(20, 0, -10), new Vector3(0, 2, 0));
			var pixelCamera = MakePixelCamera(first);
			Assert.Same(first, pixelCamera.CameraShot);
			Near(new Vector3(1, 0, -10), pixelCamera.transform.position);

			pixelCamera.SetCameraShot(second);
			PlayerLoop.RunFrame(Frame);

			Assert.False(Focus(first).enabled);
			Assert.True(Focus(second).enabled);
			// The expected pose is the second shot's plane at z -10 moved by its focal offset (0,
			// 2, 0) from (20, 0, -10).
			Near(new Vector3(20, 2, -10), pixelCamera.transform.position);
		}

		[Fact]
		public void HighestLayerWinsAndLockedOrOutOfRangeChangesAreIgnored()
		{
			var pixelCamera = MakePixelCamera();
			var low  = MakeShot(new Vector3(0, 0, -10), Vector3.zero);
			var high = MakeShot(new Vector3(5, 0, -10), Vector3.zero);

			// Layer 7 outranks layer 0, and layers 8 and -1 are expected to change nothing, so the
			// shots keep layers 0 to 7.
			pixelCamera.SetCameraShot(high, 7);
			pixelCamera.SetCameraShot(low, 0);
			pixelCamera.SetCameraShot(low, 8);
			pixelCamera.SetCameraShot(low, -1);
			Assert.Same(high, pixelCamera.CameraShot);
			// Low only waits on layer 0, so its focal point stays disabled while high is shown.
			Assert.False(Focus(low).enabled);

			pixelCamera.LockCameraShotsStart();
			pixelCamera.SetCameraShot(null, 7);
			Assert.Same(high, pixelCamera.CameraShot);
			pixelCamera.LockCameraShotsEnd();

			pixelCamera.SetCameraShot(null, 7);
			// Clearing layer 7 lets the shot still set on layer 0 take over.
			Assert.Same(low, pixelCamera.CameraShot);
		}

		[Fact]
		public void LateUpdateFollowsLooksOrHoldsAndClampsZoom()
		{
			var shot = MakeShot(new Vector3(0, 0, -10), new Vector3(2, 0, 0));
			shot.Zoom = 2;
			var pixelCamera = MakePixelCamera(shot);

			// FollowSpeed 1 over half a second eases half way to the moved focal point.
			Focus(shot).transform.localPosition = new Vector3(4, 0, 0);
			PlayerLoop.RunFrame(0.5f);
			Near(new Vector3(3, 0, -10), pixelCamera.transform.position);

			// LookSpeed 10 over 0.05 s scrolls half way from the shot's centre to the cursor.
			shot.AllowLook = true;
			pixelCamera.CursorPosition = new Vector2(1, 0);
			PlayerLoop.RunFrame(0.05f);
			Near(new Vector3(0.5f, 0, -10), pixelCamera.transform.position);

			shot.AllowLook  = false;
			shot.HidePlayer = true;
			pixelCamera.Zoom = 10;
			PlayerLoop.RunFrame(Frame);
			// With HidePlayer set and look off, the camera is expected at the shot's centre and
			// not at the focal point (4, 0, 0).
			Near(new Vector3(0, 0, -10), pixelCamera.transform.position);
			// Zoom is expected to be kept between 2 and 6 here: 10 gives 6, and 0.5 gives 2.
			Assert.Equal(6, pixelCamera.Zoom);

			pixelCamera.Zoom = 0.5f;
			PlayerLoop.RunFrame(Frame);
			Assert.Equal(2, pixelCamera.Zoom);
		}

		static SpriteRenderer DrawnCursor()
		{
			return Assert.Single(SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>());
		}

		static PixelCamera MakeCursorCamera(Color color)
		{
			var shot = MakeShot(new Vector3(0, 0, -10), Vector3.zero);
			shot.DisplayCursor = true;
			var pixelCamera = MakePixelCamera(shot);
			pixelCamera.Cursor      = new Sprite("Cursor");
			pixelCamera.CursorColor = color;
			return pixelCamera;
		}

		[Fact]
		public void ControlCursorMovesTheCursorDrawnAtItsWorldPosition()
		{
			var pixelCamera = MakeCursorCamera(Color.red);
			pixelCamera.Zoom = 2;
			PlayerLoop.RunFrame(0.1f);

			pixelCamera.ControlCursor(new Vector2(0, 1));
			// The move is 0.1 s * CursorSpeed 3 / Zoom 2 = 0.15.
			Assert.Equal(0.1f * 3 / 2, pixelCamera.CursorPosition.y, 5);

			// The still x axis snaps to the diagonal of a pixel (the shot's size 3 over 240 rows), and
			// the point sits 1 in front of the shot.
			var diagonal = 6.0f / 240 * Mathf.Pow(2, 0.5f);
			var expected = new Vector3(0, Mathf.Round(0.15f / diagonal) * diagonal, -9);
			Near(expected, pixelCamera.CursorPositionWorld);
			Near(Vector3.forward, pixelCamera.CursorRay.direction);

			PlayerLoop.RunFrame(0.1f);
			var cursor = DrawnCursor();
			Assert.Same(pixelCamera.Cursor, cursor.sprite);
			Near(expected, cursor.transform.position);
			Assert.Equal(Color.red, cursor.color);

			pixelCamera.ResetCursor();
			Assert.Equal(Vector2.zero, pixelCamera.CursorPosition);
		}

		[Fact]
		public void CursorSnapsToDirectionsAndStaysInTheShotsRange()
		{
			var shot = MakeShot(new Vector3(0, 0, -10), Vector3.zero);
			shot.RestrictMovement = true;
			shot.RestrictRange    = new Vector2(2, 1);
			var pixelCamera = MakePixelCamera(shot);
			pixelCamera.CursorQuantizeDirections = 8;
			PlayerLoop.RunFrame(0.1f);

			// 40 degrees snaps to 45; the move is 0.1 s * CursorSpeed 3.
			pixelCamera.ControlCursor(new Vector2(Mathf.Cos(40 * Mathf.Deg2Rad), Mathf.Sin(40 * Mathf.Deg2Rad)));
			Assert.Equal(pixelCamera.CursorPosition.x, pixelCamera.CursorPosition.y, 5);
			Assert.Equal(0.3f, pixelCamera.CursorPosition.magnitude, 5);

			pixelCamera.ControlCursor(new Vector2(100, 100));
			// RestrictRange (2, 1) holds the cursor within half of each axis, so the far move
			// stops at (1, 0.5).
			Assert.Equal(new Vector2(1, 0.5f), pixelCamera.CursorPosition);
		}

		[Fact]
		public void CursorFadesAfterItsTimeoutAndReturnsWhenMoved()
		{
			var pixelCamera = MakeCursorCamera(Color.white);
			pixelCamera.CursorTimeout = 1;
			pixelCamera.CursorTimeoutFadeDuration = 2;

			PlayerLoop.RunFrame(0.5f);
			Assert.Equal(1.0f, DrawnCursor().color.a);
			PlayerLoop.RunFrame(1.5f);
			// After 2 s in all, the cursor is 1 s past its 1 s timeout, which is half of the 2 s
			// fade, so alpha is 0.5.
			Assert.Equal(0.5f, DrawnCursor().color.a, 5);

			pixelCamera.ControlCursor(Vector2.right);
			PlayerLoop.RunFrame(0.5f);
			// Moving the cursor is expected to restart the timeout, so the cursor is fully opaque
			// again.
			Assert.Equal(1.0f, DrawnCursor().color.a);
		}

		[Fact]
		public void ApplyToCameraSizesThePixelArtAndTheSpinnerTurnsIt()
		{
			var pixelCamera = MakePixelCamera();
			var shot = Make("Shot").AddComponent<PixelCameraShot>();
			shot.gameObject.AddComponent<PixelCameraShotSpinner>();
			shot.transform.position = new Vector3(3, 4, -10);
			shot.transform.rotation = Quaternion.Euler(0, 30, 0);
			shot.MatchPixelArt        = true;
			shot.PixelArtResolution   = 64;
			shot.PixelArtPhysicalSize = 4;
			shot.PixelArtScale        = 2;
			shot.FieldOfView          = 50;
			shot.Zoom                 = 3;
			shot.gameObject.SetActive(true);

			ContextMenu(shot, "Apply to Camera");

			var camera = pixelCamera.AttachedCamera;
			Assert.Same(shot, pixelCamera.CameraShot);
			// One art pixel of 4 / 64 units spans 2 of the 240 screen rows.
			Assert.Equal(4.0f / 64 * 240 / 2, camera.orthographicSize, 4);
			Assert.Equal(50, camera.fieldOfView);
			Assert.Equal(3, pixelCamera.Zoom);
			Near(new Vector3(3, 4, -10), camera.transform.position);
			Near(shot.transform.forward, camera.transform.forward);

			PlayerLoop.RunFrame(2.0f);
			// The spinner is expected to have turned the camera 90 degrees after a 2 s frame.
			Assert.Equal(90, pixelCamera.Rotation, 3);
		}

		[Fact]
		public void CopyFromCameraTakesThePoseAndLeavesChildrenInPlace()
		{
			var pixelCamera = MakePixelCamera();
			var shot = MakeShot(new Vector3(0, 0, -10), new Vector3(1, 0, 0));
			pixelCamera.transform.position = new Vector3(1, 2, -5);
			pixelCamera.transform.rotation = Quaternion.Euler(0, 90, 0);
			pixelCamera.AttachedCamera.orthographic = false;
			pixelCamera.AttachedCamera.fieldOfView  = 70;
			pixelCamera.OrthographicSize = 4;
			pixelCamera.Zoom = 2;

			ContextMenu(shot, "Copy From Camera");

			Near(new Vector3(1, 2, -5), shot.transform.position);
			Near(Vector3.right, shot.transform.forward);
			Assert.Equal((false, 4.0f, 70.0f, 2.0f), (shot.Orthographic, shot.OrthographicSize, shot.FieldOfView, shot.Zoom));
			Assert.Same(shot.transform, Focus(shot).transform.parent);
			// The focal point stays a child of the shot and keeps its world place (1, 0, -10)
			// while the shot moves.
			Near(new Vector3(1, 0, -10), Focus(shot).transform.position);
		}

		[Fact]
		public void RestrictionClampsToTheRangeBoxOrTheNearestCollider()
		{
			var shot = MakeShot(new Vector3(0, 0, -10), Vector3.zero);
			shot.RestrictMovement = true;
			shot.RestrictRange    = new Vector2(4, 2);
			var pixelCamera = MakePixelCamera(shot);

			pixelCamera.transform.position = new Vector3(5, 5, -3);
			shot.UpdateCamera(pixelCamera);
			// Half of the range (4, 2) is (2, 1), so (5, 5) is clamped to (2, 1). Z is expected
			// back on the shot's plane at -10.
			Near(new Vector3(2, 1, -10), pixelCamera.transform.position);

			var box = new GameObject("Box").AddComponent<BoxCollider>();
			box.transform.position = new Vector3(10, 0, -10);
			box.size = new Vector3(2, 2, 2);
			var sphere = new GameObject("Sphere").AddComponent<SphereCollider>();
			sphere.transform.position = new Vector3(-10, 0, -10);
			sphere.radius = 1;
			shot.RestrictionColliders = new Collider[] { sphere, box };

			pixelCamera.transform.position = new Vector3(5, 0.5f, -10);
			shot.UpdateCamera(pixelCamera);
			// The box spans x from 9 to 11 and is the nearer collider, so (5, 0.5) goes to the
			// box's closest point (9, 0.5).
			Near(new Vector3(9, 0.5f, -10), pixelCamera.transform.position);

			pixelCamera.transform.position = new Vector3(-7, 0, -10);
			shot.UpdateCamera(pixelCamera);
			// The sphere of radius 1 around x = -10 is nearer than the box, so x = -7 stops on its
			// surface at -9.
			Near(new Vector3(-9, 0, -10), pixelCamera.transform.position);
		}
	}
}
