using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating currency-gain alert that fades in, drifts upward, fades out and returns itself to the
/// pool after lifetime seconds.
/// </summary>
public class TemporaryAlert : WorldspaceAlert
{
    public Color greyColor = new Color(.55f, .55f, .55f, .4f);
    public Text text;
    public Image backgroundImage;
    public Image iconImage;
    
    public float animationTimer;

    // Doubled lifetime with the cash bonus each pickup gives to prevent catching the animation.
    public const float lifetime = 2.25f;

    public bool isHidden;

    public override void UpdateDisplay()
    {
        // Menu time is used so the alert keeps animating on the menu clock rather than game time.
        animationTimer += TimeManager.deltaMenuTime;

        // Fade in over 0.25s, hold full alpha until 1.5s, then fade to zero at 2.25s.
        if (isHidden)
            alpha = 0f;
        else if (animationTimer < 0.25f)
            alpha = animationTimer / 0.25f;
        else
            alpha = Mathf.InverseLerp(lifetime, 1.5f, animationTimer);

        // Animation note: rather than start with a colored flag, start with a white one
        // and lerp towards colored, to avoid obnoxious over lerping.
        if (animationTimer < 0.4f)
            backgroundImage.color = Color.Lerp(Color.white, greyColor, animationTimer / 0.4f);
        else 
            backgroundImage.color = greyColor;

        // Calm floaty lerp
        followOffset = new Vector3(0f, 1f + Mathf.Sin(Mathf.InverseLerp(0f, 1f, animationTimer) * Mathf.PI * .5f) * 1.5f, 0f);
      
        base.UpdateDisplay();

        if (animationTimer >= lifetime)
        {
            // The follow target is cleared before pooling so a reused alert does not track the old
            // object.
            followTransform = null;
            Menu.Instance.temporaryAlertPool.TryReturnToPool(this);
        }
    }

    public void Revert()
    {
        animationTimer = 0f;
        // Visibility is re-read from preferences on reuse so a toggled setting applies to new
        // alerts.
        isHidden = !Preferences.ShouldShowCurrencyGainAlerts;
    }

    public override void UpdateVisibility()
    {
        isHidden = !Preferences.ShouldShowCurrencyGainAlerts;
        UpdateDisplay();
    }
}
