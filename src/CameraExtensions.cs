using UnityEngine;

namespace GardeVik.Rendering
{
	public static class CameraExtensions
	{
		/// <summary>
		/// World height of one of the camera's pixels: the orthographic view height over the pixel
		/// height.
		/// </summary>
		public static float PixelPhysicalSizeY(this Camera camera)
		{
			return camera.orthographicSize * 2.0f / camera.pixelHeight;
		}

		public static float PixelPhysicalSizeX(this Camera camera)
		{
			return camera.orthographicSize * 2.0f * camera.aspect / camera.pixelWidth;
		}
	}
}
