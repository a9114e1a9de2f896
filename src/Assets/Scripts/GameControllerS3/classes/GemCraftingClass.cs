/*
 * Holds the parsed gem crafting level tables and packs each gem into one integer ID: the low four
 * bits hold the symbol and bits four to seven hold the colour. Each level has rows, and each row
 * has two input items and one result. GemDataClass splits and joins these IDs with bit masks, and
 * maps symbols, colours and prey IDs to colour values and texture names.
 */
using System.Collections.Generic;

public class GemLevelDataClass
{
	public int Level;
	public List<GemLevelRowDataClass> rows;

	public GemLevelDataClass(int inLevel)
	{
		Level = inLevel;
		rows = new List<GemLevelRowDataClass>();
	}
}

public class GemLevelRowDataClass
{
	public int rowIndex;
	
	public GemLevelRowItemDataClass first;
	public GemLevelRowItemDataClass second;
	public GemLevelRowResultDataClass result;
}

public class GemLevelRowItemDataClass
{
	public GemItemType type;
	public int progressIdIndex;
	public int[] ids;
	public int id;
	public int count;

	/// <summary>
	/// Only the three listed strings change the type; any other string, including null, leaves the
	/// previous value in place.
	/// </summary>
	public void SetGemType(string s)
	{
		if (s == "prey")
		{
			type = GemItemType.prey;
		}
		else if (s == "gem")
		{
			type = GemItemType.gem;
		}
		else if (s == "portal")
		{
			type = GemItemType.portal;
		}
	}
}

public class GemLevelRowResultDataClass
{
	public GemItemType type;
	public int id;
}

/// <summary>
/// Symbols use 0 to 10 and colours are multiples of 16 up to 96, so the two never overlap and can
/// be combined with a bitwise OR.
/// </summary>
public class GemDataClass
{
	public const int SYMBOL_NOTHING = 0;
	public const int SYMBOL_TRIANGLE = 1;
	public const int SYMBOL_SQUARE = 2;
	public const int SYMBOL_HEXAGON = 3;
	public const int SYMBOL_CIRCLE = 4;
	public const int SYMBOL_TEARDROP = 5;
	
	public const int SYMBOL_DOUBLE_TRIANGLE = 6;
	public const int SYMBOL_DOUBLE_SQUARE = 7;
	public const int SYMBOL_DOUBLE_HEXAGON = 8;
	public const int SYMBOL_DOUBLE_CIRCLE = 9;
	public const int SYMBOL_DOUBLE_TEARDROP = 10;

	public const int COLOUR_NOTHING = 0;
	public const int COLOUR_WHITE = 16;
	public const int COLOUR_RED = 32;
	public const int COLOUR_BLUE = 48;
	public const int COLOUR_YELLOW = 64;
	public const int COLOUR_PURPLE = 80;
	public const int COLOUR_ORANGE = 96;
	
	
	public static int GemSymbolFromID(int inGemID) { return inGemID & 15; }
	public static int GemColourFromID(int inGemID) { return inGemID & 240; } // not including the colourless bit
	public static bool GemHasNoColour(int inGemID) { return (inGemID & 240) == 0; }
	
	/// <summary>
	/// For example SYMBOL_SQUARE with COLOUR_RED gives 2 | 32 = 34; GemSymbolFromID(34) returns 34
	/// &amp; 15 = 2 and GemColourFromID(34) returns 34 &amp; 240 = 32.
	/// </summary>
	public static int GemIDFromSymbolAndColour(int inSymbol, int inColour) { return inSymbol | inColour; }
	
	
	public static int GemColourFromPreyID(int inPreyID)
	{
		switch (inPreyID)
		{
		case 1: case 12: case 19: case 20: case 22: return COLOUR_WHITE;
		case 2: case 4: case 10: case 11: return COLOUR_RED;
		case 3: case 6: case 9: case 14: return COLOUR_BLUE;
		case 7: case 8: case 13: case 23: return COLOUR_YELLOW;
		case 5: case 15: case 17: return COLOUR_PURPLE;
		case 16: case 18: case 21: return COLOUR_ORANGE;
		}
		
		// Prey IDs not listed above yield COLOUR_NOTHING.
		return 0;
	}
	
	public static string GemSymbolTextureNameFromID(int inGemID)
	{
		// The texture numbering does not follow the symbol values, so each case is mapped by hand;
		// an unlisted symbol, including SYMBOL_NOTHING, gives an empty name.
		switch (GemSymbolFromID(inGemID))
		{
		case 2: return "symbol1";
		case 4: return "symbol2";
		case 3: return "symbol3";
		case 5: return "symbol4";
		case 1: return "symbol5";
		case 7: return "symbol11";
		case 9: return "symbol22";
		case 8: return "symbol33";
		case 10: return "symbol44";
		case 6: return "symbol55";
		}
		
		return string.Empty;
	}

	public static int GemColourIndexFromID(int inGemID)
	{
		int colourValue = GemColourFromID(inGemID);
		// Shifting down by four turns the colours into indexes 1 to 6, so COLOUR_RED (32) becomes
		// 2 and a colourless ID gives 0.
		return colourValue >> 4;
	}
	public static string GemColourTextureNameFromID(int inGemID)
	{
		switch (GemColourFromID(inGemID))
		{
		case 48: return "gemBase1";
		case 32: return "gemBase2";
		case 16: return "gemBase3";
		case 64: return "gemBase4";
		case 80: return "gemBase5";
		case 96: return "gemBase6";			
		}
		
		return string.Empty;
	}
}
