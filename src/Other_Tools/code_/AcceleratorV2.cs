/*
 * Moves this object to a target on both axes at once, with one AcceleratorClass per axis starting
 * from rest, and reports arrival through a one-shot callback. After an Accelerate call, the owner
 * must call FrameUpdate every frame. FrameUpdate writes each axis value to x and y until both
 * equal their destinations.
 */
using UnityEngine;

using lib.utils;

/// <summary>
/// An implementation of a two dimensional ease-in-ease-out movement with acceleration
/// Attach to a sprite, then call Accelerate to start an animation
/// </summary>
public class AcceleratorV2 : EasyMonoBehaviour {
  public delegate void OnAccelerate();
  public delegate void OnReachedDestination(AcceleratorV2 accelerated);

  AcceleratorClass _acceleratorX;
  AcceleratorClass _acceleratorY;

  OnReachedDestination _onReachedDestination;
  bool _reachedDestination;

  /// <summary>
  /// The world position is set first, but the start is read back from localPosition, so inTarget is
  /// taken in that same local space.
  /// </summary>
  public void Accelerate(Vector2 inStart, Vector2 inTarget, float inAcceleration, OnReachedDestination inOnReachedDestination) {
    gameObject.SetActive(true);
    transform.position = inStart;
    if (_acceleratorX == null) {
      _acceleratorX = new AcceleratorClass();
      _acceleratorY = new AcceleratorClass();
    }
    // Each axis keeps its own timing. From rest, a distance d takes 2*sqrt(|d|/a) seconds, e.g. 8
    // units at 2 takes 4 s, so axes with unequal distances arrive at different moments.
    _acceleratorX.Setup(inTarget.x, transform.localPosition.x, 0f, inAcceleration);
    _acceleratorY.Setup(inTarget.y, transform.localPosition.y, 0f, inAcceleration);
    _reachedDestination = false;

    _onReachedDestination = inOnReachedDestination;
  }

  public void AccelerateInUI(Vector2 inStart, Vector2 inTarget, float inAcceleration, OnReachedDestination inOnReachedDestination) {
    gameObject.SetActive(true);
    if (_acceleratorX == null) {
      _acceleratorX = new AcceleratorClass();
      _acceleratorY = new AcceleratorClass();
    }
    transform.localPosition = inStart;
    _acceleratorX.Setup(inTarget.x, inStart.x, 0f, inAcceleration);
    _acceleratorY.Setup(inTarget.y, inStart.y, 0f, inAcceleration);
    _reachedDestination = false;

    _onReachedDestination = inOnReachedDestination;
  }

  public void FrameUpdate() {
    if (_reachedDestination == false) {
      x = _acceleratorX.FrameUpdate();
      y = _acceleratorY.FrameUpdate();
      // Exact equality works because AcceleratorClass returns its destination value itself once
      // its time is up. The callback is cleared after one call, so it fires once per Accelerate.
      if ((x == _acceleratorX.Destination) && (y == _acceleratorY.Destination)) {
        _reachedDestination = true;
        if (_onReachedDestination != null) {
          _onReachedDestination(this);
          _onReachedDestination = null;
        }
      }
    }
  }

  public void RuntimeReset() {
    gameObject.SetActive(false);
    if (_acceleratorX != null) {
      _acceleratorX.RunTimeReset();
    }
    if (_acceleratorY != null) {
      _acceleratorY.RunTimeReset();
    }
    _reachedDestination = false;
    _onReachedDestination = null;
  }

}
