/// <summary>
/// A cell of a status group in the selection panel: icon, label, selection and hover.
/// </summary>
public class GridItem : ListButton
{
    /// <summary>
    /// Redraws the cell from what it displays; cells that hold live values override it.
    /// </summary>
    public virtual void Refresh()
    {
    }
}
