using System.Collections.Generic;
using UnityEngine;

public class StartConditions
{
    /// <summary>
    /// These settings give a new game its starting level, resources and research.
    /// </summary>
    public int baseLevel;
    public List<ItemCount> startingResources;  // used as default initial resources and to set the limit on trade initial quantities if there is no min/max trade spec
    public List<ItemType> startingResearch;
}
