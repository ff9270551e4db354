/*
 * Shows progress toward one research item with a label, a counter and a slider that eases toward
 * the latest value. While enabled, it listens to the game manager's research-changed event and
 * redraws only for its own item. UpdateDisplay sets the target, and Update moves the slider toward
 * it each frame. LoadResearch skips the easing so a newly loaded item appears at its value
 * straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


//
// Show's the player's research progress
//
public class ResearchProgressDisplay : MonoBehaviour
{
    //
    // Fields
    //
    public Text researchLabel;

    public Text counter;

    public Slider progressSlider;

    public ItemType researchItem;

    private float displayedProgress;

    private float targetProgress;

    //
    // Methods
    //
    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handler registered only while
        // the display is active.
        GameManager.Instance.onResearchChangedDelegate += OnResearchChanged;
    }

    void Update()
    {
        // Each frame closes a fraction of the remaining gap equal to deltaMenuTime * 10, which
        // Lerp caps at 1. At 0.016 s per frame that fraction is 16%, so going from 0 toward 1 the
        // slider reads 0.16 after one frame.
        displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, TimeManager.deltaMenuTime * 10.0f);
        // Easing by a fraction never fully arrives, so any gap under 0.01 is snapped to the
        // target.
        if (Mathf.Abs(displayedProgress - targetProgress) < 0.01f)
        {
            displayedProgress = targetProgress;
        }
        
        progressSlider.value = displayedProgress;
    }

    public void OnResearchChanged(ItemType modifiedResearchitem)
    {
        if (modifiedResearchitem == researchItem)
        {
            UpdateDisplay();
        }
    }

    public void LoadResearch(ItemType researchItemToLoad)
    {
        researchItem = researchItemToLoad;
        UpdateDisplay();
        // no animation on the first redraw
        displayedProgress = targetProgress;
        progressSlider.value = displayedProgress;
    }

    public void UpdateDisplay()
    {
        researchLabel.text = TextDisplay.GetLabel(researchItem);

        // Completed research shows full progress whatever the inventory count is.
        if (Research.IsCompleted(researchItem))
        {
            counter.text = TextDisplay.Text("ResearchComplete");
            targetProgress = 1.0f;
            progressSlider.value = 1.0f;
        }
        else
        {
            int currentCount = GameManager.Instance.researchInventory.Count(researchItem);
            int max = Research.MaxCountForResearchType(researchItem);
            // A max of 0 is treated as 1 so the division is defined. With 0 items collected, the
            // counter reads 0/1 and the target is 0.
            if (max == 0) max = 1;
            counter.text = string.Format("{0}/{1}", currentCount, max);
            targetProgress = ((float)currentCount) / max;
        }
    }

    void OnDisable()
    {
        GameManager.Instance.onResearchChangedDelegate -= OnResearchChanged;
    }
}
