/*
 * Tracks the visible region of the pond as a rectangle around a centre point that eases toward a
 * target each frame. It also drives the main camera's orthographic size for zoom. ScreenResized
 * sets the half extents, and FrameUpdate moves the centre and recomputes the bounds. IsInsideWater
 * then tests whether a box overlaps those bounds.
 */
using System;
using lib.locale;
using lib.utils;
using UnityEngine;
using Object = UnityEngine.Object;

public class PondViewportClass

{
    int _sizeX;
    int _sizeY;
    int _halfPondWidth;
    int _halfPondHeight;
    
    Vec2 _p = new Vec2(0, 0);
    public float _minX { get; private set; }
    public float _maxX { get; private set; }
    public float _minY { get; private set; }
    public float _maxY { get; private set; }

    /// <summary>
    /// Static and captured from the main camera by the first instance only, so zoom always scales
    /// from that original size.
    /// </summary>
    private static float _baseCameraSize = 0;
    public const float MAX_ZOOM = 1.5f;

    float _zoom = 1;

    public PondViewportClass(PondClass inPond, int inSizeX, int inSizeY)
    {
        if (_baseCameraSize == 0) _baseCameraSize = Camera.main.orthographicSize;
        ScreenResized(inSizeX, inSizeY);
        _p.x = 0;
        _p.y = 0;
    }
    
    public void ScreenResized(int inSizeX, int inSizeY)
    {
        _sizeX = inSizeX;
        _sizeY = inSizeY;
        // Integer halving, so an odd width of 1025 gives 512.
        _halfPondWidth = _sizeX / 2;
        _halfPondHeight = _sizeY / 2;
    }

    /// <summary>
    /// The bounds are recomputed only here, so they reflect a resize or reset only after the next
    /// frame update.
    /// </summary>
    public void FrameUpdate(Vec2 inTarget, float inElapsedSeconds)
    {
        _p.InterpTo(inTarget, inElapsedSeconds, 1.9f);

        _minX = _p.x - _halfPondWidth;
        _maxX = _p.x + _halfPondWidth;
        _minY = _p.y - _halfPondHeight;
        _maxY = _p.y + _halfPondHeight;
    }

    public bool IsInsideWater(Vec2 inPos, float inWidth = 0, float inHeight = 0)
    {
        return IsInsideWaterWithOffset(inPos.x, inPos.y, inWidth, inHeight);
    }

    public bool IsInsideWaterWithOffset(float inX, float inY, float inWidth, float inHeight)
    {
        float wOffset = 0.5f * inWidth;
        float hOffset = 0.5f * inHeight;
        
        // Box overlap with strict comparisons, so a box only touching an edge counts as outside.
        // With _maxX 512, an object at x 520 and width 20 has its left edge at 510, which is below
        // 512, so it is inside.
        return (_minX < inX + wOffset) && (inX - wOffset < _maxX) && (_minY < inY + hOffset) && (inY - hOffset < _maxY);
    }

    public Vec2 Center
    {
        get { return _p; }
    }

    public float Zoom
    {
        get { return _zoom; }
        // Only an upper cap is applied. The camera size is the base divided by the zoom, so zoom
        // 1.5 shows two thirds of the base view.
        set
        {
            if(value > MAX_ZOOM) value = MAX_ZOOM;
            _zoom = value;
            Camera.main.orthographicSize = _baseCameraSize * (1f / _zoom);
        }
    }

    public void RunTimeReset()
    {
        _p.x = 0;
        _p.y = 0;
    }
}
