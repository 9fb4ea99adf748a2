/*
 * Overwrites the camera's Rotation with level time times Speed, wrapped to 0–360. At 45 per
 * second, 10 s gives 450, which wraps to 90.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelCameraShotSpinner : PixelCameraShotModifier
	{
		public float Speed = 45.0f;

		public override void UpdateCamera(PixelCamera pixelCamera, PixelCameraShot shot)
		{
			pixelCamera.Rotation = Mathf.Repeat(Time.timeSinceLevelLoad * Speed, 360.0f);
		}
	}
}
