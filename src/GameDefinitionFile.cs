/*
 * Round-trips a list of structure definitions as pretty-printed JSON using Unity's JsonUtility.
 * Writing replaces any existing file at the path, and reading returns null when no file exists
 * there.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class GameDefinitionFile
{
    public string test;
    public List<StructureDef> structureDefinitions;

    public void WriteToPath(string path)
    {
        
        var jsonString = JsonUtility.ToJson(this, true);
        File.WriteAllText(path, jsonString);
    }

    public static GameDefinitionFile ReadFromPath(string path)
    {
        if (File.Exists(path))
        {
            var file = JsonUtility.FromJson<GameDefinitionFile>(File.ReadAllText(path));
            return file;
        }
        return null;
    }
}
