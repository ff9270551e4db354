/// <summary>
/// Per-type agent settings: ConfigureAgent copies planting ability, base move speed and harvest
/// filter onto an agent, but not populationValue.
/// </summary>
public class AgentDefinition
{
	public bool canPlant;
    public float defaultSpeed;
    public ItemType harvestableFilter;
    public int populationValue;

    public void ConfigureAgent(ItemAgent agent)
	{
		agent.canPlant = canPlant;
        agent.baseMoveSpeed = defaultSpeed;
        agent.harvestableFilter = harvestableFilter;
	}
}
