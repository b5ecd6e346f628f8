/*
 * Tag that tells a vertex apart from a site; VERTEX is the default.
 */
namespace Delaunay
{
	public enum VertexOrSite 
    {
        VERTEX,
        SITE
    };

}
