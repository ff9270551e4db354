/*
 * Edits a biome's tree of terrain generation functions. It uses two columns: categories on one
 * side and parameter editors on the other. displayedFunctionStack holds the drill-down path, and
 * its last entry is the function being shown. ShowRoot resets that path to the biome's
 * genFunction. PushToFunction appends to the path and rebuilds. DisplayFunction lists an optional
 * back item, then the function at depth 0, then the children of nested stacks with increasing
 * depth. Selecting a category either goes back, which pops the path, rebuilds, and reselects the
 * popped function, or fills the list column with editors. The editors' callbacks write straight
 * into the selected function's fields.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TerrainGenMenu : MenuCategoryListPanel 
{
    public List<TerrainGenFunction> displayedFunctionStack;
    public Button backButton;
    public Biome displayedBiome;

    #region Menu Interface

    public override void Show ()
    {
        Debug.Log("Show terrain gen");
        // The stack is created lazily because Refresh, ShowRoot and PushToFunction all use it.
        if (null == displayedFunctionStack)
            displayedFunctionStack = new List<TerrainGenFunction>();

        base.Show();
    }

    public void Refresh ()
    {
        // With no path the menu starts over from the root; otherwise it redraws the top of the
        // path.
        if (null == displayedFunctionStack || 0 == displayedFunctionStack.Count)
            ShowRoot();
        else
            DisplayFunction(displayedFunctionStack[displayedFunctionStack.Count - 1]);
    }

    public void PushToFunction (TerrainGenFunction rootFunction)
    {
        displayedFunctionStack.Add(rootFunction);
        Debug.Log("Push function. new stack: " + displayedFunctionStack.Count);
        DisplayFunction(rootFunction);
    }

    public void DisplayFunction (TerrainGenFunction rootFunction)
    {
        // First - clear any current contents
        ClearCategoryItems();
        ClearListItems();

        // After ShowRoot the path holds one entry, so the root view also gets a back item, and
        // BackFromCurrent then refuses because the count is below 2.
        if (displayedFunctionStack.Count >= 1)
        {
            // The order of GetCategoryItem calls sets the display order: back item, current
            // function, then its descendants.
            TerrainGenUIFunction back = (TerrainGenUIFunction)GetCategoryItem();
            back.LoadBackButton();
        }

        TerrainGenUIFunction root = (TerrainGenUIFunction)GetCategoryItem();
        root.LoadFunction(rootFunction, 0);
        // Only stacks list their children, and the current function takes the stack icon.
        if (rootFunction is TerrainGenFunctionStack)
        {
            AppendCategoriesFromRoot((TerrainGenFunctionStack)rootFunction, 1);
            root.iconImage.sprite = IconManager.Instance.terrainGenStack;
        }
    }

    // Recursive iteration to add menu items
    public void AppendCategoriesFromRoot (TerrainGenFunctionStack rootStack, int depth)
    {
        // The walk is depth-first and in order; for a root stack [A, S[B]], it gives A and S at
        // depth 1, then B at depth 2 right after S.
        for (int i = 0; i < rootStack.functions.Count; i++)
        {
            TerrainGenFunction s = rootStack.functions[i];
            TerrainGenUIFunction item = (TerrainGenUIFunction)GetCategoryItem();
            item.LoadFunction(s, depth);

            if (s is TerrainGenFunctionStack)
            {
                TerrainGenFunctionStack stackFunction = (TerrainGenFunctionStack)s;
                AppendCategoriesFromRoot(stackFunction, depth + 1);
            }
        }
    }

    // Uniquely for this menu open always from root
    public void ShowRoot ()
    {
        // The error is only logged, and execution continues.
        if (null == displayedBiome)
            Debug.LogError("No biome to display");

        // This calls this class's Show, which makes sure the stack exists before it is cleared.
        Show(); // specialized for subclass items. can't call super base.Show
        displayedFunctionStack.Clear();

        // Push root to display it
        // push rebuilds the menu
        PushToFunction(RootStack());
    }

    private TerrainGenFunctionStack RootStack ()
    {
        return displayedBiome.genFunction;
    }

    #endregion
    #region Item Menu Interface

    public TerrainGenUIParameter GetParameterItem ()
    {
        return (TerrainGenUIParameter)GetListItem();
    }

    /// <summary>
    /// Four editors are shared by every function: name, bypass, mask and blend. The type checks
    /// then add editors for one matching type. Each lambda captures the function instance, so edits
    /// change the function directly, and the two numbers give each slider's minimum and maximum.
    /// </summary>
    public void DisplayParametersForFunction (TerrainGenFunction nextFunction)
    {
        // Display menu options appropriate to each item selection
        ClearListItems();

        // Format of params: Label, value (by reference) min, max
        // Every noise function gets a type
        GetParameterItem().LoadString("Name", nextFunction.displayName, (string value) => nextFunction.displayName = value);
        GetParameterItem().LoadBool("Bypass", nextFunction.bypass, b => nextFunction.bypass = b);
        GetParameterItem().LoadFunction("Mask", nextFunction.inputMask, nextFunction.AddMask);
        GetParameterItem().LoadEnumeration("Blend", nextFunction.blend, t => nextFunction.blend = t);

        if (nextFunction is TerrainGenFunctionNoise)
        {
            TerrainGenFunctionNoise noiseFunction = (TerrainGenFunctionNoise)nextFunction;
            GetParameterItem().LoadFloat("HScale", noiseFunction.scaleH, 1f, 200f, value => noiseFunction.scaleH = value);
            GetParameterItem().LoadFloat("VScale", noiseFunction.scaleV, -25f, 25f, value => noiseFunction.scaleV = value);
            GetParameterItem().LoadFloat("KneeAngle", noiseFunction.kneeAngle, -1f, 1f, value => noiseFunction.kneeAngle = value);
            GetParameterItem().LoadFloat("KneePos", noiseFunction.kneePos, -1f, 1f, value => noiseFunction.kneePos = value);
            GetParameterItem().LoadFloat("KneeSize", noiseFunction.kneeSize, 0f, 1f, value => noiseFunction.kneeSize = value);
            GetParameterItem().LoadFloat("Ridge", noiseFunction.ridge, 0f, 1f, value => noiseFunction.ridge = value); 
            GetParameterItem().LoadFloat("LowCompression", noiseFunction.lowCompression, 0f, 1f, value => noiseFunction.lowCompression = value);
            GetParameterItem().LoadFloat("HighCompression", noiseFunction.highCompression, 0f, 1f, value => noiseFunction.highCompression = value);
            GetParameterItem().LoadFloat("LocalLowCutoff", noiseFunction.cutoffLow, 0f, 1f, value => noiseFunction.cutoffLow = value); 
            GetParameterItem().LoadFloat("LocalHighCutoff", noiseFunction.cutoffHigh, 0f, 1f, value => noiseFunction.cutoffHigh = value); 
            GetParameterItem().LoadFloat("Anchor", noiseFunction.localOffset, -1f, 1f, value => noiseFunction.localOffset = value); 
            GetParameterItem().LoadFloat("WorldOffset", noiseFunction.globalOffset, -20f, 20f, value => noiseFunction.globalOffset = value); 
            GetParameterItem().LoadFloat("GlobalLowCutoff", noiseFunction.globalCutoffLow, -50f, 50f, value => noiseFunction.globalCutoffLow = value); 
            GetParameterItem().LoadFloat("GlobalHighCutoff", noiseFunction.globalCutoffHigh, -50f, 50f, value => noiseFunction.globalCutoffHigh = value); 
        }
        else if (nextFunction is TerrainGenFunctionConstant)
        {
            TerrainGenFunctionConstant constantFuction = (TerrainGenFunctionConstant)nextFunction;
            GetParameterItem().LoadFloat("Constant", constantFuction.constantValue, -100f, 100f, value => constantFuction.constantValue = value);
        }
        else if (nextFunction is TerrainGenFunctionScale)
        {
            TerrainGenFunctionScale scaleFunction = (TerrainGenFunctionScale)nextFunction;
            GetParameterItem().LoadFloat("InMin", scaleFunction.inMin, -100f, 100f, value => scaleFunction.inMin = value);
            GetParameterItem().LoadFloat("InMax", scaleFunction.inMax, -100f, 100f, value => scaleFunction.inMax = value);
            GetParameterItem().LoadFloat("OutMin", scaleFunction.outMin, -100f, 100f, value => scaleFunction.outMin = value);
            GetParameterItem().LoadFloat("OutMax", scaleFunction.outMax, -100f, 100f, value => scaleFunction.outMax = value);
        }
        else if (nextFunction is TerrainGenFunctionComparator)
        {
            TerrainGenFunctionComparator operatorFunction = (TerrainGenFunctionComparator)nextFunction;
            GetParameterItem().LoadEnumeration("MathFunction", operatorFunction.mathOperator, value => operatorFunction.mathOperator = value);
            GetParameterItem().LoadBool("UseFunction", operatorFunction.isFunctionCompare, value => operatorFunction.isFunctionCompare = value);
            // The operand editor follows isFunctionCompare as it was when the list was built,
            // either a function picker or a float.
            if (operatorFunction.isFunctionCompare)
                GetParameterItem().LoadFunction("Operand", operatorFunction.compareFunction, operatorFunction.AddComparatorFunction);
            else
                GetParameterItem().LoadFloat("Operand", operatorFunction.compareValue, -100f, 100f, value => operatorFunction.compareValue = value);
        }
        else if (nextFunction is TerrainGenFunctionStack)
        {
            TerrainGenFunctionStack stackFunction = (TerrainGenFunctionStack)nextFunction;
            // A stack gets a single button that adds a function to it.
            GetParameterItem().LoadButton(stackFunction.AddStackFunction);
        }
    }

    public void AddStringParameter ()
    {
    }

    public void BackFromCurrent ()
    {
        Debug.Log("Attempted back on stack: " + displayedFunctionStack.Count);
        // A count below 2 means the root is showing, and there is nothing to pop back to.
        if (displayedFunctionStack.Count < 2)
        {
            Debug.LogWarning("Can't go back from root");
            return;
        }

        // The popped function is saved before removal so that its item can be reselected after the
        // rebuild.
        TerrainGenFunction poppedFunction = displayedFunctionStack[displayedFunctionStack.Count - 1];

        // Remove the last pushed layer of function
        displayedFunctionStack.RemoveAt(displayedFunctionStack.Count - 1);
        Debug.Log("back from function. new stack: " + displayedFunctionStack.Count);
        
        DisplayFunction(displayedFunctionStack[displayedFunctionStack.Count - 1]);

        // Try to conserve drilldown when going back 
        foreach (ListButton categoryButton in categoryItems)
        {
            // The cast expects every category item to be a TerrainGenUIFunction; selecting the
            // matching item shows the popped function's parameters again, so the user stays where
            // they drilled in.
            if (((TerrainGenUIFunction)categoryButton).displayedFunction == poppedFunction)
                OnSelectedCategory(categoryButton);
        }
    }
    
    public void OnBackPressed ()
    {
        // Leaving this menu opens the create-game menu.
        Menu.Instance.createGameMenu.Show();
    }

    public override void OnSelectedCategory(ListButton selectedItem)
    {
        base.OnSelectedCategory(selectedItem);

        TerrainGenUIFunction selectedFunctionItem = (TerrainGenUIFunction)selectedItem;

        // Note: special case back buttons
        if (selectedFunctionItem.isBackButton)
        {
            // A back item rebuilds the categories instead of showing parameters.
            BackFromCurrent();
            return;
        }

        DisplayParametersForFunction(selectedFunctionItem.displayedFunction);
    }

    public override void Hide()
    {
        // Parameter items are cleared before the base hide.
        ClearListItems();
        base.Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }

    #endregion
}
