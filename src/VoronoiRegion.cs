/*
 * Scatters random sites in a rectangle the size of the bounds and builds a Voronoi diagram from
 * them. It returns each cell as a center, the average of its vertices, plus outline points
 * relative to that center.
 */
using UnityEngine;
using Delaunay;
using System.Collections.Generic;


public class VoronoiRegion {

	public Vector2 center;

	public List<Vector2> points;

	public VoronoiRegion() {
	}
}

public class VoronoiGenerator {
	public VoronoiGenerator() {}
	public static List<VoronoiRegion> GetRegions(int numPoints, Bounds bounds)
	{
		List<VoronoiRegion> regions = new List<VoronoiRegion> (numPoints);
		List<Vector2> randomPoints = new List<Vector2> (numPoints);

		for (int i = 0; i < numPoints; i++) {
			randomPoints.Add (new Vector2(Random.Range (0f, bounds.size.x), Random.Range (0f, bounds.size.y)));
		}
		// The clip rectangle starts at (0,0) and uses only the bounds' size, so cells are in local
		// coordinates.
		Voronoi voronoi = new Voronoi (randomPoints, null, new Rect(0, 0, bounds.size.x, bounds.size.y));
		List<List<Vector2>> outlines = voronoi.Regions ();
		foreach (List<Vector2> outline in outlines) {
			Vector2 center = Vector2.zero;
			foreach (Vector2 point in outline) {
				center = center + point;
			}
			// For example, outline (0,0),(2,0),(2,2),(0,2) gives center (1,1) and stored points
			// (-1,-1),(1,-1),(1,1),(-1,1).
			center = center / outline.Count;

			VoronoiRegion region = new VoronoiRegion();
			region.center = center;
			region.points = new List<Vector2>();

			foreach (Vector2 point in outline) {
				region.points.Add(point - center);
			}

			regions.Add(region);
		}

		return regions;
	}
}
