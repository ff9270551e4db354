/*
 * Shows one entry in the terrain generation category list, either a function or the back item.
 * LoadFunction and LoadBackButton set state and then redraw through ReloadDisplay. The indent
 * comes from depth, at 20 per level, so depth 2 gives a width of 40. LoadFunction leaves
 * isBackButton unchanged, and the back branch is checked first. The expand and collapse methods
 * only flip isExpanded.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TerrainGenUIFunction : ListItem
{
    public TerrainGenFunction displayedFunction;
    public LayoutElement expanderRegion;
    public Button expansionButton;
    public bool isBackButton;
    public bool isExpanded;
    public int functionDepth;

    public void LoadFunction (TerrainGenFunction function, int depth)
    {
        displayedFunction = function;
        functionDepth = depth;
        ReloadDisplay();
    }

    public void LoadBackButton ()
    {
        isBackButton = true;
        ReloadDisplay();
    }

    public void OnExpansionArrowClicked ()
    {
        if (isExpanded)
            Collapse();
        else 
            Expand();
    }

    public void Collapse ()
    {
        isExpanded = false;
    }
    
    public void Expand ()
    {

        isExpanded = true;
    }

    public override void ReloadDisplay ()
    {
        base.ReloadDisplay();
        if (isBackButton)
        {
            buttonText.text = TextDisplay.Text("Back");
            iconImage.sprite = IconManager.Instance.backButton;
            // The back item hides the indent region.
            expanderRegion.gameObject.SetActive(false);
        }
        else if (null != displayedFunction)
        {
            buttonText.text = displayedFunction.displayName;
            if (displayedFunction is TerrainGenFunctionStack)
                iconImage.sprite = IconManager.Instance.terrainGenStack;
            else if (displayedFunction is TerrainGenFunctionNoise)
            {
                iconImage.sprite = IconManager.Instance.terrainGenNoise;
                expansionButton.gameObject.SetActive(false);
            }
            else
            {
                // Functions other than stacks and noise hide both the icon and the expansion
                // button; stacks leave the button as it is.
                iconImage.enabled = false;
                expansionButton.gameObject.SetActive(false);
            }

            expanderRegion.preferredWidth = 20f * functionDepth;
        }
    }
}
