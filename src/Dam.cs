/*
 * Logic-controlled water gate whose boolean value decides whether it is open. Value changes and
 * toggles only mark the node as stale. On the next logic simulation update the dam redraws its
 * fill mesh and refreshes nearby block metadata. It then remembers the state it applied, so
 * updates with no change do nothing.
 */
using UnityEngine;

public class Dam : LogicStructure
{
    public bool isNodeStale;
    public bool lastCalcNodeState;
    public GameObject fillMesh;

    /// <summary>
    /// Value changes route to OnValueChanged, which marks the node stale; the active state starts
    /// as true.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        boolValue = new PropertyItem<bool>(OnValueChanged);
        activeState = new PropertyItem<bool>(OnPropertyChanged);
        activeState.InitializeValue(true);
    }

    public override void UpdateLogicSimulation()
    {
        if (currentBoolValue != lastCalcNodeState || isNodeStale)
        {
            UpdateDisplay();
            CalcNodeState();
        }
    }

    /// <summary>
    /// Clears the stale flag and records the applied value only after the nearby metadata has been
    /// refreshed.
    /// </summary>
    private void CalcNodeState()
    {
        BlockManager.Instance.UpdateMetadataNear(block);
        isNodeStale = false;
        lastCalcNodeState = currentBoolValue;
    }

    public override void UpdateDisplay()
	{
		if (currentBoolValue)
		{
			// dam is open - just draw the trough part low
			fillMesh.transform.localScale = new Vector3(1f,0.1f,1f);
			fillMesh.transform.localPosition = new Vector3(0f,0.05f, 0f);
		}
		else
		{
			// dam is closed - block all water.
			fillMesh.transform.localScale = new Vector3(1f,0.5f,1f);
			fillMesh.transform.localPosition = new Vector3(0f,0.25f, 0f);
		}
	}

    /// <summary>
    /// An open dam reports no ground fill and a closed one reports full fill, matching the fill
    /// mesh heights drawn by UpdateDisplay.
    /// </summary>
    public override GroundFillState FillState()
    {
        if (currentBoolValue == true)
        {
            return GroundFillState.None;
        }
        else
        {
            return GroundFillState.Full;
        }
    }

	protected override void OnValueChanged()
    {
        base.OnValueChanged();
        isNodeStale = true;
    }

    public override void Toggle()
    {
        base.Toggle();
        isNodeStale = true;
    }

    /// <summary>
    /// The incoming number is reduced to a boolean with IsTrue before the value is changed.
    /// </summary>
    public override void ReceiveValue(float valueToProcess)
    {
        boolValue.ChangeValue(IsTrue(valueToProcess));
    }

    /// <summary>
    /// Manual activation toggles the dam, which marks it stale, and plays the switch sound.
    /// </summary>
    public override void ManuallyActivate()
    {
        base.ManuallyActivate();
        Toggle();
        SoundManager.PlaySoundEffect(SoundEffectType.ActivateSwitch);
    }
}
