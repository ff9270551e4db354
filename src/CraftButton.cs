/*
 * Drives one recipe row in a building menu. Every frame it copies the recipe instance's progress
 * into a slider and maps the instance's production state to a display state. It then recolours the
 * slider, shows or hides a flashing status icon and recolours the cost grid. LoadBuildingItem
 * binds the building and instance, fills the cost grid and subscribes to instance changes so the
 * grid is rebuilt; OnDisable unsubscribes. With no instance, a bare recipe drives only
 * affordability and, for manually triggered recipes, the disabled state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftButton : ListItem {
    public Image autoIcon;
    public Slider progressSlider;
    public Image sliderFill;
    public Recipe recipe;
    public RecipeInstance recipeInstance;
    public Building building;
    public BehaviorTarget sourceBehaviorTarget;
    public DynamicItemIcon statusIcon;
    public CraftProgressState state;
    /// <summary>
    /// Item the status icon shows for starved states. Every CurrentStatus call resets it, and None
    /// makes the icon fall back to the generic input sprite.
    /// </summary>
    private ItemType flaggedItemType = ItemType.None;
    /// <summary>
    /// Phase of the one-second highlight flash, kept between 0 and 1.
    /// </summary>
    public float flashProgress;
    public Image statusHighlight;

    protected override void Awake() {
        base.Awake();
        progressSlider.value = 0f;

        statusIcon.onHoverDelegate += OnStatusHover;
        statusIcon.onHoverOutDelegate += OnStatusHoverOut;
    }

    public void Update() {
        UpdateDisplay();
    }

    /// <summary>
    /// CurrentStatus must run before the colour and icon updates, since both read the state it
    /// stores. With no instance the slider is reset and state keeps its last value.
    /// </summary>
    public void UpdateDisplay() {
        if (null != recipeInstance) {
            progressSlider.value = recipeInstance.progress;
            state = CurrentStatus();
            UpdateSliderColor();
            UpdateStatusIcon();
        } else {
            progressSlider.value = 0f;
        }

        UpdateAffordability();
    }

    /// <summary>
    /// Normal and resource-enhanced share the normal colour, and both output-full states share the
    /// full colour. Starved, paused and every unlisted state, such as the power-starved ones and
    /// Inactive, use the blocked colour.
    /// </summary>
    private void UpdateSliderColor() {
        if (state == CraftProgressState.Normal) {
            sliderFill.color = ColorManager.craftProgressNormal;
        } else if (state == CraftProgressState.ResourceEnhanced) {
            sliderFill.color = ColorManager.craftProgressNormal;
        } else if (state == CraftProgressState.Slow) {
            sliderFill.color = ColorManager.craftProgressPenalty;
        } else if (state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.SharedInputPaused) {
            sliderFill.color = ColorManager.craftProgressBlocked;
        } else if (state == CraftProgressState.OutputBlocked) {
            sliderFill.color = ColorManager.craftProgressFull;
        } else if (state == CraftProgressState.LinkableOutputFull) {
            sliderFill.color = ColorManager.craftProgressFull;
        } else {
            sliderFill.color = ColorManager.craftProgressBlocked;
        }
    }

    private void UpdateStatusIcon() {
        // If the cursor is on the icon being hidden, its tooltip is closed first so it does not
        // stay open once the icon is gone.
        if (state == CraftProgressState.Normal || state == CraftProgressState.Slow || state == CraftProgressState.Inactive) {
            if (statusIcon.gameObject.activeInHierarchy && CustomCursor.Instance.cursorHitObject == statusIcon.gameObject) {
                Menu.Instance.HideTooltip();
            }
            statusIcon.gameObject.SetActive(false);
        } else {
            bool enableHighlight = true;

            statusIcon.gameObject.SetActive(true);
            // Text stays off unless the resource-enhanced branch turns it on; a state with no
            // branch here keeps the previous sprite.
            statusIcon.text.enabled = false;

            if (state == CraftProgressState.InputStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
            } else if (state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved) {
                if (ItemType.None != flaggedItemType) {
                    statusIcon.iconImage.sprite = IconManager.SpriteForItem(flaggedItemType);
                } else {
                    statusIcon.iconImage.sprite = IconManager.Instance.accessInput;
                }
            } else if (state == CraftProgressState.OutputBlocked) {
                statusIcon.iconImage.sprite = IconManager.Instance.accessOutput;
            } else if (state == CraftProgressState.SharedInputPaused) {
                statusIcon.iconImage.sprite = IconManager.Instance.actionUnpause;
            } else if (state == CraftProgressState.LinkableOutputFull) {
                enableHighlight = false;
                statusIcon.iconImage.sprite = IconManager.Instance.activeStateOn;
            } else if (state == CraftProgressState.ManaPowerStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.powerMana;
            } else if (state == CraftProgressState.FireManaPowerStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.powerElementalFire;
            } else if (state == CraftProgressState.WaterManaPowerStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.powerElementalWater;
            } else if (state == CraftProgressState.EarthManaPowerStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.powerElementalEarth;
            } else if (state == CraftProgressState.AirManaPowerStarved) {
                statusIcon.iconImage.sprite = IconManager.Instance.powerElementalAir;

            } else if (state == CraftProgressState.ResourceEnhanced) {
                // Shows the external resource with its speed bonus as a signed percent, without
                // the alarm highlight.
                statusIcon.iconImage.sprite = IconManager.SpriteForItem(recipeInstance.recipeTemplate.externallyRequiredResource);
                statusIcon.text.text = TextDisplay.SignedPercent(recipeInstance.bonusProductionSpeed);
                statusIcon.text.enabled = true;
                enableHighlight = false;
            }

            statusHighlight.enabled = enableHighlight;

            // Menu time accumulates and wraps at 1, giving a one-second pulse. The sine maps the
            // phase to -1..1 and InverseLerp maps that to 0..1, so phase 0.25 gives solid red and
            // 0.75 gives red at half alpha. The colour is set even when the highlight is off.
            flashProgress += TimeManager.deltaMenuTime;
            if (flashProgress >= 1f) {
                flashProgress -= 1f;
            }
            statusHighlight.color = Color.Lerp(new Color(1f, 0f, 0f, 0.5f), Color.red, Mathf.InverseLerp(-1f, 1f, Mathf.Sin(flashProgress * Mathf.PI * 2f)));
        }
    }

    /// <summary>
    /// Production states are checked in a fixed priority, then a missing power element, then bonus
    /// speed and the building's condition, and the first match wins. A missing element outside the
    /// five listed falls through to the later checks, and a positive bonus outranks an inactive
    /// building.
    /// </summary>
    private CraftProgressState CurrentStatus() {
        flaggedItemType = ItemType.None;
        if (recipeInstance.productionState == ProductionState.InputStarved) {
            return CraftProgressState.InputStarved;
        } else if (recipeInstance.productionState == ProductionState.ExternalInputStarved) {
            flaggedItemType = recipeInstance.recipeTemplate.externallyRequiredResource;
            return CraftProgressState.ExternalInputStarved;
        } else if (recipeInstance.productionState == ProductionState.SharedInputStarved) {
            // Flags the first currency input the shared pool cannot cover; if none falls short,
            // flaggedItemType stays None.
            foreach (ItemCount c in recipeInstance.inputs) {
                if (Item.IsCurrency(c.itemType) && !GameManager.Instance.HasSharedResource(c.itemType, c.count)) {
                    flaggedItemType = c.itemType;
                    break;
                }
            }

            return CraftProgressState.SharedInputStarved;
        } else if (recipeInstance.productionState == ProductionState.OuputTempBlocked ||
            recipeInstance.productionState == ProductionState.OutputFull) {
            // A temporary block and a full output both display as OutputBlocked.
            return CraftProgressState.OutputBlocked;
        } else if (recipeInstance.productionState == ProductionState.SharedInputPaused) {
            return CraftProgressState.SharedInputPaused;
        } else if (recipeInstance.productionState == ProductionState.LinkableOutputFull) {
            return CraftProgressState.LinkableOutputFull;
        } else if (ItemType.None != recipeInstance.missingPowerElement) {
            if (recipeInstance.missingPowerElement == ItemType.UtilityManaPower) {
                return CraftProgressState.ManaPowerStarved;
            } else if (recipeInstance.missingPowerElement == ItemType.UtilityElementalFirePower) {
                return CraftProgressState.FireManaPowerStarved;
            } else if (recipeInstance.missingPowerElement == ItemType.UtilityElementalWaterPower) {
                return CraftProgressState.WaterManaPowerStarved;
            } else if (recipeInstance.missingPowerElement == ItemType.UtilityElementalEarthPower) {
                return CraftProgressState.EarthManaPowerStarved;
            } else if (recipeInstance.missingPowerElement == ItemType.UtilityElementalAirPower) {
                return CraftProgressState.AirManaPowerStarved;
            }
        }

        // Without a building, the remaining cases read as Normal; with one, a negative final
        // production modifier reads as Slow.
        if (recipeInstance.bonusProductionSpeed > 0f) {
            return CraftProgressState.ResourceEnhanced;
        } else if (null != building) {
            if (building.isInactive) {
                return CraftProgressState.Inactive;
            } else if (building.productionModifierFinal < 0f) {
                return CraftProgressState.Slow;
            } else {
                return CraftProgressState.Normal;
            }
        }

        return CraftProgressState.Normal;
    }

    /// <summary>
    /// Blocked and starved states show their localized label. Resource-enhanced shows how many
    /// linked sources of the external resource are not depleted. Normal, Slow and Inactive hide the
    /// tooltip.
    /// </summary>
    public void OnStatusHover(InteractiveMenuElement icon) {
        if (null == recipeInstance) {
            return;
        }

        if (state == CraftProgressState.InputStarved || state == CraftProgressState.ExternalInputStarved || state == CraftProgressState.SharedInputStarved || state == CraftProgressState.OutputBlocked
            || state == CraftProgressState.ManaPowerStarved
            || state == CraftProgressState.SharedInputPaused || state == CraftProgressState.FireManaPowerStarved || state == CraftProgressState.WaterManaPowerStarved || state == CraftProgressState.EarthManaPowerStarved || state == CraftProgressState.AirManaPowerStarved
            || state == CraftProgressState.LinkableOutputFull
            ) {
            Menu.Instance.ShowTooltip(TextDisplay.GetLabel(state));
        } else if (state == CraftProgressState.ResourceEnhanced) {
            string numSources = TextDisplay.LocalizedNumber(building.NumNonDepletedLinkedItemSources(recipeInstance.recipeTemplate.externallyRequiredResource));
            Menu.Instance.ShowTooltip(TextDisplay.FormattedKeyValue("CraftProgressStateResourceEnhanced", numSources));
        } else {
            Menu.Instance.HideTooltip();
        }
    }

    public void OnStatusHoverOut(InteractiveMenuElement icon) {
        Menu.Instance.HideTooltip();
    }

    // Called from building menu after loading building
    public void LoadBuildingItem(Building b, RecipeInstance recipeInstance) {
        this.recipeInstance = recipeInstance;
        building = b;
        // Infinite research is labelled by the level it will reach, read from the first output:
        // with knowledge level 3 the label names level 4.
        if (recipeInstance.recipeTemplate.isInfiniteResearch) {
            ItemType researchType = recipeInstance.recipeTemplate.cachedOutput[0].itemType;
            int currentKnowledge = Research.LevelOfKnowledge(researchType);
            int desiredKnowledge = currentKnowledge + 1;
            buttonText.text = TextDisplay.LabelForLeveledKnowledge(researchType, desiredKnowledge);
        } else {
            buttonText.text = TextDisplay.LabelForRecipe(recipeInstance.recipeTemplate);
        }
        
        // The responder must be set before LoadBuildingRecipe, which wires icons only when it is
        // non-null at creation.
        costGrid.clickResponder = this;
        costGrid.LoadBuildingRecipe(recipeInstance, b);
        sourceBehaviorTarget = b;
        // OnDisable removes this subscription, so grid rebuilds stop once the button is disabled.
        recipeInstance.onChangedDelegate += OnInstanceChanged;

        UpdateDisplay();
    }

    public void OnInstanceChanged() {
        // Clears first so stale icons are no longer tracked, and sets the responder again before
        // loading so the new icons get it.
        costGrid.Clear();
        costGrid.clickResponder = this;
        costGrid.LoadBuildingRecipe(recipeInstance, building);
    }

    public void UpdateAffordability() {
        if (null != recipeInstance) {
            // Inputs are checked against the player or building only while the instance is
            // producing or starved. In other states, such as blocked output or paused, every input
            // shows as affordable.
            if (recipeInstance.productionState == ProductionState.Producing ||
                recipeInstance.productionState == ProductionState.ExternalInputStarved ||
                recipeInstance.productionState == ProductionState.SharedInputStarved ||
                recipeInstance.productionState == ProductionState.InputStarved) {
                costGrid.UpdateAffordability(sourceBehaviorTarget);
            } else {
                costGrid.UpdateAffordability(true);
            }
        } else if (null != recipe) {
            // A bare recipe's inputs are checked against sourceBehaviorTarget. A manually
            // triggered recipe also disables the button when GameManager.CanAfford does not return
            // Valid.
            costGrid.UpdateAffordability(sourceBehaviorTarget);
            if (recipe.isManuallyTriggered) {
                SetDisabledState(!CanAffordRecipe());
            }
        }
    }

    private bool CanAffordRecipe() {
        return CraftResult.Valid == GameManager.CanAfford(recipe, sourceBehaviorTarget);
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (null != recipeInstance) {
            recipeInstance.onChangedDelegate -= OnInstanceChanged;
        }
    }
}
