/*
 * Eases a 0 to 1 progress value toward a boolean target over time, with separate rising and
 * falling rates. It flags whether the last update moved the value.
 */
using UnityEngine;

public class ProgressAnimator
{
    public bool targetState;

    public float progress;
    public float inRate;
    public float outRate;
    public bool didChange;


    public ProgressAnimator(float rate)
    {
        inRate = rate;
        outRate = rate;
    }

    public ProgressAnimator(float inRate, float outRate)
    {
        this.inRate = inRate;
        this.outRate = outRate;
    }

    public void JumpToState(bool nextState)
    {
        targetState = nextState;
        if(targetState)
        {
            progress = 1;
        }
        else
        {
            progress = 0;
        }
    }

    /// <summary>
    /// Progress moves by elapsedTime * rate and is clamped, e.g. inRate 2 from 0.5 over 0.3 reaches
    /// 1.1 and clamps to 1. didChange stays false while progress rests at its target.
    /// </summary>
    public void UpdateWithTime(float elapsedTime)
    {
        didChange = false;
        if(targetState)
        {
            if(progress < 1)
            {
                progress += elapsedTime * inRate;
                didChange = true;
                if(progress > 1)
                {
                    progress = 1;
                    return;
                }
            }
        }
        else if(progress > 0)
        {
            progress -= elapsedTime * outRate;
            didChange = true;
            if(progress < 0)
            {
                progress = 0;
            }
        }
    }
}
