/*
 * Scene singleton that applies runtime render toggles and draws GPU-instanced meshes. Init builds
 * mesh instancers keyed by resource item type (several meshes per type allowed), by structure type
 * and by terrain detail type, unless a preference disables instancing. Each Update compares the
 * public hide/use flags with private shadow copies and, only when one changes, activates or
 * deactivates the matching terrain, buildings, structures, agents and item sources held by other
 * managers. It then issues instanced draws. Other code fetches instancers through the lookup
 * methods, and Reset and OnDisable act on every registered instancer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RenderManager : MonoBehaviour {

  /// <summary>
  /// Assigned in Awake, so Instance is null until this component has awoken, and the last instance
  /// to wake wins.
  /// </summary>
  private static RenderManager _instance;
  /// <summary>
  /// Shadow copies of the public flags, holding the value last applied. Update acts only when a
  /// public flag differs from its copy. Since these start false, a public hide flag that starts
  /// true is applied on the first Update.
  /// </summary>
  private bool _hideTerrain;
  private bool _hideBuildings;
  private bool _hideResources;
  private bool _hideStructures;
  private bool _hideScaffolds;
  private bool _hideStairs;
  private bool _hideRails;
  private bool _hideBridges;
  private bool _hideBelts;
  private bool _hideChutes;
  private bool _hideRoads;
  private bool _hideLogistic;
  private bool _hideConveyors;
  private bool _hidePlanters;
  private bool _hideStone;
  private bool _hideComputational;
  private bool _hideLampLights;
  private bool _hideRailCarts;
  private bool _hideManaPipes;
  private bool _hideFish;
  private bool _hideTrees;
  private bool _hideMinerals;
  private bool _hideMana;
  private bool _hideAgents;
  private bool _hideWorkers;
  private bool _hideWagons;
  private bool _hideManaPipeItems;
  private bool _useResourceLOD;
  private bool _useMeshInstancedResources;
  private bool _useTerrainShadows;
  private bool _useTerrainHighRes;
  private bool _useMeshInstancing;

  /// <summary>
  /// Inspector- or code-set toggles that take effect on the next Update. Several overlap, so the
  /// most recently changed flag decides an object's visibility.
  /// </summary>
  public bool hideTerrain;
  public bool hideBuildings;
  public bool hideResources;
  public bool hideFish;
  public bool hideTrees;
  public bool hideMinerals;
  public bool hideMana;
  public bool hideStructures;
  public bool hideScaffolds;
  public bool hideStairs;
  public bool hideRails;
  /// <summary>
  /// hideGrain has no shadow copy. It is read every frame and only gates the instanced Grain draw.
  /// </summary>
  public bool hideGrain;
  public bool hideBridges;
  public bool hideBelts;
  public bool hideChutes;
  public bool hideRoads;
  public bool hideLogistic;
  public bool hideComputational;
  public bool hideConveyors;
  public bool hideAgents;
  public bool hideWorkers;
  public bool hideWagons;
  public bool hidePlanters;
  public bool hideStone;
  public bool hideLampLights;
  public bool hideRailCarts;
  public bool hideManaPipes;
  public bool hideManaPipeItems;

  public bool useResourceLOD;
  public bool useMeshInstancing;
  public bool useMeshInstancedResources;
  public bool useMeshInstancedStructures;
  public bool useTerrainShadows;
  public bool useTerrainHighRes;
  public bool useInstancedGrass;
  public bool alwaysRecreateInstanceBuffers;

  public UnityEngine.Rendering.ShadowCastingMode shadowMode;

  /// <summary>
  /// A DictionaryList keeps a list per key, so Stone, Wood and the gem types each map to two
  /// meshes.
  /// </summary>
  private DictionaryList<ItemType, MeshInstancer> resourceInstancers;
  private Dictionary<StructureType, MeshInstancer> structureInstancers;
  private Dictionary<TerrainDetailType, MeshInstancer> detailInstancers;

  // Add new mesh/material prefabs here as data
  public ScriptableMeshDef airStone;
  public ScriptableMeshDef airStone1;
  public ScriptableMeshDef appleTree;
  public ScriptableMeshDef berryBush;
  public ScriptableMeshDef coal;
  public ScriptableMeshDef cotton;
  public ScriptableMeshDef earthStone;
  public ScriptableMeshDef earthStone1;
  public ScriptableMeshDef fireStone;
  public ScriptableMeshDef fireStone1;
  public ScriptableMeshDef goldOre;
  public ScriptableMeshDef grain;
  public ScriptableMeshDef herb;
  public ScriptableMeshDef ironOre;
  public ScriptableMeshDef mana;
  public ScriptableMeshDef mana1;
  public ScriptableMeshDef pearTree;
  public ScriptableMeshDef stone;
  public ScriptableMeshDef stone1;
  public ScriptableMeshDef sugar;
  public ScriptableMeshDef tomato;
  public ScriptableMeshDef tree;
  public ScriptableMeshDef tree1;
  public ScriptableMeshDef waterStone;
  public ScriptableMeshDef waterStone1;

  // Add new detail instancers here
  public ScriptableMeshDef detailGrass;

  void Awake() {
    _instance = this;
  }

  public void Init() {
    // Priming this copy stops the first Update from seeing a change and rebuilding every item
    // source and structure render. The other shadow flags are not primed this way.
    _useMeshInstancing = useMeshInstancing;
    resourceInstancers = new DictionaryList<ItemType, MeshInstancer>(new ItemEqualityComparer());
    structureInstancers = new Dictionary<StructureType, MeshInstancer>(new StructureEqualityComparer());
    detailInstancers = new Dictionary<TerrainDetailType, MeshInstancer>(new TerrainDetailEqualityComparer());

    // With instancing disabled, the three dictionaries exist but stay empty. The lookups then
    // return null, and the Draw loops find nothing to draw.
    if (Preferences.DisableMeshInstancing) {
      return;
    }

    AddInstancerForDef(ItemType.Coal, coal);
    AddInstancerForDef(ItemType.Grain, grain);
    AddInstancerForDef(ItemType.IronOre, ironOre);
    AddInstancerForDef(ItemType.Mana, mana);
    AddInstancerForDef(ItemType.Stone, stone);
    // A second def for the same item type is appended to that type's list, and
    // RandomInstancerForItemSource later picks between them.
    AddInstancerForDef(ItemType.Stone, stone1);
    AddInstancerForDef(ItemType.Sugar, sugar);
    AddInstancerForDef(ItemType.Wood, tree);
    AddInstancerForDef(ItemType.Wood, tree1);
    AddInstancerForDef(ItemType.GemRed, fireStone);
    AddInstancerForDef(ItemType.GemYellow, airStone);
    AddInstancerForDef(ItemType.GemPurple, earthStone);
    AddInstancerForDef(ItemType.GemAqua, waterStone);
    AddInstancerForDef(ItemType.GemRed, fireStone1);
    AddInstancerForDef(ItemType.GemYellow, airStone1);
    AddInstancerForDef(ItemType.GemPurple, earthStone1);
    AddInstancerForDef(ItemType.GemAqua, waterStone1);

    // New
    AddInstancerForDef(ItemType.Apple, appleTree);
    AddInstancerForDef(ItemType.Berries, berryBush);
    AddInstancerForDef(ItemType.Cotton, cotton);
    AddInstancerForDef(ItemType.GoldOre, goldOre);
    AddInstancerForDef(ItemType.Herb, herb);
    AddInstancerForDef(ItemType.Pear, pearTree);

    // New structures
    AddInstancerForDef(StructureType.SupportWalkable);
    AddInstancerForDef(StructureType.StoneArch);
    AddInstancerForDef(StructureType.StoneWall);
    AddInstancerForDef(StructureType.SupportHalf);
    AddInstancerForDef(StructureType.PillarScaffold);
    AddInstancerForDef(StructureType.PillarScaffoldStone);
    AddInstancerForDef(StructureType.HalfSupportRamp);
    AddInstancerForDef(StructureType.WoodBench);
    AddInstancerForDef(StructureType.StoneBench);
    AddInstancerForDef(StructureType.PottedPlant);
    AddInstancerForDef(StructureType.FlowerPlanterRect);

    // New terrain details
    AddInstancerForDef(TerrainDetailType.Grass, detailGrass);

  }

  void AddInstancerForDef(TerrainDetailType type, ScriptableMeshDef meshDef) {
    // Detail instancers use RandomWind rotation, while resource instancers use SpecifiedWind. Only
    // these two kinds receive the def's material properties.
    MeshInstancer instancer = new MeshInstancer(meshDef.mesh, meshDef.texture, InstanceRotationMethod.RandomWind);
    instancer.ApplyDefPropertiesToMaterial(meshDef);

    detailInstancers.Add(type, instancer);
  }

  void AddInstancerForDef(ItemType itemType, ScriptableMeshDef meshDef) {
    MeshInstancer instancer = new MeshInstancer(meshDef.mesh, meshDef.texture, InstanceRotationMethod.SpecifiedWind);
    instancer.ApplyDefPropertiesToMaterial(meshDef);

    resourceInstancers.Add(itemType, instancer);
  }

  void AddInstancerForDef(StructureType structureType) {
    // Direction-sensitive structures keep their facing via DirectionSensitive rotation.
    // Direction-agnostic ones get RandomWind.
    bool directionSensitive = !Structure.IsDirectionAgnostic(structureType);

    GameObject prefab = Data.Instance.scriptableStructureDefs[structureType].prefab;
    // Only the first MeshRenderer and the first MeshFilter found in the prefab's children are
    // used.
    MeshRenderer renderer = prefab.GetComponentInChildren<MeshRenderer>();
    MeshFilter filter = prefab.GetComponentInChildren<MeshFilter>();

    InstanceRotationMethod rotationMethod = directionSensitive ? InstanceRotationMethod.DirectionSensitive : InstanceRotationMethod.RandomWind;

    if (null != renderer && null != filter) {
      // The explicit cast throws if the material's main texture is not a Texture2D.
      MeshInstancer instancer = new MeshInstancer(filter.sharedMesh, (Texture2D)renderer.sharedMaterial.mainTexture, rotationMethod);
      structureInstancers.Add(structureType, instancer);
    } else {
      // After this failure the type has no entry, so MeshInstancerForStructure returns null for
      // it.
      Debug.LogError("Instancer couldn't find mesh or material for " + structureType);
    }
  }

  public static RenderManager Instance {
    get {
      return _instance;
    }
  }

  void Update() {
    if (useTerrainShadows != _useTerrainShadows) {
      _useTerrainShadows = useTerrainShadows;
      TerrainManager.Instance.SetShadows(useTerrainShadows);
    }

    if (useTerrainHighRes != _useTerrainHighRes) {
      _useTerrainHighRes = useTerrainHighRes;
      TerrainManager.Instance.SetHighRes(useTerrainHighRes);
    }

    if (hideTerrain != _hideTerrain) {
      _hideTerrain = hideTerrain;
      foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary) {
        // Only the Terrain component is disabled; the terrain GameObjects stay active.
        kvp.Value.terrain.enabled = !hideTerrain;
      }
    }

    if (hideBuildings != _hideBuildings) {
      _hideBuildings = hideBuildings;
      foreach (KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary) {
	foreach (Building building in kvp.Value) {
	  building.gameObject.SetActive(!hideBuildings);
	}
      }
    }

    if (hideResources != _hideResources) {
      _hideResources = hideResources;
      // This affects every ItemSource regardless of item. Toggling it shows again sources hidden
      // by the fish, mineral or mana flags.
      foreach (KeyValuePair<uint, BehaviorTarget> kvp in TargetManager.Instance.targetDictionary) {
	if (kvp.Value is ItemSource) {
	  kvp.Value.gameObject.SetActive(!hideResources);
	}
      }
    }

    if (hideAgents != _hideAgents) {
      _hideAgents = hideAgents;
      // All agents, workers and wagons included. Within one frame the worker and wagon blocks run
      // afterwards, so their changes win.
      foreach (ItemAgent agent in AgentManager.Instance.agents) {
	agent.gameObject.SetActive(!hideAgents);
      }
    }

    if (hideWorkers != _hideWorkers) {
      _hideWorkers = hideWorkers;
      foreach (ItemAgent agent in AgentManager.Instance.agents) {
	if (agent.type == ItemType.Worker) {
	  agent.gameObject.SetActive(!hideWorkers);
	}
      }
    }

    if (hideWagons != _hideWagons) {
      _hideWagons = hideWagons;
      foreach (ItemAgent agent in AgentManager.Instance.agents) {
	if (agent.type == ItemType.Wagon) {
	  agent.gameObject.SetActive(!hideWagons);
	}
      }
    }

    if (hideFish != _hideFish) {
      _hideFish = hideFish;
      SetResourceEnabled(ItemType.Fish, !hideFish);
    }
    if (hideTrees != _hideTrees) {
      // Only the shadow copy updates here. hideTrees still takes effect through the instanced Wood
      // draw gate below.
      _hideTrees = hideTrees;
      // Doesn't work since terrain trees, planter trees, not item sources
    }
    if (hideMinerals != _hideMinerals) {
      _hideMinerals = hideMinerals;
      SetResourceEnabled(ItemType.Stone, !hideMinerals);
      SetResourceEnabled(ItemType.Coal, !hideMinerals);
      SetResourceEnabled(ItemType.IronOre, !hideMinerals);
      SetResourceEnabled(ItemType.Gold, !hideMinerals);
    }
    if (hideMana != _hideMana) {
      _hideMana = hideMana;
      SetResourceEnabled(ItemType.Mana, !hideMana);
      SetResourceEnabled(ItemType.GemRed, !hideMana);
      SetResourceEnabled(ItemType.GemYellow, !hideMana);
      SetResourceEnabled(ItemType.GemBlue, !hideMana);
      SetResourceEnabled(ItemType.GemPurple, !hideMana);
    }

    if (hideStructures != _hideStructures) {
      _hideStructures = hideStructures;
      // All structures regardless of type. Re-showing them undoes the per-type flags handled
      // below.
      foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary) {
	foreach (Structure structure in kvp.Value) {
	  structure.gameObject.SetActive(!hideStructures);
	}
      }
    }

    // Scaffolds
    if (hideScaffolds != _hideScaffolds) {
      _hideScaffolds = hideScaffolds;
      // Each SetEnabled call scans every structure of every type and compares the type field.
      SetEnabled(StructureType.SupportHalf, !hideScaffolds);
      SetEnabled(StructureType.HalfSupportRamp, !hideScaffolds);
    }

    // Stairs
    if (hideStairs != _hideStairs) {
      _hideStairs = hideStairs;
      SetEnabled(StructureType.HalfStairs, !hideStairs);
    }

    // Rails
    if (hideRails != _hideRails) {
      _hideRails = hideRails;
      SetEnabled(StructureType.Rail, !hideRails);
      SetEnabled(StructureType.RailMagic, !hideRails);
    }

    // Bridges
    if (hideBridges != _hideBridges) {
      _hideBridges = hideBridges;
      SetEnabled(StructureType.StoneBridge, !hideBridges);
      SetEnabled(StructureType.WoodBridge, !hideBridges);
      SetEnabled(StructureType.StoneArch, !hideBridges);
      SetEnabled(StructureType.SupportWalkable, !hideBridges);
    }

    // Belts
    if (hideBelts != _hideBelts) {
      _hideBelts = hideBelts;
      SetEnabled(StructureType.ConveyorBeltCloth, !hideBelts);
      SetEnabled(StructureType.ConveyorBelt, !hideBelts);
      SetEnabled(StructureType.ConveyorBeltMagic, !hideBelts);
    }

    // Chutes
    if (hideChutes != _hideChutes) {
      _hideChutes = hideChutes;
      SetEnabled(StructureType.Chute, !hideChutes);
    }
    // Roads
    if (hideRoads != _hideRoads) {
      _hideRoads = hideRoads;
      SetEnabled(StructureType.FootPath, !hideRoads);
      SetEnabled(StructureType.Road, !hideRoads);
    }

    // Planters
    if (hidePlanters != _hidePlanters) {
      _hidePlanters = hidePlanters;
      SetEnabled(StructureType.FarmTile, !hidePlanters);
      SetEnabled(StructureType.TreePlanter, !hidePlanters);
    }

    // Mana Pipes
    if (hideManaPipes != _hideManaPipes) {
      _hideManaPipes = hideManaPipes;
      SetEnabled(StructureType.ManaPipe, !hideManaPipes);
      SetEnabled(StructureType.ManaConsumer, !hideManaPipes);
    }

    // Mana Pipe Items
    if (hideManaPipeItems != _hideManaPipeItems) {
      _hideManaPipeItems = hideManaPipeItems;
      foreach (ManaPipeItem item in AgentManager.Instance.manaPipeItemPool) {
	// Only pooled items that are in use get hidden, and showing them again reactivates those;
	// free items stay off.
	if (AgentManager.Instance.manaPipeItemPool.inUseObjects.ContainsKey(item.GetInstanceID())) {
	  item.gameObject.SetActive(!hideManaPipeItems);
	}
      }
    }

    // Stone Walls
    if (hideStone != _hideStone) {
      _hideStone = hideStone;
      SetEnabled(StructureType.StoneWall, !hideStone);
    }

    if (useResourceLOD != _useResourceLOD) {
      _useResourceLOD = useResourceLOD;
      // An existing LODGroup is just toggled. One is created only when enabling, with a single LOD
      // level holding all MeshRenderers, so Unity culls them once their screen-relative height
      // drops below 0.02.
      foreach (KeyValuePair<uint, BehaviorTarget> kvp in TargetManager.Instance.targetDictionary) {
	if (kvp.Value is ItemSource) {
	  ItemSource itemSource = (ItemSource)kvp.Value;
	  LODGroup lodGroup = itemSource.GetComponent<LODGroup>();
	  if (null != lodGroup) {
	    lodGroup.enabled = useResourceLOD;
	  } else if (useResourceLOD) {
	    lodGroup = itemSource.gameObject.AddComponent<LODGroup>();
	    Renderer[] renderers = itemSource.gameObject.GetComponentsInChildren<MeshRenderer>();
	    // LOD setting wasn't actually working below a certain distance, so we just used a hardcoded very very low number
	    LOD[] lods = { new LOD(0.02f, renderers) };
	    lodGroup.SetLODs(lods);
	    lodGroup.RecalculateBounds();
	  } 
	}
      }
    }

    if (hideLogistic != _hideLogistic) {
      _hideLogistic = hideLogistic;
      foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary) {
	foreach (Structure structure in kvp.Value) {
          // "Logistic" covers both PathLogicStructure and SensorStructure instances.
          if (structure is PathLogicStructure || structure is SensorStructure) {
	    structure.gameObject.SetActive(!hideLogistic);
	  }
	}
      }
    }

    if (hideComputational != _hideComputational) {
      _hideComputational = hideComputational;
      foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary) {
	foreach (Structure structure in kvp.Value) {
          if (structure is LogicStructure) {
	    structure.gameObject.SetActive(!hideComputational);
	  }
	}
      }
    }

    if (hideConveyors != _hideConveyors) {
      _hideConveyors = hideConveyors;
      foreach (PhysicalItemMover mover in AgentManager.Instance.physicalMoverPool) {
	// As with mana pipe items, only pooled movers currently in use are toggled.
	if (AgentManager.Instance.physicalMoverPool.inUseObjects.ContainsKey(mover.GetInstanceID())) {
	  mover.gameObject.SetActive(!hideConveyors);
	}
      }
    }

    if (hideLampLights != _hideLampLights) {
      _hideLampLights = hideLampLights;

      // The null check covers the case where no lantern structures exist.
      HashSet<Structure> lanterns = BuildingManager.Instance.structures.GetList(StructureType.DecorativeLantern);
      if (null != lanterns) {
        foreach (Structure lantern in lanterns) {
	  // The true argument searches inactive children too. A lantern without a Light component
	  // would make this call throw.
	  lantern.GetComponentInChildren<Light>(true).enabled = !hideLampLights;
	}
      }
    }

    if (hideRailCarts != _hideRailCarts) {
      _hideRailCarts = hideRailCarts;
      foreach (RailCart cart in AgentManager.Instance.railCarts) {
        cart.gameObject.SetActive(!hideRailCarts);
      }
    }

    if (useMeshInstancedResources != _useMeshInstancedResources) {
      _useMeshInstancedResources = useMeshInstancedResources;
      // Don't need to do anything, below reveals and hides the individual render managers when the toggle changes
    }

    // Shadows? Currently meshes don't cast shadows since they're so small that we don't have a shadow map in the game used for ditinguishing closely enough

    if (useMeshInstancing != _useMeshInstancing) {
      // Every item source and structure rebuilds its render through CreateRandomRender or
      // CreateRender so the new setting takes effect.
      _useMeshInstancing = useMeshInstancing;
      foreach (KeyValuePair<uint, BehaviorTarget> kvp in TargetManager.Instance.targetDictionary) {
        if (kvp.Value is ItemSource) {
          ((ItemSource)kvp.Value).CreateRandomRender();
        }
      }
      foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary) {
        foreach (Structure structure in kvp.Value) {
          structure.CreateRender();
        }
      }
    }

    // NB:  Even with the usage of MeshInstancing, it is important that the following resources remain
    // in the ItemSource prefabs as child mesh renderers as they are used in the recipie GUIs to
    // display inputs and outputs.  This includes things like ore, trees, and magic stones.
    if (useMeshInstancing && useMeshInstancedResources) {
      // These draws run every frame and do not depend on the SetActive calls above. Only the flags
      // checked here (grain, mana, stone, trees) hide instanced meshes. Tomato is never registered
      // in Init, and DrawInstancedResource draws nothing when GetList yields null.
      DrawInstancedResource(ItemType.GemYellow);
      DrawInstancedResource(ItemType.Apple);
      DrawInstancedResource(ItemType.Berries);
      DrawInstancedResource(ItemType.Coal);
      DrawInstancedResource(ItemType.Cotton);
      DrawInstancedResource(ItemType.GemPurple);
      DrawInstancedResource(ItemType.GemRed);
      DrawInstancedResource(ItemType.GoldOre);
      if (!hideGrain) {
	DrawInstancedResource(ItemType.Grain);
      }
      DrawInstancedResource(ItemType.Herb);
      DrawInstancedResource(ItemType.IronOre);
      if (!hideMana) {
	DrawInstancedResource(ItemType.Mana);
      }
      DrawInstancedResource(ItemType.Pear);
      if (!hideStone) {
	DrawInstancedResource(ItemType.Stone);
      }
      DrawInstancedResource(ItemType.Sugar);
      DrawInstancedResource(ItemType.Tomato);
      if (!hideTrees) {
	DrawInstancedResource(ItemType.Wood);
      }
      DrawInstancedResource(ItemType.GemAqua);
    }

    // Structure instancers need both flags. Grass below depends only on useInstancedGrass,
    // independent of useMeshInstancing.
    if (useMeshInstancing && useMeshInstancedStructures) {
      foreach (KeyValuePair<StructureType, MeshInstancer> kvp in structureInstancers) {
	kvp.Value.Draw();
      }
    }

    if (useInstancedGrass) {
      foreach (KeyValuePair<TerrainDetailType, MeshInstancer> kvp in detailInstancers) {
	kvp.Value.Draw();
      }
    }
  }

  public void SetWindMultiplier(float multiplier) {
    // Guards against calls before Init has created the dictionary. Only resource instancers
    // receive the multiplier; structure and detail instancers are left as they are.
    if (null != resourceInstancers) {
      foreach (KeyValuePair<ItemType, List<MeshInstancer>> kvp in resourceInstancers.dictionary) {
	foreach (MeshInstancer instancer in kvp.Value) {
	  instancer.SetWindMultiplier(multiplier);
	}
      }
    }
  }

  public void Reset() {
    // Calls Reset on every instancer but keeps them registered, unlike OnDisable, which disposes
    // them. Unity also calls a MonoBehaviour method named Reset in the editor when the component
    // is reset or first added.
    foreach (KeyValuePair<ItemType, List<MeshInstancer>> kvp in resourceInstancers.dictionary) {
      foreach (MeshInstancer instancer in kvp.Value) {
	instancer.Reset();
      }
    }
    foreach (KeyValuePair<StructureType, MeshInstancer> kvp in structureInstancers) {
      kvp.Value.Reset();
    }
    foreach (KeyValuePair<TerrainDetailType, MeshInstancer> kvp in detailInstancers) {
      kvp.Value.Reset();
    }
  }

  private void DrawInstancedResource(ItemType type) {
    List<MeshInstancer> instancers = resourceInstancers.GetList(type);
    if (null != instancers) {
      foreach (MeshInstancer instancer in instancers) {
	instancer.Draw();
      }
    }
  }

  /// <summary>
  /// Matches on each structure's own type field while walking every group in the structure
  /// dictionary.
  /// </summary>
  private void SetEnabled(StructureType t, bool enable) {
    foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary) {
      foreach (Structure structure in kvp.Value) {
	if (structure.type == t) {
	  structure.gameObject.SetActive(enable);
	}
      }
    }
  }

  private void SetResourceEnabled(ItemType t, bool enable) {
    foreach (KeyValuePair<uint, BehaviorTarget> kvp in TargetManager.Instance.targetDictionary) {
      if (kvp.Value is ItemSource) {
	ItemSource source = (ItemSource)kvp.Value;
	if (source.item == t) {
	  source.gameObject.SetActive(enable);
	}
      }
    }
  }

  /// <summary>
  /// Disposed instancers stay in the dictionaries. Nothing here recreates them if the component is
  /// enabled again.
  /// </summary>
  private void OnDisable() {
    foreach (KeyValuePair<ItemType, List<MeshInstancer>> kvp in resourceInstancers.dictionary) {
      foreach (MeshInstancer instancer in kvp.Value) {
	instancer.Dispose();
      }
    }
    foreach (KeyValuePair<StructureType, MeshInstancer> kvp in structureInstancers) {
      kvp.Value.Dispose();
    }
    foreach (KeyValuePair<TerrainDetailType, MeshInstancer> kvp in detailInstancers) {
      kvp.Value.Dispose();
    }
  }

  public MeshInstancer MeshInstancerForDetail(TerrainDetailType type) {
    MeshInstancer instancer;

    // Returns null for any detail type not registered, including every type when instancing is
    // disabled by preference.
    if (detailInstancers.TryGetValue(type, out instancer)) {
      return instancer;
    }

    return null;
  }

  public MeshInstancer MeshInstancerForStructure(StructureType type) {
    MeshInstancer instancer;

    if (structureInstancers.TryGetValue(type, out instancer)) {
      return instancer;
    }

    return null;
  }

  public MeshInstancer RandomInstancerForItemSource(ItemType itemType, bool isGrown) {
    // Ungrown sources never get an instanced mesh.
    if (!isGrown) {
      return null;
    }
    List<MeshInstancer> instancerList = resourceInstancers.GetList(itemType);
    if (null != instancerList) {
      if (instancerList.Count == 0) {
	return null;
      }
      if (instancerList.Count == 1) {
	return instancerList[0];
      }
      // Range's int overload excludes the upper bound, so with two meshes the index is 0 or 1.
      int index = UnityEngine.Random.Range(0, instancerList.Count); 
      return instancerList[index];
    }

    return null;
  }
}
