/*
 * Tests whether a target lies within a sight sector of a given radius and angle around an owner.
 * Initialise stores the radius and splits the angle, and rotation recomputes the sector's edge
 * points relative to the origin _p0. CheckInside rejects targets beyond the radius and then
 * decides the case with segment-intersection tests against those points, using one layout for
 * sectors up to π and another for wider ones.
 */
using UnityEngine;
using lib.utils;
public class FieldOfViewClass
{
	private Vec2 localTarget	= new Vec2( 0, 0 );
	private Vec2 _p0			= new Vec2( 0, 0 );
	private Vec2 _p1			= new Vec2( 0, 0 );
	private Vec2 _p2			= new Vec2( 0, 0 );
	private Vec2 _p3			= new Vec2( 0, 0 );
	private Vec2 _p4			= new Vec2( 0, 0 );
	private Vec2 _p5			= new Vec2( 0, 0 );
	private Vec2 _p6			= new Vec2( 0, 0 );
	private float _sightDistance;
	private float _halfSightSector;
	private float _extraSightSector;
	private float _rotate;
	private bool _need5points;

	public void	Initialise( Object inOwner, float inDistance, float inSector ) {
		_sightDistance = inDistance;
		// The sector is capped just below a full circle at 2π − π/100. For example, 3π/2 takes the
		// wide branch with a half-sector of π/2 and an extra of π/4 on each side.
		float	sector = Mathf.Min( Mathf.Abs( inSector ), Mathf.PI * 2 - Mathf.PI / 100 );
		if( sector <= Mathf.PI ) {
			_halfSightSector = sector / 2;
		} else {
			_halfSightSector = Mathf.PI / 2;
			_extraSightSector = ( sector - Mathf.PI )/ 2;
			_need5points = true;
		}
		
		// This computes the points for angle 0; it is needed because _rotate starts at 0, so
		// SetRotateAngle(0) would skip the work.
		Rotate( 0 );
	}
	public void	Destroy() {
		_p0 = null;
		_p1 = null;
		_p2 = null;
		_p3 = null;
		_p4 = null;
		_p5 = null;
		_p6 = null;
	}
	private	void	Rotate( float inAngleRadian = 0 ) {
		_p1.PolarToCartesian(_sightDistance, _halfSightSector +inAngleRadian );
		_p2.PolarToCartesian(_sightDistance, inAngleRadian );
		_p3.PolarToCartesian(_sightDistance, -_halfSightSector +inAngleRadian );
		if (_need5points) {
			_p4.PolarToCartesian(_sightDistance, -_halfSightSector - _extraSightSector +inAngleRadian );
			_p5.PolarToCartesian(_sightDistance, _halfSightSector +_extraSightSector +inAngleRadian );
			// _p6 is the point directly opposite the facing direction, behind the owner at the
			// sight radius.
			_p6.x = -_p2.x;
			_p6.y = -_p2.y;
		}
	}
	public void	SetRotateAngle( float inAngleRadian = 0 ) {
		// Points are recomputed only when the angle actually changes, using an exact float
		// comparison.
		if( _rotate != inAngleRadian ) {
			_rotate = inAngleRadian;
			Rotate( _rotate );
		}
	}
	public bool CheckInside( Vec2 inGP0, Vec2 inTarget, Vec2 inDistanceVector ) {
		if( inDistanceVector.length > _sightDistance ) {
			return false;
		}
		// The target's position relative to the owner is the negated distance vector, which puts
		// it in the same frame as the edge points.
		localTarget.x = -inDistanceVector.x;
		localTarget.y = -inDistanceVector.y;
        
		if( !_need5points ) {
			// For a narrow sector, the target is inside when the segment from the forward tip _p2
			// to it crosses neither side edge _p0–_p1 nor _p0–_p3.
			if( Vec2.CheckLineIntersection( _p0, _p1, _p2, localTarget, true ) == null
			&& Vec2.CheckLineIntersection( _p0, _p3, _p2, localTarget, true ) == null ) {
				return true;
			} else {
				return false;
			}
		}
		else {
			// For a wide sector, the target is inside when the segment from the rear point _p6 to
			// it crosses either outer edge _p0–_p5 or _p0–_p4.
			if (Vec2.CheckLineIntersection( _p0, _p5, _p6, localTarget, true ) != null
			|| Vec2.CheckLineIntersection( _p0, _p4, _p6, localTarget, true ) != null) {
				return true;
			} else {
				return false;
			}
		}
	}
}
