/// <summary>
/// Pairs a button label with either a custom selection delegate or a menu function; the delegate
/// constructor sets the function to MenuFunction.None, and the function constructor sets the
/// delegate to null.
/// </summary>
public class ButtonFunction {
	public InteractiveMenuElement.InteractiveMenuDelegate onSelectedDelegate;

	public string label;

	public MenuFunction linkedFunction;

	public ButtonFunction(string label, InteractiveMenuElement.InteractiveMenuDelegate customDelegate) {
		this.label = label;
		onSelectedDelegate = customDelegate;
		linkedFunction = MenuFunction.None;
	}

	public ButtonFunction(string label, MenuFunction function) {
		this.label = label;
		linkedFunction = function;
		onSelectedDelegate = null;
	}
}
