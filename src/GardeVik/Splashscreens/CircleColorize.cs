/*
 * Full-screen image effect that blits the camera image through a material whose RevealAmount
 * follows RevealCurve over time. OnEnable builds the material from Shader and the two colours, and
 * OnDisable destroys it. LateUpdate fixes the start of the timeline to when WaitForStinger began
 * playing. OnRenderImage turns the time elapsed since that start into the reveal value on each
 * frame.
 */
using UnityEngine;

namespace GardeVik.Splashscreens
{
	public class CircleColorize : MonoBehaviour
	{
		[Range(0.0f, 10.0f)]
		public float InitialDelay = 1.0f;

		[Range(0.1f, 5.0f)]
		public float RevealDuration = 0.5f;

		public Color ForegroundColor = Color.black;
		public Color BackgroundColor = Color.red;

		public Shader          Shader;
		private Material       material;

		public AnimationCurve  RevealCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

		public AudioSource     WaitForStinger;
		private bool           stingerWaitComplete;
		private float          stingerStartedTime;
		
		private void OnEnable()
		{
			if (Shader == null)
			{
				enabled = false;
				return;
			}

			material = new Material(Shader);
			
			material.SetColor("_ForegroundColor", ForegroundColor);
			material.SetColor("_BackgroundColor", BackgroundColor);

			material.SetFloat("RevealAmount", 0.0f);
		}

		private void OnDisable()
		{
			if (material != null)
			{
				Destroy(material);
			}
		}

		private void LateUpdate()
		{
			if (stingerWaitComplete == true) return;

			if (WaitForStinger != null)
			{
				var audioTime = WaitForStinger.time;

				// Subtracting the clip's play position gives the level time at which playback
				// began, and OnRenderImage measures from there. With no AudioSource the start
				// stays at zero, which is level load.
				stingerStartedTime = Time.timeSinceLevelLoad - audioTime;

				// Audio playing?
				if (audioTime > 0.0f || Time.timeSinceLevelLoad > 2.0f)
				{
					// The start is locked once playback is seen, or after two seconds of level
					// time, so a clip that never plays still lets the reveal run.
					stingerWaitComplete = true;
				}
			}
		}
		
		private void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			if (material == null)
			{
				Graphics.Blit(src, dest);
				return;
			}

			// Example: with InitialDelay 1 and RevealDuration 0.5, 1.25 s after the start gives t
			// = 0.5, and the default ease-in-out curve returns 0.5. Before the delay t clamps to
			// 0, and after it t clamps to 1.
			var time   = (Time.timeSinceLevelLoad - stingerStartedTime) - InitialDelay;
			var t      = Mathf.Clamp01(time / RevealDuration);
			var factor = RevealCurve.Evaluate(t);

			material.SetFloat("RevealAmount", factor);

			Graphics.Blit(src, dest, material, 0);
		}
	}
}
