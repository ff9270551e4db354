/// <summary>
/// Foot path.
/// </summary>
public class FootPath : AgentPath 
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FootPath"/> class.
	/// </summary>
    public FootPath() : base() { }
}
