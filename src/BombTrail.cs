/*
 * Draws a fading line behind a moving bomb. While parented, Update stores a point once the object
 * has moved more than minVertexDistance, drops points older than fadeTime and writes the rest to
 * the LineRenderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class BombTrail : MonoBehaviour, IWarpable {
	
	/// <summary>
	/// Positions are stored relative to startPosition, so Warp only has to move that origin.
	/// </summary>
	class TrailVertex {
		public Vector3 position;
		public float time;
	}
	
	private const int numInitialVertices = 25;
	
	public float fadeTime;
	public float minVertexDistance;
	
	private List<TrailVertex> vertices;
	private LineRenderer line;
	
	private Vector3 startPosition;
	private Vector3 previousPosition;
	
	public void Start() {
		line = GetComponent<LineRenderer>();
		vertices = new List<TrailVertex>(numInitialVertices);
		// First point at zero offset, which is the spawn position.
		vertices.Add(new TrailVertex { position = Vector3.zero, time = Time.time});
		
		startPosition = transform.position;
		previousPosition = startPosition;
	}

	public void Update() {

		// After the bomb detaches the trail, no new points are added and the existing ones fade
		// out.
		if (transform.parent != null) {
			Vector3 d = transform.position - previousPosition;
			
			if (d.magnitude > minVertexDistance) {
				vertices.Add(new TrailVertex { position = transform.position - startPosition, time = Time.time});
				previousPosition = transform.position;
			}	
		}
		
		// With fadeTime 0.5, a point recorded at time 2.0 is removed on the first frame after 2.5.
		while (vertices.Count > 0 && Time.time > vertices[0].time + fadeTime) {
			vertices.RemoveAt(0);
		}
		UpdatePositions();
	}
	
	public void Warp(Vector3 offset) {
		startPosition += offset;
		previousPosition += offset;
	}
	
	private void UpdatePositions() 
	{
		line.SetVertexCount(vertices.Count);
		for (int i = 0; i < vertices.Count; i++) {
			// Index order is reversed so the newest point is first in the line.
			line.SetPosition(vertices.Count - 1 - i, startPosition + vertices[i].position);
		}
	}
}
