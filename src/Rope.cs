using UnityEngine;

/// <summary>
/// Builds a chain of hinged sprite segments hanging from startAnchor; with an endAnchor the chain
/// is sized to span the gap plus slack.
/// </summary>
public class Rope : MonoBehaviour
{
	public Rigidbody2D startAnchor;
	public Rigidbody2D endAnchor;
	
	public Sprite ropeSegment;
	
	public float slack = 0.2f;

	public void Start () {
		if (startAnchor != null)
		{
			CreateRope();
		}
	}
	
	GameObject MakeSegment(HingeJoint2D prevJoint) 
	{
		GameObject segmentObject = new GameObject("RopeSegment");
		segmentObject.transform.parent = transform;
		segmentObject.transform.localScale = transform.localScale;
		SpriteRenderer renderer = segmentObject.AddComponent<SpriteRenderer>();
	    renderer.sprite = ropeSegment;
		renderer.sortingLayerName = "Buildings";
		renderer.sortingOrder = -1;
		
		Rigidbody2D bodyA = segmentObject.AddComponent<Rigidbody2D>();
		bodyA.mass = 10f;
		bodyA.drag = 0.75f;
		bodyA.angularDrag = 0.75f;

		if (prevJoint != null)
		{
			prevJoint.connectedBody = segmentObject.GetComponent<Rigidbody2D>();
			prevJoint.connectedAnchor = new Vector2(-1,0);
		}	

		HingeJoint2D joint = segmentObject.AddComponent<HingeJoint2D>();
		joint.anchor = new Vector2(1,0);
		return segmentObject;
	}
	
	public void CreateRope()
	{
		Rigidbody2D bodyA = startAnchor;
		
		HingeJoint2D lastJoint = bodyA.gameObject.GetComponent<HingeJoint2D>();
		if (lastJoint == null)
		{
			lastJoint = bodyA.gameObject.AddComponent<HingeJoint2D>();
		}

		int segmentCount = 0;
		// Set the scale of this object to 1
		Vector3 segmentScale = transform.localScale;
		// The parent is reset to unit scale so segments created next are not scaled twice; the
		// saved scale is applied to each segment instead.
		transform.localScale = new Vector3(1,1,1);
		GameObject segment = MakeSegment(lastJoint);
		segment.transform.parent = transform;
		segment.transform.localScale = segmentScale;
		
		lastJoint = segment.GetComponent<HingeJoint2D>();

		if(endAnchor != null)
		{
			var bounds = segment.GetComponent<Renderer>().bounds;
			var size = bounds.size;
			float width = size.x; // width of one segment in size
	
			// gets positions of the two anchors
			float distance = (endAnchor.transform.position - startAnchor.transform.position).magnitude * (1 + slack);
	
			// gets number of segments needed to full distance
			// and set scale of segmente so they will only fit the distance
			segmentCount = Mathf.Max(1, (int) (distance/width));
			// Stretches segments so they fill the distance exactly, e.g. distance 10.5 and width 2
			// give 5 segments scaled by 10.5/10 = 1.05. A distance shorter than one width gives the
			// one segment, shrunk to it.
			segmentScale = new Vector3(segmentScale.x * (distance/(segmentCount*width)), segmentScale.y, segmentScale.z);
			segment.transform.localScale = segmentScale;
		}
		
		// Starts at 1 because the first segment already exists; without an endAnchor segmentCount
		// stays 0 and the rope is one segment.
		for (int i = 1; i < segmentCount; i++)
		{
			segment = MakeSegment(lastJoint);
			segment.transform.parent = transform;
			segment.transform.localScale = segmentScale;
			lastJoint = segment.GetComponent<HingeJoint2D>();
		}
		
		if(endAnchor != null)
		{
			// The last segment's hinge closes the chain onto the end anchor; without one it stays
			// connected to nothing and hangs free.
			lastJoint.connectedBody = endAnchor;
		}
	}
}
