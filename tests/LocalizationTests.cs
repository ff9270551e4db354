using UnityEngine;
using Xunit;

[Collection("Game")]
public class LocalizationTests
{
    [Fact]
    public void TextIsLookedUpInThePreferredLanguage()
    {
        TestWorld.Start();
        Platform platform = Platform.Instance;
        Assert.Equal("Cancel", TextDisplay.Text("Cancel"));
        PlayerPrefs.SetString(Preferences.PrefInterfaceKeyLanguage, Preferences.PrefInterfaceOptionLanguageSpanish);
        platform.localizationManager.LoadCurrentLanguage();
        Assert.Equal("Cancelar", TextDisplay.Text("Cancel"));
        PlayerPrefs.DeleteKey(Preferences.PrefInterfaceKeyLanguage);
        platform.localizationManager.LoadCurrentLanguage();
        Assert.Equal(UserLanguage.DefaultEnglish, platform.localizationManager.currentLanguage);
    }

    [Fact]
    public void MissingTextFallsBackToEnglishThenBuiltInThenTheKey()
    {
        var row = new LocalizationMasterRow { Key = "Hello", en = "Hello", es = "" };
        Assert.Equal("[X]Hello", row.GetValue(UserLanguage.German));
        Assert.Equal("", row.GetValue(UserLanguage.Spanish));
        TestWorld.Start();
        Assert.Equal("Any item can be used for this ingredient", TextDisplay.Text("ItemDescriptionFilterAnything"));
        Assert.Equal("NoSuchKey", TextDisplay.Text("NoSuchKey"));
    }
}
