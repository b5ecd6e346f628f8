using UnityEngine;
using System.Collections.Generic;

public partial class TerrainDecal : MonoBehaviour {

	public Material decalMaterial;
	public Texture2D decalTexture;
	public int pixelsPerUnit = 64;

	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	/// <summary>
	/// Returns the first collider edge that the segment p1-p2 crosses, in point order, not the
	/// nearest one; the closing edge from last to first point is not tested.
	/// </summary>
	private bool LineIntersectCollider(Vector2 p1, Vector2 p2, List<Vector2> colliderPoints, out Vector2 intersection){
		intersection = Vector2.zero;

		// for each line segment in the collider...
		for (int i=0; i<colliderPoints.Count-1; i++){
			Vector2 l1 = colliderPoints[i];
			Vector2 l2 = colliderPoints[i+1];

			// if the decal segment intersects the collider segment...
			if (LineIntersect(p1, p2, l1, l2, out intersection)){
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds a triangle fan over the outline points; needs at least 3 points, since fewer gives a
	/// negative array size.
	/// </summary>
	private Mesh CreateMesh(List<Vector2> points, bool startLeft){
		
		Mesh mesh = new Mesh();

		// create vertices from points
		Vector3[] verts = new Vector3[points.Count];
		for (int i=0; i<points.Count; i++){
			verts[i] = points[i];
			// A fixed z of -5 puts the decal in front of the terrain at z 0.
			verts[i].z = -5f;
		}

		// create triangles by fanning all points from either the leftmost or the rightmost
		// depending on 'startLeft'
		int[] tris = new int[3*(points.Count-2)];
		int startPoint = startLeft ? 0 : points.Count-1;
		int endPoint = startLeft ? points.Count-1 : 0;
		int step = startLeft ? -1 : 1;
		int triIdx = 0;
		// The loop runs from the far end back toward the start point; the final triangle repeats
		// the start index and is degenerate.
		for (int i=endPoint; i!=startPoint-step; i+=step){
			tris[triIdx++] = startPoint;
			tris[triIdx++] = i;
			tris[triIdx++] = i+step;
		}

		mesh.vertices = verts;
		mesh.triangles = tris;
		mesh.RecalculateNormals();

		return mesh;
	}

	private void CalcUVs(Mesh mesh, Rect decalBounds){
		Vector2[] uvs = new Vector2[mesh.vertices.Length];

		// decal uvs are based on its own bounds.
		// they're clamped when the decal mesh is bigger than the decal texture.
		for (int i=0; i<mesh.vertices.Length; i++){
			Vector2 uv = mesh.vertices[i];
			// UVs map the decal bounds to 0..1, centred at 0.5; e.g. a vertex at the bounds' left
			// edge gets u = 0.
			uv.x = (uv.x-decalBounds.center.x)/decalBounds.width + 0.5f;
			uv.y = (uv.y-decalBounds.center.y)/decalBounds.height + 0.5f;
			uvs[i] = uv;
		}

		mesh.uv = uvs;
	}

	public void CreateDecal(GameObject terrain){

		// Decal size in world units; e.g. a 128×64 texture at 64 pixels per unit gives a 2×1
		// decal.
		float width = decalTexture.width/(float)pixelsPerUnit;
		float height = decalTexture.height/(float)pixelsPerUnit;
		Transform terrainTrans = terrain.transform;

		// get handles to some useful things
		Rect decalBounds = new Rect(0, 0, width, height);
		// Bounds are placed in terrain-local space, relative to the terrain position; rotation is
		// ignored.
		decalBounds.center = (transform.position - terrainTrans.position);

		// make a local space param of the collider points
		PolygonCollider2D terrainCollider = terrain.GetComponent<PolygonCollider2D>();
		List<Vector2> colliderPoints = new List<Vector2>(terrainCollider.points.Length);
		foreach (Vector2 v in terrainCollider.points){
			// Collider points are scaled only, to match the unrotated local space of decalBounds.
			colliderPoints.Add(new Vector2(v.x*terrainTrans.localScale.x, v.y*terrainTrans.localScale.y));
		}

		// check for intersections with the terrain collider to clip the left edge of the decal.
		// if the left-bottom corner is lower than the terrain, then we need to move it up
		// to stay on the ground and not hover around.
		bool leftClipped = false;
		Vector2 leftBottom = new Vector2(decalBounds.xMin, decalBounds.yMin);
		Vector2 intersection;
		// is the corner under the terrain? move it up a bit
		if (LineIntersectCollider(leftBottom, new Vector2(leftBottom.x+width/2, leftBottom.y), colliderPoints, out intersection)){
			leftClipped = true;
			leftBottom = intersection;
		}

		// do the same for the right hand side
		bool rightClipped = false;
		Vector2 rightBottom = new Vector2(decalBounds.xMax, decalBounds.yMin);
		if (LineIntersectCollider(rightBottom, new Vector2(rightBottom.x-width/2, rightBottom.y), colliderPoints, out intersection)){
			rightClipped = true;
			rightBottom = intersection;
		}

		// if there is clipping on either end, we need to go to another (higher) Y-level
		// to find intersections for a left-bottom/right-bottom, since the clipping
		// occured on the vertical edges of the decal
		bool leftCorner = false;
		Vector2 leftTop = new Vector2(leftBottom.x, leftBottom.y+height);
		// ignore left edge
		if (!leftClipped && LineIntersectCollider(leftBottom, new Vector2(leftBottom.x, leftBottom.y+height), colliderPoints, out intersection)){
			leftCorner = true;
			leftTop = intersection;
		}

		bool rightCorner = false;
		Vector2 rightTop = new Vector2(rightBottom.x, rightBottom.y+height);
		// ignore right edge
		if (!rightClipped && LineIntersectCollider(rightBottom, new Vector2(rightBottom.x, rightBottom.y+height), colliderPoints, out intersection)){
			rightCorner = true;
			rightTop = intersection;
		}

		// create points list with some initial intersections...
		List<Vector2> points = new List<Vector2>();
		points.Add(leftBottom);
		if (!leftClipped){
			points.Add(leftTop);
			// does the decal intersect a collider on its top?
			// if so, clamp the corner to the top edge
			if (!leftCorner && LineIntersectCollider(leftTop, new Vector2(rightBottom.x, leftTop.y), colliderPoints, out intersection)){
				leftTop = intersection;
				points.Add(leftTop);
			}
		}

		// with right-bottom handled, handle the row of right edge; a row that meets no collider
		// edge keeps the right top corner
		Vector2 decalTop = rightTop;
		// does the right-bottom row intersect?
		if (!rightClipped && !rightCorner && LineIntersectCollider(rightTop, new Vector2(leftTop.x, rightTop.y), colliderPoints, out intersection)){
			decalTop = intersection;
		}

		// so, now check which collider points need to be included
		int[] sortedIndices = new int[colliderPoints.Count];
		for (int i=0; i<colliderPoints.Count; i++){
			sortedIndices[i] = i;
		}
		// sort according to x position
		System.Array.Sort(sortedIndices, (i1, i2) => {return System.Math.Sign(colliderPoints[i1].x-colliderPoints[i2].x);});

		// check each point for fitting in the decal, beginning on the left
		float rightX = rightBottom.x;
		if (!rightClipped){
			if (!rightCorner){
				rightX = decalTop.x;
			} else {
				rightX = rightTop.x;
			}
		}
		for (int i=0; i<colliderPoints.Count; i++){
			Vector2 p = colliderPoints[sortedIndices[i]];
			// Only terrain points between the left edge and the right cutoff, and no higher than
			// the decal top, become outline vertices.
			if (p.x>=leftTop.x && p.x<rightX && p.y<=rightBottom.y+height)
				points.Add(p);
		}

		// handle the second half of the right hand side, but only if we didn't clip on the right
		if (!rightClipped){
			// give the right edge a corner if necessary
			if (!rightCorner){
				points.Add(decalTop);
				points.Add(rightTop);
			} else {
				points.Add(rightTop);
			}
		}

		// last right-bottom
		points.Add(rightBottom);

		// fan the triangles starting from the left side, unless we've clipped collider
		// on the right only, then fan from the right side.
		bool fanLeft = false;
		// The fan starts from the left only when the left side is unclipped and has no corner, or
		// when only the right side is clipped.
		if (!leftClipped && !rightClipped){
			if (!leftCorner) fanLeft = true;
		} else if (!leftClipped){
			fanLeft = true;
		}
		Mesh mesh = CreateMesh(points, fanLeft);

		// calculate UVs
		CalcUVs(mesh, decalBounds);

		// assign mesh to object
		// a pooled decal made again drops its earlier mesh and material copy
		if (meshFilter==null) meshFilter = gameObject.AddComponent<MeshFilter>();
		else Destroy(meshFilter.sharedMesh);
		meshFilter.mesh = mesh;
		
		if (meshRenderer==null) meshRenderer = gameObject.AddComponent<MeshRenderer>();
		else Destroy(meshRenderer.material);
		meshRenderer.material = decalMaterial;
		meshRenderer.material.mainTexture = decalTexture;
		meshRenderer.sortingLayerName = "Terrain";
		meshRenderer.sortingOrder = 1;

		// Vertices are terrain-relative, so the object is moved onto the terrain origin
		// afterwards.
		transform.position = terrainTrans.position;
	}

	void Update(){
		// Decals a quarter screen width past the left edge go back to the pool.
		if (Camera.main.WorldToScreenPoint(transform.position).x<-Screen.width/4){
			ObjectPool.FreeObject(this.gameObject);
		}
	}
}
