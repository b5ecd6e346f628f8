/*
 * Tree node holding a parent link and a tree size, plus one static stack shared by all instances.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Delaunay {

	public class Node {

		public Node parent;
		public int treeSize;

		public static Stack<Node> pool = new Stack<Node>();
	}
}
