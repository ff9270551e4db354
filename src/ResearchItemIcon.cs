/*
 * Shows a research item's tooltip while the icon is hovered. The tooltip holds the research
 * recipe's label and the item's description and, while that recipe is still locked, a
 * comma-separated list of its requirements that are not yet met. Hovering out removes the
 * highlight and clears the message.
 */
using System.Text;
public class ResearchItemIcon : ItemIcon
{
    public override void OnHover()
    {
        highlightAnimator.isHighlighted = true;
        RecipeType researchRecipe = Research.ResearchTypeForKnowledgeItem(loadedItem);

        var stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat(
            "{0}: {1}",
            TextDisplay.LabelForRecipeType(researchRecipe),
            TextDisplay.DescriptionForItem(loadedItem)
            );
        // Include disabled requirement tooltips.
        if (!Research.IsRecipeUnlocked(researchRecipe))
        {
            stringBuilder.Append(" Requires:");
            var recipe = Crafting.GetRecipe(researchRecipe);
            // isFirst places separators only between entries. With unmet requirements A and B, the
            // text ends in " Requires:A, B", and it ends in " Requires:" alone if every
            // requirement is met.
            bool isFirst = true;
            foreach (Requirement requirement in recipe.requirements)
            {
                if (!requirement.IsMet())
                {
                    if (!isFirst) stringBuilder.Append(", ");
                    stringBuilder.Append(requirement.ToString());
                    isFirst = false;
                }
            }
        }

        Menu.ShowPlayerMessage(stringBuilder.ToString());
    }

    public override void OnHoverOut()
    {
        highlightAnimator.isHighlighted = false;
        Menu.ShowPlayerMessage(null);
    }
}
