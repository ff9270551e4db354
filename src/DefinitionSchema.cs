using System.Collections.Generic;

/// <summary>
/// Plain holder for a string-to-string property map; the dictionary is not created here and starts
/// as null.
/// </summary>
public class DefinitionSchema
{
    public Dictionary<string,string> properties;
}
