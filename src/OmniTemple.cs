/*
 * Awake sets both counters to ten steps. Until hasFinishedBuilding is set, the default recipe is
 * the build recipe, each craft of which adds one step; the completion recipe fills the counter at
 * once. Once full, the temple switches to the consume recipe, each craft of which counts one
 * request. A full round of ten requests is collected automatically when autoCollect is on, or by
 * the collect recipe, and adds one to the displayed base's omni output. GetData and LoadFromData
 * keep the flag, autoCollect and both counters.
 */
using UnityEngine;

/// <summary>
/// The omni temple is first built up through its build recipe; once finished it consumes requested
/// items, and each full round of requests adds to the base's omni output.
/// </summary>
public class OmniTemple : Building
{
	public PropertyItem<bool> autoCollect;
	public ProgressValueCounter buildProgress;
	public ProgressValueCounter requestCompletionCounter;
	public bool hasFinishedBuilding;
	public GameObject renderUnfinished;
	public GameObject renderFinished;

	public const int buildSteps = 10;
	public const int requestsPerCollection = 10;

	protected override void Awake()
	{
		base.Awake();
		autoCollect = new PropertyItem<bool>(OnPropertyChanged);
		autoCollect.InitializeValue(true);
		buildProgress = new ProgressValueCounter();
		buildProgress.maxValue = buildSteps;
		requestCompletionCounter = new ProgressValueCounter();
		requestCompletionCounter.maxValue = requestsPerCollection;
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		UpdateDisplayForLevel();
	}

	protected override bool IsDefaultRecipe(Recipe r)
	{
		if (!hasFinishedBuilding)
			return r.type == RecipeType.ProgressOmniTempleBuild;
		return r.type == RecipeType.OmniTempleConsumeRequestedItems;
	}

	public override void OnCrafted(RecipeInstance ri)
	{
		if (ri.type == RecipeType.ProgressOmniTempleBuild || ri.type == RecipeType.CompleteOmniTempleConstruction)
		{
			// The completion recipe adds the whole maxValue of 10, enough to fill from any value;
			// from zero it takes ten progress crafts of 1 each.
			buildProgress.ModifyValue(ri.type == RecipeType.CompleteOmniTempleConstruction ? buildProgress.maxValue : 1);
			// The flag check makes the switch to the finished temple happen once, even if more
			// build crafts land.
			if (buildProgress.IsFull() && !hasFinishedBuilding)
			{
				hasFinishedBuilding = true;
				UpdateDisplayForLevel();
				ri.cancelRestart = true;
				// hasFinishedBuilding is set first so IsDefaultRecipe now picks the consume
				// recipe; cancelRestart keeps the build recipe from starting again.
				SelectDefaultRecipes();
			}
			return;
		}
		if (ri.type == RecipeType.OmniTempleConsumeRequestedItems)
		{
			requestCompletionCounter.ModifyValue(1);
			// With autoCollect off, a full round waits for the collect recipe.
			if (requestCompletionCounter.IsFull() && autoCollect.value)
				CollectBonus();
			return;
		}
		if (ri.type == RecipeType.CollectOmniTempleBonus)
		{
			CollectBonus();
			return;
		}
		base.OnCrafted(ri);
	}

	void CollectBonus()
	{
		// A collect on an unfinished round does nothing, so a partial round is never credited.
		if (!requestCompletionCounter.IsFull())
			return;
		// The round restarts from zero before the bonus is added to the base shown by the game
		// manager.
		requestCompletionCounter.SetValue(0, true);
		Base b = GameManager.Instance.baseToDisplay as Base;
		if (null != b)
			b.omniTempleOutputCounter.ModifyValue(1);
	}

	public void UpdateDisplayForLevel()
	{
		if (null != renderUnfinished)
			renderUnfinished.SetActive(!hasFinishedBuilding);
		if (null != renderFinished)
			renderFinished.SetActive(hasFinishedBuilding);
	}

	public override BuildingData GetData()
	{
		BuildingData data = base.GetData();
		data.AddBool("finished", hasFinishedBuilding);
		data.AddBool("autoCollect", autoCollect.value);
		data.AddFloat("build", buildProgress.currentValue);
		data.AddFloat("requests", requestCompletionCounter.currentValue);
		return data;
	}

	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		hasFinishedBuilding = data.BoolProperty("finished");
		// Saves without this key keep the Awake default of true.
		if (data.HasProperty("autoCollect"))
			autoCollect.InitializeValue(data.BoolProperty("autoCollect"));
		buildProgress.currentValue = data.FloatProperty("build");
		requestCompletionCounter.currentValue = data.FloatProperty("requests");
		// Renders are brought in line with the loaded flag.
		UpdateDisplayForLevel();
	}
}
