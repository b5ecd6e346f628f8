/*
 * Breaks a sprite-drawn building into Voronoi pieces ahead of time and blows them apart when
 * Explode is called. Start builds the pieces as kinematic meshes under a separate
 * BuildingPieceManager object, which stays hidden until the explosion. Explode therefore needs
 * Start to have run first. It frees the pieces nearest the blast, shows debris and throws the
 * freed pieces a frame later. It then activates the manager to collapse the rest from the top down
 * and fade them out, and can spawn a chain of explosions across the bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingDestroyer : MonoBehaviour
{
    public GameObject debrisParticleEffect;

    [Space(12)]
    public GameObject explosionPrefab;
    public int numberOfExplosions = 3;
    [Tooltip("Max number of (random) extra explosions")]
    public int maxAddedExplosions = 2;

    public Color rubbleTint = Color.white;

    public int numberOfPieces = 20;
    [Range(0.01f, 0.5f)]
    public float explosionInterval = 0.05f;
    private float explosionForce = 7.5f;

    private BoxCollider2D box;
    private Vector2 rubbleSize;
    private Material rubbleMaterial;
    private List<BuildingPiece> pieces;
    private GameObject piecePrefab;
    private BuildingPieceManager manager;
    private Vector3 forcePos;

    public void Start()
    {
        // The cast needs the Collider2D to be a BoxCollider2D; its bounds set the piece area and
        // every explosion position.
        box = (BoxCollider2D)gameObject.GetComponent<Collider2D>();
        piecePrefab = (GameObject)Resources.Load("BuildingPiece");
        // A second call to Start finds the pieces already built and does not make a second set.
        if (pieces == null)
        {
            PrepareDemolition();
        }
    }

    public void Explode(Damage damage)
    {
        // Debris particle effect
        Vector3 debrisPos = box.bounds.center - new Vector3(0.0f, box.bounds.extents.y);
        GameObject particleInstance;
        if (debrisParticleEffect != null)
        {
            particleInstance = ObjectPool.GetObject(debrisParticleEffect, debrisPos, debrisParticleEffect.transform.rotation);
        }
        else
        {
            particleInstance = ObjectPool.GetObject("BuildingExplosionDebris", debrisPos, Quaternion.Euler(-90.0f, 0.0f, 0.0f));
        }

        particleInstance.GetComponent<Renderer>().sortingLayerName = "BuildingEffects"; // Set the sorting layer for the particle system
        // The pooled effect is handed back after 2 seconds.
        ObjectPool.FreeObject(particleInstance, 2.0f);

        // The blast center is halfway between the hit point and the box center.
        forcePos = (damage.position + box.bounds.center) / 2.0f;

        float dstFactor = 1.5f;

        for (int p = 0; p < pieces.Count; p++)
        {
            BuildingPiece piece = pieces[p];

            // Frees pieces within sqrt(1.5) times the distance from the blast center to the hit
            // point. Example: a hit at (0,0) with box center (4,0) gives a blast center of (2,0)
            // and a squared limit of 4 × 1.5 = 6. Pieces within about 2.45 units of (2,0) come
            // loose.
            if (((Vector3)piece.center - forcePos).sqrMagnitude < (forcePos - damage.position).sqrMagnitude * dstFactor)
            {
                piece.rubble.GetComponent<Rigidbody2D>().isKinematic = false;
            }
        }

        // Forces are applied a frame later, after these pieces have become dynamic.
        StartCoroutine(ThrowPieces());

        // The top-down collapse stops 10% of the height above the bottom, so lower pieces stay
        // standing until the fade removes them.
        manager.collapseEndY = box.bounds.min.y + (box.bounds.size.y * 0.1f);
        manager.gameObject.SetActive(true);
        manager.StartCollapse();

        if (explosionPrefab != null)
        {
            StartCoroutine(Explosions(damage.position));
        }
    }

    IEnumerator Explosions(Vector3 startPos)
    {
        Bounds bounds = box.bounds;
        Vector3 explosionPos = startPos;
        Quaternion rotation = Quaternion.identity;

        int totalExplosions = numberOfExplosions;
        // Integer Random.Range excludes its maximum, so with 3 and 2 this gives 3 or 4 explosions.
        totalExplosions += UnityEngine.Random.Range(0, maxAddedExplosions);
        int i = 0;

        while (i < totalExplosions)
        {
            // The first explosion is at the hit point; the others land at random spots inside the
            // bounds captured when the coroutine began.
            ObjectPool.GetObject(explosionPrefab, explosionPos, rotation);
            yield return new WaitForSeconds(explosionInterval);

            explosionPos.x = UnityEngine.Random.Range(bounds.min.x, bounds.max.x);
            explosionPos.y = UnityEngine.Random.Range(bounds.min.y, bounds.max.y);

            i++;
        }
    }

    IEnumerator ThrowPieces()
    {
        yield return null;

        for (int i = 0; i < pieces.Count; i++)
        {
            BuildingPiece p = pieces[i];
            if (p.rubble.GetComponent<Rigidbody2D>().isKinematic == false)
            {
                Vector2 dir = (p.center - (Vector2)box.bounds.center).normalized;
                // The upward bias is added after normalizing, so the push tilts upward and is a
                // little stronger than explosionForce.
                dir.y += 0.25f;
                p.rubble.GetComponent<Rigidbody2D>().AddForceAtPosition(dir * explosionForce, forcePos, ForceMode2D.Impulse);
            }
        }
    }

    void PrepareDemolition()
    {
        // Createthe demolition rubble material
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        // One copied material is shared by every piece, so BuildingPieceManager's fade changes all
        // of them at once.
        rubbleMaterial = new Material(sr.material);
        rubbleMaterial.mainTexture = sr.sprite.texture;
        rubbleMaterial.color = rubbleTint;

        // Create a new object that will manage the pieces
        GameObject managerInstance = new GameObject("BuildingPieceManager");
        manager = managerInstance.AddComponent<BuildingPieceManager>();
        manager.rubbleMaterial = rubbleMaterial;

        // Get the regions
        var regions = VoronoiGenerator.GetRegions(numberOfPieces, box.bounds);

        // Create the pieces
        pieces = new List<BuildingPiece>(regions.Count);
        CreateRegions(regions, manager);

        // Only a destroyer made while the level warms up waits for the first Playing; one made
        // during play (a cage door, a respawned target) hides its pieces at once.
        if (GameController.instance.gameState == GameState.Prewarming)
            Events.instance.AddListener <GameStateChangedEvent>(OnStateChanged);
        else
            manager.gameObject.SetActive(false);
    }

    // game state changes
    public void OnStateChanged(GameStateChangedEvent e)
    {
        if (e.state == GameState.Playing)
        {
            // Hides the prepared pieces once play begins and stops listening, so this happens
            // once.
            manager.gameObject.SetActive(false);
            Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
        }
    }

    void CreateRegions(List<VoronoiRegion> regions, BuildingPieceManager manager)
    {
        SpriteRenderer sr = (SpriteRenderer)GetComponent<Renderer>();

        // Get the size of the sprite in the texture
        Rect texRect = sr.sprite.textureRect;
        // The sprite's share of its texture. Example: a 256-pixel-wide rect in a 1024-pixel
        // texture gives 0.25.
        float sizeInTextureX = texRect.width / sr.sprite.texture.width;
        float sizeInTextureY = texRect.height / sr.sprite.texture.height;
        Vector2 texOffset = new Vector2(texRect.x / sr.sprite.texture.width, texRect.y / sr.sprite.texture.height);

        for (int i = 0; i < regions.Count; i++)
        {
            int nPoints = regions[i].points.Count;
            Vector3[] vertices = new Vector3[nPoints];
            Vector2[] uvs = new Vector2[nPoints];
            // Fan triangulation: a region of n points gives n-2 triangles, so 5 points give
            // (0,1,2), (0,2,3), (0,3,4). This relies on each region being convex, as Voronoi cells
            // are.
            int[] triangles = new int[(nPoints - 2) * 3];

            int tri = 0;
            for (int j = 1; j < nPoints - 1; j++)
            {
                triangles[tri++] = 0;
                triangles[tri++] = j;
                triangles[tri++] = j + 1;
            }

            // The region center's offset from the sprite's lower-left corner, converted to UV
            // below. Region points are taken relative to this center.
            Vector2 uvBase = (Vector2)box.bounds.min - (Vector2)sr.bounds.min + regions[i].center;
            // UV per world unit. Example: 0.25 of the texture across a 4-unit-wide sprite gives
            // 0.0625 per unit.
            float uvPerUnitX = sizeInTextureX / sr.bounds.size.x;
            float uvPerUnitY = sizeInTextureY / sr.bounds.size.y;
            uvBase.x *= uvPerUnitX;
            uvBase.y *= uvPerUnitY;

            // set vertices and uvs
            for (int j = 0; j < nPoints; j++)
            {
                Vector2 local = regions[i].points[j];
                vertices[j] = local;

                Vector2 uv = local;
                uv.x *= uvPerUnitX;
                uv.y *= uvPerUnitY;
                // texOffset moves the UVs into the sprite's rectangle inside the texture.
                uv += uvBase + texOffset;

                uvs[j] = uv;
            }

            // Each piece is placed at its region center, measured from the box's lower-left
            // corner.
            GameObject newPiece = ObjectPool.GetObject(piecePrefab, box.bounds.min + (Vector3)regions[i].center, Quaternion.identity);
            newPiece.transform.parent = manager.transform;

            // Configure the mesh
            MeshFilter mf = newPiece.GetComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uvs;
            Vector3[] normals = new Vector3[mesh.vertices.Length];
            for (int n = 0; n < mesh.vertices.Length; n++)
            {
                // Normals face the camera along -z.
                normals[n] = new Vector3(0.0f, 0.0f, -1.0f);
            }
            mesh.normals = normals;
            mesh.Optimize();
            mf.mesh = mesh;

            // Configure the material
            MeshRenderer mr = newPiece.GetComponent<MeshRenderer>();
            mr.sharedMaterial = rubbleMaterial;
            mr.sortingLayerName = sr.sortingLayerName;
            mr.sortingOrder = sr.sortingOrder;

            // Configurethe information about the piece
            BuildingPiece bp;
            bp.center = regions[i].center + (Vector2)box.bounds.min;
            bp.rubble = newPiece;
            // Kinematic pieces hold still until Explode or the collapse sweep makes them dynamic.
            bp.rubble.GetComponent<Rigidbody2D>().isKinematic = true;
            pieces.Add(bp);
        }

        // The manager and this destroyer share this one list.
        manager.pieces = pieces;
    }
}
