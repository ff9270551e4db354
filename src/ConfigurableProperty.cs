/*
 * Base for an editable setting shown on a grid item: Load binds the grid item and owning object,
 * subclasses fill Display and IsFilterItemSelected, and OnClick opens the filter panel for this
 * property.
 */
using UnityEngine;

public class ConfigurableProperty
{
    public object parentObject;
    public GridItem parentGridItem;

    public void Load(GridItem parentGridItem, object parentObject)
    {
        this.parentGridItem = parentGridItem;
        this.parentObject = parentObject;
    }

    public virtual void Display()
    {
    }

    public virtual void OnClick()
    {
        Menu.Instance.filterConfigPanel.ShowFiltersForGridItem(this);
    }

    public virtual bool IsFilterItemSelected(FilterItem filterItem)
    {
        return false;
    }

}
