/*
 * Logic block whose float value follows the fill amount of the water column in its block, reading
 * 0 when the block has none.
 */
using UnityEngine;

public class WaterSensor : LogicBlockStructure {

    private float lastDisplayedValue;

    protected override void Awake() {
        base.Awake();
        floatValue = new PropertyItem<float>(OnValueChanged);
    }

    public override void UpdateLogicSimulation() {
        // While paused the value is not updated and keeps its last reading.
        if (TimeManager.isPaused) {
            return;
        }
        float currentValue = 0f;
        if (null != block.waterColumn) {
            currentValue = block.waterColumn.fillAmount;
        }
        if (currentValue != lastDisplayedValue) {
            floatValue.ChangeValue(currentValue);
        }
    }
}
