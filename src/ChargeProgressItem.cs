/*
 * Displays one ProgressValue as an icon with a slider, and re-reads the value every frame so the
 * slider follows it live. LoadProgress binds the value and decides once whether it is a happiness
 * value, which controls the secondary icon. UpdateSliderDisplay then sets the slider, then either
 * a signed happiness label or the secondary icon depending on GameManager.useMarketRebalance, and
 * finally an optional dimmed look when the value is empty. SetNumSegments separately resizes a row
 * of tier segments, and hovering shows the item tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChargeProgressItem : GridItem {
	public Image sliderFill;

	public GameObject sliderParent;

	public Slider progressSlider;

	public Image secondaryIcon;

	public Transform segmentGroup;

	public GameObject segmentPrefab;

	public bool fadeItemWhenEmpty;

	private ProgressValue displayedProgressValue;

	private bool showHappiness;

	/// <summary>
	/// Update dereferences displayedProgressValue every frame, so a value needs to be loaded before
	/// the item runs.
	/// </summary>
	public void LoadProgress(ProgressValue p) {
		iconImage.sprite = IconManager.SpriteForItem(p.progressType);
		displayedProgressValue = p;
		showHappiness = p is ProgressValueHappiness;
		if (null != secondaryIcon) {
			secondaryIcon.gameObject.SetActive(showHappiness);
		}
		UpdateSliderDisplay();
	}

	private void Update() {
		UpdateSliderDisplay();
	}

	/// <summary>
	/// Adds prefab copies or removes the last children until the group holds numSegments, then
	/// gives each segment the tier sprite for its 1-based position; for example, 3 segments get
	/// tiers 1, 2 and 3. A count of zero is logged and refused.
	/// </summary>
	public void SetNumSegments(int numSegments) {
		if (numSegments == 0) {
			UnityEngine.Debug.LogError("Can't erase all segments");
			return;
		}
		if (numSegments > segmentGroup.childCount) {
			while (segmentGroup.childCount < numSegments) {
				Object.Instantiate(segmentPrefab, segmentGroup);
			}
		} else if (numSegments < segmentGroup.childCount) {
			while (segmentGroup.childCount > numSegments) {
				Transform removedSegment = segmentGroup.GetChild(segmentGroup.childCount - 1);
				// Detaching first is needed because Destroy is deferred to the end of the frame; a
				// child that stayed attached would keep childCount from dropping, and the loop
				// would never end.
				removedSegment.SetParent(null, false);
				Object.Destroy(removedSegment.gameObject);
			}
		}
		foreach (Transform item in segmentGroup) {
			Image component = item.GetChild(0).GetComponent<Image>();
			component.enabled = true;
			component.sprite = IconManager.SpriteForItemTier(item.GetSiblingIndex() + 1, true);
		}
	}

	private void UpdateSliderDisplay() {
		progressSlider.value = displayedProgressValue.GetProgress();
		// Linked house-upgrade progress only hides the secondary icon and skips the label and fade
		// handling below.
		if (displayedProgressValue.progressType == ItemType.UtilityLinkedHouseUpgrades) {
			secondaryIcon.enabled = false;
			return;
		}
		if (null != secondaryIcon) {
			if (GameManager.useMarketRebalance) {
				if (showHappiness && displayedProgressValue is ProgressValueHappiness) {
					ProgressValueHappiness progressValueHappiness = (ProgressValueHappiness)displayedProgressValue;
					secondaryIcon.enabled = false;
					buttonText.text = TextDisplay.SignedInt(progressValueHappiness.HappinessValue());
				} else {
					buttonText.text = string.Empty;
				}
			} else {
				secondaryIcon.enabled = (showHappiness && displayedProgressValue.currentValue > 0f);
			}
		}
		// When fading is on, an empty slider hides the slider parent and draws the icon at half
		// alpha.
		if (fadeItemWhenEmpty) {
			if (null != sliderParent) {
				sliderParent.gameObject.SetActive(progressSlider.value > 0f);
			}
			if (progressSlider.value > 0f) {
				iconImage.color = Color.white;
			} else {
				iconImage.color = new Color(1f, 1f, 1f, 0.5f);
			}
		}
	}

	public override void OnHover() {
		base.OnHover();
		Menu.Instance.itemTooltipPanel.ShowItem(displayedProgressValue.progressType);
	}

	public override void OnHoverOut() {
		base.OnHoverOut();
		Menu.Instance.HideTooltip();
		Menu.Instance.itemTooltipPanel.Hide();
	}
}
