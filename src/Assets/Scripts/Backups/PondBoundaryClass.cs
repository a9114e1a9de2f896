/*
 * Builds a flat, ring-shaped pond boundary mesh from a list of radial distance steps and textures
 * it from an asset bundle. Initialise adds the MeshFilter that Generate writes to, so it must run
 * before RunTimeReset. If distances are already set, Initialise generates the mesh at once.
 * RunTimeReset stores the pond index and distances, then rebuilds the mesh.
 */
using UnityEngine;
using AssetBundles;

public class PondBoundaryClass : EasyMonoBehaviour
{
	bool _hasInit;
	int[] _distances;
	int _pondIndex;
	MeshFilter _meshFilter;


	public PondBoundaryClass()
	{
	}


	public void Initialise()
	{
		// Guards against adding a second MeshFilter when this is called again.
		if (!_hasInit) {
			_hasInit = true;
			_meshFilter = gameObject.AddComponent <MeshFilter> ();
			if (_distances != null) {
				Generate ();
			}
			MeshRenderer meshRenderer = gameObject.GetComponent <MeshRenderer> ();
			meshRenderer.sharedMaterial.SetTexture ("_MainTex", BoundaryTexture);
		}
	}


	protected virtual Texture BoundaryTexture {
		get {
			return AssetBundleManager.LoadAsset<Texture> ("zkpond", "PondBoundary", false);
		}
	}
	
	
	public void RunTimeReset (int inPondIndex, int[] inDistances)
	{
		_pondIndex = inPondIndex;
		_distances = inDistances;
		scaleXY = 1f;
		Generate ();
	}


	void Generate ()
	{
		float total = 0f;

		// Each ring's radius is the running sum of the distances, so {2,3,5} gives rings of radius
		// 2, 5 and 10. At least one entry is needed because the last entry is read below.
		int dnum = _distances.Length;
		float[] dists = new float[dnum];
		for (int i=0; i<dnum; i++) {
			total += _distances [i];
			dists [i] = total;
		}

		// Generate the mesh.
		Mesh m = new Mesh();
		_meshFilter.mesh = m;
		
		int v = 0, n =  100;
		Vector3[] verts = new Vector3[dnum*n] ;
		Vector3[] normals = new Vector3[verts.Length];
		Vector2[] uvs = new Vector2[verts.Length];
		float maxd = _distances[_distances.Length-1];
		
		// create verts:
		float u, degs, r;
		float uval = 0.5f;
		for (int k=0; k<dnum; k++) {
			r = dists[k];
			u = ((float)(r - _distances[0])) / maxd;
			for (int i=0; i<n; i++) {
				degs = i * ((2f*Mathf.PI)/n);
				verts[v].Set(r*Mathf.Cos(degs), r*Mathf.Sin(degs), 0f);
				normals[v] = -Vector3.forward;
				uvs[v] = new Vector2(uval, u);
				v++;
			}
		}
		m.vertices = verts;
		m.normals = normals;
		m.uv = uvs;
		
		// create tris:
		int tnum = (dnum-1) * n * 2;
		int[] triangles = new int[tnum*3];
		v = 0;
		for (int j=1; j<dnum; j++) {
			int i;
			for (i=0; i<n-1; i++) {
				triangles[v++] = i+ (j-1)*n ;
				triangles[v++] = i+j*n ;
				triangles[v++] = i+1+j*n ;
				triangles[v++] = i+ (j-1)*n ;
				triangles[v++] = i+1+j*n ;
				triangles[v++] = i+1+(j-1)*n ;
			}
			triangles[v++] = i+ (j-1)*n ;
			triangles[v++] = i+j*n ;
			triangles[v++] = j*n ;
			triangles[v++] = i+ (j-1)*n ;
			triangles[v++] = j*n ;
			triangles[v++] = (j-1)*n ;
		}
		m.triangles = triangles;
	}

	
	public void ExpandBoundary()
	{
	}


	public int PondIndex
	{
		get { return _pondIndex; }
	}
}
