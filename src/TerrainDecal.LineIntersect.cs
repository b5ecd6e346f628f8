using UnityEngine;

public partial class TerrainDecal {

	/// <summary>
	/// Whether segment p1-p2 meets segment l1-l2 (ends included), and where; parallel segments
	/// never meet.
	/// </summary>
	private bool LineIntersect(Vector2 p1, Vector2 p2, Vector2 l1, Vector2 l2, out Vector2 intersection){
		intersection = Vector2.zero;

		Vector2 r = p2 - p1;
		Vector2 s = l2 - l1;
		float denominator = r.x * s.y - r.y * s.x;
		if (Mathf.Abs(denominator) < 1e-8f){
			return false;
		}

		Vector2 d = l1 - p1;
		float t = (d.x * s.y - d.y * s.x) / denominator;
		float u = (d.x * r.y - d.y * r.x) / denominator;
		if (t < 0f || t > 1f || u < 0f || u > 1f){
			return false;
		}

		intersection = p1 + r * t;
		return true;
	}
}
