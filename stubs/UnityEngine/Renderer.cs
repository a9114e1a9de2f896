// Stand-in for the Unity engine (UnityEngine): renderers. Nothing is drawn; they hold what the scripts set.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material _material;
		private bool _instanced;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		/// <summary>
		/// Visibility here is only enabled plus active in the hierarchy, whereas Unity's isVisible
		/// means that some camera renders it.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		/// <summary>
		/// With no geometry, the bounds are an empty box at the object's position; Unity's come
		/// from what is drawn.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds( transform.position, Vector3.zero ); } }

		/// <summary>
		/// Rotation is ignored, so a rotated object keeps its unrotated box, whereas Unity encloses
		/// the rotated one.
		/// </summary>
		internal Bounds WorldBounds( Bounds local )
		{
			return new Bounds( transform.position + Vector3.Scale( local.center, transform.lossyScale ), Vector3.Scale( local.size, transform.lossyScale ) );
		}

		public Material sharedMaterial { get { return _material; } set { _material = value; _instanced = false; } }

		public Material material
		{
			get
			{
				if( !_instanced && _material != null )
				{
					_material = new Material( _material );
					_instanced = true;
				}
				return _material;
			}
			set { _material = value; _instanced = true; }
		}
	}

	public sealed class MeshRenderer : Renderer
	{
	}

	public sealed class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public override Bounds bounds { get { return sharedMesh != null ? WorldBounds( sharedMesh.bounds ) : base.bounds; } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public override Bounds bounds { get { return sprite != null ? WorldBounds( new Bounds( new Vector3( sprite.rect.width * 0.5f - sprite.pivot.x, sprite.rect.height * 0.5f - sprite.pivot.y, 0f ) / sprite.pixelsPerUnit, new Vector3( sprite.rect.width, sprite.rect.height, 0f ) / sprite.pixelsPerUnit ) ) : base.bounds; } }
	}

	public sealed class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public int positionCount { get { return _positions.Length; } set { System.Array.Resize( ref _positions, value ); } }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public void SetPosition( int index, Vector3 position ) { _positions[index] = position; }
		public Vector3 GetPosition( int index ) { return _positions[index]; }
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public void Clear() { }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderer() { sharedMaterial = new Material( Shader.Find( "Particles/Default" ) ); }
	}
}
