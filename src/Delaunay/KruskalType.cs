namespace Delaunay
{
    /**
     * Kruskal's MST methods list edges in ascending or descending order of their 
     * 'length' for use in Graph.SpanningTree
     */
    public enum KruskalType {

        /**
         * Ascending order
         */
        MINIMUM, 

        /**
         * Descending order
         */
        MAXIMUM
    };

}
