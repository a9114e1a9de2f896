/*
 * Keeps a pool of bubble particles around a moving fish by writing particle positions directly
 * each frame. Initialise must run first: it caches the screen size and bubble depth, loads the
 * bubble texture and sizes three parallel arrays to the system's maximum particle count. The first
 * FrameUpdate that finds live particles scatters them around the fish. Later frames shift each
 * bubble against the fish's movement, scaled by its depth for parallax, plus its own small drift.
 * A bubble that strays more than 80% of a screen dimension from the fish is respawned.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class BubblesManagerClass
{
	private ParticleSystem				_bubbleParticleSystem;
	private ParticleSystem.Particle[]	_particleArray;
	private float[] _horizontalFlow;
	private float[] _verticalFlow;

	private const float BUBBLE_MAX_SIZE = 5.0f;
	private const float SCALE_MIN = 0.1f;
	private const float SCALE_MAX = 0.9f;
	private const float ALPHA_MIN = 0.7f;
	private const float ALPHA_MAX = 0.9f;
	private const float PARALLAX_RATIO = 0.5f;
	private const float NO_SPAWN_ZONE_THRESHOLD = 0.8f;

	private float				_fishPositionX = 0;
    private float                _fishPositionY = 0;

	/// <summary>
	/// Static, so these limits are shared by every instance; Initialise and
	/// UpdateMaxDistanceFromGenerator both recompute them.
	/// </summary>
	private static float		_maxDistanceFromFishX;
    private static float        _maxDistanceFromFishY;

    private bool				_initialisedBubblePositionsOnFirstFrame = false;

	private float				_screenWidth = 0;
    private float               _screenHeight = 0;

	private float				_bubbleZPosition = 0;
	/// <summary>
	/// When true, a respawned bubble whose random spot lands near the centre is placed at the tail
	/// offset instead.
	/// </summary>
	private bool _respawnFromCenterAllowed = true;

    /////////////////////////////////////////////////////////////////////
    // Constructor, destructor
    /////////////////////////////////////////////////////////////////////
    public BubblesManagerClass()
	{
	}

	public void Initialise( ParticleSystem inParticles, bool inHasFishNoSpawnUnder = true )
	{
		_bubbleParticleSystem = inParticles;
		_bubbleZPosition = _bubbleParticleSystem.transform.position.z;
		_respawnFromCenterAllowed = inHasFishNoSpawnUnder;
		
		_screenWidth = DeviceDetailsClass.Obj.InternalWidth;
        _screenHeight = DeviceDetailsClass.Obj.InternalHeight;

        ParticleSystemRenderer renderer = _bubbleParticleSystem.GetComponent<ParticleSystemRenderer>();

		renderer.material.mainTexture = AssetBundles.AssetBundleManager.LoadAsset<Texture>( "zkassets", "BubbleParticle", false );

		_maxDistanceFromFishX = _screenWidth * NO_SPAWN_ZONE_THRESHOLD;
        _maxDistanceFromFishY = _screenHeight * NO_SPAWN_ZONE_THRESHOLD;

        // All three arrays are indexed by particle slot and have one entry per possible particle.
        _particleArray = new ParticleSystem.Particle[_bubbleParticleSystem.main.maxParticles];
        _horizontalFlow = new float[_bubbleParticleSystem.main.maxParticles];
        _verticalFlow = new float[_bubbleParticleSystem.main.maxParticles];
    }

	private void resetBubble(int inBubbleIndex, bool inIsNewBubble, float inTailPositionX = 0.0f, float inTailPositionY = 0.0f )
    {
        float normalizedBubbleX;
        float normalizedBubbleY;
        // The random depth drives both alpha and size: 0 gives alpha 0.7 and size 5 × 0.1 = 0.5,
        // while 1 gives alpha 0.9 and size 4.5.
        float zPosition = Random.value; // 0 is in the foreground, 1 is in the background
        // Picks a normalized offset in [-0.8, 0.8] on each axis; it is scaled by the screen size
        // below unless the tail case applies.
        normalizedBubbleX = Random.Range(-NO_SPAWN_ZONE_THRESHOLD, NO_SPAWN_ZONE_THRESHOLD);
        normalizedBubbleY = Random.Range(-NO_SPAWN_ZONE_THRESHOLD, NO_SPAWN_ZONE_THRESHOLD);

		// Example: an offset of (0.3, -0.4) lies inside ±0.5, so a respawned bubble goes to the
		// tail. An offset of (0.6, 0.1) is instead scaled to 0.6 × width.
		if( inIsNewBubble == false && _respawnFromCenterAllowed && Mathf.Abs(normalizedBubbleX) < 0.5f  && Mathf.Abs(normalizedBubbleY) < 0.5f )
		{
			// Tail values are used as raw offsets from the fish and are not scaled by the screen
			// size.
			normalizedBubbleX = inTailPositionX;
			normalizedBubbleY = inTailPositionY;
		}
		else
		{
			normalizedBubbleX *= _screenWidth;
			normalizedBubbleY *= _screenHeight;
		}

        _particleArray[inBubbleIndex].position = new Vector3(normalizedBubbleX + _fishPositionX, normalizedBubbleY + _fishPositionY, zPosition + _bubbleZPosition);
        _particleArray[inBubbleIndex].startColor = new Color(255, 255, 255, Mathf.Lerp(ALPHA_MIN, ALPHA_MAX, zPosition));
        _particleArray[inBubbleIndex].startSize = BUBBLE_MAX_SIZE * Mathf.Lerp(SCALE_MIN, SCALE_MAX, zPosition);
        // Sets a per-bubble drift in [-0.1, 0.1], subtracted every frame on top of parallax.
        _horizontalFlow[inBubbleIndex] = Random.Range(-0.1f, 0.1f);
        _verticalFlow[inBubbleIndex] = Random.Range(-0.1f, 0.1f);
    }

	public void FrameUpdate( float inFishPositionX, float inFishPositionY, float inFishDistanceOffsetX, float inFishDistanceOffsetY, float inTailPositionX = 0.0f, float inTailPositionY = 0.0f )
    {
        _fishPositionX = inFishPositionX;
        _fishPositionY = inFishPositionY;

		if( _initialisedBubblePositionsOnFirstFrame == false )
		{
			// Fills the array with the live particles and returns how many there are.
			int aliveParticles = _bubbleParticleSystem.GetParticles(_particleArray);

            // If nothing has spawned yet, initialisation is retried on the next frame.
            if (aliveParticles > 0)
            {
                // initially position all bubbles random on screen, then update fishDistanceOffset
                for (int bubbleIndex = 0; bubbleIndex < aliveParticles; ++bubbleIndex)
                {
					resetBubble(bubbleIndex, true);
                }

				_initialisedBubblePositionsOnFirstFrame = true;
				_bubbleParticleSystem.SetParticles(_particleArray, _particleArray.Length);
			}
		}
		else
		{
			// update bubble positions
			for (int bubbleIndex = 0; bubbleIndex < _bubbleParticleSystem.main.maxParticles; ++bubbleIndex)
			{
				Vector3 bubblePosition = _particleArray[bubbleIndex].position;

				// Depth relative to the base is the random 0..1, so with an offset of 10 a depth-1
				// bubble moves 10 × 0.5 × 1 = 5 plus drift, and a depth-0 bubble moves only by its
				// drift.
				bubblePosition.x -= (inFishDistanceOffsetX * PARALLAX_RATIO * (bubblePosition.z - _bubbleZPosition) + _horizontalFlow[bubbleIndex]);
                bubblePosition.y -= (inFishDistanceOffsetY * PARALLAX_RATIO * (bubblePosition.z - _bubbleZPosition) + _verticalFlow[bubbleIndex]);

                float distX = Mathf.Abs(bubblePosition.x - _fishPositionX);
                float distY = Mathf.Abs(bubblePosition.y - _fishPositionY);
                // With a screen width of 1000, a bubble more than 800 units from the fish on x is
                // respawned.
                if (distX > _maxDistanceFromFishX || distY > _maxDistanceFromFishY)
				{
					resetBubble(bubbleIndex, false, inTailPositionX, inTailPositionY );
				}
				else
				{
					_particleArray[bubbleIndex].position = bubblePosition;
				}
			}

			_bubbleParticleSystem.SetParticles(_particleArray, _particleArray.Length);
		}

    }

    /// <summary>
    /// Pushes the stored positions back to the particle system, but only after the first-frame
    /// scatter has happened.
    /// </summary>
    public void SetBubbles()
    {
        if (_initialisedBubblePositionsOnFirstFrame == true)
        {
            _bubbleParticleSystem.SetParticles(_particleArray, _particleArray.Length);
        }
    }

    /// <summary>
    /// Uses the cached screen size and scatters every slot as a new bubble; the positions reach the
    /// particle system only on the next FrameUpdate or SetBubbles.
    /// </summary>
    public void UpdateMaxDistanceFromGenerator()
    {
        _maxDistanceFromFishX = _screenWidth * NO_SPAWN_ZONE_THRESHOLD;
        _maxDistanceFromFishY = _screenHeight * NO_SPAWN_ZONE_THRESHOLD;
        // initially position all bubbles random on screen, then update fishDistanceOffset
        for (int bubbleIndex = 0; bubbleIndex < _bubbleParticleSystem.main.maxParticles; ++bubbleIndex)
        {
            resetBubble(bubbleIndex, true);
        }
    }
}
