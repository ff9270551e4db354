/*
 * One list row that a Load method turns into a single kind of editor: a text field, a float slider
 * with a typed field, a toggle, an option picker button, or a button that opens or adds a terrain
 * function. Each Load method shows only the controls it needs and stores a callback in
 * actionDelegate or onSelectedObjectDelegate. Slider, toggle, submit, button and picker events
 * send the new value back through those callbacks and then ask GameManager to rebuild the terrain.
 * isLoading is raised while the code itself sets control values, so the change handlers return
 * early and do not echo the value back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TerrainGenUIParameter : ListItem {

	public Slider slider;
	/// <summary>
	/// The slider uses whole numbers only, so the real value is scaled: slider value = real value ×
	/// sliderDivisor, and the real value is read back as slider value ÷ sliderDivisor.
	/// </summary>
	float sliderDivisor;
	public Button button;
	public Text functionButtonText;
	public InputField inputField;
	public Toggle toggle;
	public string stringProperty;

	public ActionDelegate actionDelegate;
	public TerrainGenFunction genFunction;
	public OnSelectedObject onSelectedObjectDelegate;

	public OnAddNewFunction onAddNewFunctionDelegate;
	public delegate TerrainGenFunction OnAddNewFunction(TerrainFunctionType functionType);

	public delegate void OnSelectedObject(object selectedObject);

	/// <summary>
	/// True from LoadFunction, so a newly created function is opened; false from LoadButton, so the
	/// menu is only refreshed.
	/// </summary>
	public bool isCreatingNewRootFunction;
	bool isLoading;

	/// <summary>
	/// When this is non-null, OnButtonPressed opens a picker over these values instead of the
	/// function-type picker.
	/// </summary>
	public List<object> propertyItemOptions;

	/// <summary>
	/// Stores the text in stringProperty; OnInputSubmit uses a non-null stringProperty to treat
	/// this row as a text field rather than a number field.
	/// </summary>
	public void LoadString(string localizationKey, string stringProperty, System.Action<string> setOutput) {
		buttonText.text = TextDisplay.Text(localizationKey);
		this.stringProperty = stringProperty;
		button.gameObject.SetActive(false);
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);
		inputField.text = stringProperty;
		inputField.GetComponent<RectTransform>().sizeDelta = new Vector2(170, 26);
		inputField.textComponent.alignment = TextAnchor.MiddleCenter;
		actionDelegate = new ActionDelegateResponder<string>(setOutput);
	}

	public void OnInputSelected() {

	}

	public void LoadButton(OnAddNewFunction addNewFunctionDelegate) {
		buttonText.text = TextDisplay.Text("AddNewFunction");
		button.gameObject.SetActive(true);
		functionButtonText.text = TextDisplay.Text("Add");
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);
		inputField.gameObject.SetActive(false);
		onAddNewFunctionDelegate = addNewFunctionDelegate;
		isCreatingNewRootFunction = false;
	}

	public void LoadFloat(string localizationKey, float floatProperty, float sliderMin, float sliderMax, System.Action<float> onChanged) {
		
		isLoading = true;
		buttonText.text = TextDisplay.Text(localizationKey);

		button.gameObject.SetActive(false);
		slider.gameObject.SetActive(true);
		toggle.gameObject.SetActive(false);

		inputField.text = floatProperty.ToString();

		// Divisor 100 gives 0.01 steps, and 2 gives 0.5 steps. The test compares absolute bounds,
		// so the range 0..1 gives |1 − 0| = 1 and uses 100. The range -10..50 gives 40 and uses 2.
		// The range -50..50 gives 0 and also uses 100, so its slider runs from -5000 to 5000.
		if (Mathf.Abs(Mathf.Abs(sliderMax) - Mathf.Abs(sliderMin)) <= 2) {
			sliderDivisor = 100f;
		}
		else {
			sliderDivisor = 2f;
		}

		slider.wholeNumbers = true;
		slider.maxValue = sliderMax * sliderDivisor;
		slider.minValue = sliderMin * sliderDivisor;
		// The value is set while isLoading is true, so OnSliderChanged does not call back or
		// rebuild during loading.
		slider.value = floatProperty * sliderDivisor;

		isLoading = false;
		actionDelegate = new ActionDelegateResponder<float>(onChanged);
	}

	public void LoadBool(string labelText, ref bool v) {

		
		
	}

	public void LoadBool(string localizationKey, bool boolProperty, System.Action<bool> setOutput) {

		isLoading = true;
		buttonText.text = TextDisplay.Text(localizationKey);
		actionDelegate = new ActionDelegateResponder<bool>(setOutput);

		button.gameObject.SetActive(false);
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(true);
		inputField.gameObject.SetActive(false);

		toggle.isOn = boolProperty;

		isLoading = false;
	}

	public void LoadEnumeration<T>(string localizationKey, T objProperty, System.Action<T> setOutput) {

		buttonText.text = TextDisplay.Text(localizationKey);
		button.gameObject.SetActive(true);
		functionButtonText.text = TextDisplay.GetLabel(objProperty);
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);
		inputField.gameObject.SetActive(false);

		propertyItemOptions = new List<object>();
		// Enum.GetValues throws if T is not an enum type. Every value of the enum becomes a
		// choice.
		foreach(T result in System.Enum.GetValues(typeof(T))) {
			propertyItemOptions.Add(result);
		}

		actionDelegate = new ActionDelegateResponder<T>(setOutput);
	}

	public void LoadPropertyItem<T>(string labelText, PropertyItem<T> propertyItem) {

		buttonText.text = labelText;
		button.gameObject.SetActive(true);
		functionButtonText.text = TextDisplay.GetLabel(propertyItem.value);
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);
		inputField.gameObject.SetActive(false);

		propertyItemOptions = new List<object>();
		foreach(T result in System.Enum.GetValues(typeof(T))) {
			propertyItemOptions.Add(result);
		}

		// Choices made in the picker are written back through the property item itself, not
		// through actionDelegate.
		onSelectedObjectDelegate = new OnSelectedObject(propertyItem.SetFromObject);
	}

	public void OnSelectedPropertyOption(object obj) {
		if (actionDelegate != null) {
			// Both callbacks can be set at once, and each gets the chosen object before the button
			// label is updated.
			actionDelegate.Execute(obj);
		}
		if (onSelectedObjectDelegate != null) {
			onSelectedObjectDelegate(obj);
		}
		functionButtonText.text = TextDisplay.GetLabel(obj);
		GameManager.Instance.RebuildTerrain();
	}

	public void LoadFunction(string localizationKey, TerrainGenFunction function, OnAddNewFunction addNewFunctionDelegate) {

		genFunction = function;
		buttonText.text = TextDisplay.Text(localizationKey);
		button.gameObject.SetActive(true);
		slider.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);
		inputField.gameObject.SetActive(false);

		if (function == null) {
			functionButtonText.text = string.Format("[{0}]", TextDisplay.Text("Empty"));
		}
		else {
			functionButtonText.text = function.displayName;
		}

		onAddNewFunctionDelegate = addNewFunctionDelegate;
		isCreatingNewRootFunction = true;
	}

	public void OnButtonPressed() {

		// Precedence: a loaded function opens its menu first, then an option list opens the
		// picker, and otherwise the user chooses the type of a new function.
		if (genFunction != null) {
			Menu.Instance.terrainGenMenu.PushToFunction(genFunction);
			return;
		}

		if (propertyItemOptions != null) {
			Menu.Instance.itemPickerPanel.ShowList(propertyItemOptions, OnSelectedPropertyOption);
			return;
		}

		List<object> possibleMenus = new List<object>();
		possibleMenus.Add(TerrainFunctionType.Stack);
		possibleMenus.Add(TerrainFunctionType.Noise);
		possibleMenus.Add(TerrainFunctionType.Comparator);

		Menu.Instance.itemPickerPanel.ShowList(possibleMenus, OnChoseNewFunction);
	}

	public void OnChoseNewFunction(object obj) {
		// The cast works because the picker opened in OnButtonPressed lists only
		// TerrainFunctionType values.
		TerrainFunctionType functionType = (TerrainFunctionType)obj;
		if (onAddNewFunctionDelegate != null) {
			TerrainGenFunction function = onAddNewFunctionDelegate(functionType);
			if (isCreatingNewRootFunction) {
				Menu.Instance.terrainGenMenu.PushToFunction(function);
			}
			else {
				Menu.Instance.terrainGenMenu.Refresh();
			}
			GameManager.Instance.RebuildTerrain();
		}
	}

	public void OnInputSubmit() {
		Debug.Log("On input submit: " + inputField.text);
		Menu.IsInTextInputField = false;

		if (stringProperty != null) {
			if (actionDelegate != null) {
				actionDelegate.Execute(inputField.text);
			}
		}
		else {

			// The typed number goes through the slider, so it is rounded to the slider step and
			// clamped to the slider range before being reported. For example, with divisor 2,
			// typing 3.3 gives 6.6, which rounds to 7 and is reported as 3.5.
			float nextValue = GameUtility.ParsedFloat(inputField.text);
			// isLoading keeps OnSliderChanged from also calling back and rebuilding for this same
			// change.
			isLoading = true;
			slider.value = nextValue * sliderDivisor;
			isLoading = false;
			if (actionDelegate != null) {
				actionDelegate.Execute(slider.value / sliderDivisor);
			}
			GameManager.Instance.RebuildTerrain();
		}

		if (null != Menu.Instance.terrainGenMenu.selectedCategoryButton) {
			Menu.Instance.terrainGenMenu.selectedCategoryButton.ReloadDisplay();
		}
	}

	public void OnToggleChanged() {
		// Skips changes made by LoadBool while it sets toggle.isOn.
		if (isLoading) {
			return;
		}
		if (actionDelegate != null) {
			actionDelegate.Execute(toggle.isOn);
		}
		GameManager.Instance.RebuildTerrain();
	}

	public void OnSliderChanged() {

		if (isLoading) {
			return;
		}

		float nextValue = slider.value / sliderDivisor;
		if (actionDelegate != null) {
			actionDelegate.Execute(nextValue);
		}
		// Keeps the typed field in step with the slider, showing the divided value.
		inputField.text = nextValue.ToString();
		GameManager.Instance.RebuildTerrain();
	}
}
