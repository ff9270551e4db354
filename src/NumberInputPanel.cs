/// <summary>
/// Panel for typing a number; the menu holds it, no screen opens it yet.
/// </summary>
public class NumberInputPanel : MenuPanel
{
}
