using UnityEngine;
using AssetBundles;

/// <summary>
/// Keeps the star particles within a box around the dragon. Nothing updates until Initialise and
/// then ShowStars have been called.
/// </summary>
public class StarsManagerClass
{
    private ParticleSystem _starsParticleSystem;
    private ParticleSystem.Particle[] _particleArray;
    private float[] _twinkleState;

    private const float STAR_MAX_SIZE = 5f;

    private const float SCALE_MIN = 0.5f;
    private const float SCALE_MAX = 0.9f;

    private const float ALPHA_MIN = 0.7f;
    private const float ALPHA_MAX = 0.9f;

    /// <summary>
    /// Stars sit at z = STAR_Z_OFFSET + depth, with depth in 0..1. Subtracting the offset recovers
    /// the depth that drives size, alpha and twinkling.
    /// </summary>
    private const float STAR_Z_OFFSET = 590f;

    /// <summary>
    /// Stars spawn within ±0.8 screen sizes of the dragon, and are respawned once beyond that on
    /// either axis.
    /// </summary>
    private const float NO_SPAWN_ZONE_THRESHOLD = 0.8f;

    private float _maxDistanceFromDragonX;
    private float _maxDistanceFromDragonY;

    private float _screenWidth;
    private float _screenHeight;

    private float _halfScreenWidth;
    private float _halfScreenHeight;

    private bool _initialisedStarPositionsOnFirstFrame;
    private bool _showStars;            // Used to toggle the stars appearing or not. Show Initially false in case Wallpapering

    private Color _tempColor = new Color(1, 1, 1, 1);

    public void Initialise(GameObject inStarsHolder, float inScreenWidth, float inScreenHeight)
    {
        _starsParticleSystem = inStarsHolder.GetComponent<ParticleSystem>();
        _screenWidth = inScreenWidth;
        _screenHeight = inScreenHeight;

        // Assign the bubble particle texture
        ParticleSystemRenderer zenPondBubbleRenderer = _starsParticleSystem.GetComponent<ParticleSystemRenderer>();
        zenPondBubbleRenderer.material.mainTexture = AssetBundleManager.LoadAsset<Texture>("zkassets", "BubbleParticle");

        _halfScreenWidth = _screenWidth;
        _halfScreenHeight = _screenHeight;
        // Example: a 1920-wide screen keeps stars within 1536 units of the dragon on x.
        _maxDistanceFromDragonX = _screenWidth * NO_SPAWN_ZONE_THRESHOLD;
        _maxDistanceFromDragonY = _screenHeight * NO_SPAWN_ZONE_THRESHOLD;
    }

    public void RuntimeReset()
    {
        ParticleSystem.EmissionModule emission = _starsParticleSystem.emission;
        emission.enabled = false;
        // With emission off, the system stays empty until ShowStars enables it again.
        _starsParticleSystem.Clear();

        // Forces the particle and twinkle arrays to be rebuilt on the next shown frame.
        _initialisedStarPositionsOnFirstFrame = false;
        _showStars = false;
    }

    public void ShowStars()
    {
        // EmissionModule is a struct view onto the system, so setting it through a local copy
        // still changes the system.
        if (!_starsParticleSystem.emission.enabled)
        {
            ParticleSystem.EmissionModule emission = _starsParticleSystem.emission;
            emission.enabled = true;
        }

        _showStars = true;
    }

    /// <summary>
    /// Resets the position and size of a star
    /// </summary>
    /// <param name="inStarIndex">Index of the star to reset</param>
    /// <param name="isNewStar"></param>
    /// <param name="inDragonPosX">Position of the Dragon on the X axis</param>
    /// <param name="inDragonPosY">Position of the Dragon on the Y axis</param>
    private void ResetStar(int inStarIndex, bool isNewStar, float inDragonPosX, float inDragonPosY)
    {
        // One random value sets depth, size and alpha together, so nearer stars are consistently
        // bigger and more opaque.
        float rand = Random.value;

        // Randomise the x and y positions within a buffer zone
        float ranX = Random.Range(-NO_SPAWN_ZONE_THRESHOLD, NO_SPAWN_ZONE_THRESHOLD);
        float ranY = Random.Range(-NO_SPAWN_ZONE_THRESHOLD, NO_SPAWN_ZONE_THRESHOLD);

        // Set the star's position, centering it around the Dragon
        _particleArray[inStarIndex].position = new Vector3( ranX * _screenWidth  + inDragonPosX,
                                                            ranY * _screenHeight + inDragonPosY,
                                                            rand + STAR_Z_OFFSET );

        // Set the newly reset star's to make it look like other stars ('rand' is the "distance" away ("0 = farthest" - "1 = closest")).
        _particleArray[inStarIndex].startSize = STAR_MAX_SIZE * Mathf.Lerp(SCALE_MIN, SCALE_MAX, rand);
        _particleArray[inStarIndex].startColor = new Color(255, 255, 255, Mathf.Lerp(ALPHA_MIN, ALPHA_MAX, rand));

        // Twinkle state 0 means idle at full alpha. A respawned star gets state 1 and alpha 0, so
        // it fades in instead of popping in.
        if (isNewStar)
        {
            // Make newly created stars start in full twinkle mode...
            _twinkleState[inStarIndex] = 0;
            _tempColor.a = 1;
        }
        else
        {
            // ...and stop the rest from twinkling after recently being reset.
            _twinkleState[inStarIndex] = 1f;
            _tempColor.a = 0;
        }

        _particleArray[inStarIndex].startColor = _tempColor;
    }

    public void FrameUpdate(float inDragonPositionX, float inDragonPositionY, float inElaspedSeconds)
    {
        if (_showStars)
        {
            if (!_initialisedStarPositionsOnFirstFrame)
            {
                // The ParticleArray is empty before Updating, so reset positions when it's populated.
                _initialisedStarPositionsOnFirstFrame = true;

                // Both arrays are sized once to maxParticles. Later loops assume maxParticles has
                // not changed since.
                _particleArray = new ParticleSystem.Particle[_starsParticleSystem.main.maxParticles];
                _twinkleState = new float[_starsParticleSystem.main.maxParticles];

                int numberOfAliveParticles = _starsParticleSystem.GetParticles(_particleArray);

                // Reset the alive particles first as new stars.
                for (int inStarIndex = 0; inStarIndex < numberOfAliveParticles; inStarIndex++)
                    ResetStar(inStarIndex, true, inDragonPositionX, inDragonPositionY);
                // Edits made by the following loop reach the particle system only through the next
                // frame's SetParticles.
                _starsParticleSystem.SetParticles(_particleArray, _particleArray.Length);

                // Reset all other particles...
                for (int inStarIndex = 0; inStarIndex < _starsParticleSystem.main.maxParticles; inStarIndex++)
                    ResetStar(inStarIndex, false, inDragonPositionX, inDragonPositionY);
            }
            else
            {
                Vector3 particlePos;
                float starDistanceAwayX;
                float starDistanceAwayY;
                // originalZ is the star's depth, from 0 (far) to 1 (near). Idle stars start a
                // twinkle with chance 0.05 - 0.05 × depth per frame. Example: depth 0.6 gives 2%.
                float originalZ;

                for (int inStarIndex = 0; inStarIndex < _starsParticleSystem.main.maxParticles; inStarIndex++)
                {
                    particlePos = _particleArray[inStarIndex].position;

                    // Measure star's distance from the Dragon.
                    starDistanceAwayX = Mathf.Abs(particlePos.x - inDragonPositionX);
                    starDistanceAwayY = Mathf.Abs(particlePos.y - inDragonPositionY);

                    // If a star falls out of the no-spawn zone, reset it inside the zone.
                    if (starDistanceAwayX > _maxDistanceFromDragonX || starDistanceAwayY > _maxDistanceFromDragonY)
                        ResetStar(inStarIndex, false, inDragonPositionX, inDragonPositionY);
                    else
                    {
                        // If a star falls outside of the Dragon's screen, stop any propagation.
                        if (starDistanceAwayX <= _halfScreenWidth && starDistanceAwayY <= _halfScreenHeight)
                        {
                            // Update the twinkling.
                            originalZ = _particleArray[inStarIndex].position.z - STAR_Z_OFFSET;

                            // State drains at 0.5 × (0.5 + depth) per second: 0.25/s for far stars
                            // and 0.75/s for near ones, so a twinkle from 2 takes 8 s or about 2.7
                            // s.
                            if (_twinkleState[inStarIndex] > 0)
                            {
                                // Deplete the value towards 0 until twinkle is done.
                                _twinkleState[inStarIndex] -= inElaspedSeconds * (0.5f + originalZ) * 0.5f;

                                float sineWave;
                                // An overshoot below zero ends the twinkle at full alpha.
                                if (_twinkleState[inStarIndex] < 0)
                                {
                                    _twinkleState[inStarIndex] = 0;
                                    sineWave = 1;
                                }
                                else
                                {
                                    // Alpha = |state - 1|. Starting from 2, the star fades to 0 at
                                    // state 1 and back to 1 at state 0.
                                    sineWave = Mathf.Abs(_twinkleState[inStarIndex] - 1);
                                }

                                _tempColor.a = sineWave;
                                _particleArray[inStarIndex].startColor = _tempColor;
                            }
                            else
                            {
                                // Set start of next twinkle state. Use Z value as a way of randomising (it doesn't move at all) 2 ~ 5% of the stars.
                                if (Random.value > 0.95f + (originalZ * 0.05f))
                                    _twinkleState[inStarIndex] = 2;
                            }
                        }
                        else
                        {
                            // Stars outside the visible box snap back to idle at full alpha.
                            if (_twinkleState[inStarIndex] > 0)
                            {
                                _twinkleState[inStarIndex] = 0;

                                _tempColor.a = 1;

                                _particleArray[inStarIndex].startColor = _tempColor;
                            }
                        }
                    }
                }

                _starsParticleSystem.SetParticles(_particleArray, _particleArray.Length);
            }
        }
    }
}
