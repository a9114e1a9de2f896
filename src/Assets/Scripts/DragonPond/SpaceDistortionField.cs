/*
 * Builds a flat 450x450 quad mesh centred on this object and textures it with "SpaceDistortion"
 * from the "zk2_dragonrealm" asset bundle. Awake caches the mesh components, sets the texture, and
 * calls Generate once. Generate lays out a 2x2 vertex grid with normals and UVs, then joins the
 * cells into two triangles. FrameUpdate copies the target coordinates into the inherited x and y.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;

public class SpaceDistortionField : EasyMonoBehaviour {
    private const float DISTORTION_FIELD_SIZE = 450.0f;
    private const float VERTICLE_OFFSET = 0f;
    private const int NUM_ROWS = 2;
    private const int NUM_COLUMNS = 2;

    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    private void Awake() {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();
        // sharedMaterial changes the material asset itself, so every renderer using that material
        // gets this texture.
        _meshRenderer.sharedMaterial.SetTexture("_MainTex", AssetBundleManager.LoadAsset<Texture>("zk2_dragonrealm", "SpaceDistortion"));
        Generate();
    }

    private void Generate() {
        Mesh mesh = new Mesh();
        _meshFilter.mesh = mesh;

        // Subtracting half the size centres the quad, so vertices span -225 to 225 on both axes.
        float origin = DISTORTION_FIELD_SIZE / 2;
        // With only two vertices per side, one grid cell covers the whole field.
        float squareSize = DISTORTION_FIELD_SIZE;

        const int totalVertices = NUM_ROWS * NUM_COLUMNS;
        Vector3[] vertices = new Vector3[totalVertices];
        Vector3[] normals = new Vector3[vertices.Length];
        Vector2[] uv2d = new Vector2[vertices.Length];

        for(int i = 0; i < NUM_ROWS; i++) {
            for(int j = 0; j < NUM_COLUMNS; j++) {
                // Row-major index with NUM_ROWS as the stride, which equals NUM_COLUMNS here. For
                // example, i=1 and j=0 gives index 2 at (-225, -225), because y = (450 - 450) -
                // 225.
                int index = i * NUM_ROWS + j;
                float x = (j * squareSize) - origin;
                float y = (DISTORTION_FIELD_SIZE - (i * squareSize)) - origin;
                vertices[index].Set(x, y, VERTICLE_OFFSET);
                // Normals point along -Z, toward a camera looking down +Z.
                normals[index] = -Vector3.forward;
                float u = j / ((NUM_ROWS - 1) / 1f);
                // u runs 0 to 1 across the columns, and v is flipped so that the top row (i=0)
                // gets v=1.
                float v = 1 - (i / ((NUM_ROWS - 1) / 1f));
                uv2d[index].Set(u, v);
            }
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv2d;

        // One cell gives 2 * 1 * 1 = 2 triangles, which is 6 indices.
        int totalTriangles = 2 * (NUM_ROWS - 1) * (NUM_COLUMNS - 1);
        int[] triangles = new int[totalTriangles * 3];

        for(int row = 0; row < (NUM_ROWS - 1); row++) {
            for(int column = 0; column < (NUM_COLUMNS - 1); column++) {
                int triangleOffset = (row * NUM_ROWS * 3) + (column * 6);
                // The first triangle is vertices 0, 1, 2 (top-left, top-right, bottom-left), and
                // the second is 2, 1, 3, both wound the same way.
                triangles[triangleOffset + 0] = column + (row * NUM_ROWS); 
                triangles[triangleOffset + 1] = column + (row * NUM_ROWS) + 1;
                triangles[triangleOffset + 2] = column + ((row + 1) * NUM_ROWS);
                triangles[triangleOffset + 3] = column + ((row + 1) * NUM_ROWS);
                triangles[triangleOffset + 4] = column + (row * NUM_ROWS) + 1;
                triangles[triangleOffset + 5] = column + ((row + 1) * NUM_ROWS) + 1;
            }
        }

        mesh.triangles = triangles;
    }

    public void FrameUpdate(float inElapsedSeconds, int inTicks, float inTargetX, float inTargetY, float inRotationZ) {
        x = inTargetX;
        y = inTargetY;
    }
}
