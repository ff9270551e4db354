/*
 * Adds unpaused game time to elapsed while the timer is active. Each time elapsed reaches maxTime,
 * it resets elapsed, flips currentBoolValue and transmits. The output, elapsed time and period are
 * saved, so a loaded timer carries on mid-cycle.
 */
using UnityEngine;

/// <summary>
/// While active, flips its output every maxTime seconds of game time.
/// </summary>
public class LogicFunctionTimer : LogicStructure
{
	public PropertyItem<float> maxTime;
	public float elapsed;

	protected override void Awake()
	{
		base.Awake();
		activeState = new PropertyItem<bool>(OnPropertyChanged);
		activeState.InitializeValue(true);
		// No change callback, so editing the period transmits nothing; the new value is used at
		// the next tick.
		maxTime = new PropertyItem<float>();
		maxTime.InitializeValue(1f);
	}

	protected override bool CalcBoolValue()
	{
		// Returns the stored state so OnValueChanged keeps the flip-flop output, though being
		// inactive still forces it false there.
		return currentBoolValue;
	}

	public override void UpdateLogicSimulation()
	{
		if (TimeManager.isPaused || !IsActive())
			return;
		elapsed += TimeManager.deltaGameTime;
		// The period is floored at 0.1 s, so a maxTime of 0.02 acts as 0.1.
		if (elapsed < Mathf.Max(0.1f, maxTime.value))
			return;
		elapsed = 0f;
		currentBoolValue = !currentBoolValue;
		UpdateDisplay();
		Transmit();
	}

	public override void GetData(StructureData data)
	{
		base.GetData(data);
		data.AddFloat("max", maxTime.value);
		data.AddFloat("elapsed", elapsed);
		data.AddBool("out", currentBoolValue);
	}

	protected override void LoadFromData(StructureData data)
	{
		if (data.HasProperty("max"))
			maxTime.InitializeValue(data.FloatProperty("max"));
		elapsed = data.FloatProperty("elapsed");
		currentBoolValue = data.BoolProperty("out");
		base.LoadFromData(data);
	}
}
