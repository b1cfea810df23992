/*
 * Draws a player's name, icon, grade, sex, age and region into whichever optional widgets are
 * assigned. It uses the local player's public info unless UseOtherPlayerInfo supplied other info.
 * Enabling the widget and player-info change events redraw through the dirty flag on the next
 * Update, while UseOtherPlayerInfo redraws at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoUI : MonoBehaviour
{
    public Text m_AccountName;
    public RemoteTexture m_AccountIcon;
    public GradeItem m_Grade;
    public Text m_SexText;
    public UIStateImage m_SexImage;
    public Text m_AgeText;
    public Text m_RegionText;
    private bool m_IsDirty = false;
    private GameMessages.PlayerPublicInfo m_OtherPlayerInfo;

    private void MarkDirty()
    {
        m_IsDirty = true;
    }

    private void Update()
    {
        if (m_IsDirty)
        {
            UpdateContent();
            m_IsDirty = false;
        }
    }

    private void OnEnable()
    {
        MarkDirty();
        LocalPlayerDatabase.OnPlayerInfoChanged += MarkDirty;
    }

    private void OnDisable()
    {
        LocalPlayerDatabase.OnPlayerInfoChanged -= MarkDirty;
    }

    private void UpdateContent()
    {
        var playerInfo = m_OtherPlayerInfo != null ? m_OtherPlayerInfo : LocalPlayerDatabase.PlayerInfo.publicInfo;
        if (m_AccountName != null)
        {
            m_AccountName.text = playerInfo.accountName;
        }
        if (m_AccountIcon != null)
        {
            m_AccountIcon.SetTexture(playerInfo.iconURL);
        }
        if (m_Grade != null)
        {
            m_Grade.SetGrade(playerInfo.grade);
        }
        if (m_SexText != null)
        {
            // Any sex value other than Male shows the Female text, while the image uses the raw
            // value as its state index.
            m_SexText.text = playerInfo.sex == (int)GameMessages.Gender.Male ? Localization.Male : Localization.Female;
        }
        if (m_SexImage != null)
        {
            m_SexImage.StateIndex = playerInfo.sex;
        }
        if (m_AgeText != null)
        {
            m_AgeText.text = string.Format(Localization.AgeFormat, playerInfo.age);
        }
        if (m_RegionText != null)
        {
            if (string.IsNullOrEmpty(playerInfo.area) && playerInfo.ip != "0.0.0.0")
            {
                var remote = m_RegionText.GetComponent<RemoteIPRegion>();
                if (remote == null)
                {
                    remote = m_RegionText.gameObject.AddComponent<RemoteIPRegion>();
                }
                remote.SetRegion(playerInfo.ip);
            }
            else
            {
                m_RegionText.text = playerInfo.area;
            }
        }
    }

    public void UseOtherPlayerInfo(GameMessages.PlayerPublicInfo info)
    {
        m_OtherPlayerInfo = info;
        UpdateContent();
    }
}
