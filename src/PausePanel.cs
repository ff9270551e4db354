/// <summary>
/// Shown while the game is paused; its buttons pause and resume.
/// </summary>
public class PausePanel : MenuPanel
{
    public void OnPausePressed()
    {
        if (!TimeManager.isPaused)
        {
            TimeManager.TogglePause();
        }
    }

    public void OnResumePressed()
    {
        if (TimeManager.isManuallyPaused)
        {
            TimeManager.TogglePause();
        }
        else if (TimeManager.isMenuPaused)
        {
            TimeManager.ResumeFromMenu();
        }
    }
}
