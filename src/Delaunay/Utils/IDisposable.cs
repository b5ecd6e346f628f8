using System;

namespace Delaunay.Utils
{
	/// <summary>
	/// Not System.IDisposable, so a using block won't call this Dispose on its own.
	/// </summary>
	public interface IDisposable
    {
        /**
         * Clean up the data structures
         */
        void Dispose();
    }
}
