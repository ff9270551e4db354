/*
 * Builds a row of cost icons for menus: a plain item list, a player-paid cost, or a whole recipe
 * laid out as inputs, an optional production-time icon, an arrow and outputs. Each tracked input
 * icon is put in dynamicIcons with a flag saying where its cost is paid from. The Update methods
 * later recolour only those tracked icons. A click responder set before loading is wired into each
 * icon as it is created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CostGrid : MonoBehaviour {
    public LayoutGroup grid;
    /// <summary>
    /// Icons the Update methods recolour; for recipe layouts this holds only the input icons, not
    /// the time or output icons.
    /// </summary>
    public List<CostIcon> dynamicIcons;
    public ItemList displayedCost;
    protected Recipe displayedRecipe;
    public InteractiveMenuElement clickResponder;

    public void Awake() {
        dynamicIcons = new List<CostIcon>();
    }

    /// <summary>
    /// Call before reloading, as CraftButton.OnInstanceChanged does, or icons from the previous
    /// load stay tracked for recolouring.
    /// </summary>
    public void Clear() {
        Menu.ClearGrid(grid);

        if (null != dynamicIcons) {
            dynamicIcons.Clear();
        }
    }

    public void LoadItemList(ItemList list) {
        displayedCost = list;

        foreach (KeyValuePair<ItemType, int> pair in displayedCost.items) {
            AddItemCount(new ItemCount(pair.Key, pair.Value));
        }
    }

    /// <summary>
    /// Adds only entries with a positive count, so an entry of 0 gets no icon, and marks each as
    /// paid from the player's inventory so affordability checks use the player's stock.
    /// </summary>
    public void LoadPlayerCost(ItemList cost) {
        displayedCost = cost;

        foreach (KeyValuePair<ItemType, int> pair in displayedCost.items) {
            if (displayedCost.items[pair.Key] > 0) {
                var icon = AddItemCount(new ItemCount(pair.Key, pair.Value));
                icon.isSourcedFromPlayerInventory = true;
            }
        }
    }

    /// <summary>
    /// AddIcon below also tracks the icon but seeds no item and wires no responder.
    /// </summary>
    public CostIcon AddItemCount(ItemCount c) {
        // Seed with item list
        CostIcon newIcon = Menu.Instance.AddCostIcon(grid.transform, c);
        dynamicIcons.Add(newIcon);

        LoadClickResponder(newIcon);
        
        return newIcon;
    }

    public CostIcon AddIcon() {
        CostIcon newIcon = Menu.Instance.AddCostIcon(grid.transform);
        dynamicIcons.Add(newIcon);

        return newIcon;
    }

    /// <summary>
    /// Icons go directly under this object in display order: inputs, a time icon when
    /// baselineProductionTime is positive, the craft arrow, then outputs.
    /// </summary>
    public void LoadBuildingRecipe(RecipeInstance recipe, BehaviorTarget t) {
        displayedRecipe = recipe.recipeTemplate;
        // The first matching rule sets where a nonzero input is paid from. Upgrades and agents use
        // the player's inventory only while the matching GameManager flag is set; research
        // purchases and currencies always do. Utilities use the power meters when they match the
        // linkable mana power filter, else the player. Inputs matching no rule keep both flags
        // false and are later checked against the building target.
        foreach (ItemCount c in recipe.inputs) {
            if (c.count != 0) {
                CostIcon i = Menu.Instance.AddCostIcon(transform, c);
                if (RecipeCategory.Upgrade == recipe.category && GameManager.allUpgradesUseCommonInventory) {
                    i.isSourcedFromPlayerInventory = true;
                } else if ((RecipeCategory.ResearchPurchase == recipe.category)) {
                    i.isSourcedFromPlayerInventory = true;
                } else if (RecipeCategory.Agent == recipe.category && GameManager.allAgentsUseCommonInventory) {
                    i.isSourcedFromPlayerInventory = true;
                } else if (Item.IsCurrency(c.itemType)) {
                    i.isSourcedFromPlayerInventory = true;
                } else if (Item.IsUtility(c.itemType)) {
                    if (Item.MatchesFilter(c.itemType, ItemType.FilterLinkableManaPower)) {
                        i.isSourcedFromPowerMeters = true;
                    } else {
                        i.isSourcedFromPlayerInventory = true;
                    }
                }

                dynamicIcons.Add(i);

                LoadClickResponder(i);
            }
        }

        if (0 < recipe.baselineProductionTime) {
            CostIcon pi = Menu.Instance.AddProductionTimeIcon(transform, recipe.baselineProductionTime);
            LoadClickResponder(pi);
        }

        Instantiate(Menu.Instance.craftArrowPrefab, transform);

        // Outputs carry the target for their hover tooltip and are not tracked, so recolouring
        // leaves them alone.
        foreach (ItemCount c in recipe.outputs) {
            if (c.count != 0) {
                CostIcon i = Menu.Instance.AddCostIcon(transform, c);
                i.sourceBehaviorTarget = t;
                LoadClickResponder(i);
            }
        }
    }

    // Same as above, but instead of a recipeInstance, can take a standalone recipeTemplate
    public void LoadBuildingRecipe(Recipe recipe, BehaviorTarget t) {
        displayedRecipe = recipe;
        // Same order as the instance overload, except currencies get no rule of their own and
        // Trigger recipes skip the utility rule, so their utility inputs stay with the target.
        foreach (ItemCount c in recipe.cachedInput) {
            if (c.count != 0) {
                CostIcon i = Menu.Instance.AddCostIcon(transform, c);
                if (RecipeCategory.Upgrade == recipe.category && GameManager.allUpgradesUseCommonInventory) {
                    i.isSourcedFromPlayerInventory = true;
                }
                else if (RecipeCategory.ResearchPurchase == recipe.category) {
                    i.isSourcedFromPlayerInventory = true;
                }
                else if (RecipeCategory.Agent == recipe.category && GameManager.allAgentsUseCommonInventory) {
                    i.isSourcedFromPlayerInventory = true;
                }
                else if (RecipeCategory.Trigger != recipe.category && Item.IsUtility(c.itemType)) {
                    if (Item.MatchesFilter(c.itemType, ItemType.FilterLinkableManaPower)) {
                        i.isSourcedFromPowerMeters = true;
                    } else {
                        i.isSourcedFromPlayerInventory = true;
                    }
                }

                dynamicIcons.Add(i);

                LoadClickResponder(i);
            }
        }

        if (0 < recipe.craftingTime) {
            CostIcon pi = Menu.Instance.AddProductionTimeIcon(transform, recipe.craftingTime);
            LoadClickResponder(pi);
        }

        Instantiate(Menu.Instance.craftArrowPrefab, transform);

        foreach (ItemCount c in recipe.cachedOutput) {
            if (c.count != 0) {
                CostIcon i = Menu.Instance.AddCostIcon(transform, c);
                i.sourceBehaviorTarget = t;
                LoadClickResponder(i);
            }
        }
    }

    /// <summary>
    /// Icons are wired only if clickResponder is already set when they are built; setting it later
    /// leaves existing icons unwired.
    /// </summary>
    public void LoadClickResponder(CostIcon icon) {
        if (null != clickResponder) {
            icon.onHoverDelegate += clickResponder.OnHoveredChildElement;
            icon.clickResponder = clickResponder;
        }
    }

    public void UpdatePlayerAffordability() {
        if (null == dynamicIcons) {
            return;
        }

        foreach (CostIcon i in dynamicIcons) {
            i.SetAffordableState(GameManager.CanPlayerAfford(i.loadedItem, i.count));
        }
    }

    public void UpdateAffordability(bool targetState) {
        if (null == dynamicIcons) {
            return;
        }

        foreach (CostIcon i in dynamicIcons) {
            i.SetAffordableState(targetState);
        }
    }

    /// <summary>
    /// Power-meter inputs always show as affordable. Player-inventory inputs, and every input when
    /// the target is null, are checked against the player, and the rest against the target. For
    /// example, an unflagged input of a building recipe with target b is coloured by b.CanAfford.
    /// </summary>
    public void UpdateAffordability(BehaviorTarget sourceBehaviorTarget) {
        if (null == dynamicIcons) {
            return;
        }

        foreach (CostIcon i in dynamicIcons) {
            if (i.isSourcedFromPowerMeters) {
                i.SetAffordableState(true);
            } else if (i.isSourcedFromPlayerInventory || null == sourceBehaviorTarget) {
                i.SetAffordableState(GameManager.CanPlayerAfford(i.loadedItem, i.count));
            } else {
                i.SetAffordableState(sourceBehaviorTarget.CanAfford(i.loadedItem, i.count));
            }
        }
    }
}
