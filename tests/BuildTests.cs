using UnityEngine;
using Xunit;

namespace GardeVik.Tests
{
	public class BuildTests : Scene
	{
		[Fact]
		public void CameraStandsAtTheShotsFocalPointAfterOneFrame()
		{
			var pixelCamera = MakePixelCamera();
			var shot = MakeShot(new Vector3(0, 0, -10), new Vector3(2, 1, 3));

			pixelCamera.SetCameraShot(shot);
			PlayerLoop.RunFrame(Frame);

			// The focal point is 3 units in front of the shot; the camera stays on the shot's plane.
			Near(new Vector3(2, 1, -10), pixelCamera.transform.position);
			Assert.Equal(426, pixelCamera.PixCam.targetTexture.width);
			Assert.Equal(240, pixelCamera.PixCam.targetTexture.height);
		}
	}
}
