/*
 * Base for pond decorations drawn with a sprite renderer. Initialise caches the renderer and the
 * larger of its bounds width and height. RunTimeReset moves the decoration to its placement, makes
 * it opaque, and applies the placement's rotation unless rotation is fixed.
 */
using UnityEngine;
using UnityEngine.Assertions;

public abstract class DecorationClass : EasyMonoBehaviour
{
	protected SpriteRenderer	_renderer;
	[SerializeField] private bool _fixRotation;
	protected float _maxWidthHeight;

	public virtual void Initialise()
	{
		_renderer = GetComponent< SpriteRenderer >();
		// Captured once at setup, while width and height below read the live bounds.
		_maxWidthHeight = Mathf.Max( _renderer.bounds.size.x, _renderer.bounds.size.y );
	}

	public virtual void RunTimeReset( DecoratorPlacementClass inPlacement )
	{
		x = inPlacement.x;
		y = inPlacement.y;
		z = 0.0f;		// written this way so as not to trigger sorting sweeps
		alpha = 1.0f;

		if( _fixRotation == false )
		{
			rotationDegrees = inPlacement.rotationDegrees;
		}
		else
		{
			rotationDegrees = 0;
		}
	}

	public bool IsRotationFixed
	{
		get
		{
			return _fixRotation;
		}
	}

	public float MaxWidthHeight
	{
		get
		{
			return _maxWidthHeight;
		}
	}

	public virtual float width
	{
		get
		{
			return _renderer.bounds.size.x;
		}
	}

	public virtual float height
	{
		get
		{
			return _renderer.bounds.size.y;
		}
	}
}
