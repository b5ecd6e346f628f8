/*
 * Winding direction labels, with NONE first as the default value.
 */
namespace Delaunay.Geo
{
    public enum Winding {
        NONE,
        CLOCKWISE,
        COUNTERCLOCKWISE
    }

}
