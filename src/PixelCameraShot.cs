/*
 * Drives a PixelCamera to one shot. Apply copies the projection, size and rotation, and copies
 * position and zoom only when initializing. UpdateCamera applies the shot, lets sibling modifiers
 * adjust the camera, restricts its position, and keeps it on the plane through the shot across its
 * forward axis. The context-menu commands push this shot to the scene's camera or copy the
 * camera's settings back into the shot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	[ExecuteInEditMode]
	public class PixelCameraShot : MonoBehaviour
	{
		[Header("Base Settings")]
		public bool  Orthographic    = true;
		public float OrthographicSize = 3.0f;
		[Range( 1.0f, 179.0f)]
		public float FieldOfView          = 40.0f;
		[Range( 1.0f,  100.0f)]
		public float Zoom = 1.0f;
		[Range(0.0f, 360.0f)]
		public float Rotation;

		[Header("Pixel art")]
		public bool  MatchPixelArt;
		[Range( 1.0f,  8.0f)]
		public int   PixelArtScale = 1;
		public int   PixelArtResolution;
		public float PixelArtPhysicalSize;

		[Header("Restrictions")]
		public bool       RestrictMovement;
		public Collider[] RestrictionColliders;
		public Vector2    RestrictRange = Vector2.zero;

		[Header("Effects")]
		[Range(0.0f, 1.0f)]
		public float WobbleAmount = 1.0f;

		public bool AllowLook;
		public bool DisplayCursor;
		[Header("Misc")]
		public bool HidePlayer;

		[ContextMenu("Apply to Camera")]
		private void ApplyToCamera()
		{
			var pixelCamera = FindObjectOfType<PixelCamera>();

			if (pixelCamera != null)
			{
				pixelCamera.SetCameraShot(null);
				pixelCamera.SetCameraShot(this);
			}
		}

		[ContextMenu("Copy From Camera")]
		private void CopyFromCamera()
		{
			var pixelCamera = FindObjectOfType<PixelCamera>();

			if (pixelCamera != null)
			{
				// Children are collected first because reparenting while looping over transform
				// would change the collection being enumerated. Detaching them with their world
				// positions kept lets the shot move while they stay in place.
				var cachedChildren = new List<Transform>();

				foreach (var child in transform)
				{
					cachedChildren.Add(child as Transform);
				}

				foreach (var cachedChild in cachedChildren)
				{
					cachedChild.SetParent(null, true);
				}

				transform.position   = pixelCamera.transform.position;
				transform.rotation   = pixelCamera.transform.rotation;
				Orthographic         = pixelCamera.AttachedCamera.orthographic;
				OrthographicSize     = pixelCamera.AttachedCamera.orthographicSize;
				FieldOfView          = pixelCamera.AttachedCamera.fieldOfView;
				Zoom                 = pixelCamera.Zoom;

				foreach (var cachedChild in cachedChildren)
				{
					cachedChild.SetParent(transform, true);
				}
			}
		}

		private PixelCameraShotModifier[] modifiers;

		private PixelCameraShotModifier[] Modifiers
		{
			get
			{
				if (modifiers == null)
				{
					modifiers = GetComponents<PixelCameraShotModifier>();
				}

				return modifiers;
			}
		}

		public void Apply(PixelCamera pixelCamera, bool initialize = false)
		{
			pixelCamera.AttachedCamera.orthographic = Orthographic;

			if (MatchPixelArt == true && PixelArtResolution > 0)
			{
				// Example: PixelArtPhysicalSize 1 and PixelArtResolution 16 give 0.0625 per art
				// pixel. With OrthographicResolution 180 and PixelArtScale 2, the size is 0.0625 *
				// 180 / 2 = 5.625. A resolution of 0 falls back to OrthographicSize.
				var physPixel = PixelArtPhysicalSize / PixelArtResolution;

				pixelCamera.OrthographicSize = physPixel * pixelCamera.OrthographicResolution / PixelArtScale;
			}
			else
			{
				pixelCamera.OrthographicSize = OrthographicSize;
			}

			pixelCamera.FieldOfView = FieldOfView;
			pixelCamera.transform.rotation = transform.rotation;

			if (initialize == true)
			{
				pixelCamera.transform.position = transform.position;
				pixelCamera.Zoom               = Zoom;
			}

			pixelCamera.Rotation = Rotation;
		}

		public void UpdateCamera(PixelCamera pixelCamera)
		{
			Apply(pixelCamera);

			// Modifiers run after Apply and can override what it set, such as Rotation. They run
			// last-to-first in component order, so a write by an earlier-listed modifier wins.
			for (var i = Modifiers.Length - 1; i >= 0; i--)
			{
				Modifiers[i].UpdateCamera(pixelCamera, this);
			}

			var pos = pixelCamera.transform.position;

			// Clamp pixel pos to range?
			if (RestrictMovement == true)
			{
				// If no restrictions, do a fixed range restriction
				if (RestrictionColliders == null || RestrictionColliders.Length <= 0)
				{
					// The allowed box is RestrictRange in the shot's local x and y, centred on the
					// shot. For example, (10, 4) keeps x in [-5, 5] and y in [-2, 2], and local z
					// is left free.
					var localPos = transform.InverseTransformPoint(pixelCamera.transform.position);
					var halfRng  = RestrictRange / 2.0f;

					localPos.x = Mathf.Clamp(localPos.x, -halfRng.x, halfRng.x);
					localPos.y = Mathf.Clamp(localPos.y, -halfRng.y, halfRng.y);

					pos = transform.TransformPoint(localPos);
				}
				// If collider
				else
				{
					var pivot     = pixelCamera.transform.position;
					var bestPoint = pivot;
					// The camera takes the nearest point returned for any collider. A candidate
					// only counts if its squared distance is under 999999, about 1000 units;
					// otherwise the position is kept.
					var bestDist  = 999999.0f;

					for (var i = RestrictionColliders.Length - 1; i >= 0; i--)
					{
						var collider  = RestrictionColliders[i];
						var newPoint  = SuperCollider.ClosestPointInCollider(collider, pivot);
						var newDist   = (newPoint - pivot).sqrMagnitude;

						if (newDist < bestDist)
						{
							bestPoint = newPoint;
							bestDist  = newDist;
						}
					}

					pos = bestPoint;
				}
			}

			// This step runs even without restriction: the offset from the shot is projected onto
			// the plane perpendicular to the shot's forward axis, which removes depth along it.
			var mid = transform.position;

			pos = Vector3.ProjectOnPlane(pos - mid, transform.forward) + mid;

			// Update position
			pixelCamera.transform.position = pos;
		}
	}
}
