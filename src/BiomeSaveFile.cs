/*
 * Reads and writes biome definitions as JSON through FullSerializer. Save copies a biome's
 * generator stack, primary texture and resource adjustments into a new record. It writes that
 * record as pretty JSON, naming the file after the stack's display name. TryProcessContents parses
 * text back into a record, and DefaultBiomeFiles does this for every text asset in the Biomes
 * resources folder. A single lazily created serializer is shared by all these calls.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class BiomeSaveFile
{
    public TerrainGenFunctionStack rootStack;
    public TerrainTextureType primaryTextureType;
    public List<ItemCount> resourceAdjustments;

	private static FullSerializer.fsSerializer _serializer;

	/// <summary>
	/// Creates the shared serializer on first use; each public entry point calls it before it
	/// touches _serializer.
	/// </summary>
	private static void ConfigureProcessor()
	{
		if (null != _serializer)
		{
			return;
		}
		_serializer = new FullSerializer.fsSerializer();
	}

	public static void Save(Biome biome)
    {
        BiomeSaveFile s = new BiomeSaveFile();
        ConfigureProcessor();
        s.rootStack = biome.genFunction;
        s.primaryTextureType = biome.primaryTexture;
        // Unlike BiomeData, a null map is also accepted here; a missing or empty map leaves the
        // list null.
        if (null != biome.resourceAdjustments && biome.resourceAdjustments.Count > 0)
        {
            s.resourceAdjustments = new List<ItemCount>();
            foreach (KeyValuePair<ItemType, int> kvp in biome.resourceAdjustments)
            {
                s.resourceAdjustments.Add(new ItemCount(kvp.Key, kvp.Value));
            }
        }
        FullSerializer.fsData serializedData;
        FullSerializer.fsResult r = _serializer.TrySerialize(typeof(BiomeSaveFile), s, out serializedData);
        // A failed serialization is logged and nothing is written.
        if (r.Failed)
        {
            Debug.LogError("ERROR SAVING BIOME FILE: " + r.FormattedMessages);
            return;
        }
        string fileString = FullSerializer.fsJsonPrinter.PrettyJson(serializedData);
        if (null == fileString)
        {
            return;
        }
        // The file name is the stack's display name followed by the internal biome extension.
        Platform.Instance.WriteString(biome.genFunction.displayName + FileManager.BiomeExtensionInternal, fileString);
    }

    public static BiomeSaveFile TryProcessContents(string fileContents)
    {
        ConfigureProcessor();
        FullSerializer.fsData serializedData = FullSerializer.fsJsonParser.Parse(fileContents);
        object deserialized = null;
        // The TryDeserialize result is not inspected, so the record is whatever object it
        // produced, and a null object casts to a null record.
        _serializer.TryDeserialize(serializedData, typeof(BiomeSaveFile), ref deserialized);
        return (BiomeSaveFile)deserialized;
    }

    public static List<BiomeSaveFile> DefaultBiomeFiles()
    {
        List<BiomeSaveFile> toReturn = new List<BiomeSaveFile>();
        TextAsset[] biomeFileContents = Resources.LoadAll<TextAsset>("Biomes");
        foreach (TextAsset textAsset in biomeFileContents)
        {
            // Each asset's record is added exactly as returned, including a null one.
            BiomeSaveFile bsf = TryProcessContents(textAsset.text);
            toReturn.Add(bsf);
        }
        return toReturn;
    }
}
