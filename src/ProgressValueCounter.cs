/*
 * Implements ProgressValue as a counter kept between 0 and maxValue, with change notification.
 */
using UnityEngine;

public class ProgressValueCounter : ProgressValue
{
    public int maxValue;
    public override float GetProgress()
    {
        // With a non-positive maxValue there is no ratio, so the raw value is returned unclamped.
        if (maxValue > 0.0f)
        {
            return Mathf.Clamp01(currentValue / maxValue);
        }
        return currentValue;
    }

    public override float RemainingCapacity()
    {
        return maxValue - currentValue;
    }

    public override bool IsFull()
    {
        return currentValue >= maxValue;
    }

    public void SetValue(float nextValue, bool notify)
    {
        // The value is clamped before notifying, so 12 with maxValue 10 stores 10. Passing notify
        // as false updates silently.
        currentValue = Mathf.Clamp(nextValue, 0, maxValue);
        if(notify && onChangedDelegate != null)
        {
            onChangedDelegate();
        }
    }

    public override void ModifyValue(float amount)
    {
        currentValue = Mathf.Clamp(currentValue + amount, 0, maxValue);
        if (onChangedDelegate != null)
        {
            onChangedDelegate();
        }
    }
}
