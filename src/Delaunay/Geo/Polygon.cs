/*
 * Computes a polygon's area and winding from its vertex list with the shoelace sum, which
 * SignedDoubleArea returns as twice the signed area.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Delaunay.Geo{
	public sealed class Polygon {
		private List<Vector2> _vertices;

		public Polygon (List<Vector2> vertices) {
			_vertices = vertices;
		}

		public float Area () {
			return (Mathf.Abs (SignedDoubleArea () * 0.5f));
		}

		/// <summary>
		/// The sign of the sum decides the result; a zero sum, such as from collinear points or an
		/// empty list, gives NONE.
		/// </summary>
		public Winding Winding () {
			float signedDoubleArea = SignedDoubleArea ();
			if (signedDoubleArea < 0)	{
				return Delaunay.Geo.Winding.CLOCKWISE;
			}
			if (signedDoubleArea > 0)	{
				return Delaunay.Geo.Winding.COUNTERCLOCKWISE;
			}
			return Delaunay.Geo.Winding.NONE;
		}

		private float SignedDoubleArea () {
			int index, nextIndex;
			int n = _vertices.Count;
			Vector2 point, next;
			float signedDoubleArea = 0;
			for (index = 0; index < n; ++index )	{
				// The modulo wraps the last vertex back to the first. For example, the square
				// (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0 = 2, which gives area 1 and
				// counterclockwise winding.
				nextIndex = (index + 1) % n;
				point = _vertices [index];
				next = _vertices [nextIndex];
				signedDoubleArea += point.x * next.y - next.x * point.y;
			}
			return signedDoubleArea;
		}
		
	}
}
