using UnityEngine;

namespace Delaunay
{
	/**
	 * Interface for both Point and Circle to allow for generics 
	 * to easily generate a list of coordinates from a list of Points or Circles
	 */
	
	public interface ICoord 
	{
		/// <summary>
		/// A read-only Vector2, so callers have no way to move a coordinate through it.
		/// </summary>
		Vector2 Coord{get;}
	}
}
