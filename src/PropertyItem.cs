/// <summary>
/// Wraps a value of type T with an optional change callback. ChangeValue and SetFromObject fire the
/// callback, while InitializeValue and TryInitEnumFromProperty set the value silently.
/// </summary>
public class PropertyItem<T>
{
    public delegate void OnChanged();
    
    public OnChanged onChangedDelegate;

    private T _value;
    public T value => _value;
    public bool isFixed;

    public PropertyItem()
    {
    }
    
    public PropertyItem(OnChanged changeDelegate)
    {
        onChangedDelegate = changeDelegate;
    }

    public void ChangeValue(T nextValue)
    {
        _value = nextValue;
        if (onChangedDelegate != null)
        {
            onChangedDelegate();
        }
    }

    public void InitializeValue(T initialValue)
    {
        _value = initialValue;
    }

    public void TryInitEnumFromProperty(string propertyString)
    {
        if (propertyString == null) return;
        // Only a string naming a defined member of T is parsed; anything else leaves the value
        // unchanged.
        if (!System.Enum.IsDefined(typeof(T), propertyString)) return;

        _value = (T) System.Enum.Parse(typeof(T), propertyString);
    }

    
    public void SetFromObject(object obj)
    {
        ChangeValue((T)obj);
    }
}
