/*
 * Holds prefab references assigned on the component, along with a single static instance set in
 * Awake. Carried-item renders come from a pool that is created on the first request, not in Awake.
 * PooledItemRender makes sure the pool exists, takes an object from it and tags the object with
 * that pool. It then loads the item's look, so callers get a ready render in one call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the prefabs the game instantiates at run time, and the pool of carried-item renders.
/// </summary>
public class PrefabManager : MonoBehaviour
{
    /// <summary>
    /// The static helpers use Instance without a null check, so they need this object's Awake to
    /// have run first.
    /// </summary>
    private static PrefabManager instance;
    public static PrefabManager Instance => instance;

    // agents and conveyed items
    public GameObject personPrefab;
    public GameObject itemAgentPrefab;
    public GameObject railCart;
    public GameObject physicalItemMover;
    public GameObject manaPipeItem;
    public GameObject agentDebug;
    public GameObject physicalItemRenderPrefab;

    // cursor, highlights and debug
    public GameObject movePreviewPrefab;
    public GameObject pipePlanePrefab;
    public GameObject buildTerrainPreview;
    public GameObject previewLinePrefab;
    public GameObject areaOfEffectPrefab;
    public GameObject areaOfEffectCubePrefab;
    public GameObject navDataDebugPrefab;
    public GameObject steamPipeRender;
    public ConsumptionItemIcon consumptionItemIcon;

    // resource renders
    public GameObject detailApples;
    public GameObject detailPears;
    public GameObject detailBerries;
    public GameObject detailTomatoes;
    public GameObject detailCotton;
    public GameObject detailHerbs;
    public GameObject detailGoldOre;
    public List<GameObject> growingFruitTrees;
    public List<GameObject> growingGrain;
    public List<GameObject> growingBushes;
    public List<GameObject> growingTomatoes;
    public List<GameObject> trees;
    public List<GameObject> appleTrees;
    public List<GameObject> pearTrees;
    public List<GameObject> sugarcane;
    public List<GameObject> berryRenders;
    public List<GameObject> carrotRenders;
    public List<GameObject> potatoRenders;
    public List<GameObject> tomatoRenders;
    public List<GameObject> cottonRenders;
    public List<GameObject> fishSpawners;
    public List<GameObject> grainRenders;
    public List<GameObject> herbRenders;
    public List<GameObject> coalRenders;
    public List<GameObject> goldRenders;
    public List<GameObject> rockRenders;
    public List<GameObject> ironRenders;
    public List<GameObject> manaRenders;
    public List<GameObject> gemRedRenders;
    public List<GameObject> gemOrangeRenders;
    public List<GameObject> gemYellowRenders;
    public List<GameObject> gemGreenRenders;
    public List<GameObject> gemAquaRenders;
    public List<GameObject> gemBlueRenders;
    public List<GameObject> gemPurpleRenders;
    public List<GameObject> gemPinkRenders;

    /// <summary>
    /// Stays null until LoadItemPrefabs runs; nothing else creates it.
    /// </summary>
    private DynamicPool<PhysicalItemRender> itemRenderPool;

    void Awake()
    {
        instance = this;
    }

    public void LoadItemPrefabs()
    {
        // This guard makes repeated calls reuse the one pool, so renders handed out earlier keep
        // their pool.
        if (null == itemRenderPool)
        {
            // The pool is given the render prefab, an initial size of 0 and this manager's
            // transform.
            itemRenderPool = new DynamicPool<PhysicalItemRender>(physicalItemRenderPrefab, 0, transform);
        }
    }

    /// <summary>
    /// A render of the item from the pool; it goes back with ReturnToPool.
    /// </summary>
    public static PhysicalItemRender PooledItemRender(ItemType itemType)
    {
        // Calling this here creates the pool on first use, so callers need no setup step before
        // their first render.
        Instance.LoadItemPrefabs();
        PhysicalItemRender render = Instance.itemRenderPool.PooledObject();
        // This is set on every take, so each render handed out refers to the pool it came from.
        render.parentPool = Instance.itemRenderPool;
        // The item is loaded after taking, because a pooled object may still show whatever item it
        // had before.
        render.LoadItem(itemType);
        return render;
    }

    /// <summary>
    /// The piece of a manually dragged path; each path type is drawn by its structure's prefab.
    /// </summary>
    public static GameObject SubPathPrefab(StructureType structureType, AutoPathType pathType)
    {
        return Structure.PreviewPrefab(structureType);
    }
}
