/*
 * Holds shared helpers: culture-invariant number parsing and formatting, editor-only naming and
 * logging, a lazily built white-noise table and a set of reusable collections. The collections
 * belong to the most recently constructed instance, and each GetFresh method clears and hands back
 * that same object, so a caller must finish with one result before the next call to the same
 * method.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class GameUtility
{
	public HashSet<ItemType> reusableItemHashSet;
	List<ItemType> reusableItemList;
	public List<RecipeType> reusableRecipeTypeList;
	List<GridPos> reusableGridPosList;
	HashSet<GridPos> reusableGridPosSet;

	static int[,] UniformWhiteNoise;

	public static float[] reusableHeightCorners;
	public static float[] flatHeightCorners;
	Dictionary<ItemType, int> reusableItemDictionary;

	static GameUtility _instance;
	public static GameUtility Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Must run before any GetFresh or ReusableHashSetWithItem call, since those read Instance,
	/// which is null until then; a later construction replaces Instance and reallocates the static
	/// corner arrays.
	/// </summary>
	public GameUtility ()
	{
		_instance = this;
		reusableItemHashSet = new HashSet<ItemType>(new ItemEqualityComparer());
		reusableItemDictionary = new Dictionary<ItemType, int>(new ItemEqualityComparer());
		reusableItemList = new List<ItemType>();
		reusableRecipeTypeList = new List<RecipeType>();
		reusableGridPosList = new List<GridPos>();
		reusableGridPosSet = new HashSet<GridPos>();
		reusableHeightCorners = new float[4];
		flatHeightCorners = new float[4];
	}

	/// <summary>
	/// Commas become periods, then int.TryParse parses under the current culture; i is 0 when
	/// parsing fails.
	/// </summary>
	public static bool TryParse(string s, out int i)
	{
		s = s.Replace(',', '.');
		return int.TryParse(s, out i);
	}

    /// <summary>
    /// Accepts either decimal separator: "1,5" is rewritten to "1.5" and parsed invariantly to 1.5.
    /// Null gives 0 silently, while other unparsable text logs an error and gives 0.
    /// </summary>
    public static float ParsedFloat(string floatAsString)
    {
        if (floatAsString == null) {
            return 0f;
        }

		floatAsString = floatAsString.Replace(',','.');
		float result;
        if (float.TryParse(floatAsString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }

        Debug.LogError("Unable to parse float property: " + floatAsString);
        return 0f;
    }

	public static int Trunc(float f)
	{
		// The cast truncates toward zero, so -1.7 gives -1 and 1.7 gives 1.
		return (int)f;
	}

	public static string ConvertToString(float f)
    {
		return f.ToString(CultureInfo.InvariantCulture);
    }

	public static string ConvertToString(int i)
    {
		return i.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// With this attribute, calls and their argument expressions are dropped wherever UNITY_EDITOR
    /// is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void SetEditorName (GameObject go, string s)
	{
		go.name = s;
	}

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void LogEditor (string s)
	{
		Debug.Log ("EDITOR: " + s);
	}

	public static int GetWhiteNoise(int x, int z)
	{
		// Filled on first use into a 128 by 128 table from a generator made with a fixed seed
		// argument; each coordinate is reduced by Utility.PositiveModulo against the table size
		// before lookup.
		if (UniformWhiteNoise == null)
		{
			int size = 128;
			System.Random r = RepeatableRandom.SeededInstance(82);
			UniformWhiteNoise = new int[size, size];
			for (int x1 = 0; x1 < size; x1++)
			{
				for (int z1 = 0; z1 < size; z1++)
				{
					UniformWhiteNoise[x1,z1] = r.Next(Int32.MaxValue);
				}
			}
		}

		return UniformWhiteNoise[Utility.PositiveModulo(x, UniformWhiteNoise.GetLength(0)),
								Utility.PositiveModulo(z, UniformWhiteNoise.GetLength(1))];
	}

	public static List<ItemType> GetFreshItemList()
	{
		Instance.reusableItemList.Clear();
		return Instance.reusableItemList;
	}

	public static Dictionary<ItemType, int> GetFreshItemDictionary()
	{
		Instance.reusableItemDictionary.Clear();
		return Instance.reusableItemDictionary;
	}


	public static List<GridPos> GetFreshGridPosList()
	{
		Instance.reusableGridPosList.Clear();
		return Instance.reusableGridPosList;
	}

	public static HashSet<GridPos> GetFreshGridPosSet()
	{
		Instance.reusableGridPosSet.Clear();
		return Instance.reusableGridPosSet;
	}

	public static HashSet<ItemType> GetFreshItemHashSet()
	{
		Instance.reusableItemHashSet.Clear();
		return Instance.reusableItemHashSet;
	}

	public static HashSet<ItemType> ReusableHashSetWithItem(ItemType t)
	{
		Instance.reusableItemHashSet.Clear();
		Instance.reusableItemHashSet.Add(t);
		return Instance.reusableItemHashSet;
	}

	public static GridPos OverlayPosition(Coord c, StructureOverlayLayer layer)
	{
		return new GridPos(c.x, GridPos.GridHeightForOverlayLayer(layer), c.z);
	}

	public static string ToBase64String(float[] floatArray)
    {

        byte[] bytes = new byte[ floatArray.Length*4 ];
        // Copies the floats' raw bytes, four per value, so three floats give 12 bytes and a
        // 16-character string.
        Buffer.BlockCopy(floatArray, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }
}
