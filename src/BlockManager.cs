using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of the map: its blocks (by position, and by column), the terrain columns, the biomes
/// and seed the terrain and its natural resources are generated from, and the queue of positions
/// whose metadata (fill, nav, links) must be recalculated. Also creates the blocks' occupants.
/// </summary>
public class BlockManager : MonoBehaviour
{
    public static int maxY = 256;
    public static int seaLevel = 0;
    public static int seaLevelBlockY = 0;

    /// <summary>
    /// The square around the origin that is flattened for the base, and the width over which it
    /// blends back into the generated ground.
    /// </summary>
    public const int BaseRegionRadius = 5;
    public const int BaseRegionFalloff = 5;
    public const int BiomeRegionChunks = 3;

    public Dictionary<GridPos, Block> blocks;
    public Dictionary<Coord, BlockColumn> blockColumns;
    public Dictionary<Coord, TerrainColumn> terrainColumns;
    public Dictionary<Coord, BuildingType> hiddenBuildings;

    // terrain generation
    public List<Biome> biomeTemplateCache;
    public List<Biome> randomlyAvailableBiomes;
    public Biome optionalPrimaryBiome;
    public int primaryBiomeIndex;
    public int randomSeed;
    public Dictionary<ItemType, ResourceGenData> randomItemOffsets;
    public int maxChunkRadius;
    public int startChunkRadius = 1;
    public bool generateMapWithBaseRegion;
    public bool flattenOrigin;
    public GridPos baseOrigin;
    private float originFlatHeight;
    private System.Random seededRandom;

    // metadata
    public bool isHouseMarketRoadNetworkStale;
    public HashSet<GridPos> metadataQueue;
    public HashSet<GridPos> navAssessmentQueue;
    public HashSet<AccessPoint> accessPointMetadataQueue;
    public List<WaterBlock> waterBlocksToDestroy;
    private bool isProcessingMetadata;
    private List<GridPos> processingPositions;

    public Vector3 targetingParticlesPosition;

    private static BlockManager instance;
    public static BlockManager Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
        blocks = new Dictionary<GridPos, Block>();
        blockColumns = new Dictionary<Coord, BlockColumn>();
        terrainColumns = new Dictionary<Coord, TerrainColumn>();
        hiddenBuildings = new Dictionary<Coord, BuildingType>();
        biomeTemplateCache = new List<Biome>();
        randomlyAvailableBiomes = new List<Biome>();
        randomItemOffsets = new Dictionary<ItemType, ResourceGenData>(new ItemEqualityComparer());
        metadataQueue = new HashSet<GridPos>();
        navAssessmentQueue = new HashSet<GridPos>();
        accessPointMetadataQueue = new HashSet<AccessPoint>();
        waterBlocksToDestroy = new List<WaterBlock>();
        processingPositions = new List<GridPos>();
        InitializeRandomSeed(0);
    }

    void Update()
    {
        if (waterBlocksToDestroy.Count > 0)
        {
            foreach (WaterBlock w in waterBlocksToDestroy)
            {
                Destroy(w.gameObject);
            }
            waterBlocksToDestroy.Clear();
        }
    }

    #region Blocks

    public Block GetBlock(GridPos p)
    {
        Block b;
        blocks.TryGetValue(p, out b);
        return b;
    }

    public Block GetBlock(int x, int y, int z)
    {
        return GetBlock(new GridPos(x, y, z));
    }

    public BlockColumn GetBlockColumn(int x, int z)
    {
        BlockColumn column;
        blockColumns.TryGetValue(new Coord(x, z), out column);
        return column;
    }

    public BlockColumn AllocateBlockColumn(int x, int z)
    {
        Coord c = new Coord(x, z);
        BlockColumn column;
        if (!blockColumns.TryGetValue(c, out column))
        {
            column = new BlockColumn();
            blockColumns[c] = column;
        }
        return column;
    }

    public Block CreateEmptyBlock(GridPos p)
    {
        Block b = GetBlock(p);
        if (null != b)
        {
            return b;
        }
        b = Block.Create();
        b.data.position = p;
        blocks[p] = b;
        AllocateBlockColumn(p.x, p.z).Register(b, p.y);
        return b;
    }

    private Block GetOrCreateBlock(GridPos p)
    {
        return GetBlock(p) ?? CreateEmptyBlock(p);
    }

    public void DestroyBlock(Block b, bool updateMetadata)
    {
        GridPos p = b.Position;
        if (GetBlock(p) == b)
        {
            blocks.Remove(p);
            BlockColumn column = GetBlockColumn(p.x, p.z);
            if (null != column)
            {
                column.Remove(p.y);
            }
        }
        Block.DestroyBlock(b);
        if (updateMetadata)
        {
            QueueNear(p);
            ProcessMetadataQueue();
        }
    }

    /// <summary>
    /// Everything on the map goes: block occupants, water, terrain chunks and columns.
    /// </summary>
    public void ClearGridData()
    {
        foreach (Block b in blocks.Values)
        {
            b.DestroyAttachedComponents();
            Block.DestroyBlock(b);
        }
        blocks.Clear();
        blockColumns.Clear();
        if (null != WaterManager.Instance)
        {
            WaterManager.Instance.Clear();
        }
        TerrainManager.Instance.Clear();
        terrainColumns.Clear();
        hiddenBuildings.Clear();
        metadataQueue.Clear();
        navAssessmentQueue.Clear();
        accessPointMetadataQueue.Clear();
        waterBlocksToDestroy.Clear();
        baseOrigin = GridPos.Zero;
        isHouseMarketRoadNetworkStale = false;
    }

    public bool InBounds(GridPos p)
    {
        return null != GetTerrain(p);
    }

    public bool IsUnoccupied(GridPos p, Building ignoreBuilding)
    {
        Block b = GetBlock(p);
        return null == b || !b.HasAnyGameEntityExcept(ignoreBuilding);
    }

    public static GridPos ClosestBlockPos(Vector3 v)
    {
        return new GridPos(Mathf.RoundToInt(v.x), Mathf.FloorToInt(v.y / GridPos.blockHeight + 0.01f), Mathf.RoundToInt(v.z));
    }

    public static Vector3 CreateVectorForPos(GridPos p, OffsetType offsetType)
    {
        Vector3 v = p.WorldVector;
        switch (offsetType)
        {
            case OffsetType.BlockHalf:
                v.y += GridPos.blockHeight * 0.5f;
                break;
            case OffsetType.BlockMax:
                v.y += GridPos.blockHeight;
                break;
            case OffsetType.TerrainAverage:
                if (p.y < GridPos.minOverlayLayer && null != Instance.GetTerrain(p))
                {
                    GroundFillData fill = Instance.CombinedFillDataForPos(p);
                    float sum = 0f;
                    for (int i = 0; i < 4; i++)
                    {
                        sum += Mathf.Clamp(fill.GetGlobalCornerHeight(i), v.y, v.y + GridPos.blockHeight);
                    }
                    v.y = sum / 4f;
                }
                break;
            case OffsetType.WaterAligned:
                WaterColumn w = null != WaterManager.Instance ? WaterManager.Instance.GetWater(p) : null;
                v.y = null != w ? w.GlobalFill() : Mathf.Max(v.y, seaLevel);
                break;
        }
        return v;
    }

    #endregion

    #region Terrain columns and fill

    public TerrainColumn GetTerrain(int x, int z)
    {
        TerrainColumn c;
        terrainColumns.TryGetValue(new Coord(x, z), out c);
        return c;
    }

    public TerrainColumn GetTerrain(GridPos p)
    {
        return GetTerrain(p.x, p.z);
    }

    /// <summary>
    /// The surface block of the column; -maxY where there is no ground.
    /// </summary>
    public int GetTerrainGlobalMinY(int x, int z)
    {
        TerrainColumn c = GetTerrain(x, z);
        return null == c ? -maxY : c.globalMinBlockY;
    }

    public GridPos GetTerrainPos(int x, int z)
    {
        return new GridPos(x, GetTerrainGlobalMinY(x, z), z);
    }

    public void AddTerrainColumns(TerrainContainer container)
    {
        foreach (TerrainColumn c in container.Columns())
        {
            terrainColumns[c.coord] = c;
        }
    }

    public void RemoveTerrainColumns(TerrainContainer container)
    {
        foreach (TerrainColumn c in container.Columns())
        {
            if (GetTerrain(c.coord.x, c.coord.z) == c)
            {
                terrainColumns.Remove(c.coord);
            }
        }
    }

    public GroundFillData TerrainFillStateForPos(GridPos p)
    {
        TerrainColumn c = GetTerrain(p);
        if (null == c)
        {
            return new GroundFillData(GroundFillState.None, -1, 0f, 0f, 0f, 0f);
        }
        return FillDataForCorners(c.globalCorners, p.y * GridPos.blockHeight);
    }

    /// <summary>
    /// Classifies corner heights (0 NE, 1 SE, 2 SW, 3 NW) against the cell from baseHeight to one
    /// block above; see GroundFillState. rampDir is the side a slope rises toward, or -1.
    /// </summary>
    public static GroundFillData FillDataForCorners(float[] corners, float baseHeight)
    {
        const float e = 0.001f;
        float top = baseHeight + GridPos.blockHeight;
        float min = Mathf.Min(Mathf.Min(corners[0], corners[1]), Mathf.Min(corners[2], corners[3]));
        float max = Mathf.Max(Mathf.Max(corners[0], corners[1]), Mathf.Max(corners[2], corners[3]));
        GroundFillState state;
        int rampDir = -1;
        if (min >= top - e)
        {
            state = GroundFillState.Full;
        }
        else if (max <= baseHeight + e)
        {
            state = min >= baseHeight - e ? GroundFillState.EmptyButSupported : GroundFillState.Empty;
        }
        else if (min < baseHeight - e)
        {
            state = GroundFillState.CliffSide;
        }
        else if (max - min < e)
        {
            state = GroundFillState.EmptyButSupported;
        }
        else
        {
            rampDir = RampDir(corners);
            if (max <= top + e)
            {
                state = rampDir >= 0 ? GroundFillState.PartialRamp : GroundFillState.PartialUneven;
            }
            else if (max <= top + GridPos.blockHeight + e)
            {
                state = rampDir >= 0 ? GroundFillState.SteepRamp : GroundFillState.SteepUneven;
            }
            else
            {
                state = GroundFillState.CliffBase;
            }
        }
        return new GroundFillData(state, rampDir, corners);
    }

    /// <summary>
    /// The side whose two corners are level and higher than the two level corners opposite.
    /// </summary>
    private static int RampDir(float[] corners)
    {
        for (int d = 0; d < GridData.cardinalMax; d++)
        {
            int o = GridData.Inverse(d);
            float a = corners[GridPos.CornerIndexForSide(d, true)];
            float b = corners[GridPos.CornerIndexForSide(d, false)];
            float c = corners[GridPos.CornerIndexForSide(o, true)];
            float f = corners[GridPos.CornerIndexForSide(o, false)];
            if (Mathf.Approximately(a, b) && Mathf.Approximately(c, f) && a > c)
            {
                return d;
            }
        }
        return -1;
    }

    /// <summary>
    /// Ground and the structure in the cell together.
    /// </summary>
    public GroundFillData CombinedFillDataForPos(GridPos p)
    {
        Block b = GetBlock(p);
        if (null != b && null != b.structure)
        {
            b.data.LoadLocalFillMetadata();
            return b.data.combinedFillData;
        }
        return TerrainFillStateForPos(p);
    }

    /// <summary>
    /// What something placed in the cell would stand on: its own fill, or flat support from a
    /// carrying structure in the cell below.
    /// </summary>
    public GroundFillData FoundationDataForPos(GridPos p)
    {
        GroundFillData fill = CombinedFillDataForPos(p);
        if (fill.fillState == GroundFillState.Empty)
        {
            Block below = GetBlock(p.Down);
            if (null != below && null != below.structure)
            {
                below.data.LoadLocalFillMetadata();
                if (below.data.canSupportBlocksAbove)
                {
                    return GroundFillData.FullSupportFill(p.y * GridPos.blockHeight);
                }
            }
        }
        return fill;
    }

    /// <summary>
    /// FoundationDataForPos as it would be with the proposed structure built: in the cell it lifts
    /// the surface, in the cell below a full structure carries it.
    /// </summary>
    public GroundFillData CombinedFoundationDataForPosAndProposedStructure(GridPos p, AdditionalStructure proposed)
    {
        if (null != proposed)
        {
            float floor = p.y * GridPos.blockHeight;
            if (proposed.position.Equals(p))
            {
                GroundFillData ground = CombinedFillDataForPos(p);
                float[] corners = new float[4];
                GroundFillState state = Structure.Def(proposed.structureType).fillState;
                for (int i = 0; i < 4; i++)
                {
                    corners[i] = Mathf.Max(ground.GetGlobalCornerHeight(i), floor + Structure.NavEdgeHeight(state, proposed.facingDir, i + 4));
                }
                return FillDataForCorners(corners, floor);
            }
            if (proposed.position.Equals(p.Down) && Structure.Def(proposed.structureType).fillState == GroundFillState.Full)
            {
                return GroundFillData.FullSupportFill(floor);
            }
        }
        return FoundationDataForPos(p);
    }

    #endregion

    #region Water

    /// <summary>
    /// Open sea: the sea's block over ground that lies wholly below sea level.
    /// </summary>
    public bool IsSea(GridPos p)
    {
        TerrainColumn c = GetTerrain(p);
        return null != c && p.y == seaLevelBlockY && c.globalMax < seaLevel;
    }

    public bool IsWater(GridPos p)
    {
        if (null != WaterManager.Instance && null != WaterManager.Instance.GetWater(p))
        {
            return true;
        }
        TerrainColumn c = GetTerrain(p);
        return null != c && p.y <= seaLevelBlockY && c.globalMin < seaLevel;
    }

    public bool IsWaterAdjacent(GridPos p)
    {
        for (int i = 0; i < GridData.cardinalMax; i++)
        {
            if (IsWater(p.Offset(i)))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsWaterAdjacent(GridPos p, BuildingType buildingType, int facingDir)
    {
        foreach (GridPos q in Building.OccupyingPositions(buildingType, p, facingDir))
        {
            if (q.y == p.y && IsWaterAdjacent(q))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The simple sea is a plane (GameManager.useSimpleWater); otherwise the sea is filled with
    /// source columns at sea level.
    /// </summary>
    public void AddTerrainWater()
    {
        if (GameManager.useSimpleWater || null == WaterManager.Instance)
        {
            return;
        }
        foreach (TerrainContainer container in TerrainManager.Instance.terrainDictionary.Values)
        {
            if (container.isTemporary)
            {
                continue;
            }
            foreach (TerrainColumn c in container.Columns())
            {
                GridPos p = new GridPos(c.coord.x, seaLevelBlockY, c.coord.z);
                if (IsSea(p) && null == WaterManager.Instance.GetWater(p))
                {
                    WaterColumn w = WaterManager.Instance.CreateWaterColumn(p, seaLevel - p.y * GridPos.blockHeight);
                    w.isSource = true;
                    w.isActive = false;
                }
            }
        }
    }

    #endregion

    #region Biomes and generation

    /// <summary>
    /// The biome templates offered when creating a game, from the biome files.
    /// </summary>
    public void LoadBiomeCache()
    {
        biomeTemplateCache.Clear();
        foreach (BiomeSaveFile file in BiomeSaveFile.DefaultBiomeFiles())
        {
            if (null == file || null == file.rootStack)
            {
                Debug.LogError("Could not read a biome file");
                continue;
            }
            Biome biome = new Biome(file.rootStack);
            biome.primaryTexture = file.primaryTextureType;
            if (null != file.resourceAdjustments)
            {
                foreach (ItemCount itemCount in file.resourceAdjustments)
                {
                    biome.resourceAdjustments[itemCount.itemType] = itemCount.count;
                }
            }
            file.rootStack.CacheCalculations();
            biomeTemplateCache.Add(biome);
        }
        Debug.Log("Loaded biomes: " + biomeTemplateCache.Count);
    }

    public TerrainGenFunctionStack GetStackEmpty()
    {
        TerrainGenFunctionStack stack = new TerrainGenFunctionStack();
        stack.displayName = "Empty";
        return stack;
    }

    /// <summary>
    /// The "Plains And Rivers" template; a plain noise stack of that name if no file has it.
    /// </summary>
    public TerrainGenFunctionStack GetStackPlainsAndRivers()
    {
        foreach (Biome b in biomeTemplateCache)
        {
            if (b.genFunction.displayName == "Plains And Rivers")
            {
                return b.genFunction;
            }
        }
        TerrainGenFunctionStack stack = new TerrainGenFunctionStack();
        stack.displayName = "Plains And Rivers";
        stack.functions.Add(new TerrainGenFunctionNoise());
        stack.CacheCalculations();
        return stack;
    }

    public void InitializeRandomSeed(int seed)
    {
        randomSeed = seed;
        seededRandom = RepeatableRandom.SeededInstance(seed);
    }

    public Vector2 RandomNoiseOffset()
    {
        return new Vector2((float)seededRandom.NextDouble() * 10000f, (float)seededRandom.NextDouble() * 10000f);
    }

    /// <summary>
    /// One noise field per natural resource: a cell grows the resource where its noise passes the
    /// threshold: trees commonly, stone, fish and the common ores in patches, the rest rarely.
    /// </summary>
    public void InitializeDefaultItemGenData()
    {
        randomItemOffsets.Clear();
        foreach (ItemType item in Data.Instance.naturalResources)
        {
            float threshold = 0.9f;
            float scale = 8f;
            if (item == ItemType.Wood)
            {
                threshold = 0.62f;
                scale = 10f;
            }
            else if (item == ItemType.Stone || item == ItemType.Fish)
            {
                threshold = 0.75f;
            }
            else if (item == ItemType.IronOre || item == ItemType.Coal)
            {
                threshold = 0.82f;
            }
            randomItemOffsets[item] = new ResourceGenData(item, RandomNoiseOffset(), threshold, scale);
        }
    }

    public static int MaxChunkRadiusForMapSizeType(MapSizeType mapSize)
    {
        switch (mapSize)
        {
            case MapSizeType.ExtremeSmall: return 2;
            case MapSizeType.Small: return 3;
            case MapSizeType.Medium: return 5;
            case MapSizeType.Large: return 7;
            case MapSizeType.ExtremeLarge: return 10;
            default: return 0;
        }
    }

    public Biome PrimaryBiome()
    {
        if (primaryBiomeIndex >= 0 && primaryBiomeIndex < randomlyAvailableBiomes.Count)
        {
            return randomlyAvailableBiomes[primaryBiomeIndex];
        }
        return optionalPrimaryBiome;
    }

    /// <summary>
    /// The start region has the primary biome; beyond it each square of BiomeRegionChunks chunks
    /// draws one of the available biomes from the seed.
    /// </summary>
    public Biome BiomeForChunk(Coord chunkCoord)
    {
        if (randomlyAvailableBiomes.Count == 0 || (Mathf.Abs(chunkCoord.x) <= startChunkRadius && Mathf.Abs(chunkCoord.z) <= startChunkRadius))
        {
            return PrimaryBiome();
        }
        int rx = Mathf.FloorToInt((float)chunkCoord.x / BiomeRegionChunks);
        int rz = Mathf.FloorToInt((float)chunkCoord.z / BiomeRegionChunks);
        System.Random r = RepeatableRandom.SeededInstance(unchecked(randomSeed ^ (rx * 73856093) ^ (rz * 19349663)));
        return randomlyAvailableBiomes[r.Next(randomlyAvailableBiomes.Count)];
    }

    private float BiomeHeight(Coord chunkCoord, float x, float z)
    {
        Biome b = BiomeForChunk(chunkCoord);
        return null == b ? 0f : b.HeightAt(x, z, randomSeed);
    }

    /// <summary>
    /// The ground height at a corner: the biomes of the four nearest chunk centres blended by
    /// distance, flattened around the origin when the base region or a flat origin is asked for.
    /// </summary>
    public float GeneratedHeightAt(float x, float z)
    {
        float h = BlendedBiomeHeight(x, z);
        if (flattenOrigin || generateMapWithBaseRegion)
        {
            float d = Mathf.Max(Mathf.Abs(x), Mathf.Abs(z));
            h = Mathf.Lerp(originFlatHeight, h, Mathf.Clamp01((d - BaseRegionRadius) / BaseRegionFalloff));
        }
        return h;
    }

    private float BlendedBiomeHeight(float x, float z)
    {
        int n = TerrainManager.terrainSize;
        float u = (x + 0.5f) / n - 0.5f;
        float v = (z + 0.5f) / n - 0.5f;
        int cx = Mathf.FloorToInt(u);
        int cz = Mathf.FloorToInt(v);
        float tu = Mathf.SmoothStep(0f, 1f, u - cx);
        float tv = Mathf.SmoothStep(0f, 1f, v - cz);
        Biome b00 = BiomeForChunk(new Coord(cx, cz));
        float h;
        if (b00 == BiomeForChunk(new Coord(cx + 1, cz)) && b00 == BiomeForChunk(new Coord(cx, cz + 1)) && b00 == BiomeForChunk(new Coord(cx + 1, cz + 1)))
        {
            h = BiomeHeight(new Coord(cx, cz), x, z);
        }
        else
        {
            float h0 = Mathf.Lerp(BiomeHeight(new Coord(cx, cz), x, z), BiomeHeight(new Coord(cx + 1, cz), x, z), tu);
            float h1 = Mathf.Lerp(BiomeHeight(new Coord(cx, cz + 1), x, z), BiomeHeight(new Coord(cx + 1, cz + 1), x, z), tu);
            h = Mathf.Lerp(h0, h1, tv);
        }
        return h;
    }

    public void GenerateHeightmap(TerrainContainer container)
    {
        int n = TerrainManager.terrainSize;
        container.biome = BiomeForChunk(container.coord);
        for (int i = 0; i <= n; i++)
        {
            for (int j = 0; j <= n; j++)
            {
                float h = GeneratedHeightAt(container.minGridPosCoord.x - 0.5f + i, container.minGridPosCoord.z - 0.5f + j);
                container.heightmapCondensed[i, j] = GridPos.ByteFromWorldHeight(h);
            }
        }
        container.ApplyHeightmapToAllColumns();
        container.ApplyHeightmapToMesh();
    }

    /// <summary>
    /// Starts a new map: biomes as chosen, a new seed and resource fields, then the start region.
    /// </summary>
    public void GenerateRandomMap(Biome primaryBiome, List<Biome> availableBiomes, MapSizeType mapSize)
    {
        randomlyAvailableBiomes.Clear();
        if (null != availableBiomes)
        {
            foreach (Biome b in availableBiomes)
            {
                if (null != b && !randomlyAvailableBiomes.Contains(b))
                {
                    randomlyAvailableBiomes.Add(b);
                }
            }
        }
        if (null == primaryBiome)
        {
            primaryBiome = randomlyAvailableBiomes.Count > 0 ? randomlyAvailableBiomes[0] : new Biome(GetStackEmpty());
        }
        primaryBiomeIndex = randomlyAvailableBiomes.IndexOf(primaryBiome);
        optionalPrimaryBiome = primaryBiomeIndex < 0 ? primaryBiome : null;
        startChunkRadius = mapSize == MapSizeType.ExtremeSmall ? 0 : 1;
        InitializeRandomSeed(GameManager.Instance.rng.Next());
        InitializeDefaultItemGenData();
        BuildMapWithCurrentParameters();
    }

    /// <summary>
    /// Rebuilds the start region from the current biomes, seed and flags, replacing the map. The
    /// biomes are recached first, as the generator menu may have changed them.
    /// </summary>
    public void BuildMapWithCurrentParameters()
    {
        ClearGridData();
        if (null != PrimaryBiome())
        {
            PrimaryBiome().genFunction.CacheCalculations();
        }
        foreach (Biome b in randomlyAvailableBiomes)
        {
            b.genFunction.CacheCalculations();
        }
        originFlatHeight = Mathf.Max(TerrainColumn.Snap(BlendedBiomeHeight(0f, 0f)), seaLevel + GridPos.blockHeight);
        for (int cx = -startChunkRadius; cx <= startChunkRadius; cx++)
        {
            for (int cz = -startChunkRadius; cz <= startChunkRadius; cz++)
            {
                TerrainManager.Instance.Create(new Coord(cx, cz), false);
            }
        }
        baseOrigin = GetTerrainPos(0, 0);
    }

    #endregion

    #region Natural resources

    /// <summary>
    /// 0..1 gradient noise of a resource field at (x, z), from its offset and scale.
    /// </summary>
    private static bool ResourceNoisePasses(ResourceGenData d, int x, int z, float factor)
    {
        float scale = Mathf.Max(d.scale, 0.01f);
        float n = TerrainGenFunctionNoise.Noise01((x + d.offsetX) / scale, (z + d.offsetZ) / scale);
        if (n <= 1f - (1f - d.threshold) * factor)
        {
            return false;
        }
        if (d.secondaryScale > 0f)
        {
            float n2 = TerrainGenFunctionNoise.Noise01((x + d.offsetX2) / d.secondaryScale, (z + d.offsetZ2) / d.secondaryScale);
            return n2 > d.secondaryThreshold;
        }
        return true;
    }

    /// <summary>
    /// Grows the resource at (x, z) where its field passes and the ground suits it: fish on open
    /// sea, anything else on dry ground that is flat or gently sloped. The source sits on the
    /// surface, or at minY when that is higher.
    /// </summary>
    public ItemSource TestForItemSource(ItemType itemType, int x, int z, int minY)
    {
        ResourceGenData d;
        TerrainColumn column = GetTerrain(x, z);
        if (null == column || !randomItemOffsets.TryGetValue(itemType, out d))
        {
            return null;
        }
        Biome biome = null != column.container ? column.container.biome : null;
        if (!ResourceNoisePasses(d, x, z, null == biome ? 1f : biome.ResourceFactor(itemType)))
        {
            return null;
        }
        GridPos p = new GridPos(x, Mathf.Max(column.globalMinBlockY, minY), z);
        if (!IsUnoccupied(p, null))
        {
            return null;
        }
        if (itemType == ItemType.Fish)
        {
            if (!IsSea(p))
            {
                return null;
            }
        }
        else
        {
            GroundFillState state = TerrainFillStateForPos(p).fillState;
            if (column.globalMin < seaLevel || (state != GroundFillState.EmptyButSupported && state != GroundFillState.PartialRamp))
            {
                return null;
            }
        }
        return CreateItemSource(itemType, p, TargetManager.Index, 1f);
    }

    /// <summary>
    /// Natural resources for every chunk of the map (not those still for sale).
    /// </summary>
    public void AddAllTerrainEntities()
    {
        foreach (TerrainContainer container in new List<TerrainContainer>(TerrainManager.Instance.terrainDictionary.Values))
        {
            if (!container.isTemporary)
            {
                AddTerrainEntities(container);
            }
        }
    }

    /// <summary>
    /// Natural resources for one chunk, once; the base region stays clear.
    /// </summary>
    public void AddTerrainEntities(TerrainContainer container)
    {
        if (container.hasTerrainEntities)
        {
            return;
        }
        container.hasTerrainEntities = true;
        foreach (TerrainColumn column in container.Columns())
        {
            if (generateMapWithBaseRegion && Mathf.Abs(column.coord.x - baseOrigin.x) <= BaseRegionRadius && Mathf.Abs(column.coord.z - baseOrigin.z) <= BaseRegionRadius)
            {
                continue;
            }
            foreach (ItemType itemType in randomItemOffsets.Keys)
            {
                int minY = itemType == ItemType.Fish ? seaLevelBlockY : -maxY;
                if (null != TestForItemSource(itemType, column.coord.x, column.coord.z, minY))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Full grass on dry ground not covered by anything.
    /// </summary>
    public void LoadDefaultGrass()
    {
        int n = TerrainManager.terrainSize;
        foreach (TerrainContainer container in TerrainManager.Instance.terrainDictionary.Values)
        {
            int[,] layer = new int[n, n];
            foreach (TerrainColumn c in container.Columns())
            {
                bool covered = null != GetBlock(new GridPos(c.coord.x, c.globalMinBlockY, c.coord.z));
                layer[c.coord.z - container.minGridPosCoord.z, c.coord.x - container.minGridPosCoord.x] = covered || c.globalMin < seaLevel + GridPos.blockHeight ? 0 : TerrainUtility.GrassDensity;
            }
            container.terrain.terrainData.SetDetailLayer(0, 0, 0, layer);
        }
    }

    #endregion

    #region Metadata

    public void TryQueueMetadata(GridPos p)
    {
        metadataQueue.Add(p);
    }

    /// <summary>
    /// The cell, its four sides and the cells above and below it.
    /// </summary>
    private void QueueNear(GridPos p)
    {
        metadataQueue.Add(p);
        for (int i = 0; i < GridData.cardinalMax; i++)
        {
            metadataQueue.Add(p.Offset(i));
        }
        metadataQueue.Add(p.Up);
        metadataQueue.Add(p.Down);
    }

    public void UpdateMetadataNear(Block b)
    {
        QueueNear(b.Position);
        ProcessMetadataQueue();
    }

    /// <summary>
    /// Recalculates every queued position: block fill data, then nav nodes (purchased ground only),
    /// then the links between neighbouring nodes, then the occupants (path connections, neighbour
    /// scans, building and resource validity), then queued access points. Work queued meanwhile is
    /// taken in further rounds.
    /// </summary>
    public void ProcessMetadataQueue()
    {
        if (isProcessingMetadata)
        {
            return;
        }
        isProcessingMetadata = true;
        NavManager nav = NavManager.Instance;
        for (int round = 0; round < 8 && (metadataQueue.Count > 0 || navAssessmentQueue.Count > 0 || accessPointMetadataQueue.Count > 0); round++)
        {
            processingPositions.Clear();
            processingPositions.AddRange(metadataQueue);
            foreach (GridPos p in navAssessmentQueue)
            {
                if (!metadataQueue.Contains(p))
                {
                    processingPositions.Add(p);
                }
            }
            metadataQueue.Clear();
            navAssessmentQueue.Clear();

            foreach (GridPos p in processingPositions)
            {
                Block b = GetBlock(p);
                if (null != b)
                {
                    b.CalcLocalMetadata();
                    // water at rest here flows again: a cell beside it may have opened (a dam)
                    if (null != b.waterColumn)
                    {
                        b.waterColumn.isActive = true;
                    }
                }
            }
            foreach (GridPos p in processingPositions)
            {
                if (TerrainManager.HasPurchased(p.x, p.z))
                {
                    nav.UpdateLocalNavDataAtPosition(p);
                }
            }
            foreach (GridPos p in processingPositions)
            {
                RecalcNavNeighbors(p);
            }
            foreach (GridPos p in processingPositions)
            {
                Block b = GetBlock(p);
                if (null == b)
                {
                    continue;
                }
                b.CalcPathConnectionsAndDisplay();
                if (null != b.structure) b.structure.CalcNeighborMetadata();
                if (null != b.pathStructure) b.pathStructure.CalcNeighborMetadata();
                if (null != b.overlayStructure) b.overlayStructure.CalcNeighborMetadata();
                if (null != b.building)
                {
                    b.building.CalcNeighborMetadata();
                    b.building.AssessValidityOnMetadataChange();
                }
                if (null != b.itemSource) b.itemSource.AssessValidityOnMetadataChange();
            }
            if (accessPointMetadataQueue.Count > 0)
            {
                List<AccessPoint> points = new List<AccessPoint>(accessPointMetadataQueue);
                accessPointMetadataQueue.Clear();
                foreach (AccessPoint a in points)
                {
                    a.RecalcNavLink();
                }
            }
        }
        isProcessingMetadata = false;
    }

    /// <summary>
    /// Relinks the nav node at p and those beside, above and below it.
    /// </summary>
    private void RecalcNavNeighbors(GridPos p)
    {
        NavManager nav = NavManager.Instance;
        NavData d = nav.GetData(p);
        if (null != d) d.CalcMatchingNeighbors();
        for (int i = 0; i < GridData.cardinalMax; i++)
        {
            d = nav.GetData(p.Offset(i));
            if (null != d) d.CalcMatchingNeighbors();
        }
        d = nav.GetData(p.Up);
        if (null != d) d.CalcMatchingNeighbors();
        d = nav.GetData(p.Down);
        if (null != d) d.CalcMatchingNeighbors();
    }

    /// <summary>
    /// Nav nodes of the paths queued for a fresh assessment (e.g. pipe connectors that paired).
    /// </summary>
    public void ProcessNavUpdateQueue()
    {
        ProcessMetadataQueue();
    }

    /// <summary>
    /// The cells of a column that may carry a nav node: around the ground surface, the sea
    /// surface, and every block of the column.
    /// </summary>
    public IEnumerable<GridPos> NavCandidatePositions(TerrainColumn c)
    {
        HashSet<int> ys = new HashSet<int>();
        for (int y = c.globalMinBlockY - 1; y <= c.globalMaxBlockY + 1; y++)
        {
            ys.Add(y);
        }
        if (c.globalMin < seaLevel)
        {
            ys.Add(seaLevelBlockY);
        }
        BlockColumn column = GetBlockColumn(c.coord.x, c.coord.z);
        if (null != column)
        {
            foreach (int y in column.blocks.Keys)
            {
                ys.Add(y);
            }
        }
        foreach (int y in ys)
        {
            yield return new GridPos(c.coord.x, y, c.coord.z);
        }
    }

    public void CalcMetadataForContainer(TerrainContainer container)
    {
        foreach (TerrainColumn c in container.Columns())
        {
            BlockColumn column = GetBlockColumn(c.coord.x, c.coord.z);
            if (null != column)
            {
                foreach (Block b in column.blocks.Values)
                {
                    b.CalcLocalMetadata();
                }
            }
        }
    }

    /// <summary>
    /// Relinks the nav nodes of a chunk and of the ring of columns around it.
    /// </summary>
    public void RecalcNavNeighborsForContainer(TerrainContainer container)
    {
        for (int x = container.minGridPosCoord.x - 1; x <= container.maxGridPosCoord.x + 1; x++)
        {
            for (int z = container.minGridPosCoord.z - 1; z <= container.maxGridPosCoord.z + 1; z++)
            {
                TerrainColumn c = GetTerrain(x, z);
                if (null == c)
                {
                    continue;
                }
                foreach (GridPos p in NavCandidatePositions(c))
                {
                    NavData d = NavManager.Instance.GetData(p);
                    if (null != d)
                    {
                        d.CalcMatchingNeighbors();
                    }
                }
            }
        }
    }

    /// <summary>
    /// After creating or loading a map: fill data of every block, every nav node and link, and
    /// every path connection.
    /// </summary>
    public void CalculateAllMetadataAndMeshes()
    {
        foreach (TerrainContainer container in TerrainManager.Instance.terrainDictionary.Values)
        {
            container.ApplyHeightmapToMesh();
        }
        List<Block> all = new List<Block>(blocks.Values);
        foreach (Block b in all)
        {
            b.CalcLocalMetadata();
        }
        NavManager.Instance.ScanAll();
        foreach (Block b in all)
        {
            b.CalcPathConnectionsAndDisplay();
        }
        metadataQueue.Clear();
        navAssessmentQueue.Clear();
    }

    public void ScanAllChutes()
    {
        HashSet<Structure> chutes = BuildingManager.Instance.structures.GetList(StructureType.Chute);
        if (null != chutes)
        {
            foreach (Structure chute in chutes)
            {
                chute.CalcNeighborMetadata();
            }
        }
    }

    /// <summary>
    /// Overlay structures (pipe connectors) rescan what they connect to.
    /// </summary>
    public void ScanAllOverlayConnectors()
    {
        foreach (KeyValuePair<StructureType, HashSet<Structure>> kvp in BuildingManager.Instance.structures.dictionary)
        {
            if (!Structure.IsOverlay(kvp.Key))
            {
                continue;
            }
            foreach (Structure s in kvp.Value)
            {
                s.CalcNeighborMetadata();
            }
        }
    }

    /// <summary>
    /// After ground under p changed: its occupants move to the column's new surface.
    /// </summary>
    public void TestRepositionTerrainStructure(GridPos p)
    {
        TerrainColumn column = GetTerrain(p);
        Block b = GetBlock(p);
        TryQueueMetadata(p);
        if (null == column || null == b)
        {
            return;
        }
        GridPos surface = new GridPos(p.x, column.globalMinBlockY, p.z);
        if (surface.Equals(p))
        {
            return;
        }
        if (null != b.building && IsUnoccupied(surface, b.building))
        {
            MoveBuildingToBlock(b.building, surface, b.building.facingDir);
            b.building.OnRepositioned();
        }
        if (null != b.itemSource && IsUnoccupied(surface, null))
        {
            b.itemSource.MoveToBlock(surface);
        }
        if (null != b.pathStructure && IsUnoccupied(surface, null))
        {
            StructureType type = b.pathStructure.type;
            int facingDir = b.pathStructure.facingDir;
            b.pathStructure.RemoveFromGame(false);
            CreateStructure(type, surface, facingDir);
        }
        TryQueueMetadata(surface);
        if (GetBlock(p) == b && b.IsEmpty())
        {
            DestroyBlock(b, false);
        }
    }

    #endregion

    #region Occupants

    public static Building HighestBuilding(GridPos p)
    {
        BlockColumn column = Instance.GetBlockColumn(p.x, p.z);
        if (null == column)
        {
            return null;
        }
        Building highest = null;
        int highestY = int.MinValue;
        foreach (KeyValuePair<int, Block> kvp in column.blocks)
        {
            Building b = kvp.Value.GetBuilding();
            if (null != b && kvp.Key < GridPos.minOverlayLayer && kvp.Key > highestY)
            {
                highest = b;
                highestY = kvp.Key;
            }
        }
        return highest;
    }

    /// <summary>
    /// The building standing on the ground of column (x, z).
    /// </summary>
    public static Building TerrainBuilding(int x, int z)
    {
        Block b = Instance.GetBlock(Instance.GetTerrainPos(x, z));
        return null == b ? null : b.GetBuilding();
    }

    /// <summary>
    /// The building filling p; with searchColumn, the highest one anywhere in p's column.
    /// </summary>
    public Building TryGetBuilding(GridPos p, bool searchColumn)
    {
        if (searchColumn)
        {
            return HighestBuilding(p);
        }
        Block b = GetBlock(p);
        return null == b ? null : b.GetBuilding();
    }

    /// <summary>
    /// How items pass a belt at p by default: the way of the building access point there.
    /// </summary>
    public AccessType DefaultAccessForPos(StructureType structureType, GridPos p, out int inputFacingDir)
    {
        AccessPoint a = NavManager.Instance.GetAccessPoint(p);
        if (null == a)
        {
            inputFacingDir = GridData.dirNone;
            return AccessType.InOut;
        }
        inputFacingDir = a.worldFacingDir;
        return a.accessType;
    }

    /// <summary>
    /// The connector a pipe of this type ends in when a building stands beside its end (in
    /// direction dir): it links the pipe to that building. With bridgeAllowed, a connector of the
    /// same kind beside it will do too.
    /// </summary>
    public AdditionalStructure CalcAutoConnector(StructureType pipeType, GridPos p, int dir, bool bridgeAllowed)
    {
        StructureType connector;
        switch (pipeType)
        {
            case StructureType.ManaPipe: connector = StructureType.ManaConsumer; break;
            case StructureType.SteamPipe: connector = StructureType.SteamConnector; break;
            case StructureType.OmniPipe: connector = StructureType.OmniConnector; break;
            default: return null;
        }
        if (dir < 0 || dir >= GridData.cardinalMax)
        {
            return null;
        }
        GridPos side = p.Offset(dir);
        Building building = HighestBuilding(side);
        if (null != building)
        {
            return new AdditionalStructure(connector, p, dir, building.block.Position, dir);
        }
        Block b = GetBlock(side);
        if (bridgeAllowed && null != b && null != b.overlayStructure && b.overlayStructure.type == connector)
        {
            return new AdditionalStructure(connector, p, dir, side, dir);
        }
        return null;
    }

    public static bool TryApplyFarmingAction(Structure structure, FarmingAction action)
    {
        FarmTile tile = structure as FarmTile;
        if (null == tile)
        {
            return false;
        }
        ProgressValue value = action == FarmingAction.ApplyWater ? tile.waterAmount : action == FarmingAction.ApplyFertilizer ? tile.fertilizerAmount : null;
        if (null == value)
        {
            return false;
        }
        value.ModifyValue(value.RemainingCapacity());
        return true;
    }

    /// <summary>
    /// Whether the ground carries a building whose bottom cell is foundationPos.
    /// </summary>
    public static InvalidReason BuildResultTerrainTest(BuildingType buildingType, GridPos foundationPos)
    {
        BlockManager bm = Instance;
        if (null == bm.GetTerrain(foundationPos))
        {
            return InvalidReason.RequiresTerrain;
        }
        GridPos cell = foundationPos;
        if (bm.IsSea(cell))
        {
            return Building.CanFloatOnWater(buildingType) ? InvalidReason.None : InvalidReason.TargetBlockedByWater;
        }
        if (null != WaterManager.Instance && null != WaterManager.Instance.GetWater(cell))
        {
            return InvalidReason.TargetBlockedByWater;
        }
        switch (bm.FoundationDataForPos(cell).fillState)
        {
            case GroundFillState.EmptyButSupported:
                return InvalidReason.None;
            case GroundFillState.PartialRamp:
            case GroundFillState.PartialUneven:
                return InvalidReason.UnevenTerrain;
            case GroundFillState.SteepRamp:
            case GroundFillState.SteepUneven:
            case GroundFillState.CliffBase:
            case GroundFillState.CliffSide:
                return InvalidReason.SteepTerrain;
            case GroundFillState.Full:
                return InvalidReason.Occupied;
            default:
                return InvalidReason.RequiresTerrain;
        }
    }

    /// <summary>
    /// Every bottom cell of the building at its new place rests flat (or floats, where it may).
    /// </summary>
    public bool IsRepositionTargetFoundationSupported(BuildingType buildingType, GridPos p, int facingDir)
    {
        foreach (GridPos foundation in Building.FoundationPositions(buildingType, p, facingDir))
        {
            if (BuildResultTerrainTest(buildingType, foundation) != InvalidReason.None)
            {
                return false;
            }
        }
        return true;
    }

    private void PlaceBuildingCells(Building b, GridPos p)
    {
        Block origin = GetOrCreateBlock(p);
        b.block = origin;
        origin.building = b;
        foreach (GridPos q in Building.OccupyingPositions(b.type, p, b.facingDir))
        {
            GetOrCreateBlock(q).obstructingBuilding = b;
            QueueNear(q);
        }
    }

    private void ClearBuildingCells(Building b)
    {
        if (null == b.block)
        {
            return;
        }
        GridPos p = b.block.Position;
        foreach (GridPos q in Building.OccupyingPositions(b.type, p, b.facingDir))
        {
            Block cell = GetBlock(q);
            if (null == cell)
            {
                continue;
            }
            if (cell.obstructingBuilding == b)
            {
                cell.obstructingBuilding = null;
            }
            if (cell.building == b)
            {
                cell.building = null;
            }
            QueueNear(q);
            if (cell.IsEmpty())
            {
                DestroyBlock(cell, false);
            }
        }
    }

    /// <summary>
    /// A building of the type at p: from its prefab, filling its cells, registered under
    /// targetID. Its metadata is queued, not yet processed.
    /// </summary>
    public Building CreateBuilding(BuildingType buildingType, GridPos p, int facingDir, uint targetID)
    {
        GameObject go = Instantiate(Building.PrefabForBuilding(buildingType), CreateVectorForPos(p, Building.RenderOffset(buildingType)), GridData.RotationForDir(facingDir), GameManager.Instance.structureParent);
        AddCursorCollider(go, 0);
        go.SetActive(true);
        Building b = go.GetComponent<Building>();
        b.type = buildingType;
        b.facingDir = facingDir;
        PlaceBuildingCells(b, p);
        TargetManager.Add(b, targetID);
        b.PerformCreateFromCursor(buildingType);
        return b;
    }

    /// <summary>
    /// The box over its cell that the cursor hits, on the physics layer that the cursor's selection
    /// mask tells apart (8 paths, 9 rails, 0 the rest), as the prefab would hold it; previews,
    /// made from the same prefabs, stay without one.
    /// </summary>
    public static void AddCursorCollider(GameObject go, int layer)
    {
        go.layer = layer;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, GridPos.blockHeight * 0.5f, 0f);
        box.size = new Vector3(1f, GridPos.blockHeight, 1f);
    }

    /// <summary>
    /// A building placed by the player (or for the player, like the starting base).
    /// </summary>
    public Building CreateBuildingFromCursor(BuildingType buildingType, GridPos p, int facingDir)
    {
        Building b = CreateBuilding(buildingType, p, facingDir, TargetManager.Index);
        ProcessMetadataQueue();
        GameManager.Instance.OnPlayerCreatedBuilding(b);
        return b;
    }

    public void MoveBuildingToBlock(Building b, GridPos p, int facingDir)
    {
        ClearBuildingCells(b);
        b.facingDir = facingDir;
        PlaceBuildingCells(b, p);
        b.transform.position = CreateVectorForPos(p, Building.RenderOffset(b.type));
        b.transform.rotation = GridData.RotationForDir(facingDir);
    }

    /// <summary>
    /// A structure of the type at p, in the block's main, path or overlay slot (replacing what
    /// held that slot). blendIndex and surfaceVersion choose a render variant, which the stand-in
    /// engine does not draw. With queueMetadata the cell and its neighbours are queued.
    /// </summary>
    public Structure CreateStructure(StructureType structureType, GridPos p, int facingDir = 0, bool queueMetadata = true, int blendIndex = 0, bool surfaceVersion = true)
    {
        GameObject go = Instantiate(Structure.PreviewPrefab(structureType), p.WorldVector, GridData.RotationForDir(facingDir), GameManager.Instance.structureParent);
        // the pipe layers' structures are picked through the overlay plane
        if (p.y < GridPos.minOverlayLayer)
        {
            AddCursorCollider(go, Structure.PathTypeForStructure(structureType) == NavPathType.Rail ? 9 : Structure.IsPath(structureType) ? 8 : 0);
        }
        go.SetActive(true);
        Structure s = go.GetComponent<Structure>();
        Block b = GetOrCreateBlock(p);
        s.block = b;
        s.facingDir = facingDir;
        if (Structure.IsOverlay(structureType))
        {
            if (null != b.overlayStructure) b.overlayStructure.RemoveFromGame(false);
            b.overlayStructure = s;
        }
        else if (Structure.IsPath(structureType) && s is AgentPath)
        {
            if (null != b.pathStructure) b.pathStructure.RemoveFromGame(false);
            b.pathStructure = (AgentPath)s;
        }
        else
        {
            if (null != b.structure) b.structure.RemoveFromGame(false);
            b.structure = s;
        }
        s.PerformCreateFromCursor(structureType);
        if (queueMetadata)
        {
            QueueNear(p);
        }
        return s;
    }

    /// <summary>
    /// A supporting structure a cursor action adds (support, ramp, connector), where the cell
    /// takes it.
    /// </summary>
    public Structure CreateSecondaryStructure(StructureType structureType, GridPos p, int facingDir)
    {
        Block b = GetBlock(p);
        if (null != b)
        {
            StructureLayerResult result = b.LayerResultForPotentialStructure(structureType);
            if (result == StructureLayerResult.Block || result == StructureLayerResult.Ignore)
            {
                return null;
            }
        }
        return CreateStructure(structureType, p, facingDir);
    }

    /// <summary>
    /// A natural resource of the type at p, grown to growAmount (1 full and stocked, below 1 still
    /// growing with empty stock), registered under targetID.
    /// </summary>
    public ItemSource CreateItemSource(ItemType itemType, GridPos p, uint targetID, float growAmount)
    {
        Block b = GetOrCreateBlock(p);
        if (null != b.itemSource)
        {
            return null;
        }
        GameObject go = new GameObject("Resource " + itemType);
        go.transform.SetParent(GameManager.Instance.itemSourceParent);
        go.transform.position = CreateVectorForPos(p, itemType == ItemType.Fish ? OffsetType.WaterAligned : OffsetType.TerrainAverage);
        ItemSource s = go.AddComponent<ItemSource>();
        s.block = b;
        s.blockY = p.y;
        b.itemSource = s;
        s.LoadDef(itemType);
        TargetManager.Add(s, targetID);
        s.InitializeInventory(itemType, ItemSource.GetRandomCapacity(itemType));
        s.growProgress = growAmount;
        if (growAmount >= 1f)
        {
            s.inventory.FillDesignatedSlotsToCapacity();
        }
        s.CalcInventoryMetadata();
        s.CalcGrowSpeed();
        s.CalcLinkedFarmTile();
        s.CreateRandomRender();
        return s;
    }

    public ItemSource CreateFullyGrownItemSource(ItemType itemType, GridPos p)
    {
        return CreateItemSource(itemType, p, TargetManager.Index, 1f);
    }

    public ItemSource CreateUngrownItemSource(ItemType itemType, GridPos p)
    {
        return CreatePartiallyGrownItemSource(itemType, p, 0f);
    }

    public ItemSource CreatePartiallyGrownItemSource(ItemType itemType, GridPos p, float growAmount)
    {
        ItemSource s = CreateItemSource(itemType, p, TargetManager.Index, growAmount);
        if (null != s && !s.IsGrown())
        {
            BuildingManager.Instance.growingItemSources.Add(s);
        }
        return s;
    }

    /// <summary>
    /// Marks where targeting particles play; the stand-in draws none.
    /// </summary>
    public void PlayTargetingParticles(GridPos p)
    {
        targetingParticlesPosition = CreateVectorForPos(p, OffsetType.TerrainAverage);
    }

    public void PlayTargetingParticles(BehaviorTarget target)
    {
        if (null != target)
        {
            targetingParticlesPosition = target.transform.position;
        }
    }

    #endregion
}
