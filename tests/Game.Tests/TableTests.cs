// Issue 2, job 2: the shipped tables load through CSVReader into LocalResources and Localization.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TableTests
{
    /// <summary>
    /// The settings are cached in a static field, so the tables load only once for all tests in
    /// this class.
    /// </summary>
    static GameSettings ms_Settings;

    // GameSettings' own loading code, its DynamicTextAsset fields pointed at Resources/Tables/<field name without m_>.
    static GameSettings Settings()
    {
        // The first call builds the settings, activates the scene builders, then reloads the local
        // resources from the tables.
        if (ms_Settings == null)
        {
            GameSettings settings = Host.LobbyScenes.BuildSettings();
            Host.SceneBuilders.Activate();
            settings.ReLoadLocalResources();
            ms_Settings = settings;
        }
        return ms_Settings;
    }

    [Fact]
    public void ShippedTablesLoadIntoLocalResourcesAndLocalization()
    {
        Settings();
        Assert.Equal(4, LocalResources.SkinTable.Count);
        SkinInfo skin = LocalResources.SkinTable.Get(3);
        Assert.Equal(new[] { 3, 4, 5 }, skin.SkinIndexArray);
        // The index and count arrays pair up entry by entry, so they must have the same length.
        Assert.Equal(skin.SkinIndexArray.Length, skin.SkinCountArray.Length);
        Assert.Equal("Skins/Head3", skin.HeadSpritePath);
        Assert.True(LocalResources.ErrorTable.Find(1).CanReLogin);
        Assert.NotNull(LocalResources.ErrorTable.Get(1001));
        GradeInfo king = LocalResources.GradeTable.Get(4);
        // The alpha is 128 out of 255, as Color stores components from 0 to 1.
        Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), king.Color);
        Assert.Equal(new[] { 1, 2, 3 }, LocalResources.GradeTable.Get(1).Star);
        Assert.Contains("\n", LocalResources.GradeTable.Get(1).LevelUpRule);
        Assert.Contains(LocalResources.RegionMap, r => r.Id == "440300" && r.Name == "Shenzhen" && r.Type == 2);
        Assert.Equal("Guide1", LocalResources.GuideTable.Get(1).SceneName);
        Assert.Equal(300f, LocalResources.InGameLevelTable[1].UpScore);
        Assert.Equal(6, LocalResources.RandomNameTable.Count);
        Assert.Equal("{0}: Hello!", LocalResources.BulletScreenTable.Get(1).ContentOther);
        // Every public static field of Localization is read as a string and must be filled, and a
        // failure names the empty field.
        foreach (FieldInfo f in typeof(Localization).GetFields(BindingFlags.Static | BindingFlags.Public))
            Assert.False(string.IsNullOrEmpty((string)f.GetValue(null)), f.Name);
        Assert.Contains("\n", Localization.MsgBoxLongLeaveGame);
    }

    [Fact]
    public void FindGivesNullAndGetThrowsForAnUnknownId()
    {
        Settings();
        Assert.Null(LocalResources.SkinTable.Find(99));
        // Find returns null for an unknown id, while Get throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => LocalResources.ErrorTable.Get(99));
    }

    [Flags]
    public enum Mode { None = 0, Walk = 1, Swim = 2 }

    public class Row
    {
        /// <summary>
        /// The CSV attribute with the enum type lets an int column take enum names. "Walk|Swim"
        /// reads as 1 | 2 = 3.
        /// </summary>
        [CSV(typeof(Mode))] public int Modes;
        public Mode Main;
        public int[] Counts;
        public string Text;
    }

    [Fact]
    public void EnumColumnsQuotedCellsAndEmptyRows()
    {
        // Row 1 has an empty Counts cell and a quoted Text cell whose comma is kept. Row 2 is all
        // empty and is skipped. Row 3 reads None, Walk and counts 1 and 2.
        string csv = "Modes,Main,Counts,Text\nWalk|Swim,Swim,,\"a, b\"\n,,,\nNone,Walk,1|2,x\n";
        List<Row> rows;
        CSVReader.LoadCSVTable(csv, out rows);
        Assert.Equal(2, rows.Count);
        Assert.Equal(3, rows[0].Modes);
        Assert.Equal(Mode.Swim, rows[0].Main);
        // An empty array cell gives an empty array, not null.
        Assert.Empty(rows[0].Counts);
        Assert.Equal("a, b", rows[0].Text);
        Assert.Equal(new[] { 1, 2 }, rows[1].Counts);
    }

    public class Scale { public float Ratio; }

    [Fact]
    public void DecimalsReadAlikeUnderACommaCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The de-DE culture uses a comma as its decimal separator, yet "0.5" must still read as
        // 0.5. The finally block restores the culture for the tests that follow.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            List<Scale> rows;
            CSVReader.LoadCSVTable("Ratio\n0.5\n", out rows);
            Assert.Equal(0.5f, rows[0].Ratio);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SensitiveWordsAreFoundInsideText()
    {
        GameSettings settings = Settings();
        // A sensitive word is found inside longer text, while "Lazy Python" matches none.
        Assert.True(settings.ContainsSensitiveWords("the admin team"));
        Assert.False(settings.ContainsSensitiveWords("Lazy Python"));
    }
}
