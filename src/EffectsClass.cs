/*
 * Keeps a list of active prey attribute effects and one CombinedEffect that is rebuilt from all of
 * them whenever the list changes. An effect with a nonzero unique_id doesn't stack: adding one
 * whose id is already present only raises the existing entry's expiry. Removal, whether explicit
 * or through tick-based expiry, runs the effect's remove callback before rebuilding the
 * combination.
 */
using System;
using System.Collections.Generic;


public class EffectsClass
{
	/**
	 * Unique effect types.
	 * 
	 * Unique effects can set unique_id on a <code>PreyRawAttributesClass</code> object
	 * (along with an expiry and custom add/remove callbacks) and ensure that only the effect
	 * that runs for longer is applied.
	 */
	public const uint UNIQUE_SPEED_BOOST = 1;
	public const uint UNIQUE_AGILIY_BOOST = 2;


	private List<PreyRawAttributesClass>		_effects;
	public PreyRawAttributesClass CombinedEffect;

	public	EffectsClass() {
		_effects = new List<PreyRawAttributesClass>();
		CombinedEffect	= new PreyRawAttributesClass();
	}

	public	void				AddEffect( PreyRawAttributesClass inNewEffect ) {
		bool newEffect = true;
		// unique_id 0 means not unique, so such effects are always appended, even if the same
		// object is already in the list.
		if (inNewEffect.unique_id != 0) {
			foreach (PreyRawAttributesClass effect in this._effects) {
				if (effect.unique_id == inNewEffect.unique_id) {
					newEffect = false;
					if (inNewEffect.expiry > effect.expiry) {
						effect.expiry = inNewEffect.expiry; // Extend effect duration
					}
					break;
				}
			}
		}
		// A merged unique effect leaves the list unchanged, so no Refresh is needed; only the
		// expiry moved.
		if (newEffect) {
			_effects.Add( inNewEffect );
			Refresh ();
		}
	}

	public	int					FindIndexOfEffect( PreyRawAttributesClass inEffect ) {
		int	current_index					= 0;
		foreach (PreyRawAttributesClass effect in _effects) {
			if (effect.Equals(inEffect)) {
				return current_index;
			}

			current_index++;
		}
		return -1;
	}

	public	void				RemoveEffect( PreyRawAttributesClass inEffect ) {
		int		index = FindIndexOfEffect( inEffect );
		if( index >= 0 ) {
			_effects.RemoveAt( index );
	
			if (inEffect.removeCallback != null) {
				inEffect.removeCallback(inEffect.removeCallbackData);
			}
			Refresh();
		}
	}

	public	void				CheckEffectExpiry( int inCurrentUpdateTick ) {
				bool changed = false;
		// Iterating backwards keeps RemoveAt from shifting entries that are not yet visited.
		for( int i = _effects.Count - 1; i >= 0; i-- )
		{
			PreyRawAttributesClass effect = _effects[ i ];
			// An expiry of 0 means the effect never expires; otherwise it is removed on the tick
			// equal to its expiry, so expiry 100 goes when this is called with tick 100.
			if( ( effect.expiry > 0 ) && ( effect.expiry <= inCurrentUpdateTick ) ) {
				_effects.RemoveAt( i );

				if (effect.removeCallback != null) {
					effect.removeCallback(effect.removeCallbackData);
				}
				changed = true;
			}
		}

		if( changed == true ) {
			Refresh();
		}
	}

	public	void				Refresh() {
		// A full rebuild from Reset ensures that removed effects stop contributing to the combined
		// values.
		CombinedEffect.Reset();
		for( int i = _effects.Count - 1; i >= 0; i-- )
		{
			CombinedEffect.CombineWith( _effects[ i ] );
		}
	}

	public	bool				HasEffect( PreyRawAttributesClass inValue ) {
		return ( FindIndexOfEffect( inValue ) >= 0 );
	}

	public bool Empty
	{
		get
		{
			return _effects.Count == 0;
		}
	}
}
