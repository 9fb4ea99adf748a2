// Stand-in for the Unity engine: its frame loop, time, screen and play state. The host (example/ or a
// test) sets the screen, sets Application.isPlaying when it starts to play, and runs the frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>
		/// One frame: Start before a script's first Update, then Update, LateUpdate, and each enabled
		/// camera's OnPreCull, render and OnRenderImage.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			Graphics.meshDraws.Clear();
			Graphics.blits.Clear();
			foreach (var script in Live<MonoBehaviour>())
			{
				if (!script.isActiveAndEnabled || script.started) continue;
				script.started = true;
				Messages.Send(script, "Start");
			}
			foreach (var script in Live<MonoBehaviour>()) if (script.isActiveAndEnabled) Messages.Send(script, "Update");
			foreach (var script in Live<MonoBehaviour>()) if (script.isActiveAndEnabled) Messages.Send(script, "LateUpdate");
			foreach (var camera in Live<Camera>()) if (camera.isActiveAndEnabled) camera.RenderFrame();
		}

		/// <summary>
		/// Unloads the scene: every object is destroyed and the level time starts again.
		/// </summary>
		public static void NewScene()
		{
			foreach (var root in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.DestroyImmediate(root);
			Time.timeSinceLevelLoad = 0;
			Graphics.meshDraws.Clear();
			Graphics.blits.Clear();
		}

		internal static List<T> Live<T>() => GameObject.all.SelectMany(g => g.components).OfType<T>().ToList();
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Application
	{
		public static bool isPlaying;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width  = width;
			Screen.height = height;
		}
	}
}
