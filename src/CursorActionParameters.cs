/// <summary>
/// The parameters of a cursor action as stored in a hotbar slot: the value the action was made
/// from.
/// </summary>
public struct CursorActionParameters
{
	private readonly CursorAction action;

	private CursorActionParameters(CursorAction action)
	{
		this.action = action;
	}

	public static implicit operator CursorActionParameters(CursorAction action)
	{
		return new CursorActionParameters(action);
	}

	public object Value()
	{
		return null == action ? null : action.Value();
	}
}
