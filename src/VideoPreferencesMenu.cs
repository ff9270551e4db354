/*
 * Shows a two-level preferences list: one category item per preference key of the chosen function
 * with its current value, and selecting a category lists that key's options. Picking an option
 * saves it through Preferences and refreshes every displayed value. ShowFunction rebuilds the
 * categories only when the function changes or isStale is set. Otherwise it does what Hide does,
 * clearing the option list and resetting the category items and values. currentCategory holds the
 * open key, so reselecting it does nothing and a chosen option is saved under it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VideoPreferencesMenu : MenuCategoryListPanel {
    public MenuFunction displayedFunction;
    /// <summary>
    /// Key whose options are listed; null when no category is open.
    /// </summary>
    private string currentCategory;
    public Text headerLabel;
    /// <summary>
    /// Forces the next ShowFunction to rebuild the categories even for the same function;
    /// ShowFunction clears it.
    /// </summary>
    public bool isStale = false;

    public void ShowFunction(MenuFunction function) {
        if (function != displayedFunction || isStale) {
            currentCategory = null;
            displayedFunction = function;
            headerLabel.text = TextDisplay.LabelForMenuFunction(function);
            ClearCategoryItems();
            LoadCategories();
        } else {
            currentCategory = null;
            ClearListItems();
            ResetCategoryItems();
            ResetCategoryValues();
        }
        isStale = false;
        Show();
    }

     
     public override void Hide() {
         currentCategory = null;
         ClearListItems();
         ResetCategoryItems();
         ResetCategoryValues();
         base.Hide();
     }
      
     
    /// <summary>
    /// Functions other than Video, Interface and Gameplay get no categories.
    /// </summary>
    private void LoadCategories() {
        // create the list of video categories
        if (displayedFunction == MenuFunction.Video) {
            foreach (string key in Preferences.VideoPreferenceKeys()) {
                // GetCategoryItem must hand back a PreferenceCategoryItem or this cast throws.
                PreferenceCategoryItem item = (PreferenceCategoryItem)GetCategoryItem();
                item.preferenceKey = key;
                item.loadedObject = key;
                item.buttonText.text = TextDisplay.LabelForPreferenceKey(key);
            }
        } else if (displayedFunction == MenuFunction.Interface) {
            foreach (string key in Preferences.InterfacePreferenceKeys()) {
                PreferenceCategoryItem item = (PreferenceCategoryItem)GetCategoryItem();
                item.preferenceKey = key;
                item.loadedObject = key;
                item.buttonText.text = TextDisplay.LabelForPreferenceKey(key);
            }
        } else if (displayedFunction == MenuFunction.Gameplay) {
            foreach (string key in Preferences.GameplayPreferenceKeys()) {
                PreferenceCategoryItem item = (PreferenceCategoryItem)GetCategoryItem();
                item.preferenceKey = key;
                item.loadedObject = key;
                item.buttonText.text = TextDisplay.LabelForPreferenceKey(key);
            }
        }
        // Value labels are filled after all items exist.
        ResetCategoryValues();
    }

    private void ResetCategoryValues() {
        // fill in the current setting for each preference
        foreach (PreferenceCategoryItem item in categoryItems) {
            var key = item.preferenceKey;
            string preferenceValueLabel = Preferences.ValueForKey(key);
            string value = TextDisplay.LabelForPreferenceOption(key, preferenceValueLabel);
            // The language label is cut before its first '(', together with the character before
            // it. Example: "Name (Native)" has '(' at 5 and becomes "Name". With '(' missing or
            // first, the full label stays.
            if (key == "PrefInterfaceKeyLanguage") {
                int i = value.IndexOf("(");
                if (i > 0) {
                    item.preferenceValueLabel.text = value.Substring(0, i-1);
                } else {
                    item.preferenceValueLabel.text = value;
                }
            } else {
                item.preferenceValueLabel.text = value;

            }
            
        }
    }

    public override void OnSelectedCategory(ListButton selectedItem) {
        PreferenceCategoryItem selectedCategory = (PreferenceCategoryItem)selectedItem;

        // Reselecting the open category returns before the base handler runs.
        if (selectedCategory.preferenceKey == currentCategory)
            return;

        base.OnSelectedCategory(selectedItem);
        ClearListItems();
        currentCategory = selectedCategory.preferenceKey;
        LoadOptionsForPreference(selectedCategory.preferenceKey);
    }

    private void LoadOptionsForPreference(string key) {
        foreach (string value in Preferences.PreferenceOptionsForKey(key)) {
            ListButton item = GetListItem();
            item.buttonText.text = TextDisplay.LabelForPreferenceOption(key, value);
            item.loadedObject = value;
        }
    }

    public override void OnSelectedItem(ListButton selectedItem) {
        base.OnSelectedItem(selectedItem);
        // save the new selection on the current key
        Preferences.SetValueForKey(currentCategory, (string)selectedItem.loadedObject);
        ResetCategoryValues();
    }

    public void OnBackButtonPressed() {
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
    }

    /*
	 * Input
	 */

    public override MenuClassification IsModal () {
        // Exclusive but dismissable, unlike a permanent modal.
        return MenuClassification.ModalExclusiveDismissable;
    }
}
