using System;
using System.Linq;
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

    // Menu labels come from keys the code forms (a biome's name without spaces, a menu function, a
    // tip, an item's description, a control's name, a recipe) and from rows whose placeholders the
    // callers fill in; a row without the language falls back to English. A formed key without a row
    // would show as the key itself.
    [Fact]
    public void MenuTextsAreFormedFromTheirRows()
    {
        TestWorld.Start();
        Biome plains = BlockManager.Instance.biomeTemplateCache.Single(b => b.genFunction.displayName == "Plains And Rivers");
        PlayerPrefs.SetString(Preferences.PrefInterfaceKeyLanguage, Preferences.PrefInterfaceOptionLanguageGerman);
        Platform.Instance.localizationManager.LoadCurrentLanguage();
        try
        {
            Assert.Equal("[X]Plains And Rivers", TextDisplay.LabelForBiome(plains));
            Assert.Equal("Zurück", TextDisplay.LabelForMenuFunction(MenuFunction.Root));
            Assert.Equal("5 Min.", TextDisplay.LabelForPreferenceOption(Preferences.PrefInterfaceKeyAutosave, "5"));
            Assert.Equal("60 FPS", TextDisplay.LabelForPreferenceOption(Preferences.PrefVideoKeyFramerate, Preferences.PrefVideoOptionFramerate60));
        }
        finally
        {
            PlayerPrefs.DeleteKey(Preferences.PrefInterfaceKeyLanguage);
            Platform.Instance.localizationManager.LoadCurrentLanguage();
        }
        Assert.Equal("Lv. 2 Global Speed", TextDisplay.LabelForLeveledKnowledge(ItemType.KnowledgeGlobalSpeed, 2));
        Assert.DoesNotContain(Enum.GetValues<ProTip>().Skip(1).SelectMany(t => new[] { TextDisplay.HeaderForProTip(t), TextDisplay.TextForProTip(t) }), s => s.StartsWith("ProTip"));
        Assert.DoesNotContain(Enum.GetValues<ItemType>().Select(TextDisplay.DescriptionForItem), s => s.StartsWith("ItemDescription"));
        // the repeatable research and the upgrades show the value their rows hold a {0} for
        var valued = Enum.GetValues<ItemType>().Where(t => t >= ItemType.KnowledgeGlobalSpeed && t <= ItemType.KnowledgeHouseMax)
            .Concat(new[] { ItemType.HouseUpgrade, ItemType.PastureUpgrade, ItemType.UpgradeOmnistoneBonus, ItemType.UpgradeAddFireBooster });
        Assert.All(valued.Select(TextDisplay.DescriptionForItem).Where(d => d != ""), d => Assert.Matches("[0-9]", d));
        Assert.DoesNotContain(Building.PotentialRecipeTypesForBuilding(BuildingType.OmniTemple).Select(TextDisplay.LabelForRecipeType), s => s.StartsWith("Recipe"));
        var keys = TextDisplay.actionSet.Actions.Select(a => a.Name).Concat(new[] { "ActiveState", "CraftProgressStateResourceEnhanced" });
        Assert.DoesNotContain(keys, k => TextDisplay.Text(k) == k);
    }

    // A logic gate's type and a math function's operators, in their panels opened with the pointer,
    // read as words and not as the keys their labels are looked up by.
    [Fact]
    public void LogicPanelsShowTheirSettingsInWords()
    {
        TestWorld.NewGame();
        CustomCursor.Instance.RevertToSelect();
        GridPos origin = BlockManager.Instance.baseOrigin;
        TriggerTypeGridItem Selected(StructureType type, int dx)
        {
            Structure s = BlockManager.Instance.CreateStructure(type, BlockManager.Instance.GetTerrainPos(origin.x + dx, origin.z + 3), GridData.dirS);
            TestWorld.Hover(s);
            TestWorld.Click(CustomCursor.Instance.primaryAction);
            return Menu.Instance.selectionPanel.GetComponentsInChildren<TriggerTypeGridItem>().First();
        }
        Assert.Equal("AND", Selected(StructureType.LogicGate, 3).buttonText.text);
        TestWorld.Press(Selected(StructureType.LogicFunctionMath, -3));
        Assert.Contains("Greater Than", Menu.Instance.filterConfigPanel.listItems.Select(i => i.buttonText.text));
        Assert.DoesNotContain(Menu.Instance.filterConfigPanel.listItems, i => i.buttonText.text.StartsWith("MathOperator"));
    }
}
