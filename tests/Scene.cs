using System.Linq;
using System.Reflection;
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

		protected static PixelCamera MakePixelCamera(PixelCameraShot defaultShot = null)
		{
			var gameObject = Make("Main Camera");
			gameObject.AddComponent<Camera>().orthographic = true;
			var pixelCamera = gameObject.AddComponent<PixelCamera>();
			pixelCamera.DefaultShot  = defaultShot;
			pixelCamera.WobbleRadius = 0.0f;
			pixelCamera.BlitterMat   = new Material(new Shader("Blitter"));
			gameObject.SetActive(true);
			return pixelCamera;
		}

		protected static PixelCameraShot MakeShot(Vector3 position, Vector3 focalPoint)
		{
			var shot = Make("Shot").AddComponent<PixelCameraShot>();
			shot.transform.position = position;
			var focus = Make("Focus", shot.transform).AddComponent<CameraFocalPoint>();
			focus.transform.localPosition = focalPoint;
			// Focal points under a shot wait, disabled, until the camera takes that shot.
			focus.enabled = false;
			shot.gameObject.SetActive(true);
			return shot;
		}

		protected static CameraFocalPoint Focus(PixelCameraShot shot)
		{
			return shot.GetComponentsInChildren<CameraFocalPoint>()[0];
		}

		// Calls a command of the component's context menu, as the editor does.
		protected static void ContextMenu(object target, string item)
		{
			target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Single(m => m.GetCustomAttribute<UnityEngine.ContextMenu>()?.menuItem == item).Invoke(target, null);
		}

		protected static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
		}
	}
}
