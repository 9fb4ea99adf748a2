/*
 * Holds an asset's list of mesh-and-material frames. GetFrame wraps the index by the frame count
 * and returns an empty frame when there are none.
 */
using System;
using UnityEngine;

namespace GardeVik.Rendering {
[CreateAssetMenu]
public class MeshAnimation : ScriptableObject {
	public Frame[] Frames;

	[Serializable] public struct Frame {
		public Mesh Mesh;
		public Material Material;
	}

	public int FrameCount {
		get {
			return Frames != null? Frames.Length : 0;
		}
	}

	public Frame GetFrame(int index) {
		if (Frames == null || Frames.Length <= 0) return default(Frame);
		return Frames[index % Frames.Length];
	}
}
}
