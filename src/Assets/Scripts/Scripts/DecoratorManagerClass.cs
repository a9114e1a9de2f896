/*
 * InitialisePools must run first. It gathers each holder's decorations once, sorts stinging and
 * hiding plants into their own lists, reads the symbols and creates the bubbles. PondStart then
 * places every decoration and restarts the shown symbols. Each frame, PondUpdate adds a symbol for
 * any newly reached pond size and passes the koi's position and movement to the plants, flowers
 * and bubbles.
 */
using System.Collections.Generic;
using UnityEngine;
using lib.utils;

// The pond's decorations: the plants, rocks and flowers the pond scene holds, spread over the pond when play
// starts, and the portal symbols (one per pond size reached). Each frame the plants sway, flowers near the koi
// open and the bubbles drift past the koi.
public class DecoratorManagerClass
{
	/// <summary>
	/// Set by the constructor, so it refers to the most recently created manager.
	/// </summary>
	public static DecoratorManagerClass Obj;

	private const int PLANT_ASSETS = 4;
	private const int ROCK_ASSETS = 5;
	/// <summary>
	/// The golden angle in radians (about 137.5°); turning each decoration by it keeps them from
	/// lining up in rows.
	/// </summary>
	private const float GOLDEN_ANGLE = 2.39996f;
	private const float POND_MARGIN = 200.0f;

	private List<DecorationClass> _decorations = new List<DecorationClass>();
	private List<DecorationPondSymbolClass> _allSymbols = new List<DecorationPondSymbolClass>();
	private List<DecorationPondSymbolClass> _symbols = new List<DecorationPondSymbolClass>();
	private List<DecorationClass> _stingingPlants = new List<DecorationClass>();
	private List<DecorationClass> _hidingPlants = new List<DecorationClass>();
	private BubblesManagerClass _bubbles;
	private Vec2 _lastFishPosition = new Vec2(0, 0);

	public DecoratorManagerClass()
	{
		Obj = this;
	}

	public List<DecorationPondSymbolClass> Symbols
	{
		get { return _symbols; }
	}

	public List<DecorationClass> StingingPlants
	{
		get { return _stingingPlants; }
	}

	public List<DecorationClass> HidingPlants
	{
		get { return _hidingPlants; }
	}

	public void InitialisePools()
	{
		PondClass pond = PondClass.Obj;
		PondClass.eHolder[] holders = { PondClass.eHolder.Plant, PondClass.eHolder.Rock, PondClass.eHolder.Flower, PondClass.eHolder.MiddlePlant, PondClass.eHolder.TopPlant };
		foreach (PondClass.eHolder holder in holders)
		{
			GameObject holderObject = pond.GetHolder(holder);
			if (holderObject == null)
			{
				continue;
			}
			foreach (DecorationClass decoration in holderObject.GetComponentsInChildren<DecorationClass>(true))
			{
				// Skips decorations already taken, so a repeated InitialisePools neither
				// initialises nor lists them twice.
				if (_decorations.Contains(decoration))
				{
					continue;
				}
				decoration.Initialise();
				_decorations.Add(decoration);
				if (decoration is DecorationStingingPlantClass)
				{
					_stingingPlants.Add(decoration);
				}
				else if (decoration is DecorationHidingPlantClass)
				{
					_hidingPlants.Add(decoration);
				}
			}
		}
		GameObject symbolHolder = pond.GetHolder(PondClass.eHolder.Symbol);
		if (symbolHolder != null)
		{
			// Cleared before refilling because the symbols are re-read on every call.
			_allSymbols.Clear();
			_allSymbols.AddRange(symbolHolder.GetComponentsInChildren<DecorationPondSymbolClass>(true));
		}
		// The bubbles manager is created only on the first call that finds bubbles.
		if (pond.Bubbles != null && _bubbles == null)
		{
			_bubbles = new BubblesManagerClass();
			_bubbles.Initialise(pond.Bubbles);
		}
	}

	// Spreads the decorations evenly over the pond (a sunflower spiral) and shows the portal symbols reached.
	public void PondStart()
	{
		float radius = PondClass.Obj.WorldMoveLimit - POND_MARGIN;
		for (int i = 0; i < _decorations.Count; i++)
		{
			// Square-root spacing gives each decoration an equal share of area. With 100
			// decorations, the first sits at 0.07 × radius and the last at 0.997 × radius.
			float distance = radius * Mathf.Sqrt((i + 0.5f) / _decorations.Count);
			float angle = i * GOLDEN_ANGLE;
			// Rocks cycle through assets 4–8, after the four plant assets, and everything else
			// cycles through 0–3. For example, at i = 7 a rock gets 4 + 2 = 6 and a plant gets 3.
			int asset = _decorations[i] is DecorationRockClass ? PLANT_ASSETS + i % ROCK_ASSETS : i % PLANT_ASSETS;
			_decorations[i].RunTimeReset(new DecoratorPlacementClass(asset, distance * Mathf.Cos(angle), distance * Mathf.Sin(angle), angle * Mathf.Rad2Deg));
		}
		// Emptied so that UpdateSymbols re-adds symbols from the first one up to the current pond
		// size.
		_symbols.Clear();
		UpdateSymbols();
	}

	private void UpdateSymbols()
	{
		int sizeIndex = PondClass.Obj.PondSizeIndex;
		// Adds symbols up to and including the size index, capped by how many exist. For example,
		// size index 2 adds symbols 0, 1 and 2, with the flag true for 0 and 1 only.
		while (_symbols.Count <= sizeIndex && _symbols.Count < _allSymbols.Count)
		{
			int index = _symbols.Count;
			DecorationPondSymbolClass symbol = _allSymbols[index];
			symbol.Initialise(index, index < sizeIndex, DecorationPondSymbolClass.GetPortalPosition(index, index * GOLDEN_ANGLE));
			symbol.ShowSymbol();
			_symbols.Add(symbol);
		}
	}

	public void PondUpdate(float inElapsedSeconds, int inCurrentTick, Vec2 inFishPosition)
	{
		UpdateSymbols();
		foreach (DecorationClass decoration in _decorations)
		{
			if (decoration is DecorationThreeLayerPlantClass)
			{
				((DecorationThreeLayerPlantClass)decoration).FrameUpdate(inElapsedSeconds, inCurrentTick);
			}
			else if (decoration is FlowerTreasureClass)
			{
				float dx = decoration.x - inFishPosition.x;
				float dy = decoration.y - inFishPosition.y;
				// Compares squared distances, which avoids a square root.
				if (dx * dx + dy * dy < FlowerTreasureClass.DISTANCE_TO_OPEN * FlowerTreasureClass.DISTANCE_TO_OPEN)
				{
					((FlowerTreasureClass)decoration).Open();
				}
			}
		}
		if (_bubbles != null)
		{
			// Passes the koi's movement since the last frame. On the first frame that movement is
			// measured from (0, 0).
			_bubbles.FrameUpdate(inFishPosition.x, inFishPosition.y, inFishPosition.x - _lastFishPosition.x, inFishPosition.y - _lastFishPosition.y);
		}
		_lastFishPosition.Set(inFishPosition.x, inFishPosition.y);
	}

	public void SetBubbles()
	{
		if (_bubbles != null)
		{
			_bubbles.SetBubbles();
		}
	}
}
