/// <summary>
/// One option of the filter configuration panel: a math operator or an agent trigger type.
/// </summary>
public class FilterItem : ListButton
{
    public MathOperator operatorType;
    public AgentTriggerType triggerType;
}
