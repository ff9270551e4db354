/*
 * A tutorial box that slides in from the left, shows one tutorial step, and slides out before the
 * next step is shown. slideInAnimationTimer moves between 0 and 1 toward targetDisplayState. When
 * it reaches 1, the header flash starts. When it reaches 0, currentState is cleared, and then the
 * queued step is animated in or the panel is hidden. The flash and completion timers start when
 * set to a small positive value, count up in Update, and reset to 0 at their duration. While a
 * step is ready to advance, a one-second sine glow drives the header, checkmark and confirm
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanel : MenuPanel {

	public static Color flashColor = new Color(0.7f, 0.8f, 1.0f, 1f);
	public static float checkmarkFadeInDuration = 0.3f;
	public static float checkmarkBounceDuration = 0.75f;
	public static float completionAnimationDuration = 1.5f;
	public static float completionConfirmTimer = 1.5f;
	public static float flashDuration = 0.75f;
	public static float flashRate = 10f;
	private static Color headerNormal = Utility.Color256(184, 231, 255, 90);
	private static Color headerFlash = new Color(0f, 1f, 0.75f, 0.75f);

	private TutorialManager tm { get { return TutorialManager.Instance; } }

	public RectTransform rootTransform;
	public Text headerText;
	public Text instructionText;
	public Image headerImage;
	public Image checkmark;
	public RectTransform checkmarkTransform;
	public InteractiveMenuElement confirmButton;
	public Image confirmExtraGlow;

	public bool isReadyToAdvance;

	float advanceGlowAnimation = 0f;
	float advanceGlowValue = 0f;
	public float flashAnimationTimer;
	public float slideInAnimationTimer;
	public float completedAnimationTimer;

	TutorialState currentState;
	TutorialState queuedState;
	public bool targetDisplayState;

	void Awake() {
		confirmButton.onSelectedDelegate += OnAdvancePressed;
		
	}

	void Update() {

		// Zero means idle; any positive value means the timer is running.
		if (flashAnimationTimer > 0f) {
			flashAnimationTimer += TimeManager.deltaMenuTime;
			if (flashAnimationTimer >= flashDuration) {
				flashAnimationTimer = 0f;
			}
		}

		if (completedAnimationTimer > 0f) {
			completedAnimationTimer += TimeManager.deltaMenuTime;
			if (completedAnimationTimer >= completionAnimationDuration) {
				completedAnimationTimer = 0f;
			}
		}
		
		if (targetDisplayState && slideInAnimationTimer < 1f) {
			// Rate 2 makes the slide take about half a second each way.
			TimeManager.UpdateWithRealTimeRateClamp01(2f, ref slideInAnimationTimer);
			if (slideInAnimationTimer >= 1f) {
				flashAnimationTimer = 0.01f;
			}
		}
		else if (!targetDisplayState && slideInAnimationTimer > 0f) {
			TimeManager.UpdateWithRealTimeRateClamp01(-2f, ref slideInAnimationTimer);
			if (slideInAnimationTimer <= 0f) {
				currentState = TutorialState.None;
				isReadyToAdvance = false;
				if (queuedState != TutorialState.None) {
					// TryDisplay runs while currentState is None, so the queued step animates in
					// right away.
					TryDisplay(queuedState);
					queuedState = TutorialState.None;
				}
				else {
					Hide();
				}
			}
		}

		if (isReadyToAdvance) {
			advanceGlowAnimation += TimeManager.deltaMenuTime;
			// The sine over one-second cycles is mapped from -1..1 to 0..1 for colour and size
			// blending.
			advanceGlowValue = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(advanceGlowAnimation * Mathf.PI * 2f));
		}
		UpdateDisplay();
	}

	public void SetReadyToConfirm() {
		if (!isReadyToAdvance) {
			isReadyToAdvance = true;
			// Starts the checkmark bounce; the guard keeps the bounce and the sound to once per
			// step.
			completedAnimationTimer = 0.01f;
			SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CompleteTutorialStep);
		}
	}

	public void UpdateDisplay() {

		// Slides from x = -250 (off screen) to x = 5, eased by SmoothStep.
		float left = Mathf.Lerp(-250, 5, Mathf.SmoothStep(0, 1, slideInAnimationTimer));
		rootTransform.anchoredPosition = new Vector2(left, 0);

		float FadeInLerp = Mathf.InverseLerp(0, checkmarkBounceDuration, completedAnimationTimer);
		// Two bumps of up to 14 units across 0.75 s, with the second damped by 0.4. At 0.1875 s, t
		// = 0.25 and the offset is 14. At 0.5625 s, t = 0.75 and the offset is 5.6. After 0.75 s,
		// t is clamped to 1 and the offset is 0.
		float offset = Mathf.Abs(Mathf.Sin(FadeInLerp * 2 * Mathf.PI)) * 14;
		if (FadeInLerp > 0.5f) {
			offset *= 0.4f;
		}

		if (isReadyToAdvance) {
			headerImage.color = Color.Lerp(headerNormal, headerFlash, advanceGlowValue);
			checkmark.color = Color.white;
			checkmarkTransform.anchoredPosition = new Vector2(0f, offset);
			confirmButton.SetDisabledState(false);
			confirmExtraGlow.enabled = true;
			confirmExtraGlow.color = Color.Lerp(Color.clear, new Color(0, 0.75f, 1f, 1f), advanceGlowValue);
			float size = Mathf.Lerp(30, 38, advanceGlowValue);
			checkmarkTransform.sizeDelta = new Vector2(size, size);
		}
		else {
			headerImage.color = headerNormal;
			checkmark.color = new Color(0.8f, 0.8f, 0.8f, 0.5f);
			confirmButton.SetDisabledState(true);
			confirmExtraGlow.enabled = false;
		}
	}
	
	public void ReEnable() {
		// A non-negative countdown is already pending, so it is not restarted.
		if (GameManager.Instance.tutorialAssessCountdown >= 0f)
			return;

		GameManager.Instance.tutorialAssessCountdown = 0.25f;
	}

	public void DisableFromPreferences() {

		if (!IsVisible())
			return;

		// With the queue empty, the slide-out ends in Hide instead of showing another step.
		queuedState = TutorialState.None;
		targetDisplayState = false;
	}

	public void OnAdvancePressed(InteractiveMenuElement element) {

		TutorialManager.Instance.hasConfirmedCompletionOfCurrentStep = true;
		// The final step closes the tutorial; any other step asks the manager to reassess which
		// step comes next.
		if (TutorialManager.Instance.currentState == TutorialState.FinishTutorial) {
			TutorialManager.Instance.hasCompletedTutorial = true;
			TutorialManager.Instance.currentState = TutorialState.Completed;
			targetDisplayState = false;
		}
		else {
			TutorialManager.Instance.AssessState();
		}
	}
	
	public void TryDisplay(TutorialState nextState) {

		if (!TutorialManager.ShouldDisplay()) {
			DisableFromPreferences();
			return;
		}

		Show();

		// Nothing is on screen, so the step slides in now. Otherwise the new step is queued and
		// the current one slides out, and the queued step is shown in Update once the slide-out
		// finishes.
		if (currentState == TutorialState.None) {
			AnimateIn(nextState);
			return;
		}
		else {
			queuedState = nextState;
			if (nextState > currentState) { //Note this is assuming the value order of current, next. Probably need to change the logic if rewritten in any way
				MarkComplete();
				return;
			}
		}

		targetDisplayState = false;
	}

	public void MarkComplete() {

		//Mark State as Completed, animate down.
		targetDisplayState = false;
	}

	private void AnimateIn(TutorialState state) {

		if (currentState != TutorialState.None) {
			Debug.LogWarning("Animating in without fully animating out");
		}

		// Clears all timers so a new step starts fully off screen with no bounce or flash.
		TutorialItem item = TutorialManager.CreateTutorialItem(state);

		currentState = state;
		slideInAnimationTimer = 0f;
		completedAnimationTimer = 0f;
		flashAnimationTimer = 0f;
		targetDisplayState = true;
		headerText.text = item.title;
		instructionText.text = item.instructions;

		UpdateDisplay();
		Show();

		tm.OnStateAnimatedIn(state);

		if (state == TutorialState.FinishTutorial) {
			// The final step can be confirmed at once, without the completion bounce or sound.
			isReadyToAdvance = true;
		}
	}
}
