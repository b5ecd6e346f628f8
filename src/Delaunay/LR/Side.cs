/*
 * Two-valued left or right label; LEFT comes first, so it is the default.
 */
namespace Delaunay.LR
{
    public enum Side {
        LEFT,
        RIGHT
    }

}
