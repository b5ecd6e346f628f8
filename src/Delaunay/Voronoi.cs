using UnityEngine;
using System.Collections.Generic;

namespace Delaunay
{
	/// <summary>
	/// The Voronoi cells of a set of sites inside a rectangle: each cell is the part of the
	/// rectangle nearer to its site than to any other, found by cutting the rectangle with the
	/// bisector of the site and every other site. Cells are convex, counterclockwise.
	/// </summary>
	public sealed class Voronoi
	{
		private List<Vector2> sites;
		private Rect plotBounds;

		/// <summary>
		/// colors is accepted for the library's signature and not used.
		/// </summary>
		public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
		{
			sites = points;
			this.plotBounds = plotBounds;
		}

		/// <summary>
		/// One cell per site, in site order; a site that shares its place with an earlier one
		/// gets no cell.
		/// </summary>
		public List<List<Vector2>> Regions()
		{
			List<List<Vector2>> regions = new List<List<Vector2>>();
			for (int i = 0; i < sites.Count; i++)
			{
				List<Vector2> cell = new List<Vector2> {
					new Vector2(plotBounds.xMin, plotBounds.yMin),
					new Vector2(plotBounds.xMax, plotBounds.yMin),
					new Vector2(plotBounds.xMax, plotBounds.yMax),
					new Vector2(plotBounds.xMin, plotBounds.yMax)
				};
				for (int j = 0; j < sites.Count && cell.Count > 0; j++)
				{
					if (j == i)
					{
						continue;
					}
					if (sites[j] == sites[i])
					{
						if (j < i)
						{
							cell.Clear();
						}
						continue;
					}
					cell = ClipToNearSide(cell, sites[i], sites[j]);
				}
				if (cell.Count >= 3)
				{
					regions.Add(cell);
				}
			}
			return regions;
		}

		// Keeps the part of the polygon that is at least as near to site as to other.
		private static List<Vector2> ClipToNearSide(List<Vector2> polygon, Vector2 site, Vector2 other)
		{
			Vector2 normal = other - site;
			float limit = (other.sqrMagnitude - site.sqrMagnitude) * 0.5f;
			List<Vector2> result = new List<Vector2>(polygon.Count + 1);
			for (int k = 0; k < polygon.Count; k++)
			{
				Vector2 a = polygon[k];
				Vector2 b = polygon[(k + 1) % polygon.Count];
				float da = Dot(a, normal) - limit;
				float db = Dot(b, normal) - limit;
				if (da <= 0)
				{
					result.Add(a);
				}
				if ((da < 0 && db > 0) || (da > 0 && db < 0))
				{
					result.Add(a + (b - a) * (da / (da - db)));
				}
			}
			return result;
		}

		private static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}
	}
}
