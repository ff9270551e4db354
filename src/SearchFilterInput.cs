/*
 * Wraps a text input used to filter items. Matches tests a piece of text against the current
 * query, and text changes, Return and Escape are reported to onSearchAction as SearchFieldAction
 * values. An empty query or an empty tested text counts as a match, so an idle search hides
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

///
/// Wrapper around a standard search input field used to filter
/// game items in a menu panel.
///
public class SearchFilterInput : MonoBehaviour
{
    public delegate void OnSearchAction(SearchFieldAction action);

    public InputField searchInputField;

    public Image searchButtonImage;

    public Text searchPlaceholderText;

    public OnSearchAction onSearchAction;

    /// <summary>
    /// This is set only while Clear empties the field, so a text-changed callback raised by that
    /// clearing does not report Changed.
    /// </summary>
    private bool isClearing;

    public bool IsSearching()
    {
        return searchInputField.text != null && searchInputField.text.Length > 0;
    }

    public void Clear()
    {
        isClearing = true;
        searchInputField.text = string.Empty;
        isClearing = false;
    }

    public void SetFocus()
    {
        Menu.SetFocusOnInputField(searchInputField);
    }

    public bool Matches(string testedText)
    {
        return Matches(testedText, false);
    }

    public bool Matches(string testedText, bool useFuzzy)
    {
        // Empty input on either side matches. For example, an empty query matches every item, and
        // an item with no text matches any query.
        if (testedText == null || testedText.Length == 0) return true;
        if (searchInputField.text == null || searchInputField.text.Length == 0) return true;

        return LocalizationManager.Contains(testedText, searchInputField.text);
    }

    public void OnSearchConfirmed()
    {
        // The key checks read presses made this frame, so they report only when this call comes in
        // the same frame as the press. Both Submitted and Escaped can fire in a single call.
        if (Input.GetKeyDown(KeyCode.Return) && onSearchAction != null)
        {
            onSearchAction(SearchFieldAction.Submitted);
        }

        if (Input.GetKeyDown(KeyCode.Escape) && onSearchAction != null)
        {
            onSearchAction(SearchFieldAction.Escaped);
        }
    }

    public void OnSearchTextChanged()
    {
        if (onSearchAction != null && !isClearing)
        {
            onSearchAction(SearchFieldAction.Changed);
        }
    }
}
