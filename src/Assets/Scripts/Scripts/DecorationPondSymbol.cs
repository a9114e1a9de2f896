/*
 * Places one pond symbol on a circle inside the pond and switches its sprite and effects between
 * off and on. Initialise parents it under the symbol holder and creates the child sprite only
 * once. It reloads the sprite when needed, then leaves the object and particles hidden with the
 * animator's Activate flag cleared. ShowSymbol only re-enables the object. Activate swaps to the
 * on sprite, starts the particles and sets the animator flag.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class DecorationPondSymbolClass : EasyMonoBehaviour 
{
	[SerializeField] private GameObject _particleSystemHolder;
	[SerializeField] private ParticleSystem _particleSystem1;
	[SerializeField] private ParticleSystem _particleSystem2;

	private Animator _anim;
	private bool _particlePrewarmed;
	private GameObject _symbol;
	private SpriteRenderer _symbolRenderer;
	private int _symbolIndex;
	
	public void Initialise( int inSymbolIndex, bool inActivated, Vector3 inPortalPosition )
	{
		_anim = GetComponent<Animator>();
		_symbolIndex = inSymbolIndex;

		Transform holder = PondClass.Obj.GetHolder( PondClass.eHolder.Symbol ).transform;

		if( transform.parent != holder )
		{
			transform.SetParent( holder );
		}

		transform.localPosition = inPortalPosition;

		// The child sprite and its renderer are created only on the first call, so Initialise can
		// be repeated on the same object.
		if( _symbol == null )
		{
			_symbol = new GameObject( "symbol" );
			_symbol.transform.SetParent( transform );
			_symbol.transform.localPosition = new Vector3( 0, 7, 0);
			_symbol.transform.localScale = new Vector3( 1, 1, 1);
			_symbol.SetActive( true );
		}

		if( _symbolRenderer == null )
		{
			_symbolRenderer = _symbol.AddComponent<SpriteRenderer>();
			_symbolRenderer.SetAlpha( 1.0f );
		}

		// currentState is the opposite of the target. For an activated symbol, the sprite is
		// replaced only if it is missing or ends in "off".
		string currentState = inActivated ? "off" : "on";
		string newState		= inActivated ? "on" : "off";

		if( _symbolRenderer.sprite == null || _symbolRenderer.sprite.name.EndsWith( currentState ) )
		{
			// Symbol index 0 loads "Symbol1on" or "Symbol1off".
			Sprite symbolSprite = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Symbol" + ( _symbolIndex + 1 ).ToString() + newState, false );
			_symbolRenderer.sprite = symbolSprite;
		}

		_particleSystemHolder.gameObject.SetActive( false );

		gameObject.SetActive( false );

		if (_anim != null && _anim.isInitialized)
		{
			_anim.SetBool("Activate", false);
		}

		// Passing 1 turns prewarm off, so OnEnable does not set the Activate flag after
		// Initialise.
		PrewarmParticles(1);
	}

	public static Vector3 GetPortalPosition( int inSymbolIndex, float symbolAngle )
	{
		// Sits 80 units inside the pond radius for this index; the angle is in radians because it
		// goes through Mathf.Cos and Mathf.Sin.
		float distFromPondCenter = PondClass.WORLD_RADII[inSymbolIndex] - 80;
		float x = distFromPondCenter * Mathf.Cos( symbolAngle );
		float y = distFromPondCenter * Mathf.Sin( symbolAngle );
		float z = 0;

		return new Vector3( x, y, z );
	}

	public void ShowSymbol()
	{
		gameObject.SetActive(true);
	}

	public void Activate()
	{
		Sprite symbolSprite = AssetBundles.AssetBundleManager.LoadSprite( "zkpond", "Symbol" + ( _symbolIndex + 1 ).ToString() + "on", false );

		_symbolRenderer.sprite = symbolSprite;

		_particleSystemHolder.gameObject.SetActive( true );

		if (_anim != null && _anim.isInitialized)
		{
			_anim.SetBool("Activate", true);
		}
	}

	public void PrewarmParticles( int active)
	{
		ParticleSystem.MainModule main1 = _particleSystem1.main;
		ParticleSystem.MainModule main2 = _particleSystem2.main;

		// Only 0 turns prewarm on; any other value turns it off.
		if (active == 0)
		{
			_particlePrewarmed = true;
			main1.prewarm = _particlePrewarmed;
			main2.prewarm = _particlePrewarmed;
		}
		else
		{
			_particlePrewarmed = false;
			main1.prewarm = _particlePrewarmed;
			main2.prewarm = _particlePrewarmed;
			
		}
	}

	private void OnEnable()
	{
		// Sets the Activate flag only when the particles are prewarmed.
		if (_anim != null && _anim.isInitialized && _particlePrewarmed)
		{
			_anim.SetBool("Activate", true);
		}
	}

}
