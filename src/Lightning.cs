using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bolt mesh and collider settings, either shared by every bolt through the static instance or
/// owned by one bolt.
/// </summary>
public class LightningData
{
	public Mesh[] lightningMesh;
	public int meshCount = LightningDefaults.MeshCount;
	public bool collisionEnabled = true;
	
	public float thickness = LightningDefaults.Thickness;
	public float randomness = LightningDefaults.Randomness;
	public int forksMin;
	public int forksMax = LightningDefaults.ForksMax;
	public float forkDeviationMax = LightningDefaults.ForkDeviationMax;
	
	public List<Vector2[]> colliders;
	public float colliderThinness = LightningDefaults.ColliderThinness;
	
	/// <summary>
	/// Next mesh to show. It is shared with every bolt using the same data, so strikes cycle
	/// through the meshes together.
	/// </summary>
	public int meshIndex;
}

public class Lightning : MonoBehaviour {
	
	public static float directionalLightIntensity = 0.5f; 
	
	public bool useStaticMesh = true;
	
	public LightningData lightningData;
	public static LightningData staticLightningData;
	
	MeshFilter mFilter;
	PolygonCollider2D mCollider;

	float mDur = -1f;
	
	// Collider data for the bolt
	public static List<Vector2[]> lightningColliders;
	
	// the Directional light in the scene, which will flash when the lightning strikes.
	public static Light directionalLight;
	
	// Awake is called when the script instance is being loaded.
    public void Awake() 
	{
		// each prefab will have its own mesh filter and collider. Static vars will store the mesh data/collider data
		mFilter = gameObject.AddComponent<MeshFilter>();
		
		// Clearing here makes the next Initialize build fresh shared data, so meshes and colliders
		// are not reused from an earlier load.
		staticLightningData = null;
    }

	public void DisableCollisions()
	{
		lightningData.collisionEnabled = false;
	}
	
	// Sets up the bolt data, either shared between all bolts using the static data or owned by this bolt
	public void Initialize(bool useStatic)
	{
		// Data already assigned is kept, and useStatic is then ignored.
		if(lightningData == null)
		{
			useStaticMesh = useStatic;
			
			if( useStaticMesh)
			{
				// The static instance is created the first time it is used
				if(staticLightningData == null)
				{
					staticLightningData = new LightningData();
				}
				
				lightningData = staticLightningData;
			}
			else
			{
				lightningData = new LightningData();
			}
		}

		
		// Make the array of meshes if they haven't already been made.
		MakeMeshArray(ref lightningData.lightningMesh, lightningData.meshCount);
		
		
		// Only bolts with collisions enabled can hit the player
		if(lightningData.collisionEnabled)
		{
			// The collider is added only when collisions are on at Initialize time, so Strike and
			// RenderLightning must check the same flag before using mCollider.
			mCollider = gameObject.AddComponent<PolygonCollider2D>();
			mCollider.isTrigger = true;
			//Just need to enable this when the bolt has struck
			mCollider.enabled = false;
			
			//Make the lightning colliders if they haven't been made yet
			MakeLightningColliders();
		}
		
		// We set the mesh filter to be one of the meshes,
		// but this just since we need to set it to something at Initialisation
		mFilter.mesh = lightningData.lightningMesh[0];	
		// Advances the shared index so bolts initialised one after another start on different
		// meshes.
		lightningData.meshIndex ++;
		
		// We need to make sure we don't overflow the number of meshes we are instantiating
		if(lightningData.meshIndex >= lightningData.lightningMesh.Length)
		{
			lightningData.meshIndex =0;
		}
		
		// The lightning shouldn't be visible yet
		GetComponent<Renderer>().enabled = false;
		
		// Every lightning bolt will have a ref to same directional light which it will flash
		// when it strikes. Just get that once.
		if(directionalLight == null)
		{
			// Throws if no object named "Directional light" exists. Its starting intensity is kept
			// as the base the flash returns to.
			directionalLight = GameObject.Find("Directional light").GetComponent<Light>();
			directionalLightIntensity = directionalLight.intensity;
		}

	
	}
	
	
	//
	// Builds one collider path for each bolt mesh, following the bolt's vertices.
	//
	void MakeLightningColliders()
	{
		// If the colliders are not null, then they've already been created
		// by another prefab, and we can just use that.
		if(lightningData.colliders != null) return;
		
		// We'll store the vertices for all the lightning bolts in an array
		lightningData.colliders = new List<Vector2[]>(lightningData.meshCount);
		
		// For each lightning bolt mesh we made already
		for(int m=0; m<lightningData.meshCount; m++)
		{
			// Colliders are built from meshes that have already been made, so MakeMeshArray must
			// run first.
			Vector3[] mVertices = lightningData.lightningMesh[m].vertices;
			
			// we use 14 vertices for 1 collider.
			Vector2[] vertices = new Vector2[14];
			
			// vertex count->
			int vCount = mVertices.Length;
			
			// while loop ender
			bool done = false;
			
			int ctr1 = 0, ctr2=0;
			
			// Starts as a two-unit wide strip: seven right edge points going down from y 0 to -30
			// in steps of 5, and left edge points going back up. Both loops write index 6, and the
			// second loop leaves it at (-1, -35).
			for(ctr1=0;ctr1<7;ctr1++)
			{
				// right ->
				vertices[ctr1] = new Vector2(1,-ctr1*5);
				
			}
			
			for(ctr1=6;ctr1<14;ctr1++)
			{
				// left ->
				vertices[ctr1] = new Vector2(-1,-35 + (ctr1-6)*5);
			}
			
			// Fit the collider vertices to the bolt's vertices, making it slightly thinner
			// than the bolt to hopefully look better
			ctr1 = 0;
			while(!done)
			{
				// if bolt y is within 2 of collider y, collider x takes on bolt x
				if( vertices[ctr2].y < mVertices[ctr1].y+2 && 
				    vertices[ctr2].y > mVertices[ctr1].y-2 )
				{
					// Right edge points move only further right and left edge points only further
					// left, each kept colliderThinness inside the bolt vertex.
					if(ctr2 < 7)
					{
						if(vertices[ctr2].x < mVertices[ctr1].x)
							vertices[ctr2].x = mVertices[ctr1].x - lightningData.colliderThinness;
					}
					else
					{
						if(vertices[ctr2].x > mVertices[ctr1].x)
							vertices[ctr2].x = mVertices[ctr1].x + lightningData.colliderThinness;
					}
				}

			
				// Samples every third bolt vertex. Each collider point scans the whole mesh once,
				// so the cost is 14 passes over the vertices.
				ctr1+=3;
				
				// loop ended
				if(ctr1 >= vCount)
				{ 
					ctr1 = 0; 
					ctr2++;
				}
				
				if(ctr2 >= 14) {
					done = true;
				}
			}
			// Add the collider vertices for each lightning bolt, so we have an array of arrays.
			lightningData.colliders.Add(vertices);
			
		} // end for
	}
	
	public void OnTriggerEnter2D (Collider2D other) 
	{   
		if(!lightningData.collisionEnabled) return;
		
		if (other.gameObject.CompareTag("Player"))
		{
			mCollider.enabled = false;
			lightningData.collisionEnabled = false;
			
			Zeppelin z = other.gameObject.GetComponent<Zeppelin>();
			z.Die(DeathReason.Lightning);
			
		}
	}
	
	
	//
	// Makes an array of varying bolt meshes once, if the mesh array is still empty.
	//
	void MakeMeshArray(ref Mesh[] meshArray, int size)
	{
		// A mesh array that already exists, for example one built through the shared data, is
		// reused unchanged.
		if(meshArray != null ) return;
		meshArray = new Mesh[size];
		Color32 c = new Color32(255, 255, 255, 255);
		
		for(int i=0;i<size;i++)
		{
			MakeLightningMesh( out meshArray[i], c, 30, lightningData.thickness, lightningData.randomness);
		
			//
			// how many forks in this mesh? a fork starts at some random distance from the top
			// and heads to the left or right. We will make many of these and append them to the
			// mesh of the whole lightning bolt.
			//
			int forkCount = Random.Range(lightningData.forksMin, lightningData.forksMax+1);
			// Even-indexed meshes fork to the left and odd-indexed ones to the right.
			int dir = i%2;
			for(int k=0;k<forkCount;k++)
			{
				AddMoreSegments(ref meshArray[i],c,Random.Range(5f,20f), dir);
			}
		}
	}
	
	//
	// Add segments with some variation to make bolts look different
	//
	public void AddMoreSegments(ref Mesh m, Color32 c, float somewhere, int dir)
	{
		int vIndex=0;
		bool done=false;
	
		Mesh m2;
		
		// returns the fork mesh in m2
		MakeLightningMesh( out m2, c, 30 - (int)somewhere, lightningData.thickness, lightningData.randomness);
		
		// These will store combined meshes of the original lightning bolt, and the fork we add to it
		List<int> triangleArray = new List<int>();
		List<Vector3> vArray = new List<Vector3>();
		List<Vector2> uvArray = new List<Vector2>();
		List<Color32> cArray = new List<Color32>();
		
		// First we add the original bolt's mesh vertices to the list, and triangle array,etc,
		triangleArray.AddRange(m.triangles);
		vArray.AddRange(m.vertices);
		cArray.AddRange(m.colors32);
		uvArray.AddRange(m.uv);
		
		// We'll determine how many verices to add to the original bolt mesh
		int vCount = m.vertices.Length;
		int lenSize = m2.vertices.Length;
		
		// This is the position within the bolt mesh where we will attach the fork -> We have to iterate to find
		// it
		int attachPosition = 0;
		
		// In about 40 percent of calls on meshes with more than 80 vertices, the search starts
		// past the middle so the fork attaches lower down.
		if(Random.Range(0,100) > 60 && vCount > 80)
		{	
			attachPosition = (vCount/2) + 10;
		}
		
		while(!done)
		{
			if(vArray[attachPosition].y < -somewhere)
			{ 
				done = true; 
			}

			// The index is incremented after the match, so it points one vertex below the one
			// found.
			attachPosition++;
			
			if(attachPosition >= vCount) 
			{
				break;
			}
		}
		
		if(!done)
			return;
		
		// we need to know that if we use this attachPosition, that it's odd and we can get 
		// the vertex next to it ok
		if(attachPosition%2 == 0)
		{
			attachPosition -=1;
		}
		
		// we now have the mid point for where the bolt is 
		Vector3 v = (vArray[attachPosition+1] + vArray[attachPosition]) / 2;
		
		// the fork will attach at this midpoint -> so add this to all the fork vertices
		Vector3 tempVertex;
		float currX= 0;
		// Two attach vertices stand in for the fork's first pair, which the loop below skips by
		// starting at 2. This keeps the fork's vertex count equal to m2's so its triangle indices
		// still line up.
		vArray.Add(vArray[attachPosition+1]);
		vArray.Add(vArray[attachPosition]);
		vIndex =0;
		
		//
		// lets add the fork -> each pair of vertices moves further to the left or right
		//
		vIndex =2;
		for (;vIndex<lenSize; vIndex+=2)
		{
			tempVertex = m2.vertices[vIndex] + v;
			
			// The offset builds up along the fork, so each pair drifts further in the chosen
			// direction.
			currX = (dir == 0) ? currX - UnityEngine.Random.Range(0f, lightningData.forkDeviationMax) : currX + UnityEngine.Random.Range( 0f, lightningData.forkDeviationMax);
			tempVertex.x +=currX;
			vArray.Add(tempVertex);
			
			tempVertex = m2.vertices[vIndex+1] + v;
			tempVertex.x +=currX;
			vArray.Add(tempVertex);

		}
		
		// need to add the triangles -> so get the new mesh length, and also the current length
		lenSize = m2.triangles.Length;
		vCount = m.triangles.Length;

		// iterate the current mesh triangles array to find the highest vertex index
		int maxVal =0;
		for(vIndex=0;vIndex<vCount;vIndex++)
		{
			if(maxVal < m.triangles[vIndex])
			{
				maxVal = m.triangles[vIndex];
			}

		}

		// The fork's vertices start at the old vertex count, so the offset must be one past the
		// highest index the triangles use.
		maxVal +=1;
		
		// Add the fork's triangles offset past the highest vertex index
		for(vIndex = 0;vIndex<lenSize; vIndex++)
		{
			triangleArray.Add(m2.triangles[vIndex] + maxVal);
		}

		//
		// Get more colors
		//
		cArray.AddRange(m2.colors32);
		
		// A mesh filter can only display 1 mesh at a time, so we add many together, and
		// the prefab's mesh filter component will use this new mesh with a bolt that is forkier.
		uvArray.AddRange(m2.uv);
		
		//
		// Finally set the mesh data for the original mesh.
		//
		m.vertices = vArray.ToArray();
		m.triangles = triangleArray.ToArray();
		m.uv = uvArray.ToArray();
		m.colors32 = cArray.ToArray();
		
		// the normals for the whole mesh need to be recalculated
		m.RecalculateNormals();
		m.Optimize();
	}

	
	// Shows the next bolt mesh, enables its collider and flashes the bolt for the given duration
	public void Strike(float duration) 
	{
		// Set the mesh of the mesh filter to the one we need from the array each strike
		if(lightningData.meshIndex >= lightningData.lightningMesh.Length)
			lightningData.meshIndex =0;
		
		mFilter.mesh = lightningData.lightningMesh[lightningData.meshIndex];
		
		if(lightningData.collisionEnabled)
		{
			mCollider.SetPath(0, lightningData.colliders[lightningData.meshIndex]);
			mCollider.enabled = true;
		}
		
		// mesh is still showing
		if(mDur > 0) return;
		
		mDur = duration;
		StartCoroutine(RenderLightning());
		
		// Note that if we run over the array, the mesh index is reset to 0 on the next strike
		lightningData.meshIndex ++;
		
	}
	
	// Flashes the bolt and the directional light, then hides the bolt
    IEnumerator RenderLightning() 
    {
        // Turn it on
        Renderer renderer = GetComponent<Renderer>();
        renderer.enabled = true;
        
        // first time
        float alpha = 1f;
        Color colour = renderer.sharedMaterial.color;
        
        // The first blink comes after one sixth of the duration. Each later gap is two thirds of
        // the one before, so the strobe speeds up.
        float strobo = 0.5f * mDur;
		float strobowait = strobo / 3;
        
        // Only bolts that can hit the player brighten the light by one unit.
        float flash = (lightningData.collisionEnabled) ? directionalLightIntensity+1 : directionalLightIntensity;
        directionalLight.intensity = flash;
        
        while(mDur > 0)
        {
            mDur -= Time.deltaTime;
            strobowait -= Time.deltaTime;
            
            // Change color
            colour.a = alpha;
            
            if(strobowait < 0)
            {
				renderer.enabled = !renderer.enabled;
				strobo -= strobo / 3;
				strobowait = strobo;
            }
            
            // Dim the directional light back down
            directionalLight.intensity = Mathf.Lerp(directionalLightIntensity, flash,alpha);
            
            yield return null;
           	
            // Time is taken off twice per loop, once for each frame waited.
            mDur -= Time.deltaTime;
            strobowait -= Time.deltaTime;
            
            // Turn it off slowly
            alpha *= 0.85f;
            // This writes the shared material, so the fade is seen on every renderer using that
            // material.
            renderer.sharedMaterial.color = colour;
            
            yield return null;
        }

        directionalLight.intensity = directionalLightIntensity;
        renderer.enabled = false;
        
        if(lightningData.collisionEnabled)
		{
			mCollider.enabled = false;
		}
        
        // Say it's off
        mDur = -1;
    }
	
	/// <summary>
	/// Builds a zig-zag strip of 2 * length vertices going down from y 0, alternating left and
	/// right of the centre. For example, length 30 gives 60 vertices, (60 - 2) * 3 = 174 indices
	/// and 29 quads.
	/// </summary>
	public static void MakeLightningMesh(out Mesh mesh, Color32 colour, float length, float thickness, float randomness)
	{
		int i, j;
		int bits = (int)(length *2);
		int numTriangles = (bits - 2) * 3;
		
		//
		// A lightning mesh has two vertices in each segment. We need 2 triangles for each
		// of these segments, and each has three vertices, which means 2*3 or 6 array entries/per segment.
		// The vertices are offset here and there to add some waviness to the bolt.
		//
		int[] tArray = new int[numTriangles];
		
		Vector3[] vArray = new Vector3[bits];
		Vector2[] uvs = new Vector2[bits];
		Color32[] colors32 = new Color32[bits];
		
		float uvx = 0;
		float uvy = 0;
		float x = -thickness;
		float ey=0;
		float extreme=0;
		// Each row steps down by 0.1 + length / bits, for example 0.1 + 30 / 60 = 0.6 units.
		float bitLength = 0.1f + length/ bits;
		
		// Create the rows with their jitter -> the vertices alternate to the left
		// and the right. The mesh is flat so we do not have to worry about the third (z) axis
		for(i=0;i<bits;i++)
		{
			vArray[i] = new Vector3(x + extreme, ey,0);

			x *= -1;
			ey -=bitLength; 
		
			// jitter these rows by some value
			if(x>0)
			{
				// The jitter is only picked after a left vertex is placed, so each right vertex
				// shares the shift of the left vertex above it.
				extreme = Random.Range(0,thickness*randomness);
			}
			
			// Sets the UVs for the mesh
			if(uvx > 1.1f)
			{
				uvx=0; uvy++;
			}
			
			if(uvy > 1.1f) {
				uvy = 0;
			}
			// Set the UV vertices 
			uvs[i] = new Vector2(uvx, uvy);
			uvx++;
			
			colors32[i] = new Color32(colour.r,colour.g,colour.b,colour.a);
		}
		
		// pattern - triangles (0,1,2) (1,3,2) (2,3,4) (3,5,4)...
		i=0;
		for(j=0;j<numTriangles;j+=6) 
		{
			tArray[j] = i;
			tArray[j+1] = i+1;
			tArray[j+2] = i+2;
			tArray[j+3] = i+1;
			tArray[j+4] = i+3;
			tArray[j+5] = i+2;
			
			i+=2;
		}

		mesh = new Mesh();
		mesh.vertices = vArray;
		mesh.triangles = tArray;
		mesh.uv = uvs;
		mesh.colors32 = colors32;
		
		
		// the normals for the whole mesh need to be recalculated
		mesh.RecalculateNormals();
		mesh.Optimize();
		
		
	}
	
}
