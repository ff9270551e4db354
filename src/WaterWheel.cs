/*
 * Wheel structure whose Update spins rotationOrigin about its right axis in proportion to game
 * time and outputPercent, which starts at full output. TestPowerState reads the highest water
 * column at the wheel's cell and sets frameRotation from the flow toward the facing side minus the
 * flow toward the opposite side, negated.
 */
using UnityEngine;

[SelectionBase]
public class WaterWheel : Structure {
    
    private WaterColumn underColumn;
    public Transform rotationOrigin;
    public float frameRotation;
    public float outputPercent;

    protected override void Awake() {
        outputPercent = 1f;
        base.Awake();
    }

    private void Update() {
        if (outputPercent > 0) {
            // E.g. outputPercent 1 and deltaGameTime 0.02 give frameRotation 0.08, turning the
            // wheel 2 degrees this frame.
            frameRotation = (TimeManager.deltaGameTime * 4f * outputPercent);
            rotationOrigin.Rotate(transform.right, frameRotation * 25f, Space.World);
        }
    }

    private void TestPowerState() {
        GridPos pos = block.Position;
        underColumn = WaterManager.Instance.GetHighestWater(pos.x, pos.y, pos.z);
        if (null != underColumn) {
            float inflowFromDir = underColumn.outFlow[facingDir];
            float outflowFromOpposite = underColumn.outFlow[GridData.Inverse(facingDir)];
            // E.g. flows 0.5 facing and 0.2 opposite give 0.3, stored as -0.3.
            frameRotation = inflowFromDir - outflowFromOpposite;
            frameRotation *= -1f;
        }
    }
}
