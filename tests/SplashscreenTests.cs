/*
 * Tests splash-screen components in a new playing scene: CircleColorize's blits and material
 * values around its stinger audio source and delay, and the frame on which ExecuteAfterFrames
 * raises its event.
 */
using System.Collections.Generic;
using GardeVik.Splashscreens;
using UnityEngine;
using Xunit;

namespace GardeVik.Tests
{
	public class SplashscreenTests : Scene
	{
		/// <summary>
		/// Make gives no parent, so the object stays inactive while shader and stinger are set, and
		/// SetActive(true) enables the components already configured.
		/// </summary>
		static CircleColorize MakeSplash(Shader shader, out AudioSource sting)
		{
			var gameObject = Make("Splash");
			gameObject.AddComponent<Camera>();
			sting = gameObject.AddComponent<AudioSource>();
			var colorize = gameObject.AddComponent<CircleColorize>();
			colorize.Shader         = shader;
			colorize.WaitForStinger = sting;
			gameObject.SetActive(true);
			return colorize;
		}

		[Fact]
		public void CircleColorizeRevealsAlongItsCurveAfterTheStingAndDelay()
		{
			MakeSplash(new Shader("Circle"), out var sting);
			PlayerLoop.RunFrame(0.25f);
			sting.Play();
			PlayerLoop.RunFrame(0.25f);
			// Assert.Single also checks that exactly one blit was recorded by then.
			var material = Assert.Single(Graphics.blits).material;
			Assert.Equal(0.0f, material.properties.Get<float>("RevealAmount"));
			Assert.Equal(Color.black, material.properties.Get<Color>("_ForegroundColor"));
			Assert.Equal(Color.red, material.properties.Get<Color>("_BackgroundColor"));

			// At 1.375 s, 0.125 s past the sting (at 0.25 s) and the 1 s delay: a quarter of the 0.5 s
			// reveal, eased in.
			PlayerLoop.RunFrame(0.875f);
			var blit = Assert.Single(Graphics.blits);
			Assert.Equal(0.15625f, blit.material.properties.Get<float>("RevealAmount"), 5);
			// The blit has a null destination and uses pass 0.
			Assert.Equal((null, 0), (blit.dest, blit.pass));
		}

		[Fact]
		public void CircleColorizeWithoutAShaderTurnsOffAndPassesTheImageThrough()
		{
			var colorize = MakeSplash(null, out _);
			PlayerLoop.RunFrame(Frame);
			// With no shader the component disables itself, and no blit is recorded.
			Assert.False(colorize.enabled);
			Assert.Empty(Graphics.blits);
		}

		[Fact]
		public void ExecuteAfterFramesFiresOnceWaitFramesAfterStart()
		{
			var gameObject = Make("After");
			var after = gameObject.AddComponent<ExecuteAfterFrames>();
			after.WaitFrames = 3;
			var fired = new List<int>();
			after.OnAfterFrames.AddListener(() => fired.Add(Time.frameCount));
			gameObject.SetActive(true);

			// The first RunFrame after activation is the frame Start runs on, so a 3-frame wait
			// should fire once, at this frame plus 3, within the six frames run.
			var startFrame = Time.frameCount + 1;
			for (var i = 0; i < 6; i++) PlayerLoop.RunFrame(Frame);

			Assert.Equal(new[] { startFrame + 3 }, fired);
		}
	}
}
