/*
 * Builds one flat quad centred on the object and scrolls its texture window with a target
 * position. Awake gives both textures to the shared material, then calls Generate, which needs the
 * MeshFilter fetched first. Generate sizes the quad and its UV window from _gradientWidth and
 * _gradientHeight in units of TEXTURE_LENGTH, and keeps the starting UVs in _baseUVs. FrameUpdate
 * adds its offset to those base UVs, not to the previous frame's, so offsets never pile up.
 */
using UnityEngine;
using AssetBundles;

public class SpaceGradient : EasyMonoBehaviour
{
	[SerializeField]
	private float _gradientWidth;
    [SerializeField]
    private float _gradientHeight;

    private const float TEXTURE_LENGTH = 6180f;

	private const int NUM_ROWS = 2;
	private const int NUM_COLUMNS = 2;
	
	private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    private Vector2[] _baseUVs;
    private Vector2[] _tempUVs;
	
	private void Awake()
    {
		_meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();
        // sharedMaterial is the material asset itself, so these textures reach every renderer that
        // shares it.
        _meshRenderer.sharedMaterial.SetTexture("_GradientTex", AssetBundleManager.LoadAsset<Texture>("zk2_dragonrealm", "SpaceGradient"));
        _meshRenderer.sharedMaterial.SetTexture("_MainTex", AssetBundleManager.LoadAsset<Texture>("zk2_dragonrealm", "SpaceCaustic"));

		Generate ();
	}
	
	private void Generate ()
    {
		Mesh mesh = new Mesh();
        _meshFilter.mesh = mesh;

		// Compute starting coordinates first.
		float halfWidth = _gradientWidth / 2f;
		float halfHeight = _gradientHeight / 2f;

		float xSize = _gradientWidth / (NUM_COLUMNS - 1);
		float ySize = _gradientHeight / (NUM_ROWS - 1);
		
		Vector3[] vertices = new Vector3[ NUM_ROWS * NUM_COLUMNS ];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] uvs = new Vector2[vertices.Length];

		// 3090 is half of TEXTURE_LENGTH, so the UV window is centred on 0.5; a width of 1000
		// gives u from (3090-500)/6180 ≈ 0.419 to 0.419 + 1000/6180 ≈ 0.581.
		float xTexCoord = 3090f;
		float yTexCoord = 3090f;

		float startXTexCoordPos = (xTexCoord - halfWidth) / TEXTURE_LENGTH;
		float startYTexCoordPos = (yTexCoord - halfHeight) / TEXTURE_LENGTH;

		// Then proceed to set actual vertices.
		for (int yCounter = 0; yCounter < NUM_ROWS; yCounter++)
		{
			for (int xCounter = 0; xCounter < NUM_COLUMNS; xCounter++)
            {
                // Row-major index: the top row gets 0 and 1, the bottom row 2 and 3.
                int vectorIndex = yCounter * 2 + xCounter;

                float vertexXPos = xCounter * xSize - halfWidth;
				// Row 0 lands at +halfHeight and row 1 at -halfHeight, so rows run from top to
				// bottom.
				float vertexYPos = _gradientHeight - yCounter * ySize - halfHeight;

                vertices[vectorIndex].Set( vertexXPos, vertexYPos, 0 );
                normals[vectorIndex] = -Vector3.forward;

				float xTexCoordPos = xCounter * 1f;
				xTexCoordPos *= _gradientWidth / TEXTURE_LENGTH;
				xTexCoordPos += startXTexCoordPos;

				// Row 0 gets the higher v, matching its higher vertex position.
				float yTexCoordPos = 1f - yCounter * 1f;
				yTexCoordPos *= _gradientHeight / TEXTURE_LENGTH;
				yTexCoordPos += startYTexCoordPos;

                uvs[vectorIndex].Set( xTexCoordPos, yTexCoordPos );
			}
		}

		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;

		_baseUVs = uvs;
		
		// Generate the mesh triangles.
		int numOfTriangles = (NUM_ROWS - 1) * (NUM_COLUMNS - 1) * 2;
		int[] triangles = new int[numOfTriangles * 3];
		for (int y = 0; y < NUM_ROWS - 1; y++)
		{
			for (int x = 0; x < NUM_COLUMNS - 1; x++)
			{
				int triangleIndex = y * 6 * (NUM_COLUMNS - 1) + x * 6;

				// With one cell the triangles are (0,1,2) and (2,1,3), splitting the quad along
				// its top-right to bottom-left diagonal.
				triangles[triangleIndex] = x + y * NUM_COLUMNS;
				triangles[triangleIndex + 1] = x + y * NUM_COLUMNS + 1;
				triangles[triangleIndex + 2] = x + (y + 1) * NUM_COLUMNS;
				
				triangles[triangleIndex + 3] = x + (y + 1) * NUM_COLUMNS;
				triangles[triangleIndex + 4] = x + y * NUM_COLUMNS + 1;
				triangles[triangleIndex + 5] = x + (y + 1) * NUM_COLUMNS + 1;
			}
		}

		mesh.triangles = triangles;
	}

    public void FrameUpdate(float inElapsedSeconds, int inTicks, Vector2 inTarget)
    {
        x = inTarget.x;
        y = inTarget.y;

        // A target of (618, 0) shifts every u by 0.1 and leaves v as it was.
        float uOffset = x / TEXTURE_LENGTH;
        float vOffset = y / TEXTURE_LENGTH;

        // Mesh.uv returns a copy, so the edited array must be assigned back before the change
        // shows.
        _tempUVs = _meshFilter.mesh.uv;

        int vectorIndex;

        for (int yCounter = 0; yCounter < NUM_ROWS; yCounter++)
        {
            for (int xCounter = 0; xCounter < NUM_COLUMNS; xCounter++)
            {
                vectorIndex = yCounter * 2 + xCounter;

                _tempUVs[vectorIndex].Set(_baseUVs[vectorIndex].x + uOffset, _baseUVs[vectorIndex].y + vOffset);
            }
        }

        _meshFilter.mesh.uv = _tempUVs;
    }
}
