/*
 * Invokes OnAfterFrames once, in the first LateUpdate that comes at least WaitFrames frames after
 * Start. With Start on frame 100 and WaitFrames 5 it fires on frame 105, and with WaitFrames 0 it
 * fires on the first LateUpdate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GardeVik.Splashscreens
{
	public class ExecuteAfterFrames : MonoBehaviour
	{
		public         UnityEvent        OnAfterFrames;

		[Range(0, 60)]
		public int                       WaitFrames = 5;

		private int                      startFrame;
		private bool                     wasFired;

		private void Start()
		{
			startFrame = Time.frameCount;
		}

		private void LateUpdate()
		{
			if (wasFired == false && Time.frameCount - startFrame >= WaitFrames)
			{
				if (OnAfterFrames != null    ) OnAfterFrames.Invoke();

				wasFired = true;
			}
		}
	}
}
