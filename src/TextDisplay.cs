/*
 * Turns game values such as enums, items, recipes, numbers and preference options into display
 * strings for the interface. Almost every path builds a localization key from a prefix plus an
 * enum name and resolves it through Text, which falls back from the active language to English and
 * then to the hard-coded strings in NonLocalizedText. Formatting helpers such as FormattedString,
 * Percent and CompressedNumber fill localized templates with numbers formatted by the localization
 * manager's culture. Everything is static and keeps no state beyond the debugLocalization flag,
 * which Text checks on every lookup. Some labels also read the live key bindings and build menu
 * through singletons, so those must exist before such labels are requested.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;

public class TextDisplay
{
  /// <summary>
  /// When set, Text marks keys missing from the active language with "*N/A*" and prefixes every
  /// other result with the current language preference, so untranslated or wrongly keyed text
  /// stands out on screen.
  /// </summary>
  public static bool debugLocalization;
  /// <summary>
  /// Read through the CustomCursor singleton on every access, so it always reflects the current
  /// input bindings; CustomCursor.Instance and its userInput must already exist when any label that
  /// uses it is built.
  /// </summary>
  public static GameActionSet actionSet => CustomCursor.Instance.userInput.gameActionSet;

  /// <summary>
  /// Dispatches on the exact runtime type, so only the listed types get their dedicated label
  /// methods. A plain string is treated as a localization key. Any other object uses a key made of
  /// its type name followed by its value, e.g. CursorTool.Move gives "CursorToolMove".
  /// Type.ToString returns the full name, so a type declared inside a namespace would carry that
  /// namespace in the key. Null yields an empty string rather than a key.
  /// </summary>
  public static string GetLabel (object obj)
  {
    if (obj == null) { return string.Empty; }
    Type t = obj.GetType();

    if (t == typeof(StructureType)) { return LabelForStructureType ((StructureType)obj); }
    if (t == typeof(BuildingType)) { return LabelForBuilding ((BuildingType)obj); }
    if (t == typeof(MathOperator)) { return LabelForMathOperator ((MathOperator)obj); }
    if (t == typeof(ItemType)) { return LabelForItem ((ItemType)obj); }
    if (t == typeof(Recipe)) { return LabelForRecipe ((Recipe)obj); }
    if (t == typeof(RecipeType)) { return LabelForRecipeType ((RecipeType)obj); }
    if (t == typeof(FarmingAction)) { return LabelForFarmingAction ((FarmingAction)obj); }
    if (t == typeof(string)) { return Text((string)obj); }

    return Text(t.ToString() + obj.ToString());
  }

  /// <summary>
  /// Uses plain int formatting rather than the localization manager's culture, so no group
  /// separators are added (1234 stays "1234").
  /// </summary>
  public static string LocalizedNumber (int num)
  {
    return num.ToString();
  }

  /// <summary>
  /// The two listed properties reuse the preference labels so the new-game screen and the
  /// preferences screen show identical text; every other property uses "CreateGameProperty" plus
  /// its enum name.
  /// </summary>
  public static string GetLabelForCreateGameProperty (CreateGameProperty createGameProperty)
  {
    switch (createGameProperty) {
      case CreateGameProperty.CreativeMode:
        return LabelForPreferenceKey ("PrefGameplayKeyCreative");
      case CreateGameProperty.InfiniteMarkets:
        return LabelForPreferenceKey ("PrefGameplayKeyInfiniteMarkets");
    }
    return Text ("CreateGameProperty" + createGameProperty);
  }

  /// <summary>
  /// Works like GetLabel but returns an empty string when no description exists instead of showing
  /// a fallback key. For types without a dedicated method the key is the type name, then
  /// "Description", then the value, and it is looked up only if the localization table has it.
  /// </summary>
  public static string GetDescription (object obj)
  {
    if (obj == null) { return string.Empty; }
    Type t = obj.GetType();

    if (t == typeof(StructureType)) { return DescriptionForStructure ((StructureType)obj); }
    if (t == typeof(BuildingType)) { return DescriptionForBuilding ((BuildingType)obj); }
    if (t == typeof(MathOperator)) { return DescriptionForMathOperator((MathOperator)obj); }
    if (t == typeof(ItemType)) { return DescriptionForItem((ItemType)obj); }

    string levelDescriptionKeyNeg = t.ToString() + "Description" + obj.ToString();
    if (LocalizationManager.HasLocalizedValueForKey(levelDescriptionKeyNeg)) {
      return Text(levelDescriptionKeyNeg);
    }

    return string.Empty;
  }

  /// <summary>
  /// Rounds to one decimal before formatting, then prints exactly one decimal with the active
  /// culture, e.g. 2.46 becomes 24.6, rounds to 25, is divided back to 2.5 and prints as "2.5" (or
  /// "2,5" in a comma-decimal culture).
  /// </summary>
  public static string FormatDecimal (float value)
  {
    float displayValue = (Mathf.RoundToInt(value * 10) / 10f);
    return string.Format (LocalizationManager.Instance.cultureInfo, "{0:N1}", displayValue);
  }

  /// <summary>
  /// Concatenates the raw count with the localized seconds abbreviation and no space between them,
  /// e.g. 30 gives "30" followed by the abbreviation.
  /// </summary>
  public static string FormatTimeShort (int count)
  {
    return string.Format ("{0}{1}", count, Text ("TimeSecondsAbbreviation"));
  }

  /// <summary>
  /// Same shape as FormatTimeShort but keeps one decimal via FormatDecimal, so 12.34 seconds shows
  /// as "12.3" plus the abbreviation.
  /// </summary>
  public static string LabelForProductionTime (float time)
  {
    return string.Format ("{0}{1}", FormatDecimal(time), Text ("TimeSecondsAbbreviation"));
  }

  /// <summary>
  /// Shortens large counts into thousands, millions or billions using localized templates. Values
  /// below 1000, including every negative value, are printed in full. The int range tops out near
  /// 2.1 billion, so the billions branch covers the rest.
  /// </summary>
  public static string CompressedNumber (int count)
  {
    if (count < 1000) { return LocalizedNumber (count); }
    if (count < 1000000)
    {
      // True only when count is an exact multiple of 1000: integer division drops the remainder
      // while float division keeps it. For example, 5000 gives 5 on both sides and prints "5" with
      // no decimal, while 1500 gives 1.5 against 1 and falls through to the one-decimal form
      // "1.5".
      if ((count / 1000f) == (count / 1000))
      {
        return FormattedString ("FormattedNumberThousands", (count / 1000).ToString());
      }

      string fittedStringThousands = string.Format (LocalizationManager.Instance.cultureInfo, "{0:N1}", ((float)count / 1000f));
      return FormattedString ("FormattedNumberThousands", fittedStringThousands);
    }

    if (count < 1000000000)
    {
      // Millions always keep one decimal, even for round values, e.g. 2,500,000 gives "2.5" and
      // 3,000,000 gives "3.0" in the millions template.
      string fittedStringMillions = string.Format (LocalizationManager.Instance.cultureInfo, "{0:N1}", ((float)count / 1000000f));
      return FormattedString ("FormattedNumberMillions", fittedStringMillions);
    }

    string fittedStringBillions = string.Format (LocalizationManager.Instance.cultureInfo, "{0:N1}", ((float)count / 1000000000f));
    return FormattedString ("FormattedNumberBillions", fittedStringBillions);
  }

  /// <summary>
  /// Builds the key from the biome generator's display name with all whitespace removed, e.g. a
  /// display name "Snow Hills" gives "BiomeTypeSnowHills". When no translation exists, the
  /// untranslated display name is shown and a warning is logged.
  /// </summary>
  public static string LabelForBiome (Biome biome)
  {
    string s = biome.genFunction.displayName;
    string localizationKey = "BiomeType" + Regex.Replace (s, "\\s+", "");

    if (LocalizationManager.HasLocalizedValueForKey (localizationKey)) {
      return TextDisplay.Text (localizationKey);
    }
    Debug.LogWarning ("No localization value, using display name directly: " + s);

    return s;
  }

  public static string LabelForMapSizeType (MapSizeType t)
  {
    return Text ("MapSizeType" + t.ToString());
  }

  public static string LabelForLoadResult (LoadResult r)
  {
    return Text ("LoadResult" + r.ToString());
  }

  /// <summary>
  /// The six listed tools have compact "_short" variants, e.g. Move uses "CursorToolMove_short".
  /// Any other tool goes through GetLabel, which falls back to "CursorTool" plus the tool name.
  /// </summary>
  public static string ShortLabelForTool (CursorTool tool)
  {
    switch (tool)
    {
      case CursorTool.Move:
      case CursorTool.Set:
      case CursorTool.Box:
      case CursorTool.Line:
      case CursorTool.Remove:
      case CursorTool.Cut:
        return Text ("CursorTool" + tool.ToString() + "_short");
    }

    return GetLabel (tool);
  }

  /// <summary>
  /// Compares the raw int against the HouseRating values. Any rating that matches none of the four
  /// cases, including values above High or below VeryLow, is labelled very high.
  /// </summary>
  public static string LabelForHappinessRating (int rating)
  {
    switch (rating) {
      case (int)HouseRating.VeryLow: return Text ("HappinessVeryLow");
      case (int)HouseRating.Low: return Text ("HappinessLow");
      case (int)HouseRating.Neutral: return Text ("HappinessNeutral");
      case (int)HouseRating.High: return Text ("HappinessHigh");
    }

    return Text ("HappinessVeryHigh");
  }

  public static string SignedInt (int intValue)
  {
    // Only positive values get a plus sign, so 5 gives "+5", -3 keeps its own minus as "-3", and 0
    // stays "0" without a sign.
    return intValue <= 0 ? intValue.ToString() : "+" + intValue;
  }

  public static string FormattedKeyValue (ItemType item, string localizedValue)
  {
    return string.Format ("{0}: {1}", LabelForItem (item), localizedValue);
  }

  public static string FormattedKeyValue (string localizationKey, string localizedValue)
  {
    return string.Format ("{0}: {1}", Text (localizationKey), localizedValue);
  }

  /// <summary>
  /// Looks up the template by key and fills its numbered placeholders with arguments that are
  /// expected to be already localized. If string.Format throws, for instance because the translated
  /// template references more arguments than were passed, a bracketed error marker naming the key
  /// is returned instead of an exception.
  /// </summary>
  public static string FormattedString (string localizationFormatKey, params string[] localizedFormatArguments)
  {
    string output = null;
    try {
      output = string.Format (Text (localizationFormatKey), localizedFormatArguments);
    }
    catch {
      output = "[Format Error:" + localizationFormatKey + "]";
    }
    return output;
  }

  /// <summary>
  /// Water and fertilizer have their own labels. Every other action is mapped to the item it
  /// places, and the plantable filter picks the "plant" template over the "place" template, with
  /// the item's natural-resource label filled in.
  /// </summary>
  public static string LabelForFarmingAction (FarmingAction f)
  {
    if (f == FarmingAction.ApplyWater) { return Text ("FarmingActionApplyWater"); }
    if (f == FarmingAction.ApplyFertilizer) { return Text ("FarmingActionApplyFertilizer"); }

    ItemType plantedItem = Item.PlantedItemFromFarmingAction (f);
    string resourceLabel = LabelForNaturalResource (plantedItem);

    return Item.MatchesFilter (plantedItem, ItemType.FilterPlantable)
                   ? FormattedString ("FormattedFarmingActionPlantItem", resourceLabel)
                   : FormattedString ("FormattedFarmingActionPlaceItem", resourceLabel);
  }

  public static string LabelForInvalidReason (InvalidReason r)
  {
    // None and Ignore produce an empty string so callers can show nothing when there is no reason
    // to report; every other reason uses "InvalidReason" plus its name.
    if (r == InvalidReason.None || r == InvalidReason.Ignore)  { return string.Empty; }
    return Text ("InvalidReason" + r.ToString());
  }

  public static string SellValueText (int value)
  {
    // Uses default formatting with a space after the plus, e.g. 40 gives "+ 40".
    return string.Format ("+ {0}", value);
  }

  public static string LabelForMenuFunction (MenuFunction f)
  {
    return Text ("MenuFunction" + f.ToString());
  }

  public static string LabelforBaseLevel (int level)
  {
    // Builds the text directly in English with no localization lookup.
    return string.Format ("Base Level {0}", level);
  }

  public static string LabelForPreferenceKey (string optionKey)
  {
    return Text (optionKey);
  }

  /// <summary>
  /// Picks how an option value is rendered based on which preference it belongs to. Keys not listed
  /// here treat the option string itself as a localization key.
  /// </summary>
  public static string LabelForPreferenceOption (string key, string optionString)
  {
    if (key == "PrefInterfaceKeyScaling") {
      // The automatic scaling option is a key of its own; any other value is converted to a scale
      // factor and shown as a whole percent.
      return optionString == "PrefInterfaceOptionScalingAuto" ? Text (optionString) : Percent (Preferences.ScalingForVideoOption (optionString));
    }
    if (key == "PrefInterfaceKeyTargeting") {
      // The stored values "primary" and "secondary" are replaced by the names of the currently
      // bound actions, which are then used as localization keys.
      if (optionString == "primary") { return Text (actionSet.PrimaryAction.Name); }
      if (optionString == "secondary") { return Text (actionSet.SecondaryAction.Name); }
      return Text (optionString);
    }
    if (key == "PrefInterfaceKeyAutosave") {
      // Any value other than "Off" is converted to an autosave interval in minutes and shown
      // through the localized minutes template.
      return optionString == "Off" ? Text (optionString) : Minutes (Preferences.IntervalForAutosaveOption (optionString));
    }
    if (key == "PrefInterfaceKeyLanguage") {
      // The language code is resolved to a language value, and GetLabel then picks the key from
      // that value's runtime type.
      return GetLabel (LocalizationManager.LanguageForCode (optionString));
    }
    if (key == "PrefVideoKeyFramerate") {
      // The unlimited option is a key; any other option is turned into a frame rate number and
      // inserted into the localized template.
      return optionString == "PrefVideoOptionFramerateUnlimited"
        ? Text (optionString)
        : string.Format (Text ("FormatStringFramerate"), Preferences.FrameRateFromOption (optionString));
    }

    return Text (optionString);
  }

  public static string LabelForActiveState (bool activeState)
  {
    return activeState ? Text ("On") : Text ("Off");
  }

  public static string Hotkey (string s)
  {
    // Wraps the text in Unity rich-text bold and colour tags so it renders highlighted in UI text
    // that supports rich text.
    return string.Format ("<b><color=#bbffbb>{0}</color></b>", s);
  }

  public static string LabelForStructureType (StructureType t)
  {
    return Text ("Structure" + t.ToString());
  }

  public static string Minutes (int minutes)
  {
    return FormattedString ("FormattedMinutes", LocalizedNumber(minutes));
  }

  public static string Percent (float f)
  {
    // The P0 format multiplies by 100 and shows no decimals in the active culture, e.g. 0.25 gives
    // "25%" or "25 %" depending on the language.
    return string.Format (LocalizationManager.Instance.cultureInfo, "{0:P0}", f);
  }

  public static string SignedPercent (float f)
  {
    // Unlike SignedInt, zero gets a plus here, so 0 gives "+0%". Negative values rely on the minus
    // sign that Percent already produces.
    return f < 0 ? Percent(f) : "+" + Percent(f);
  }

  public static string LabelForGuideCategory (GuideCategory t)
  {
    return Text ("GuideCategory" + t.ToString());
  }

  /// <summary>
  /// Highlights the category's hotkey letter inside its localized label. The uppercased label is
  /// searched for the key's name, so with the hotkey P and a label "Production" the match is at
  /// index 0.
  /// </summary>
  public static string HotkeyFormatted (BuildCategoryType t)
  {
    string unformatted = LabelForBuildCategoryType (t);
    // The hotkey table can be absent before the build menu has set it up; in that case the plain
    // label is returned.
    if (Menu.Instance.buildMenu.buildCategoryHotkeys != null)
    {
      KeyCode hotkey = Menu.Instance.buildMenu.HotkeyForCategory (t);
      if (hotkey != KeyCode.None)
      {
        // Only the first occurrence is used. When the key name does not appear in the label, the
        // plain label is returned.
        int hotkeyIndex = unformatted.ToUpper().IndexOf(hotkey.ToString());
        if (hotkeyIndex >= 0)
        {
          // Inserts the closing tags after the matched character first, so that the later
          // insertion of the opening tags at the lower index does not move the closing position.
          // Exactly one character ends up wrapped.
          return unformatted.Insert(hotkeyIndex + 1, "</color></b>").Insert (hotkeyIndex, "<b><color=#aaeeaa>");
        }
      }
    }

    return unformatted;
  }

  public static string LabelForBuildCategoryType (BuildCategoryType t)
  {
    return Text ("BuildCategoryType" + t.ToString());
  }

  /// <summary>
  /// Returns an empty string when the key is absent, because Text would otherwise show an English
  /// fallback or the raw key.
  /// </summary>
  public static string DescriptionForStructure (StructureType s)
  {
    string structureDescriptionKey = "StructureDescription" + s;
    if (LocalizationManager.HasLocalizedValueForKey(structureDescriptionKey)) {
      return Text(structureDescriptionKey);
    }

    return string.Empty;
  }

  public static string LabelForBuilding (BuildingType b)
  {
    return Text ("BuildingLabel" + b);
  }

  public static string LabelForCraftError (CraftResult result)
  {
    return Text ("CraftResult" + result);
  }

  public static string DescriptionForBuilding (BuildingType b)
  {
    // Same existence check as DescriptionForStructure, so a building without a description shows
    // nothing instead of a key.
    string blueprintDescriptionKey = "BuildingDescription" + b;
    if (LocalizationManager.HasLocalizedValueForKey(blueprintDescriptionKey)) {
      return Text(blueprintDescriptionKey);
    }

    return string.Empty;
  }

  public static string LabelForMathOperator (MathOperator op)
  {
    return Text("MathOperator" + op);
  }

  public static string DescriptionForMathOperator (MathOperator m)
  {
    // Uses the "MathOperatorDesc" prefix. NonLocalizedText has English text for these keys, but
    // that fallback is reached only if the existence check passes first.
    string mathOpDescriptionKey = "MathOperatorDesc" + m;
    if (LocalizationManager.HasLocalizedValueForKey(mathOpDescriptionKey)) {
      return TextDisplay.Text(mathOpDescriptionKey);
    }

    return string.Empty;
  }

  public static string LabelForAccessType (AccessType s)
  {
    return Text("AccessType" + s);
  }

  public static string LabelForSlotType (SlotType s)
  {
    // The dedicated worker-transport slot shares the ordinary worker-transport label.
    if (s == SlotType.WorkerTransportDedicated) { s = SlotType.WorkerTransport; }
    return Text("SlotType" + s);
  }

  /// <summary>
  /// Handles packages first: the unpacked item's label goes into the packed-item template, so a
  /// crate of some item reads as that item wrapped by the template.
  /// </summary>
  public static string LabelForItem (ItemType t)
  {
    if (Item.IsPackage (t)) {
      t = Item.UnpackedItem (t);
      string s = "ItemLabel" + t.ToString();
      return string.Format(Text("FormatStringPackedItem"), Text(s));
    }

    // These knowledge items are named after the building they unlock, so they reuse the building
    // labels instead of having item keys of their own.
    if (t == ItemType.KnowledgeBuildFireTemple) { return LabelForBuilding(BuildingType.FireTemple); }
    if (t == ItemType.KnowledgeBuildWaterTemple) { return LabelForBuilding(BuildingType.WaterTemple); }
    if (t == ItemType.KnowledgeBuildEarthTemple) { return LabelForBuilding(BuildingType.EarthTemple); }
    if (t == ItemType.KnowledgeBuildAirTemple) { return LabelForBuilding(BuildingType.AirTemple); }

    if (t == ItemType.KnowledgeFishery) { return LabelForBuilding(BuildingType.Fishery); }

    return Text("ItemLabel" + t.ToString());
  }
  /// <summary>
  /// Several tips borrow the title of the knowledge item, structure, tool or action they teach.
  /// Action names are used directly as localization keys. Any tip not listed uses "ProTipHeader"
  /// plus its name.
  /// </summary>
  public static string HeaderForProTip (ProTip t)
  {
    switch (t) {
      case ProTip.Welcome: return Text ("WelcomeHeader");
      case ProTip.SteamPower: return GetLabel (ItemType.KnowledgeSteamPower);
      case ProTip.Farming: return GetLabel (ItemType.KnowledgeFarming);
      case ProTip.ManaTransmission: return GetLabel (ItemType.KnowledgeMagicTransmission);
      case ProTip.ManaPower: return GetLabel (ItemType.KnowledgeManaPower);
      case ProTip.Chutes: return GetLabel (StructureType.Chute);
      case ProTip.Logistics: return GetLabel (ItemType.KnowledgeLogicIntermediate);
      case ProTip.Rails: return GetLabel (ItemType.KnowledgeRailway);
      case ProTip.RailStops: return GetLabel (StructureType.RailStop);
      case ProTip.MoveTool: return GetLabel (CursorTool.Move);
      // Reads the singleton path directly rather than going through actionSet, with the same
      // requirement that the cursor and its input be initialised.
      case ProTip.RotateTool: return Text (CustomCursor.Instance.userInput.gameActionSet.ObjectRotate.Name);
      case ProTip.CopyCursor: return Text (CustomCursor.Instance.userInput.gameActionSet.CopyCursorHighlight.Name);
      case ProTip.ItemFilter: return Text ("ItemFilter");
      case ProTip.HouseCapacity: return Text ("PopulationCap");
    }

    return Text ("ProTipHeader" + t.ToString());
  }
  /// <summary>
  /// The key is chosen first: some tips map to tutorial-popup keys and the rest use "ProTip" plus
  /// the tip name. Certain tips then fill that template with the player's current key bindings, so
  /// the text follows any rebinding.
  /// </summary>
  public static string TextForProTip (ProTip t)
  {
    string localizationKey;
    switch (t) {
      case ProTip.Welcome: localizationKey = "WelcomeMessage"; break;
      case ProTip.SteamPower: localizationKey = "TutorialPopupSteamGenerator"; break;
      case ProTip.Farming: localizationKey = "TutorialPopupFarming"; break;
      case ProTip.ManaTransmission: localizationKey = "TutorialPopupManaTransmission"; break;
      case ProTip.ManaPower: localizationKey = "TutorialPopupManaPower"; break;
      case ProTip.Chutes: localizationKey = "TutorialPopupChutes"; break;
      case ProTip.Belts: localizationKey = "TutorialPopupConveyorBelts"; break;
      case ProTip.Logistics: localizationKey = "TutorialPopupLogisticBlocks"; break;
      case ProTip.Rails: localizationKey = "TutorialPopupRails"; break;
      case ProTip.WorkerDrag: localizationKey = "TutorialPopupWorkerDragCommand"; break;
      // RotateTool, ClearChutes, SelectHotbarPresets and CopyCursor have no entry in the switch,
      // so their templates come from this default key.
      default: localizationKey = "ProTip" + t; break;
    }
    if (t == ProTip.RotateTool) {
      return FormattedString (localizationKey, actionSet.LabelForActionBinding (actionSet.ObjectRotate));
    }
    if (t == ProTip.ClearChutes) {
      return FormattedString (localizationKey, actionSet.LabelForActionBinding (actionSet.ToggleMoveCursor));
    }
    if (t == ProTip.SelectHotbarPresets) {
      // This template must provide four placeholders, {0} to {3}, one for each hotbar group
      // binding; if it references more, FormattedString returns its error marker.
      return FormattedString (localizationKey,
                              actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup1),
                              actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup2),
                              actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup3),
                              actionSet.LabelForActionBinding (actionSet.ActivateHotbarGroup4));
    }
    if (t == ProTip.CopyCursor) {
      return FormattedString (localizationKey,
                              actionSet.LabelForActionBinding (actionSet.CopyCursorHighlight));
    }
    return Text (localizationKey);
  }
  /// <summary>
  /// Raw resources in the list use a "ResourceLabel" key instead of their item label; everything
  /// else falls back to LabelForItem.
  /// </summary>
  public static string LabelForNaturalResource (ItemType t)
  {
    switch (t) {
      // these are items that don't get localized categories
      case ItemType.Wood:
      case ItemType.GemRed:
      case ItemType.GemYellow:
      case ItemType.GemAqua:
      case ItemType.GemPurple:
      case ItemType.Apple:
      case ItemType.Pear:
      case ItemType.Coal:
      case ItemType.IronOre:
      case ItemType.Gold:
        return Text ("ResourceLabel" + t);
    }

    return LabelForItem (t);
  }

  /// <summary>
  /// Groups of related items share one description. Bonus-related items fill their template with
  /// the current bonus value from game data so the text matches the actual numbers. Any other item
  /// uses "ItemDescription" plus its name if that key exists, and an empty string otherwise.
  /// </summary>
  public static string DescriptionForItem (ItemType t)
  {
    switch (t) {
      case ItemType.GemRed:
      case ItemType.GemYellow:
      case ItemType.GemAqua:
      case ItemType.GemPurple: return Text("ItemDescriptionElementalOre");

      case ItemType.FireShard:
      case ItemType.WaterShard:
      case ItemType.EarthShard:
      case ItemType.AirShard: return Text("ItemDescriptionShard");

      case ItemType.PurifiedFire:
      case ItemType.PurifiedWater:
      case ItemType.PurifiedEarth:
      case ItemType.PurifiedAir: return Text("ItemDescriptionPurifiedCrystal");

      case ItemType.DepletedFire:
      case ItemType.DepletedWater:
      case ItemType.DepletedEarth:
      case ItemType.DepletedAir: return Text("ItemDescriptionDepletedCrystal");

      case ItemType.UpgradeAddFireBooster:
      case ItemType.UpgradeAddWaterBooster:
      case ItemType.UpgradeAddAirBooster:
      case ItemType.UpgradeAddEarthBooster:
      case ItemType.UtilityElementalFireBoost:
      case ItemType.UtilityElementalWaterBoost:
      case ItemType.UtilityElementalEarthBoost:
      // Booster upgrades and the elemental boost utilities share one template filled with the
      // booster bonus rate as a percent.
      case ItemType.UtilityElementalAirBoost: return FormattedString ("ItemDescriptionElementalBoostUpgrade", Percent(Data.ElementalBoosterBonusRate));

      case ItemType.Gold:
      case ItemType.RedCoin:
      case ItemType.BlueCoin:
      case ItemType.PurpleCoin:
        return Text("ItemDescriptionCurrency");

      case ItemType.PastureUpgrade:
        return FormattedString ("ItemDescriptionPastureUpgrade", Percent (Data.PastureUpgradeBonus));

      case ItemType.HouseUpgrade:
        return FormattedString ("ItemDescriptionHouseUpgrade", Percent (Data.HouseUpgradeBonus));

      case ItemType.UpgradeOmnistoneBonus:
        // Reads the bonus from the GameManager singleton at call time, so GameManager.Instance
        // must exist whenever this description is built.
        return FormattedString ("ItemDescriptionOmnistoneUpgrade", Percent (GameManager.Instance.BonusPerOmnistoneLevel ()));

      // Each speed item keeps its own description key but takes the shared bonus value of its
      // group, e.g. all four element temples show the same temple research bonus.
      case ItemType.KnowledgeGlobalSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.GlobalProductionBonus));
      case ItemType.KnowledgeOmniTempleSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusTemple));
      case ItemType.KnowledgeFireTempleSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusTemple));
      case ItemType.KnowledgeWaterTempleSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusTemple));
      case ItemType.KnowledgeEarthTempleSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusTemple));
      case ItemType.KnowledgeAirTempleSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusTemple));
      case ItemType.KnowledgeFireShrineSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusShrine));
      case ItemType.KnowledgeWaterShrineSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusShrine));
      case ItemType.KnowledgeEarthShrineSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusShrine));
      case ItemType.KnowledgeAirShrineSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusShrine));
      case ItemType.KnowledgeRechargerSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ResearchBonusRecharger));
      case ItemType.KnowledgeManaPipeSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.ManaMoveSpeedBonus));
      case ItemType.KnowledgeOmniPipeSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.OmniPipeMoveSpeedBonus));
      case ItemType.KnowledgeBeltSpeed: return FormattedString ("ItemDescription" + t, Percent (Data.BeltMoveSpeedBonus));
      // This bonus is a count rather than a rate, so it is inserted as a plain number instead of a
      // percent.
      case ItemType.KnowledgeHouseMax: return FormattedString ("ItemDescription" + t, LocalizedNumber(Data.HouseMaxResearchBonus));

      case ItemType.BaseUpgrade: return Text("ItemDescriptionBaseUpgrade");
      case ItemType.BarnUpgrade: return Text("ItemDescriptionBarnUpgrade");
    }
    string itemDescriptionKey = "ItemDescription" + t;
    if (LocalizationManager.HasLocalizedValueForKey(itemDescriptionKey)) {
      return Text(itemDescriptionKey);
    }

    return string.Empty;
  }

  /// <summary>
  /// The view toggles and Move mode take their text from the input system; every other mode uses
  /// "PlayerActionMode" plus its name.
  /// </summary>
  public static string LabelForPlayerActionMode (PlayerActionMode mode)
  {
    switch (mode) {
      case PlayerActionMode.ToggleGridView:
      case PlayerActionMode.ViewSteam:
      case PlayerActionMode.ViewMana:
      case PlayerActionMode.ViewOmni:
      case PlayerActionMode.Move:
        return UserInput.TextForActionMode (mode);
    }

    return Text ("PlayerActionMode" + mode);
  }

  /// <summary>
  /// Puts the level first, e.g. level 3 fills the abbreviation template with "3", then a space,
  /// then the knowledge item's label.
  /// </summary>
  public static string LabelForLeveledKnowledge (ItemType knowledgeType, int level)
  {
    string formattedLevel = FormattedString ("FormattedLevelAbbreviation", level.ToString());
    return string.Format ("{0} {1}", formattedLevel, LabelForItem (knowledgeType));
  }

  /// <summary>
  /// The checks run in a fixed order. A null recipe gives a literal string. An override key wins
  /// over everything else. A research recipe is named after its first cached output item. Generic
  /// categories build their own label, the market recipes share one label, and all others use
  /// "Recipe" plus the type name.
  /// </summary>
  public static string LabelForRecipe (Recipe recipe)
  {
    if (recipe == null) { return "No Recipe"; }

    if (recipe.overrideLocalizationKey != null) {
      return Text ("Recipe" + recipe.overrideLocalizationKey);
    }

    if (recipe.category == RecipeCategory.Research) {
      // A research recipe with an empty output list gets an untranslated literal instead of an
      // item label.
      if (recipe.cachedOutput.Count > 0) {
        return LabelForItem (recipe.cachedOutput[0].itemType);
      }
      else {
        return "No Research Output";
      }
    }

    if (recipe.category == RecipeCategory.DefaultItem || recipe.category == RecipeCategory.Upgrade || recipe.category == RecipeCategory.Trigger || recipe.category == RecipeCategory.Agent || recipe.category == RecipeCategory.Utility) {
      return recipe.GenericLabel ();
    }

    // All buying and selling recipe types collapse to the same label.
    if (recipe.type == RecipeType.BuyGoods ||
        recipe.type == RecipeType.SellFoodMarketGoods ||
        recipe.type == RecipeType.SellGeneralStoreGoods ||
        recipe.type == RecipeType.SellMedicinalGoods ||
        recipe.type == RecipeType.SellSpecialtyGoods ||
        recipe.type == RecipeType.SellOmniTempleSpareItems) {
      return Text ("RecipeSellGoods");
    }

    return Text ("Recipe" + recipe.type);
  }

  /// <summary>
  /// A missing recipe is logged as an error but still passed on, so the caller receives the "No
  /// Recipe" text rather than an exception.
  /// </summary>
  public static string LabelForRecipeType (RecipeType r)
  {
    Recipe recipe = Crafting.GetRecipe (r);
    if (recipe == null) {
      Debug.LogError ("Could not find recipe for " + r);
    }
    return LabelForRecipe (recipe);
  }

  public static string ResearchCompletionMessage (RecipeType researchRecipe)
  {
    // Produces "label: value", with the completion heading as the label and the research recipe's
    // name as the value.
    return FormattedKeyValue ("MenuCompletedResearch", LabelForRecipeType (researchRecipe));
  }

  /// <summary>
  /// Central lookup used by nearly every method here. The order is: active language, then English
  /// wrapped in asterisks so untranslated text is visible, then hard-coded English, and finally the
  /// key itself. A null key yields an empty string.
  /// </summary>
  public static string Text (string key)
  {
    if (key == null) { return string.Empty; }

    string s = LocalizationManager.LocalizedValueForKey (key);
    if (s == null) {
      // In debug mode a key missing from the active language is reported at once, before the
      // English fallback is tried.
      if (debugLocalization) { return ("*N/A*" + key); }
      s = LocalizationManager.EnglishValueForKey (key);
      if (s == null) {
        // Reached when neither table has the key; NonLocalizedText returns its own English text or
        // the key unchanged, so a non-null string is always returned.
        return NonLocalizedText (key);
      }
      s = "*" + s + "*";
    }

    // Only strings longer than 20 characters have the literal backslash-n sequence turned into a
    // real line break, so shorter strings are left exactly as stored.
    if (s.Length > 20) {
      s = s.Replace("\\n", "\n");
    }

    if (debugLocalization) {
      return ("[" + Preferences.ValueForKey ("PrefInterfaceKeyLanguage") + "]" + s);
    }
    return s;
  }

  /// <summary>
  /// Last-resort English text for keys that neither localization table contains. An unknown key is
  /// returned as-is, so the raw key appears on screen instead of an empty string.
  /// </summary>
  public static string NonLocalizedText (string s)
  {
    switch (s)
    {
      case "ItemDescriptionFilterAnything": return "Any item can be used for this ingredient";
      case "ItemDescriptionFilterCrushable": return "Mana Stones that contain various Elemental shards";
      case "ItemDescriptionFilterCrushResult": return "Extracts mana shards from ore";
      case "ItemDescriptionFilterChargedElement": return "A purified mana crystal containing all of its charge";
      case "ItemDescriptionFilterDepletedElement": return "A purified mana crystal that has been depleted of its charge";
      case "ItemDescriptionFilterFuel": return "Any burnable item (wood, coal)";
      case "ItemDescriptionFilterPackable": return "4 of the same item";
      case "ItemDescriptionFilterPackage": return "A crate containing 4 of the same items, can be Unpacked into component items";
      case "ItemDescriptionFilterPurifiedElement": return "Any item in purified elemental form";
      case "ItemDescriptionFilterRollable": return "Can be deposited into a Chute";
      case "ItemDescriptionFilterSellable": return "Can be sold at Market";
      case "ItemDescriptionFilterFarmOutput": return "Randomly harvests agricultural products from surrounding resources";
      case "ItemDescriptionFilterForesterOutput": return "Randomly harvests Wood from surrounding trees";
      case "ItemDescriptionFilterMineOutput": return "Randomly harvests Stone and Ore from surrounding tiles";
      case "ItemDescriptionUtilityPopulationSize": return "Population Capacity provided by Houses";
      case "ItemDescriptionUtilityHappiness": return "Minimum Happiness required to activate";
      case "ItemDescriptionUtilitySellToHouses": return "Sells any goods item to nearby house with highest demand.";
      case "ItemDescriptionUtilityHouseGoods": return "Goods that can be sold to houses";
      case "ItemDescriptionUtilityProductionTime": return "The base production time (in seconds) that a recipe will take to complete. The actual time can be modified by upgrades, happiness, number of workers, and various other conditions.";
      case "ItemDescriptionUtilityApplyWater": return "Adds Water to nearby Farm Tiles, which speeds regrowth of crops";
      case "ItemDescriptionUtilityApplyFertilizer": return "Adds Fertilizer to nearby Farm Tiles, which speeds regrowth of crops";
      case "ItemDescriptionUtilityManaPower": return "Power provided from Mana Crystals transmitted through Mana Pipes";
      case "ItemDescriptionUtilityElementalFirePower": return "Power provided from Fire Crystals transmitted through Mana Pipes";
      case "ItemDescriptionUtilityElementalWaterPower": return "Power provided from Water Crystals transmitted through Mana Pipes";
      case "ItemDescriptionUtilityElementalEarthPower": return "Power provided from Earth Crystals transmitted through Mana Pipes";
      case "ItemDescriptionUtilityElementalAirPower": return "Power provided from Air Crystals transmitted through Mana Pipes";
      case "ItemDescriptionUtilityElementalFireBoost": return "Grants additional production boost when charged with transmitted Fire crystals";
      case "ItemDescriptionUtilityElementalWaterBoost": return "Grants additional production boost when charged with transmitted Water crystals";
      case "ItemDescriptionUtilityElementalEarthBoost": return "Grants additional production boost when charged with transmitted Earth crystals";
      case "ItemDescriptionUtilityElementalAirBoost": return "Grants additional production boost when charged with transmitted Air crystals";
      case "ItemDescriptionUtilityRegenerateResources": return "Regenerates the supply of a nearby natural resource like minerals or ores";
      case "ItemDescriptionUtilityManaPipeItem": return "A Purified mana crystal is sent into Mana Pipes where it can be used for Mana Power, then returned via Mana Receivers";
      case "ItemDescriptionUpgradeAddFireBooster": return "Allows you to boost production speed using transmitted Fire Crystals";
      case "ItemDescriptionUpgradeAddWaterBooster": return "Allows you to boost production speed using transmitted Water Crystals";
      case "ItemDescriptionUpgradeAddEarthBooster": return "Allows you to boost production speed using transmitted Earth Crystals";
      case "ItemDescriptionUpgradeAddAirBooster": return "Allows you to boost production speed using transmitted Air Crystals";
      case "ItemDescriptionFilterSchoolKnowledge": return "Items that can preserve learned knowledge, a critical ingredient in all research recipes.";
      case "ItemDescriptionFilterHouseFood": return "Category of consumer goods that can be eaten, a basic requirement for all houses.";
      case "ItemDescriptionFilterHouseShelter": return "Category of consumer goods that provide structural support & repair.";
      case "ItemDescriptionFilterHouseClothing": return "Category of consumer goods that can be worn for warmth or protection.";
      case "ItemDescriptionFilterHouseMedicine": return "Category of consumer goods that have a restorative benefit.";
      case "ItemDescriptionFilterHouseLuxury": return "Category of consumer goods that have magical properties. Only required by advanced houses.";
      case "ItemDescriptionFilterMarketFood": return "Items that can be eaten for nutrition";
      case "ItemDescriptionFilterMarketGeneralGoods": return "General household supplies";
      case "ItemDescriptionFilterMarketHospital": return "Healing items";
      case "ItemDescriptionFilterMarketSpecialtyGoods": return "Items for luxury or entertainment";
      case "ItemDescriptionFilterCategoryFoodGrain": return "Food produced from wheat";
      case "ItemDescriptionFilterCategoryFoodMeat": return "Animal products";
      case "ItemDescriptionFilterCategoryFoodVeggies": return "An assortment of fruit and vegetables";
      case "ItemDescriptionFilterCategoryFoodDelicacies": return "Dairy & Delicacies";
      case "ItemDescriptionFilterCategoryGeneralHardware": return "Materials";
      case "ItemDescriptionFilterCategoryGeneralClothing": return "Clothing";
      case "ItemDescriptionFilterCategoryGeneralTools": return "Items that assist in various worker tasks";
      case "ItemDescriptionFilterCategoryGeneralGadgets": return "Items that help automate the transport of goods";
      case "ItemDescriptionFilterCategoryMedicineWearable": return "Items that can be worn to aid healing";
      case "ItemDescriptionFilterCategoryMedicineConsumable": return "Medicine that can be eaten or drank";
      case "ItemDescriptionFilterCategoryMedicineSalve": return "Medicine that can be applied to the skin";
      case "ItemDescriptionFilterCategoryMedicineMagic": return "Items to maintain good luck";
      case "ItemDescriptionFilterCategorySpecialtyGadgets": return "Gadgets";
      case "ItemDescriptionFilterCategorySpecialtyMagic": return "Magic";
      case "ItemDescriptionFilterCategorySpecialtyJewelry": return "Jewelry";
      case "ItemDescriptionKnowledgeFirePurification": return "Unlocks powerful magical technology and valuable items that use Purified Fire Crystals";
      case "ItemDescriptionKnowledgeWaterPurification": return "Unlocks powerful magical technology and valuable items that use Purified Water Crystals";
      case "ItemDescriptionKnowledgeEarthPurification": return "Unlocks powerful magical technology and valuable items that use Purified Earth Crystals";
      case "ItemDescriptionKnowledgeAirPurification": return "Unlocks powerful magical technology and valuable items that use Purified Air Crystals";
      case "ItemDescriptionKnowledgeElementalismAdvanced": return "Unlocks a Mana Reactor to combine purified Elemental crystals into powerful Omnistones";
      case "ItemDescriptionKnowledgeBakery": return "Unlocks Bakery for prodicing more valuable goods for sale";
      case "ItemDescriptionKnowledgeBoatbuilding": return "Unlocks fishing boats that can travel on water surfaces and harvest lots of Fish";
      case "ItemDescriptionKnowledgeFarming": return "Unlocks Farm to automatically produce grain";
      case "ItemDescriptionKnowledgeForestry": return "Unlocks Forester to automatically produce Wood";
      case "ItemDescriptionKnowledgeStone": return "Unlocks Mason to produce Stone Bricks";
      case "ItemDescriptionKnowledgeMetalwork": return "Unlocks Forge to process Iron Ore into more useful materials";
      case "ItemDescriptionKnowledgeRailway": return "Unlocks railways and minecart production for high-capacity transport";
      case "ItemDescriptionKnowledgeWood": return "Unlocks Workshop and Garage for high-capacity wagons.";
      case "ItemDescriptionKnowledgeMining": return "Allows the player to construct Mines that automatically produce a varity of stones and ores";
      case "ItemDescriptionKnowledgeMarket": return "Unlocks Market for selling products for Gold";
      case "ItemDescriptionKnowledgePasture": return "Unlocks Pasture for producing animal products and fertilizer";
      case "ItemDescriptionKnowledgeWaterPower": return "Unlocks water wheels and drive shafts to speed production";
      case "ItemDescriptionKnowledgeMana": return "Unlocks Logic research and Mana Forge";
      case "ItemDescriptionKnowledgeMedicine": return "Unlocks the ability to farm Herbs and produce valuable Medicinal recipes";
      case "ItemDescriptionKnowledgeSteamPower": return "Unlocks Steam engines and pipes to speed production and transport";
      case "ItemDescriptionKnowledgeSpellDestroy": return "Destroys tree, rock, or other natural resource block";
      case "ItemDescriptionKnowledgeSpellGrowTree": return "Creates a new tree at specified location";
      case "ItemDescriptionKnowledgeMagicPower": return "Unlocks magic power and mana pipes to speed production";
      case "ItemDescriptionKnowledgeMagicTransmission": return "Allows you to send Purified Mana through overhead pipes to enhance buildings and enchant valuable items";
      case "ItemDescriptionKnowledgeMachinery": return "Unlocks machine shop for conveyor belts and auto-harvesters";
      case "ItemDescriptionKnowledgeElementalism": return "Unlocks crusher to extract Mana Ores from elemental stones";
      case "ItemDescriptionKnowledgeLogicBasic": return "Unlocks one-way blocks and conveyor belts";
      case "ItemDescriptionKnowledgeLogicIntermediate": return "Unlocks blocks that can shift and sort items on belts and chutes";
      case "ItemDescriptionKnowledgeLogic": return "Unlocks sensors to automatically control gates and switches";
      case "ItemDescriptionKnowledgeGrainProcessing": return "Unlocks Grain Mill for producing Flour, and Farming research to create Grain";
      case "ItemDescriptionKnowledgeWoodwork": return "Unlocks Workshop for producing Wagons that can carry multiple items";
      case "ItemDescriptionKnowledgeStonework": return "Unlocks Stone Mason for producing Roads and supplying Houses";
      case "ItemDescriptionUtilityDisappearedItem": return "The item will disappear from the game.";
      case "MathOperatorDescAdd": return "Adds input and set value together";
      case "MathOperatorDescSubtract": return "Subtracts set value from input value";
      case "MathOperatorDescMultiply": return "Multiplies input and set value together";
      case "MathOperatorDescDivide": return "Divides input value by set value";
      case "MathOperatorDescEquals": return "Outputs true/false based on input value matching set value";
      case "MathOperatorDescNotEquals": return "Outputs true/false based on whether input value is different than set value";
      case "MathOperatorDescGreaterThan": return "Outputs true/false based on input value being greater than the set value";
      case "MathOperatorDescGreaterEqualThan": return "Outputs true/false based on input value being greater than or equal to the set value";
      case "MathOperatorDescLesserThan": return "Outputs true/false based on input value being less than the set value";
      case "MathOperatorDescLesserEqualThan": return "Outputs true/false based on input value being less than or equal to the set value";
      case "MathOperatorDescModulo": return "Returns the remainder of input value divided by set value";
    }
    return s;
  }
}
