using UnityEngine;

/// <summary>
/// One tutorial step: its state, title and instructions.
/// </summary>
public class TutorialItem
{
    public TutorialState state; // The State we want to transition to
    public string title; // Title of the Tutorial
    public string instructions; // Specific instructions telling the player what to do
}
