/*
 * Worker agent that tracks sleep, stamina, food and water, and saves and loads those values
 * through agent data. It shows the carried item as a pooled model on its body, and adds a hop and
 * stretch to its walk. Update advances a walk cycle; PositionForCurrentProgress turns that cycle
 * into a vertical offset and scale.
 */
using UnityEngine;

[SelectionBase]
public class Person : ItemAgent {
	public bool 				isSleeping;

	public bool 				needsWater; 
	public bool 				needsFood;
	
	[System.NonSerialized]
	public float 				stamina;
	[System.NonSerialized]
	public float 				maxStamina;
	[System.NonSerialized]
	public float 				food;
	[System.NonSerialized]
	public float 				maxFood;
	[System.NonSerialized]
	public float 				water;
	[System.NonSerialized]
	public float 				maxWater;

    public ItemType carriedItemType;
    public PhysicalItemRender carriedItem;

	public float walkAnimationProgress;
    /// <summary>
    /// Water starts at 1 of 1 while food and stamina start at 100. After loading, maxWater is
    /// forced to 100 instead.
    /// </summary>
    protected override void Awake () {
		base.Awake ();
		this.stamina = 100f;
		this.maxStamina = 100f;
		this.food = 100f;
		this.maxFood = 100f;
		this.water = 1f;
		this.maxWater = 1f;
        useSubPaths = true;

    }
    
    /// <summary>
    /// The walk cycle advances 5 units per game second, one hop every 0.2 seconds. When the agent
    /// stops mid-hop, the cycle keeps running until it reaches 1, resets to 0 and moves the agent
    /// into its settled pose. At exactly 0 it no longer advances.
    /// </summary>
    protected override void Update () {
		base.Update ();
		if (MoveState.Moving == moveState) {
			walkAnimationProgress += TimeManager.deltaGameTime * 5f;
			walkAnimationProgress %= 1f;
		}
		else {
			if (walkAnimationProgress > 0f && walkAnimationProgress < 1f) {
				walkAnimationProgress += TimeManager.deltaGameTime * 5f;
				if (walkAnimationProgress >= 1f)
					walkAnimationProgress = 0f;
				MoveTo (PositionForCurrentProgress (), RotationForCurrentProgress ());
			}
		}
	}

	/// <summary>
	/// Only one item from the inventory is shown. The previous model always goes back to the pool
	/// first, so an empty inventory leaves nothing visible, while carriedItemType keeps its last
	/// value.
	/// </summary>
	protected override void ConfigureVisibleItems ()
	{
		ItemType typeToDisplay = this.inventory.AnyItem ();
        
        // Detach currently carried if necessary
        if (null != carriedItem)
        {
            carriedItem.transform.SetParent(null);
            carriedItem.ReturnToPool();
            carriedItem = null;
        }
        
		if (ItemType.None == typeToDisplay)
			return;

        carriedItemType = typeToDisplay;

        PhysicalItemRender physicalItem = PrefabManager.PooledItemRender (carriedItemType);
        physicalItem.transform.SetParent(this.transform);
        physicalItem.transform.localRotation = Quaternion.identity;
        physicalItem.transform.localScale = Vector3.one;
        // Places the model at half height, slightly forward of the agent's center.
        physicalItem.transform.localPosition = new Vector3(0, 0.5f, 0.25f);
        this.carriedItem = physicalItem;
	}

	public override Vector3 CubeHighlightSize ()
	{
		return new Vector3 (0.75f, 1f, 0.75f);
	}

	public static string Title( Job type ) {
		if (type == Job.Lumberjack) {
			return "Lumberjack";
		}
		return "Worker";
	}

	/// <summary>
	/// Eating one bread adds 45 food with no cap at maxFood. Without bread, needsFood is set.
	/// </summary>
	public void TryEatFood ()
	{
		Debug.Log ("try eat food ");
		if (inventory.Count(ItemType.Bread) > 0)
        {
			Debug.LogWarning ("EATING FOOD!");
			inventory.RemoveItem (ItemType.Bread);
			food += 45f;
			needsFood = false;
			return;
		}
		
		needsFood = true;
	}

	public void TryDrinkWater () {
		if (inventory.Count(ItemType.Water) > 0) {
			inventory.RemoveItem (ItemType.Water);
			// Drinking raises water by 60 and clears needsWater.
			water += 60f;
			needsWater = false;
			return;
		}
		needsWater = true;
	}

	public void GoToSleep ()
	{
		isSleeping = true;
	}

	public void WakeUp ()
	{
		isSleeping = false;
	}

	/// <summary>
	/// Thresholds are inclusive: 25 gives level 1, 26 gives 2, 300 gives 3, 1000 gives 4 and 1001
	/// gives 5.
	/// </summary>
	public int LevelForItemHarvestCount (int count) {
		if (25 >= count)
			return 1;
		if (75 >= count)
			return 2;
		if (300 >= count)
			return 3;
		if (1000 >= count)
			return 4;
		return 5;
	}

	/// <summary>
	/// The short keys must match those read back in LoadFromData.
	/// </summary>
	public override AgentData GetData ()
	{
		AgentData retn = base.GetData ();
		retn.AddProperty ("s", stamina.ToString ());
		retn.AddProperty ("ms", maxStamina.ToString ());
		retn.AddProperty ("f", food.ToString ());
		retn.AddProperty ("mf", maxFood.ToString ());
		retn.AddProperty ("w", water.ToString ());
		retn.AddProperty ("mw", maxWater.ToString ());
		return retn;
	}
	
	/// <summary>
	/// The saved maxima are read but then replaced with 100, so saved max values have no effect
	/// after loading.
	/// </summary>
	protected override void LoadFromData (AgentData data)
	{
		base.LoadFromData (data);
		this.stamina = data.FloatProperty ("s");
		this.maxStamina = data.FloatProperty ("ms");
		this.food = data.FloatProperty ("f");
		this.maxFood = data.FloatProperty ("mf");
		this.water = data.FloatProperty ("w");
		this.maxWater = data.FloatProperty ("mw");
		
		this.maxStamina = 100f;
		this.maxFood = 100f;
		this.maxWater = 100f;
	}

	/// <summary>
	/// sin(progress·π) is 0 at 0 and 1 and peaks at 0.5, giving a 0.3 rise and a 1.15 vertical
	/// stretch. At progress 0.25 the value is about 0.707, for a rise of 0.212 and a scale of
	/// 1.106. The scale is written to the transform here as a side effect.
	/// </summary>
	protected override Vector3 PositionForCurrentProgress ()
	{
		Vector3 retn = base.PositionForCurrentProgress ();
		float verticalComponent = Mathf.Abs (Mathf.Sin (walkAnimationProgress * Mathf.PI));
		float positionOffset = Mathf.Lerp (0f, 0.3f, verticalComponent);
		float scaleOffset = Mathf.Lerp (1f, 1.15f, verticalComponent);
		transform.localScale = new Vector3 (1f, scaleOffset, 1f);
		return (retn + new Vector3 (0f, positionOffset, 0f));
	}
}
