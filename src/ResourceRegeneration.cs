using UnityEngine;

/// <summary>
/// Refills a linked item source one item at a time: regenProgress grows by regenRate per second
/// of game time, and each full unit adds an item while the source can take it.
/// </summary>
public class ResourceRegeneration : MonoBehaviour
{
    public ItemSource source;
    public float regenRate;
    public float regenProgress;

    public void LinkSource(ItemSource itemSource, float rate)
    {
        source = itemSource;
        regenRate = rate;
    }

    void Update()
    {
        if (null == source || source.isFull || TimeManager.deltaGameTime <= 0f)
        {
            return;
        }
        regenProgress += TimeManager.deltaGameTime * regenRate;
        while (regenProgress >= 1f)
        {
            regenProgress -= 1f;
            if (!source.TryRegenerate())
            {
                regenProgress = 0f;
                break;
            }
        }
    }
}
