/*
 * Base for components beside a PixelCameraShot, whose UpdateCamera hook the shot calls on each
 * update; this version does nothing.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public class PixelCameraShotModifier : MonoBehaviour
	{
		public virtual void UpdateCamera(PixelCamera pixelCamera, PixelCameraShot shot)
		{

		}
	}
}
