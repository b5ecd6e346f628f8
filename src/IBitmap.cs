/*
 * Read-only boolean grid with a Width, a Height and an indexer taking x and y.
 */
using UnityEngine;

public interface IBitmap
{
	int Width { get; }

	int Height { get; }

	bool this [int x, int y]{ get; }
}
