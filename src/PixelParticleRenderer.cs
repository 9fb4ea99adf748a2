/*
 * Draws a particle system's live particles as points, or as short lines trailing back along their
 * velocity, in place of the system's own renderer, which is off while this component is enabled.
 * Each LateUpdate fills vertex, color and index lists, hands them to a PixelMesh and draws its
 * shared mesh with this object's transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GardeVik.Rendering {
[ExecuteInEditMode, RequireComponent(typeof(ParticleSystem))]
public class PixelParticleRenderer : MonoBehaviour {
	public Material Material;
	public bool Trails = true;
	[Range(0.0f, 1.0f)] public float VelocityTrailRatio = 0.1f;

	ParticleSystem attachedParticleSystem;
	ParticleSystem.Particle[] particleBuffer;
	int[] indices;

	List<Vector3> vertices = new List<Vector3>();
	List<Color>  colors    = new List<Color>();
	PixelMesh pixelMesh    = new PixelMesh();

	void OnEnable() {
		attachedParticleSystem = GetComponent<ParticleSystem>();

		var attachedRenderer = GetComponent<ParticleSystemRenderer>();
		if (attachedRenderer != null) {
			attachedRenderer.enabled = false;
		}
	}

	void OnDisable() {
		var attachedRenderer = GetComponent<ParticleSystemRenderer>();
		if (attachedRenderer != null) {
			attachedRenderer.enabled = true;
		}
	}

	void LateUpdate() {
		if (attachedParticleSystem == null || Material == null) return;

		// Buffers are rebuilt only when the system's maximum particle count or the trail setting
		// changes.
		if (particleBuffer == null || particleBuffer.Length != attachedParticleSystem.maxParticles) {
			particleBuffer = new ParticleSystem.Particle[attachedParticleSystem.maxParticles];
		}

		int trailsFactor 	 = Trails? 2 : 1;
		int vertexBufferSize = particleBuffer.Length * trailsFactor;
		if (indices == null || indices.Length != vertexBufferSize) {
			indices = new int[vertexBufferSize];
		}

		pixelMesh.BeginNodes(true);

		int particleCount = attachedParticleSystem.GetParticles(particleBuffer);
		bool hasFreeSlot = (particleCount < attachedParticleSystem.maxParticles);
		// Indices span the full buffer every frame, and slots past the last vertex all point at
		// degenerateSrc. If the system is not full, that vertex is an added transparent one, so
		// unused slots draw nothing visible. With max 4, trails on and one particle: count 3,
		// indices 0,1,2,2,2,2,2,2.
		int count 		  = particleCount*trailsFactor + (hasFreeSlot? 1 : 0);
		int degenerateSrc = count - 1;

		for (int i = 0; i < vertexBufferSize; ++i) {
			indices[i] = Mathf.Min(i, degenerateSrc);
		}

		vertices.Clear();
		colors.Clear();

		bool isWorldSpace = (attachedParticleSystem.simulationSpace == ParticleSystemSimulationSpace.World);

		// With trails, each particle gives a tail vertex offset back by velocity times
		// VelocityTrailRatio, then its own position, in one color, so each index pair forms one
		// line; velocity (0,5,0) at ratio 0.1 puts the tail 0.5 below.
		for (int i = particleCount-1; i >= 0; --i) {
			var p = particleBuffer[i];
			var position = p.position;
			if (isWorldSpace) {
				position = transform.InverseTransformPoint(position);
			}
			if (Trails) {
				var velocity = p.velocity;
				if (isWorldSpace) {
					velocity = transform.InverseTransformVector(velocity);
				}
				vertices.Add(position - velocity*VelocityTrailRatio);
			}
			vertices.Add(position);
			var color = p.GetCurrentColor(attachedParticleSystem);
			colors.Add(color);
			if (Trails) {
				colors.Add(color);
			}
		}
		if (hasFreeSlot) {
			vertices.Add(Vector3.zero);
			colors.Add(new Color(0.0f, 0.0f, 0.0f, 0.0f));
		}

		pixelMesh.SetVertices(vertices);
		pixelMesh.SetIndices(indices, Trails? MeshTopology.Lines : MeshTopology.Points);
		pixelMesh.SetColors(colors);
		pixelMesh.EndNodes();

		var mesh = pixelMesh.SharedMesh;
		if (mesh != null && mesh.vertexCount > 0) {
			Graphics.DrawMesh(
				mesh, transform.localToWorldMatrix,
				Material, gameObject.layer
			);
		}
	}
}
}
