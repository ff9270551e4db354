using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the icons of the interface: the named sprites set on the prefab, and one sprite per
/// item, building, structure, tool and other game value, made once and kept (the art is not part of
/// the project, so each is a blank sprite named after what it shows).
/// </summary>
public class IconManager : MonoBehaviour
{
    private static IconManager instance;
    public static IconManager Instance => instance;

    private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public Sprite move;
    public Sprite actionMove;
    public Sprite water;
    public Sprite agentSleep;
    public Sprite invalidAction;
    public Sprite woodAxe;
    public Sprite pickaxe;
    public Sprite house;
    public Sprite baseBuilding;
    public Sprite backButton;
    public Sprite actionUnpause;
    public Sprite activeStateOn;
    public Sprite activeStateOff;
    public Sprite accessInput;
    public Sprite accessOutput;
    public Sprite inputLMB;
    public Sprite inputRMB;
    public Sprite inputMMB;
    public Sprite mathOperatorAdd;
    public Sprite mathOperatorSubtract;
    public Sprite terrainGenStack;
    public Sprite terrainGenNoise;
    public Sprite productionTime;
    public Sprite filterSchoolKnowledge;
    public Sprite powerMana;
    public Sprite powerElementalFire;
    public Sprite powerElementalWater;
    public Sprite powerElementalEarth;
    public Sprite powerElementalAir;
    public Sprite itemTooltipHarvestSource;
    public Sprite itemTooltipProducingBuilding;
    public Sprite itemTooltipResearchUnlock;
    public Sprite itemTooltipSellableValue;

    void Awake()
    {
        instance = this;
    }

    private static Sprite Named(string key)
    {
        Sprite sprite;
        if (!sprites.TryGetValue(key, out sprite))
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.name = key;
            sprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            sprite.name = key;
            sprites[key] = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// The icon of any game value, named after its type and value; null gives none.
    /// </summary>
    public static Sprite GetSprite(object obj)
    {
        if (null == obj)
        {
            return null;
        }
        return Named(obj.GetType().Name + obj);
    }

    public static Sprite SpriteForItem(ItemType t)
    {
        return GetSprite(t);
    }

    public static Texture2D TextureForItem(ItemType t)
    {
        return SpriteForItem(t).texture;
    }

    public static Sprite SpriteForNaturalResource(ItemType t)
    {
        return Named("NaturalResource" + t);
    }

    public static Sprite SpriteForManaEnergy(ItemType t)
    {
        return Named("ManaEnergy" + t);
    }

    /// <summary>
    /// Tier stars; an earned tier and a missing one look different.
    /// </summary>
    public static Sprite SpriteForItemTier(int tier, bool isEarned)
    {
        return Named("ItemTier" + tier + (isEarned ? "On" : "Off"));
    }

    public static Sprite SpriteForBuilding(BuildingType t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForStructure(StructureType t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForCursorTool(CursorTool t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForFarmAction(FarmingAction t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForTriggerType(AgentTriggerType t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForBuildCategory(BuildCategoryType t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForGuideCategory(GuideCategory t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForProTip(ProTip t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForSlot(SlotType t)
    {
        return GetSprite(t);
    }

    public static Sprite SpriteForAction(TargetAction t)
    {
        return GetSprite(t);
    }
}
