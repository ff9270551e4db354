/*
 * ShowMessage fills the text, builds one list button per ButtonFunction and shows the panel; a
 * button's selection comes back through OnSelectedButton, which reads the function off the button
 * and acts on it. As ModalExclusiveDismissable the panel takes part in Menu's modal stack.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with a row of buttons; each button closes the panel and runs its function.
/// </summary>
public class ModalMessagePanel : MenuPanel
{
    public Text messageText;
    public LayoutGroup buttonGrid;
    public GameObject listButtonPrefab;

    public void ShowMessage(string message, params ButtonFunction[] functions)
    {
        Debug.Log("Message: " + message);
        messageText.text = message;
        Menu.ClearGrid(buttonGrid);
        // With no functions given, one OK button is made whose linked function is None and which
        // has no delegate, so pressing it only hides the panel.
        if (null == functions || functions.Length == 0)
        {
            functions = new ButtonFunction[] { new ButtonFunction(TextDisplay.Text("OK"), MenuFunction.None) };
        }
        foreach (ButtonFunction f in functions)
        {
            GameObject go = Instantiate(listButtonPrefab, buttonGrid.transform);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            ListButton button = go.GetComponent<ListButton>();
            // The function rides on the button as loadedObject so OnSelectedButton can cast it
            // back without a separate lookup.
            button.loadedObject = f;
            button.buttonText.text = f.label;
            button.onSelectedDelegate += OnSelectedButton;
        }
        Show();
    }

    public void ShowOKMessage(string message, MenuFunction nextFunction)
    {
        ShowMessage(message, new ButtonFunction(TextDisplay.Text("OK"), nextFunction));
    }

    void OnSelectedButton(InteractiveMenuElement element)
    {
        ButtonFunction f = (ButtonFunction)((ListButton)element).loadedObject;
        // Hiding comes before running the function, so a delegate or linked menu that shows this
        // panel again with a new message is not hidden straight after.
        Hide();
        if (null != f.onSelectedDelegate)
        {
            f.onSelectedDelegate(element);
        }
        else if (f.linkedFunction != MenuFunction.None)
        {
            Menu.Instance.basicMenu.ShowMenu(f.linkedFunction);
        }
    }

    /// <summary>
    /// Presses the first button, the OK of ShowOKMessage.
    /// </summary>
    public void OnOKPressed()
    {
        // Children without a ListButton are skipped; if the grid holds no button at all, the panel
        // simply hides.
        foreach (Transform child in buttonGrid.transform)
        {
            ListButton button = child.GetComponent<ListButton>();
            if (null != button)
            {
                OnSelectedButton(button);
                return;
            }
        }
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
