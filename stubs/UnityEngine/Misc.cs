// Stand-in for the Unity engine: particles, curves, audio, events, layers, colliders and the
// attributes that scripts carry.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None, DontSave, HideAndDontSave }
	public enum ParticleSystemSimulationSpace { Local, World }

	// The editor adds a ParticleSystemRenderer with every ParticleSystem.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public Color startColor;

			/// <summary>
			/// Returns startColor alone, while Unity also applies the system's colour modules, such
			/// as color over lifetime.
			/// </summary>
			public Color GetCurrentColor(ParticleSystem system) => startColor;
		}

		/// <summary>
		/// Particles are only stored and copied out; nothing in this stub moves them by their
		/// velocity, unlike Unity's simulation.
		/// </summary>
		Particle[] particles = new Particle[0];
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace;

		public void SetParticles(Particle[] values, int size) => particles = values.Take(Math.Min(size, maxParticles)).ToArray();

		public int GetParticles(Particle[] buffer)
		{
			var count = Math.Min(particles.Length, buffer.Length);
			Array.Copy(particles, buffer, count);
			return count;
		}
	}

	public class ParticleSystemRenderer : Renderer { }

	public class AnimationCurve
	{
		readonly float timeStart, valueStart, timeEnd, valueEnd;

		AnimationCurve(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			this.timeStart = timeStart; this.valueStart = valueStart; this.timeEnd = timeEnd; this.valueEnd = valueEnd;
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);

		// Two keys with flat tangents: a cubic Hermite segment, held at the end values outside it.
		public float Evaluate(float time)
		{
			var s = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
			return valueStart + (valueEnd - valueStart) * s * s * (3 - 2 * s);
		}
	}

	public class AudioSource : Behaviour
	{
		float playStartTime = -1.0f;

		/// <summary>
		/// Starts the clock even when no clip is assigned, while Unity plays nothing in that case.
		/// </summary>
		public void Play() => playStartTime = Time.timeSinceLevelLoad;

		// The playback position in seconds; 0 before Play.
		public float time => playStartTime < 0.0f ? 0.0f : Time.timeSinceLevelLoad - playStartTime;
	}

	public struct LayerMask
	{
		static readonly string[] builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		public static int NameToLayer(string layerName) => Array.IndexOf(builtinLayers, layerName);
	}

	public class Collider : Component { }

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public sealed class CreateAssetMenuAttribute : Attribute { }

	// The editor lists the method under menuItem in the component's context menu and calls it.
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		UnityAction calls;

		public void AddListener(UnityAction call) => calls += call;
		public void Invoke() => calls?.Invoke();
	}
}
