using GardeVik.Rendering;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardeVik.Tests
{
	/// <summary>
	/// Each test starts in a new, playing scene on a 1920 x 1080 screen, as the host would load it.
	/// </summary>
	public abstract class Scene
	{
		protected const float Frame = 1.0f / 60.0f;

		protected Scene()
		{
			PlayerLoop.NewScene();
			Screen.SetResolution(1920, 1080, true);
			Application.isPlaying = true;
		}

		// Components are added under an inactive root, set up, then enabled, as a scene loads them.
		protected static GameObject Make(string name, Transform parent = null)
		{
			var gameObject = new GameObject(name);
			gameObject.SetActive(parent != null);
			gameObject.transform.SetParent(parent, false);
			return gameObject;
		}

		protected static PixelCamera MakePixelCamera(int resolution = 240)
		{
			var gameObject = Make("Main Camera");
			gameObject.AddComponent<Camera>().orthographic = true;
			var pixelCamera = gameObject.AddComponent<PixelCamera>();
			pixelCamera.Resolution   = resolution;
			pixelCamera.WobbleRadius = 0.0f;
			pixelCamera.BlitterMat   = new Material(new Shader("Blitter"));
			gameObject.SetActive(true);
			return pixelCamera;
		}

		protected static PixelCameraShot MakeShot(Vector3 position, Vector3 focalPoint)
		{
			var shot = Make("Shot").AddComponent<PixelCameraShot>();
			shot.transform.position = position;
			Make("Focus", shot.transform).AddComponent<CameraFocalPoint>().transform.localPosition = focalPoint;
			shot.gameObject.SetActive(true);
			return shot;
		}

		protected static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
		}
	}
}
