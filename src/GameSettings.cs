/*
 * Holds app-wide settings as a singleton that survives scene loads: CSV table assets, texture
 * atlas layout, input limits and player preferences. Awake loads localization, builds the atlas
 * info and restores preferences from PlayerPrefs, while ReLoadLocalResources fills the
 * LocalResources tables. UI code changes the public fields and then calls SavePlayerSettings,
 * which writes each value and raises its callback only when the stored value differs. TransformUV
 * maps a quad UV into one cell of the skin or glow atlas, and ValidateName checks player names
 * against length limits and the sensitive word table.
 */
using UnityEngine;
using System;

public class GameSettings : MonoBehaviour
{ 
    /// <summary>
    /// Atlas layout in UV units: cells per row, the size of one cell and the gap between cells.
    /// </summary>
    private class TexInfo
    {
        public int SkinColumn;
        public Vector2 SkinUVScale;
        public Vector2 Padding;

        public TexInfo(int texSize, int itemSize, int padding)
        {
            // With texSize 1024, itemSize 128 and padding 2, 1024 / 130 gives 7 columns; the
            // division is already integer, so the floor changes nothing.
            SkinColumn = Mathf.FloorToInt(texSize / (itemSize + padding));
            SkinUVScale = new Vector2((float)itemSize / texSize, (float)itemSize / texSize);
            Padding = new Vector2((float)padding / texSize, (float)padding / texSize);
        }
    }

    public enum TexType
    {
        Skin,
        Glow,
    }

    public DynamicTextAsset m_SkinTable;
    public DynamicTextAsset m_RandomNameTable;
    public DynamicTextAsset m_ErrorTable;
    public DynamicTextAsset m_GradeTable;
    public DynamicTextAsset m_LocalizationTable;
    public DynamicTextAsset m_RegionMap;
    public DynamicTextAsset m_BulletScreenTable;
    public DynamicTextAsset m_SensitiveWords;
    public DynamicTextAsset m_GuideTable;
    public DynamicTextAsset m_InGameLevelTable;

    public int m_SkinUnitSize = 128;
    public int m_SkinTexSize;
    public int m_GlowUnitSize = 128;
    public int m_GlowTexSize;

    public int m_PhoneDigit = 11;
    public int m_PhoneAuthDigit = 4;
    public int m_MinPasswordDigit = 6;

    public int m_PhotoQuality = 85;
    public int m_PhotoMaxResolution = 800;
    public int m_PhotoPreviewResolution = 100;

    public float SoundVolume = 1f;
    public bool MusicEnable = true;
    public bool GraphicsQuality = false;
    public bool HandStatus = false;
    public bool BulletScreenStatus = true;
    public bool VoiceChatStatus = true;
    public SwiperInputType SwiperType;

    public Delegates.VoidCallback OnMusicChanged;
    public Delegates.VoidCallback OnSwiperChanged;
    public Delegates.VoidCallback OnGraphicsQualityChanged;
    public Delegates.VoidCallback OnHandStatusChanged;
    public Delegates.VoidCallback OnBulletScreenChanged;
    public Delegates.VoidCallback OnVoiceChatChanged;

    public static GameSettings Inst;

    /// <summary>
    /// Indexed by TexType: 0 is skin, 1 is glow.
    /// </summary>
    TexInfo[] _infos = new TexInfo[2];

    void Awake()
    {
        // A second instance destroys its own GameObject, so the first one stays the only Inst.
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }
        Inst = this;
        // Invariant culture keeps number parsing and formatting on this thread independent of
        // device locale.
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        ReLoadLocalization();
        if (Application.isPlaying)
            DontDestroyOnLoad(this);
        // Padding of 2 texels is fixed for both atlases.
        _infos[0] = new TexInfo(m_SkinTexSize, m_SkinUnitSize, 2);
        _infos[1] = new TexInfo(m_GlowTexSize, m_GlowUnitSize, 2);

        // The screen never dims while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        AudioListener.volume = SoundVolume;

        LoadPlayerSettings();
    }

    void LoadPlayerSettings()
    {
        // Stored values win; the inspector values are only defaults for keys not yet saved.
        MusicEnable = PlayerPrefs.GetInt("MusicEnable", MusicEnable ? 1 : 0) > 0;
        GraphicsQuality = PlayerPrefs.GetInt("GraphicsQuality", GraphicsQuality ? 1 : 0) > 0;
        HandStatus = PlayerPrefs.GetInt("HandStatus", HandStatus ? 1 : 0) > 0;
        BulletScreenStatus = PlayerPrefs.GetInt("BulletScreenStatus", BulletScreenStatus ? 1 : 0) > 0;
        VoiceChatStatus = PlayerPrefs.GetInt("VoiceChatStatus", VoiceChatStatus ? 1 : 0) > 0;
        SwiperType = (SwiperInputType)PlayerPrefs.GetInt("SwiperType", (int)SwiperType);

        // Writing everything back makes each key exist, so SetSetting compares against the real
        // current value rather than GetInt's default of 0.
        PlayerPrefs.SetInt("MusicEnable", MusicEnable ? 1 : 0);
        PlayerPrefs.SetInt("GraphicsQuality", GraphicsQuality ? 1 : 0);
        PlayerPrefs.SetInt("HandStatus", HandStatus ? 1 : 0);
        PlayerPrefs.SetInt("BulletScreenStatus", BulletScreenStatus ? 1 : 0);
        PlayerPrefs.SetInt("VoiceChatStatus", VoiceChatStatus ? 1 : 0);
        PlayerPrefs.SetInt("SwiperType", (int)SwiperType);
    }

    void ReLoadLocalization()
    {
        // Fills the static Localization fields from the CSV; it runs first in Awake because the
        // tips shown by ValidateName read those strings.
        CSVReader.LoadCSVObjectStatic<Localization>(m_LocalizationTable.Text, 0);
    }

    public void ReLoadLocalResources()
    {
        ReLoadLocalization();
        CSVReader.LoadCSVTable(m_SkinTable.Text, out LocalResources.SkinTable, 1);
        CSVReader.LoadCSVTable(m_RandomNameTable.Text, out LocalResources.RandomNameTable, 0);
        CSVReader.LoadCSVTable(m_ErrorTable.Text, out LocalResources.ErrorTable, 0);
        CSVReader.LoadCSVTable(m_GradeTable.Text, out LocalResources.GradeTable, 0);
        CSVReader.LoadCSVTable(m_RegionMap.Text, out LocalResources.RegionMap, 1);
        CSVReader.LoadCSVTable(m_BulletScreenTable.Text, out LocalResources.BulletScreenTable, 0);
        CSVReader.LoadCSVTable(m_SensitiveWords.Text, out LocalResources.SensitiveWordTable, 0);
        CSVReader.LoadCSVTable(m_GuideTable.Text, out LocalResources.GuideTable, 0);
        CSVReader.LoadCSVTable(m_InGameLevelTable.Text, out LocalResources.InGameLevelTable, 0);
    }

    public void SavePlayerSettings()
    {
        SetSetting("MusicEnable", MusicEnable ? 1 : 0, OnMusicChanged);
        SetSetting("GraphicsQuality", GraphicsQuality ? 1 : 0, OnGraphicsQualityChanged);
        SetSetting("HandStatus", HandStatus ? 1 : 0, OnHandStatusChanged);
        SetSetting("BulletScreenStatus", BulletScreenStatus ? 1 : 0, OnBulletScreenChanged);
        SetSetting("VoiceChatStatus", VoiceChatStatus ? 1 : 0, OnVoiceChatChanged);
        SetSetting("SwiperType", (int)SwiperType, OnSwiperChanged);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Scales uv to one cell and offsets it by column and row; with 7 columns, index 9 is column 2,
    /// row 1. The final flip makes row 0 the top of the texture.
    /// </summary>
    public Vector2 TransformUV(TexType type, int index, Vector2 uv)
    {
        var info = _infos[(int)type];
        Vector2 offset = new Vector2();
        offset.x = (index % info.SkinColumn) * (info.SkinUVScale.x + info.Padding.x);
        offset.y = (index / info.SkinColumn) * (info.SkinUVScale.y + info.Padding.y);
        uv = MathUtility.Mul(uv, info.SkinUVScale) + offset;
        uv.y = 1 - uv.y;
        return uv;
    }

    public bool ValidateName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            UILobby.Current.ShowTips(Localization.TipsInvalidName);
            return false;
        }
        // This minimum counts characters, while the maximum below uses the ASCII-based length.
        if (name.Length < 2)
        {
            UILobby.Current.ShowTips(Localization.TipsNameTooShort);
            return false;
        }
        // A length above 12, as measured by MathUtility.CalculateStringLengthInAscii, fails.
        if (MathUtility.CalculateStringLengthInAscii(name) > 12)
        {
            UILobby.Current.ShowTips(Localization.TipsNameTooLong);
            return false;
        }
        if (Inst.ContainsSensitiveWords(name))
        {
            UILobby.Current.ShowTips(Localization.TipsContainsSensitiveWord);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Case-sensitive substring match against each trimmed table entry; blank entries are skipped
    /// so they never match every text.
    /// </summary>
    public bool ContainsSensitiveWords(string text)
    {
        for (int i = 0; i < LocalResources.SensitiveWordTable.Count; ++i)
        {
            var word = LocalResources.SensitiveWordTable[i].Name.Trim();
            if (!string.IsNullOrEmpty(word) && text.Contains(word))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the value and fires the callback only on change; a key missing from PlayerPrefs reads
    /// as 0.
    /// </summary>
    void SetSetting(string setting, int value, Delegates.VoidCallback onValueChanged)
    {
        if (PlayerPrefs.GetInt(setting) != value)
        {
            PlayerPrefs.SetInt(setting, value);
            if (onValueChanged != null)
                onValueChanged();
        }
    }
}
