/*
 * Defines the string keys and option values for game settings, reads them from Unity PlayerPrefs
 * with per-key defaults, and pushes them into the engine and game managers. ValueForKey returns a
 * stored value or DefaultForKey's fallback; SetValueForKey stores a value and then calls
 * ApplyValueForKey, which sets static fields, QualitySettings, screen and UI state. ApplyAll runs
 * the same apply path for the video and interface keys and the audio volumes at startup. It holds
 * IsRunningInitialSetup true throughout, so the resolution and window branches wait and the screen
 * is set once at the end. The creative and infinite-markets keys live on GameManager rather than
 * in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Preferences
{
	public const string LastSavedGame = "LastSavedGame";

	/// <summary>
	/// Read by ApplyAll as a float and compared with 0.086 to pick a targeting value for installs
	/// that have no stored targeting key.
	/// </summary>
	public const string LastLaunchedVersion = "LastLaunchedVersion";

	public const string PrefMiscFileSortMethod = "FileSortMethod";

	public const string HasShownWelcomeMessage = "HasShownWelcomeMessage";

	public const string LastProTipIndex = "LastProTipIndex";

	/// <summary>
	/// Video setting keys, stored as strings in PlayerPrefs. The same texts appear as literal case
	/// labels and comparisons in the switches below, so changing a constant's text also means
	/// changing those literals.
	/// </summary>
	public const string PrefVideoKeyFramerate = "PrefVideoKeyFramerate";

	public const string PrefVideoKeyTiltShift = "PrefVideoKeyTiltShift";

	public const string PrefVideoKeyAmbientOcclusion = "PrefVideoKeyAmbientOcclusion";

	public const string PrefVideoKeyAntialiasing = "PrefVideoKeyAntialiasing";

	public const string PrefVideoKeyShadows = "PrefVideoKeyShadows";

	public const string PrefVideoKeyVSync = "PrefVideoKeyVSync";

	public const string PrefVideoKeyWindowMode = "PrefVideoKeyWindowMode";

	public const string PrefVideoKeyResolution = "PrefVideoKeyResolution";

	public const string PrefVideoKeyDrawTerrainGrass = "PrefVideoKeyDrawTerrainGrass";

	public const string PrefVideoKeyConveyorBeltAnimations = "PrefVideoKeyConveyorBeltAnimations";

	public const string PrefVideoKeyManaTransmissionEffects = "PrefVideoKeyManaTransmissionEffects";

	public const string PrefVideoKeyObjectLights = "PrefVideoKeyObjectLights";

	public const string PrefVideoKeyDrawDistance = "PrefVideoKeyDrawDistance";

	public const string PrefVideoKeyWindEffect = "PrefVideoKeyWindEffect";

	public const string PrefVideoKeyMeshInstancing = "PrefVideoKeyMeshInstancing";

	public const string PrefVideoKeyDynamicTerrainTextures = "PrefVideoKeyDynamicTerrainTextures";

	/// <summary>
	/// Stored values for the framerate key; FrameRateFromOption turns each into a frame count, and
	/// the unlimited option falls through to -1.
	/// </summary>
	public const string PrefVideoOptionFramerateUnlimited = "PrefVideoOptionFramerateUnlimited";

	public const string PrefVideoOptionFramerate30 = "PrefVideoOptionFramerate30";

	public const string PrefVideoOptionFramerate45 = "PrefVideoOptionFramerate45";

	public const string PrefVideoOptionFramerate56 = "PrefVideoOptionFramerate56";

	public const string PrefVideoOptionFramerate59 = "PrefVideoOptionFramerate59";

	public const string PrefVideoOptionFramerate60 = "PrefVideoOptionFramerate60";

	public const string PrefVideoOptionFramerate72 = "PrefVideoOptionFramerate72";

	public const string PrefVideoOptionFramerate75 = "PrefVideoOptionFramerate75";

	public const string PrefVideoOptionFramerate100 = "PrefVideoOptionFramerate100";

	public const string PrefVideoOptionFramerate120 = "PrefVideoOptionFramerate120";

	public const string PrefVideoOptionFramerate144 = "PrefVideoOptionFramerate144";

	public const string PrefVideoOptionFramerate200 = "PrefVideoOptionFramerate200";

	public const string PrefVideoOptionFramerate240 = "PrefVideoOptionFramerate240";

	public const string PrefVideoOptionFramerate300 = "PrefVideoOptionFramerate300";

	/// <summary>
	/// Stored values for the vsync key, mapped in ApplyValueForKey to a QualitySettings.vSyncCount
	/// of 0, 1 or 2.
	/// </summary>
	public const string PrefVideoOptionVsyncNone = "PrefVideoOptionVsyncNone";

	public const string PrefVideoOptionVsyncEveryBlank = "PrefVideoOptionVsyncEveryBlank";

	public const string PrefVideoOptionVsyncEvery2ndBlank = "PrefVideoOptionVsyncEvery2ndBlank";

	/// <summary>
	/// Stored values for the window mode key; ApplyResolutionAndWindow passes fullscreen true for
	/// both fullscreen values and false for anything else.
	/// </summary>
	public const string PrefVideoOptionWindowModeWindowed = "PrefVideoOptionWindowModeWindowed";

	public const string PrefVideoOptionWindowModeFullscreenWindowed = "PrefVideoOptionWindowModeFullscreenWindowed";

	public const string PrefVideoOptionWindowModeFullscreenExclusive = "PrefVideoOptionWindowModeFullscreenExclusive";

	/// <summary>
	/// Middle value of the conveyor belt option, which sets BeltAnimationSpeed to 1.
	/// </summary>
	public const string PrefVideoOptionConveyorBeltAnimationsSlow = "PrefVideoOptionConveyorBeltAnimationsSlow";

	/// <summary>
	/// The auto value selects screen-size scaling; every other value becomes a constant pixel scale
	/// through ScalingForVideoOption, where "1x" and any unknown text give 1.
	/// </summary>
	public const string PrefInterfaceOptionScalingAuto = "PrefInterfaceOptionScalingAuto";

	public const string PrefInterfaceOptionScaling1x = "1x";

	public const string PrefInterfaceOptionScaling1_25x = "1_25x";

	public const string PrefInterfaceOptionScaling1_50x = "1_50x";

	public const string PrefInterfaceOptionScaling1_75x = "1_75x";

	public const string PrefInterfaceOptionScaling2x = "2x";

	public const string PrefInterfaceOptionScaling2_25x = "2_25x";

	public const string PrefInterfaceOptionScaling2_50x = "2_50x";

	public const string PrefInterfaceOptionScaling2_75x = "2_75x";

	public const string PrefInterfaceOptionScaling3x = "3x";

	/// <summary>
	/// Audio keys are stored with PlayerPrefs.SetFloat on a 0 to 100 scale, not as strings, and are
	/// read back by Apply.
	/// </summary>
	public const string PrefAudioMasterVolume = "PrefAudioMasterVolume";

	public const string PrefAudioMusicVolume = "PrefAudioMusicVolume";

	public const string PrefAudioAmbientSoundVolume = "PrefAudioAmbientSoundVolume";

	public const string PrefAudioSoundEffectVolume = "PrefAudioSoundEffectVolume";

	public const string PrefAudioInterfaceVolume = "PrefAudioInterfaceVolume";

	/// <summary>
	/// Interface setting keys, stored as strings like the video keys.
	/// </summary>
	public const string PrefInterfaceKeyContextCommands = "PrefInterfaceKeyContextCommands";

	public const string PrefInterfaceKeyTutorialMessages = "PrefInterfaceKeyTutorialMessages";

	public const string PrefInterfaceKeyInformationalPopups = "PrefInterfaceKeyInformationalPopups";

	public const string PrefInterfaceKeyLaunchTips = "PrefInterfaceKeyLaunchTips";

	public const string PrefInterfaceKeyAlertBubbles = "PrefInterfaceKeyAlertBubbles";

	public const string PrefInterfaceKeyHouseAlerts = "PrefInterfaceKeyHouseAlerts";

	public const string PrefInterfaceKeyItemTooltips = "PrefInterfaceKeyItemTooltips";

	public const string PrefInterfaceKeyAutosave = "PrefInterfaceKeyAutosave";

	public const string PrefInterfaceKeyBuildMultiple = "PrefInterfaceKeyBuildMultiple";

	public const string PrefInterfaceKeyScaling = "PrefInterfaceKeyScaling";

	public const string PrefInterfaceKeyScreenEdgeScrolling = "PrefInterfaceKeyScreenEdgeScrolling";

	public const string PrefInterfaceKeyLanguage = "PrefInterfaceKeyLanguage";

	public const string PrefInterfaceKeyTargeting = "PrefInterfaceKeyTargeting";

	/// <summary>
	/// Gameplay keys. SetValueForKey does not write the creative and infinite-markets keys to
	/// PlayerPrefs; ValueForKey reads them back from GameManager.
	/// </summary>
	public const string PrefGameplayKeyCreative = "PrefGameplayKeyCreative";

	public const string PrefGameplayKeyInfiniteMarkets = "PrefGameplayKeyInfiniteMarkets";

	public const string PrefGameplayKeyInfiniteResearch = "PrefGameplayKeyInfiniteResearch";

	/// <summary>
	/// Generic option values. "On" is the only value GetBoolValue treats as true, and
	/// ApplyValueForKey compares against these same texts as literals.
	/// </summary>
	public const string PrefGenericOptionOn = "On";

	public const string PrefGenericOptionOff = "Off";

	public const string PrefGenericOptionLow = "Low";

	public const string PrefGenericOptionMed = "Medium";

	public const string PrefGenericOptionHigh = "High";

	public const string PrefGenericOptionUltra = "Ultra";

	/// <summary>
	/// Autosave interval values, in minutes, converted to seconds in ApplyValueForKey through
	/// IntervalForAutosaveOption.
	/// </summary>
	public const string PrefInterfaceOptionAutosaveInterval3 = "3";

	public const string PrefInterfaceOptionAutosaveInterval5 = "5";

	public const string PrefInterfaceOptionAutosaveInterval10 = "10";

	public const string PrefInterfaceOptionAutosaveInterval15 = "15";

	public const string PrefInterfaceOptionAutosaveInterval20 = "20";

	public const string PrefInterfaceOptionAutosaveInterval30 = "30";

	public const string PrefInterfaceOptionAutosaveInterval40 = "40";

	public const string PrefInterfaceOptionAutosaveInterval50 = "50";

	public const string PrefInterfaceOptionAutosaveInterval60 = "60";

	/// <summary>
	/// Language codes stored under the language key; the default comes from the platform's user
	/// language through LocalizationManager.
	/// </summary>
	public const string PrefInterfaceOptionLanguageDefaultEnglish = "en";

	public const string PrefInterfaceOptionLanguageFrench = "fr";

	public const string PrefInterfaceOptionLanguageGerman = "de";

	public const string PrefInterfaceOptionLanguageItalian = "it";

	public const string PrefInterfaceOptionLanguageSpanish = "es";

	public const string PrefInterfaceOptionLanguageRussian = "ru";

	public const string PrefInterfaceOptionLanguagePolish = "pl";

	public const string PrefInterfaceOptionLanguagePortugueseBrazilian = "pt-BR";

	public const string PrefInterfaceOptionLanguagePortugueseEuropean = "pt";

	public const string PrefInterfaceOptionLanguageSimplifiedChinese = "zh-CN";

	public const string PrefInterfaceOptionLanguageDutch = "nl";

	public const string PrefInterfaceOptionLanguageSwedish = "sv";

	/// <summary>
	/// Targeting values; only "secondary" sets IsSecondaryTargeting.
	/// </summary>
	public const string PrefInterfaceOptionTargetingPrimary = "primary";

	public const string PrefInterfaceOptionTargetingSecondary = "secondary";

	/// <summary>
	/// Set from the house alerts key; active pooled temporary alerts refresh their visibility when
	/// it changes.
	/// </summary>
	public static bool ShouldShowCurrencyGainAlerts;

	/// <summary>
	/// Set from the context commands key; turning it off in game hides the context tip menu at
	/// once.
	/// </summary>
	public static bool ShowContextControlsMenu;

	/// <summary>
	/// True only while ApplyAll runs. It makes the resolution and window branches skip their screen
	/// change and stops music volume callbacks.
	/// </summary>
	public static bool IsRunningInitialSetup;

	/// <summary>
	/// True only when the targeting key's value is exactly "secondary".
	/// </summary>
	public static bool IsSecondaryTargeting;

	public static bool IsShowingManaTransmissionEffects;

	public static bool IsShowingObjectLights;

	public static bool IsTutorialEnabled;

	/// <summary>
	/// 0 for "Off", 1 for the slow option, 2 for any other value of the conveyor belt key.
	/// </summary>
	public static int BeltAnimationSpeed;

	/// <summary>
	/// Each volume is the stored 0 to 100 value times 0.01, so a stored 100 gives 1 and a stored 50
	/// gives 0.5.
	/// </summary>
	public static float masterVolume;

	public static float musicVolume;

	public static float ambientVolume;

	public static float soundEffectVolume;

	public static float interfaceVolume;

	/// <summary>
	/// 0 for "Off", 0.5 for "Low", 1 for "On"; any other value keeps the previous multiplier before
	/// it is passed to RenderManager.
	/// </summary>
	public static float windMultiplier;

	/// <summary>
	/// 0.6, 0.8 or 1 for Low, Medium or High, and positive infinity for Ultra; written to
	/// QualitySettings.lodBias.
	/// </summary>
	public static float drawDistanceSetting;

	public static bool DisableMeshInstancing;

	/// <summary>
	/// The video keys ApplyAll applies at startup, in this order; a video key that is not listed
	/// here is not applied by ApplyAll.
	/// </summary>
	public static List<string> VideoPreferenceKeys()
	{
		List<string> list = new List<string>();
		list.Add(Preferences.PrefVideoKeyWindowMode);
		list.Add(Preferences.PrefVideoKeyResolution);
		list.Add(Preferences.PrefVideoKeyFramerate);
		list.Add(Preferences.PrefVideoKeyTiltShift);
		list.Add(Preferences.PrefVideoKeyShadows);
		list.Add(Preferences.PrefVideoKeyDrawDistance);
		list.Add(Preferences.PrefVideoKeyDrawTerrainGrass);
		list.Add(Preferences.PrefVideoKeyAmbientOcclusion);
		list.Add(Preferences.PrefVideoKeyAntialiasing);
		list.Add(Preferences.PrefVideoKeyVSync);
		list.Add(Preferences.PrefVideoKeyConveyorBeltAnimations);
		list.Add(Preferences.PrefVideoKeyObjectLights);
		list.Add(Preferences.PrefVideoKeyWindEffect);
		list.Add(Preferences.PrefVideoKeyMeshInstancing);
		return list;
	}

	/// <summary>
	/// The interface keys ApplyAll applies at startup, in this order, after the video keys.
	/// </summary>
	public static List<string> InterfacePreferenceKeys()
	{
		List<string> list = new List<string>();
		list.Add(Preferences.PrefInterfaceKeyLanguage);
		list.Add(Preferences.PrefInterfaceKeyScaling);
		list.Add(Preferences.PrefInterfaceKeyTargeting);
		list.Add(Preferences.PrefInterfaceKeyContextCommands);
		list.Add(Preferences.PrefInterfaceKeyTutorialMessages);
		list.Add(Preferences.PrefInterfaceKeyLaunchTips);
		list.Add(Preferences.PrefInterfaceKeyInformationalPopups);
		list.Add(Preferences.PrefInterfaceKeyAlertBubbles);
		list.Add(Preferences.PrefInterfaceKeyHouseAlerts);
		list.Add(Preferences.PrefInterfaceKeyItemTooltips);
		list.Add(Preferences.PrefInterfaceKeyAutosave);
		list.Add(Preferences.PrefInterfaceKeyBuildMultiple);
		list.Add(Preferences.PrefInterfaceKeyScreenEdgeScrolling);
		return list;
	}

	/// <summary>
	/// The gameplay keys. ApplyAll does not walk this list; their values are read from and written
	/// to GameManager.
	/// </summary>
	public static List<string> GameplayPreferenceKeys()
	{
		List<string> list = new List<string>();
		list.Add(Preferences.PrefGameplayKeyCreative);
		list.Add(Preferences.PrefGameplayKeyInfiniteMarkets);
		return list;
	}

	/// <summary>
	/// Returns the selectable values for a key in a fixed order. Any key without its own case,
	/// including every plain boolean key, gets Off then On.
	/// </summary>
	public static List<string> PreferenceOptionsForKey(string key)
	{
		List<string> resolutions;
		switch (key)
		{
		case "PrefInterfaceKeyLanguage":
		{
			// Offers seven of the language codes defined above, in this order.
			List<string> languages = new List<string>();
			languages.Add(Preferences.PrefInterfaceOptionLanguageDefaultEnglish);
			languages.Add(Preferences.PrefInterfaceOptionLanguageFrench);
			languages.Add(Preferences.PrefInterfaceOptionLanguageGerman);
			languages.Add(Preferences.PrefInterfaceOptionLanguageSpanish);
			languages.Add(Preferences.PrefInterfaceOptionLanguageRussian);
			languages.Add(Preferences.PrefInterfaceOptionLanguagePortugueseEuropean);
			languages.Add(Preferences.PrefInterfaceOptionLanguageSimplifiedChinese);
			return languages;
		}
		case "PrefVideoKeyFramerate":
		{
			List<string> framerates = new List<string>();
			framerates.Add(Preferences.PrefVideoOptionFramerateUnlimited);
			framerates.Add(Preferences.PrefVideoOptionFramerate30);
			framerates.Add(Preferences.PrefVideoOptionFramerate45);
			framerates.Add(Preferences.PrefVideoOptionFramerate56);
			framerates.Add(Preferences.PrefVideoOptionFramerate59);
			framerates.Add(Preferences.PrefVideoOptionFramerate60);
			framerates.Add(Preferences.PrefVideoOptionFramerate72);
			framerates.Add(Preferences.PrefVideoOptionFramerate75);
			framerates.Add(Preferences.PrefVideoOptionFramerate100);
			framerates.Add(Preferences.PrefVideoOptionFramerate120);
			framerates.Add(Preferences.PrefVideoOptionFramerate144);
			framerates.Add(Preferences.PrefVideoOptionFramerate200);
			framerates.Add(Preferences.PrefVideoOptionFramerate240);
			framerates.Add(Preferences.PrefVideoOptionFramerate300);
			return framerates;
		}
		case "PrefVideoKeyWindowMode":
		{
			List<string> windowModes = new List<string>();
			windowModes.Add(Preferences.PrefVideoOptionWindowModeWindowed);
			windowModes.Add(Preferences.PrefVideoOptionWindowModeFullscreenWindowed);
			return windowModes;
		}
		case "PrefVideoKeyVSync":
		{
			List<string> vsyncOptions = new List<string>();
			vsyncOptions.Add(Preferences.PrefVideoOptionVsyncNone);
			vsyncOptions.Add(Preferences.PrefVideoOptionVsyncEveryBlank);
			vsyncOptions.Add(Preferences.PrefVideoOptionVsyncEvery2ndBlank);
			return vsyncOptions;
		}
		// Builds one entry per Screen.resolutions item in the text form ResolutionForString
		// parses, and logs each entry's parsed round trip.
		case "PrefVideoKeyResolution":
			resolutions = new List<string>();
			foreach (Resolution resolution in Screen.resolutions)
			{
				resolutions.Add(Preferences.StringForResolution(resolution));
				Debug.Log(string.Concat(new object[]
				{
					"res ",
					resolution.ToString(),
					" = ",
					Preferences.ResolutionForString(Preferences.StringForResolution(resolution))
				}));
			}
			return resolutions;
		case "PrefInterfaceKeyTargeting":
		{
			List<string> targetingOptions = new List<string>();
			targetingOptions.Add(Preferences.PrefInterfaceOptionTargetingPrimary);
			targetingOptions.Add(Preferences.PrefInterfaceOptionTargetingSecondary);
			return targetingOptions;
		}
		case "PrefInterfaceKeyScaling":
		{
			List<string> scalings = new List<string>();
			scalings.Add(Preferences.PrefInterfaceOptionScalingAuto);
			scalings.Add(Preferences.PrefInterfaceOptionScaling1x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling1_25x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling1_50x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling1_75x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling2x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling2_25x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling2_50x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling2_75x);
			scalings.Add(Preferences.PrefInterfaceOptionScaling3x);
			return scalings;
		}
		case "PrefVideoKeyShadows":
		{
			List<string> shadowLevels = new List<string>();
			shadowLevels.Add(Preferences.PrefGenericOptionOff);
			shadowLevels.Add(Preferences.PrefGenericOptionLow);
			shadowLevels.Add(Preferences.PrefGenericOptionMed);
			shadowLevels.Add(Preferences.PrefGenericOptionHigh);
			shadowLevels.Add(Preferences.PrefGenericOptionUltra);
			return shadowLevels;
		}
		case "PrefVideoKeyConveyorBeltAnimations":
		{
			List<string> beltAnimationOptions = new List<string>();
			beltAnimationOptions.Add(Preferences.PrefGenericOptionOff);
			beltAnimationOptions.Add(Preferences.PrefVideoOptionConveyorBeltAnimationsSlow);
			beltAnimationOptions.Add(Preferences.PrefGenericOptionOn);
			return beltAnimationOptions;
		}
		case "PrefVideoKeyDrawDistance":
		{
			List<string> drawDistances = new List<string>();
			drawDistances.Add(Preferences.PrefGenericOptionLow);
			drawDistances.Add(Preferences.PrefGenericOptionMed);
			drawDistances.Add(Preferences.PrefGenericOptionHigh);
			drawDistances.Add(Preferences.PrefGenericOptionUltra);
			return drawDistances;
		}
		case "PrefVideoKeyWindEffect":
		{
			List<string> windLevels = new List<string>();
			windLevels.Add(Preferences.PrefGenericOptionOff);
			windLevels.Add(Preferences.PrefGenericOptionLow);
			windLevels.Add(Preferences.PrefGenericOptionOn);
			return windLevels;
		}
		case "PrefInterfaceKeyAutosave":
		{
			List<string> autosaveIntervals = new List<string>();
			autosaveIntervals.Add(Preferences.PrefGenericOptionOff);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval3);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval5);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval10);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval15);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval20);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval30);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval40);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval50);
			autosaveIntervals.Add(Preferences.PrefInterfaceOptionAutosaveInterval60);
			return autosaveIntervals;
		}
		}
		// Fallback for all other keys: a two-value Off/On list, matching StringValueForBool and
		// GetBoolValue.
		List<string> offAndOn = new List<string>();
		offAndOn.Add(Preferences.PrefGenericOptionOff);
		offAndOn.Add(Preferences.PrefGenericOptionOn);
		return offAndOn;
	}

	/// <summary>
	/// Turns a bool into the generic "On" or "Off" text used for stored boolean settings.
	/// </summary>
	public static string StringValueForBool(bool enabled)
	{
		if (!enabled)
		{
			return Preferences.PrefGenericOptionOff;
		}
		return Preferences.PrefGenericOptionOn;
	}

	/// <summary>
	/// Gets the current text value of a key. The two gameplay keys come from GameManager flags;
	/// every other key comes from PlayerPrefs.
	/// </summary>
	public static string ValueForKey(string key)
	{
		string result;
		switch (key)
		{
		case "PrefGameplayKeyCreative":
			result = Preferences.StringValueForBool(GameManager.Instance.creativeMode);
			break;
		case "PrefGameplayKeyInfiniteMarkets":
			result = Preferences.StringValueForBool(GameManager.Instance.infiniteMarkets);
			break;
		default:
			// The default is computed on every call, even when a value is stored, because it is an
			// argument; for the language and resolution keys that means querying the platform or
			// screen each time.
			result = PlayerPrefs.GetString(key, Preferences.DefaultForKey(key));
			break;
		}
		return result;
	}

	/// <summary>
	/// Fallback value for a key with nothing stored. A key with no case of its own, including one
	/// that is not a setting at all, gets "On".
	/// </summary>
	public static string DefaultForKey(string key)
	{
		switch (key)
		{
		case "PrefVideoKeyFramerate":
			return Preferences.PrefVideoOptionFramerate60;
		case "PrefVideoKeyTiltShift":
		case "PrefVideoKeyAntialiasing":
		case "PrefVideoKeyAmbientOcclusion":
		case "PrefVideoKeyDrawTerrainGrass":
		case "PrefVideoKeyConveyorBeltAnimations":
		case "PrefVideoKeyManaTransmissionEffects":
		case "PrefInterfaceKeyAlertBubbles":
		case "PrefInterfaceKeyHouseAlerts":
		case "PrefInterfaceKeyTutorialMessages":
		case "PrefInterfaceKeyLaunchTips":
		case "PrefInterfaceKeyInformationalPopups":
		case "PrefInterfaceKeyContextCommands":
		case "PrefInterfaceKeyItemTooltips":
		case "PrefInterfaceKeyScreenEdgeScrolling":
		case "PrefVideoKeyMeshInstancing":
			return Preferences.PrefGenericOptionOn;
		case "PrefVideoKeyShadows":
			return Preferences.PrefGenericOptionHigh;
		case "PrefVideoKeyObjectLights":
			return Preferences.PrefGenericOptionOff;
		case "PrefVideoKeyDrawDistance":
			return Preferences.PrefGenericOptionHigh;
		case "PrefVideoKeyWindEffect":
			return Preferences.PrefGenericOptionOn;
		case "PrefInterfaceKeyScaling":
			return Preferences.PrefInterfaceOptionScalingAuto;
		case "PrefInterfaceKeyAutosave":
			return Preferences.PrefInterfaceOptionAutosaveInterval10;
		case "PrefInterfaceKeyBuildMultiple":
			return Preferences.PrefGenericOptionOn;
		case "PrefInterfaceKeyTargeting":
			return Preferences.PrefInterfaceOptionTargetingSecondary;
		case "PrefVideoKeyVSync":
			return Preferences.PrefVideoOptionVsyncNone;
		case "PrefVideoKeyWindowMode":
			return Preferences.PrefVideoOptionWindowModeFullscreenWindowed;
		case "PrefVideoKeyResolution":
			// The default resolution is the current screen resolution in the same text form the
			// options list uses.
			return Preferences.StringForResolution(Screen.currentResolution);
		case "PrefInterfaceKeyLanguage":
			return LocalizationManager.LanguageCode(Platform.Instance.GetUserLanguage());
		case "PrefGameplayKeyCreative":
		case "PrefGameplayKeyInfiniteMarkets":
			return Preferences.PrefGenericOptionOff;
		}
		return Preferences.PrefGenericOptionOn;
	}

	/// <summary>
	/// Text form of a resolution; ResolutionForString parses the " x ", " @ " and "Hz" pieces of
	/// this form back out.
	/// </summary>
	public static string StringForResolution(Resolution res)
	{
		return res.ToString();
	}

	/// <summary>
	/// Parses a resolution string such as "1920 x 1080 @ 60Hz" by starting from the current screen
	/// resolution and overwriting each field whose text parses as an integer. A part that does not
	/// parse keeps the current screen's value.
	/// </summary>
	public static Resolution ResolutionForString(string str)
	{
		Resolution currentResolution = Screen.currentResolution;
		int width = currentResolution.width;
		int height = currentResolution.height;
		int refreshRate = currentResolution.refreshRate;
		// Example: " x " sits at index 4, so the width text is "1920".
		int xIndex = str.IndexOf(" x ");
		if (xIndex >= 0 && int.TryParse(str.Substring(0, xIndex), out width))
		{
			currentResolution.width = width;
		}
		// Moves past " x " to the first height digit; in the example, index 7.
		xIndex += 3;
		int atIndex = str.IndexOf(" @ ");
		// In the example " @ " is at 11, so the height text is the 4 characters from 7, "1080".
		if (atIndex >= 0 && int.TryParse(str.Substring(xIndex, atIndex - xIndex), out height))
		{
			currentResolution.height = height;
		}
		// Moves past " @ "; in the example, index 14.
		atIndex += 3;
		int hzIndex = str.IndexOf("Hz");
		// In the example "Hz" is at 16, so the refresh text is the 2 characters from 14, "60".
		if (hzIndex >= 0 && int.TryParse(str.Substring(atIndex, hzIndex - atIndex), out refreshRate))
		{
			currentResolution.refreshRate = refreshRate;
		}
		return currentResolution;
	}

	/// <summary>
	/// Applies every stored or default video and interface setting and the five volumes, for
	/// startup. The flag set first defers the resolution and window changes to the single call at
	/// the end and keeps the music player from being notified.
	/// </summary>
	public static void ApplyAll()
	{
		Preferences.IsRunningInitialSetup = true;
		// An install with no targeting key but a stored LastLaunchedVersion below 0.086 gets
		// "primary" stored and applied. Installs without LastLaunchedVersion fall back to
		// DefaultForKey's "secondary".
		if (!PlayerPrefs.HasKey("PrefInterfaceKeyTargeting") && PlayerPrefs.HasKey("LastLaunchedVersion") && PlayerPrefs.GetFloat("LastLaunchedVersion") < 0.086f)
		{
			Preferences.SetValueForKey("PrefInterfaceKeyTargeting", "primary");
		}
		foreach (string videoKey in Preferences.VideoPreferenceKeys())
		{
			Preferences.ApplyValueForKey(videoKey, Preferences.ValueForKey(videoKey));
		}
		foreach (string interfaceKey in Preferences.InterfacePreferenceKeys())
		{
			Preferences.ApplyValueForKey(interfaceKey, Preferences.ValueForKey(interfaceKey));
		}
		// Writes each volume back as stored-or-100 because Apply reads with PlayerPrefs.GetFloat
		// without a default, which gives 0 for a missing key; this makes a first launch start at
		// full volume.
		PlayerPrefs.SetFloat("PrefAudioMasterVolume", PlayerPrefs.GetFloat("PrefAudioMasterVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioMusicVolume", PlayerPrefs.GetFloat("PrefAudioMusicVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioAmbientSoundVolume", PlayerPrefs.GetFloat("PrefAudioAmbientSoundVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioSoundEffectVolume", PlayerPrefs.GetFloat("PrefAudioSoundEffectVolume", 100f));
		PlayerPrefs.SetFloat("PrefAudioInterfaceVolume", PlayerPrefs.GetFloat("PrefAudioInterfaceVolume", 100f));
		Preferences.Apply("PrefAudioMasterVolume");
		Preferences.Apply("PrefAudioMusicVolume");
		Preferences.Apply("PrefAudioAmbientSoundVolume");
		Preferences.Apply("PrefAudioSoundEffectVolume");
		Preferences.Apply("PrefAudioInterfaceVolume");
		// The one screen change during setup, made after both the resolution and window mode keys
		// have been read.
		Preferences.ApplyResolutionAndWindow();
		Preferences.IsRunningInitialSetup = false;
	}

	/// <summary>
	/// Reads the resolution and window mode values, stored or default, and sets the screen. Only
	/// width and height are passed on, and both fullscreen modes pass fullscreen true.
	/// </summary>
	public static void ApplyResolutionAndWindow()
	{
		Resolution resolution = Preferences.ResolutionForString(Preferences.ValueForKey("PrefVideoKeyResolution"));
		string windowMode = Preferences.ValueForKey("PrefVideoKeyWindowMode");
		if (windowMode == "PrefVideoOptionWindowModeFullscreenExclusive")
		{
			Screen.SetResolution(resolution.width, resolution.height, true);
		}
		else if (windowMode == "PrefVideoOptionWindowModeFullscreenWindowed")
		{
			Screen.SetResolution(resolution.width, resolution.height, true);
		}
		else
		{
			Screen.SetResolution(resolution.width, resolution.height, false);
		}
	}

	/// <summary>
	/// Pushes one setting into the running game. Most boolean branches read the value back through
	/// GetBoolValue rather than using the value argument, so the stored value must already be
	/// written, as SetValueForKey does before calling here.
	/// </summary>
	public static void ApplyValueForKey(string key, string value)
	{
		if (key == "PrefVideoKeyFramerate")
		{
			// FrameRateFromOption gives -1 for the unlimited option and any unknown text, which
			// Unity treats as the platform's default frame rate.
			Application.targetFrameRate = Preferences.FrameRateFromOption(value);
		}
		else if (key == "PrefVideoKeyTiltShift")
		{
			CameraManager.Instance.tiltShift.enabled = Preferences.GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyObjectLights")
		{
			Preferences.IsShowingObjectLights = Preferences.GetBoolValue(key);
			// GetList can return null when no lanterns exist, and lanterns without an attached
			// light are skipped.
			HashSet<Structure> list = BuildingManager.Instance.structures.GetList(StructureType.DecorativeLantern);
			if (null != list)
			{
				foreach (Structure structure in list)
				{
					if (null != structure.attachedLight)
					{
						structure.attachedLight.enabled = Preferences.IsShowingObjectLights;
					}
				}
			}
		}
		else if (key == "PrefVideoKeyManaTransmissionEffects")
		{
			// The flag is set before the pool is walked, then each pooled mana pipe item updates
			// its particle state.
			Preferences.IsShowingManaTransmissionEffects = Preferences.GetBoolValue(key);
			foreach (ManaPipeItem manaPipeItem in AgentManager.Instance.manaPipeItemPool)
			{
				manaPipeItem.UpdateParticleState();
			}
		}
		else if (key == "PrefVideoKeyDrawDistance")
		{
			// An unknown value leaves drawDistanceSetting as it was, but lodBias is still
			// rewritten from it.
			if (value == "Ultra")
			{
				Preferences.drawDistanceSetting = float.PositiveInfinity;
			}
			else if (value == "High")
			{
				Preferences.drawDistanceSetting = 1f;
			}
			else if (value == "Medium")
			{
				Preferences.drawDistanceSetting = 0.8f;
			}
			else if (value == "Low")
			{
				Preferences.drawDistanceSetting = 0.6f;
			}
			QualitySettings.lodBias = Preferences.drawDistanceSetting;
		}
		else if (key == "PrefVideoKeyWindEffect")
		{
			if (value == "Off")
			{
				Preferences.windMultiplier = 0f;
			}
			else if (value == "On")
			{
				Preferences.windMultiplier = 1f;
			}
			else if (value == "Low")
			{
				Preferences.windMultiplier = 0.5f;
			}
			RenderManager.Instance.SetWindMultiplier(Preferences.windMultiplier);
		}
		else if (key == "PrefVideoKeyMeshInstancing")
		{
			RenderManager.Instance.useMeshInstancing = Preferences.GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyConveyorBeltAnimations")
		{
			// Example: stored "On" is neither "Off" nor the slow value, so the speed becomes 2.
			if (value == "Off")
			{
				Preferences.BeltAnimationSpeed = 0;
			}
			else if (value == Preferences.PrefVideoOptionConveyorBeltAnimationsSlow)
			{
				Preferences.BeltAnimationSpeed = 1;
			}
			else
			{
				Preferences.BeltAnimationSpeed = 2;
			}
		}
		else if (key == "PrefVideoKeyAntialiasing")
		{
			CameraManager.Instance.antialiasing.enabled = Preferences.GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyAmbientOcclusion")
		{
			CameraManager.Instance.ambientOcclusion.enabled = Preferences.GetBoolValue(key);
		}
		else if (key == "PrefVideoKeyResolution")
		{
			// Skipped during ApplyAll so the screen is set once, after both keys are read; outside
			// setup either key changes the screen at once.
			if (!Preferences.IsRunningInitialSetup)
			{
				Preferences.ApplyResolutionAndWindow();
			}
		}
		else if (key == "PrefVideoKeyWindowMode")
		{
			if (!Preferences.IsRunningInitialSetup)
			{
				Preferences.ApplyResolutionAndWindow();
			}
		}
		else if (key == "PrefVideoKeyDrawTerrainGrass")
		{
			// The customGrass debug flag forces grass hidden whatever the stored value is.
			if (DebugCommands.customGrass)
			{
				TerrainManager.Instance.SetGrassVisibility(false);
			}
			else
			{
				TerrainManager.Instance.SetGrassVisibility(Preferences.GetBoolValue(key));
			}
		}
		else if (key == "PrefVideoKeyVSync")
		{
			// Values other than the three vsync options leave vSyncCount unchanged.
			if (value == "PrefVideoOptionVsyncNone")
			{
				QualitySettings.vSyncCount = 0;
			}
			else if (value == "PrefVideoOptionVsyncEveryBlank")
			{
				QualitySettings.vSyncCount = 1;
			}
			else if (value == "PrefVideoOptionVsyncEvery2ndBlank")
			{
				QualitySettings.vSyncCount = 2;
			}
		}
		else if (key == "PrefInterfaceKeyScaling")
		{
			if (value == "PrefInterfaceOptionScalingAuto")
			{
				Menu.Instance.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			}
			else
			{
				// Example: "1_75x" gives 1.75, so the canvas is drawn at a constant 1.75 pixels
				// per UI unit.
				float scaling = Preferences.ScalingForVideoOption(value);
				Menu.Instance.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
				Menu.Instance.canvasScaler.scaleFactor = scaling;
			}
		}
		else if (key == "PrefInterfaceKeyLanguage")
		{
			// Reloads localisation, then rebuilds the visible preferences menu on its interface
			// page with the language entry selected, so its text appears in the new language.
			Platform.Instance.localizationManager.LoadCurrentLanguage();
			if (Menu.Instance.videoPreferencesMenu.IsVisible())
			{
				Menu.Instance.videoPreferencesMenu.isStale = true;
				Menu.Instance.videoPreferencesMenu.ShowFunction(MenuFunction.Interface);
				Menu.Instance.videoPreferencesMenu.SelectCategoryWithObject("PrefInterfaceKeyLanguage");
			}
		}
		else if (key == "PrefInterfaceKeyScreenEdgeScrolling")
		{
			CustomCursor.Instance.userInput.allowScreenEdgeScrolling = Preferences.GetBoolValue(key);
		}
		else if (key == "PrefInterfaceKeyTargeting")
		{
			Preferences.IsSecondaryTargeting = (value == "secondary");
		}
		else if (key == "PrefVideoKeyShadows")
		{
			// Each level sets shadow type, resolution, cascade count and distance together; High
			// uses 2 cascades out to 200, Ultra 4 cascades out to 1000. Unknown values change
			// nothing.
			if (value == "Off")
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			else if (value == "Low")
			{
				QualitySettings.shadows = ShadowQuality.HardOnly;
				QualitySettings.shadowResolution = ShadowResolution.Low;
				QualitySettings.shadowCascades = 0;
				QualitySettings.shadowDistance = 75f;
			}
			else if (value == "Medium")
			{
				QualitySettings.shadows = ShadowQuality.HardOnly;
				QualitySettings.shadowResolution = ShadowResolution.Medium;
				QualitySettings.shadowCascades = 2;
				QualitySettings.shadowDistance = 100f;
			}
			else if (value == "High")
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowResolution = ShadowResolution.High;
				QualitySettings.shadowCascades = 2;
				QualitySettings.shadowDistance = 200f;
			}
			else if (value == "Ultra")
			{
				QualitySettings.shadows = ShadowQuality.All;
				QualitySettings.shadowResolution = ShadowResolution.High;
				QualitySettings.shadowCascades = 4;
				QualitySettings.shadowDistance = 1000f;
			}
		}
		else if (key == "PrefInterfaceKeyContextCommands")
		{
			Preferences.ShowContextControlsMenu = Preferences.GetBoolValue(key);
			// Turning the menu off hides it in game, but turning it on does not show it here.
			if (GameManager.Instance.gameState == GameState.InGame && !Preferences.ShowContextControlsMenu)
			{
				Menu.Instance.contextTipMenu.Hide();
			}
		}
		else if (key == "PrefInterfaceKeyAlertBubbles")
		{
			// No flag is stored here. Every alert under the root, inactive ones included,
			// refreshes its visibility and reads the setting itself.
			foreach (WorldspaceAlert worldspaceAlert in Menu.Instance.entityAlertRoot.GetComponentsInChildren<WorldspaceAlert>(true))
			{
				worldspaceAlert.UpdateVisibility();
			}
		}
		else if (key == "PrefInterfaceKeyHouseAlerts")
		{
			Preferences.ShouldShowCurrencyGainAlerts = Preferences.GetBoolValue(key);
			// Only alerts that are active in the pool refresh; inactive ones are not updated here.
			foreach (TemporaryAlert temporaryAlert in Menu.Instance.temporaryAlertPool)
			{
				if (temporaryAlert.gameObject.activeSelf)
				{
					temporaryAlert.UpdateVisibility();
				}
			}
		}
		else if (!(key == "PrefInterfaceKeyItemTooltips"))
		{
			// Reached for every key except item tooltips, which has no immediate effect in this
			// method.
			if (key == "PrefInterfaceKeyAutosave")
			{
				// Example: "15" gives 15 minutes, so 900 seconds. "Off" and unknown text give 0,
				// "On" gives 5, and the countdown restarts from zero.
				int intervalMinutes = Preferences.IntervalForAutosaveOption(value);
				TimeManager.timeSinceAutosave = 0f;
				TimeManager.autosaveIntervalSeconds = intervalMinutes * 60f;
			}
			else if (key == "PrefInterfaceKeyTutorialMessages")
			{
				Preferences.IsTutorialEnabled = Preferences.GetBoolValue(key);
				// The tutorial panel is only touched in game; otherwise just the flag changes.
				if (GameManager.Instance.gameState == GameState.InGame)
				{
					if (Preferences.IsTutorialEnabled)
					{
						Menu.Instance.tutorialPanel.ReEnable();
					}
					else
					{
						Menu.Instance.tutorialPanel.DisableFromPreferences();
					}
				}
			}
			else if (key == "PrefGameplayKeyCreative")
			{
				// Only the exact text "On" enables creative mode; enabling it in game also
				// disables the tutorial panel.
				GameManager.Instance.creativeMode = (value == "On");
				if (GameManager.Instance.creativeMode && GameManager.Instance.gameState == GameState.InGame)
				{
					Menu.Instance.tutorialPanel.DisableFromPreferences();
				}
			}
			else if (key == "PrefGameplayKeyInfiniteMarkets")
			{
				GameManager.Instance.infiniteMarkets = (value == "On");
			}
		}
	}

	/// <summary>
	/// Stores "On" or "Off" through SetValueForKey, so the setting is also applied at once.
	/// </summary>
	public static void SetBoolValue(string prefKey, bool value)
	{
		Preferences.SetValueForKey(prefKey, (!value) ? Preferences.PrefGenericOptionOff : Preferences.PrefGenericOptionOn);
	}

	/// <summary>
	/// True only when the current value is exactly "On"; any other text, such as "Low" or a
	/// language code, reads as false.
	/// </summary>
	public static bool GetBoolValue(string prefKey)
	{
		return Preferences.ValueForKey(prefKey) == Preferences.PrefGenericOptionOn;
	}

	/// <summary>
	/// Stores then applies. The gameplay keys are not written to PlayerPrefs; applying them sets
	/// the GameManager flags that ValueForKey reads back.
	/// </summary>
	public static void SetValueForKey(string key, string value)
	{
		if (key == "PrefGameplayKeyCreative" || key == "PrefGameplayKeyInfiniteMarkets")
		{
			Preferences.ApplyValueForKey(key, value);
		}
		else
		{
			PlayerPrefs.SetString(key, value);
			Preferences.ApplyValueForKey(key, value);
		}
	}

	/// <summary>
	/// Converts a stored 0 to 100 volume into the matching 0 to 1 static field. Keys other than the
	/// five audio keys are ignored.
	/// </summary>
	public static void Apply(string key)
	{
		if (key == "PrefAudioMasterVolume")
		{
			Preferences.masterVolume = PlayerPrefs.GetFloat(key) * 0.01f;
			if (DebugCommands.isCapturingAutoTrailer)
			{
				Preferences.musicVolume = 1f;
			}
			// The music player is only notified outside ApplyAll's setup pass.
			if (!Preferences.IsRunningInitialSetup)
			{
				MusicPlayer.Instance.OnVolumePreferencesChanged();
			}
		}
		else if (key == "PrefAudioMusicVolume")
		{
			Preferences.musicVolume = PlayerPrefs.GetFloat(key) * 0.01f;
			if (DebugCommands.isCapturingAutoTrailer)
			{
				Preferences.musicVolume = 0f;
			}
			if (!Preferences.IsRunningInitialSetup)
			{
				MusicPlayer.Instance.OnVolumePreferencesChanged();
			}
		}
		else if (key == "PrefAudioAmbientSoundVolume")
		{
			Preferences.ambientVolume = PlayerPrefs.GetFloat(key) * 0.01f;
		}
		else if (key == "PrefAudioSoundEffectVolume")
		{
			Preferences.soundEffectVolume = PlayerPrefs.GetFloat(key) * 0.01f;
		}
		else if (key == "PrefAudioInterfaceVolume")
		{
			Preferences.interfaceVolume = PlayerPrefs.GetFloat(key) * 0.01f;
		}
	}

	/// <summary>
	/// Maps a framerate option to frames per second; the unlimited option and any unknown text give
	/// -1.
	/// </summary>
	public static int FrameRateFromOption(string value)
	{
		switch (value)
		{
		case "PrefVideoOptionFramerate30":
			return 30;
		case "PrefVideoOptionFramerate45":
			return 45;
		case "PrefVideoOptionFramerate56":
			return 56;
		case "PrefVideoOptionFramerate59":
			return 59;
		case "PrefVideoOptionFramerate60":
			return 60;
		case "PrefVideoOptionFramerate72":
			return 72;
		case "PrefVideoOptionFramerate75":
			return 75;
		case "PrefVideoOptionFramerate100":
			return 100;
		case "PrefVideoOptionFramerate120":
			return 120;
		case "PrefVideoOptionFramerate144":
			return 144;
		case "PrefVideoOptionFramerate200":
			return 200;
		case "PrefVideoOptionFramerate240":
			return 240;
		case "PrefVideoOptionFramerate300":
			return 300;
		}
		return -1;
	}

	/// <summary>
	/// Stores the value's ToString text; for an enum that is its member name, which
	/// GetEnumPreference parses back.
	/// </summary>
	public static void SetEnumPreference<T>(string key, T valueToStore)
	{
		PlayerPrefs.SetString(key, valueToStore.ToString());
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// Returns the stored enum member, or defaultValue when nothing is stored or the text is not a
	/// defined member name. Enum.IsDefined throws if T is not an enum type.
	/// </summary>
	public static T GetEnumPreference<T>(string key, T defaultValue)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return defaultValue;
		}
		string @string = PlayerPrefs.GetString(key);
		// Checks the stored text against member names, so a number or a combined flags text such
		// as "A, B" falls through to the warning and the default.
		if (Enum.IsDefined(typeof(T), @string))
		{
			return (T)((object)Enum.Parse(typeof(T), @string));
		}
		Debug.LogWarning(string.Concat(new object[]
		{
			"Could not parse stored value ",
			@string,
			" into type ",
			typeof(T)
		}));
		return defaultValue;
	}

	/// <summary>
	/// Maps an autosave option to minutes. "On" gives 5; "Off" and any unknown text give 0.
	/// </summary>
	public static int IntervalForAutosaveOption(string autosaveOption)
	{
		switch (autosaveOption)
		{
		case "On":
			return 5;
		case "3":
			return 3;
		case "5":
			return 5;
		case "10":
			return 10;
		case "15":
			return 15;
		case "20":
			return 20;
		case "30":
			return 30;
		case "40":
			return 40;
		case "50":
			return 50;
		case "60":
			return 60;
		}
		return 0;
	}

	/// <summary>
	/// Maps a scaling option to its factor, for example "2_50x" to 2.5. "1x", the auto value and
	/// any unknown text give 1.
	/// </summary>
	public static float ScalingForVideoOption(string scalingOption)
	{
		switch (scalingOption)
		{
		case "1_25x":
			return 1.25f;
		case "1_50x":
			return 1.5f;
		case "1_75x":
			return 1.75f;
		case "2x":
			return 2f;
		case "2_25x":
			return 2.25f;
		case "2_50x":
			return 2.5f;
		case "2_75x":
			return 2.75f;
		case "3x":
			return 3f;
		default:
			return 1f;
		}
	}
}
