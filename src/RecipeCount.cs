/*
 * Pairs a recipe type with a count in a serializable struct.
 */
using UnityEngine;

[System.Serializable]
public struct RecipeCount {

    public RecipeType recipeType;
    public int count;

    public RecipeCount(RecipeType type, int count) {
        recipeType = type;
        this.count = count;
    }
}
