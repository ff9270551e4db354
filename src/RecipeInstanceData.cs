/*
 * Converts between a RecipeInstance ScriptableObject and a plain record that can be serialized. It
 * keeps the recipe type, production state, input and output counts, and progress, and restores
 * them onto a fresh instance built from the recipe template.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

[Serializable]
public class RecipeInstanceData {
    public RecipeType type;
    public ProductionState productionState;
    public List<ItemCount> inputs;
    public List<ItemCount> outputs;
    public float progress;

    public RecipeInstanceData() {}

    public RecipeInstanceData(RecipeInstance scriptableObj) {
        type = scriptableObj.type;
        // The lists are assigned by reference, so this record shares them with the source
        // instance.
        inputs = scriptableObj.inputs;
        outputs = scriptableObj.outputs;
        progress = scriptableObj.progress;
        productionState = scriptableObj.productionState;
    }

    /// <summary>
    /// Returns null and logs an error when no recipe matches the saved type. Inputs and outputs are
    /// copied into new lists. Production speed is calculated only after the template, progress and
    /// state have been set.
    /// </summary>
    public RecipeInstance ToScriptableObject() {
        var template = Crafting.GetRecipe(type);
        if(template == null) {
            Debug.LogError("Unable to find crafting template for " + type);
            return null;
        }

        var instance = ScriptableObject.CreateInstance<RecipeInstance>();
        instance.AssignTemplate(template);
        instance.inputs = new List<ItemCount>();
        instance.outputs = new List<ItemCount>();
        instance.inputs.AddRange(inputs);
        instance.outputs.AddRange(outputs);
        instance.progress = progress;
        instance.productionState = productionState;
        instance.CalculateProductionSpeed();

        return instance;
    }
}
