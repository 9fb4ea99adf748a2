/*
 * Scene singleton for drawing sprites directly from code. Each draw takes the next pooled child
 * SpriteRenderer, creating one when the pool runs out, and sets its sprite, colour, material and
 * transform. The first draw of a new frame, or Update, deactivates the whole pool and restarts the
 * count, so a sprite shows only until the next frame unless drawn again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering
{
	public class SpriteHelper : Singleton<SpriteHelper>
	{
		public Material       DefaultSpriteMaterial;
		public bool           ShowDebug;
		public string         LayerName = string.Empty;
		private int           currentIndex = -1;
		private int           currentFrame = -1;

		private List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

		private ShaderProperty colorProperty = new ShaderProperty("_Color");

		private void Update()
		{
			if (currentFrame != Time.frameCount)
			{
				ResetRenderers();
			}
		}

		private void OnDestroy()
		{
			foreach (var spriteRenderer in spriteRenderers)
			{
				Object.DestroyImmediate(spriteRenderer.gameObject);
			}

			spriteRenderers.Clear();
		}

		private void ResetRenderers()
		{
			// Setting currentIndex to -1 makes the next GetRenderer return pool entry 0.
			currentFrame = Time.frameCount;
			currentIndex = -1;

			foreach (var spriteRenderer in spriteRenderers)
			{
				if (spriteRenderer.gameObject.activeSelf == true)
				{
					spriteRenderer.gameObject.SetActive(false);
				}
			}
		}

		private SpriteRenderer GetRenderer()
		{
			if (currentFrame != Time.frameCount)
			{
				ResetRenderers();
			}

			currentIndex += 1;

			if (currentIndex >= spriteRenderers.Count)
			{
				var spriteObject = new GameObject("Sprite");

				if (string.IsNullOrEmpty(LayerName) == false)
				{
					spriteObject.layer = LayerMask.NameToLayer(LayerName);
				}
				
				spriteObject.transform.SetParent(transform);

				// Pooled objects are never saved with the scene; ShowDebug only leaves them
				// visible in the hierarchy.
				spriteObject.hideFlags = ShowDebug == true ? HideFlags.DontSave : HideFlags.HideAndDontSave;

				var spriteRenderer = spriteObject.AddComponent<SpriteRenderer>();

				spriteRenderers.Add(spriteRenderer);
			}

			return spriteRenderers[currentIndex];
		}

		public static void DrawSprite(Sprite sprite, Vector3 position)
		{
			Instance._DrawSprite(sprite, position, Quaternion.identity, Vector3.one, Color.white, null);
		}

		public static void DrawSprite(Sprite sprite, Vector3 position, Color color)
		{
			Instance._DrawSprite(sprite, position, Quaternion.identity, Vector3.one, color, null);
		}

		public static void DrawSprite(Sprite sprite, Vector3 position, Quaternion rotation, Vector3 localScale, Color color, Material material = null)
		{
			Instance._DrawSprite(sprite, position, rotation, localScale, color, material);
		}

		public static void DrawSpritePixelPerfect(Sprite sprite, Vector3 position, Quaternion rotation, Camera camera, int scale, Color color, Material material = null)
		{
			// Each of x and y is the camera's PixelPhysicalSizeX or PixelPhysicalSizeY value times
			// scale, and z equals scale; a value of 0.1 with scale 2 gives 0.2.
			var cameraPixel = new Vector3(camera.PixelPhysicalSizeX(), camera.PixelPhysicalSizeY(), 1.0f) * scale;

			Instance._DrawSprite(sprite, position, rotation, cameraPixel, color, material);
		}

		private void _DrawSprite(Sprite sprite, Vector3 position, Quaternion rotation, Vector3 localScale, Color color, Material material)
		{
			var renderer = GetRenderer();

			renderer.sprite = sprite;

			// An explicit material wins over DefaultSpriteMaterial; with neither, the renderer
			// keeps the material it already had.
			if (DefaultSpriteMaterial != null || material != null)
			{
				renderer.sharedMaterial = material ? material : DefaultSpriteMaterial;
			}

			// Using the draw index as the sorting order puts each later draw in a frame on top of
			// the earlier ones.
			renderer.sortingOrder = currentIndex;
			renderer.color        = color;

			var prop = new MaterialPropertyBlock();

			// The colour also goes to _Color through a new property block on each call, besides
			// the renderer's own colour.
			prop.SetColor(colorProperty.ID, color);

			renderer.SetPropertyBlock(prop);

			renderer.transform.position   = position;
			renderer.transform.rotation   = rotation;
			renderer.transform.localScale = localScale;
			renderer.gameObject.SetActive(true);
		}
	}
}
